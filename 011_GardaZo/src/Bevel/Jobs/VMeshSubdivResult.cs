/*
 * Output of one vertex-mesh subdivision step: updated, face and edge point arrays, plus
 * dictionaries keyed by a 64-bit edge key, with EdgeData storing two vertices and two faces.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace GardaZo.Bevel.Jobs
{
    public struct VMeshSubdivResult
    {
        public Vector3[] UpdatedPositions;
        public Vector3[] FacePoints;
        public Vector3[] EdgePoints;
        public Dictionary<long, int> EdgeKeyToIndex;
        public Dictionary<long, (int v0, int v1, int face0, int face1)> EdgeData;
    }
}
