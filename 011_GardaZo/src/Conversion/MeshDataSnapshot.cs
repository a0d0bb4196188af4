using System.Collections.Generic;
using UnityEngine;

namespace GardaZo.Conversion
{
    /// <summary>
    /// Immutable snapshot of Unity Mesh data, safe for background thread access.
    /// </summary>
    public class MeshDataSnapshot
    {
        /// <summary>
        /// Fields are readonly, but the arrays themselves are shared references, not copies.
        /// </summary>
        public readonly Vector3[] Vertices;
        public readonly Vector3[] Normals;
        /// <summary>
        /// Triangle array covering all submeshes.
        /// </summary>
        public readonly int[] Triangles;
        /// <summary>
        /// Per-submesh triangle arrays (null if single submesh).
        /// </summary>
        public readonly int[][] SubMeshTriangles;
        /// <summary>
        /// UV sets from the mesh (null if absent). Preserved through bevel.
        /// </summary>
        public readonly Vector2[][] UVChannels;
        /// <summary>
        /// Vertex color sets from the mesh (null if absent).
        /// </summary>
        public readonly Color32[][] ColorChannels;

        public int VertexCount => Vertices.Length;
        public int TriangleCount => Triangles.Length / 3;
        /// <summary>
        /// Without per-submesh arrays, the whole mesh counts as one submesh.
        /// </summary>
        public int SubMeshCount => SubMeshTriangles != null ? SubMeshTriangles.Length : 1;

        public MeshDataSnapshot(Vector3[] vertices, Vector3[] normals, int[] triangles,
            Vector2[][] uvChannels = null, Color32[][] colorChannels = null)
        {
            Vertices = vertices;
            Normals = normals;
            Triangles = triangles;
            SubMeshTriangles = null;
            UVChannels = uvChannels;
            ColorChannels = colorChannels;
        }

        /// <summary>
        /// Pass null for subMeshTriangles to get a single-submesh snapshot.
        /// </summary>
        public MeshDataSnapshot(Vector3[] vertices, Vector3[] normals, int[] triangles, int[][] subMeshTriangles,
            Vector2[][] uvChannels = null, Color32[][] colorChannels = null)
        {
            Vertices = vertices;
            Normals = normals;
            Triangles = triangles;
            SubMeshTriangles = subMeshTriangles;
            UVChannels = uvChannels;
            ColorChannels = colorChannels;
        }

        public MeshDataSnapshot(Mesh sourceMesh)
        {
            // Each Unity array property returns a new copy, so the snapshot does not change when
            // the mesh changes later.
            Vertices = sourceMesh.vertices;
            Normals = sourceMesh.normals;
            Triangles = sourceMesh.triangles;

            // Fallback: recalculate normals if missing or mismatched
            if (Normals == null || Normals.Length != Vertices.Length)
            {
                // This writes new normals into the source mesh itself, not only into the snapshot.
                sourceMesh.RecalculateNormals();
                Normals = sourceMesh.normals;
            }

            // Preserve multi-submesh triangle data
            if (sourceMesh.subMeshCount > 1)
            {
                SubMeshTriangles = new int[sourceMesh.subMeshCount][];
                for (int i = 0; i < sourceMesh.subMeshCount; i++)
                {
                    SubMeshTriangles[i] = sourceMesh.GetTriangles(i);
                }
            }

            // Extract UV channels 0-7, stopping at the first empty one
            var uvSets = new List<Vector2[]>();
            // Unity meshes have eight UV channels. A gap ends extraction, so channels after an
            // empty one are dropped.
            for (int ch = 0; ch < 8; ch++)
            {
                var uvs = new List<Vector2>();
                sourceMesh.GetUVs(ch, uvs);
                if (uvs.Count == 0) break;
                uvSets.Add(uvs.ToArray());
            }
            UVChannels = uvSets.Count > 0 ? uvSets.ToArray() : null;

            // Extract Vertex Color channels
            var colors = sourceMesh.colors32;
            // Only one colour set exists on a Unity mesh, so at most one channel is stored;
            // ColorChannels stays null when there are no colours.
            if (colors != null && colors.Length > 0)
            {
                ColorChannels = new Color32[][] { colors };
            }
        }
    }
}
