// Stand-in for the DebugDraw debug-line helper script: draws nothing.
using UnityEngine;

public static class DebugDraw
{
    public static void Rect(Vector3 center, float width, float length, Color color, float duration) { }
}
