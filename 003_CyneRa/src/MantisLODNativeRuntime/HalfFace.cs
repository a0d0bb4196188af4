using Unity.Mathematics;

namespace MantisLODNativeRuntime
{
    /// <summary>
    /// A triangle of the working mesh: submesh (material) mat, first half-edge edge, and its normal;
    /// scratchMark holds per-collapse bit flags.
    /// </summary>
    internal struct HalfFace
    {
        public byte alive;
        public int mat;
        public int edge;
        public float3 normal;
        public byte scratchMark;
    }
}
