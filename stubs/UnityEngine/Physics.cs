// Stand-in for UnityEngine.Physics (PhysX queries): ray, line and sphere casts and overlap tests
// against the colliders the program places. No rigid bodies are simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        const float Inf = float.PositiveInfinity;

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Raycast(origin, direction, out _, distance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Nearest(origin, 0f, direction, distance, layerMask, out hitInfo);
        public static bool Raycast(Ray ray, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out _, distance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
        public static RaycastHit[] RaycastAll(Ray ray, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => All(ray.origin, 0f, ray.direction, distance, layerMask);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => All(origin, 0f, direction, distance, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
            => Linecast(start, end, out _, layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
            => Nearest(start, 0f, end - start, (end - start).magnitude, layerMask, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Nearest(origin, radius, direction, distance, layerMask, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Nearest(ray.origin, radius, ray.direction, distance, layerMask, out _);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Nearest(ray.origin, radius, ray.direction, distance, layerMask, out hitInfo);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => All(ray.origin, radius, ray.direction, distance, layerMask);

        // bodies are not solved, so there are no contacts to ignore
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
            => OverlapSphere(position, radius, layerMask).Length > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var result = new List<Collider>();
            foreach (Collider c in Collider.Live(layerMask))
                if (c.Distance(position) <= radius) result.Add(c);
            return result.ToArray();
        }

        static bool Nearest(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Collider.Live(layerMask))
                if (Cast(c, origin, radius, direction, distance, out RaycastHit h) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            return found;
        }

        static RaycastHit[] All(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
        {
            var result = new List<RaycastHit>();
            foreach (Collider c in Collider.Live(layerMask))
                if (Cast(c, origin, radius, direction, distance, out RaycastHit h)) result.Add(h);
            return result.ToArray();
        }

        // Sweeps a sphere (a ray when radius is 0) against one collider. As in Unity, a collider the
        // sweep starts inside of is not reported.
        internal static bool Cast(Collider c, Vector3 origin, float radius, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            float len = direction.magnitude;
            if (len < 1e-9f || c.Distance(origin) <= radius) return false;
            Vector3 d = direction / len;
            float t = c.Enter(origin, d, radius);
            if (!(t <= maxDistance)) return false;
            // The entry into the inflated shape is exact for spheres and faces; near box edges and
            // corners it is refined by stepping the free distance.
            int i = 0;
            for (float gap; (gap = c.Distance(origin + d * t) - radius) > 1e-4f; i++)
            {
                t += gap;
                if (t > maxDistance || i > 64) return false;
            }
            Vector3 centre = origin + d * t;
            Vector3 q = c.ClosestPoint(centre);
            hit.point = radius > 0f ? q : centre;
            hit.normal = (centre - q).sqrMagnitude > 1e-12f ? (centre - q).normalized : -d;
            hit.distance = t;
            hit.collider = c;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct LayerMask
    {
        static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        // Unity reads layer names from the project's settings; here a new name takes the next
        // free user layer (8..31), so a name always maps to the same layer within a run.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = s_Names.IndexOf(layerName);
            if (i >= 0) return i;
            if (s_Names.Count >= 32) return -1;
            s_Names.Add(layerName);
            return s_Names.Count - 1;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Count ? s_Names[layer] : "";
    }
}
