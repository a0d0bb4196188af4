/*
 * Builds the rings of boundary vertices (BoundVerts) that surround each beveled mesh vertex. Each
 * ring is appended to a shared global list and recorded as a contiguous range through
 * FirstBoundVertIndex and BoundVertCount on the BevelVertex. Separate builders cover junction
 * nodes, nodes with two or more selected edges, vertex-only nodes and nodes with one beveled edge;
 * the two-or-more builder places offset meet points between consecutive beveled edge halves, with
 * optional outer and inner miter entries. On construct, the boundary builders append entries,
 * write their indices back into the EdgeHalfs' LeftvIndex and RightvIndex, link Next and Prev into
 * a cycle in append order, then set seam data and MeshKind. With construct false the same geometry
 * is recomputed and written through the stored indices without changing the ring, so those indices
 * must stay stable between the two passes.
 */
using System;
using System.Collections.Generic;
using GardaZo.API;
using GardaZo.DataStructures;
using GardaZo.Math;
using UnityEngine;

namespace GardaZo.Bevel
{
    /// <summary>
    /// Builds the offset boundary ring (BoundVerts) around a BevelVertex.
    ///
    /// BuildRing() — junction nodes: one ring vertex per bevel edge side, offset perpendicular to the edge in the face
    /// BuildBoundary() — nodes with 2+ selected edges: offset-meet algorithm
    /// </summary>
    public static class BoundVertBuilder
    {
        // ── Ring builder for junction nodes ──────────────────────────────────────

        /// <summary>
        /// Build ring of boundVerts for a junction node.
        /// For each node-adjacent bevel edge, compute offset points on each face side.
        /// </summary>
        public static void BuildRing(
            ref BevelVertex bevelVertex,
            List<BevelEdge> edgesAtVertex,
            List<int> edgeIndicesAtVertex,  // indices into edgesAtVertex
            HalfEdgeMesh mesh,
            BevelParams parameters,
            List<BoundVert> globalBoundVerts)
        {
            // Ring entries are appended, so this vertex's ring occupies the contiguous range that
            // starts at the list's current count. The closing relink uses Count to find the end of
            // that range, so nothing else may append to the list while this method runs.
            int firstRingIdx = globalBoundVerts.Count;
            bevelVertex.FirstBoundVertIndex = firstRingIdx;

            var v0 = bevelVertex.OriginalVertex;
            var origPos = bevelVertex.Position;

            // Iterate over ALL mesh edges at this vertex (not just bevel edges)
            var vertexMeshEdges = new List<HalfEdgeHandle>();
            // Ring order is the order in which GetVertexOutgoing yields the outgoing half-edges.
            // Each bevel edge then contributes its two sides back to back, and each wire edge
            // contributes at most one entry, in that same order.
            foreach (var h in mesh.GetVertexOutgoing(v0))
                vertexMeshEdges.Add(h);

            // Build set of bevel edge pairs for O(1) lookup
            var bevelEdgePairs = new HashSet<long>();
            // PairKey does not depend on argument order, so a bevel edge stored as (V0, V1)
            // matches the mesh edge leaving v0 whichever of its ends V0 is.
            for (int i = 0; i < edgeIndicesAtVertex.Count; i++)
            {
                var be = edgesAtVertex[edgeIndicesAtVertex[i]];
                bevelEdgePairs.Add(PairKey(be.V0.Index, be.V1.Index));
            }

            for (int i = 0; i < vertexMeshEdges.Count; i++)
            {
                var meshHe   = vertexMeshEdges[i];
                var meshData = mesh.GetHalfEdge(meshHe);
                var dest     = mesh.GetDestination(meshHe);
                var pairKey  = PairKey(v0.Index, dest.Index);

                // ── Wire edge: mesh He without bevel He ─────────────────────────
                if (!bevelEdgePairs.Contains(pairKey))
                {
                    // Non-bevel edges add a ring entry only when LoopSlide is set and this node is
                    // a junction. Otherwise they are skipped and leave nothing in the ring.
                    if (parameters.LoopSlide && bevelVertex.IsJunction)
                    {
                        // The wire entry slides along the wire edge by the largest offset among
                        // this vertex's bevel edges. With offsets 0.1 and 0.25 it lands 0.25 from
                        // the vertex toward the edge's far end. With no bevel edges listed, the
                        // maximum stays 0 and the entry sits on the vertex.
                        float maxOffset = GetMaxAdjacentOffset(edgesAtVertex, edgeIndicesAtVertex);
                        var destPos = mesh.GetVertex(dest).Position;
                        // Unity's normalized yields the zero vector for a near-zero length, so a
                        // degenerate wire edge also leaves the entry at the vertex position.
                        var wireToDest = destPos - origPos; wireToDest = wireToDest.normalized;
                        var wireOffsetPos = origPos + wireToDest * maxOffset;
                        // EdgeIndex and EdgeSide of -1 plus IsWire mark the entry as belonging to
                        // no bevel edge. Its ProfileT sits midway between the 0 and 1 used for the
                        // two bevel sides.
                        var wireBv = new BoundVert
                        {
                            Position       = wireOffsetPos,
                            Normal         = mesh.GetVertex(v0).Normal,
                            EdgeIndex      = -1, EdgeSide = -1, ProfileT = 0.5f,
                            BevelVertexIndex = bevelVertex.Index,
                            GlobalIndex    = globalBoundVerts.Count,
                            MeshVertex     = VertexHandle.Invalid,
                            IsWire         = true,
                            AdjacentFace   = meshData.Face,
                        };
                        globalBoundVerts.Add(wireBv);
                    }
                    continue;
                }

                // ── Bevel edge: compute two boundary points on the ring ────────
                int beIdx = FindBevelEdgeIndex(edgesAtVertex, edgeIndicesAtVertex, v0, dest);
                // The key came from a set built from the same edge list, so the lookup is expected
                // to succeed. The guard keeps a failed lookup from indexing with -1.
                if (beIdx < 0)
                    continue;

                var be = edgesAtVertex[beIdx];
                // Left and right are taken relative to the edge pointing away from v0. When the
                // bevel edge is stored the other way round, its faces and face normals are swapped
                // and its direction is negated, so side 0 and side 1 are chosen the same way for
                // every edge however it is stored.
                bool beVfrom = be.V0 == v0;

                FaceHandle faceLeft, faceRight;
                Vector3 faceLeftNormal,  faceRightNormal;

                if (beVfrom)
                {
                    faceLeft  = be.FaceLeft;  faceRight  = be.FaceRight;
                    faceLeftNormal  = be.FaceLeftNormal;  faceRightNormal  = be.FaceRightNormal;
                }
                else
                {
                    faceLeft  = be.FaceRight; faceRight  = be.FaceLeft;
                    faceLeftNormal  = be.FaceRightNormal;  faceRightNormal  = be.FaceLeftNormal;
                }

                var dir      = beVfrom ? be.Direction : -be.Direction;
                var offset   = be.Offset;

                // Face one boundVert: perpendicular to edge, lying in face1 plane
                var perp1    = ComputePerpDirection(faceLeftNormal, dir, mesh, faceLeft, origPos);
                // Side 0 sits Offset away from the vertex inside the left face, perpendicular to
                // the edge. ComputePerpDirection returns zero when the edge runs along the face
                // normal, and the point then coincides with the vertex.
                var pos1     = origPos + offset * perp1;
                var bv1      = new BoundVert
                {
                    Position          = pos1,
                    Normal            = faceLeftNormal,
                    EdgeIndex         = beIdx,
                    EdgeSide          = 0,
                    ProfileT          = 0.0f,
                    BevelVertexIndex  = bevelVertex.Index,
                    GlobalIndex       = globalBoundVerts.Count,
                    MeshVertex        = VertexHandle.Invalid,
                    IsWire            = false,
                    AdjacentFace      = faceLeft,
                };
                // GlobalIndex was read from Count before this Add, so it equals the entry's own
                // slot in the global list.
                globalBoundVerts.Add(bv1);

                // Face two boundVert
                var perp2    = ComputePerpDirection(faceRightNormal, dir, mesh, faceRight, origPos);
                // Side 1 is built the same way in the right face. ProfileT 0 and 1 mark the two
                // ends of the profile across this edge, and EdgeSide tells later passes which end
                // is which.
                var pos2     = origPos + offset * perp2;
                var bv2      = new BoundVert
                {
                    Position          = pos2,
                    Normal            = faceRightNormal,
                    EdgeIndex         = beIdx,
                    EdgeSide          = 1,
                    ProfileT          = 1.0f,
                    BevelVertexIndex  = bevelVertex.Index,
                    GlobalIndex       = globalBoundVerts.Count,
                    MeshVertex        = VertexHandle.Invalid,
                    IsWire            = false,
                    AdjacentFace      = faceRight,
                };
                globalBoundVerts.Add(bv2);
            }

            // The count is the number of entries appended by this call; it is zero when the vertex
            // had only wire edges and LoopSlide was off.
            bevelVertex.BoundVertCount = globalBoundVerts.Count - firstRingIdx;

            // Relink ring: consecutive order
            if (bevelVertex.BoundVertCount > 0)
            {
                int end = globalBoundVerts.Count;
                for (int i = firstRingIdx; i < end; i++)
                {
                    var bv = globalBoundVerts[i];
                    // Indices wrap at both ends so the ring is closed. With entries 10..13, Next
                    // runs 10→11→12→13→10 and Prev of 10 is 13; a one-entry ring links to itself.
                    bv.NextIndex = (i + 1 < end) ? i + 1 : firstRingIdx;
                    bv.PrevIndex = (i > firstRingIdx) ? i - 1 : end - 1;
                    globalBoundVerts[i] = bv;
                }
            }
        }

