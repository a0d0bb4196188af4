// Stand-in for Shapes.Triangle (Shapes asset): a triangle component's corners and colour mode; nothing is drawn.
using UnityEngine;

namespace Shapes
{
    public class Triangle : ShapeRenderer
    {
        public enum TriangleColorMode
        {
            Single = 0,
            PerCorner = 1
        }

        readonly Vector3[] m_Vertices = { Vector3.zero, Vector3.up, Vector3.right };

        public TriangleColorMode ColorMode { get; set; } = TriangleColorMode.Single;

        public void SetTriangleVertex(int index, Vector3 localPosition) { m_Vertices[index] = localPosition; }
        public Vector3 GetTriangleVertex(int index) { return m_Vertices[index]; }
    }
}
