using System.Globalization;
using UnityEngine;

namespace Sketch
{
    /// <summary>Vector, line and plane math used by the sketch dimensions and surfaces.</summary>
    public static class Math3d
    {
        /// <summary>Angle in degrees from referenceVector to otherVector, signed by the turn about normal.</summary>
        public static float SignedVectorAngle(Vector3 referenceVector, Vector3 otherVector, Vector3 normal)
        {
            Vector3 perpVector = Vector3.Cross(normal, referenceVector);
            float angle = Vector3.Angle(referenceVector, otherVector);
            angle *= Mathf.Sign(Vector3.Dot(perpVector, otherVector));
            return angle;
        }

        public static float ToRadians(float degrees)
        {
            return degrees * Mathf.Deg2Rad;
        }

        /// <summary>"a,b,c,d" of the plane ax + by + cz = d, rounded to three decimals.</summary>
        public static string CalculatePlaneEquationAsString(Vector3 normal, Vector3 point)
        {
            Vector3 n = normal.normalized;
            float d = Vector3.Dot(n, point);
            string F(float v) => (Mathf.Round(v * 1000f) / 1000f + 0f).ToString("0.###", CultureInfo.InvariantCulture);
            return $"{F(n.x)},{F(n.y)},{F(n.z)},{F(d)}";
        }

        public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
        {
            Vector3 segment = linePoint2 - linePoint1;
            float lengthSqr = segment.sqrMagnitude;
            if (lengthSqr < 1e-12f)
                return linePoint1;
            float t = Mathf.Clamp01(Vector3.Dot(point - linePoint1, segment) / lengthSqr);
            return linePoint1 + segment * t;
        }

        public static float DistanceLineSegmentPoint(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
        {
            return Vector3.Distance(ProjectPointOnLineSegment(linePoint1, linePoint2, point), point);
        }

        /// <summary>True when point lies left of the line from linePoint1 to linePoint2 (screen x/y).</summary>
        public static bool IsPointOnLineSegmentLeft(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
        {
            return (linePoint2.x - linePoint1.x) * (point.y - linePoint1.y) - (linePoint2.y - linePoint1.y) * (point.x - linePoint1.x) > 0f;
        }

        /// <summary>The point on ray a closest to ray b (a's origin when they are parallel).</summary>
        public static Vector3 GetNearestPointRayRay(Ray a, Ray b)
        {
            Vector3 d1 = a.direction;
            Vector3 d2 = b.direction;
            Vector3 r = a.origin - b.origin;
            float aa = Vector3.Dot(d1, d1);
            float bb = Vector3.Dot(d1, d2);
            float cc = Vector3.Dot(d2, d2);
            float dd = Vector3.Dot(d1, r);
            float ee = Vector3.Dot(d2, r);
            float denom = aa * cc - bb * bb;
            if (Mathf.Abs(denom) < 1e-9f)
                return a.origin;
            float s = (bb * ee - cc * dd) / denom;
            return a.origin + d1 * s;
        }
    }
}
