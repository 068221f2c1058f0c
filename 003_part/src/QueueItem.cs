/*
 * Holds one queued path request: the start and end graph nodes, the exact start and end points,
 * and a callback. Each constructor fills one pair of node fields and leaves the other pair null.
 */
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class QueueItem
{
    public Node startNode;
    public Node endNode;
    public ANode startANode;
    public ANode endANode;
    public Vector3 startPoint;
    public Vector3 endPoint;
    public ICallable callBackFunc;
    public QueueItem(Node n1, Node n2, Vector3 p1, Vector3 p2, ICallable func)
    {
        startNode = n1;
        endNode = n2;
        startPoint = p1;
        endPoint = p2;
        callBackFunc = func;
    }
    public QueueItem(ANode n1, ANode n2, Vector3 p1, Vector3 p2, ICallable func)
    {
        startANode = n1;
        endANode = n2;
        startPoint = p1;
        endPoint = p2;
        callBackFunc = func;
    }
}
