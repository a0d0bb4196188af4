// Stand-in for UnityEngine.ProBuilder.ProBuilderMesh (ProBuilder package): editable positions and faces that write back to the object's MeshFilter mesh.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.ProBuilder
{
    public sealed class ProBuilderMesh : MonoBehaviour
    {
        List<Vector3> m_Positions = new List<Vector3>();
        List<Face> m_Faces = new List<Face>();

        public IList<Vector3> positions
        {
            get => m_Positions.AsReadOnly();
            set => m_Positions = value == null ? new List<Vector3>() : new List<Vector3>(value);
        }

        public IList<Face> faces
        {
            get => m_Faces.AsReadOnly();
            set => m_Faces = value == null ? new List<Face>() : new List<Face>(value);
        }

        public Vertex[] GetVertices(IList<int> indexes = null)
        {
            var source = indexes ?? Enumerable.Range(0, m_Positions.Count).ToList();
            return source.Select(i => new Vertex { position = m_Positions[i] }).ToArray();
        }

        /// <summary>The given vertices and every other vertex at the same position.</summary>
        public List<int> GetCoincidentVertices(IList<int> vertices)
        {
            // Coincidence is judged here by position, within a squared distance of 1e-10;
            // ProBuilder itself groups coincident vertices through the mesh's shared-vertex table.
            var result = new List<int>();
            foreach (int v in vertices)
            {
                for (int i = 0; i < m_Positions.Count; i++)
                {
                    if (!result.Contains(i) && (m_Positions[i] - m_Positions[v]).sqrMagnitude < 1e-10f)
                        result.Add(i);
                }
            }
            return result;
        }

        public void CopyFrom(ProBuilderMesh other)
        {
            m_Positions = new List<Vector3>(other.m_Positions);
            m_Faces = other.m_Faces.Select(f => new Face(f.indexes)).ToList();
        }

        /// <summary>Writes positions and face triangles to the MeshFilter's mesh.</summary>
        public void ToMesh()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter == null)
                return;
            var mesh = filter.sharedMesh ?? new Mesh();
            mesh.Clear();
            mesh.SetVertices(m_Positions);
            mesh.SetTriangles(m_Faces.SelectMany(f => f.indexes).ToList(), 0);
            filter.sharedMesh = mesh;
        }

        /// <summary>
        /// Recomputes only normals and bounds; ProBuilder's Refresh also rebuilds UVs, colors,
        /// tangents and collisions.
        /// </summary>
        public void Refresh()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
                return;
            filter.sharedMesh.RecalculateNormals();
            filter.sharedMesh.RecalculateBounds();
        }

        internal void SetFromMesh(Mesh mesh)
        {
            m_Positions = new List<Vector3>(mesh.vertices);
            var tris = mesh.triangles;
            m_Faces = new List<Face>();
            for (int t = 0; t + 2 < tris.Length; t += 3)
                m_Faces.Add(new Face(new[] { tris[t], tris[t + 1], tris[t + 2] }));
        }
    }
}
