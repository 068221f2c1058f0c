using UnityEngine;

/// <summary>
/// A grid cell or waypoint node: links, link costs and the A* state used by PathFinderJS.
/// </summary>
[System.Serializable]
public class Node
{
    public int ID;
    public Vector3 pos;
    public bool walkable;
    public int section;
    public int aNodeID;
    public Node[] neighbourNode;
    public float[] neighbourCost;
    public UnityScript.Lang.Array neighbourANodeID;
    public Node parent;
    public float scoreG;
    public float scoreH;
    public float scoreF;
    public _ListState listState;

    public Node(Vector3 p, int id)
    {
        pos = p;
        ID = id;
        walkable = true;
        section = 0;
        aNodeID = -1;
        neighbourNode = new Node[0];
        neighbourCost = new float[0];
        neighbourANodeID = new UnityScript.Lang.Array();
        listState = _ListState.Unassigned;
    }

    public virtual void SetNeighbour(UnityScript.Lang.Array nodes, UnityScript.Lang.Array costs)
    {
        neighbourNode = (Node[]) nodes.ToBuiltin(typeof(Node));
        neighbourCost = (float[]) costs.ToBuiltin(typeof(float));
    }

    /// <summary>
    /// As ANode.ProcessNeighbour, with the stored link cost as the step cost. listState is left
    /// to the caller.
    /// </summary>
    public virtual void ProcessNeighbour(Vector3 targetPos)
    {
        for (int i = 0; i < neighbourNode.Length; i++)
        {
            Node n = neighbourNode[i];
            float g = scoreG + neighbourCost[i];
            if (n.listState == _ListState.Unassigned)
            {
                n.scoreG = g;
                n.scoreH = Vector3.Distance(n.pos, targetPos);
                n.UpdateScoreF();
                n.parent = this;
            }
            else if (n.listState == _ListState.Open && g < n.scoreG)
            {
                n.parent = this;
                n.scoreG = g;
                n.UpdateScoreF();
            }
        }
    }

    public virtual void UpdateScoreF()
    {
        scoreF = scoreG + scoreH;
    }
}
