// Stand-in for TriangleNet.Meshing.ConstraintOptions (Triangle.NET): triangulation options.
namespace TriangleNet.Meshing
{
    public class ConstraintOptions
    {
        public bool ConformingDelaunay { get; set; }
        /// <summary>Keep the whole convex hull instead of carving outside the segments.</summary>
        public bool Convex { get; set; }
        public int SegmentSplitting { get; set; }
    }
}
