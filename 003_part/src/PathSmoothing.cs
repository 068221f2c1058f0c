/*
 * Reshapes a path held as an Array of Vector3 points, choosing the method in SmoothPath. LOS
 * smoothing drops middle points when the shortcut past them is clear of colliders and stays
 * walkable. Mean smoothing averages each inner point with its neighbours. The combined method runs
 * LOS, pads long segments near corners and then averages. Grid size, agent radius and graph type
 * come from NodeGeneratorJS, and walkability comes from PathFinderJS.
 */
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class PathSmoothing : MonoBehaviour
{
    public static Array SmoothPath(Array p, _PathSmoothing method)
    {
        if (method == _PathSmoothing.Mean)
            p = WeightedMeanSmoothPath5(p);
        else if (method == _PathSmoothing.LOS)
            p = LOSPathSmoothing(p);
        else if (method == _PathSmoothing.MeanLOS)
            p = MeanLOSSmoothing(p);
        else
            if (NodeGeneratorJS.GetGraphType() == _GraphType.AGrid)
                p = LOSPathSmoothing(p);
        return p;
    }

    /// <summary>
    /// Keeps only the points where the direction of travel changes, plus the last point; the first
    /// point is not kept. Unity's Vector3 inequality is approximate, so nearly collinear points
    /// count as straight.
    /// </summary>
    public static Array GetKeyNodes1(Array p)
    {
        Array newArray = new Array();
        for (int i = 1; i < p.length - 1; i++)
        {
            Vector3 LastPos = (Vector3)p[i - 1];
            Vector3 PointPos = (Vector3)p[i];
            Vector3 NextPos = (Vector3)p[i + 1];

            Vector3 prev = (PointPos - LastPos).normalized;
            Vector3 next = (NextPos - PointPos).normalized;
            if (prev != next)
            {
                newArray.Add(p[i]);
            }
        }
        newArray.Add(p[p.length - 1]);
        return newArray;
    }

    public static Array LOSPathSmoothing(Array p)
    {
        int i = 0;
        float gridSize = NodeGeneratorJS.GetGridSize();
        float radius = NodeGeneratorJS.nodeGenerator.agentRadius;
        bool hited = false;

        Vector3 startPos;
        Vector3 endPos;
        // Each pass tries to drop p[i + 1] by joining p[i] straight to p[i + 2]. After a removal i
        // stays put, so the next point is tried against the same start, and only a failed check
        // advances i. The Array is edited in place.
        while (i + 2 < p.length)
        {
            hited = false;

            startPos = (Vector3)p[i];
            endPos = (Vector3)p[i + 2];

            Vector3 dir = endPos - startPos;
            RaycastHit hit;
            // A sphere of the agent's radius is swept along the shortcut, so the agent's whole
            // width must clear colliders, not just its centre line.
            if (!Physics.SphereCast(startPos, radius, dir, out hit, Vector3.Distance(endPos, startPos)))
            {
                // Samples the shortcut about every two cells: with gridSize 1 and length 5, count
                // is 3 and the test covers the points at 0, 1/3 and 2/3 of the way. Graph types
                // other than Grid and AGrid skip this test.
                int count = (int)Mathf.Max(1, Mathf.Ceil(Vector3.Distance(startPos, endPos) / (gridSize * 2)));
                bool hitedOutside = false;
                for (int j = 0; j < count; j++)
                {
                    Vector3 point = startPos + (endPos - startPos) * ((float)j / count);
                    if (NodeGeneratorJS.GetGraphType() == _GraphType.Grid)
                    {
                        if (!PathFinderJS.IsWithinWalkableArea(point))
                        {
                            hitedOutside = true;
                            break;
                        }
                    }
                    else
                    if (NodeGeneratorJS.GetGraphType() == _GraphType.AGrid)
                    {
                        if (!PathFinderJS.IsWithinWalkableAreaA(point))
                        {
                            hitedOutside = true;
                            break;
                        }
                    }
                }
                if (!hitedOutside)
                {
                    p.RemoveAt(i + 1);
                }
                else
                {
                    hited = true;
                }
            }
            else
            {
                hited = true;
            }
            if (hited)
                i++;
        }
        return p;
    }

    public static Array MeanLOSSmoothing(Array p)
    {
        // The first-segment check below reads p[1], so it needs at least two points.
        if (p.length < 2)
            return p;
        float gridSize = NodeGeneratorJS.GetGridSize();
        p = LOSPathSmoothing(p);
        Vector3 Pos1;
        Vector3 Pos2;
        Vector3 Pos3;
        Array newP = new Array();
        newP.Add(p[0]);

        float dist = Vector3.Distance((Vector3)p[0], (Vector3)p[1]);
        // Only a first segment longer than two cells gets the extra points. With gridSize 1 and
        // length 5, points at distances 1 and 2 follow p[0].
        if (dist > gridSize * 2)
        {
            Pos2 = (Vector3)p[1];
            Pos1 = (Vector3)p[0];
            Vector3 dir = (Pos2 - Pos1).normalized;
            newP.Add(Pos1 + dir * gridSize * 1);
            newP.Add(Pos1 + dir * gridSize * 2);
        }
        float dist1;
        float dist2;
        for (int i = 1; i < p.Count - 1; i++)
        {
            Pos1 = (Vector3)p[i - 1];
            Pos2 = (Vector3)p[i];
            Pos3 = (Vector3)p[i + 1];
            dist1 = Vector3.Distance(Pos2, Pos1);
            dist2 = Vector3.Distance(Pos2, Pos3);
            // Points before a corner are added only when the incoming segment is longer than five
            // cells, and points after it only when the outgoing segment is longer than two. With
            // gridSize 1 and an incoming length of 6, the new points sit 2 and 1 cells before
            // p[i].
            if (dist1 > gridSize * 5)
            {
                Vector3 dir1 = (Pos1 - Pos2).normalized;
                newP.Add(Pos2 + dir1 * gridSize * 2);
                newP.Add(Pos2 + dir1 * gridSize * 1);
            }
            newP.Add(p[i]);
            if (dist2 > gridSize * 2)
            {
                Vector3 dir2 = (Pos3 - Pos2).normalized;
                newP.Add(Pos2 + dir2 * gridSize * 1);
                newP.Add(Pos2 + dir2 * gridSize * 2);
            }
        }
        newP.Add(p[p.Count - 1]);
        newP = WeightedMeanSmoothPath5(newP);
        return newP;
    }

    public static Array WeightedMeanSmoothPath5(Array path)
    {
        // Works on a builtin array, updated in place from the front, so each average reads earlier
        // neighbours that are already smoothed. The first and last points never move.
        Vector3[] points = (Vector3[])path.ToBuiltin(typeof(Vector3));
        for (int i = 1; i < points.Length - 1; i++)
        {
            if (i == 0)
            {
                if (points.Length >= 3)
                    points[i] = (points[i] + points[i + 1] + points[i + 2]) / 3;
                else
                    break;
            }
            else if (i == 1)
            {
                if (points.Length == 3)
                {
                    points[i] = (points[i - 1] + points[i] + points[i + 1]) / 3;
                }
                if (points.Length >= 4)
                {
                    // With four or more points, point 1 becomes the plain mean of points 0 to 3; a
                    // three-point path uses points 0 to 2 instead.
                    points[i] = (points[i - 1] + points[i] + points[i + 1] + points[i + 2]) / 4;
                }
                else
                    break;
            }
            else if (i == points.Length - 2)
            {
                if (points.Length == 3)
                {
                    points[i] = (points[i - 1] + points[i] + points[i + 1]) / 3;
                }
                if (points.Length >= 4)
                {
                    points[i] = (points[i - 2] + points[i - 1] + points[i] + points[i + 1]) / 4;
                }
                else
                    break;
            }
            else if (i == points.Length - 1)
            {
                if (points.Length >= 3)
                    points[i] = (points[i - 2] + points[i - 1] + points[i]) / 3;
                else
                    break;
            }
            else
            {
                // Inner points, reached only when the path has at least five points, use weights
                // 0.5, 1.25, 5, 1.25 and 0.5, which sum to 8.5. The point itself therefore keeps
                // about 59 percent of the result.
                points[i] = (points[i - 2] * 0.5f + points[i - 1] * 1.25f + points[i] * 5 + points[i + 1] * 1.25f + points[i + 2] * 0.5f) / 8.5f;
            }
        }
        return new Array((System.Collections.IEnumerable)points);
    }
}
