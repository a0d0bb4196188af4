// Stand-in for Poly2Tri.DTSweepContext (Poly2Tri): holds the polygon being triangulated.
namespace Poly2Tri
{
    public class DTSweepContext
    {
        internal Polygon Polygon { get; private set; }

        public void PrepareTriangulation(Polygon polygon)
        {
            Polygon = polygon;
            polygon.ClearTriangles();
        }
    }
}