        // ── BoundVert builder for any node (Blender: bevel_build_boundary) ──
        /// <summary>
        /// Offset-meet boundary construction.
        /// Handles any node with 2+ selected bevel edges: one meet point per pair of
        /// consecutive bevel edges, plus miter corner verts where requested.
        /// With construct == false, existing BoundVerts are only re-positioned.
        /// </summary>
        public static void BuildBoundary(
            ref BevelVertex bevelVertex,
            List<BevelEdge> allEdges,
            List<EdgeHalf> globalEdgeHalfs,
            HalfEdgeMesh mesh,
            BevelParams parameters,
            List<BoundVert> globalBoundVerts,
            bool construct = true)
        {
            // Without an edge-half range there is no cycle to walk, and with fewer than two
            // selected edges no meet point can be formed. Both cases return with the node and the
            // lists untouched.
            if (bevelVertex.EdgeCount == 0 || bevelVertex.EdgeHalfStart < 0)
                return;
            // Nodes with <2 selected edges are unchanged
            if (bevelVertex.SelectedEdgeCount < 2)
                return;

            int firstRingIdx = globalBoundVerts.Count;
            // On construct the ring range is reset, and BoundVertCount counts up from zero as
            // entries are appended. In adjust mode the existing range and the edge halves' stored
            // Leftv/Rightv indices are kept, and only positions change.
            if (construct)
            {
                bevelVertex.FirstBoundVertIndex = firstRingIdx;
                bevelVertex.BoundVertCount = 0;
            }

            var vertPos = bevelVertex.Position;
            int firstEh = bevelVertex.EdgeHalfStart;
            int nEh     = bevelVertex.EdgeCount;

            // Find first bevel EdgeHalf in the cyclic ring
            int ehStart = -1;
            // The scan for a starting half uses the contiguous block
            // EdgeHalfStart..EdgeHalfStart+EdgeCount-1. The walk below follows NextIndex links, so
            // only the starting half depends on block order.
            for (int i = 0; i < nEh; i++)
            {
                if (globalEdgeHalfs[firstEh + i].IsBev)
                {
                    ehStart = firstEh + i;
                    break;
                }
            }
            if (ehStart < 0) return;

            // A nonzero miter value enables that miter kind below, and outer miters are forced off
            // for nodes with fewer than three selected edges. emiterInvert stays -1 until an outer
            // corner receives a miter. Because that branch requires it to be -1, at most one outer
            // miter is placed per node.
            int outerMiterInner = (bevelVertex.SelectedEdgeCount >= 3) ? (int)parameters.OuterMiterType : 0;
            int innerMiterInner  = (int)parameters.InnerMiterType;
            int emiterInvert    = -1; // edge-half index of the outer-miter corner

            // Iterate over all beveled edges in cyclic order
            int ehIdx    = ehStart;
            // Each pass handles the gap from one beveled edge half eR to the next beveled half eL
            // in the cycle. It computes one meet point co, then either creates the entries for it
            // or moves the ones created earlier.
            do
            {
                var eR = globalEdgeHalfs[ehIdx];
                int nHidden  = 0;
                int nWire    = 0;
                int hiddenEipIdx = -1;
                int wireEipIdx   = -1;
                int eipEnd = eR.NextIndex;

                // Find end of wire/hidden channel
                while (true)
                {
                    // The walk stops at the next beveled half, which always exists because the
                    // cycle contains ehStart. If eR is the only beveled half, the walk goes all
                    // the way round and ends back on eR.
                    if (globalEdgeHalfs[eipEnd].IsBev) break;

                    EdgeHalf eip = globalEdgeHalfs[eipEnd];
                    // Coplanar check between the two faces of the edge
                    if (eip.Fprev.IsValid && eip.Fnext.IsValid)
                    {
                        Vector3 n1 = mesh.GetFace(eip.Fprev).Normal;
                        Vector3 n2 = mesh.GetFace(eip.Fnext).Normal;
                        float dot  = Vector3.Dot(n1, n2);
                        // Faces count as coplanar when their normals' dot product is within 1e-4
                        // of 1 or of -1, so opposite-facing normals also count. A coplanar edge is
                        // counted as hidden, any other as wire. Only the last hidden half and the
                        // last wire half found are remembered.
                        bool coplanar = Mathf.Abs(dot + 1) <= 1e-4f || Mathf.Abs(dot - 1) <= 1e-4f;
                        if (coplanar)
                        {
                            nHidden++;
                            hiddenEipIdx = eipEnd;
                        }
                        else
                        {
                            nWire++;
                            wireEipIdx = eipEnd;
                        }
                    }
                    else
                    {
                        // Missing face — always wire
                        nWire++;
                        wireEipIdx = eipEnd;
                    }

                    eipEnd = eip.NextIndex;
                }

                // eL is the next beveled half; when the walk found no channel edges between them
                // it is simply eR.NextIndex.
                var eNext = globalEdgeHalfs[eipEnd];
                var eL   = eNext;
                var beR  = allEdges[eR.BevelEdgeIndex];
                var beL  = allEdges[eL.BevelEdgeIndex];

                bool locvert1 = beR.V0 == bevelVertex.OriginalVertex;
                bool locvert2  = beL.V0 == bevelVertex.OriginalVertex;
                // Each bevel direction is negated when its edge is not stored starting at this
                // vertex, so dir1 and dir2 have the same orientation relative to the vertex.
                Vector3 dir1  = locvert1 ? beR.Direction : -beR.Direction;
                Vector3 dir2  = locvert2  ? beL.Direction : -beL.Direction;

                // off1a reverses dir1 and serves as the first meet direction, and off2a is the
                // vertex normal handed to the on-edge helpers. eon stays -1 and sinratio stays 1
                // unless the meet is placed on a channel edge.
                Vector3 off1a = -dir1;
                Vector3 off2a = mesh.GetVertex(bevelVertex.OriginalVertex).Normal;
                int eon = -1; float sinratio = 1f;
                // Meet point of the two offset edges
                Vector3 co;

                // With nothing between the two bevel edges, the meet uses the face after eR as its
                // plane, or world up when that face is missing.
                if (nHidden == 0 && nWire == 0)
                {
                    // Clean miter: no hidden/wire edges
                    Vector3 fnext = eR.Fnext.IsValid ? mesh.GetFace(eR.Fnext).Normal : Vector3.up;
                    GeometryMath.ComputeMeetPointBlender(
                        vertPos, off1a, eR.OffsetR,
                                 dir2, eL.OffsetL,
                        fnext, out co,
                        false, default, default, default);
                }
                else if (nWire > 0)
                {
                    // Wire meet (Blender edge slide path)
                    if (parameters.LoopSlide && nWire == 1 && wireEipIdx >= 0)
                    {
                        // Sliding onto the wire edge is tried only with LoopSlide and exactly one
                        // wire edge. GoodOffsetOnEdgeBetween checks the wire direction first, then
                        // OffsetOnEdgeBetween computes co and its sin ratio. On success eon
                        // records the wire half, so later stages know the meet lies on that edge.
                        var wireEhp = globalEdgeHalfs[wireEipIdx];
                        var wireToDest = mesh.GetVertex(wireEhp.OtherVertex).Position - vertPos;
                        wireToDest = wireToDest.normalized;
                        if (GeometryMath.GoodOffsetOnEdgeBetween(
                                dir1, wireToDest, dir2, vertPos, off2a,
                                eR.OffsetR, eL.OffsetL))
                        {
                            var wireDest = mesh.GetVertex(wireEhp.OtherVertex).Position;
                            if (GeometryMath.OffsetOnEdgeBetween(
                                    dir1, wireToDest, dir2, vertPos, off2a,
                                    eR.OffsetR, eL.OffsetL,
                                    parameters.OffsetType, parameters.Amount,
                                    wireDest, out co, out sinratio))
                            {
                                eon = wireEipIdx;
                            }
                            else
                                co = vertPos;
                        }
                        else
                            co = vertPos;

                        // The vertPos assignments above are placeholders. Whenever no on-edge meet
                        // was accepted, eon is still -1 and co is recomputed here from the edges
                        // on both sides of the channel.
                        if (eon < 0)
                        {
                            ComputeEdgesBetweenMeet(vertPos, off1a, dir2, eR.OffsetR, eL.OffsetL,
                                eR, eL, hiddenEipIdx, globalEdgeHalfs, mesh, out co);
                        }
                    }
                    else
                    {
                        // Several wire edges, or LoopSlide switched off, go straight to the meet
                        // that also takes the channel's first and last edges into account.
                        ComputeEdgesBetweenMeet(vertPos, off1a, dir2, eR.OffsetR, eL.OffsetL,
                            eR, eL, hiddenEipIdx, globalEdgeHalfs, mesh, out co);
                    }
                }
                else
                {
                    // Hidden edges only
                    if (parameters.LoopSlide && nHidden == 1 && hiddenEipIdx >= 0)
                    {
                        // The hidden-only case tries the same slide onto the single hidden edge.
                        // Its fallback is the plain two-edge meet, not the channel-aware one used
                        // for wire edges.
                        var wireEhp = globalEdgeHalfs[hiddenEipIdx];
                        var wireToDest = mesh.GetVertex(wireEhp.OtherVertex).Position - vertPos;
                        wireToDest = wireToDest.normalized;
                        if (GeometryMath.GoodOffsetOnEdgeBetween(
                                dir1, wireToDest, dir2, vertPos, off2a,
                                eR.OffsetR, eL.OffsetL))
                        {
                            var wireDest = mesh.GetVertex(wireEhp.OtherVertex).Position;
                            if (GeometryMath.OffsetOnEdgeBetween(
                                    dir1, wireToDest, dir2, vertPos, off2a,
                                    eR.OffsetR, eL.OffsetL,
                                    parameters.OffsetType, parameters.Amount,
                                    wireDest, out co, out sinratio))
                            {
                                eon = hiddenEipIdx;
                            }
                            else
                                co = vertPos;
                        }
                        else
                            co = vertPos;

                        if (eon < 0)
                        {
                            Vector3 fnext = eR.Fnext.IsValid ? mesh.GetFace(eR.Fnext).Normal : Vector3.up;
                            GeometryMath.ComputeMeetPointBlender(
                                vertPos, off1a, eR.OffsetR,
                                         dir2, eL.OffsetL,
                                fnext, out co,
                                false, default, default, default);
                        }
                    }
                    else
                    {
                        // Several hidden edges, or no sliding, also use the plain meet in the
                        // plane of the face after eR.
                        Vector3 fnext = eR.Fnext.IsValid ? mesh.GetFace(eR.Fnext).Normal : Vector3.up;
                        GeometryMath.ComputeMeetPointBlender(
                            vertPos, off1a, eR.OffsetR,
                                     dir2, eL.OffsetL,
                            fnext, out co,
                            false, default, default, default);
                    }
                }

                // Refine offset meet using mesh geometry (Blender refine_miter_meet)
                {
                    // RefineOffsetMeet adjusts co in place, using the far ends of both bevel edges
                    // as reference lines. When a channel exists, it also receives per-half data.
                    var posR = mesh.GetVertex(eR.OtherVertex).Position;
                    var posL = mesh.GetVertex(eL.OtherVertex).Position;
                    bool hasintersect = (nHidden + nWire) > 0;
                    // Per edge half from eR up to eL: the face normal after it, and the
                    // directions of it and the following edge half toward the vertex.
                    Vector3[] edgesR = null;
                    Vector3[][] edgesRsc = null;
                    Vector3 vk_fr = Vector3.zero;
                    // For a channel of k edges the arrays get k+1 entries: one for eR and one per
                    // channel half. Each entry holds the half's following face normal (zero when
                    // absent) and the unit directions from its own and the next half's far end
                    // toward the vertex; near-zero directions are left unnormalized. With one wire
                    // edge between, that gives 2 entries.
                    if (hasintersect)
                    {
                        var faceNormals = new List<Vector3>();
                        var edgeDirs = new List<Vector3[]>();
                        int ehr = ehIdx;
                        while (ehr != eipEnd)
                        {
                            var cur = globalEdgeHalfs[ehr];
                            int nextIdx = cur.NextIndex;
                            var nxt = globalEdgeHalfs[nextIdx];
                            var curFaceNormal = Vector3.zero;
                            if (cur.Fnext.IsValid)
                                curFaceNormal = mesh.GetFace(cur.Fnext).Normal;
                            faceNormals.Add(curFaceNormal);
                            var curDir = vertPos - mesh.GetVertex(cur.OtherVertex).Position;
                            if (curDir.sqrMagnitude > 1e-12f) curDir = curDir.normalized;
                            var nextDir = vertPos - mesh.GetVertex(nxt.OtherVertex).Position;
                            if (nextDir.sqrMagnitude > 1e-12f) nextDir = nextDir.normalized;
                            edgeDirs.Add(new[] { curDir, nextDir });
                            ehr = nextIdx;
                        }
                        edgesR   = faceNormals.ToArray();
                        edgesRsc = edgeDirs.ToArray();
                        // vk_fr is the normal of the face after the last hidden half found. It
                        // stays zero when there was none or that half has no following face.
                        if (hiddenEipIdx >= 0 && globalEdgeHalfs[hiddenEipIdx].Fnext.IsValid)
                            vk_fr = mesh.GetFace(globalEdgeHalfs[hiddenEipIdx].Fnext).Normal;
                    }
                    GeometryMath.RefineOffsetMeet(
                        ref co, vertPos,
                        eR.OffsetR, eL.OffsetL,
                        vertPos, posR,
                        vertPos, posL,
                        hasintersect,
                        edgesR, edgesRsc, vk_fr);
                }

                // Normal for the new entries: the face after eR, else the face before eL, else
                // world up.
                var faceNormal = eR.Fnext.IsValid ? mesh.GetFace(eR.Fnext).Normal
                    : eL.Fprev.IsValid ? mesh.GetFace(eL.Fprev).Normal : Vector3.up;

                // The meet entry belongs to eL's bevel edge and to the face after eR, and spans
                // from eR (Efirst) to eL (Elast). EbevIndex is set to eL only when eL carries a
                // bevel edge index.
                if (construct)
                {
                    // Create new BoundVert at meet for this edge's face
                    var bv = new BoundVert
                    {
                        Position        = co,
                        Normal          = faceNormal,
                        NextIndex       = -1,
                        PrevIndex       = -1,
                        EdgeIndex       = eL.BevelEdgeIndex,
                        EdgeSide        = 0,
                        ProfileT        = 0f,
                        BevelVertexIndex = bevelVertex.Index,
                        GlobalIndex     = globalBoundVerts.Count,
                        MeshVertex      = VertexHandle.Invalid,
                        IsWire          = false,
                        AdjacentFace    = eR.Fnext,
                        IsArcStart      = false,
                        EfirstIndex     = ehIdx,
                        ElastIndex      = eipEnd,
                        EbevIndex       = eL.BevelEdgeIndex >= 0 ? eipEnd : -1,
                        IsPatchStart    = false,
                        EonIndex        = eon,
                        SinRatio        = sinratio,
                        Visited         = false,
                        AdjChainIndex   = -1,
                        IsProfileStart  = false
                    };
                    // newBvIdx equals the GlobalIndex set above, since both were read from Count
                    // before the Add.
                    int newBvIdx = globalBoundVerts.Count;
                    globalBoundVerts.Add(bv);

                    // eR's RightvIndex and eL's LeftvIndex both point at the meet. Over the whole
                    // walk, each beveled half therefore gets its Leftv from the meet before it and
                    // its Rightv from the meet after it.
                    var ehRight = globalEdgeHalfs[ehIdx];
                    ehRight.RightvIndex = newBvIdx;
                    globalEdgeHalfs[ehIdx] = ehRight;

                    var ehLeft = globalEdgeHalfs[eipEnd];
                    ehLeft.LeftvIndex = newBvIdx;
                    globalEdgeHalfs[eipEnd] = ehLeft;

                    // Link wire edges in between
                    int ehl = eR.NextIndex;
                    // Every channel half between eR and eL points both ways at the same meet
                    // entry.
                    while (ehl != eipEnd)
                    {
                        var ehLink = globalEdgeHalfs[ehl];
                        ehLink.LeftvIndex  = newBvIdx;
                        ehLink.RightvIndex = newBvIdx;
                        globalEdgeHalfs[ehl] = ehLink;
                        ehl = ehLink.NextIndex;
                    }

                    bevelVertex.BoundVertCount++;

                    // Outer/inner corner detection
                    int inTerp = EdgesAngleKind(globalEdgeHalfs, ehIdx, eipEnd, bevelVertex.OriginalVertex, mesh);
                    // && binds tighter than ||. A miter is wanted for an outer corner (kind 1)
                    // when outer miters are enabled and none has been placed yet, or for an inner
                    // corner (kind -1) when inner miters are enabled.
                    bool wantIter = outerMiterInner != 0 && emiterInvert < 0 && inTerp == 1
                                    || innerMiterInner != 0 && inTerp == -1;

                    if (wantIter)
                    {
                        // Recording the first outer-miter half here blocks further outer miters.
                        // It also lets AdjustMiterOuterCoords find this corner later through the
                        // half's RightvIndex.
                        if (inTerp == 1)
                            emiterInvert = ehIdx;

                        var bvOut = globalBoundVerts[newBvIdx];
                        // A mitered meet no longer stands for a bevel edge end, so its EbevIndex
                        // is cleared.
                        bvOut.EbevIndex = -1;
                        globalBoundVerts[newBvIdx] = bvOut;

                        int pipv = -1;
                        // Outer miter value 2 inserts an extra entry right after the meet, copying
                        // the meet's on-edge data. Append order becomes ring order, because the
                        // final relink links entries by index.
                        if (inTerp == 1 && outerMiterInner == 2)
                        {
                            pipv = globalBoundVerts.Count;
                            globalBoundVerts.Add(new BoundVert
                            {
                                Position        = co,
                                Normal          = faceNormal,
                                NextIndex       = -1,
                                PrevIndex       = -1,
                                EdgeIndex       = -1,
                                EdgeSide        = -1,
                                BevelVertexIndex = bevelVertex.Index,
                                GlobalIndex     = pipv,
                                MeshVertex      = VertexHandle.Invalid,
                                EfirstIndex     = -1,
                                ElastIndex      = -1,
                                EbevIndex       = -1,
                                EonIndex        = bvOut.EonIndex,
                                SinRatio        = bvOut.SinRatio,
                                IsPatchStart   = false,
                                IsArcStart      = false,
                                Visited         = false,
                                AdjChainIndex   = -1,
                            });
                            bevelVertex.BoundVertCount++;
                        }

                        // Corner BoundVert for arc/patch decision
                        var cornerBv = new BoundVert
                        {
                            Position        = co,
                            Normal          = faceNormal,
                            NextIndex       = -1,
                            PrevIndex       = -1,
                            EdgeIndex       = eL.BevelEdgeIndex,
                            EdgeSide        = 0,
                            BevelVertexIndex = bevelVertex.Index,
                            GlobalIndex     = globalBoundVerts.Count,
                            MeshVertex      = VertexHandle.Invalid,
                            EfirstIndex     = eipEnd,
                            ElastIndex      = eipEnd,
                            EbevIndex       = eL.BevelEdgeIndex >= 0 ? eipEnd : -1,
                            EonIndex        = -1,
                            SinRatio        = 1f,
                            IsPatchStart   = false,
                            IsArcStart      = false,
                            Visited         = false,
                            AdjChainIndex   = -1,
                        };
                        // The corner entry covers only eL, so eL's LeftvIndex is moved from the
                        // meet to this corner. Ring order is now meet, optional extra entry,
                        // corner, all at co until the miter adjustments run.
                        globalBoundVerts.Add(cornerBv);
                        bevelVertex.BoundVertCount++;

                        var ehLeftUpdate = globalEdgeHalfs[eipEnd];
                        ehLeftUpdate.LeftvIndex = cornerBv.GlobalIndex;
                        globalEdgeHalfs[eipEnd] = ehLeftUpdate;

                        if (inTerp == 1 && outerMiterInner == 2)
                        {
                            // Patch outer: meet BV starts the patch, pipv covers the edges in between
                            var bvPatch = globalBoundVerts[newBvIdx];
                            // In this mode the meet covers only eR and gives up its on-edge data
                            // to the extra entry. The extra entry takes over the channel halves,
                            // re-pointing their Leftv and Rightv to itself, or has no edge range
                            // when eR and eL are adjacent.
                            bvPatch.IsPatchStart = true;
                            bvPatch.EonIndex    = -1;
                            bvPatch.SinRatio    = 1f;
                            bvPatch.ElastIndex  = ehIdx;
                            globalBoundVerts[newBvIdx] = bvPatch;

                            var bvPipv = globalBoundVerts[pipv];
                            bvPipv.EbevIndex  = -1;
                            if (eR.NextIndex == eipEnd)
                            {
                                bvPipv.EfirstIndex = -1;
                                bvPipv.ElastIndex  = -1;
                            }
                            else
                            {
                                bvPipv.EfirstIndex = eR.NextIndex;
                                int ehp = eR.NextIndex;
                                while (ehp != eipEnd)
                                {
                                    var ehLink = globalEdgeHalfs[ehp];
                                    ehLink.LeftvIndex  = pipv;
                                    ehLink.RightvIndex = pipv;
                                    globalEdgeHalfs[ehp] = ehLink;
                                    bvPipv.ElastIndex = ehp;
                                    ehp = ehLink.NextIndex;
                                }
                            }
                            globalBoundVerts[pipv] = bvPipv;
                        }
                        else
                        {
                            // Otherwise the meet starts an arc whose middle is co, and the channel
                            // halves keep pointing at the meet.
                            var bvArc = globalBoundVerts[newBvIdx];
                            bvArc.IsArcStart    = true;
                            bvArc.ProfileMiddle = co;

                            if (eR.NextIndex == eipEnd)
                            {
                                // With no channel, the arc covers only eR.
                                bvArc.ElastIndex = bvArc.EfirstIndex;
                            }
                            else
                            {
                                // Profile index for the edges in between: first half 0,
                                // odd middle Segments/2, rest Segments
                                int nBetween = nHidden + nWire;
                                // Example: 3 channel halves and 4 segments give midHe 1 and odd
                                // true, so the halves get 0, 2 and 4. With 2 halves they get 0 and
                                // 4. ElastIndex ends on the last channel half.
                                int midHe    = nBetween / 2;
                                bool odd     = nBetween % 2 == 1;
                                int k        = 0;
                                int ehm      = eR.NextIndex;
                                while (ehm != eipEnd)
                                {
                                    var chain = globalEdgeHalfs[ehm];
                                    if (k < midHe)
                                        chain.ProfileIndex = 0;
                                    else if (odd && k == midHe)
                                        chain.ProfileIndex = parameters.Segments / 2;
                                    else
                                        chain.ProfileIndex = parameters.Segments;
                                    globalEdgeHalfs[ehm] = chain;
                                    bvArc.ElastIndex = ehm;
                                    ehm = globalEdgeHalfs[ehm].NextIndex;
                                    k++;
                                }
                            }
                            globalBoundVerts[newBvIdx] = bvArc;
                        }
                    }
                }
                else
                {
                    // ADJUST: update existing BVs without changing topology
                    int inTerp = EdgesAngleKind(globalEdgeHalfs, ehIdx, eipEnd, bevelVertex.OriginalVertex, mesh);
                    // Adjust mode finds the meet through eR's RightvIndex set on construct and
                    // repeats the same miter decision, including the emiterInvert update, so each
                    // corner takes the same branch as in the construct pass.
                    int rightIdx = globalEdgeHalfs[ehIdx].RightvIndex;

                    if (rightIdx >= 0 && rightIdx < globalBoundVerts.Count)
                    {
                        bool runMiter = (outerMiterInner != 0 && emiterInvert < 0 && inTerp == 1) ||
                                        (innerMiterInner != 0 && inTerp == -1);
                        if (runMiter && inTerp == 1)
                            emiterInvert = ehIdx;

                        if (runMiter)
                        {
                            var bvR = globalBoundVerts[rightIdx];
                            bvR.Position = co;
                            globalBoundVerts[rightIdx] = bvR;

                            // Construct left the order meet, extra entry, corner, so the two
                            // entries after the meet also move to co. Links outside the list's
                            // range are skipped.
                            if (inTerp == 1 && outerMiterInner == 2)
                            {
                                // Patch outer mode: meet -> pipv -> corner
                                int cornerBvIdx = bvR.NextIndex;
                                if (cornerBvIdx >= 0 && cornerBvIdx < globalBoundVerts.Count)
                                {
                                    var corner = globalBoundVerts[cornerBvIdx];
                                    corner.Position = co;
                                    globalBoundVerts[cornerBvIdx] = corner;
                                    int arcIdx = corner.NextIndex;
                                    if (arcIdx >= 0 && arcIdx < globalBoundVerts.Count)
                                    {
                                        var arc = globalBoundVerts[arcIdx];
                                        arc.Position = co;
                                        globalBoundVerts[arcIdx] = arc;
                                    }
                                }
                            }
                            else
                            {
                                // Arc mode or inner miter: corner BV directly follows
                                int cornerBvIdx = bvR.NextIndex;
                                // For an arc or an inner miter, only the corner right after the
                                // meet follows it to co.
                                if (cornerBvIdx >= 0 && cornerBvIdx < globalBoundVerts.Count)
                                {
                                    var corner = globalBoundVerts[cornerBvIdx];
                                    corner.Position = co;
                                    globalBoundVerts[cornerBvIdx] = corner;
                                }
                            }
                        }
                        else
                        {
                            // Simple meet: direct adjust
                            var corner = globalBoundVerts[rightIdx];
                            corner.Position = co;
                            globalBoundVerts[rightIdx] = corner;
                        }
                    }
                }

                // Advance to eL; the walk ends once it comes back round to the first beveled half.
                ehIdx = eipEnd;
            } while (ehIdx != ehStart);

            // Link all new BoundVerts into a cycle
            if (construct && bevelVertex.BoundVertCount > 0)
            {
                // Entries were appended in walk order, so linking by index yields meets, extra
                // entries and corners in cycle order.
                int end = firstRingIdx + bevelVertex.BoundVertCount;

                for (int i = firstRingIdx; i < end; i++)
                {
                    var bv = globalBoundVerts[i];
                    bv.NextIndex = (i + 1 < end) ? i + 1 : firstRingIdx;
                    bv.PrevIndex = (i > firstRingIdx) ? i - 1 : end - 1;
                    globalBoundVerts[i] = bv;
                }

                // Miter repositioning, seam data and MeshKind are handled only on construct;
                // adjust mode moves positions and nothing else.
                if (innerMiterInner != 0)
                {
                    AdjustMiterInnerCoords(ref bevelVertex, globalBoundVerts, globalEdgeHalfs,
                        mesh, parameters.MiterSpread, emiterInvert, firstRingIdx);
                }
                if (emiterInvert >= 0)
                {
                    AdjustMiterOuterCoords(ref bevelVertex, globalBoundVerts, globalEdgeHalfs,
                        mesh, parameters, emiterInvert, firstRingIdx);
                }

                SetBoundVertSeams(ref bevelVertex, globalBoundVerts, globalEdgeHalfs,
                    firstRingIdx, parameters.MarkSeam, parameters.MarkSharp);

                // Two entries need no patch, and a single-segment first beveled half gives a
                // polygon. Otherwise the VMeshMethod parameter chooses between Cutoff and Adj.
                if (bevelVertex.BoundVertCount == 2)
                {
                    bevelVertex.MeshKind = MeshKind.None;
                }
                else if (ehStart >= 0 && globalEdgeHalfs[ehStart].Seg == 1)
                {
                    bevelVertex.MeshKind = MeshKind.Poly;
                }
                else
                {
                    bevelVertex.MeshKind = parameters.VMeshMethod == VMeshMethod.CUTOFF
                        ? MeshKind.Cutoff
                        : MeshKind.Adj;
                }
            }
        }

