// Stand-in for TriangleNet.Geometry.ExtensionMethods (Triangle.NET): Polygon.Triangulate.
using TriangleNet.Meshing;

namespace TriangleNet.Geometry
{
    public static class ExtensionMethods
    {
        /// <summary>The Delaunay triangulation of the polygon's points; with segments, the part inside them (holes and concavities carved, as Triangle.NET does without the Convex option).</summary>
        public static IMesh Triangulate(this Polygon polygon, ConstraintOptions options)
        {
            return Delaunay.Triangulate(polygon, options ?? new ConstraintOptions());
        }

        public static IMesh Triangulate(this Polygon polygon)
        {
            return Triangulate(polygon, null);
        }
    }
}
