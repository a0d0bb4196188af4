// Stand-in for Linefy.Polyline (Linefy asset): keeps its vertices; drawing is inert.
using System.Collections.Generic;
using UnityEngine;

namespace Linefy
{
    public class Polyline : Drawable
    {
        readonly List<PolylineVertex> m_Vertices = new List<PolylineVertex>();

        public Polyline() { }
        public Polyline(int count) { this.count = count; }

        public bool isClosed { get; set; }

        public int count
        {
            get => m_Vertices.Count;
            set
            {
                while (m_Vertices.Count < value) m_Vertices.Add(new PolylineVertex(Vector3.zero, Color.white, 1f));
                if (m_Vertices.Count > value) m_Vertices.RemoveRange(value, m_Vertices.Count - value);
            }
        }

        public PolylineVertex this[int index]
        {
            get => m_Vertices[index];
            set => m_Vertices[index] = value;
        }

        public void AddVertex(PolylineVertex vertex) { m_Vertices.Add(vertex); }

        public void SetPosition(int index, Vector3 position) { var v = m_Vertices[index]; v.position = position; m_Vertices[index] = v; }
        public void SetColor(int index, Color color) { var v = m_Vertices[index]; v.color = color; m_Vertices[index] = v; }
        public void SetWidth(int index, float width) { var v = m_Vertices[index]; v.width = width; m_Vertices[index] = v; }
        public void SetTextureOffset(int index, float offset) { var v = m_Vertices[index]; v.textureOffset = offset; m_Vertices[index] = v; }
    }
}
