/*
 * Decides whether UV coordinates agree at mesh corners, where a corner is a half-edge read through
 * the mesh's per-loop UVs. Two UVs count as equal when both components differ by less than
 * StdUVConnectLimit. The edge and vertex checks repeat this pairwise test for every UV layer and
 * fail on the first mismatch, and a mesh with no UV layers counts as contiguous everywhere.
 */
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Bevel.UVSystem
{
    /// <summary>
    /// Port of BMesh UV contiguity utilities from bmesh_beveldata.cc.
    /// Determines if vertex uv layer attributes are contiguous.
    /// </summary>
    public static class UVContiguity
    {
        /// <summary>
        /// Tolerance per axis. The comparisons are strict, so a difference of exactly this value
        /// counts as a break.
        /// </summary>
        public const float StdUVConnectLimit = 0.0001f;

        /// <summary>
        /// Check if uvloops are contiguous across a loop pair
        /// </summary>
        public static bool ContigLdataAcrossLoops(HalfEdgeMesh mesh, HalfEdgeHandle l1, HalfEdgeHandle l2, int layerIndex)
        {
            Vector2 uv1 = mesh.GetLoopUV(l1, layerIndex);
            Vector2 uv2 = mesh.GetLoopUV(l2, layerIndex);

            return Mathf.Abs(uv1.x - uv2.x) < StdUVConnectLimit && Mathf.Abs(uv1.y - uv2.y) < StdUVConnectLimit;
        }

        /// <summary>
        /// Check if uvloops attribute layer with SDIM_2D is contiguous across the given faces
        /// </summary>
        public static bool ContigLdataAcrossEdge(HalfEdgeMesh mesh, HalfEdgeHandle he, FaceHandle f1, FaceHandle f2)
        {
            int uvLayerCount = mesh.UVLayerCount;
            if (uvLayerCount <= 0)
                return true;

            // An edge with a missing face on either side is treated as not contiguous.
            if (!f1.IsValid || !f2.IsValid)
                return false;

            bool isDegenerateLoop = false;
            VertexHandle v1 = mesh.GetHalfEdge(he).Origin;
            VertexHandle v2 = mesh.GetDestination(he);
            
            // An edge whose two ends are the same vertex has no distinct endpoints to compare, so
            // it is rejected.
            if (v1 == v2)
                isDegenerateLoop = true;
                
            if (isDegenerateLoop)
                return false;

            // Each face's corner at an endpoint is the half-edge in that face that leaves that
            // vertex. The test compares f1 with f2 at v1 and again at v2, so both ends of the edge
            // must match in every layer.
            HalfEdgeHandle f1_v1_loop = FindLoopInFace(mesh, f1, v1);
            HalfEdgeHandle f1_v2_loop = FindLoopInFace(mesh, f1, v2);
            HalfEdgeHandle f2_v1_loop = FindLoopInFace(mesh, f2, v1);
            HalfEdgeHandle f2_v2_loop = FindLoopInFace(mesh, f2, v2);

            // If either face lacks a corner at either endpoint, the two faces do not both touch
            // this edge, and the result is false.
            if (!f1_v1_loop.IsValid || !f1_v2_loop.IsValid || !f2_v1_loop.IsValid || !f2_v2_loop.IsValid)
                return false;

            for (int layerIndex = 0; layerIndex < uvLayerCount; layerIndex++)
            {
                if (!ContigLdataAcrossLoops(mesh, f1_v1_loop, f2_v1_loop, layerIndex) || 
                    !ContigLdataAcrossLoops(mesh, f1_v2_loop, f2_v2_loop, layerIndex))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check if uvloops attribute layer with SDIM_2D is contiguous around the vert.
        /// </summary>
        public static bool ContigLdataAroundVert(HalfEdgeMesh mesh, VertexHandle v)
        {
            int uvLayerCount = mesh.UVLayerCount;
            if (uvLayerCount <= 0)
                return true;

            HalfEdgeHandle loopFirst = HalfEdgeHandle.Invalid;
            // Each outgoing loop is compared only with the first one, so the vertex passes when
            // all its corners lie within the tolerance of that first corner. A vertex with zero or
            // one outgoing loop passes.
            foreach (HalfEdgeHandle le in mesh.GetVertexOutgoing(v))
            {
                if (!loopFirst.IsValid)
                    loopFirst = le;
                else
                {
                    for (int layerIndex = 0; layerIndex < uvLayerCount; layerIndex++)
                    {
                        if (!ContigLdataAcrossLoops(mesh, loopFirst, le, layerIndex))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first half-edge of the face that leaves vert, or Invalid when the face never
        /// touches that vertex.
        /// </summary>
        private static HalfEdgeHandle FindLoopInFace(HalfEdgeMesh mesh, FaceHandle face, VertexHandle vert)
        {
            foreach (HalfEdgeHandle he in mesh.GetFaceHalfEdges(face))
            {
                if (mesh.GetHalfEdge(he).Origin == vert)
                    return he;
            }
            return HalfEdgeHandle.Invalid;
        }
    }
}
