using UnityEngine;

namespace GardaZo.Bevel.Profile
{
    /// <summary>
    /// Generates superellipse profiles identical to Blender's bevel profile shapes.
    /// shape=0.5 is a circular arc. shape→0 or shape→1 gives sharper/custom outlines.
    /// </summary>
    public static class SuperellipseProfile
    {
        /// <summary>
        /// Blender-style shape parameter, clamped to [0,1].
        /// 0.0 = step (r=0), 0.5 = circular arc (r=2), ≥ 0.999 = square corner (r=10000).
        /// Mapping: r = -ln(2)/ln(√shape).
        /// </summary>
        public static float ShapeToExponent(float shape)
        {
            // Worked number: shape 0.25 gives √shape=0.5, so r = -ln2/ln0.5 = 1.
            shape = Mathf.Clamp01(shape);
            // Tiny shapes return exponent 0, which the samplers treat as the stair-step case.
            if (shape <= 0.000001f) return 0f;
            // Shapes near 1 would give a huge or infinite exponent, so they are capped at the
            // 10000 square-corner value.
            if (shape >= 0.999f) return 10000f;
            return -Mathf.Log(2f) / Mathf.Log(Mathf.Sqrt(shape));
        }

        /// <summary>
        /// Evaluates a superellipse point at angle theta (radians, 0=X axis, π/2=Y axis).
        /// exponent: 1=linear, 2=round, etc.
        /// </summary>
        public static Vector2 Evaluate(float theta, float exponent)
        {
            if (exponent < 0.0001f)
            {
                // A zero exponent has no smooth curve; each angle snaps to whichever endpoint is
                // nearer in angle.
                return theta / (Mathf.PI * 0.5f) < 0.5f ? new Vector2(1, 0) : new Vector2(0, 1);
            }

            float c = Mathf.Cos(theta);
            float s = Mathf.Sin(theta);

            float x, y;
            // For exponents up to 1 the same X-axis-first convention applies, so x falls from one
            // as theta grows.
            if (exponent <= 1f)
            {
                float pwr = 1f / exponent;
                float e = 2f * pwr; // exponent applied to cos/sin raised to power
                x = Mathf.Pow(Mathf.Abs(c), e);
                y = Mathf.Pow(Mathf.Abs(s), e);
            }
            else // rbig: exponent > 1, arc outside chord
            {
                float pwr = 2f / exponent;
                x = Mathf.Pow(Mathf.Abs(c), pwr);
                y = Mathf.Pow(Mathf.Abs(s), pwr);
            }

            return new Vector2(x, y);
        }

        /// <summary>
        /// Computes the cumulative arc-length table over the angle domain [0, π/2].
        /// </summary>
        public static float[] ComputeArcLengthTable(float exponent, int sampleCount)
        {
            // The table has sampleCount+1 entries: entry i holds length up to angle i*step, entry
            // 0 is zero.
            var table = new float[sampleCount + 1];
            table[0]  = 0f;
            float step      = Mathf.PI * 0.5f / sampleCount;
            Vector2 prev    = Evaluate(0f, exponent);

            for (int i = 1; i <= sampleCount; i++)
            {
                Vector2 curr  = Evaluate(i * step, exponent);
                table[i]      = table[i - 1] + Vector2.Distance(prev, curr);
                prev          = curr;
            }

            return table;
        }

        // ──────────────── Even-chord sampling ────────────────

