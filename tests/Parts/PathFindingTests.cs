// Jobs 42-44 of 003_part: node graph, A* path query with smoothing, units on paths.
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PathFindingTests
{
    static readonly Vector3 A = new Vector3(4.5f, 1, 4.5f), B = new Vector3(15.5f, 1, 4.5f);

    [Fact]
    public void Job42_GridOverFloorWithWall()
    {
        PartsScene.Grid(14);
        Node[] g = NodeGeneratorJS.GetNodeGraph();
        Assert.Equal(400, g.Length);
        // the border ring, the wall's top and the cells beside it are eroded
        Assert.Equal(268, g.Count(n => n.walkable));
        Assert.False(g[9 * 20 + 5].walkable);
        Assert.Equal(4, g[2 * 20 + 15].neighbourNode.Length);
        Assert.Equal(3, g[7 * 20 + 5].neighbourNode.Length);
        Assert.All(g.Where(n => n.walkable), n => Assert.Equal(1, n.section));
    }

    [Fact]
    public void Job43_PathAroundWallIsSmoothed_StraightWhenClear()
    {
        PartsScene.Grid(14, _PathSmoothing.LOS);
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
    public void Job44_PatrolWalksAroundTheWallToItsWaypoint()
    {
        PartsScene.Grid(14);
        Transform w0 = new GameObject("w0").transform, w1 = new GameObject("w1").transform;
        w0.position = A;
        w1.position = B;
        var guard = new GameObject("guard");
        guard.transform.position = A;
        guard.AddComponent<Patrol>().waypoints = new[] { w0, w1 };
        bool hitWall = false;
        Assert.True(PlayerLoop.RunUntil(() =>
        {
            hitWall |= PartsScene.InWall(guard.transform.position, 14);
            return Vector3.Distance(guard.transform.position, B) < 0.02f;
        }, 1500));
        Assert.False(hitWall);
        Assert.True(Time.time > 1 + 22 / 5f);   // waited at w0, then walked round at speed 5
    }

    [Fact]
    public void Job44_RightClickOnEmptyGround_KeepsTheUnitsRoute()
    {
        PartsScene.Grid(14);
        var errors = new System.Collections.Generic.List<string>();
        Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) errors.Add(text); });
        var cam = new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.transform.position = new Vector3(10, 30, 10);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var unit = new GameObject("unit").AddComponent<RTSUnit>();
        unit.transform.position = A;
        unit.moveSpeed = 5;
        unit.SearchPath(B);
        PlayerLoop.RunFrames(2);
        Input.SetMousePosition(Vector3.zero);   // the screen's corner looks past the floor
        Input.SetMouseButton(1, true);
        PlayerLoop.RunFrames(1);
        Input.SetMouseButton(1, false);
        Assert.True(PlayerLoop.RunUntil(() => Vector3.Distance(unit.transform.position, B) < 0.1f, 600));
        Assert.Empty(errors);
    }
}
