/*
 * Grid data for one vertex mesh: ring and segment counts, positions with their mesh vertices,
 * quads as index arrays, and boundary columns keyed by int or 64-bit long. IsValid defaults to
 * false.
 */
using System.Collections.Generic;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Bevel.VMesh
{
    public struct VMeshData
    {
        public int RingCount;
        public int Segments;

        public Vector3[] Positions;
        public VertexHandle[] MeshVertices;

        public int ColumnsPerSection;
        public int CenterVertexIndex;

        public int[][] Quads;

        public Dictionary<int, VertexHandle[]> EdgeBoundaryColumns;
        public Dictionary<long, VertexHandle[]> GapBoundaryColumns;

        public VertexHandle[][] BoundaryRow;

        public Dictionary<int, int> BvToSectionIndex;

        public FaceHandle[] BndvRepFaces;

        public bool IsValid;
    }
}
