// Stand-in for Poly2Tri.DTSweep (Poly2Tri): triangulates the prepared polygon with its holes (holes are bridged into the outline, then ears are clipped; the triangles cover the polygon exactly, though they are not Delaunay). An outline that cannot be triangulated throws, as Poly2Tri does.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
    public static class DTSweep
    {
        public static void Triangulate(DTSweepContext tcx)
        {
            var polygon = tcx.Polygon;
            if (polygon == null) throw new InvalidOperationException("PrepareTriangulation was not called");

            var ring = new List<TriangulationPoint>(polygon.Points);
            if (Area(ring) < 0) ring.Reverse();

            // Holes clockwise, bridged in from the one reaching furthest right.
            var holes = new List<List<TriangulationPoint>>();
            foreach (var hole in polygon.Holes)
            {
                var h = new List<TriangulationPoint>(hole.Points);
                if (Area(h) > 0) h.Reverse();
                holes.Add(h);
            }
            holes.Sort((a, b) => MaxX(b).CompareTo(MaxX(a)));
            foreach (var h in holes) ring = Bridge(ring, h);

            foreach (var t in ClipEars(ring)) polygon.AddTriangle(t);
        }

        static double Area(List<TriangulationPoint> p)
        {
            double a = 0;
            for (int i = 0, j = p.Count - 1; i < p.Count; j = i++) a += (p[j].X - p[i].X) * (p[j].Y + p[i].Y);
            return a * 0.5;
        }

        static double MaxX(List<TriangulationPoint> p)
        {
            double m = double.MinValue;
            foreach (var q in p) m = Math.Max(m, q.X);
            return m;
        }

        static double Cross(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        static bool Same(TriangulationPoint a, TriangulationPoint b) { return a.X == b.X && a.Y == b.Y; }

        /// <summary>Joins a hole into the ring by a two-way cut from the hole's rightmost point to a ring point it can see.</summary>
        static List<TriangulationPoint> Bridge(List<TriangulationPoint> ring, List<TriangulationPoint> hole)
        {
            int mi = 0;
            for (int i = 1; i < hole.Count; i++) if (hole[i].X > hole[mi].X) mi = i;
            var m = hole[mi];

            // The nearest ring edge crossed by the ray from m towards +x.
            double bestX = double.MaxValue;
            int edge = -1;
            for (int i = 0; i < ring.Count; i++)
            {
                var a = ring[i];
                var b = ring[(i + 1) % ring.Count];
                if ((a.Y <= m.Y) == (b.Y <= m.Y)) continue;
                double x = a.X + (m.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                if (x >= m.X && x < bestX) { bestX = x; edge = i; }
            }
            if (edge < 0) throw new InvalidOperationException("a hole lies outside the outline");

            var ea = ring[edge];
            var eb = ring[(edge + 1) % ring.Count];
            int pi = ea.X > eb.X ? edge : (edge + 1) % ring.Count;
            var p = ring[pi];
            if (bestX != p.X || m.Y != p.Y)
            {
                // A ring point inside the triangle (m, hit, p) would block the cut: take the one at the smallest angle to the ray.
                var hit = new TriangulationPoint(bestX, m.Y);
                double bestAngle = double.MaxValue, bestDist = double.MaxValue;
                for (int i = 0; i < ring.Count; i++)
                {
                    var q = ring[i];
                    if (q == p || q.X < m.X) continue;
                    if (!InTriangle(q, m, hit, p) && !InTriangle(q, m, p, hit)) continue;
                    double angle = Math.Abs(Math.Atan2(q.Y - m.Y, q.X - m.X));
                    double dist = (q.X - m.X) * (q.X - m.X) + (q.Y - m.Y) * (q.Y - m.Y);
                    if (angle < bestAngle || (angle == bestAngle && dist < bestDist)) { bestAngle = angle; bestDist = dist; pi = i; }
                }
            }

            var merged = new List<TriangulationPoint>(ring.Count + hole.Count + 2);
            for (int i = 0; i <= pi; i++) merged.Add(ring[i]);
            for (int k = 0; k <= hole.Count; k++) merged.Add(hole[(mi + k) % hole.Count]);
            merged.Add(ring[pi]);
            for (int i = pi + 1; i < ring.Count; i++) merged.Add(ring[i]);
            return merged;
        }

        static bool InTriangle(TriangulationPoint p, TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
        {
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }

        /// <summary>Ear clipping of a counter-clockwise ring (which may touch itself at bridge points).</summary>
        static List<DelaunayTriangle> ClipEars(List<TriangulationPoint> ring)
        {
            var result = new List<DelaunayTriangle>();
            var pts = new List<TriangulationPoint>(ring);
            // Consecutive duplicates make zero-length edges.
            for (int i = pts.Count - 1; i > 0; i--) if (Same(pts[i], pts[i - 1])) pts.RemoveAt(i);
            if (pts.Count > 1 && Same(pts[0], pts[pts.Count - 1])) pts.RemoveAt(pts.Count - 1);

            int n = pts.Count;
            var next = new int[n];
            var prev = new int[n];
            for (int i = 0; i < n; i++) { next[i] = (i + 1) % n; prev[i] = (i + n - 1) % n; }
            int count = n, cur = 0, stalled = 0;
            while (count > 3)
            {
                int a = prev[cur], b = cur, c = next[cur];
                double cross = Cross(pts[a], pts[b], pts[c]);
                if (cross == 0 && stalled > count)
                {
                    // Only flat corners are left around: drop this one without a triangle.
                    next[a] = c; prev[c] = a; count--; cur = c; stalled = 0;
                    continue;
                }
                if (cross > 0 && IsEar(pts, next, a, b, c))
                {
                    result.Add(new DelaunayTriangle(pts[a], pts[b], pts[c]));
                    next[a] = c; prev[c] = a; count--;
                    cur = c;
                    stalled = 0;
                    continue;
                }
                cur = c;
                if (++stalled > 2 * count)
                    throw new InvalidOperationException("the outline crosses itself, so it cannot be triangulated");
            }
            if (count == 3)
            {
                int a = prev[cur], b = cur, c = next[cur];
                if (Cross(pts[a], pts[b], pts[c]) > 0) result.Add(new DelaunayTriangle(pts[a], pts[b], pts[c]));
            }
            return result;
        }

        static bool IsEar(List<TriangulationPoint> pts, int[] next, int a, int b, int c)
        {
            var pa = pts[a]; var pb = pts[b]; var pc = pts[c];
            double minX = Math.Min(pa.X, Math.Min(pb.X, pc.X)), maxX = Math.Max(pa.X, Math.Max(pb.X, pc.X));
            double minY = Math.Min(pa.Y, Math.Min(pb.Y, pc.Y)), maxY = Math.Max(pa.Y, Math.Max(pb.Y, pc.Y));
            for (int i = next[c]; i != a; i = next[i])
            {
                var p = pts[i];
                if (p.X < minX || p.X > maxX || p.Y < minY || p.Y > maxY) continue;
                if (Same(p, pa) || Same(p, pb) || Same(p, pc)) continue;
                if (InTriangle(p, pa, pb, pc)) return false;
            }
            return true;
        }
    }
}
