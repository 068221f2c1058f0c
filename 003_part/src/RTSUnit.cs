/*
 * Moves a unit to wherever the player right-clicks. The click is raycast into the scene,
 * PathFinderJS is asked for a path to that spot, and Update walks the returned points in order
 * until none are left. There are no waypoints and no waiting; a new click simply replaces the
 * current path.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;
using Object = UnityEngine.Object;

[Serializable]
public class RTSUnit : MonoBehaviour
{
    public float moveSpeed;
    public float agentHeight;
    private Array path;
    public bool showGizmo;
    private Color gizmoColor;
    
    public RTSUnit()
    {
        moveSpeed = 5;
        agentHeight = 1;
        // The path starts empty, so the unit stays still until the first path arrives.
        path = new UnityScript.Lang.Array();
    }
    
    public virtual void Start()
    {
        gizmoColor = new Color(UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), 1);
    }
    
    public virtual void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            hit = new RaycastHit();
            // The raycast has unlimited range, and a click that hits nothing requests no path. The
            // goal is raised by half of agentHeight so it sits at the unit's centre; with the
            // default height of 1, that is 0.5 above the hit point.
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity))
                SearchPath(hit.point + new Vector3(0, agentHeight / 2, 0));
            
        }
        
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
            transform.Translate(direction * Mathf.Min(distance, moveSpeed * Time.deltaTime), Space.World);
            // A point counts as reached within 0.1, a looser margin than the 0.02 used by the
            // patrol scripts.
            if (!(Vector3.Distance(transform.position, pathVector3) >= 0.1f))
                ((System.Collections.CollectionBase) path).RemoveAt(0);
            
        }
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
