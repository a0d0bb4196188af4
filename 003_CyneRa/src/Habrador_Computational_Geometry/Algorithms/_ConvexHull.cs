using System.Collections.Generic;
using System.Linq;

namespace Habrador_Computational_Geometry
{
    /// <summary>
    /// 2D convex hulls. Both algorithms return the hull counter-clockwise, starting at the point
    /// with the smallest x (then smallest y), or null when fewer than three points are given.
    /// </summary>
    public static class _ConvexHull
    {
        private const float Epsilon = 0.00001f;

        // > 0 when c is left of the line a->b, < 0 when right, about 0 when on it.
        private static float Cross(MyVector2 a, MyVector2 b, MyVector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        private static MyVector2 StartPoint(IEnumerable<MyVector2> points)
        {
            return points.OrderBy(p => p.x).ThenBy(p => p.y).First();
        }

        /// <summary>
        /// Gift wrapping: from the start point, the next hull point is the one with every other
        /// point on its left (which walks counter-clockwise); of several on one line, the farthest is taken, so points in the
        /// middle of an edge are left out.
        /// </summary>
        public static List<MyVector2> JarvisMarch_2D(HashSet<MyVector2> points)
        {
            if (points == null || points.Count < 3) return null;

            List<MyVector2> pointList = points.ToList();
            List<MyVector2> hull = new List<MyVector2>();
            MyVector2 start = StartPoint(pointList);
            MyVector2 current = start;

            for (int safety = 0; safety <= pointList.Count; safety++)
            {
                hull.Add(current);
                MyVector2 next = pointList[0].Equals(current) ? pointList[1] : pointList[0];
                foreach (MyVector2 candidate in pointList)
                {
                    if (candidate.Equals(current)) continue;
                    float side = Cross(current, next, candidate);
                    if (side < -Epsilon ||
                        (side <= Epsilon && MyVector2.Distance(current, candidate) > MyVector2.Distance(current, next)))
                    {
                        next = candidate;
                    }
                }
                current = next;
                if (current.Equals(start)) break;
            }

            return hull;
        }

        /// <summary>
        /// Quickhull: splits the points by the line between the extreme points and keeps the point
        /// farthest from each edge until no point is outside. With includeColinearPoints, points
        /// lying on a hull edge are kept too, in order along the edge.
        /// </summary>
        public static List<MyVector2> Quickhull_2D(HashSet<MyVector2> points, bool includeColinearPoints)
        {
            if (points == null || points.Count < 3) return null;

            List<MyVector2> pointList = points.ToList();
            MyVector2 a = StartPoint(pointList);
            MyVector2 b = pointList.OrderByDescending(p => p.x).ThenByDescending(p => p.y).First();

            List<MyVector2> hull = new List<MyVector2> { a };
            // Counter-clockwise: first the lower chain a->b (points right of a->b), then b->a.
            FindHull(pointList.Where(p => Cross(a, b, p) < -Epsilon).ToList(), a, b, hull);
            hull.Add(b);
            FindHull(pointList.Where(p => Cross(b, a, p) < -Epsilon).ToList(), b, a, hull);

            if (!includeColinearPoints) return hull;

            List<MyVector2> withColinear = new List<MyVector2>();
            for (int i = 0; i < hull.Count; i++)
            {
                MyVector2 from = hull[i];
                MyVector2 to = hull[(i + 1) % hull.Count];
                withColinear.Add(from);
                IEnumerable<MyVector2> onEdge = pointList
                    .Where(p => !p.Equals(from) && !p.Equals(to) && System.Math.Abs(Cross(from, to, p)) <= Epsilon && IsBetween(from, to, p))
                    .OrderBy(p => MyVector2.Distance(from, p));
                withColinear.AddRange(onEdge);
            }
            return withColinear;
        }

        private static bool IsBetween(MyVector2 from, MyVector2 to, MyVector2 p)
        {
            float dot = (p.x - from.x) * (to.x - from.x) + (p.y - from.y) * (to.y - from.y);
            float lengthSquared = (to.x - from.x) * (to.x - from.x) + (to.y - from.y) * (to.y - from.y);
            return dot > 0f && dot < lengthSquared;
        }

        // Adds, in order, the hull points strictly right of from->to among the given points.
        private static void FindHull(List<MyVector2> points, MyVector2 from, MyVector2 to, List<MyVector2> hull)
        {
            if (points.Count == 0) return;

            MyVector2 farthest = points.OrderBy(p => Cross(from, to, p)).First();
            FindHull(points.Where(p => Cross(from, farthest, p) < -Epsilon).ToList(), from, farthest, hull);
            hull.Add(farthest);
            FindHull(points.Where(p => Cross(farthest, to, p) < -Epsilon).ToList(), farthest, to, hull);
        }
    }
}
