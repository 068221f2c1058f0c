// Rules 003_part's path finding rests on: the binary heap's order, smoothing, an unreachable target.
using System.Linq;
using UnityEngine;
using Xunit;
using Array = UnityScript.Lang.Array;

/// <summary>
/// Shares the "Engine" collection, which is defined with parallel runs turned off, so these tests
/// never run alongside other tests that use the one player loop and scene.
/// </summary>
[Collection("Engine")]
public class PathRuleTests
{
    [Fact]
    public void BinaryHeapPopsLowestScoreFirst()
    {
        BinaryHeap.ResetList();
        var list = new Array();
        foreach (float f in new[] { 5f, 3, 8, 1, 4 })
        {
            // Each node is added at the list's end before InsertToListA is called with its score,
            // so the insert can move it up from there; the list it returns replaces the old one.
            list.Add(new ANode(0) { scoreF = f });
            list = BinaryHeap.InsertToListA(list, f);
        }
        var popped = new System.Collections.Generic.List<float>();
        // A pop works as a heap pop: read the root, move the last item into slot 0, drop the last
        // slot, then RemoveFromListA(list, 0) moves the new root down to its place.
        while (list.Count > 0)
        {
            popped.Add(((ANode)list[0]).scoreF);
            list[0] = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            list = BinaryHeap.RemoveFromListA(list, 0);
        }
        // With 5, 3, 8, 1 and 4 inserted, the roots come out as 1, 3, 4, 5, 8, so the list kept
        // the lowest score at slot 0 after every insert and removal.
        Assert.Equal(new[] { 1f, 3, 4, 5, 8 }, popped);
    }

    [Fact]
    public void SmoothingAveragesInPlaceAndKeepsCorners()
    {
        // Five points in a straight line at x = 0 to 4; unsmoothed, each x equals its index.
        var line = new Array(Enumerable.Range(0, 5).Select(x => (object)new Vector3(x, 0, 0)));
        float[] xs = ((Vector3[])PathSmoothing.WeightedMeanSmoothPath5(line).ToBuiltin(typeof(Vector3))).Select(v => v.x).ToArray();
        // The ends stay at 0 and 4, but the inner points drift to 1.5, 2.0735 and 2.6434 instead
        // of 1, 2 and 3, because the averaging is done in place and each point reads neighbours
        // that were already moved.
        Assert.Equal(new[] { 0, 1.5f, 2.0735f, 2.6434f, 4 }, xs, new FloatTolerance());

        var bend = new Array(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 1), new Vector3(2, 0, 2) });
        // An L-shaped route: the key nodes are the corner (2,0,0) and the end (2,0,2); the start
        // and the points in the straight runs are dropped.
        Assert.Equal(new[] { new Vector3(2, 0, 0), new Vector3(2, 0, 2) }, (Vector3[])PathSmoothing.GetKeyNodes1(bend).ToBuiltin(typeof(Vector3)));
    }

    [Fact]
    public void UnreachableTargetGivesEmptyPathOrStopsAtTheNearestReachableNode()
    {
        // The wall runs from z=0 to z=20, the floor's full depth, so no walkable cell links the
        // two halves.
        PartsScene.Grid(20, _PathSmoothing.LOS);   // the wall cuts the floor in two sections
        Vector3 a = new Vector3(4.5f, 1, 4.5f), b = new Vector3(15.5f, 1, 4.5f);
        Node[] g = NodeGeneratorJS.GetNodeGraph();
        Assert.Equal(2, g.Where(n => n.walkable).Select(n => n.section).Distinct().Count());

        // When searching stops at the target's own section, a target in the other section gives no
        // points at all.
        PathFinderJS.pathFinder.searchToNearestCluster = false;
        Assert.Empty(PartsScene.Path(a, b));

        PathFinderJS.pathFinder.searchToNearestCluster = true;
        // When it searches to the nearest cluster, the route ends at (7.5,1,4.5), the reachable
        // node nearest b, and every point stays left of x=9, where the wall begins.
        Vector3[] p = PartsScene.Path(a, b);
        Assert.Equal(new Vector3(7.5f, 1, 4.5f), p[p.Length - 1]);
        Assert.All(p, v => Assert.True(v.x < 9));
    }

    [Fact]
    public void RectangleGraph_UnreachableTargetNearerTheStartsOwnRectangleEndsAtIt()
    {
        PartsScene.Load(_GraphType.AGrid);
        // The target on the plateau's top cannot be reached, and the start's own rectangle is
        // nearer to it than any rectangle the route could reach, so the route ends at that
        // rectangle's position.
        ANode start = PathFinderJS.GetNearestOccupiedANode(new Vector3(13, 1, 10));
        Vector3[] p = PartsScene.Path(new Vector3(13, 1, 10), new Vector3(17.5f, 3, 11.5f));   // the plateau's top
        Assert.Equal(start.pos, p[p.Length - 1]);
    }

    [Fact]
    public void TargetOnTheAreasFarEdgeIsReachedAroundTheWall()
    {
        // This wall ends at z=14, leaving a gap to go round. The target lies at x=20, on the far
        // edge of the 20x20 area, and must still be reached exactly.
        PartsScene.Grid(14, _PathSmoothing.LOS);
        var edge = new Vector3(20, 1, 10);
        Vector3[] p = PartsScene.Path(new Vector3(4.5f, 1, 4.5f), edge);
        Assert.Equal(edge, p[p.Length - 1]);
        for (int i = 1; i < p.Length; i++) Assert.False(Physics.Linecast(p[i - 1], p[i]));
    }

    [Fact]
    public void LineGraph_GoalThatSeesNoWaypointEndsTheRouteFromTheNearestOne()
    {
        PartsScene.Load(_GraphType.Line);
        var top = new Vector3(18, 2.25f, 11.5f);   // just above the plateau's top: its rim hides every waypoint
        // GetNearestNodeLine finds no waypoint for the goal, yet the route below must still end at
        // the goal itself.
        Assert.Null(PathFinderJS.GetNearestNodeLine(top));
        Vector3[] p = PartsScene.Path(new Vector3(4.5f, 1, 4.5f), top);
        Assert.Equal(top, p[p.Length - 1]);
        Assert.Contains(p, v => v.z > 14);   // round the wall's end, over the waypoints
    }

    class FloatTolerance : System.Collections.Generic.IEqualityComparer<float>
    {
        /// <summary>
        /// Values within 1e-3 count as equal, which is enough for the four-decimal figures above.
        /// </summary>
        public bool Equals(float x, float y) => System.Math.Abs(x - y) < 1e-3f;
        /// <summary>
        /// Every value gets the same hash, so no two values are split apart by hash; Equals alone
        /// decides.
        /// </summary>
        public int GetHashCode(float f) => 0;
    }
}
