// Stand-in for TriangleNet.Geometry.Vertex (Triangle.NET): a 2D point of a polygon or mesh.
namespace TriangleNet.Geometry
{
    public class Vertex
    {
        public Vertex() { }

        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public int ID { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString() => "[" + X + ", " + Y + "]";
    }
}
