// Stand-in for UnityEngine.LineRenderer (Unity engine): keeps its points, widths and colours; BakeMesh builds a flat strip of the points; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }

        /// <summary>
        /// SetPositions here replaces the whole list, so positionCount becomes positions.Length; in
        /// Unity, positionCount is set beforehand and this call leaves it unchanged.
        /// </summary>
        public void SetPositions(Vector3[] positions)
        {
            m_Positions.Clear();
            m_Positions.AddRange(positions);
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < n; i++) positions[i] = m_Positions[i];
            return n;
        }

        /// <summary>A strip two vertices wide per point, facing the camera given (else facing up).</summary>
        public void BakeMesh(Mesh mesh, bool useTransform = false) { BakeMesh(mesh, null, useTransform); }

        /// <summary>
        /// useTransform, numCapVertices and numCornerVertices are ignored here, so the strip has no
        /// caps or rounded corners and is never taken relative to the transform, as Unity's bake
        /// can be.
        /// </summary>
        public void BakeMesh(Mesh mesh, Camera camera, bool useTransform = false)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            Vector3 view = camera != null ? -camera.transform.forward : Vector3.up;
            for (int i = 0; i < m_Positions.Count; i++)
            {
                Vector3 dir = (i + 1 < m_Positions.Count ? m_Positions[i + 1] - m_Positions[i] : m_Positions[i] - m_Positions[Mathf.Max(0, i - 1)]).normalized;
                // Across the line, wound so the strip's front faces the viewer (a collider made of it is hit from there).
                Vector3 side = Vector3.Cross(view, dir);
                if (side.sqrMagnitude < 1e-8f) side = Vector3.Cross(Vector3.forward, dir);
                float width = Mathf.Lerp(startWidth, endWidth, m_Positions.Count > 1 ? (float)i / (m_Positions.Count - 1) : 0f) * widthMultiplier;
                side = side.normalized * (width * 0.5f);
                verts.Add(m_Positions[i] - side);
                verts.Add(m_Positions[i] + side);
                if (i > 0)
                {
                    int b = verts.Count - 4;
                    tris.AddRange(new[] { b, b + 2, b + 1, b + 1, b + 2, b + 3 });
                }
            }
            mesh.Clear();
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
        }
    }
}
