/*
 * Per-edge bevel record: half-edge, endpoints, offset and weight, both adjacent faces with
 * normals, direction, length, dihedral angle and seam and sharp flags, all copied with the struct.
 */
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Bevel
{
    public struct BevelEdge
    {
        public HalfEdgeHandle HalfEdge;

        public VertexHandle V0;
        public VertexHandle V1;

        public float Offset;
        public float Weight;

        public FaceHandle FaceLeft;
        public FaceHandle FaceRight;

        public Vector3 FaceLeftNormal;
        public Vector3 FaceRightNormal;

        public Vector3 Direction;
        public float Length;

        public bool IsBoundary;
        public int Index;

        public float DihedralAngle;

        public int ProfileIndex;

        public bool IsSeam;
        public bool IsSharp;
    }
}
