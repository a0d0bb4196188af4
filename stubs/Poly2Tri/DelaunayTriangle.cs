// Stand-in for Poly2Tri.DelaunayTriangle (Poly2Tri): a triangle of the result, its three points counter-clockwise.
namespace Poly2Tri
{
    public class DelaunayTriangle
    {
        public TriangulationPoint[] Points { get; private set; }

        public DelaunayTriangle(TriangulationPoint p1, TriangulationPoint p2, TriangulationPoint p3)
        {
            Points = new[] { p1, p2, p3 };
        }
    }
}
