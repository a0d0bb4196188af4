using UnityEngine;

namespace GardaZo.Bevel.Profile
{
    /// <summary>
    /// A cubic Bezier (degree-3, 4 control points) in the bevel-profile unit square, evaluated and
    /// arc-length re-sampled so the bevel's profile points are equally spaced along the resulting curve
    /// rather than clustered near the steeper end.
    /// </summary>
    public static class BezierProfile
    {
        // Default circular profile: a cubic approximation of a quarter circle in the unit square,
        // used when no valid control points are given.
        public static readonly Vector2[] DefaultCircularControlPoints = new Vector2[]
        {
            new Vector2(1f, 0f),
            new Vector2(1f, 0.5523f),
            new Vector2(0.5523f, 1f),
            new Vector2(0f, 1f),
        };

        // Fine sampling of the Bezier so we can build a cumulative arc-length table. Keep this
        // comfortably above the segment count so re-sampled points are evenly spaced.
        private const int ArcLengthSamples = 256;

        /// <summary>
        /// Standard cubic Bezier: P(t) = (1-t)^3*P0 + 3(1-t)^2*t*P1 + 3(1-t)*t^2*P2 + t^3*P3.
        /// </summary>
        public static Vector2 Evaluate(Vector2[] controlPoints, float t)
        {
            float u = 1f - t;
            float u2 = u * u;
            float u3 = u2 * u;
            float t2 = t * t;
            float t3 = t2 * t;
            return u3 * controlPoints[0]
                 + 3f * u2 * t * controlPoints[1]
                 + 3f * u * t2 * controlPoints[2]
                 + t3 * controlPoints[3];
        }

        /// <summary>
        /// First derivative (hodograph): P'(t) = 3(1-t)^2(P1-P0) + 6(1-t)t(P2-P1) + 3t^2(P3-P2).
        /// </summary>
        public static Vector2 EvaluateDerivative(Vector2[] controlPoints, float t)
        {
            float u = 1f - t;
            float u2 = u * u;
            float t2 = t * t;
            Vector2 d01 = controlPoints[1] - controlPoints[0];
            Vector2 d12 = controlPoints[2] - controlPoints[1];
            Vector2 d23 = controlPoints[3] - controlPoints[2];
            return 3f * u2 * d01 + 6f * u * t * d12 + 3f * t2 * d23;
        }

        /// <summary>
        /// Build a cumulative arc-length lookup table over the cubic Bezier.
        /// Element [k] is the arc length from parameter t=0 to t=k/N for N = sampleCount.
        /// The final entry is the total length.
        /// </summary>
        public static float[] ComputeArcLengthTable(Vector2[] controlPoints, int sampleCount)
        {
            float[] table = new float[sampleCount + 1];
            table[0] = 0f;
            float invN = 1f / sampleCount;
            Vector2 prev = Evaluate(controlPoints, 0f);
            for (int k = 1; k <= sampleCount; k++)
            {
                float t = k * invN;
                Vector2 cur = Evaluate(controlPoints, t);
                table[k] = table[k - 1] + Vector2.Distance(prev, cur);
                prev = cur;
            }
            return table;
        }

        /// <summary>
        /// Sample a Bezier profile at segments+1 points uniformly spaced in arc length along
        /// the curve, not along t. Returned array length == segments + 1, in curve order from
        /// the first control point to the last.
        /// </summary>
        public static Vector2[] SampleEvenChord(Vector2[] controlPoints, int segments)
        {
            // Values of segments below 1 are raised to 1, so the result always has at least the
            // two end points.
            segments = Mathf.Max(1, segments);
            // For a missing or malformed control polygon fall back to the default circular arc.
            if (controlPoints == null || controlPoints.Length != 4)
                controlPoints = DefaultCircularControlPoints;

            Vector2[] clampedControls = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                clampedControls[i] = new Vector2(
                    Mathf.Clamp01(controlPoints[i].x),
                    Mathf.Clamp01(controlPoints[i].y));
            }

