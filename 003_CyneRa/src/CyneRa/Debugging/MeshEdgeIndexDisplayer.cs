/*
 * Supplies the settings and queries for labeling a mesh's vertex and edge indices. It resolves a
 * mesh from an explicit or child MeshFilter in either shared or per-renderer form. It turns
 * triangle index triples into a set of undirected edges and summarises a mesh as a short
 * count-and-position fingerprint. Highlight checks match edges regardless of the order of their
 * two vertex indices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Debugging
{
    /// <summary>
    /// Dev-only settings for inspecting mesh vertex indices and unique edge indices on a target GameObject.
    /// Edge list is built from all triangles using a sorted (min,max) key, so every unique
    /// vertex-pair that shares a triangle shows up once.
    /// </summary>
    [DisallowMultipleComponent]
    public class MeshEdgeIndexDisplayer : MonoBehaviour
    {
        /// <summary>
        /// Chooses which of the filter's meshes ResolveMesh returns.
        /// </summary>
        public enum MeshSourceMode
        {
            SharedMesh,
            MeshInstance,
        }

        [Header("Mesh source")]
        [Tooltip("SharedMesh = the asset reference (same as what BevelProcessor consumes in regen). MeshInstance = the per-renderer copy (what Unity returns from MeshFilter.mesh).")]
        public MeshSourceMode Source = MeshSourceMode.SharedMesh;

        [Tooltip("Optional explicit MeshFilter. If null, the first MeshFilter in children is used.")]
        public MeshFilter MeshFilterOverride;

        [Header("Display")]
        public bool ShowEdgeLabels = true;
        public bool ShowVertexIndices = false;
        public bool ShowVertexPositions = false;
        [Tooltip("Hide everything except entries listed in HighlightedEdges / HighlightedVertices.")]
        public bool OnlyHighlighted = false;

        [Header("Highlight")]
        [Tooltip("Vertex pairs the bevel system recorded — paste these in to see whether they still land on the bevel-target edges after reload.")]
        public Vector2Int[] HighlightedEdges;
        public List<int> HighlightedVertices = new List<int>();

        [Header("Style")]
        [Range(6, 24)] public int EdgeFontSize = 10;
        [Range(6, 24)] public int VertexFontSize = 9;
        public Color EdgeColor = new Color(0.30f, 0.90f, 0.95f);
        public Color VertexColor = new Color(0.95f, 0.85f, 0.20f);
        public Color HighlightColor = new Color(0.95f, 0.25f, 0.25f);

        [Header("Stats (populated by 'Refresh Stats')")]
        public int VertexCount;
        public int UniqueEdgeCount;
        public int TriangleCount;
        [Tooltip("Quick visual fingerprint: counts + first/last vertex local position.")]
        public string Fingerprint;

        /// <summary>
        /// Returns null when no MeshFilter is found. In MeshInstance mode, reading MeshFilter.mesh
        /// makes Unity give the renderer its own mesh copy, so the filter stops pointing at the
        /// shared asset.
        /// </summary>
        public Mesh ResolveMesh()
        {
            var mf = ResolveMeshFilter();
            if (mf == null) return null;
            return Source == MeshSourceMode.SharedMesh ? mf.sharedMesh : mf.mesh;
        }

        public MeshFilter ResolveMeshFilter()
        {
            if (MeshFilterOverride != null) return MeshFilterOverride;
            // Passing true includes inactive children. This object itself is searched before its
            // children.
            return GetComponentInChildren<MeshFilter>(true);
        }

        // Sorted (min,max) so each undirected edge maps to one key.
        public static (int, int) MakeEdgeKey(int a, int b)
            => a < b ? (a, b) : (b, a);

        /// <summary>
        /// A null array gives an empty set. The i + 2 &lt; Length check drops one or two trailing
        /// indices that do not form a full triangle. Example: {0,1,2, 2,1,3} gives (0,1), (1,2),
        /// (0,2), (1,3), (2,3), which is 5 edges, because the shared edge (1,2) is stored once.
        /// </summary>
        public static HashSet<(int, int)> BuildEdgeSet(int[] triangles)
        {
            var set = new HashSet<(int, int)>();
            if (triangles == null) return set;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                set.Add(MakeEdgeKey(a, b));
                set.Add(MakeEdgeKey(b, c));
                set.Add(MakeEdgeKey(c, a));
            }
            return set;
        }

        /// <summary>
        /// For the two triangles above on a 4-vertex mesh this yields "v4/e5/t2 first(...)
        /// last(...)", with positions printed to six decimals. A mesh with no vertices prints "-"
        /// for both positions.
        /// </summary>
        public string ComputeFingerprint(Mesh mesh)
        {
            if (mesh == null) return "(no-mesh)";
            var verts = mesh.vertices;
            var tris = mesh.triangles;
            var edges = BuildEdgeSet(tris);
            string first = verts.Length > 0 ? verts[0].ToString("F6") : "-";
            string last = verts.Length > 0 ? verts[verts.Length - 1].ToString("F6") : "-";
            return $"v{verts.Length}/e{edges.Count}/t{tris.Length / 3} first{first} last{last}";
        }

        /// <summary>
        /// Both the queried pair and each stored pair are normalised, so a query (3,7) matches a
        /// stored (7,3). The lookup is a linear scan over the array.
        /// </summary>
        public bool IsHighlightedEdge(int a, int b)
        {
            if (HighlightedEdges == null || HighlightedEdges.Length == 0) return false;
            var key = MakeEdgeKey(a, b);
            for (int i = 0; i < HighlightedEdges.Length; i++)
            {
                var h = HighlightedEdges[i];
                var hk = MakeEdgeKey(h.x, h.y);
                if (hk.Item1 == key.Item1 && hk.Item2 == key.Item2) return true;
            }
            return false;
        }

        /// <summary>
        /// A null list counts as no highlights.
        /// </summary>
        public bool IsHighlightedVertex(int index)
            => HighlightedVertices != null && HighlightedVertices.Contains(index);
    }
}
