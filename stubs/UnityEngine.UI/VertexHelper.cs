// Stand-in for UnityEngine.UI.VertexHelper (Unity UI): the vertices of a UI mesh being built, read and written by index.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();

        public int currentVertCount => m_Vertices.Count;

        public void AddVert(UIVertex v) { m_Vertices.Add(v); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }
        public void Clear() { m_Vertices.Clear(); }
    }
}