        // ── Miter coordinate adjustment ──────────────────────

        /// <summary>Blender bevel_adjust_miter_inner_coords.
        /// Move inner-miter boundVert ends along their edges.</summary>
        private static void AdjustMiterInnerCoords(
            ref BevelVertex bevelVertex,
            List<BoundVert> globalBoundVerts,
            List<EdgeHalf> globalEdgeHalfs,
            HalfEdgeMesh mesh,
            float spread,
            int emiterIdx,
            int ringStart)
        {
            // Walks the ring from ringStart by NextIndex, stopping when a link leaves the ring's
            // index range or wraps back to ringStart.
            int endIdx = ringStart + bevelVertex.BoundVertCount;
            int curIdx = ringStart;
            while (curIdx >= ringStart && curIdx < endIdx)
            {
                var bvStart = globalBoundVerts[curIdx];
                // Each arc start is paired with the entry after it. Unless the arc start is the
                // outer-miter half, both entries move away from the arc start's current position
                // by spread, each along its own edge from the vertex toward the far end.
                if (bvStart.IsArcStart)
                {
                    int bvOppIdx = bvStart.NextIndex;
                    if (bvOppIdx >= ringStart && bvOppIdx < endIdx)
                    {
                        var bvOpp = globalBoundVerts[bvOppIdx];
                        if (bvStart.EfirstIndex >= 0 && bvStart.EfirstIndex != emiterIdx)
                        {
                            var efirst = globalEdgeHalfs[bvStart.EfirstIndex];
                            var vertPos = bevelVertex.Position;
                            // farPos is read before any move, so both entries are offset from the
                            // same point. With farPos P and spread 0.1, the arc start goes to P +
                            // 0.1·d(Efirst) and its partner to P + 0.1·d(Elast).
                            var farPos = bvStart.Position;
                            var dir = (mesh.GetVertex(efirst.OtherVertex).Position - vertPos).normalized;
                            bvStart.Position = farPos + dir * spread;
                            globalBoundVerts[curIdx] = bvStart;

                            if (bvOpp.ElastIndex >= 0)
                            {
                                var elast = globalEdgeHalfs[bvOpp.ElastIndex];
                                var dirO = (mesh.GetVertex(elast.OtherVertex).Position - vertPos).normalized;
                                bvOpp.Position = farPos + dirO * spread;
                                globalBoundVerts[bvOppIdx] = bvOpp;
                            }
                        }
                        // The partner is skipped past, since it was handled together with its arc
                        // start.
                        curIdx = bvOpp.NextIndex;
                    }
                    else
                        curIdx = bvStart.NextIndex;
                }
                else
                    curIdx = bvStart.NextIndex;
                if (curIdx == ringStart) break;
            }
        }

