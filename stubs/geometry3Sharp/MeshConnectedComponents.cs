// Stand-in for g3.MeshConnectedComponents (geometry3Sharp): splits a mesh into pieces of triangles joined through shared vertices; each piece is a new compact mesh.
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    public class MeshConnectedComponents
    {
        public static DMesh3[] Separate(DMesh3 mesh)
        {
            int n = mesh.VertexCount;
            var parent = Enumerable.Range(0, n).ToArray();
            int Find(int x) { while (parent[x] != x) { parent[x] = parent[parent[x]]; x = parent[x]; } return x; }
            for (int t = 0; t < mesh.TriangleCount; t++)
            {
                var tri = mesh.GetTriangle(t);
                parent[Find(tri.b)] = Find(tri.a);
                parent[Find(tri.c)] = Find(tri.a);
            }
            var pieces = new Dictionary<int, (DMesh3 mesh, Dictionary<int, int> map)>();
            var order = new List<int>();
            for (int t = 0; t < mesh.TriangleCount; t++)
            {
                var tri = mesh.GetTriangle(t);
                int root = Find(tri.a);
                if (!pieces.TryGetValue(root, out var piece)) { piece = (new DMesh3(), new Dictionary<int, int>()); pieces[root] = piece; order.Add(root); }
                int Map(int v) { if (!piece.map.TryGetValue(v, out int id)) { id = piece.mesh.AppendVertex(mesh.GetVertex(v)); piece.map[v] = id; } return id; }
                piece.mesh.AppendTriangle(Map(tri.a), Map(tri.b), Map(tri.c));
            }
            return order.Select(r => pieces[r].mesh).ToArray();
        }

        /// <summary>The piece with the most triangles (an empty mesh when there is none).</summary>
        public static DMesh3 LargestT(DMesh3 mesh)
        {
            var pieces = Separate(mesh);
            return pieces.Length == 0 ? new DMesh3() : pieces.OrderByDescending(p => p.TriangleCount).First();
        }
    }
}
