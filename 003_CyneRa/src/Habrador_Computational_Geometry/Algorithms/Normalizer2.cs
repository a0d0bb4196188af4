/*
 * The constructor fixes the lower corner of the points' bounding box and its larger side.
 * Normalize then maps p to (p - min) / dMax, and UnNormalize maps it back with p * dMax + min.
 * Only the same instance can undo a mapping, because it depends solely on the construction points.
 * Points outside that set can fall outside 0..1.
 */
using System;
using System.Collections.Generic;

namespace Habrador_Computational_Geometry
{
    /// <summary>
    /// Maps points into the unit range of their bounding box (divided by the larger side, so the
    /// shape keeps its proportions) and back, to keep the hull algorithms' tolerances meaningful.
    /// </summary>
    public class Normalizer2
    {
        private readonly float minX;
        private readonly float minY;
        private readonly float dMax;

        public Normalizer2(List<MyVector2> points)
        {
            // For an empty list minX and minY stay 0 and dMax is 1, so both mappings return points
            // unchanged.
            if (points.Count == 0)
            {
                dMax = 1f;
                return;
            }
            float maxX = float.MinValue, maxY = float.MinValue;
            minX = float.MaxValue;
            minY = float.MaxValue;
            foreach (MyVector2 p in points)
            {
                minX = Math.Min(minX, p.x);
                minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x);
                maxY = Math.Max(maxY, p.y);
            }
            // For example, points (2,3) and (6,5) give min (2,3) and dMax = max(4,2) = 4, so (6,5)
            // maps to (1, 0.5).
            dMax = Math.Max(maxX - minX, maxY - minY);
            // When all points are equal, dMax of 1 avoids a division by zero, and every one of
            // them maps to (0,0).
            if (dMax == 0f) dMax = 1f;
        }

        public MyVector2 Normalize(MyVector2 point)
        {
            return new MyVector2((point.x - minX) / dMax, (point.y - minY) / dMax);
        }

        public MyVector2 UnNormalize(MyVector2 point)
        {
            return new MyVector2(point.x * dMax + minX, point.y * dMax + minY);
        }

        public HashSet<MyVector2> Normalize(HashSet<MyVector2> points)
        {
            var normalized = new HashSet<MyVector2>();
            foreach (MyVector2 p in points) normalized.Add(Normalize(p));
            return normalized;
        }

        public List<MyVector2> Normalize(List<MyVector2> points)
        {
            // ConvertAll keeps the order and count of the list.
            return points.ConvertAll(Normalize);
        }

        public List<MyVector2> UnNormalize(List<MyVector2> points)
        {
            return points.ConvertAll(UnNormalize);
        }
    }
}
