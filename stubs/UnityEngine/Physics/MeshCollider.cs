// Stand-in for UnityEngine.MeshCollider (Unity engine): a triangle collider baked from sharedMesh; rays hit front faces only.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        Mesh m_SharedMesh;
        bool m_Assigned;
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        /// <summary>The mesh used for collision; it is baked when assigned (re-assign after changing the mesh).
        /// Added to an object with a MeshFilter, the collider takes that filter's mesh.</summary>
        public Mesh sharedMesh
        {
            get { TakeFilterMesh(); return m_SharedMesh; }
            set { m_Assigned = true; m_SharedMesh = value; Bake(); }
        }

        public bool convex { get; set; }

        public override Bounds bounds
        {
            get
            {
                TakeFilterMesh();
                if (m_Vertices.Length == 0) return base.bounds;
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(m_Vertices[0]), Vector3.zero);
                foreach (var v in m_Vertices) b.Encapsulate(m.MultiplyPoint3x4(v));
                return b;
            }
        }

        void TakeFilterMesh()
        {
            if (m_Assigned || gameObject == null) return;
            m_Assigned = true;
            var filter = GetComponent<MeshFilter>();
            m_SharedMesh = filter == null ? null : filter.sharedMesh;
            Bake();
        }

        void Bake()
        {
            bool readable = m_SharedMesh != null && m_SharedMesh.isReadable;
            m_Vertices = readable ? m_SharedMesh.vertices : new Vector3[0];
            m_Triangles = readable ? m_SharedMesh.triangles : new int[0];
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit)
        {
            TakeFilterMesh();
            var m = transform.localToWorldMatrix;
            var world = new Vector3[m_Vertices.Length];
            for (int i = 0; i < world.Length; i++) world[i] = m.MultiplyPoint3x4(m_Vertices[i]);

            Vector3 o = ray.origin, d = ray.direction;
            float best = maxDistance;
            int bestTri = -1;
            float bestU = 0f, bestV = 0f;
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
            {
                Vector3 a = world[m_Triangles[t]], b = world[m_Triangles[t + 1]], c = world[m_Triangles[t + 2]];
                Vector3 e1 = b - a, e2 = c - a;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                // det > 0 exactly when the ray meets the clockwise (front) side; back faces and edge-on triangles are skipped.
                if (det < 1e-12f) continue;
                float inv = 1f / det;
                Vector3 s = o - a;
                // A hair's tolerance on the edges, so a ray through the edge two triangles share meets one of them (rounding could miss both).
                float u = Vector3.Dot(s, p) * inv;
                if (u < -1e-5f || u > 1f + 1e-5f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) * inv;
                if (v < -1e-5f || u + v > 1f + 1e-5f) continue;
                float dist = Vector3.Dot(e2, q) * inv;
                if (dist < 0f || dist > best) continue;
                best = dist; bestTri = t / 3; bestU = u; bestV = v;
            }
            if (bestTri < 0) return false;

            int i0 = m_Triangles[bestTri * 3], i1 = m_Triangles[bestTri * 3 + 1], i2 = m_Triangles[bestTri * 3 + 2];
            hit.m_Point = ray.GetPoint(best);
            hit.m_Normal = Vector3.Cross(world[i1] - world[i0], world[i2] - world[i0]).normalized;
            hit.m_Distance = best;
            hit.m_FaceID = bestTri;
            hit.m_Barycentric = new Vector3(1f - bestU - bestV, bestU, bestV);
            return true;
        }

        /// <summary>A sphere swept against the triangles' front faces and their edges; the hit triangle's index is kept.</summary>
        internal override bool SweepSphereShape(Ray ray, float radius, float maxDistance, ref RaycastHit hit)
        {
            var world = WorldVertices();
            bool found = false;
            float best = 0f;
            Vector3 bestNormal = Vector3.zero;
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
            {
                if (!Physics.SweepTriangle(ray.origin, ray.direction, radius, world[m_Triangles[t]], world[m_Triangles[t + 1]], world[m_Triangles[t + 2]], out float dist, out Vector3 normal)) continue;
                if (found && dist >= best) continue;
                found = true; best = dist; bestNormal = normal; hit.m_FaceID = t / 3;
            }
            return Physics.SetHit(ref hit, ray, radius, maxDistance, found, best, bestNormal);
        }

        /// <summary>True when the sphere touches a triangle (the surface only, as Unity's non-convex mesh colliders).</summary>
        internal override bool OverlapSphereShape(Vector3 center, float radius)
        {
            var world = WorldVertices();
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
                if ((Physics.ClosestPointOnTriangle(center, world[m_Triangles[t]], world[m_Triangles[t + 1]], world[m_Triangles[t + 2]]) - center).sqrMagnitude <= radius * radius) return true;
            return false;
        }

        Vector3[] WorldVertices()
        {
            TakeFilterMesh();
            var m = transform.localToWorldMatrix;
            var world = new Vector3[m_Vertices.Length];
            for (int i = 0; i < world.Length; i++) world[i] = m.MultiplyPoint3x4(m_Vertices[i]);
            return world;
        }
    }
}
