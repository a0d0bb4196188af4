// Stand-in for TriangleNet.Geometry.Polygon (Triangle.NET): the points and segments to triangulate.
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    public class Polygon
    {
        public Polygon() { }

        public List<Vertex> Points { get; } = new List<Vertex>();
        public List<Segment> Segments { get; } = new List<Segment>();

        public int Count => Points.Count;

        public void Add(Vertex vertex) => Points.Add(vertex);

        /// <summary>Adds the segment (its end points are expected among the points, as Triangle.NET does).</summary>
        public void Add(Segment segment) => Segments.Add(segment);
    }
}
