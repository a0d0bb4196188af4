using Unity.Mathematics;

namespace MantisLODNativeRuntime
{
    /// <summary>
    /// A welded vertex of the working mesh. Its outgoing half-edges are the slice
    /// vertexEdgeRefs[edgeRefStart .. edgeRefStart + edgeRefCount). Flags are 0 or 1.
    /// </summary>
    internal struct HalfVertex
    {
        public byte alive;
        public byte onBoundary;
        public byte onSymmetry;
        public float3 position;
        public int edgeRefStart;
        public int edgeRefCount;
    }
}
