// Stand-in for Poly2Tri.Polygon (Poly2Tri): an outline with holes; the triangulation's triangles are added to it.
using System.Collections.Generic;

namespace Poly2Tri
{
    public class Polygon
    {
        readonly List<PolygonPoint> m_Points;
        readonly List<Polygon> m_Holes = new List<Polygon>();
        readonly List<DelaunayTriangle> m_Triangles = new List<DelaunayTriangle>();

        public Polygon(IList<PolygonPoint> points)
        {
            if (points == null || points.Count < 3) throw new System.ArgumentException("List has fewer than 3 points", "points");
            m_Points = new List<PolygonPoint>(points);
            // A closing point that repeats the first is dropped, as Poly2Tri does.
            if (m_Points.Count > 3 && m_Points[0].X == m_Points[m_Points.Count - 1].X && m_Points[0].Y == m_Points[m_Points.Count - 1].Y)
                m_Points.RemoveAt(m_Points.Count - 1);
        }

        public IList<PolygonPoint> Points { get { return m_Points; } }
        public IList<Polygon> Holes { get { return m_Holes; } }
        public IList<DelaunayTriangle> Triangles { get { return m_Triangles; } }

        public void AddHole(Polygon poly) { m_Holes.Add(poly); }

        internal void AddTriangle(DelaunayTriangle t) { m_Triangles.Add(t); }
        internal void ClearTriangles() { m_Triangles.Clear(); }
    }
}
