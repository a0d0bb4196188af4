using System;
using UnityEngine;

namespace GardaZo.Bevel.Profile
{
    /// <summary>
    /// Profile evaluation and world-space projection.
    /// </summary>
    public struct ProfileCurve
    {
        public ProfileType Type;
        public float       Shape;      // superellipse shape, -1 for custom
        public int         Segments;

        // Optional precomputed sample points in 2D profile space [0→1]
        public Vector2[] Points;

        // ── Factory: superellipse ─────────────────────────────────────────

        public static ProfileCurve SampleSuperellipse(float shape, int segments)
        {
            // Segment counts below one are raised to one, so Points always has at least two
            // entries.
            segments = Mathf.Max(1, segments);
            var pts = SuperellipseProfile.SampleEvenChord(shape, segments);
            return new ProfileCurve
            {
                Type     = ProfileType.Superellipse,
                Shape    = shape,
                Segments = segments,
                Points   = pts
            };
        }

        // ── Factory: Bezier sampling pipeline ─────────────────────────────

        /// <summary>
        /// Samples a 2D Bézier into <paramref name="segments"/> segments with equal
        /// straight-line chord lengths between consecutive sample points.
        /// </summary>
        /// <param name="controlPoints">Bézier control points.</param>
        /// <param name="segments">Number of arc segments; produces segments+1 sample points.</param>
        public static ProfileCurve SampleBezier(Vector2[] controlPoints, int segments)
        {
            // Same guard as the superellipse factory; the sampler always gets at least one
            // segment.
            segments = Mathf.Max(1, segments);
            var pts = BezierProfile.SampleEvenChord(controlPoints, segments);
            return new ProfileCurve
            {
                Type     = ProfileType.Custom,
                Shape    = -1f,
                Segments = segments,
                Points   = pts
            };
        }

        /// <summary>
        /// Builds a ProfileCurve from user‑editable <see cref="CurveProfilePoint"/> entries,
        /// sampled with equal chord lengths.
        /// </summary>
        /// <param name="curvePoints">User-editable tangent points with flanking handles.</param>
        /// <param name="segments">Number of arc segments.</param>
        public static ProfileCurve SampleCurveProfile(CurveProfilePoint[] curvePoints, int segments)
        {
            segments = Mathf.Max(1, segments);
            var pts = BezierProfile.SampleEvenChord(curvePoints, segments);
            return new ProfileCurve
            {
                Type     = ProfileType.Custom,
                Shape    = -1f,
                Segments = segments,
                Points   = pts
            };
        }

        /// <summary>
        /// Projects a 2D profile point to world space on the plane spanned by startDir/endDir, scaled by radius.
        /// </summary>
        public static Vector3 MapToWorld(Vector2 profilePoint, Vector3 center,
                                          Vector3 startDir, Vector3 endDir, float radius)
        {
            // Start and end directions are weighted by the profile X and Y, so (1,0) lands on
            // center+startDir*radius and (0,1) on center+endDir*radius.
            return center + (profilePoint.x * startDir + profilePoint.y * endDir) * radius;
        }

        /// <summary>
        /// Blender-compatible projection.
        /// P(t) = (tx+ty-1) * P(middle) + (1-ty) * P(start) + (1-tx) * P(end)
        /// 3-point parameterisation (Blender convention):
        ///   start = edge‑0 position, middle = cap vertex (closest corner),
        ///   end   = edge‑1 position, tx = start fraction, ty = end fraction.
        /// Then projected along projDir onto the plane at planeCo with normal planeNo.
        /// </summary>
        public static Vector3 MapToWorldBlender(Vector2 profilePoint,
                                                  Vector3 start, Vector3 middle, Vector3 end,
                                                  Vector3 planeCo, Vector3 planeNo,
                                                  Vector3 projDir)
        {
            float tx = profilePoint.x;
            float ty = profilePoint.y;

            // Blender arc eval: P(t) = (t_sum - 1) * P_m + (1 - ty) * P_i + (1 - tx) * P_n
            // where t_sum = tx + ty, P_i = corner_i (start), P_n = corner_n (end)
            Vector3 p = (tx + ty - 1f) * middle + (1f - ty) * start + (1f - tx) * end;

            // Project onto the beveled-face plane along projDir
            if (projDir.sqrMagnitude > 1e-12f && planeNo.sqrMagnitude > 1e-12f)
            {
                float denom = Vector3.Dot(planeNo, projDir);
                // A direction nearly parallel to the plane would push the point toward infinity,
                // so the point is left unprojected.
                if (Mathf.Abs(denom) > 1e-8f)
                {
                    // Ray-plane intersection distance: moving p by t*projDir puts it on the plane
                    // through planeCo.
                    float t = Vector3.Dot(planeNo, planeCo - p) / denom;
                    p += t * projDir;
                }
            }
            return p;
        }

        /// <summary>
        /// Evaluates the profile curve at parameter t ∈ [0,1].
        /// t=0 → (1,0), t=1 → (0,1).
        /// </summary>
        public Vector2 Evaluate(float t)
        {
            // With no samples the profile falls back to the straight chord from (1,0) to (0,1).
            if (Points == null || Points.Length == 0)
                return new Vector2(1f - t, t);

            if (t <= 0f) return Points[0];
            if (t >= 1f) return Points[Points.Length - 1];

            // Points are taken as evenly spaced in t; with 5 points, t=0.6 gives f=2.4, blending
            // points 2 and 3 by 0.4.
            float f = t * (Points.Length - 1);
            int   i = Mathf.FloorToInt(f);
            // Clamped so i at the last index never reads past the array.
            int   j = Mathf.Min(i + 1, Points.Length - 1);
            float s = f - i;

            return Vector2.Lerp(Points[i], Points[j], s);
        }
    }
}
