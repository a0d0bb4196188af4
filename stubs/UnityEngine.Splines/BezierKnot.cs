// Stand-in for UnityEngine.Splines.BezierKnot (Unity Splines package): a position with in/out tangents.
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
        }
    }
}
