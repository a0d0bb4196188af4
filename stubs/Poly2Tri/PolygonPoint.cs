// Stand-in for Poly2Tri.PolygonPoint (Poly2Tri): a point of a polygon's outline.
namespace Poly2Tri
{
    public class PolygonPoint : TriangulationPoint
    {
        public PolygonPoint(double x, double y) : base(x, y) { }
    }
}
