// Stand-in for Unity's physics queries (not Unity's code): every collider is the world axis-aligned
// box around its local box (BoxCollider center/size, a MeshCollider's mesh bounds, else the unit
// cube) placed by the object's transform. Rays and box casts test those boxes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => WorldBox(transform, localBounds);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy) return false;
            return Physics.Hit(this, bounds, ray, maxDistance, out hitInfo);
        }

        internal static Bounds WorldBox(Transform t, Bounds local) => Box(local, t.TransformPoint);
        /// <summary>The axis-aligned box around the 8 mapped corners.</summary>
        internal static Bounds Box(Bounds local, System.Func<Vector3, Vector3> map)
        {
            Vector3 mn = local.min, mx = local.max;
            var b = new Bounds(map(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(map(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds localBounds => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        public Mesh sharedMesh { get => mesh ?? GetComponent<MeshFilter>()?.sharedMesh; set => mesh = value; }
        internal override Bounds localBounds => sharedMesh ? sharedMesh.bounds : base.localBounds;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static IEnumerable<Collider> Colliders(int mask)
        {
            foreach (var go in Engine.objects.ToArray())
                if (go.activeInHierarchy && (mask & (1 << go.layer)) != 0)
                    foreach (var c in go.comps) if (c is Collider col && col.enabled) yield return col;
        }
        internal static bool Hit(Collider c, Bounds b, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!b.IntersectRay(ray, out float d) || d > maxDistance) return false;
            Vector3 p = ray.GetPoint(d), n = Vector3.zero, rel = p - b.center;
            int axis = 0; float best = -1;
            for (int i = 0; i < 3; i++) { float e = b.extents[i] > 1e-6f ? Mathf.Abs(rel[i]) / b.extents[i] : 1; if (e > best) { best = e; axis = i; } }
            n[axis] = rel[axis] >= 0 ? 1 : -1;
            hit = new RaycastHit { point = p, normal = n, distance = d, collider = c };
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask)) if (Hit(c, c.bounds, ray, maxDistance, out var h)) hits.Add(h);
            // Hits are sorted nearest first, while Unity's RaycastAll makes no promise about the
            // order of its hits. BoxCastAll here returns its hits in collider order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Sweeps the box (its axis-aligned hull under orientation) along direction: a ray
        /// against each collider's box grown by the half extents. Boxes overlapping at the start hit at 0.</summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Bounds hull = Collider.Box(new Bounds(Vector3.zero, halfExtents * 2), p => orientation * p);
            var ray = new Ray(center, direction);
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask))
            {
                var b = c.bounds; b.extents += hull.extents;
                if (Hit(c, b, ray, maxDistance, out var h)) { h.point = c.bounds.ClosestPoint(h.point); hits.Add(h); }
            }
            return hits.ToArray();
        }
    }
}
