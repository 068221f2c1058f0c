// Stand-in for UnityEngine.Physics (PhysX queries): ray, line and sphere casts and overlap tests
// against the colliders the program places, and the contacts each fixed step finds (OnTrigger*/OnCollision*
// messages); bodies pass through each other (no forces are solved).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        const float Inf = float.PositiveInfinity;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Nearest(origin, 0f, direction, distance, layerMask, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
        public static RaycastHit[] RaycastAll(Ray ray, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => All(ray.origin, 0f, ray.direction, distance, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
            => Linecast(start, end, out _, layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
            => Nearest(start, 0f, end - start, (end - start).magnitude, layerMask, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Nearest(origin, radius, direction, distance, layerMask, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => Nearest(ray.origin, radius, ray.direction, distance, layerMask, out _);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance = Inf, int layerMask = DefaultRaycastLayers)
            => All(ray.origin, radius, ray.direction, distance, layerMask);

        static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { s_Ignored.Add((a, b)); s_Ignored.Add((b, a)); }
            else { s_Ignored.Remove((a, b)); s_Ignored.Remove((b, a)); }
        }

        // The fixed step's contacts: overlapping colliders, at least one on a Rigidbody (a non-kinematic one for a
        // collision), get Enter once, Stay while they touch and Exit once when they part, on both objects (and on the
        // bodies the colliders belong to). As in Unity, a pair ends without Exit when one is destroyed or deactivated.
        internal static void Contacts()
        {
            List<Collider> live = Collider.Live(AllLayers);
            Rigidbody[] body = live.ConvertAll(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            Bounds[] box = live.ConvertAll(c => c.bounds).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = body[i], rb = body[j];
                    if (ra == rb || !(a.isTrigger || b.isTrigger) && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (box[i].Intersects(box[j]) && !s_Ignored.Contains((a, b)) && Overlap(a, b)) now.Add(s_Touching.Contains((b, a)) ? (b, a) : (a, b));
                }
            foreach (var p in now) Touch(p.Item1, p.Item2, s_Touching.Contains(p) ? "Stay" : "Enter");
            foreach (var p in s_Touching)
                if (!now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)) Touch(p.Item1, p.Item2, "Exit");
            s_Touching = now;
        }

        // Convex shapes overlap when alternately taking the nearest point of one to the other meets.
        static bool Overlap(Collider a, Collider b)
        {
            Vector3 q = b.bounds.center;
            for (int i = 0; i < 32; i++)
            {
                Vector3 p = a.ClosestPoint(q);
                q = b.ClosestPoint(p);
                if ((p - q).sqrMagnitude < 1e-8f) return true;
            }
            return false;
        }

        static void Touch(Collider a, Collider b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Tell(a, b, trigger, phase);
            Tell(b, a, trigger, phase);
        }

        static void Tell(Collider self, Collider other, bool trigger, string phase)
        {
            if (self == null || other == null) return;
            Rigidbody mine = self.GetComponentInParent<Rigidbody>(), theirs = other.GetComponentInParent<Rigidbody>();
            Vector3 point = self.ClosestPoint(other.bounds.center);
            object arg = trigger ? (object)other : new Collision
            {
                collider = other,
                relativeVelocity = (theirs != null ? theirs.velocity : Vector3.zero) - (mine != null ? mine.velocity : Vector3.zero),
                contacts = new[] { new ContactPoint { point = point } }
            };
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            Messages.SendTo(self.gameObject, message, arg);
            if (mine != null && mine.gameObject != self.gameObject) Messages.SendTo(mine.gameObject, message, arg);
        }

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
            if (float.IsPositiveInfinity(t) || t > maxDistance) return false;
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
            hit.distance = t;
            hit.collider = c;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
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
    }
}
