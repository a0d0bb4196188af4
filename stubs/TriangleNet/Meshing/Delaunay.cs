// Part of the Triangle.NET stand-in: Bowyer-Watson Delaunay triangulation with segment carving (internal).
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// Segments are never inserted as triangle edges here. Each triangle is kept or dropped whole
    /// by whether its centroid lies inside the segments, so a kept edge may cross a segment.
    /// Triangle.NET instead forces every segment into the mesh as edges. ConformingDelaunay and
    /// SegmentSplitting are never read.
    /// </summary>
    internal static class Delaunay
    {
        struct Tri
        {
            public int A, B, C;
            public double Cx, Cy, R2;
        }

        public static IMesh Triangulate(Polygon polygon, ConstraintOptions options)
        {
            // Unique points; with segments (and without Convex), only those inside or on them.
            var points = new List<Vertex>();
            var seen = new HashSet<(double, double)>();
            foreach (var v in polygon.Points)
            {
                if (v == null || !seen.Add((v.X, v.Y))) continue;
                if (polygon.Segments.Count > 0 && !options.Convex && !InsideOrOn(polygon.Segments, v.X, v.Y)) continue;
                v.ID = points.Count;
                points.Add(v);
            }

            var result = new List<Triangle>();
            if (points.Count < 3) return new Mesh(points, result);

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var p in points)
            {
                minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
            }
            double size = Math.Max(maxX - minX, maxY - minY) + 1.0;
            double midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;

            int n = points.Count;
            var xs = new double[n + 3];
            var ys = new double[n + 3];
            for (int i = 0; i < n; i++) { xs[i] = points[i].X; ys[i] = points[i].Y; }
            // The super triangle, far enough that its circumcircles don't reach into the hull's corners.
            xs[n] = midX - 100 * size; ys[n] = midY - 100 * size;
            xs[n + 1] = midX + 100 * size; ys[n + 1] = midY - 100 * size;
            xs[n + 2] = midX; ys[n + 2] = midY + 100 * size;

            var tris = new List<Tri> { Make(n, n + 1, n + 2, xs, ys) };
            var edges = new Dictionary<(int, int), int>();
            for (int i = 0; i < n; i++)
            {
                double px = xs[i], py = ys[i];
                edges.Clear();
                for (int t = tris.Count - 1; t >= 0; t--)
                {
                    var tri = tris[t];
                    double dx = px - tri.Cx, dy = py - tri.Cy;
                    if (dx * dx + dy * dy <= tri.R2 * (1 + 1e-12))
                    {
                        AddEdge(edges, tri.A, tri.B);
                        AddEdge(edges, tri.B, tri.C);
                        AddEdge(edges, tri.C, tri.A);
                        tris[t] = tris[tris.Count - 1];
                        tris.RemoveAt(tris.Count - 1);
                    }
                }
                foreach (var e in edges)
                {
                    if (e.Value != 1) continue;
                    var (a, b) = e.Key;
                    if (Cross(xs, ys, a, b, i) == 0) continue;
                    tris.Add(Make(a, b, i, xs, ys));
                }
            }

            foreach (var tri in tris)
            {
                if (tri.A >= n || tri.B >= n || tri.C >= n) continue;
                double cx = (xs[tri.A] + xs[tri.B] + xs[tri.C]) / 3, cy = (ys[tri.A] + ys[tri.B] + ys[tri.C]) / 3;
                if (polygon.Segments.Count > 0 && !options.Convex && !InsideOrOn(polygon.Segments, cx, cy)) continue;
                result.Add(new Triangle(points[tri.A], points[tri.B], points[tri.C]) { ID = result.Count });
            }
            return new Mesh(points, result);
        }

        static void AddEdge(Dictionary<(int, int), int> edges, int a, int b)
        {
            var key = a < b ? (a, b) : (b, a);
            edges.TryGetValue(key, out int count);
            edges[key] = count + 1;
        }

        static double Cross(double[] xs, double[] ys, int a, int b, int c)
        {
            return (xs[b] - xs[a]) * (ys[c] - ys[a]) - (ys[b] - ys[a]) * (xs[c] - xs[a]);
        }

        /// <summary>A counter-clockwise triangle with its circumcircle.</summary>
        static Tri Make(int a, int b, int c, double[] xs, double[] ys)
        {
            if (Cross(xs, ys, a, b, c) < 0) (b, c) = (c, b);
            double ax = xs[a], ay = ys[a], bx = xs[b], by = ys[b], cx = xs[c], cy = ys[c];
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            double ux = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
            double uy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
            double r2 = (ax - ux) * (ax - ux) + (ay - uy) * (ay - uy);
            return new Tri { A = a, B = b, C = c, Cx = ux, Cy = uy, R2 = r2 };
        }

        /// <summary>Even-odd test against the segments; a point on a segment counts as inside.</summary>
        static bool InsideOrOn(List<Segment> segments, double x, double y)
        {
            bool inside = false;
            foreach (var s in segments)
            {
                double x0 = s.P0.X, y0 = s.P0.Y, x1 = s.P1.X, y1 = s.P1.Y;
                double cross = (x1 - x0) * (y - y0) - (y1 - y0) * (x - x0);
                double len = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                if (Math.Abs(cross) <= 1e-9 * Math.Max(1.0, len) &&
                    x >= Math.Min(x0, x1) - 1e-9 && x <= Math.Max(x0, x1) + 1e-9 &&
                    y >= Math.Min(y0, y1) - 1e-9 && y <= Math.Max(y0, y1) + 1e-9)
                    return true;
                if ((y0 > y) != (y1 > y) && x < (x1 - x0) * (y - y0) / (y1 - y0) + x0) inside = !inside;
            }
            return inside;
        }
    }
}
