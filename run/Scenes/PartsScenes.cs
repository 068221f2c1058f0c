// Start program: the "Parts" scene for 002_part and 003_part — a floor with a wall and a raised plateau, the path graph over it
// (the start's --graph picks its generator), a camera looking down, an RTS unit the player right-clicks (the start's --click
// points, else across the wall), a patrol and a patrol-chase guard, 003's small effects, and the stereo rig with its two eyes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static SceneKit;

public static class PartsScenes
{
    public const string Parts = "Parts";
    public static readonly Vector3 UnitStart = new Vector3(4.5f, 1, 4.5f), ClickedFloor = new Vector3(15.5f, 0, 4.5f);
    public static _GraphType Graph = _GraphType.Grid;
    public static bool AutoCam;
    static readonly List<Vector3> s_Clicks = new List<Vector3>();
    static Vector3[] s_Route = new Vector3[0], s_Old = new Vector3[0];
    static bool s_Arrived;
    static int s_AtWaypoint;
    static readonly Dictionary<string, string> s_Shown = new Dictionary<string, string>();

    /// <summary>The start's --click X,Z: a point of the floor (or the plateau) the player right-clicks, one every 6 seconds.</summary>
    public static void Click(string xz)
    {
        string[] v = xz.Split(',');
        s_Clicks.Add(new Vector3(float.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture), 0, float.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture)));
    }

    /// <summary>Whether the parts scene is up (the player's keys reach its rig).</summary>
    public static bool Up() => UnityEngine.Object.FindObjectOfType<VelsaZoDebugInputManager>() != null;

    public static void Register() => Scene(Parts, () =>
    {
        // The rig's project has Unity's default input settings: its fly reads "Horizontal" and "Vertical" from the arrows and WASD.
        Input.SetKeyAxis("Horizontal", KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D);
        Input.SetKeyAxis("Vertical", KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.S, KeyCode.W);
        // The floor (20x20, its top at y=0) and a wall 3 high over x 9..11 from z=0 to z=14, both on the walkable layer.
        Add<BoxCollider>(Obj("Floor"), b => { b.transform.position = new Vector3(10, -0.5f, 10); b.size = new Vector3(20, 1, 20); });
        Add<BoxCollider>(Obj("Wall"), b => { b.transform.position = new Vector3(10, 1.5f, 7); b.size = new Vector3(2, 3, 14); });
        // A plateau 2 high over x 15..20, z 9..14: walkable on top, but no slope leads up to it.
        Add<BoxCollider>(Obj("Plateau"), b => { b.transform.position = new Vector3(17.5f, 1, 11.5f); b.size = new Vector3(5, 2, 5); });
        // The waypoints the Line generator links where an agent fits between them (the wall's ends, the patrol's and the chaser's points).
        GameObject wps = Obj("Waypoints");
        foreach (Vector2 w in new[] { new Vector2(4.5f, 4.5f), new Vector2(4.5f, 8), new Vector2(4.5f, 16), new Vector2(2.5f, 17), new Vector2(10, 16.5f), new Vector2(17.5f, 17), new Vector2(13, 15), new Vector2(13, 8), new Vector2(15.5f, 8), new Vector2(15.5f, 4.5f) })
            Obj("Waypoint", wps).transform.position = new Vector3(w.x, 1, w.y);
        Add<NodeGeneratorJS>(Obj("PathFinder"), g => { g.graphType = Graph; g.waypoint = wps.transform; g.area = new Area(0, 0, 20, 20); g.walkableLayer = 1; g.agentRadius = 0.4f; });
        Add<Camera>(Obj("Main Camera"), c => { c.tag = "MainCamera"; c.transform.position = new Vector3(10, 30, 10); c.transform.rotation = Quaternion.Euler(90, 0, 0); });
        RTSUnit unit = Add<RTSUnit>(Obj("Unit"), u => { u.transform.position = UnitStart; u.agentHeight = 2; u.showGizmo = true; });
        Transform a = Point("Waypoint A", 4.5f, 8), b = Point("Waypoint B", 15.5f, 8);
        Add<Patrol>(Obj("Patrol"), p => { p.transform.position = a.position; p.waypoints = new[] { a, b }; });
        // The chaser walks the strip past the wall's end; a target with a collider stands on the floor's edge, 2.5 beyond it.
        BoxCollider target = Add<BoxCollider>(Obj("Target"), t => t.transform.position = new Vector3(10.5f, 1, 19.5f));
        Transform c0 = Point("Chase A", 2.5f, 17), c1 = Point("Chase B", 17.5f, 17);
        Add<PatrolChase>(Obj("Chaser"), c => { c.transform.position = c0.position; c.waypoints = new[] { c0, c1 }; c.target = target.transform; });
        // The stereo rig behind the floor, its fly on (it starts level: the fly sets its turn); each eye a camera of its own.
        GameObject rig = Obj("Stereo Rig");
        Add<VelsaZoStereoscopicCameras>(rig, r =>
        {
            r.m_LeftCamera = Add<VelsaZoStereoscopicCamera>(Obj("Left Eye", rig));
            r.m_RightCamera = Add<VelsaZoStereoscopicCamera>(Obj("Right Eye", rig));
        });
        rig.transform.position = new Vector3(10, 8, -10);
        rig.GetComponent<VelsaZoStereoscopicCameras>().m_UseAutoCam = AutoCam;
        Add<VelsaZoDebugInputManager>(rig, d => { d.m_StereoscopicCameras = rig.GetComponent<VelsaZoStereoscopicCameras>(); d.m_EnableCameraMove = true; });
        // 003's small effects, in a corner before the floor: a life bar cut off by the mouse, a turret that turns to the unit,
        // a tinted crate, a hammer falling on an anvil and a ball rolling onto a teleporter pad.
        Add<LifeBar>(Add<MeshRenderer>(Obj("Life Bar"), r => r.transform.position = new Vector3(6, 1, -3)).gameObject);
        Add<LookAt>(Obj("Turret"), l => { l.transform.position = new Vector3(10, 1, -3); l.LookAtTarget = unit.transform; });
        Add<RandomTint>(Add<MeshRenderer>(Obj("Crate")).gameObject, t => t.transform.position = new Vector3(14, 0.5f, -3));
        Add<BoxCollider>(Obj("Anvil"), b => b.transform.position = new Vector3(2, 0.5f, -3));
        Add<HammerSparks>(Obj("Hammer"), h =>
        {
            h.transform.position = new Vector3(2, 3, -3);
            Add<BoxCollider>(h.gameObject, b => b.size = new Vector3(0.5f, 0.5f, 0.5f));
            Add<Rigidbody>(h.gameObject, r => r.velocity = new Vector3(0, -1, 0));
            h.explosion = PlayerLoop.MakePrefab("Sparks");
        });
        Add<TeleporterFX>(Obj("Teleporter"), t =>
        {
            t.transform.position = new Vector3(18, 0.5f, -3);
            Add<BoxCollider>(t.gameObject, b => { b.isTrigger = true; b.size = new Vector3(1, 0.2f, 1); });
            t.teleported = PlayerLoop.MakePrefab("Teleport Flash", go => go.transform.position = new Vector3(18, 2, -3));
        });
        Add<Rigidbody>(Add<SphereCollider>(Obj("Ball"), c => { c.transform.position = new Vector3(15, 0.5f, -3); c.radius = 0.25f; }).gameObject, r => r.velocity = new Vector3(1, 0, 0));
        s_Route = new Vector3[0];
        s_Arrived = false;
        s_AtWaypoint = -1;
        s_Shown.Clear();
    });

    static Transform Point(string name, float x, float z)
    {
        GameObject go = Obj(name);
        go.transform.position = new Vector3(x, 1, z);
        return go.transform;
    }

    /// <summary>The host's part each frame: the generator's graph, the player's right-clicks on the floor (one each 6 seconds), and
    /// what the scene view, the eyes and the effects show.</summary>
    public static void Frame(int n)
    {
        if (n == 1) GraphMade();
        if (n == 1 || n % 60 == 0) Views();
        int click = (n - 30) / 360;
        bool clicks = n >= 30 && (n - 30) % 360 == 0 && click < Math.Max(s_Clicks.Count, 1);
        if (clicks)
        {
            Vector3 at = s_Clicks.Count > 0 ? s_Clicks[click] : ClickedFloor;
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(at));
            Console.WriteLine("[parts] right-click at " + Input.mousePosition + " (the floor at " + at + ")");
            s_Old = s_Arrived ? new Vector3[0] : s_Route;   // the route the unit walks until it takes the click
            s_Route = new Vector3[0];
            s_Arrived = false;
        }
        Input.SetMouseButton(1, clicks);
        if (n >= 90 && (n - 90) % 360 == 0 && click < Math.Max(s_Clicks.Count, 1) && s_Route.Length == 0 && !s_Arrived) Console.WriteLine("[parts] no route for the click");

        var unit = UnityEngine.Object.FindObjectOfType<RTSUnit>();
        Gizmos.Lines.Clear();
        unit.OnDrawGizmos();   // the unit's route, as the scene view draws it
        Vector3[] drawn = Gizmos.Lines.ConvertAll(l => l.to).ToArray();
        if (s_Route.Length == 0 && drawn.Length > 0 && !s_Arrived && !s_Old.Skip(s_Old.Length - drawn.Length).SequenceEqual(drawn))
        {
            s_Route = drawn;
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

    // What the generator made: the grid's walkable nodes by section (a map), the rectangles or the waypoints with their links.
    static void GraphMade()
    {
        Node[] nodes = NodeGeneratorJS.GetNodeGraph();
        if (Graph == _GraphType.AGrid)   // the rectangles replace the grid they were merged from
        {
            ANode[] rects = NodeGeneratorJS.GetNodeGraphA();
            Console.WriteLine("[parts] AGrid graph: " + rects.Length + " rectangles");
            foreach (ANode rect in rects)
                Console.WriteLine("[parts]   rectangle " + rect.ID + " at (" + rect.pos.x + "," + rect.pos.z + ") " + rect.width + "x" + rect.length + ", section " + rect.sectionID + ", linked to " + string.Join(",", Array.ConvertAll(rect.neighboursList, l => l.ID)));
            return;
        }
        int links = 0, walkable = 0;
        foreach (Node node in nodes) if (node.walkable) { links += Array.FindAll(node.neighbourNode, l => l.walkable).Length; walkable++; }   // an eroded node keeps its links
        Console.WriteLine("[parts] " + Graph + " graph: " + nodes.Length + " nodes, " + walkable + " walkable, " + links / 2 + " links");
        if (Graph == _GraphType.Line)
            foreach (Node node in nodes)
                Console.WriteLine("[parts]   waypoint " + node.ID + " at (" + node.pos.x + "," + node.pos.z + "), section " + node.section + ", linked to " + string.Join(",", Array.ConvertAll(node.neighbourNode, l => l.ID)));
        else
        {
            // One row per z (the far edge first), one character per x: the node's section, '#' where it is not walkable.
            var map = new char[20, 20];
            foreach (Node node in nodes) map[(int)node.pos.z, (int)node.pos.x] = node.walkable ? (char)('0' + node.section) : '#';
            for (int z = 19; z >= 0; z--)
            {
                var row = new System.Text.StringBuilder("[parts]   z " + z.ToString("00") + " ");
                for (int x = 0; x < 20; x++) row.Append(map[z, x]);
                Console.WriteLine(row);
            }
        }
    }

    // A line once, and again whenever what it shows changes.
    static void Show(string key, string line)
    {
        if (s_Shown.TryGetValue(key, out string was) && was == line) return;
        s_Shown[key] = line;
        Console.WriteLine(line);
    }

    // The rig (where the fly put it, the auto camera's values) and each eye; the effects.
    static void Views()
    {
        var rig = UnityEngine.Object.FindObjectOfType<VelsaZoStereoscopicCameras>();
        Show("rig", "[parts] Stereo Rig at " + rig.transform.position + ", turned " + rig.transform.localEulerAngles + (rig.m_UseAutoCam ? ", auto camera: min separation " + rig.m_AutoCamMinSeparation.ToString("0.000")
            + ", max separation " + rig.m_AutoCamMaxSeparation.ToString("0.000") + ", screen width " + rig.m_AutoCamScreenWidth.ToString("0.0") + ", camera ratio " + rig.m_AutoCamCameraRatio.ToString("0.00") + ", DBANu " + rig.m_DBANu.ToString("0.00") : ""));
        foreach (VelsaZoStereoscopicCamera eye in new[] { rig.m_LeftCamera, rig.m_RightCamera })
            Show(eye.name, "[parts] " + eye.name + ": viewport " + eye.camera.pixelRect + ", offset " + eye.GetPositionOffset().ToString("0.000") + ", skew " + eye.GetSkew().ToString("0.000;-0.000;0.000") + ", aspect " + eye.camera.aspect.ToString("0.00"));

        Show("tint", "[parts] RandomTint: the crate is " + GameObject.Find("Crate").renderer.material.color);
        Show("bar", "[parts] LifeBar: cut off at " + GameObject.Find("Life Bar").renderer.material.GetFloat("_Cutoff").ToString("0.00") + " (the mouse at x " + Input.mousePosition.x.ToString("0") + " of " + Screen.width + ")");
        Transform turret = GameObject.Find("Turret").transform, unit = GameObject.Find("Unit").transform;
        Show("look", "[parts] LookAt: the turret faces " + Heading(turret.forward) + " degrees, the unit is at " + Heading(unit.position - turret.position));
        foreach (string fx in new[] { "Sparks(Clone)", "Teleport Flash(Clone)" })
            if (GameObject.Find(fx) is GameObject made)
                Show(fx, "[parts] " + (fx == "Sparks(Clone)" ? "HammerSparks: the hammer hit the anvil, " : "TeleporterFX: the ball entered the teleporter, ") + fx + " at " + made.transform.position);
    }

    static string Heading(Vector3 v) => (Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg).ToString("0");
}
