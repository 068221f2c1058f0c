// Scene helpers for the tests of 002_part and 003_part: the start program's parts scene, and a floor whose wall may cut it in two.
using UnityEngine;
using Xunit;
using Array = UnityScript.Lang.Array;

[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

static class PartsScene
{
    // The start program's "Parts" scene with the given generator, loaded as `run parts --graph NAME` loads it.
    public static void Load(_GraphType graph = _GraphType.Grid)
    {
        PlayerLoop.Reset();
        PartsScenes.Graph = graph;   // the start's --graph
        PartsScenes.Register();
        Application.LoadLevel(PartsScenes.Parts);
        PlayerLoop.RunFrames(1);
    }

    public static GameObject Box(Vector3 centre, Vector3 size)
    {
        var go = new GameObject("box");
        go.transform.position = centre;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    // A 20x20 floor (top at y=0) with a wall 3 high over x 9..11 from z=0 to wallEnd; a Grid graph built over it.
    public static NodeGeneratorJS Grid(float wallEnd, _PathSmoothing smoothing = _PathSmoothing.MeanLOS)
    {
        PlayerLoop.Reset();
        Box(new Vector3(10, -0.5f, 10), new Vector3(20, 1, 20));
        Box(new Vector3(10, 1.5f, wallEnd / 2), new Vector3(2, 3, wallEnd));
        var gen = new GameObject("nav").AddComponent<NodeGeneratorJS>();
        gen.graphType = _GraphType.Grid;
        gen.area = new Area(0, 0, 20, 20);
        gen.walkableLayer = 1;
        gen.agentRadius = 0.4f;
        gen.GetComponent<PathFinderJS>().pathSmoothing = smoothing;
        PlayerLoop.RunFrames(1);
        return gen;
    }

    public static Vector3[] Path(Vector3 from, Vector3 to)
    {
        Array got = null;
        PathFinderJS.GetPath(from, to, new CompilerGenerated.PathCallback(p => got = p));
        PlayerLoop.RunUntil(() => got != null, 100);
        return (Vector3[])got.ToBuiltin(typeof(Vector3));
    }

    public static bool InWall(Vector3 p, float wallEnd) => p.x > 9 && p.x < 11 && p.z < wallEnd;
}