        /// <summary>
        /// Places N+1 sample points on a superellipse arc with equal chord lengths.
        /// Handles straight line, circular arc, square corner, stair-step (shape≈0)
        /// and the general case with iterative refinement.
        /// </summary>
        public static Vector2[] SampleEvenChord(float shape, int segments)
        {
            segments = Mathf.Max(1, segments);
            var points = new Vector2[segments + 1];

            // One segment needs no shape work: the two fixed endpoints are the whole profile.
            if (segments == 1)
            {
                points[0] = new Vector2(1f, 0);
                points[1] = new Vector2(0, 1f);
                return points;
            }

            float r = ShapeToExponent(shape);

            // Endpoints are always fixed
            points[0]    = new Vector2(1f, 0);
            points[segments] = new Vector2(0, 1f);

            // r≈1 → straight line
            if (Mathf.Abs(r - 1f) < 0.0001f)
            {
                // Even spacing along the chord already gives equal chord lengths.
                for (int i = 0; i <= segments; i++)
                {
                    float t = i / (float)segments;
                    points[i] = new Vector2(1f - t, t);
                }
                return points;
            }
            // r≈2 → circular arc
            if (Mathf.Abs(r - 2f) < 0.0001f)
            {
                // Equal angle steps on a circle give equal chords.
                for (int i = 1; i < segments; i++)
                {
                    float theta = i / (float)segments * (Mathf.PI * 0.5f);
                    points[i] = new Vector2(Mathf.Cos(theta), Mathf.Sin(theta));
                }
                return points;
            }
            // r ≥ 10000 → square corner through (1,1)
            if (r >= 10000f)
            {
                for (int i = 1; i < segments; i++)
                {
                    // The path (1,0)→(1,1)→(0,1) has length 2, so uniform t along it keeps chords
                    // of 2/segments until a chord crosses the corner.
                    float t = (float)i / segments;
                    if (t < 0.5f)
                        points[i] = new Vector2(1f, t * 2f);
                    else
                        points[i] = new Vector2(2f * (1f - t), 1f);
                }
                return points;
            }

            // shape ≈ 0 (r≈0) → stair-step curve
            if (r < 0.0001f)
            {
                // An odd count leaves one middle segment that crosses the diagonal rather than
                // following an axis.
                bool subCap = (segments % 2 != 0);
                int  half   = segments / 2;
                if (!subCap)
                {
                    for (int i = 0; i <= half; i++)
                    {
                        // Endpoints here run from (1,0) to (0,1), matching the fixed endpoints
                        // set above.
                        points[i]             = new Vector2(1f - i / (float)half, 0);
                        // The second half mirrors the first across the diagonal by swapping X and
                        // Y.
                        points[segments - i]  = new Vector2(points[i].y, points[i].x);
                    }
                }
                else
                {
                    // Worked number: the middle chord is √2/2 of a side step, so 3 segments give
                    // half=1 and d = 1/(1+0.707) ≈ 0.586.
                    float d = 1f / (half + Mathf.Sqrt(2f) / 2f);
                    for (int i = 0; i <= half; i++)
                    {
                        points[i]            = new Vector2(1f - i * d, 0);
                        points[segments - i] = new Vector2(points[i].y, points[i].x);
                    }
                }
                return points;
            }

            // ──────────────── General case ────────────────
            FindEvenChordsGeneral(segments, r, points);
            return points;
        }

        /// <summary>
        /// Iteratively refines sample points on the general superellipse so that
        /// all chords have equal length.
        /// </summary>
        private static void FindEvenChordsGeneral(int seg, float r, Vector2[] points)
        {
            // Only the lower half up to maxn is solved; the rest comes from the diagonal mirror.
            int  maxn = (seg + 1) / 2 - 1;
            bool oddSeg = (seg % 2 != 0);

            bool  rbig;
            double ra;

            // ra is where the curve crosses the diagonal x=y; for r=3, ra = 0.5^(1/3) ≈ 0.794.
            if (r > 1.0) { rbig = true; ra = System.Math.Pow(0.5, 1.0 / r); }
            else         { rbig = false; ra = 1.0 - System.Math.Pow(0.5, 1.0 / r); }

            var pdom = new double[seg + 1];
            var pranf = new double[seg + 1];

            for (int i = 0; i <= maxn; i++)
            {
                // Initial guess spreads the lower-half domain points evenly across [0, ra].
                pdom[i] = (double)i * ra / seg * 2.0;
                pranf[i] = SuperellipseCo(pdom[i], r, rbig);
            }
            // Pinned exactly because SuperellipseCo(0) can differ from 1 by rounding.
            pranf[0] = 1.0;

            // Up to 10 refinement iterations
            for (int iter = 0; iter < 10; iter++)
            {
                double maxchord = 0.0;
                // Start values lie outside any real chord length in the unit square, so the first
                // measured chord replaces them.
                double minchord = 2.0;
                double chord    = 0.0;
                double itarget;

                for (int i = 0; i < maxn; i++)
                {
                    double dx = pdom[i + 1] - pdom[i];
                    double dy = pranf[i + 1] - pranf[i];
                    double dist = System.Math.Sqrt(dx * dx + dy * dy);
                    chord += dist;
                    if (dist > maxchord) maxchord = dist;
                    if (dist < minchord) minchord = dist;
                }

                if (oddSeg)
                {
                    // With odd counts the middle chord straddles the diagonal, so half of it is
                    // counted as √2/2 times the point's distance from the diagonal.
                    chord += System.Math.Sqrt(2.0) / 2.0 * (pranf[maxn] - pdom[maxn]);
                    // The half middle chord counts as half a segment, giving maxn+0.5 equal parts.
                    itarget = chord / (maxn + 0.5);
                }
                else
                {
                    double dx = pdom[maxn] - ra;
                    double dy = pranf[maxn] - ra;
                    chord += System.Math.Sqrt(dx * dx + dy * dy);
                    itarget = chord / (maxn + 1);
                }

                // Converged when all chords are within 1e-7 of the target
                if ((maxchord - itarget <= 1e-07) && (minchord - itarget >= -1e-07))
                    break;

                for (int i = 1; i <= maxn; i++)
                {
                    // Each point is re-solved from the previous one so its chord equals the target
                    // length.
                    pdom[i]  = FindSuperellipseChordEndpoint(pdom[i - 1], itarget, r, rbig);
                    pranf[i] = SuperellipseCo(pdom[i], r, rbig);
                }
            }

            // Post-loop: for even segment count, force point at (ra, ra)
            if (!oddSeg)
            {
                // Even counts place a sample exactly on the diagonal, closing the lower half.
                pdom[maxn + 1]  = ra;
                pranf[maxn + 1] = ra;
            }

            // Symmetric mirror: upper half is the lower half with x and y swapped
            for (int i = maxn + 1; i <= seg; i++)
            {
                // The mirrored point swaps the domain and range of its reflection partner.
                pranf[i] = pdom[seg - i];
                pdom[i] = pranf[seg - i];
            }

            // If r <= 1, flip the domain
            if (!rbig)
            {
                // The r≤1 solve runs in a flipped frame; subtracting from 1 and swapping returns
                // it to profile space.
                for (int i = 0; i <= seg; i++)
                {
                    double tmp = pdom[i];
                    pdom[i] = 1.0 - pranf[i];
                    pranf[i] = 1.0 - tmp;
                }
            }

            // Copy to points[] in reverse order (pdom[seg] → points[0])
            for (int k = 0; k <= seg; k++)
            {
                points[k] = new Vector2((float)pdom[seg - k], (float)pranf[seg - k]);
            }
        }

