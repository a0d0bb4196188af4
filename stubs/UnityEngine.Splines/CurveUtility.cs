// Stand-in for UnityEngine.Splines.CurveUtility (Unity Splines package): evaluates a cubic Bezier curve.
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public static class CurveUtility
    {
        public static float3 EvaluatePosition(BezierCurve curve, float t)
        {
            t = Mathf.Clamp01(t);
            float u = 1f - t;
            return u * u * u * curve.P0 + 3f * u * u * t * curve.P1 + 3f * u * t * t * curve.P2 + t * t * t * curve.P3;
        }
    }
}