        /// <summary>Blender bevel_adjust_miter_outer_coords.
        /// Move the outer-miter corner BV and its opposite BV along the edges toward the vertex.</summary>
        private static void AdjustMiterOuterCoords(
            ref BevelVertex bevelVertex,
            List<BoundVert> globalBoundVerts,
            List<EdgeHalf> globalEdgeHalfs,
            HalfEdgeMesh mesh,
            BevelParams parameters,
            int emiterIdx,
            int ringStart)
        {
            if (emiterIdx < 0) return;
            var efirst = globalEdgeHalfs[emiterIdx];
            // The recorded half's RightvIndex is the mitered meet entry, called bvCorn here.
            int bvCornIdx = efirst.RightvIndex;
            if (bvCornIdx < 0 || bvCornIdx >= globalBoundVerts.Count) return;
            var bvCorn = globalBoundVerts[bvCornIdx];
            int bvOppIdx;
            // The partner is the entry after the meet in arc mode, or two entries on in patch
            // mode, where the extra entry sits between them. Front and back are the ring neighbors
            // just outside this pair.
            if (parameters.OuterMiterType == MiterType.Patch)
            {
                // Patch mode: corner -> pipv -> opposite
                int pipvIdx = bvCorn.NextIndex;
                if (pipvIdx < 0 || pipvIdx >= globalBoundVerts.Count) return;
                var pipv = globalBoundVerts[pipvIdx];
                bvOppIdx = pipv.NextIndex;
            }
            else
            {
                // Arc: corner -> opposite
                bvOppIdx = bvCorn.NextIndex;
            }
            if (bvOppIdx < 0 || bvOppIdx >= globalBoundVerts.Count) return;
            var bvOpp = globalBoundVerts[bvOppIdx];
            int bvFrontIdx = bvCorn.PrevIndex;
            int bvBackIdx  = bvOpp.NextIndex;
            if (bvFrontIdx < 0 || bvBackIdx < 0) return;
            var bvFront = globalBoundVerts[bvFrontIdx];
            var bvBack  = globalBoundVerts[bvBackIdx];

            // vertPos is the meet position before it moves; for an arc start, it also becomes the
            // arc's profile middle.
            var vertPos = bvCorn.Position;
            if (bvCorn.IsArcStart)
                bvCorn.ProfileMiddle = vertPos;
            var bvArcPos = bevelVertex.Position;
            // spread is the amount divided by half the segment count. Amount 0.2 gives 0.1 with 4
            // segments and 0.4 with 1 segment.
            float spread = parameters.Amount / (parameters.Segments / 2f);
            // dir points from the far end of the recorded half toward the vertex, so the meet is
            // pushed along that edge toward the vertex by spread.
            var dir = (bvArcPos - mesh.GetVertex(efirst.OtherVertex).Position).normalized;
            var pos = vertPos + dir * spread;

            Vector3 newPos;
            // IntersectLinePlane is given the line from vertPos to pos, plus bvFront's position
            // and dir. When it reports no result, the unprojected pos is used.
            bool ok = GeometryMath.IntersectLinePlane(out newPos,
                vertPos, pos, bvFront.Position, dir);
            if (!ok) newPos = pos;
            bvCorn.Position = newPos;
            globalBoundVerts[bvCornIdx] = bvCorn;

            // bvOpp mirrors bvCorn
            if (bvOpp.ElastIndex >= 0)
            {
                // The partner moves the same way from the same starting point vertPos, along its
                // own last edge and against bvBack. Without an Elast it stays where it is.
                var elast = globalEdgeHalfs[bvOpp.ElastIndex];
                var oppVertPos = mesh.GetVertex(elast.OtherVertex).Position;
                var dirOpp = (bvArcPos - oppVertPos).normalized;
                var posOpp = vertPos + dirOpp * spread;
                Vector3 newOppPos;
                bool ok2 = GeometryMath.IntersectLinePlane(out newOppPos,
                    vertPos, posOpp, bvBack.Position, dirOpp);
                if (!ok2) newOppPos = posOpp;
                bvOpp.Position = newOppPos;
                globalBoundVerts[bvOppIdx] = bvOpp;
            }
        }

        // ── Repface lookup ──
        /// <summary>Representative face (and another adjacent face) of a BoundVert.</summary>
        public static FaceHandle BoundVertRepFace(BoundVert v,
                                                   List<BoundVert> globalBoundVerts,
                                                   List<EdgeHalf> globalEdgeHalfs,
                                                   out FaceHandle fother)
        {
            // Returns FaceHandle.Invalid, with fother left invalid, when none of the rules below
            // finds a face.
            FaceHandle frep = FaceHandle.Invalid;
            fother = FaceHandle.Invalid;

            // An entry tied to a bevel edge takes the face before that bevel half. The face before
            // Efirst becomes fother when it is valid and differs.
            if (v.EbevIndex >= 0)
            {
                frep = globalEdgeHalfs[v.EbevIndex].Fprev;

                if (v.EfirstIndex >= 0)
                {
                    var ef = globalEdgeHalfs[v.EfirstIndex];
                    if (ef.Fprev.IsValid && ef.Fprev.Index != frep.Index)
                        fother = ef.Fprev;
                }
            }
            else if (v.EfirstIndex >= 0)
            {
                // Otherwise the face before Efirst is preferred. fother is the first valid face
                // differing from it, checking in turn the face after Elast, the face after Efirst
                // and the face before Elast.
                var efirst = globalEdgeHalfs[v.EfirstIndex];
                frep = efirst.Fprev;

                if (frep.IsValid)
                {
                    if (v.ElastIndex >= 0)
                    {
                        var elast = globalEdgeHalfs[v.ElastIndex];
                        if (elast.Fnext.IsValid && elast.Fnext.Index != frep.Index)
                            fother = elast.Fnext;
                        else if (efirst.Fnext.IsValid && efirst.Fnext.Index != frep.Index)
                            fother = efirst.Fnext;
                        else if (elast.Fprev.IsValid && elast.Fprev.Index != frep.Index)
                            fother = elast.Fprev;
                    }
                }
                else if (efirst.Fnext.IsValid)
                {
                    // If Efirst has no face before it, the face after it is used, and only the
                    // face after Elast is tried for fother.
                    frep = efirst.Fnext;

                    if (v.ElastIndex >= 0)
                    {
                        var elast = globalEdgeHalfs[v.ElastIndex];
                        if (elast.Fnext.IsValid && elast.Fnext.Index != frep.Index)
                            fother = elast.Fnext;
                    }
                }
                else if (v.ElastIndex >= 0)
                {
                    // Failing both, the face before Elast is the last choice, and no fother is
                    // set.
                    var elast = globalEdgeHalfs[v.ElastIndex];
                    if (elast.Fprev.IsValid)
                        frep = elast.Fprev;
                }
            }
            else
            {
                // Entries without any edge range borrow from their ring neighbors. frep is the
                // face after the previous entry's last half. The face before the next entry's
                // first half becomes fother when frep was found, and frep otherwise.
                var bvPrev = globalBoundVerts[v.PrevIndex];
                if (bvPrev.ElastIndex >= 0)
                {
                    var eh = globalEdgeHalfs[bvPrev.ElastIndex];
                    frep = eh.Fnext;

                    var bvnext = globalBoundVerts[v.NextIndex];
                    if (bvnext.EfirstIndex >= 0)
                    {
                        var fn = globalEdgeHalfs[bvnext.EfirstIndex];
                        if (frep.IsValid)
                            fother = fn.Fprev;
                        else
                            frep = fn.Fprev;
                    }
                }
            }

            return frep;
        }

        // ── Seam/sharp detection per BoundVert ──

        /// <summary>
        /// Walks EFirst...ELast of each BoundVert and sets AnySeam,
        /// then SeamLen/SharpLen when marking is requested.
        /// </summary>
        public static void SetBoundVertSeams(
            ref BevelVertex bevelVertex,
            List<BoundVert> globalBoundVerts,
            List<EdgeHalf> globalEdgeHalfs,
            int ringStart,
            bool markSeam,
            bool markSharp)
        {
            // AnySeam is reset and recomputed for every entry in the contiguous ring range.
            int end = ringStart + bevelVertex.BoundVertCount;
            for (int i = ringStart; i < end; i++)
            {
                var bv = globalBoundVerts[i];
                bv.AnySeam = false;
                if (bv.EfirstIndex >= 0)
                {
                    int eh = bv.EfirstIndex;
                    // The walk from Efirst follows NextIndex up to Elast. It also stops on an
                    // out-of-range index or on a return to Efirst, so an Elast that is never
                    // reached cannot loop forever.
                    while (true)
                    {
                        if (eh < 0 || eh >= globalEdgeHalfs.Count) break;
                        if (globalEdgeHalfs[eh].IsSeam) bv.AnySeam = true;
                        if (eh == bv.ElastIndex) break;
                        eh = globalEdgeHalfs[eh].NextIndex;
                        if (eh == bv.EfirstIndex) break;
                    }
                }
                globalBoundVerts[i] = bv;
            }

            // Seam lengths and sharp lengths come from the same routine, selected by its flag
            // argument.
            if (markSeam)
                CheckEdgeDataSeamSharpEdges(ref bevelVertex, globalBoundVerts, globalEdgeHalfs, true);
            if (markSharp)
                CheckEdgeDataSeamSharpEdges(ref bevelVertex, globalBoundVerts, globalEdgeHalfs, false);
        }

        /// <summary>
        /// Computes seam/sharp segment counts per BoundVert.
        /// </summary>
        private static void CheckEdgeDataSeamSharpEdges(
            ref BevelVertex bevelVertex,
            List<BoundVert> globalBoundVerts,
            List<EdgeHalf> globalEdgeHalfs,
            bool isSeamFlag)
        {
            // HasNotFlag tests the seam flag or the sharp flag, depending on isSeamFlag.
            bool HasNotFlag(int eIdx)
            {
                var e = globalEdgeHalfs[eIdx];
                return isSeamFlag ? !e.IsSeam : !e.IsSharp;
            }

            int startIdx = bevelVertex.EdgeHalfStart;

            if (bevelVertex.EdgeCount <= 0 || startIdx < 0) return;

            // Finds the first flagged half, going round from EdgeHalfStart. With no flagged half,
            // nothing is recorded.
            int efirstIdx = startIdx;
            int beginIdx = efirstIdx;
            while (HasNotFlag(beginIdx))
            {
                beginIdx = globalEdgeHalfs[beginIdx].NextIndex;
                if (beginIdx == efirstIdx) return;
            }
            if (HasNotFlag(beginIdx)) return;

            // nextBeginIdx marks the first flagged half, where the run of flagged-to-flagged walks
            // ends.
            int nextBeginIdx = beginIdx;

            do
            {
                // len counts beveled halves strictly between this flagged half and the next.
                // Example: A(seam), B(bev), C(bev), D(seam), E gives A's right entry 2 and D's
                // right entry 0 (E is not beveled), and the loop then ends back at A.
                int len = 0;
                int endIdx = globalEdgeHalfs[beginIdx].NextIndex;
                while (HasNotFlag(endIdx) && endIdx != nextBeginIdx)
                {
                    if (globalEdgeHalfs[endIdx].IsBev) len++;
                    endIdx = globalEdgeHalfs[endIdx].NextIndex;
                }
                // With a single flagged half, the walk comes straight back to it, endIdx equals
                // beginIdx, and nothing is recorded.
                if (endIdx == beginIdx || (endIdx == nextBeginIdx && HasNotFlag(nextBeginIdx))) break;

                // The length is stored on the entry at the flagged half's RightvIndex, and skipped
                // when that index is out of range.
                var rvIdx = globalEdgeHalfs[beginIdx].RightvIndex;
                if (rvIdx >= 0 && rvIdx < globalBoundVerts.Count)
                {
                    var bev = globalBoundVerts[rvIdx];
                    if (isSeamFlag) bev.SeamLen = len;
                    else            bev.SharpLen = len;
                    globalBoundVerts[rvIdx] = bev;
                }

                beginIdx = endIdx;
            } while (beginIdx != nextBeginIdx);

            // If no entry in the ring holds a positive length, every entry gets length 1.
            bool allZero = true;
            int fbvIdx = bevelVertex.FirstBoundVertIndex;
            int fbvEnd = fbvIdx + bevelVertex.BoundVertCount;
            for (int i = fbvIdx; i < fbvEnd; i++)
            {
                var v = globalBoundVerts[i];
                int runLength = isSeamFlag ? v.SeamLen : v.SharpLen;
                if (runLength > 0) { allZero = false; break; }
            }
            if (allZero)
            {
                for (int i = fbvIdx; i < fbvEnd; i++)
                {
                    var v = globalBoundVerts[i];
                    if (isSeamFlag) v.SeamLen = 1; else v.SharpLen = 1;
                    globalBoundVerts[i] = v;
                }
            }
        }

