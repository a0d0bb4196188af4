// Stand-in for UnityEngine.Splines.BezierCurve (Unity Splines package): the four control points of a cubic curve.
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct BezierCurve
    {
        public float3 P0;
        public float3 P1;
        public float3 P2;
        public float3 P3;

        public BezierCurve(float3 p0, float3 p1, float3 p2, float3 p3)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
            P3 = p3;
        }

        /// <summary>From knot a's position and out tangent to knot b's in tangent and position.</summary>
        public BezierCurve(BezierKnot a, BezierKnot b)
        {
            P0 = a.Position;
            P1 = a.Position + a.TangentOut;
            P2 = b.Position + b.TangentIn;
            P3 = b.Position;
        }
    }
}