            // Guard against a control polygon that runs back, by checking that control points
            // are (nearly) monotonic in x and y
            bool reasonable = true;
            // Checks the three consecutive control-point pairs. x may rise and y may fall by at
            // most 0.05 per step before the whole polygon is replaced.
            for (int axis = 0; axis < 3; axis++)
            {
                if (clampedControls[axis + 1].x > clampedControls[axis].x + 0.05f ||
                    clampedControls[axis + 1].y < clampedControls[axis].y - 0.05f)
                {
                    reasonable = false;
                    break;
                }
            }
            // Clamping to [0,1] happens before the check, so out-of-square points are pulled to
            // the edge rather than rejected.
            controlPoints = reasonable ? clampedControls : DefaultCircularControlPoints;

            return SampleSingleSegment(controlPoints, segments);
        }

        /// <summary>
        /// Multi-segment Bezier evaluation and even arc-length sampling.
        /// </summary>
        public static Vector2[] SampleEvenChord(CurveProfilePoint[] profilePoints, int segments)
        {
            segments = Mathf.Max(1, segments);
            if (profilePoints == null || profilePoints.Length < 2)
                return SampleEvenChord((Vector2[])null, segments);

            // This rewrites the handles of Vector and Auto points in the caller's array.
            ComputeAutoHandles(profilePoints);

            int pointCount = profilePoints.Length;
            int numCurves = pointCount - 1;
            // Each curve gets at least 32 samples. Example: 5 points give 4 curves of 64 samples,
            // 256 in total, while 20 points give 19 × 32 = 608.
            int samplesPerSegment = Mathf.Max(32, ArcLengthSamples / numCurves);
            int totalTableSamples = samplesPerSegment * numCurves;

            float[] arcLengthTable = new float[totalTableSamples + 1];
            Vector2[] arcLengthPoints = new Vector2[totalTableSamples + 1];

            arcLengthTable[0] = 0f;
            arcLengthPoints[0] = profilePoints[0].Position;

            int tableIdx = 1;
            for (int i = 0; i < numCurves; i++)
            {
                Vector2 p0 = profilePoints[i].Position;
                Vector2 p1 = profilePoints[i].HandleRight;
                Vector2 p2 = profilePoints[i + 1].HandleLeft;
                Vector2 p3 = profilePoints[i + 1].Position;

                Vector2[] segControls = new Vector2[] { p0, p1, p2, p3 };

                for (int j = 1; j <= samplesPerSegment; j++)
                {
                    float tInSeg = (float)j / samplesPerSegment;
                    Vector2 pt = Evaluate(segControls, tInSeg);
                    arcLengthPoints[tableIdx] = pt;
                    // Chord lengths between fine samples slightly underestimate the true arc
                    // length, but spacing stays even because every target uses the same table.
                    arcLengthTable[tableIdx] = arcLengthTable[tableIdx - 1] + Vector2.Distance(arcLengthPoints[tableIdx - 1], pt);
                    tableIdx++;
                }
            }

            float totalLen = arcLengthTable[totalTableSamples];
            // A zero-length curve would divide by zero below, so it falls back to an even
            // straight-line split between the end points.
            if (totalLen < 1e-8f)
            {
                Vector2[] flat = new Vector2[segments + 1];
                for (int i = 0; i <= segments; i++)
                {
                    float t = (float)i / segments;
                    flat[i] = Vector2.Lerp(profilePoints[0].Position, profilePoints[profilePoints.Length - 1].Position, t);
                }
                return flat;
            }

            Vector2[] result = new Vector2[segments + 1];
            result[0] = arcLengthPoints[0];
            // End points are pinned exactly, avoiding rounding drift from the table lookup.
            result[segments] = arcLengthPoints[totalTableSamples];

            for (int i = 1; i < segments; i++)
            {
                float targetLen = ((float)i / segments) * totalLen;

                int lo = 0, hi = totalTableSamples;
                // Binary search for the invariant table[lo] < target <= table[hi]. The table never
                // decreases, so this holds.
                while (lo < hi - 1)
                {
                    int mid = (lo + hi) / 2;
                    if (arcLengthTable[mid] < targetLen) lo = mid; else hi = mid;
                }

                float segLen = arcLengthTable[hi] - arcLengthTable[lo];
                // Zero-length table steps, which occur at coincident points, give a fraction of 0
                // and avoid division by zero.
                float fraction = segLen > 1e-8f ? ((targetLen - arcLengthTable[lo]) / segLen) : 0f;
                result[i] = Vector2.Lerp(arcLengthPoints[lo], arcLengthPoints[hi], fraction);
            }

            return result;
        }

