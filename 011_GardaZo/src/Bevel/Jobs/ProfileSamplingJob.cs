using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace GardaZo.Bevel.Jobs
{
    /// <summary>
    /// Burst-compiled parallel job for computing N+1 superellipse profile points.
    ///
    /// Each output point (except the two endpoints) requires a root search
    /// against the pre-computed arc-length lookup table. This is embarrassingly
    /// parallel: each point's search is completely independent.
    ///
    /// The ArcLengthTable is pre-computed on the CPU and
    /// passed in as a read-only NativeArray. The job only performs the
    /// per-point search and direct superellipse evaluation.
    /// </summary>
    [BurstCompile]
    public struct ProfileSamplingJob : IJobParallelFor
    {
        /// <summary>Superellipse exponent: 1.0 = linear, 2.0 = round, near 0.0 = sharp corner.</summary>
        [ReadOnly] public float Exponent;

        /// <summary>Total number of segments (N). Output has N+1 points.</summary>
        [ReadOnly] public int TotalSegments;

        /// <summary>Pre-computed cumulative arc lengths from theta=0 to theta=PI/2.</summary>
        [ReadOnly] public NativeArray<float> ArcLengthTable;

        /// <summary>Total arc length of the quarter profile curve.</summary>
        [ReadOnly] public float TotalArcLength;

        /// <summary>Theta increment per LUT sample.</summary>
        [ReadOnly] public float DTheta;

        /// <summary>Output profile points (N+1 entries). Written by each thread.</summary>
        [WriteOnly] public NativeArray<float2> OutputPoints;

        /// <summary>Computes the profile point at the given index.</summary>
        public void Execute(int index)
        {
            // Endpoints are fixed exactly at (1,0) and (0,1), so adjacent profiles meet without
            // rounding error and skip the search.
            if (index == 0)
            {
                OutputPoints[index] = new float2(1.0f, 0.0f);
                return;
            }
            if (index == TotalSegments)
            {
                OutputPoints[index] = new float2(0.0f, 1.0f);
                return;
            }

            // Target arc length for this step
            float targetArc;

            // Below exponent 1 the target is measured from the far end, because
            // EvaluateSuperellipse swaps x and y in that range, which keeps the output order
            // running from (1,0) to (0,1).
            if (Exponent < 1.0f)
            {
                targetArc = (TotalSegments - index) / (float)TotalSegments * TotalArcLength;
            }
            else
            {
                targetArc = index / (float)TotalSegments * TotalArcLength;
            }

            // False-position search using LUT interpolation
            float theta = 0.0f;
            float thetaMax = math.PI * 0.5f;
            // The bracket is stored as signed residuals: arc(0)-target is negative and
            // arc(PI/2)-target is positive, so the root lies between.
            float arcMin = -targetArc; // Relative to 0
            float arcMax = TotalArcLength - targetArc;

            for (int iter = 0; iter < 10; iter++)
            {
                // This is the secant point of the bracket, where the line through the two
                // residuals crosses zero.
                float thetaMid = theta - arcMin * (thetaMax - theta) / (arcMax - arcMin);
                float arcAtMid = InterpolateArcLength(thetaMid) - targetArc;

                // The tolerance scales with total arc length, so convergence does not depend on
                // the profile's size.
                if (math.abs(arcAtMid) < 1e-7f * TotalArcLength)
                {
                    theta = thetaMid;
                    break;
                }

                if (arcAtMid * arcMin > 0.0f)
                {
                    theta = thetaMid;
                    arcMin = arcAtMid;
                    // Halving the residual at the end that stays fixed (the Illinois variant)
                    // stops one side from stalling in plain false position; the loop ends after 10
                    // iterations regardless.
                    arcMax *= 0.5f;
                }
                else
                {
                    thetaMax = thetaMid;
                    arcMax = arcAtMid;
                    arcMin *= 0.5f;
                }
            }

            OutputPoints[index] = EvaluateSuperellipse(theta);
        }

        /// <summary>Linear interpolation into the arc-length LUT at the given theta.</summary>
        private float InterpolateArcLength(float theta)
        {
            float fidx = theta / DTheta;
            int i0 = (int)math.floor(fidx);
            // Clamping keeps both lookup entries in range; at theta = PI/2 the fraction becomes 1
            // and returns the final entry exactly.
            i0 = math.clamp(i0, 0, ArcLengthTable.Length - 2);
            int i1 = i0 + 1;
            float frac = fidx - i0;
            return math.lerp(ArcLengthTable[i0], ArcLengthTable[i1], frac);
        }

        /// <summary>Evaluates the superellipse point at theta, handling exponent edge cases.</summary>
        private float2 EvaluateSuperellipse(float theta)
        {
            // Exponents near zero would overflow 2/Exponent, so the profile becomes a hard step
            // that switches at half the quarter turn.
            if (Exponent < 0.0001f)
            {
                if (theta / (math.PI * 0.5f) < 0.5f)
                    return new float2(0.0f, 1.0f);
                else
                    return new float2(1.0f, 0.0f);
            }

            float ct = math.cos(theta);
            float st = math.sin(theta);

            float x;
            float y;

            if (Exponent < 1.0f)
            {
                float invE = 1.0f / Exponent;
                float p = 2.0f * invE;
                y = math.pow(math.abs(ct), p);
                x = math.pow(math.abs(st), p);
            }
            else
            {
                float p = 2.0f / Exponent;
                x = math.pow(math.abs(ct), p);
                y = math.pow(math.abs(st), p);
            }

            // Clamping removes pow rounding that could push a coordinate slightly outside the unit
            // square.
            return new float2(math.clamp(x, 0.0f, 1.0f), math.clamp(y, 0.0f, 1.0f));
        }
    }
}
