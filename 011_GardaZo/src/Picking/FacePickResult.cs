/*
 * Carries one face pick's result: three vertex indices, a triangle index and a world point.
 */
using UnityEngine;

namespace GardaZo.Picking
{
    public struct FacePickResult
    {
        public int VertexA;
        public int VertexB;
        public int VertexC;
        public int TriangleIndex;
        public Vector3 WorldPoint;
    }
}
