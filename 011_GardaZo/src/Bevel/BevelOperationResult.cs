/*
 * Statistics from one bevel run; BevelProcessor copies its face count, clamp flag, effective
 * offset and warnings into BevelResult.
 */
using System.Collections.Generic;

namespace GardaZo.Bevel
{
    public struct BevelOperationResult
    {
        public int BevelFaceCount;

        public bool OffsetsClamped;

        public float EffectiveOffset;

        public string[] Warnings;

        public HashSet<int> NewVertices;

        public HashSet<int> NewEdges;
    }
}