        /// <summary>
        /// Superellipse radial function: x^r + y^r = 1.
        /// rbig: r > 1 maps x∈(0,1), r ≤ 1: symmetric mirror for r&lt;1.
        /// </summary>
        private static double SuperellipseCo(double x, float r, bool rbig)
        {
            if (rbig)
            {
                double xr = System.Math.Pow(x, r);
                // Beyond x=1 the curve has no real Y, so zero is returned instead of the power of
                // a negative number.
                if (xr >= 1.0) return 0.0;
                return System.Math.Pow(1.0 - xr, 1.0 / r);
            }
            // r ≤ 1: y = 1 - (1-(1-x)^r)^(1/r), symmetric mirror of rbig
            double inner = System.Math.Pow(1.0 - x, r);
            return 1.0 - System.Math.Pow(1.0 - inner, 1.0 / r);
        }

        /// <summary>
        /// Bracketing + secant hybrid solver for next chord endpoint on superellipse.
        /// </summary>
        private static double FindSuperellipseChordEndpoint(double x0, double dtarget,
                                                             float r, bool rbig)
        {
            double pr0x = SuperellipseCo(x0, r, rbig);
            // First guesses bracket the answer: a chord stepped purely sideways or at 45° around
            // dtarget.
            double x1   = x0 + (System.Math.Sqrt(2.0) / 2.0) * dtarget;
            if (x1 > 1.0) x1 = 1.0;
            double x2   = x0 + dtarget;
            if (x2 > 1.0) x2 = 1.0;

            double pr1x = SuperellipseCo(x1, r, rbig);
            double pr2x = SuperellipseCo(x2, r, rbig);
            double ydif2 = x2 - x0;
            double ydif2x = pr2x - pr0x;
            double dif2 = System.Math.Sqrt(ydif2 * ydif2 + ydif2x * ydif2x) - dtarget;

            double ydif1 = x1 - x0;
            double ydif1x = pr1x - pr0x;
            double dif1 = System.Math.Sqrt(ydif1 * ydif1 + ydif1x * ydif1x) - dtarget;

            double xc   = x2;
            double adif = dif2 - dif1;
            // Equal errors would divide by zero, so the secant step is skipped and xc stays at x2.
            if (System.Math.Abs(adif) > 0.0)
                xc = x2 - dif2 * (x2 - x1) / adif;

            bool doit1 = true;
            for (int i = 0; i < 10; i++)
            {
                double prx = SuperellipseCo(xc, r, rbig);
                double yd = xc - x0;
                double ydx = prx - pr0x;
                double dif = System.Math.Sqrt(yd * yd + ydx * ydx) - dtarget;

                // Stops once the chord length matches the target to near double precision, or
                // after ten tries.
                if (System.Math.Abs(dif) < 1e-13) break;

                if (dif < 0.0)
                {
                    x1  = xc;
                    pr1x = prx;
                    dif1 = dif;
                    if (!doit1)
                        xc = (dif2 / 2.0 * x1 - dif1 * x2) / (dif2 / 2.0 - dif1);
                    else
                        xc = x2 - dif2 * (x2 - x1) / (dif2 - dif1);
                    doit1 = false;
                }
                else
                {
                    x2   = xc;
                    dif2 = dif;
                    if (doit1)
                        xc = (dif2 * x1 - dif1 / 2.0 * x2) / (dif2 - dif1 / 2.0);
                    else
                        xc = x2 - dif2 * (x2 - x1) / (dif2 - dif1);
                    doit1 = true;
                }
            }
            return xc;
        }
    }
}
