using System;
using UnityEngine;

namespace GardaZo.Bevel.Profile
{
    /// <summary>
    /// One user-editable point on a <see cref="ProfileType.Custom"/> profile curve.
    /// A tangent point at <see cref="Position"/>; flanking Bezier control points
    /// (<see cref="HandleLeft"/>, <see cref="HandleRight"/>) shape the arc between
    /// consecutive points.
    /// Coordinates are in profile space: X∈[0,1] and Y∈[0,1] where (1,0)=start, (0,1)=end.
    /// The composite curve is sampled by <see cref="BezierProfile.SampleEvenChord"/>
    /// into segments with equal straight-line chord lengths.
    /// </summary>
    public struct CurveProfilePoint
    {
        public Vector2     Position;
        public Vector2     HandleLeft;
        public Vector2     HandleRight;
        public HandleType  Type;

        public CurveProfilePoint(Vector2 position, HandleType type = HandleType.Auto)
        {
            Position    = position;
            // Handles collapsed onto the point are left for the sampler to resolve from the handle
            // type.
            HandleLeft  = position; // Collapsed to position
            HandleRight = position; // Collapsed to position
            Type        = type;
        }

        public CurveProfilePoint(Vector2 position, Vector2 handleLeft, Vector2 handleRight,
                                  HandleType type = HandleType.Free)
        {
            Position    = position;
            HandleLeft  = handleLeft;
            HandleRight = handleRight;
            Type        = type;
        }

        // ── Factory presets ──────────────────────────────────────────────

        /// <summary>
        /// Step (stair-stepped) profile with the given number of flat steps.
        /// Uses linear handles (Vector type) so the curve alternates
        /// horizontal/vertical segments from (1,0) to (0,1).
        /// </summary>
        public static CurveProfilePoint[] PresetSteps(int steps)
        {
            // A step count below one still yields one step, so the array always has room for both
            // endpoints.
            steps = Mathf.Max(1, steps);
            // Each step adds two corner points, plus the fixed start and end: steps=2 gives 6
            // points.
            var pts = new CurveProfilePoint[steps * 2 + 2];
            int j = 0;
            pts[j++] = new CurveProfilePoint(new Vector2(1f, 0f), HandleType.Vector);
            for (int i = 0; i < steps; i++)
            {
                // Height of the step's flat run; with steps=2 the runs sit at y=1/3 and y=2/3.
                float inset = (i + 1f) / (steps + 1f);
                // Each step starts at the x where the previous step ended, so x falls by
                // 1/steps per step and the last step's run ends at x=0.
                float x     = 1f - (float)i       / steps;
                float y     = 1f - (i + 1f)       / steps;
                // The two points of a step share the same Y, giving a level run; the next step's
                // first point shares its X, giving the vertical rise.
                pts[j++] = new CurveProfilePoint(new Vector2(x, inset),   HandleType.Vector);
                pts[j++] = new CurveProfilePoint(new Vector2(y, inset),   HandleType.Vector);
            }
            pts[j++] = new CurveProfilePoint(new Vector2(0f, 1f), HandleType.Vector);
            // The loop fills exactly steps*2+2 entries, so this resize never shrinks the array.
            if (j < pts.Length) Array.Resize(ref pts, j);
            return pts;
        }

        /// <summary>
        /// Crown profile using auto-smooth handles.
        /// </summary>
        public static CurveProfilePoint[] PresetCrown()
        {
            return new CurveProfilePoint[]
            {
                new CurveProfilePoint(new Vector2(1f, 0f), HandleType.Auto),
                new CurveProfilePoint(new Vector2(0.75f, 0.6f), HandleType.Auto),
                new CurveProfilePoint(new Vector2(0.5f, 0.3f), HandleType.Auto),
                new CurveProfilePoint(new Vector2(0.25f, 0.6f), HandleType.Auto),
                new CurveProfilePoint(new Vector2(0f, 1f), HandleType.Auto),
            };
        }

        /// <summary>
        /// Cornice profile using auto-smooth handles.
        /// </summary>
        public static CurveProfilePoint[] PresetCornice()
        {
            return new CurveProfilePoint[]
            {
                new CurveProfilePoint(new Vector2(1f, 0f), HandleType.Auto),
                new CurveProfilePoint(new Vector2(1f, 0.5f), HandleType.Auto),
                new CurveProfilePoint(new Vector2(0.5f, 0.9f), HandleType.Auto),
                new CurveProfilePoint(new Vector2(0f, 1f), HandleType.Auto),
            };
        }
    }
}
