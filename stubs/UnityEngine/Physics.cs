// Stand-in for Unity's physics queries: colliders are world-space boxes; Raycast and CapsuleCast test against them.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger { get; }
        public bool enabled { get; set; } = true;
        /// <summary>World bounds; the base collider is a unit box under its transform.</summary>
        public virtual Bounds bounds => Geometry.WorldBox(transform, Vector3.zero, Vector3.one);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Geometry.WorldBox(transform, center, size);
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        static Collider[] Colliders() => Engine.Find<Collider>(false).Where(c => c.enabled).ToArray();

        /// <summary>Nearest box in front of the origin; boxes the ray starts inside are not hit (as in Unity).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (var c in Colliders())
            {
                var b = c.bounds;
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out var d) || d > maxDistance || d >= best) continue;
                best = d;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider is not null;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance);

        /// <summary>Sweeps the capsule (segment point1-point2, radius) along direction: each box grown by the radius is
        /// tested with rays from points along the segment. Boxes the capsule overlaps at the start are ignored.</summary>
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity)
        {
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(point1, point2) / Mathf.Max(radius, 0.01f)));
            foreach (var c in Colliders())
            {
                var b = c.bounds;
                b.Expand(radius * 2f);
                bool overlapping = false, hit = false;
                for (int i = 0; i <= steps && !overlapping; i++)
                {
                    var p = Vector3.Lerp(point1, point2, (float)i / steps);
                    if (b.Contains(p)) overlapping = true;
                    else if (b.IntersectRay(new Ray(p, direction), out var d) && d <= maxDistance) hit = true;
                }
                if (hit && !overlapping) return true;
            }
            return false;
        }
    }
}
