// Stand-in for TriangleNet.Geometry.Segment (Triangle.NET): a constraining edge of a polygon.
namespace TriangleNet.Geometry
{
    public class Segment
    {
        public Segment(Vertex v0, Vertex v1)
        {
            P0 = v0;
            P1 = v1;
        }

        public Vertex P0 { get; }
        public Vertex P1 { get; }

        public Vertex GetVertex(int index) => index == 0 ? P0 : P1;
    }
}
