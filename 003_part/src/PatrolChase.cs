/*
 * Patrols waypoints like the plain patrol behaviour, but switches to chasing a target it can see.
 * In the Patroling state, Update follows the found path. In the Chasing state, it moves straight
 * at the target's position without a path. After moving, each frame checks the target: within
 * chaseRange and with a clear line of sight, the unit chases. Losing either range or sight ends
 * the chase, and ResumePatrol then asks for a fresh path to the current waypoint.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;
using Object = UnityEngine.Object;

[Serializable]
public class PatrolChase : MonoBehaviour
{
    private _State state;
    public Transform[] waypoints;
    public float moveSpeed;
    public float delayAtWaypoint;
    public Array path;
    private int currentWP;
    public Transform target;
    public float chaseRange;
    public bool showGizmo;
    private Color gizmoColor;
    
    public PatrolChase()
    {
        state = _State.Patroling;
        moveSpeed = 5;
        delayAtWaypoint = 1;
        path = new UnityScript.Lang.Array();
        chaseRange = 5;
    }
    
    public virtual void Start()
    {
        StartCoroutine(DelayStart());
        gizmoColor = new Color(UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), 1);
    }
    
    public virtual IEnumerator DelayStart()
    {
        yield return null;
        if (!RuntimeServices.EqualityOperator(waypoints, null) && ((System.Array) waypoints).Length > 0)
            this.SearchPath(waypoints[currentWP].position);
        
    }
    
    public virtual void Update()
    {
        // Movement runs before the sight check below, so a state change only affects movement from
        // the next frame on.
        if (state == _State.Patroling)
        {
            if (((System.Collections.CollectionBase) path).Count > 0)
            {
                Vector3 pathVector3 = (Vector3) path[0];
                Move(pathVector3);
                if (!(Vector3.Distance(transform.position, pathVector3) >= 0.02f))
                    ((System.Collections.CollectionBase) path).RemoveAt(0);
                
                // This fires only on the frame the last point is popped. While the path is empty,
                // nothing here restarts it.
                if (((System.Collections.CollectionBase) path).Count == 0)
                    StartCoroutine(DestinationReached());
                
            }
        }
        else if ((UnityEngine.Object) target != (UnityEngine.Object) null)
        {
            Move(target.position);
        }
        else
        {
            // A target destroyed during the chase ends it, as a lost sight does.
            state = _State.Patroling;
            ResumePatrol();
        }
        
        if ((UnityEngine.Object) target != (UnityEngine.Object) null)
        {
            // A distance exactly equal to chaseRange still counts as in range.
            if (!(Vector3.Distance(target.position, transform.position) > chaseRange))
            {
                int walkableMask = NodeGeneratorJS.nodeGenerator.walkableLayer.value;
                // Any hit on a layer outside the walkable layers counts as blocked sight.
                if (!Physics.Linecast(transform.position, target.position, ~walkableMask))
                {
                    if (state != _State.Chasing)
                        state = _State.Chasing;
                    
                }
                else if (state == _State.Chasing)
                {
                    state = _State.Patroling;
                    // The old patrol path is replaced rather than resumed, because the unit may
                    // have moved far from it while chasing.
                    ResumePatrol();
                }
                
            }
            else if (state == _State.Chasing)
            {
                state = _State.Patroling;
                ResumePatrol();
            }
            
        }
    }
    
    /// <summary>
    /// Both states use this step. It turns the unit smoothly toward point at a rate of deltaTime *
    /// 15, and moves it at most moveSpeed * deltaTime, never past the point.
    /// </summary>
    public virtual void Move(Vector3 point)
    {
        Vector3 moveDirection = point - transform.position;
        
        if (moveDirection != Vector3.zero)
        {
            Quaternion rotation = Quaternion.LookRotation(moveDirection);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 15);
        }
        
        float distance = Vector3.Distance(transform.position, point);
        Vector3 direction = (point - transform.position).normalized;
        transform.Translate(direction * Mathf.Min(distance, moveSpeed * Time.deltaTime), Space.World);
    }
    
    public virtual void ResumePatrol()
    {
        // Reads waypoints[currentWP] without any checks, so waypoints must be set and non-empty
        // whenever a chase ends.
        this.SearchPath(waypoints[currentWP].position);
    }
    
    public virtual IEnumerator DestinationReached()
    {
        yield return new WaitForSeconds(delayAtWaypoint);
        // currentWP wraps to 0 after the last waypoint; with three waypoints, for example, the
        // order is 0, 1, 2, 0.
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
        // The callback replaces the whole path, whatever the unit was following before.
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
