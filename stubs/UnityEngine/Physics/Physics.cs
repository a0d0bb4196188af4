// Stand-in for UnityEngine.Physics (Unity engine): ray casts, sphere casts and sphere overlap tests against the enabled colliders
// of the loaded scenes, computed from each collider's shape (sphere, box, capsule, mesh). No simulation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;
        /// <summary>
        /// Only stored: nothing in this stub moves a body by it, while Unity's simulation
        /// accelerates each non-kinematic body with useGravity set by this value every physics
        /// step.
        /// </summary>
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>The nearest hit along the ray; a ray starting inside a collider does not hit it.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Every collider the ray enters within maxDistance, one hit each, in no particular order (as Unity).</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
                if (c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            return hits.ToArray();
        }

        /// <summary>RaycastAll's hits written into results, as many as fit; returns how many were written.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = System.Math.Min(hits.Length, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        /// <summary>The nearest collider a sphere meets when swept along direction; colliders the sphere already overlaps at the start are not reported (as Unity).</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var ray = new Ray(origin, direction);
            hitInfo = default;
            bool found = false;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                if (c.OverlapSphereShape(origin, radius)) continue;
                var hit = new RaycastHit { m_FaceID = -1 };
                if (!c.SweepSphereShape(ray, radius, maxDistance, ref hit) || (found && hit.distance >= hitInfo.distance)) continue;
                hit.m_Collider = c;
                hitInfo = hit;
                found = true;
            }
            return found;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Every collider the swept sphere meets; one overlapping at the start has distance 0, point zero and the normal against the sweep (as Unity).</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                var hit = new RaycastHit { m_FaceID = -1, m_Collider = c };
                if (c.OverlapSphereShape(origin, radius))
                {
                    hit.m_Normal = -ray.direction;
                    hits.Add(hit);
                }
                else if (c.SweepSphereShape(ray, radius, maxDistance, ref hit))
                {
                    hit.m_Collider = c;
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        /// <summary>A box swept along direction, approximated by the sphere around the box (half-diagonal radius): the nearest collider met.</summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The orientation is not read. For halfExtents (1, 2, 2) the sphere's radius is 3, so
            // colliders up to 2 units beyond the box's narrow faces are met, which Unity's true
            // box cast would miss.
            return SphereCast(center, halfExtents.magnitude, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out RaycastHit hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>The colliders a sphere at position touches.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask, queryTriggerInteraction).Where(c => c.OverlapSphereShape(position, radius)).ToArray();
        }

        /// <summary>True when a sphere at position touches any collider.</summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask, queryTriggerInteraction).Any(c => c.OverlapSphereShape(position, radius));
        }

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        #region Shape tests used by the colliders (d is a unit direction; t the distance along it; false when the origin is inside)

        /// <summary>Fills a sweep's hit from the distance and normal of the shape grown by the radius: the point is on the shape itself.</summary>
        internal static bool SetHit(ref RaycastHit hit, Ray ray, float radius, float maxDistance, bool found, float t, Vector3 normal)
        {
            if (!found || t > maxDistance) return false;
            hit.m_Distance = t;
            hit.m_Normal = normal;
            hit.m_Point = ray.GetPoint(t) - normal * radius;
            return true;
        }

        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 center, float radius, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 m = o - center;
            float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f || b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            normal = (o + d * t - center).normalized;
            return true;
        }

        /// <summary>The capsule around segment a-b (a sphere when a == b).</summary>
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float radius, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            if ((ClosestPointOnSegment(o, a, b) - o).sqrMagnitude <= radius * radius) return false;
            bool found = false;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
                float k2 = baba - bard * bard, k1 = baba * Vector3.Dot(oa, d) - baoa * bard, k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - radius * radius * baba;
                float h = k1 * k1 - k2 * k0;
                if (k2 > 1e-12f && h >= 0f)
                {
                    float tc = (-k1 - Mathf.Sqrt(h)) / k2, y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba)
                    {
                        t = tc; found = true;
                        normal = (oa + d * tc - ba * (y / baba)).normalized;
                    }
                }
            }
            foreach (var end in new[] { a, b })
                if (RaySphere(o, d, end, radius, out float ts, out Vector3 ns) && (!found || ts < t)) { t = ts; normal = ns; found = true; }
            return found;
        }

        /// <summary>An axis-aligned box centred on the origin of the frame o and d are given in.</summary>
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 half, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -half[i] || o[i] > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                float enter = Mathf.Min(t1, t2), exit = Mathf.Max(t1, t2);
                if (enter > tMin)
                {
                    tMin = enter;
                    normal = Vector3.zero;
                    normal[i] = d[i] > 0f ? -1f : 1f;
                }
                tMax = Mathf.Min(tMax, exit);
            }
            if (tMin > tMax || tMin < 0f) return false;
            t = tMin;
            return true;
        }

        /// <summary>Front side only: the side the triangle's normal Cross(b - a, c - a) points to.</summary>
        internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (det < 1e-12f) return false;
            Vector3 s = o - a, q = Vector3.Cross(s, e1);
            float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(d, q) / det;
            if (u < 0f || u > 1f || v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) / det;
            return t >= 0f;
        }

        /// <summary>A sphere swept against a triangle: its front face lifted by the radius, and its three edges as capsules.</summary>
        internal static bool SweepTriangle(Vector3 o, Vector3 d, float radius, Vector3 a, Vector3 b, Vector3 c, out float t, out Vector3 normal)
        {
            normal = Vector3.Cross(b - a, c - a).normalized;
            Vector3 lift = normal * radius;
            bool found = RayTriangle(o, d, a + lift, b + lift, c + lift, out t);
            if (radius <= 0f) return found;
            Vector3[] corners = { a, b, c };
            for (int i = 0; i < 3; i++)
                if (RayCapsule(o, d, corners[i], corners[(i + 1) % 3], radius, out float te, out Vector3 ne) && (!found || te < t)) { t = te; normal = ne; found = true; }
            return found;
        }

        internal static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 <= 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        internal static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        #endregion
    }
}