        // ── BoundVert vertex-only builder (for terminal/segments>1 nodes) ──
        public static void BuildBoundaryVertexOnly(
            ref BevelVertex bevelVertex,
            List<BevelEdge> allEdges,
            List<EdgeHalf> globalEdgeHalfs,
            HalfEdgeMesh mesh,
            BevelParams parameters,
            List<BoundVert> globalBoundVerts,
            bool construct = true)
        {
            // Places one entry per edge half on the edge itself. Unlike the other builders, it
            // measures from the mesh vertex position rather than bevelVertex.Position.
            if (bevelVertex.EdgeCount == 0 || bevelVertex.EdgeHalfStart < 0)
                return;

            int firstRingIdx = globalBoundVerts.Count;

            var vertPos = mesh.GetVertex(bevelVertex.OriginalVertex).Position;
            int firstEh = bevelVertex.EdgeHalfStart;
            int nEh     = bevelVertex.EdgeCount;

            if (construct)
            {
                bevelVertex.FirstBoundVertIndex = firstRingIdx;
                bevelVertex.BoundVertCount = 0;

                // Halves are visited in contiguous index order, and that order becomes the ring
                // order.
                for (int i = 0; i < nEh; i++)
                {
                    int ehIdx = firstEh + i;
                    var e = globalEdgeHalfs[ehIdx];
                    var otherPos = mesh.GetVertex(e.OtherVertex).Position;

                    var dir = otherPos - vertPos;
                    float edgeLen = dir.magnitude;
                    if (edgeLen > 1e-8f) dir /= edgeLen;

                    // The entry sits OffsetL along the edge but never past its far end: edge
                    // length 0.5 with OffsetL 0.8 puts it at 0.499999. A near-zero edge keeps a
                    // zero direction and leaves the entry on the vertex.
                    float capOffset = e.OffsetL;
                    if (capOffset > edgeLen)
                        capOffset = edgeLen - 1e-6f;
                    var cappedPos = vertPos + dir * capOffset;

                    var bv = new BoundVert
                    {
                        GlobalIndex      = firstRingIdx + bevelVertex.BoundVertCount,
                        Position         = cappedPos,
                        BevelVertexIndex = bevelVertex.Index,
                        EfirstIndex      = ehIdx,
                        ElastIndex       = ehIdx,
                        EbevIndex        = e.IsBev ? ehIdx : -1,
                        MeshVertex       = VertexHandle.Invalid,
                        EdgeIndex        = -1,
                        EdgeSide         = -1,
                        EonIndex          = -1,
                        AdjChainIndex = -1,
                        Visited       = false,
                        NextIndex     = -1,
                        PrevIndex     = -1,
                    };
                    globalBoundVerts.Add(bv);
                    bevelVertex.BoundVertCount++;

                    // Both Leftv and Rightv point to this one entry. Efirst and Elast name this
                    // half, and so does Ebev when the half is beveled.
                    e.LeftvIndex  = bv.GlobalIndex;
                    e.RightvIndex = bv.GlobalIndex;
                    globalEdgeHalfs[ehIdx] = e;
                }

                // Relink ring: consecutive order
                int end = firstRingIdx + bevelVertex.BoundVertCount;
                for (int i = firstRingIdx; i < end; i++)
                {
                    var bv = globalBoundVerts[i];
                    bv.NextIndex = (i + 1 < end) ? i + 1 : firstRingIdx;
                    bv.PrevIndex = (i > firstRingIdx) ? i - 1 : end - 1;
                    globalBoundVerts[i] = bv;
                }

                SetBoundVertSeams(ref bevelVertex, globalBoundVerts, globalEdgeHalfs,
                    firstRingIdx, parameters.MarkSeam, parameters.MarkSharp);

                // Two entries need no patch and a single segment gives a polygon; otherwise the
                // kind is Adj.
                if (bevelVertex.BoundVertCount == 2)
                    bevelVertex.MeshKind = MeshKind.None;
                else if (parameters.Segments == 1)
                    bevelVertex.MeshKind = MeshKind.Poly;
                else
                    bevelVertex.MeshKind = MeshKind.Adj;
            }
            else
            {
                // Adjust recomputes each entry from its Efirst half with the same capped offset;
                // entries without an Efirst keep their positions.
                for (int ri = 0; ri < bevelVertex.BoundVertCount; ri++)
                {
                    int bvIdx = bevelVertex.FirstBoundVertIndex + ri;
                    var bv = globalBoundVerts[bvIdx];
                    int ehIdx = bv.EfirstIndex;
                    if (ehIdx < 0)
                        continue;

                    var e = globalEdgeHalfs[ehIdx];
                    var otherPos = mesh.GetVertex(e.OtherVertex).Position;

                    var dir = otherPos - vertPos;
                    float edgeLen = dir.magnitude;
                    if (edgeLen > 1e-8f) dir /= edgeLen;

                    float capOffset = e.OffsetL;
                    if (capOffset > edgeLen)
                        capOffset = edgeLen - 1e-6f;
                    var cappedPos = vertPos + dir * capOffset;

                    bv.Position = cappedPos;
                    globalBoundVerts[bvIdx] = bv;
                }
            }
        }

