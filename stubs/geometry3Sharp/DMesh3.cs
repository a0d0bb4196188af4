// Stand-in for g3.DMesh3 (geometry3Sharp): a compact triangle mesh (ids 0..count-1) with the validity check the callers use (every edge used by at most two triangles, no degenerate or repeated-vertex triangles).
using System.Collections.Generic;

namespace g3
{
    public class DMesh3
    {
        readonly List<Vector3d> m_Vertices = new List<Vector3d>();
        readonly List<Index3i> m_Triangles = new List<Index3i>();

        public int VertexCount => m_Vertices.Count;
        public int TriangleCount => m_Triangles.Count;

        public int AppendVertex(Vector3d v) { m_Vertices.Add(v); return m_Vertices.Count - 1; }
        /// <summary>
        /// Appends without checks. g3's AppendTriangle instead refuses a triangle with a repeated
        /// or out-of-range vertex, or one that would be a third on an edge, and returns an invalid
        /// id; here only CheckValidity catches these.
        /// </summary>
        public int AppendTriangle(int a, int b, int c) { m_Triangles.Add(new Index3i(a, b, c)); return m_Triangles.Count - 1; }
        public int AppendTriangle(Index3i t) { return AppendTriangle(t.a, t.b, t.c); }

        public Vector3d GetVertex(int vid) => m_Vertices[vid];
        public Vector3f GetVertexf(int vid) { var v = m_Vertices[vid]; return new Vector3f((float)v.x, (float)v.y, (float)v.z); }
        public Index3i GetTriangle(int tid) => m_Triangles[tid];

        public bool CheckValidity()
        {
            var edgeUse = new Dictionary<(int, int), int>();
            foreach (var t in m_Triangles)
            {
                if (t.a == t.b || t.b == t.c || t.a == t.c) return false;
                if (t.a < 0 || t.b < 0 || t.c < 0 || t.a >= VertexCount || t.b >= VertexCount || t.c >= VertexCount) return false;
                foreach (var e in new[] { (t.a, t.b), (t.b, t.c), (t.c, t.a) })
                {
                    var key = e.Item1 < e.Item2 ? e : (e.Item2, e.Item1);
                    edgeUse.TryGetValue(key, out int n);
                    if (n >= 2) return false;
                    edgeUse[key] = n + 1;
                }
            }
            return true;
        }
    }
}
