/*
 * Per-vertex bevel record: original vertex and position, selected and total edge counts, the span
 * of its bound vertices, miter types and vertex-mesh kind. WireEdges is a list reference shared by
 * copies.
 */
using System.Collections.Generic;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Bevel
{
    public struct BevelVertex
    {
        public VertexHandle OriginalVertex;

        public Vector3 Position;

        public int SelectedEdgeCount;

        public int FirstBoundVertIndex;

        public int BoundVertCount;

        public MiterType InnerMiterType;

        public MiterType OuterMiterType;

        public bool IsTerminal;

        public bool IsJunction;

        public int VMeshIndex;

        public int Index;

        public int EdgeCount;

        public MeshKind MeshKind;

        public int EdgeHalfStart;

        public List<HalfEdgeHandle> WireEdges;
    }
}