        public static void BuildBoundaryTerminalEdge(
            ref BevelVertex bevelVertex,
            List<BevelEdge> allEdges,
            List<EdgeHalf> globalEdgeHalfs,
            HalfEdgeMesh mesh,
            BevelParams parameters,
            List<BoundVert> globalBoundVerts,
            bool construct = true)
        {
            // Handles a vertex with one beveled edge, using the first beveled half in the
            // contiguous block. On construct an empty ring range is recorded even when no beveled
            // half is found.
            if (bevelVertex.EdgeCount == 0 || bevelVertex.EdgeHalfStart < 0)
                return;

            int firstRingIdx = globalBoundVerts.Count;
            if (construct)
            {
                bevelVertex.FirstBoundVertIndex = firstRingIdx;
                bevelVertex.BoundVertCount = 0;
            }

            var vertPos = bevelVertex.Position;
            int firstEh  = bevelVertex.EdgeHalfStart;
            int nEh      = bevelVertex.EdgeCount;

            int bevelEhIdx = -1;
            for (int i = 0; i < nEh; i++)
            {
                if (globalEdgeHalfs[firstEh + i].IsBev)
                {
                    bevelEhIdx = firstEh + i;
                    break;
                }
            }
            if (bevelEhIdx < 0) return;

            var eBev = globalEdgeHalfs[bevelEhIdx];
            var bev  = allEdges[eBev.BevelEdgeIndex];

            // With only two edge halves, the beveled edge gets one entry on each of its faces, and
            // the other half gets a third entry along its edge.
            if (bevelVertex.EdgeCount == 2)
            {
                // EdgeCount==2 vertex with ONE bevel edge — create 3 BVs
                var faceA = eBev.Fprev.IsValid ? mesh.GetFace(eBev.Fprev).Normal
                           : eBev.Fnext.IsValid ? mesh.GetFace(eBev.Fnext).Normal : Vector3.up;
                // Side 0 is offset by OffsetL in the plane of the face before the half, falling
                // back to the face after it and then world up. It becomes the half's Leftv.
                var pos1 = OffsetInPlane(eBev, vertPos, mesh, faceA, true);
                if (construct)
                {
                    var bv1 = CreateTerminalBV(pos1, faceA, bevelVertex.Index,
                        globalBoundVerts.Count, bevelEhIdx, bevelEhIdx, bevelEhIdx);
                    bv1.EdgeIndex = eBev.BevelEdgeIndex;
                    bv1.EdgeSide = 0;
                    globalBoundVerts.Add(bv1);
                    var ehUpdate = globalEdgeHalfs[bevelEhIdx];
                    ehUpdate.LeftvIndex = bv1.GlobalIndex;
                    globalEdgeHalfs[bevelEhIdx] = ehUpdate;
                    bevelVertex.BoundVertCount++;
                }
                else if (eBev.LeftvIndex >= 0)
                {
                    // Adjust mode moves the entries found through the stored Leftv/Rightv indices
                    // instead of appending new ones.
                    var bv1a = globalBoundVerts[eBev.LeftvIndex];
                    bv1a.Position = pos1;
                    globalBoundVerts[eBev.LeftvIndex] = bv1a;
                }
                // Side 1 uses OffsetR in the plane of the face after the half, falling back to the
                // face before it, and becomes its Rightv.
                var faceB = eBev.Fnext.IsValid ? mesh.GetFace(eBev.Fnext).Normal
                           : eBev.Fprev.IsValid ? mesh.GetFace(eBev.Fprev).Normal : Vector3.up;
                var pos2 = OffsetInPlane(eBev, vertPos, mesh, faceB, false);
                if (construct)
                {
                    var bv2 = CreateTerminalBV(pos2, faceB, bevelVertex.Index,
                        globalBoundVerts.Count, bevelEhIdx, bevelEhIdx, -1);
                    bv2.EdgeIndex = eBev.BevelEdgeIndex;
                    bv2.EdgeSide = 1;
                    globalBoundVerts.Add(bv2);
                    var ehUpdate = globalEdgeHalfs[bevelEhIdx];
                    ehUpdate.RightvIndex = bv2.GlobalIndex;
                    globalEdgeHalfs[bevelEhIdx] = ehUpdate;
                    bevelVertex.BoundVertCount++;
                }
                else if (eBev.RightvIndex >= 0)
                {
                    var bv2a = globalBoundVerts[eBev.RightvIndex];
                    bv2a.Position = pos2;
                    globalBoundVerts[eBev.RightvIndex] = bv2a;
                }
                // The other half is taken as eBev.NextIndex. Its entry sits toward that edge's far
                // end at OffsetL, capped 5e-5 short of the edge length: length 1 with OffsetL 0.3
                // gives 0.3, and length 0.2 gives 0.19995.
                int nonBevEh = eBev.NextIndex;
                var ehNonBev = globalEdgeHalfs[nonBevEh];
                var otherPos = mesh.GetVertex(ehNonBev.OtherVertex).Position;
                var toV = vertPos - otherPos;
                float len = toV.magnitude;
                if (len > 1e-8f) toV /= len;
                float capOff = Mathf.Min(eBev.OffsetL, len - 5e-5f);
                var pos3 = vertPos - toV * capOff;

                if (construct)
                {
                    // This entry carries world up as its normal, and both Leftv and Rightv of the
                    // other half point to it.
                    var bv3 = CreateTerminalBV(pos3, Vector3.up, bevelVertex.Index,
                        globalBoundVerts.Count, nonBevEh, nonBevEh, -1);
                    globalBoundVerts.Add(bv3);
                    var ehUpdate = globalEdgeHalfs[nonBevEh];
                    ehUpdate.LeftvIndex = bv3.GlobalIndex;
                    ehUpdate.RightvIndex = bv3.GlobalIndex;
                    globalEdgeHalfs[nonBevEh] = ehUpdate;
                    bevelVertex.BoundVertCount++;
                }
                else if (ehNonBev.LeftvIndex >= 0)
                {
                    var bv3a = globalBoundVerts[ehNonBev.LeftvIndex];
                    bv3a.Position = pos3;
                    globalBoundVerts[ehNonBev.LeftvIndex] = bv3a;
                }
            }
            else
            {
                // n > 2: type-based bounding vertex placement
                bool typeZeroOrOne = parameters.OffsetType == BevelOffsetType.Percent ||
                                     parameters.OffsetType == BevelOffsetType.Absolute;
                // Percent and Absolute offsets put the two side entries along the neighboring
                // edges. Other offset types use the meet point of the neighbor edge and the bevel
                // edge instead.
                int prevEh = eBev.PrevIndex;

                Vector3 pos1;
                if (typeZeroOrOne)
                {
                    var prevEhd = globalEdgeHalfs[prevEh];
                    var destP = mesh.GetVertex(prevEhd.OtherVertex).Position;
                    var dirP = vertPos - destP;
                    float lenP = dirP.magnitude;
                    if (lenP > 1e-8f) dirP /= lenP;
                    // pos1 lies on the previous half's edge at eBev.OffsetL from the vertex,
                    // capped 5e-5 short of that edge's length.
                    float capP = Mathf.Min(eBev.OffsetL, lenP - 5e-5f);
                    pos1 = vertPos - dirP * capP;
                }
                else
                {
                    var prevEhd = globalEdgeHalfs[prevEh];
                    if (prevEhd.BevelEdgeIndex >= 0) { _ = allEdges[prevEhd.BevelEdgeIndex]; }
                    var face1 = eBev.Fprev.IsValid ? mesh.GetFace(eBev.Fprev).Normal : Vector3.up;
                    // The meet takes the previous edge with its OffsetR and the bevel edge with
                    // OffsetL, in the plane of the face before the bevel half, or world up.
                    GeometryMath.ComputeMeetPointBlender(
                        vertPos, vertPos - mesh.GetVertex(prevEhd.OtherVertex).Position, prevEhd.OffsetR,   // dir1: from prev dest → vertPos
                                 mesh.GetVertex(eBev.OtherVertex).Position - vertPos, eBev.OffsetL,  // dir2: from vertPos → next dest
                        face1, out pos1,
                        false, default, default, default);
                }

                if (construct)
                {
                    // The side 0 entry spans from the previous half to the bevel half. The bevel
                    // half's Leftv and both links of the previous half point to it.
                    var bv1b = CreateTerminalBV(pos1, Vector3.up, bevelVertex.Index,
                        globalBoundVerts.Count, prevEh, bevelEhIdx, bevelEhIdx);
                    bv1b.EdgeIndex = eBev.BevelEdgeIndex;
                    bv1b.EdgeSide = 0;
                    globalBoundVerts.Add(bv1b);
                    var ehU1 = globalEdgeHalfs[bevelEhIdx];
                    ehU1.LeftvIndex = bv1b.GlobalIndex;
                    globalEdgeHalfs[bevelEhIdx] = ehU1;

                    var prevEhUpdate = globalEdgeHalfs[prevEh];
                    prevEhUpdate.LeftvIndex  = bv1b.GlobalIndex;
                    prevEhUpdate.RightvIndex = bv1b.GlobalIndex;
                    globalEdgeHalfs[prevEh] = prevEhUpdate;
                    bevelVertex.BoundVertCount++;
                }
                else if (eBev.LeftvIndex >= 0)
                {
                    var bv1c = globalBoundVerts[eBev.LeftvIndex];
                    bv1c.Position = pos1;
                    globalBoundVerts[eBev.LeftvIndex] = bv1c;
                }

                int nextEh = eBev.NextIndex;

                Vector3 pos2;
                // pos2 mirrors pos1 on the next half. The along-edge case uses eBev.OffsetR, and
                // the meet case uses the next half's OffsetL in the plane of the face after the
                // bevel half.
                if (typeZeroOrOne)
                {
                    var nextEhd2 = globalEdgeHalfs[nextEh];
                    var destN = mesh.GetVertex(nextEhd2.OtherVertex).Position;
                    var dirN = vertPos - destN;
                    float lenN = dirN.magnitude;
                    if (lenN > 1e-8f) dirN /= lenN;
                    float capN = Mathf.Min(eBev.OffsetR, lenN - 5e-5f);
                    pos2 = vertPos - dirN * capN;
                }
                else
                {
                    var nextEhd2 = globalEdgeHalfs[nextEh];
                    var face2 = eBev.Fnext.IsValid ? mesh.GetFace(eBev.Fnext).Normal : Vector3.up;
                    GeometryMath.ComputeMeetPointBlender(
                        vertPos, vertPos - mesh.GetVertex(eBev.OtherVertex).Position, eBev.OffsetR,  // dir1: from dest → vertPos
                                 mesh.GetVertex(nextEhd2.OtherVertex).Position - vertPos, nextEhd2.OffsetL,  // dir2: from vertPos → next dest
                        face2, out pos2,
                        false, default, default, default);
                }

                if (construct)
                {
                    // The side 1 entry spans from the bevel half to the next half. The bevel
                    // half's Rightv and both links of the next half point to it.
                    var bv2b = CreateTerminalBV(pos2, Vector3.up, bevelVertex.Index,
                        globalBoundVerts.Count, bevelEhIdx, nextEh, -1);
                    bv2b.EdgeIndex = eBev.BevelEdgeIndex;
                    bv2b.EdgeSide = 1;
                    globalBoundVerts.Add(bv2b);
                    var ehU2 = globalEdgeHalfs[bevelEhIdx];
                    ehU2.RightvIndex = bv2b.GlobalIndex;
                    globalEdgeHalfs[bevelEhIdx] = ehU2;
                    var nextEhUpdate = globalEdgeHalfs[nextEh];
                    nextEhUpdate.LeftvIndex  = bv2b.GlobalIndex;
                    nextEhUpdate.RightvIndex = bv2b.GlobalIndex;
                    globalEdgeHalfs[nextEh] = nextEhUpdate;
                    bevelVertex.BoundVertCount++;
                }
                else if (eBev.RightvIndex >= 0)
                {
                    var bv2c = globalBoundVerts[eBev.RightvIndex];
                    bv2c.Position = pos2;
                    globalBoundVerts[eBev.RightvIndex] = bv2c;
                }

                // Remaining halves get entries at OffsetLSpec from the vertex, scaled by √2 for a
                // custom profile or a profile below 0.25; OffsetLSpec 0.1 then becomes about
                // 0.1414.
                float prevStepOffsetFactor = eBev.OffsetLSpec;
                if (parameters.ProfileType == ProfileType.Custom || parameters.Profile < 0.25f)
                    prevStepOffsetFactor *= Mathf.Sqrt(2f);

                // Remaining edges after nextEh, up to (not including) prevEh
                int hiddenEh = globalEdgeHalfs[nextEh].NextIndex;
                // The loop stops at the half whose next is the bevel half, which is prevEh and is
                // already handled. With three halves in all it runs zero times and the ring has
                // two entries; with four it adds one.
                while (globalEdgeHalfs[hiddenEh].NextIndex != bevelEhIdx)
                {
                    var ehData = globalEdgeHalfs[hiddenEh];
                    var destHe = mesh.GetVertex(ehData.OtherVertex).Position;
                    var dirH = vertPos - destHe;
                    float lenH = dirH.magnitude;
                    if (lenH > 1e-8f) dirH /= lenH;
                    // Each remaining entry is placed along its own edge, capped 5e-5 short of the
                    // edge length.
                    float capDist = Mathf.Min(prevStepOffsetFactor, lenH - 5e-5f);
                    var posH = vertPos - dirH * capDist;

                    if (construct)
                    {
                        var bvH = CreateTerminalBV(posH, Vector3.up, bevelVertex.Index,
                        globalBoundVerts.Count, hiddenEh, hiddenEh, -1);
                        globalBoundVerts.Add(bvH);
                        var ehHUpdate = globalEdgeHalfs[hiddenEh];
                        ehHUpdate.LeftvIndex  = bvH.GlobalIndex;
                        ehHUpdate.RightvIndex = bvH.GlobalIndex;
                        globalEdgeHalfs[hiddenEh] = ehHUpdate;
                        bevelVertex.BoundVertCount++;
                    }
                    else if (ehData.LeftvIndex >= 0)
                    {
                        var bvUpd = globalBoundVerts[ehData.LeftvIndex];
                        bvUpd.Position = posH;
                        globalBoundVerts[ehData.LeftvIndex] = bvUpd;
                    }

                    hiddenEh = ehData.NextIndex;
                }
            }

            // Ring order is bv1 on the previous half, bv2 on the next half, then the remaining
            // halves in cycle order, which closes back at bv1.
            if (construct && bevelVertex.BoundVertCount > 0)
            {
                int end = firstRingIdx + bevelVertex.BoundVertCount;
                for (int i = firstRingIdx; i < end; i++)
                {
                    var bv = globalBoundVerts[i];
                    bv.NextIndex = (i + 1 < end) ? i + 1 : firstRingIdx;
                    bv.PrevIndex = (i > firstRingIdx) ? i - 1 : end - 1;
                    globalBoundVerts[i] = bv;
                }

                SetBoundVertSeams(ref bevelVertex, globalBoundVerts, globalEdgeHalfs,
                    firstRingIdx, parameters.MarkSeam, parameters.MarkSharp);

                // Three halves giving two entries need no patch, three entries form a triangle
                // fan, and anything else is a polygon. The two-half case always produces three
                // entries and so gets TriFan.
                if (bevelVertex.BoundVertCount == 2 && bevelVertex.EdgeCount == 3)
                    bevelVertex.MeshKind = MeshKind.None;
                else if (bevelVertex.BoundVertCount == 3)
                    bevelVertex.MeshKind = MeshKind.TriFan;
                else
                    bevelVertex.MeshKind = MeshKind.Poly;
            }
        }

        private static Vector3 OffsetInPlane(EdgeHalf e, Vector3 vertPos, HalfEdgeMesh mesh,
            Vector3 planeNormal, bool left)
        {
            // Returns a point offset from the vertex, perpendicular to the edge, within the given
            // plane. Left uses toDest × up with OffsetL; right uses the reversed cross product
            // with OffsetR, so the two sides point opposite ways.
            var destPos = mesh.GetVertex(e.OtherVertex).Position;
            var toDest = (destPos - vertPos).normalized;
            // A near-zero plane normal is replaced by world right when the edge leans more along y
            // than x, otherwise by world up. If the cross product still vanishes, normalized gives
            // zero and the point stays on the vertex.
            Vector3 up = planeNormal.sqrMagnitude > 1e-12f
                ? planeNormal
                : (Mathf.Abs(toDest.x) < Mathf.Abs(toDest.y) ? Vector3.right : Vector3.up);
            var perp = left ? Vector3.Cross(toDest, up) : Vector3.Cross(up, toDest);
            perp = perp.normalized;
            float offset = left ? e.OffsetL : e.OffsetR;
            return vertPos + perp * offset;
        }

        private static BoundVert CreateTerminalBV(Vector3 pos, Vector3 normal,
            int bevelVertIdx, int globalIdx, int efirstIdx, int elastIdx, int ebevIdx)
        {
            // Links, edge index and side start at -1, and the face starts invalid. Callers set
            // EdgeIndex and EdgeSide afterwards where the entry belongs to the bevel edge, and the
            // ring relink fills Next and Prev.
            return new BoundVert
            {
                Position          = pos,
                Normal            = normal,
                NextIndex         = -1,
                PrevIndex         = -1,
                EdgeIndex         = -1,
                EdgeSide          = -1,
                ProfileT          = 0f,
                BevelVertexIndex  = bevelVertIdx,
                GlobalIndex       = globalIdx,
                MeshVertex        = VertexHandle.Invalid,
                IsWire            = false,
                AdjacentFace      = FaceHandle.Invalid,
                IsArcStart        = false,
                IsPatchStart      = false,
                EfirstIndex       = efirstIdx,
                ElastIndex        = elastIdx,
                EbevIndex         = ebevIdx,
                EonIndex          = -1,
                SinRatio          = 1f,
                Visited           = false,
                AdjChainIndex     = -1,
                IsProfileStart    = false
            };
        }

