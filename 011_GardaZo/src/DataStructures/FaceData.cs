/*
 * Per-face record: first half-edge, normal, integer strength, material index, smoothing flag and
 * deletion flag.
 */
using UnityEngine;

namespace GardaZo.DataStructures
{
    public struct FaceData
    {
        public HalfEdgeHandle FirstHalfEdge;

        public Vector3 Normal;

        public int Strength;

        public int MaterialIndex;

        public bool IsSmooth;

        public bool IsDeleted;
    }
}
