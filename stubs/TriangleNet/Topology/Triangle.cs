// Stand-in for TriangleNet.Topology.Triangle (Triangle.NET): a triangle of a mesh, counter-clockwise.
using TriangleNet.Geometry;

namespace TriangleNet.Topology
{
    public class Triangle
    {
        readonly Vertex[] m_Vertices;

        internal Triangle(Vertex a, Vertex b, Vertex c)
        {
            m_Vertices = new[] { a, b, c };
        }

        public int ID { get; set; }

        public Vertex GetVertex(int index) => m_Vertices[index];

        public int GetVertexID(int index) => m_Vertices[index].ID;
    }
}
