// 003_part: the node graph of each generator, A* path query with smoothing, units on paths.
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PathFindingTests
{
    static readonly Vector3 A = new Vector3(4.5f, 1, 4.5f), B = new Vector3(15.5f, 1, 4.5f);

    [Fact]
    public void EachGeneratorBuildsItsGraphOverTheFloor()
    {
        PartsScene.Load();
        Node[] g = NodeGeneratorJS.GetNodeGraph();
        Assert.Equal(400, g.Length);
        // the border ring, the wall's top, the plateau's rim and the cells beside them and beside the target are eroded
        Assert.Equal(241, g.Count(n => n.walkable));
        Assert.False(g[9 * 20 + 5].walkable);
        Assert.Equal(4, g[2 * 20 + 15].neighbourNode.Length);
        Assert.Equal(3, g[7 * 20 + 5].neighbourNode.Length);
        Assert.Equal(9, g.Count(n => n.walkable && n.section == 2));   // the plateau's top: no slope leads up to it
        Assert.Contains("Grid graph: 400 nodes, 241 walkable, 420 links", Printed(() => PartsScenes.Frame(1)));   // the links between walkable nodes

        PartsScene.Load(_GraphType.AGrid);
        Assert.Null(NodeGeneratorJS.GetNodeGraph());
        ANode[] rects = NodeGeneratorJS.GetNodeGraphA();
        Assert.Equal(241f, rects.Sum(r => r.width * r.length));
        Assert.All(rects, r => Assert.Equal(r.sectionID == 2, r.neighboursList.Length == 0));

        PartsScene.Load(_GraphType.Line);
        Node[] w = NodeGeneratorJS.GetNodeGraph();
        Assert.Equal(10, w.Length);
        Assert.DoesNotContain(w[0].neighbourNode, n => n.pos.x > 11);   // the wall hides the far side
        Assert.All(w, n => Assert.Equal(1, n.section));
    }

    [Fact]
    public void PathAroundWallIsSmoothed_StraightWhenClear()
    {
        PartsScene.Load();
        PathFinderJS.pathFinder.pathSmoothing = _PathSmoothing.LOS;
        Vector3[] p = PartsScene.Path(A, B);
        Assert.Equal(A, p[0]);
        Assert.Equal(B, p[p.Length - 1]);
        Assert.InRange(p.Length, 3, 6);
        Assert.Contains(p, v => v.z > 14);
        for (int i = 1; i < p.Length; i++) Assert.False(Physics.Linecast(p[i - 1], p[i]));

        var end = new Vector3(7.5f, 1, 7.5f);
        Assert.Equal(new[] { end }, PartsScene.Path(new Vector3(2.5f, 1, 2.5f), end));
    }

    [Fact]
    public void MeanLOSPathNeverStepsBack()
    {
        PartsScene.Load();   // the scene's smoothing is MeanLOS
        Vector3[] p = PartsScene.Path(A, B);
        Assert.Equal(B, p[p.Length - 1]);
        for (int i = 2; i < p.Length; i++) Assert.True(Vector3.Dot(p[i - 1] - p[i - 2], p[i] - p[i - 1]) > 0, "step " + i + " turns back");
    }

    [Fact]
    public void ChaserWhoseTargetIsDestroyedResumesItsPatrol()
    {
        PartsScene.Load();
        PatrolChase chaser = Object.FindObjectOfType<PatrolChase>();
        Assert.True(PlayerLoop.RunUntil(() => Vector3.Distance(chaser.transform.position, chaser.target.position) < 0.1f, 600));
        Object.Destroy(chaser.target.gameObject);
        Assert.True(PlayerLoop.RunUntil(() => Vector3.Distance(chaser.transform.position, chaser.waypoints[1].position) < 0.02f, 600));   // Chase B
    }

    // What the start program prints while the action runs.
    static string Printed(System.Action action)
    {
        System.IO.TextWriter was = System.Console.Out;
        var log = new System.IO.StringWriter();
        System.Console.SetOut(log);
        try { action(); } finally { System.Console.SetOut(was); }
        return log.ToString();
    }

    [Fact]
    public void UnitsWalkAroundTheWall_TheChaserCatchesItsTarget_AClickOnNothingKeepsTheRoute_AClickOnTheWayPrintsItsRoute()
    {
        PartsScene.Load();
        foreach (string at in new[] { "18.5,1.5", "2.5,1.5", "2.5,17" }) PartsScenes.Click(at);   // the start's --click: the third comes while the unit is on its way
        var errors = new System.Collections.Generic.List<string>();
        Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) errors.Add(text); });
        Transform unit = Object.FindObjectOfType<RTSUnit>().transform, guard = Object.FindObjectOfType<Patrol>().transform;
        PatrolChase chaser = Object.FindObjectOfType<PatrolChase>();
        bool hitWall = false, guardAtB = false;
        string log = Printed(() =>
        {
            for (int n = 1; n < 920; n++)
            {
                PlayerLoop.RunFrames(1);
                PartsScenes.Frame(n);   // the host's right-clicks on the floor (frames 30, 390 and 750)
                if (n == 60) { Input.SetMousePosition(Vector3.zero); Input.SetMouseButton(1, true); }   // the screen's corner looks past the floor
                hitWall |= PartsScene.InWall(unit.position, 14) || PartsScene.InWall(guard.position, 14);
                guardAtB |= Vector3.Distance(guard.position, new Vector3(15.5f, 1, 8)) < 0.02f;
            }
        });
        Assert.True(Vector3.Distance(unit.position, new Vector3(2.5f, 1, 17)) < 0.1f);
        Assert.EndsWith(": (2.5,17)", log.Split('\n').Last(l => l.Contains("route from")).TrimEnd());
        Assert.True(guardAtB);
        Assert.False(hitWall);
        Assert.True(Vector3.Distance(chaser.transform.position, chaser.target.position) < 0.1f);
        Assert.Empty(errors);
    }
}
