/*
 * Carries one edge pick's result: the EdgePair, a world point, a screen distance and a triangle
 * index.
 */
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Picking
{
    public struct EdgePickResult
    {
        public EdgePair Edge;
        public Vector3 WorldPoint;
        public float ScreenDistance;
        public int TriangleIndex;
    }
}
