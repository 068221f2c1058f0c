// Stand-in for Path by AngryAnt (PathRuntime: Navigator, Path, Connection, Waypoint): no navigation graph, so a seek
// answers at once with the straight path from the navigator's position to its target.
using System.Collections.Generic;
using UnityEngine;

namespace PathRuntime
{
    public class Waypoint
    {
        public Vector3 Position;
        public float Radius;

        public bool Contains(Vector3 position) { return (position - Position).magnitude <= Radius; }
    }

    public class Connection
    {
        public Waypoint From;
        public Waypoint To;
    }

    public class Path
    {
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public Waypoint EndNode;
        public readonly List<Connection> Segments = new List<Connection>();
    }

    public class Navigator : MonoBehaviour
    {
        public Vector3 targetPosition;
        public float width;
        public bool takeShortcuts = true;
        public LayerMask pathBlockingLayers;

        /// <summary>Seeks again towards targetPosition and sends OnNewPath(Path) to this object.</summary>
        public void ReSeek()
        {
            Path path = new Path();
            path.StartPosition = transform.position;
            path.EndPosition = targetPosition;
            SendMessage("OnNewPath", path, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>True when a sphere of the navigator's width passes from one point to the other without hitting a blocking layer.</summary>
        public bool DirectPath(Vector3 from, Vector3 to)
        {
            Vector3 line = to - from;
            if (pathBlockingLayers.value == 0 || line.magnitude <= 0f) return true;
            return !Physics.SphereCast(new Ray(from, line), width / 2, line.magnitude, pathBlockingLayers.value);
        }
    }
}
