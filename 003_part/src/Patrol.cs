/*
 * Walks a unit around its waypoints in a loop, following paths it gets from PathFinderJS. Start
 * asks for a path to the first waypoint one frame later. Update moves along that path point by
 * point. When the path runs out, DestinationReached waits, moves on to the next waypoint (wrapping
 * to the first) and asks again. SetPath is the callback that swaps in each new path.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;
using Object = UnityEngine.Object;

[Serializable]
public class Patrol : MonoBehaviour
{
    public Transform[] waypoints;
    public float moveSpeed;
    public float delayAtWaypoint;
    public Array path;
    private int currentWP;
    public bool showGizmo;
    private Color gizmoColor;
    
    public Patrol()
    {
        moveSpeed = 5;
        delayAtWaypoint = 1;
        path = new UnityScript.Lang.Array();
    }
    
    public virtual void Start()
    {
        StartCoroutine(DelayStart());
        // Each channel is drawn from 0.25 to 1, so each unit's path gizmo gets its own color that
        // is never too dark.
        gizmoColor = new Color(UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), 1);
    }
    
    public virtual IEnumerator DelayStart()
    {
        // Waiting one frame means that every Start run in the first frame has finished before the
        // first path request.
        yield return null;
        if (!RuntimeServices.EqualityOperator(waypoints, null) && ((System.Array) waypoints).Length > 0)
            this.SearchPath(waypoints[currentWP].position);
        
    }
    
    public virtual void Update()
    {
        if (((System.Collections.CollectionBase) path).Count > 0)
        {
            Vector3 pathVector3 = (Vector3) path[0];
            Vector3 moveDirection = pathVector3 - transform.position;
            if (moveDirection != Vector3.zero)
            {
                Quaternion rotation = Quaternion.LookRotation(moveDirection);
                transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 15);
            }
            
            float distance = Vector3.Distance(transform.position, pathVector3);
            Vector3 direction = (pathVector3 - transform.position).normalized;
            // Capping the step at the remaining distance prevents overshoot. At moveSpeed 5 and
            // 0.02 s per frame the step is 0.1, yet a point 0.05 away is reached exactly.
            transform.Translate(direction * Mathf.Min(distance, moveSpeed * Time.deltaTime), Space.World);
            if (!(Vector3.Distance(transform.position, pathVector3) >= 0.02f))
                ((System.Collections.CollectionBase) path).RemoveAt(0);
            
            // This check sits inside the non-empty branch, so it fires once, on the frame the last
            // point is popped. The empty path then keeps Update idle until a new one arrives.
            if (((System.Collections.CollectionBase) path).Count == 0)
                StartCoroutine(DestinationReached());
            
        }
    }
    
    public virtual IEnumerator DestinationReached()
    {
        yield return new WaitForSeconds(delayAtWaypoint);
        currentWP++;
        if (currentWP >= ((System.Array) waypoints).Length)
            currentWP = 0;
        
        this.SearchPath(waypoints[currentWP].position);
    }
    
    public virtual void SearchPath(Vector3 point)
    {
        PathFinderJS.GetPath(transform.position, point, new CompilerGenerated.PathCallback(this.SetPath));
    }
    
    public virtual void SetPath(Array p)
    {
        path = p;
    }
    
    public virtual void OnDrawGizmos()
    {
        if (showGizmo && !RuntimeServices.EqualityOperator(path, null) && ((System.Collections.CollectionBase) path).Count > 0)
        {
            Gizmos.color = gizmoColor;
            Gizmos.DrawLine(transform.position, (Vector3) path[0]);
            for (int i = 1; i < ((System.Collections.CollectionBase) path).Count; i++)
                Gizmos.DrawLine((Vector3) path[i - 1], (Vector3) path[i]);
            
        }
    }
    
    public void Main()
    {
    }
}
