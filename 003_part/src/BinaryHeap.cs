/*
 * Keeps a min-heap of floats in one static array, heapF, that every caller shares. Index 0 holds
 * the smallest value, and the children of index n sit at 2n+1 and 2n+2. InsertToHeap and
 * RemoveFromHeap work on the bare values and log the array. InsertToList, RemoveFromList and their
 * A variants run the same sift steps but repeat each swap in a caller's node array, which keeps
 * that array ordered in step with the costs. Values from earlier use stay in heapF until ResetList
 * replaces it.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;
using Object = UnityEngine.Object;

[Serializable]
public class BinaryHeap : MonoBehaviour
{
    public BinaryHeap()
    {
    }
    
    /// <summary>
    /// Static, so one heap serves every BinaryHeap component and every static call. It holds boxed
    /// floats, which is why every read goes through UnboxSingle.
    /// </summary>
    [NonSerialized]
    private static Array heapF = new UnityScript.Lang.Array();
    
    public virtual void Update()
    {
        // A left click pushes a random whole number from 0 to 98, since the int overload of
        // Random.Range excludes 99. A right click pops the root, the smallest value.
        if (Input.GetMouseButtonDown(0))
            InsertToHeap(UnityEngine.Random.Range(0, 99));
        
        if (Input.GetMouseButtonDown(1))
            RemoveFromHeap(0);
        
    }
    
    public static void ResetList()
    {
        // Replacing the array empties the heap for all callers at once.
        heapF = new UnityScript.Lang.Array();
    }
    
    public static void InsertToHeap(float val)
    {
        heapF.Add(val);
        // The new value starts in the last slot and climbs while it is strictly smaller than its
        // parent, so an equal parent stops it. Example: adding 1 to [2,5,4] puts 1 at index 3; its
        // parent (3-1)/2=1 holds 5, so they swap; the parent of index 1 is index 0, which holds 2,
        // so they swap again, giving [1,2,4,5].
        int pos = heapF.length - 1;
        while (pos > 0)
        {
            int posParent = (pos - 1) / 2;
            float childValue = RuntimeServices.UnboxSingle(heapF[pos]);
            float parentValue = RuntimeServices.UnboxSingle(heapF[posParent]);
            if (!(childValue >= parentValue))
            {
                heapF[pos] = heapF[posParent];
                // Writing val straight into the parent slot is enough, because val is the value
                // moving upward at every step.
                heapF[posParent] = val;
                pos = posParent;
            }
            else
            {
                break;
            }
            
        }
        
        UnityEngine.Debug.Log(heapF);
    }
    
    public static void RemoveFromHeap(int pos)
    {
        // Out-of-range positions are ignored, and so is any position on an empty heap.
        if (pos < 0 || pos >= heapF.length)
            return;
        
        // The last value fills the hole and the array shrinks by one. If pos is the last index,
        // this just drops that value and the loop exits at once.
        heapF[pos] = heapF[heapF.length - 1];
        ((System.Collections.CollectionBase) heapF).RemoveAt(heapF.length - 1);
        int next = pos;
        while (next < heapF.length)
        {
            int c1 = next * 2 + 1;
            int c2 = next * 2 + 2;
            int min = c1;
            if (min < heapF.length)
            {
                float value = RuntimeServices.UnboxSingle(heapF[next]);
                float cost1 = RuntimeServices.UnboxSingle(heapF[c1]);
                if (c2 < heapF.length)
                {
                    float cost2 = RuntimeServices.UnboxSingle(heapF[c2]);
                    // The smaller child is chosen. On a tie the right child wins, because the test
                    // is not strictly less.
                    if (!(cost1 < cost2))
                    {
                        cost1 = cost2;
                        min = c2;
                    }
                    
                }
                
                // The value sinks while it is greater than or equal to its smaller child. Example:
                // removing the root of [1,3,2,5] gives [5,3,2]. The smaller child is 2 at index 2,
                // so they swap to [2,3,5], and index 2 has no children, which ends the loop.
                if (min < heapF.length && !(value < cost1))
                {
                    float temp = RuntimeServices.UnboxSingle(heapF[next]);
                    heapF[next] = heapF[min];
                    heapF[min] = temp;
                    next = min;
                }
                else
                {
                    break;
                }
                
            }
            else
            {
                break;
            }
            
        }
        
        UnityEngine.Debug.Log(heapF);
    }
    
    /// <summary>
    /// Runs the same sift-up as InsertToHeap but repeats each swap on nodeList, so the node at
    /// index i pairs with the cost at index i. Only heapF grows here, and nodeList is read at index
    /// heapF.length - 1, so the new node is expected there already. Here an equal parent does not
    /// stop the climb; only a strictly larger child does. The same array object is returned.
    /// </summary>
    public static Array InsertToList(Array nodeList, float val)
    {
        heapF.Add(val);
        int pos = heapF.length - 1;
        while (pos > 0)
        {
            int posParent = (pos - 1) / 2;
            float childValue = RuntimeServices.UnboxSingle(heapF[pos]);
            float parentValue = RuntimeServices.UnboxSingle(heapF[posParent]);
            if (childValue > parentValue)
                break;
            
            float tempValue = RuntimeServices.UnboxSingle(heapF[pos]);
            heapF[pos] = heapF[posParent];
            heapF[posParent] = tempValue;
            Node tempNode = (Node) RuntimeServices.Coerce(nodeList[pos], typeof(Node));
            nodeList[pos] = nodeList[posParent];
            nodeList[posParent] = tempNode;
            pos = posParent;
        }
        
        return nodeList;
    }
    
    public static Array RemoveFromList(Array nodeList, int pos)
    {
        // Unlike RemoveFromHeap, this method does not range-check pos. This move-and-drop touches
        // heapF only, so nodeList keeps its length and is only reordered by the swaps below.
        heapF[pos] = heapF[heapF.length - 1];
        ((System.Collections.CollectionBase) heapF).RemoveAt(heapF.length - 1);
        int next = pos;
        while (next < heapF.length)
        {
            int c1 = next * 2 + 1;
            int c2 = next * 2 + 2;
            int min = c1;
            if (min < heapF.length)
            {
                float value = RuntimeServices.UnboxSingle(heapF[next]);
                float cost1 = RuntimeServices.UnboxSingle(heapF[c1]);
                if (c2 < heapF.length)
                {
                    float cost2 = RuntimeServices.UnboxSingle(heapF[c2]);
                    if (!(cost1 < cost2))
                    {
                        cost1 = cost2;
                        min = c2;
                    }
                    
                }
                
                if (min < heapF.length && !(value < cost1))
                {
                    float temp = RuntimeServices.UnboxSingle(heapF[next]);
                    heapF[next] = heapF[min];
                    heapF[min] = temp;
                    // Repeating the swap keeps each node at the same index as its cost.
                    Node tempNode = (Node) RuntimeServices.Coerce(nodeList[next], typeof(Node));
                    nodeList[next] = nodeList[min];
                    nodeList[min] = tempNode;
                    next = min;
                }
                else
                {
                    break;
                }
                
            }
            else
            {
                break;
            }
            
        }
        
        return nodeList;
    }
    
    /// <summary>
    /// Same as InsertToList, except that the entries are cast to ANode.
    /// </summary>
    public static Array InsertToListA(Array nodeList, float val)
    {
        heapF.Add(val);
        int pos = heapF.length - 1;
        while (pos > 0)
        {
            int posParent = (pos - 1) / 2;
            float childValue = RuntimeServices.UnboxSingle(heapF[pos]);
            float parentValue = RuntimeServices.UnboxSingle(heapF[posParent]);
            if (childValue > parentValue)
                break;
            
            float tempValue = RuntimeServices.UnboxSingle(heapF[pos]);
            heapF[pos] = heapF[posParent];
            heapF[posParent] = tempValue;
            ANode tempNode = (ANode) RuntimeServices.Coerce(nodeList[pos], typeof(ANode));
            nodeList[pos] = nodeList[posParent];
            nodeList[posParent] = tempNode;
            pos = posParent;
        }
        
        return nodeList;
    }
    
    /// <summary>
    /// Same as RemoveFromList, except that the entries are cast to ANode.
    /// </summary>
    public static Array RemoveFromListA(Array nodeList, int pos)
    {
        heapF[pos] = heapF[heapF.length - 1];
        ((System.Collections.CollectionBase) heapF).RemoveAt(heapF.length - 1);
        int next = pos;
        while (next < heapF.length)
        {
            int c1 = next * 2 + 1;
            int c2 = next * 2 + 2;
            int min = c1;
            if (min < heapF.length)
            {
                float value = RuntimeServices.UnboxSingle(heapF[next]);
                float cost1 = RuntimeServices.UnboxSingle(heapF[c1]);
                if (c2 < heapF.length)
                {
                    float cost2 = RuntimeServices.UnboxSingle(heapF[c2]);
                    if (!(cost1 < cost2))
                    {
                        cost1 = cost2;
                        min = c2;
                    }
                    
                }
                
                if (min < heapF.length && !(value < cost1))
                {
                    float temp = RuntimeServices.UnboxSingle(heapF[next]);
                    heapF[next] = heapF[min];
                    heapF[min] = temp;
                    ANode tempNode = (ANode) RuntimeServices.Coerce(nodeList[next], typeof(ANode));
                    nodeList[next] = nodeList[min];
                    nodeList[min] = tempNode;
                    next = min;
                }
                else
                {
                    break;
                }
                
            }
            else
            {
                break;
            }
            
        }
        
        return nodeList;
    }
    
    public void Main()
    {
    }
}