        /// <summary>
        /// Calculate control arms for Vector and Auto handle type points based on neighbors.
        /// </summary>
        private static void ComputeAutoHandles(CurveProfilePoint[] points)
        {
            for (int k = 0; k < points.Length; k++)
            {
                if (points[k].Type == HandleType.Vector)
                {
                    if (k > 0)
                        points[k].HandleLeft = Vector2.Lerp(points[k].Position, points[k - 1].Position, 1f / 3f);
                    else
                        points[k].HandleLeft = points[k].Position;

                    if (k < points.Length - 1)
                        points[k].HandleRight = Vector2.Lerp(points[k].Position, points[k + 1].Position, 1f / 3f);
                    else
                        points[k].HandleRight = points[k].Position;
                }
                else if (points[k].Type == HandleType.Auto)
                {
                    Vector2 tangent;
                    if (k == 0)
                    {
                        tangent = points[1].Position - points[0].Position;
                    }
                    else if (k == points.Length - 1)
                    {
                        tangent = points[k].Position - points[k - 1].Position;
                    }
                    else
                    {
                        // A central difference makes interior Auto handles collinear, giving a
                        // smooth join. The handle length is a third of the tangent's length.
                        tangent = (points[k + 1].Position - points[k - 1].Position) * 0.5f;
                    }

                    float handleLen = tangent.magnitude / 3f;
                    // A degenerate tangent defaults to the +x direction, but handleLen is then
                    // near zero, so the handles barely move.
                    Vector2 dir = tangent.magnitude > 1e-6f ? tangent / tangent.magnitude : Vector2.right;

                    points[k].HandleLeft = points[k].Position - (dir * handleLen);
                    points[k].HandleRight = points[k].Position + (dir * handleLen);
                }
            }
        }

        private static Vector2[] SampleSingleSegment(Vector2[] controlPoints, int segments)
        {
            Vector2[] result = new Vector2[segments + 1];
            // With one segment no arc-length search is needed, so the result is just the two end
            // points.
            if (segments == 1)
            {
                result[0] = controlPoints[0];
                result[1] = controlPoints[3];
                return result;
            }
            float[] arcTable = ComputeArcLengthTable(controlPoints, ArcLengthSamples);
            float totalLength = arcTable[ArcLengthSamples];
            float dt;
            if (totalLength < 1e-8f)
            {
                for (int i = 0; i <= segments; i++)
                {
                    float t = (float)i / segments;
                    result[i] = Vector2.Lerp(controlPoints[0], controlPoints[3], t);
                }
                return result;
            }

            result[0] = controlPoints[0];
            result[segments] = controlPoints[3];
            dt = 1f / ArcLengthSamples;

            for (int i = 1; i < segments; i++)
            {
                float targetLength = (float)i / segments * totalLength;
                float lo = 0f;
                float hi = 1f;
                float epsilon = 1e-6f * totalLength;
                // This bisects t against the interpolated length table. It stops after 50 halvings
                // or when within a millionth of the total length.
                for (int iter = 0; iter < 50; iter++)
                {
                    float mid = 0.5f * (lo + hi);
                    float arcMid = InterpolateArcLength(arcTable, mid, dt);
                    if (Mathf.Abs(arcMid - targetLength) < epsilon)
                        break;
                    if (arcMid < targetLength)
                        lo = mid;
                    else
                        hi = mid;
                }
                float resolvedT = 0.5f * (lo + hi);
                result[i] = Evaluate(controlPoints, resolvedT);
            }
            return result;
        }

        /// <summary>
        /// Linearly interpolate a cumulative arc-length table at parameter t.
        /// </summary>
        private static float InterpolateArcLength(float[] table, float t, float dt)
        {
            float idx = t / dt;
            int k = Mathf.FloorToInt(idx);
            // The clamp keeps o in range when t is 1. Example: with 256 samples, idx=256 gives
            // k=255, o=256, frac=1, which returns the total length.
            k = Mathf.Clamp(k, 0, table.Length - 2);
            int o = k + 1;
            float frac = idx - k;
            return Mathf.Lerp(table[k], table[o], frac);
        }
    }
}
