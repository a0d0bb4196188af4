/*
 * Per-boundary-vertex bevel record holding position and normal, integer links to neighbouring
 * records, the edge and side it belongs to, profile parameters, arc and patch miter data, and seam
 * and sharp counts. As a mutable struct, changing an element read out of an array or list changes
 * only the copy, while ProfCo is an array reference that copies share.
 */
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Bevel
{
    public struct BoundVert
    {
        public Vector3 Position;
        public Vector3 Normal;
        public int NextIndex;
        public int PrevIndex;

        public int EdgeIndex;
        public int EdgeSide;
        public float ProfileT;

        public int BevelVertexIndex;
        public int GlobalIndex;

        public VertexHandle MeshVertex;
        public bool IsWire;
        public FaceHandle AdjacentFace;

        public bool IsArcStart;
        public int EfirstIndex;
        public int ElastIndex;
        public int EbevIndex;

        public bool IsPatchStart;
        public int EonIndex;
        public float SinRatio;

        public bool Visited;

        public int AdjChainIndex;

        public bool IsProfileStart;
        public Vector3 ProfileMiddle;
        public Vector3 ProfileStart;
        public Vector3 ProfileEnd;
        public float ProfileSuperR;

        public Vector3 ProjDir;

        public Vector3 PlaneNo;
        public Vector3 PlaneCo;

        public Vector3[] ProfCo;

        public bool SpecialParams;

        public bool AnySeam;
        public int SeamLen;
        public int SharpLen;
    }
}