        [Obsolete("Replaced by inline miter handling in BuildBoundary")]
        public static void InsertMiterVerts(
            ref BevelVertex bevelVertex,
            List<BevelEdge> allEdges,
            List<BoundVert> globalBoundVerts,
            BevelParams parameters,
            HalfEdgeMesh mesh)
        {
            // Works on a ring already built for a junction node. It acts only when some miter type
            // is not Sharp and the ring has at least 4 entries.
            if (!bevelVertex.IsJunction)
                return;
            if (parameters.OuterMiterType == MiterType.Sharp && parameters.InnerMiterType == MiterType.Sharp)
                return;

            int ringStart = bevelVertex.FirstBoundVertIndex;
            int count     = bevelVertex.BoundVertCount;
            if (count < 4)
                return;

            var insertions = new List<(int insertAfter, List<BoundVert> newVerts)>();

            // Visits count entries by following NextIndex from the ring start; the new entries are
            // appended only after this loop.
            int curIdx = ringStart;
            for (int i = 0; i < count; i++)
            {
                var bv   = globalBoundVerts[curIdx];
                int nextI = bv.NextIndex;
                var bvNext = globalBoundVerts[nextI];

                // A corner lies between side 1 of one bevel edge and side 0 of a different one.
                if (bv.EdgeSide == 1 && bvNext.EdgeSide == 0 &&
                    bv.EdgeIndex >= 0 && bvNext.EdgeIndex >= 0 &&
                    bv.EdgeIndex != bvNext.EdgeIndex)
                {
                    var beA = allEdges[bv.EdgeIndex];
                    var beB = allEdges[bvNext.EdgeIndex];

                    var dirA = beA.V0 == bevelVertex.OriginalVertex ? -beA.Direction : beA.Direction;
                    var dirB = beB.V0 == bevelVertex.OriginalVertex ? -beB.Direction : beB.Direction;
                    var cross = Vector3.Cross(dirA, dirB);

                    var adjFace = bv.AdjacentFace.IsValid ? mesh.GetFace(bv.AdjacentFace).Normal
                                  : (bv.Normal + bvNext.Normal);
                    // The sign of (dirA × dirB) against the adjacent face normal picks the miter;
                    // the sum of both entries' normals stands in when there is no face. Negative
                    // uses the outer type; zero or positive uses the inner type.
                    float sign = Vector3.Dot(cross, adjFace);

                    var miterType = sign < 0 ? parameters.OuterMiterType : parameters.InnerMiterType;
                    if (miterType == MiterType.Sharp)
                    {
                        curIdx = bv.NextIndex;
                        continue;
                    }

                    // Corners whose first entry is already an arc start get no extra entries.
                    if (bv.IsArcStart) { curIdx = bv.NextIndex; continue; }

                    var newVerts = new List<BoundVert>();
                    // New entries get GlobalIndex values equal to the slots they will occupy,
                    // counting entries queued by earlier corners. With 20 entries in the list and
                    // 3 queued, the first new one gets 23.
                    int newGlobalBase = globalBoundVerts.Count + CountPendingInsertions(insertions);

                    if (miterType == MiterType.Arc)
                        BuildArcMiterVerts(newVerts, bv, bvNext, bevelVertex, parameters, newGlobalBase);
                    else if (miterType == MiterType.Patch)
                        BuildPatchMiterVerts(newVerts, bv, bvNext, bevelVertex, parameters, newGlobalBase);

                    if (newVerts.Count > 0)
                        insertions.Add((curIdx, newVerts));
                }

                curIdx = bv.NextIndex;
            }

            // Apply insertions
            for (int j = 0; j < insertions.Count; j++)
            {
                // Queued entries are appended to the end of the global list in the order their
                // corners were met. RelinkRing then rebuilds this node's ring from every entry
                // with its BevelVertexIndex, ordered by global index.
                var verts = insertions[j].newVerts;
                foreach (var bv in verts)
                    globalBoundVerts.Add(bv);
                bevelVertex.BoundVertCount += verts.Count;
            }

            RelinkRing(ref bevelVertex, globalBoundVerts);
        }

        [Obsolete("Replaced by inline miter handling in BuildBoundary")]
        public static void AdjustMiterPositions(
            ref BevelVertex bevelVertex,
            List<BevelEdge> allEdges,
            List<BoundVert> globalBoundVerts,
            HalfEdgeMesh mesh,
            BevelParams parameters)
        {
            if (!bevelVertex.IsJunction)
                return;
            if (parameters.InnerMiterType == MiterType.Sharp &&
                parameters.OuterMiterType == MiterType.Sharp)
                return;

            int ringStart = bevelVertex.FirstBoundVertIndex;
            int count     = bevelVertex.BoundVertCount;

            // Needs at least 4 ring entries and 3 selected edges.
            if (count < 4) return;
            if (bevelVertex.SelectedEdgeCount < 3) return;

            float spread = parameters.MiterSpread;
            int curIdx = ringStart;

            for (int i = 0; i < count; i++)
            {
                var bv    = globalBoundVerts[curIdx];
                int nextI = bv.NextIndex;
                var bvNext = globalBoundVerts[nextI];

                // Uses the same corner test and miter choice as InsertMiterVerts.
                if (bv.EdgeSide == 1 && bvNext.EdgeSide == 0 &&
                    bv.EdgeIndex >= 0 && bvNext.EdgeIndex >= 0 &&
                    bv.EdgeIndex != bvNext.EdgeIndex)
                {
                    var beA = allEdges[bv.EdgeIndex];
                    var beB = allEdges[bvNext.EdgeIndex];
                    var dirA = beA.V0 == bevelVertex.OriginalVertex ? -beA.Direction : beA.Direction;
                    var dirB = beB.V0 == bevelVertex.OriginalVertex ? -beB.Direction : beB.Direction;
                    var cross = Vector3.Cross(dirA, dirB);
                    var adjFace = bv.AdjacentFace.IsValid ? mesh.GetFace(bv.AdjacentFace).Normal
                                  : (bv.Normal + bvNext.Normal);
                    float sign = Vector3.Dot(cross, adjFace);
                    var miterType = sign < 0 ? parameters.OuterMiterType : parameters.InnerMiterType;

                    if (miterType != MiterType.Sharp)
                    {
                        // Both entries move from the first entry's original position posA. The
                        // first moves along its own bevel edge's Direction (negated when the edge
                        // does not start at this vertex) and is flagged as an arc start; the
                        // second moves along the next bevel edge's direction. With spread 0.1,
                        // both end 0.1 from posA.
                        var posA = bv.Position;
                        var beAData = allEdges[bv.EdgeIndex];

                        var outwardDir = beAData.V0 == bevelVertex.OriginalVertex
                            ? beAData.Direction : -beAData.Direction;
                        var dirA_new = outwardDir.normalized;
                        var bvModA = globalBoundVerts[curIdx];
                        var posA_new = posA + dirA_new * spread;
                        bvModA.Position    = posA_new;
                        bvModA.IsArcStart  = true;
                        globalBoundVerts[curIdx] = bvModA;

                        var beBData = allEdges[bvNext.EdgeIndex];
                        var dirB_new = beBData.V0 == bevelVertex.OriginalVertex
                            ? beBData.Direction : -beBData.Direction;
                        var posB_new = posA + dirB_new.normalized * spread;
                        var bvModB  = globalBoundVerts[nextI];
                        bvModB.Position = posB_new;
                        globalBoundVerts[nextI] = bvModB;
                    }
                }

                curIdx = bv.NextIndex;
            }
        }

        private static void BuildArcMiterVerts(List<BoundVert> output,
            BoundVert from, BoundVert to, BevelVertex bevelVertex,
            BevelParams parameters, int startGlobalIndex)
        {
            // Fills the gap between two entries with points swept around the node position; the
            // two endpoints are not added.
            var center = bevelVertex.Position;
            var toFrom = (from.Position - center).normalized;
            var toTo   = (to.Position - center).normalized;
            float angle = GeometryMath.AngleBetween(toFrom, toTo);
            float dist1 = Vector3.Distance(from.Position, center);
            float dist2 = Vector3.Distance(to.Position, center);

                // The segment count scales with the angle: π/2 with 4 segments gives ceil(2) = 2,
                // so one point at t = 0.5. The count is at least 1, and a count of 1 adds no
                // points.
                int numSegments = Mathf.Max(1, Mathf.CeilToInt(angle * parameters.Segments / Mathf.PI));

            for (int i = 1; i < numSegments; i++)
            {
                float t = (float)i / numSegments;
                // Directions are slerped and distances lerped between the two endpoints, and a
                // near-zero angle falls back to a normalized lerp. Normals are slerped the same
                // way.
                var dir = angle > 0.0001f ? Vector3.Slerp(toFrom, toTo, t) : Vector3.Lerp(toFrom, toTo, t).normalized;
                float dist = Mathf.Lerp(dist1, dist2, t);
                var pos = center + dir * dist;
                var normal = Vector3.Slerp(from.Normal, to.Normal, t);
                output.Add(new BoundVert
                {
                    Position = pos, Normal = normal,
                    EdgeIndex = -1, EdgeSide = -1, ProfileT = t,
                    BevelVertexIndex = bevelVertex.Index,
                    GlobalIndex = startGlobalIndex + output.Count,
                    MeshVertex = VertexHandle.Invalid, IsWire = false,
                    AdjacentFace = from.AdjacentFace
                });
            }
        }

        private static void BuildPatchMiterVerts(List<BoundVert> output,
            BoundVert from, BoundVert to, BevelVertex bevelVertex,
            BevelParams parameters, int startGlobalIndex)
        {
            var center = bevelVertex.Position;
            var pFrom  = from.Position - center;
            var pTo    = to.Position - center;

            float d1 = pFrom.magnitude;
            float d2 = pTo.magnitude;

            // midDir bisects the two directions. For opposite directions, where the sum is near
            // zero, the normal of their plane is used instead.
            var midDir = pFrom.normalized + pTo.normalized;
            if (midDir.sqrMagnitude < 1e-8f)
                midDir = Vector3.Cross(pFrom, pTo).normalized;
            else
                midDir = midDir.normalized;

            float maxDist = Mathf.Max(d1, d2);
            float halfAngle = GeometryMath.AngleBetween(pFrom.normalized, pTo.normalized) * 0.5f;
            // Along the bisector, midDist = maxDist / cos(half angle) projects back onto each
            // direction at exactly maxDist. A right angle with maxDist 1 gives about 1.414.
            float midDist = halfAngle > 0.0001f ? maxDist / Mathf.Cos(halfAngle) : maxDist;
            var midPos = center + midDir * midDist;

            var midNormal = Vector3.Lerp(from.Normal, to.Normal, 0.5f).normalized;

            float angle = GeometryMath.AngleBetween(pFrom.normalized, pTo.normalized);
            // Angles over 90° get 3 points, over 45° get 2, and otherwise 1. The points sit at t =
            // (i+1)/(n+1) along the polyline from → middle → to.
            int numVerts = angle > Mathf.PI / 2f ? 3 : angle > Mathf.PI / 4f ? 2 : 1;

            for (int i = 0; i < numVerts; i++)
            {
                float t = (float)(i + 1) / (numVerts + 1);
                Vector3 pos;
                // t ≤ 0.5 moves toward the middle at twice t, and larger t moves on from the
                // middle. One point lands exactly on the middle; two points land two thirds of the
                // way to the middle and one third of the way past it.
                if (t <= 0.5f)
                    pos = Vector3.Lerp(from.Position, midPos, t * 2f);
                else
                    pos = Vector3.Lerp(midPos, to.Position, (t - 0.5f) * 2f);

                var normal = Vector3.Lerp(from.Normal, to.Normal, t).normalized;
                output.Add(new BoundVert
                {
                    Position = pos, Normal = normal,
                    EdgeIndex = -1, EdgeSide = -1, ProfileT = t,
                    BevelVertexIndex = bevelVertex.Index,
                    GlobalIndex = startGlobalIndex + output.Count,
                    MeshVertex = VertexHandle.Invalid, IsWire = false,
                    AdjacentFace = from.AdjacentFace
                });
            }
        }

        [Obsolete("Replaced by ComputeMeetPointBlender in BuildBoundary")]
        public static void ApplyOffsetMeet(
            ref BevelVertex bevelVertex,
            List<BevelEdge> allEdges,
            List<BoundVert> globalBoundVerts,
            HalfEdgeMesh mesh)
        {
            // Only junctions with at least 4 entries are processed.
            if (!bevelVertex.IsJunction || bevelVertex.BoundVertCount < 4)
                return;

            var vertPos = bevelVertex.Position;
            var sectorBVs = new Dictionary<int, List<int>>();

            int curIdx = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < bevelVertex.BoundVertCount; i++)
            {
                if (curIdx < 0 || curIdx >= globalBoundVerts.Count) break;
                var bv = globalBoundVerts[curIdx];
                // Entries are grouped by adjacent face index. Wire entries, entries without a
                // bevel edge and entries without a face are left out.
                if (!bv.IsWire && bv.EdgeIndex >= 0 && bv.AdjacentFace.IsValid)
                {
                    int groupKey = bv.AdjacentFace.Index;
                    if (!sectorBVs.TryGetValue(groupKey, out var sectorBvIndices))
                    {
                        sectorBvIndices = new List<int>();
                        sectorBVs[groupKey] = sectorBvIndices;
                    }
                    sectorBvIndices.Add(curIdx);
                }
                curIdx = globalBoundVerts[curIdx].NextIndex;
            }

            // Faces holding a single entry become candidates for pairing across two nearly
            // parallel faces.
            var cornerBVPairs = new List<int>();
            foreach (var kv in sectorBVs)
            {
                if (kv.Value.Count == 1)
                    cornerBVPairs.Add(kv.Value[0]);
            }

            for (int i = 0; i < cornerBVPairs.Count; i++)
            {
                var bv1 = globalBoundVerts[cornerBVPairs[i]];
                for (int j = i + 1; j < cornerBVPairs.Count; j++)
                {
                    var bv2 = globalBoundVerts[cornerBVPairs[j]];
                    if (bv1.EdgeIndex == bv2.EdgeIndex) continue;
                    if (bv1.AdjacentFace == bv2.AdjacentFace) continue;

                    var n1 = mesh.GetFace(bv1.AdjacentFace).Normal;
                    var n2 = mesh.GetFace(bv2.AdjacentFace).Normal;
                    // A pair needs different bevel edges, different faces and face normals with a
                    // dot product of at least 0.95. Each candidate i is paired only with the first
                    // such j.
                    if (Vector3.Dot(n1, n2) < 0.95f) continue;

                    // The pair group is added under a negative key derived from both list indices.
                    int key = -(cornerBVPairs[i] * 1000 + cornerBVPairs[j]);
                    sectorBVs[key] = new List<int> { cornerBVPairs[i], cornerBVPairs[j] };
                    break;
                }
            }

