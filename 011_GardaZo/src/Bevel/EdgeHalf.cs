/*
 * Holds per-half-edge bevel state as a plain value struct: index links to neighbouring records,
 * mesh handles, offsets and flags. The static Invalid value marks every index -1 and every handle
 * invalid.
 */
using GardaZo.DataStructures;
using Unity.Mathematics;
using UnityEngine;

namespace GardaZo.Bevel
{
    public struct EdgeHalf
    {
        /// <summary>
        /// In Invalid, -1 in these index fields means no linked record.
        /// </summary>
        public int NextIndex;
        public int PrevIndex;
        public FaceHandle Fnext;
        public FaceHandle Fprev;
        public HalfEdgeHandle HalfEdge;
        public VertexHandle OtherVertex;
        public int BevelEdgeIndex;
        public bool IsBev;
        public bool IsRev;
        public int Seg;
        /// <summary>
        /// All four offsets start at 0 in Invalid.
        /// </summary>
        public float OffsetL;
        public float OffsetR;
        public float OffsetLSpec;
        public float OffsetRSpec;
        public int LeftvIndex;
        public int RightvIndex;
        /// <summary>
        /// Unlike the other index fields, Invalid sets this to 0 rather than -1.
        /// </summary>
        public int ProfileIndex;
        public bool IsSeam;
        public bool IsSharp;
        public int BevelVertexIndex;
        public bool VisitedRpo;
        public int GlobalIndex;

        /// <summary>
        /// Builds a new value on each access, so editing one result never changes later reads.
        /// IsSharp and VisitedRpo are not set here and stay false.
        /// </summary>
        public static EdgeHalf Invalid => new EdgeHalf
        {
            NextIndex = -1,
            PrevIndex = -1,
            Fnext = FaceHandle.Invalid,
            Fprev = FaceHandle.Invalid,
            HalfEdge = HalfEdgeHandle.Invalid,
            OtherVertex = VertexHandle.Invalid,
            BevelEdgeIndex = -1,
            IsBev = false,
            IsRev = false,
            Seg = 0,
            OffsetL = 0f,
            OffsetR = 0f,
            OffsetLSpec = 0f,
            OffsetRSpec = 0f,
            LeftvIndex = -1,
            RightvIndex = -1,
            ProfileIndex = 0,
            IsSeam = false,
            BevelVertexIndex = -1,
            GlobalIndex = -1,
        };
    }
}
