/*
 * A node in a search graph that carries A* bookkeeping: position, neighbours, a parent link and G,
 * H and F scores. ProcessNeighbour relaxes every neighbour from this node. It scores G as the
 * straight-line distance summed along the chain and H as the straight-line distance to the target,
 * and UpdateScoreF adds the two.
 */
using UnityEngine;

[System.Serializable]
public class ANode
{
    public int ID;
    public Vector3 pos;
    public Node[] allNodesList;
    public ANode[] neighboursList;
    public UnityScript.Lang.Array sortedNeighbourNodes;
    public int sectionID;
    public float width;
    public float length;
    public ANode parent;
    public float scoreG;
    public float scoreH;
    public float scoreF;
    public _ListState listState;
    public float tempScoreG;

    public ANode(int id)
    {
        allNodesList = new Node[0];
        neighboursList = new ANode[0];
        sortedNeighbourNodes = new UnityScript.Lang.Array();
        sectionID = -1;
        // The node starts outside both search lists, so the first ProcessNeighbour that reaches it
        // scores it fresh.
        listState = _ListState.Unassigned;
        ID = id;
    }

    public virtual void ProcessNeighbour(ANode aNode)
    {
        ProcessNeighbour(aNode.pos);
    }

    public virtual void ProcessNeighbour(Vector3 targetPos)
    {
        for (int i = 0; i < neighboursList.Length; i++)
        {
            // Neighbours in any state other than Unassigned or Open are skipped, and neither
            // branch changes listState.
            if (neighboursList[i].listState == _ListState.Unassigned)
            {
                neighboursList[i].scoreG = scoreG + Vector3.Distance(pos, neighboursList[i].pos);
                neighboursList[i].scoreH = Vector3.Distance(neighboursList[i].pos, targetPos);
                neighboursList[i].UpdateScoreF();
                neighboursList[i].parent = this;
            }
            else if (neighboursList[i].listState == _ListState.Open)
            {
                // Example: this node has scoreG 3 and the neighbour is 2 away, giving 5. A
                // neighbour holding 6 is reparented here with G 5, while one holding 5 keeps its
                // path.
                tempScoreG = scoreG + Vector3.Distance(pos, neighboursList[i].pos);
                if (neighboursList[i].scoreG <= tempScoreG)
                    continue;
                neighboursList[i].parent = this;
                neighboursList[i].scoreG = tempScoreG;
                neighboursList[i].UpdateScoreF();
            }
        }
    }

    public virtual void UpdateScoreF()
    {
        scoreF = scoreG + scoreH;
    }
}