            var processedEdgePairs = new HashSet<long>();
            foreach (var kv in sectorBVs)
            {
                var sectorBvIndices = kv.Value;
                // Only groups of exactly two entries are adjusted, and each unordered edge pair is
                // adjusted once.
                if (sectorBvIndices.Count != 2) continue;

                var bvA = globalBoundVerts[sectorBvIndices[0]];
                var bvB = globalBoundVerts[sectorBvIndices[1]];

                if (bvA.EdgeIndex == bvB.EdgeIndex) continue;
                long pairKey = PairKey(bvA.EdgeIndex, bvB.EdgeIndex);
                if (!processedEdgePairs.Add(pairKey)) continue;

                Vector3 faceNormal;
                Vector3 faceCenter;

                // A shared face supplies its own normal and centroid. Two faces use the normalized
                // sum of their normals and the centroid of their combined distinct vertices.
                if (bvA.AdjacentFace == bvB.AdjacentFace)
                {
                    faceNormal = mesh.GetFace(bvA.AdjacentFace).Normal;
                    faceCenter = ComputeFaceCentroid(mesh, bvA.AdjacentFace);
                }
                else
                {
                    var n1 = mesh.GetFace(bvA.AdjacentFace).Normal;
                    var n2 = mesh.GetFace(bvB.AdjacentFace).Normal;
                    faceNormal = (n1 + n2).normalized;
                    faceCenter = ComputeMergedFaceCentroid(mesh, bvA.AdjacentFace, bvB.AdjacentFace);
                }

                var beFrom = allEdges[bvA.EdgeIndex];
                var beTo   = allEdges[bvB.EdgeIndex];
                bool fromOriginal = beFrom.V0 == bevelVertex.OriginalVertex;
                bool toOriginal   = beTo.V0 == bevelVertex.OriginalVertex;
                var dirFrom = fromOriginal ? beFrom.Direction : -beFrom.Direction;
                var dirTo   = toOriginal    ? beTo.Direction : -beTo.Direction;

                // When ComputeMeetPoint succeeds, both entries move to the single meet point;
                // otherwise they keep their positions.
                if (GeometryMath.ComputeMeetPoint(vertPos, dirFrom, beFrom.Offset,
                                                 dirTo, beTo.Offset, faceNormal,
                                                 faceCenter, out var adjustedPos))
                {
                    var a = globalBoundVerts[sectorBvIndices[0]];
                    a.Position = adjustedPos;
                    globalBoundVerts[sectorBvIndices[0]] = a;

                    var b = globalBoundVerts[sectorBvIndices[1]];
                    b.Position = adjustedPos;
                    globalBoundVerts[sectorBvIndices[1]] = b;
                }
            }
        }

        private static void RelinkRing(ref BevelVertex bevelVertex, List<BoundVert> globalBoundVerts)
        {
            // Scans the whole global list, so the ring becomes every entry carrying this node's
            // BevelVertexIndex, in increasing index order. Each GlobalIndex is reset to its slot.
            var ring = new List<int>();
            for (int i = 0; i < globalBoundVerts.Count; i++)
            {
                if (globalBoundVerts[i].BevelVertexIndex == bevelVertex.Index)
                    ring.Add(i);
            }

            bevelVertex.BoundVertCount = ring.Count;
            if (ring.Count > 0)
                bevelVertex.FirstBoundVertIndex = ring[0];

            for (int i = 0; i < ring.Count; i++)
            {
                var bv = globalBoundVerts[ring[i]];
                // Modulo wraps the links: ring [4, 9, 12] gets next 9, 12, 4 and prev 12, 4, 9.
                bv.NextIndex = ring[(i + 1) % ring.Count];
                bv.PrevIndex = ring[(i - 1 + ring.Count) % ring.Count];
                bv.GlobalIndex = ring[i];
                globalBoundVerts[ring[i]] = bv;
            }
        }

        private static Vector3 ComputePerpDirection(
            Vector3 faceNormal, Vector3 edgeDir,
            HalfEdgeMesh mesh, FaceHandle face, Vector3 vertPos)
        {
            // The edge is projected into the face plane, and the normal crossed with it gives the
            // in-plane perpendicular. Normal (0,1,0) and edge (1,0,0) give (0,0,-1) before
            // orientation.
            var edgeProj = edgeDir - Vector3.Dot(edgeDir, faceNormal) * faceNormal;
            Vector3 perp;
            if (edgeProj.sqrMagnitude > 1e-8f)
                perp = Vector3.Cross(faceNormal, edgeProj.normalized).normalized;
            else
                perp = Vector3.Cross(faceNormal, edgeDir).normalized;

            // An edge along the normal, or a zero normal, gives no perpendicular. Zero is then
            // returned, so the caller's point stays on the vertex.
            if (perp.sqrMagnitude < 1e-8f)
                return Vector3.zero;

            // Orient perp toward the face centroid
            if (face.IsValid)
            {
                // The sign is chosen so the direction points toward the face centroid; for an
                // invalid face, the cross product's own sign is kept.
                var faceCenter = ComputeFaceCentroid(mesh, face);
                if (Vector3.Dot(perp, faceCenter - vertPos) < 0f)
                    perp = -perp;
            }
            return perp;
        }

        private static Vector3 ComputeFaceCentroid(HalfEdgeMesh mesh, FaceHandle face)
        {
            return GeometryMath.ComputeFaceCentroid(mesh, face);
        }

        private static Vector3 ComputeMergedFaceCentroid(HalfEdgeMesh mesh,
            FaceHandle f1, FaceHandle f2)
        {
            // Vertices shared by both faces are counted once: two triangles sharing an edge
            // average 4 positions, not 6. No vertices at all gives zero.
            var verts = new HashSet<int>();
            Vector3 sum = Vector3.zero;
            foreach (var v in mesh.GetFaceVertices(f1))
            {
                if (verts.Add(v.Index))
                    sum += mesh.GetVertex(v).Position;
            }
            foreach (var v in mesh.GetFaceVertices(f2))
            {
                if (verts.Add(v.Index))
                    sum += mesh.GetVertex(v).Position;
            }
            return verts.Count > 0 ? sum / verts.Count : Vector3.zero;
        }

        private static float GetMaxAdjacentOffset(List<BevelEdge> edges, List<int> edgeIndices)
        {
            // max starts at 0, so an empty list, or one with only non-positive offsets, returns 0.
            float max = 0f;
            foreach (var idx in edgeIndices)
            {
                if (edges[idx].Offset > max)
                    max = edges[idx].Offset;
            }
            return max;
        }

        private static int FindBevelEdgeIndex(
            List<BevelEdge> edges, List<int> edgeIndices,
            VertexHandle vertex, VertexHandle dest)
        {
            // Returns the first listed edge whose endpoints match in either order, as its index
            // into edges, or -1 when none matches.
            long target = PairKey(vertex.Index, dest.Index);
            foreach (var idx in edgeIndices)
            {
                var e = edges[idx];
                if (PairKey(e.V0.Index, e.V1.Index) == target)
                    return idx;
            }
            return -1;
        }

        private static int CountPendingInsertions(List<(int, List<BoundVert>)> insertions)
        {
            // Totals the entries queued so far, so global indices can be assigned before the
            // actual appends.
            int total = 0;
            foreach (var (_, verts) in insertions)
                total += verts.Count;
            return total;
        }

        /// <summary>Collapses ring BoundVerts that share the same mesh vertex into one.</summary>
        [Obsolete("No longer needed — BuildBoundary creates shared BVs directly")]
        public static void MergeCoincidentBoundVerts(ref BevelVertex bevelVertex,
            List<BoundVert> globalBoundVerts)
        {
            // Rings with fewer than 4 entries are left alone.
            if (bevelVertex.BoundVertCount < 4) return;

            var ringIndices = new List<int>();
            // Collects at most BoundVertCount entries by following NextIndex from the first,
            // stopping on an out-of-range link.
            int curIdx = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < bevelVertex.BoundVertCount; i++)
            {
                if (curIdx < 0 || curIdx >= globalBoundVerts.Count) break;
                ringIndices.Add(curIdx);
                curIdx = globalBoundVerts[curIdx].NextIndex;
            }

            var meshVertSeen = new Dictionary<int, int>(); // meshVertIndex -> first ring position
            var removeRingPositions = new List<int>();

            // The first entry seen for each valid mesh vertex is kept, and later entries with the
            // same vertex are queued for removal. Entries without a mesh vertex always stay.
            for (int ri = 0; ri < ringIndices.Count; ri++)
            {
                var bv = globalBoundVerts[ringIndices[ri]];
                if (!bv.MeshVertex.IsValid) continue;
                int mvi = bv.MeshVertex.Index;

                if (meshVertSeen.ContainsKey(mvi))
                {
                    removeRingPositions.Add(ri);
                }
                else
                {
                    meshVertSeen[mvi] = ri;
                }
            }

            if (removeRingPositions.Count == 0) return;

            // Remove duplicates from ring (process in reverse to keep indices valid)
            for (int i = removeRingPositions.Count - 1; i >= 0; i--)
            {
                // Working from the back keeps earlier ring positions valid for RemoveAt. Each
                // entry is read fresh, so links already rewritten by a previous removal are
                // followed correctly.
                int ringPos = removeRingPositions[i];
                int globalIdx = ringIndices[ringPos];
                var bv = globalBoundVerts[globalIdx];

                // Relink ring: previous -> next of removed, next -> previous of removed
                if (bv.PrevIndex >= 0 && bv.PrevIndex < globalBoundVerts.Count)
                {
                    var prev = globalBoundVerts[bv.PrevIndex];
                    prev.NextIndex = bv.NextIndex;
                    globalBoundVerts[bv.PrevIndex] = prev;
                }
                if (bv.NextIndex >= 0 && bv.NextIndex < globalBoundVerts.Count)
                {
                    var next = globalBoundVerts[bv.NextIndex];
                    next.PrevIndex = bv.PrevIndex;
                    globalBoundVerts[bv.NextIndex] = next;
                }

                // Removed entries stay in the global list. They are only unlinked from their
                // neighbors and dropped from the count.
                ringIndices.RemoveAt(ringPos);
            }

            bevelVertex.BoundVertCount = ringIndices.Count;
            // The first ring entry is never a duplicate, so the ring start stays the same.
            if (ringIndices.Count > 0)
                bevelVertex.FirstBoundVertIndex = ringIndices[0];
        }

        private static int EdgesAngleKind(List<EdgeHalf> globalEdgeHalfs, int e1Idx, int e2Idx,
            VertexHandle vertex, HalfEdgeMesh mesh)
        {
            // Casts the kind returned by GeometryMath to int; BuildBoundary treats 1 as an outer
            // corner and -1 as an inner one.
            return (int)GeometryMath.EdgesAngleKind(globalEdgeHalfs[e1Idx], globalEdgeHalfs[e2Idx],
                vertex, mesh);
        }

        private static void ComputeEdgesBetweenMeet(
            Vector3 vertPos, Vector3 dir1Toward, Vector3 dir2Away,
            float offset1, float offset2,
            EdgeHalf e, EdgeHalf e2, int eipIdx,
            List<EdgeHalf> globalEdgeHalfs, HalfEdgeMesh mesh,
            out Vector3 co)
        {
            // Builds the channel-aware meet. dir1From runs from the vertex to the far end of the
            // first half after e, and dir2From2 runs from the far end of the half before e2 toward
            // the vertex; each is normalized unless near zero.
            var pipEh = globalEdgeHalfs[e.NextIndex];
            var prevEh = globalEdgeHalfs[e2.PrevIndex];
            var dir1From = mesh.GetVertex(pipEh.OtherVertex).Position - vertPos;
            if (dir1From.sqrMagnitude > 1e-12f) dir1From = dir1From.normalized;
            var dir2From = mesh.GetVertex(prevEh.OtherVertex).Position;
            var dir2From2 = vertPos - dir2From;
            if (dir2From2.sqrMagnitude > 1e-12f) dir2From2 = dir2From2.normalized;

            // The main plane is the face after e, else the face before e2, else world up. The
            // second plane is the face before e2, else the main one.
            var faceNormal = e.Fnext.IsValid ? mesh.GetFace(e.Fnext).Normal : (e2.Fprev.IsValid ? mesh.GetFace(e2.Fprev).Normal : Vector3.up);
            var fnext2 = e2.Fprev.IsValid ? mesh.GetFace(e2.Fprev).Normal : faceNormal;

            GeometryMath.ComputeMeetPointBlender(
                vertPos, dir1Toward, offset1,
                         dir2Away, offset2,
                faceNormal, out co,
                true, dir1From, dir2From2, fnext2);
        }

        private static long PairKey(int a, int b)
        {
            // The key does not depend on argument order: the smaller index goes in the high 32
            // bits and the larger in the low 32. The uint cast stops a negative value from filling
            // the high bits through sign extension. (7,3) and (3,7) both give (3 << 32) | 7.
            int lo = a < b ? a : b;
            int hi = a < b ? b : a;
            return ((long)lo << 32) | (uint)hi;
        }
    }
}
