// Start program: the "Parts" scene for 002_part and 003_part — a floor with a wall, the path graph over it, a camera looking down,
// an RTS unit the player right-clicks across the wall, a patrol and a patrol-chase guard, and the stereo rig with its two eyes.
using System;
using UnityEngine;
using static SceneKit;

public static class PartsScenes
{
    public const string Parts = "Parts";
    public static readonly Vector3 UnitStart = new Vector3(4.5f, 1, 4.5f), ClickedFloor = new Vector3(15.5f, 0, 4.5f);
    static Vector3[] s_Route = new Vector3[0];
    static bool s_Arrived;
    static int s_AtWaypoint;

    public static void Register() => Scene(Parts, () =>
    {
        // The floor (20x20, its top at y=0) and a wall 3 high over x 9..11 from z=0 to z=14, both on the walkable layer.
        Add<BoxCollider>(Obj("Floor"), b => { b.transform.position = new Vector3(10, -0.5f, 10); b.size = new Vector3(20, 1, 20); });
        Add<BoxCollider>(Obj("Wall"), b => { b.transform.position = new Vector3(10, 1.5f, 7); b.size = new Vector3(2, 3, 14); });
        Add<NodeGeneratorJS>(Obj("PathFinder"), g => { g.graphType = _GraphType.Grid; g.area = new Area(0, 0, 20, 20); g.walkableLayer = 1; g.agentRadius = 0.4f; });
        Add<Camera>(Obj("Main Camera"), c => { c.tag = "MainCamera"; c.transform.position = new Vector3(10, 30, 10); c.transform.rotation = Quaternion.Euler(90, 0, 0); });
        Add<RTSUnit>(Obj("Unit"), u => { u.transform.position = UnitStart; u.agentHeight = 2; u.showGizmo = true; });
        Transform a = Point("Waypoint A", 4.5f, 8), b = Point("Waypoint B", 15.5f, 8);
        Add<Patrol>(Obj("Patrol"), p => { p.transform.position = a.position; p.waypoints = new[] { a, b }; });
        // The chaser walks the strip past the wall's end; a target with a collider stands on the floor's edge, 2.5 beyond it.
        BoxCollider target = Add<BoxCollider>(Obj("Target"), t => t.transform.position = new Vector3(10.5f, 1, 19.5f));
        Transform c0 = Point("Chase A", 2.5f, 17), c1 = Point("Chase B", 17.5f, 17);
        Add<PatrolChase>(Obj("Chaser"), c => { c.transform.position = c0.position; c.waypoints = new[] { c0, c1 }; c.target = target.transform; });
        // The stereo rig behind the floor, looking at it; each eye a camera of its own.
        GameObject rig = Obj("Stereo Rig");
        Add<VelsaZoStereoscopicCameras>(rig, r =>
        {
            r.m_LeftCamera = Add<VelsaZoStereoscopicCamera>(Obj("Left Eye", rig));
            r.m_RightCamera = Add<VelsaZoStereoscopicCamera>(Obj("Right Eye", rig));
        });
        rig.transform.position = new Vector3(10, 8, -10);
        rig.transform.rotation = Quaternion.Euler(25, 0, 0);
        Add<VelsaZoDebugInputManager>(rig, d => d.m_StereoscopicCameras = rig.GetComponent<VelsaZoStereoscopicCameras>());
        s_Route = new Vector3[0];
        s_Arrived = false;
        s_AtWaypoint = -1;
    });

    static Transform Point(string name, float x, float z)
    {
        GameObject go = Obj(name);
        go.transform.position = new Vector3(x, 1, z);
        return go.transform;
    }

    /// <summary>The host's part each frame: the player's right-click on the floor across the wall, and what the scene view and the eyes show.</summary>
    public static void Frame(int n)
    {
        if (n == 1) Eyes();
        if (n == 30) Input.SetMousePosition(Camera.main.WorldToScreenPoint(ClickedFloor));
        Input.SetMouseButton(1, n == 30);
        if (n == 30) Console.WriteLine("[parts] right-click at " + Input.mousePosition + " (the floor at " + ClickedFloor + ")");

        var unit = UnityEngine.Object.FindObjectOfType<RTSUnit>();
        Gizmos.Lines.Clear();
        unit.OnDrawGizmos();   // the unit's route, as the scene view draws it
        if (s_Route.Length == 0 && Gizmos.Lines.Count > 0)
        {
            s_Route = Gizmos.Lines.ConvertAll(l => l.to).ToArray();
            Console.WriteLine("[parts] route from " + Gizmos.Lines[0].from + ": " + string.Join(" -> ", Array.ConvertAll(s_Route, p => "(" + p.x.ToString("0.#") + "," + p.z.ToString("0.#") + ")")));
        }
        if (s_Route.Length > 0 && Gizmos.Lines.Count == 0 && !s_Arrived)
        {
            s_Arrived = true;
            Console.WriteLine("[parts] unit arrived at " + unit.transform.position + " at " + Time.time.ToString("0.0") + "s");
        }

        var patrol = UnityEngine.Object.FindObjectOfType<Patrol>();
        for (int i = 0; i < patrol.waypoints.Length; i++)
            if (i != s_AtWaypoint && Vector3.Distance(patrol.transform.position, patrol.waypoints[i].position) < 0.02f)
            {
                s_AtWaypoint = i;
                Console.WriteLine("[parts] patrol at " + patrol.waypoints[i].name + " " + patrol.waypoints[i].position + " at " + Time.time.ToString("0.0") + "s");
            }

        if (n % 60 == 59)
        {
            var chaser = UnityEngine.Object.FindObjectOfType<PatrolChase>();
            Console.WriteLine("[parts] " + Time.time.ToString("0") + "s unit " + unit.transform.position + ", patrol " + patrol.transform.position + ", chaser " + chaser.transform.position + " is "
                + Vector3.Distance(chaser.transform.position, chaser.target.position).ToString("0.0") + " from its target");
        }
    }

    static void Eyes()
    {
        var rig = UnityEngine.Object.FindObjectOfType<VelsaZoStereoscopicCameras>();
        foreach (VelsaZoStereoscopicCamera eye in new[] { rig.m_LeftCamera, rig.m_RightCamera })
            Console.WriteLine("[parts] " + eye.name + ": viewport " + eye.camera.pixelRect + ", offset " + eye.transform.localPosition.x.ToString("0.000") + ", aspect " + eye.camera.aspect.ToString("0.00"));
    }
}
