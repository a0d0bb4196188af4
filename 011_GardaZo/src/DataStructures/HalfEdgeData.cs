/*
 * Per-half-edge record with origin, twin, next, prev and face handles, bevel weight, seam and
 * sharp flags, a normal, UV and colour arrays, and a deletion flag.
 */
using UnityEngine;

namespace GardaZo.DataStructures
{
    public struct HalfEdgeData
    {
        public VertexHandle Origin;

        public HalfEdgeHandle Twin;

        public HalfEdgeHandle Next;

        public HalfEdgeHandle Prev;

        public FaceHandle Face;

        public float BevelWeight;

        public bool IsSeam;

        public bool IsSharp;

        public Vector3 Normal;

        public bool HasLoopNormal;

        public Vector2[] UVs;

        public Color32[] Colors;

        public bool IsDeleted;
    }
}
