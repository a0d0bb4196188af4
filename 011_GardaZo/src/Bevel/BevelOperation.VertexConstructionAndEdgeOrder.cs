/*
 * Builds each beveled vertex's ring of edge halves and offers lookups into its ring of boundary
 * verts. BevelVertConstruct collects a vertex's outgoing half-edges and, when consecutive ones
 * don't share faces, reorders them with FindBevelEdgeOrder. It then appends one EdgeHalf per
 * half-edge as a contiguous block of the list, links them in a circle and reverses the block if a
 * ccw vote says it runs clockwise. Last, it fills in offsets, seam and sharp flags. FindBoundVert
 * reads the class's globalEdgeHalfs at the EdgeHalfStart/EdgeCount range recorded on a bevel
 * vertex, so that range must already be filled. The other finders walk BoundVert rings through
 * NextIndex/PrevIndex, capped at BoundVertCount steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardaZo.API;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Bevel
{
    /// <summary>
    /// Covers the VertConstruct port (half-edges, ccw orientation, bevel-edge order),
    /// offsets, seams and boundary finding.
    /// </summary>
    public partial class BevelOperation
    {
        // ==================== Boundary Vertex Finding ====================

        /// <summary>
        /// Find the boundary vertices for building the gap quad for a face at a terminal.
        /// Returns the global indices of the boundary verts to use (empty when the vertex is not on the face).
        /// </summary>
        private List<int> FindBoundVertsForGapFace(
            HalfEdgeMesh mesh, FaceHandle face, VertexHandle vertex,
            BevelVertex bevelVertex, List<BoundVert> globalBoundVerts,
            List<(List<VertexHandle> FaceVerts, Vector3 FaceNormal)> bridgingTriangles = null)
        {
            // Filter isolated wire (non-face-adjacent) boundary verts.
            bool ShouldInclude(BoundVert er) => !er.IsWire || er.AdjacentFace == face;

            // An empty result means the vertex has no outgoing half-edge in the face.
            var result = new List<int>();

            // Find the outgoing half-edge of vert in this face
            var outgoingInFace = FindOutgoingHalfEdgeInFace(mesh, face, vertex);
            if (!outgoingInFace.IsValid)
                return result;

            var outHE = mesh.GetHalfEdge(outgoingInFace);
            // Prev of the outgoing half-edge is the one that ends at vertex, so heBefore and outHE
            // are the two face edges meeting at the vertex.
            var heBefore = outHE.Prev; // the half-edge before vert in this face

            // Find the face before (across heBefore's twin)
            FaceHandle faceBefore = FaceHandle.Invalid;
            // faceBefore stays Invalid on a boundary edge with no twin; faceAfter below follows
            // the same rule.
            if (heBefore.IsValid)
            {
                var heBeforeData = mesh.GetHalfEdge(heBefore);
                if (heBeforeData.Twin.IsValid)
                    faceBefore = mesh.GetHalfEdge(heBeforeData.Twin).Face;
            }

            // Find the face after (across outHE's twin)
            FaceHandle faceAfter = FaceHandle.Invalid;
            if (outHE.Twin.IsValid)
                faceAfter = mesh.GetHalfEdge(outHE.Twin).Face;

            // Find boundary verts: one for faceBefore, one for faceAfter.
            int bvBefore = -1, bvAfter = -1;
            // Walks the ring at most BoundVertCount times, so a broken or non-closing ring cannot
            // loop forever. If several included verts adjoin the same face, the last one seen
            // wins.
            int bvIdx = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < bevelVertex.BoundVertCount; i++)
            {
                if (bvIdx < 0 || bvIdx >= globalBoundVerts.Count) break;
                var bv = globalBoundVerts[bvIdx];
                if (ShouldInclude(bv))
                {
                    if (faceBefore.IsValid && bv.AdjacentFace == faceBefore)
                        bvBefore = bvIdx;
                    if (faceAfter.IsValid && bv.AdjacentFace == faceAfter)
                        bvAfter = bvIdx;
                }
                bvIdx = bv.NextIndex;
            }

            // Both neighbour faces have a corner, so the gap spans from bvBefore to bvAfter unless
            // it collapses to a triangle.
            if (bvBefore >= 0 && bvAfter >= 0)
            {
                // Check whether the gap at this terminal degenerates to a triangle.
                int degenerateApex = -1;
                // The triangle test runs only at terminal vertices with two distinct corners, and
                // only when the caller passed a list to collect the triangles.
                if (bevelVertex.IsTerminal && bvBefore != bvAfter && bridgingTriangles != null)
                {
                    var faceNormal = mesh.GetFace(face).Normal;
                    // A near-zero normal (length at most 1e-4) gives no usable plane, so the
                    // degenerate test is skipped.
                    if (faceNormal.sqrMagnitude > 1e-8f)
                    {
                        Vector3 planePoint = Vector3.zero;
                        bool foundVert = false;
                        // Takes the first face vertex other than the beveled one as a point on the
                        // face plane.
                        foreach (var fv in mesh.GetFaceVertices(face))
                        {
                            if (fv != vertex)
                            {
                                planePoint = mesh.GetVertex(fv).Position;
                                foundVert = true;
                                break;
                            }
                        }

                        if (foundVert)
                        {
                            Vector3 faceNormalNorm = faceNormal.normalized;
                            // Unsigned distances of the two corners from the face plane, measured
                            // along the unit normal.
                            float distBefore = Mathf.Abs(Vector3.Dot(globalBoundVerts[bvBefore].Position - planePoint, faceNormalNorm));
                            float distAfter = Mathf.Abs(Vector3.Dot(globalBoundVerts[bvAfter].Position - planePoint, faceNormalNorm));

                            // faceLen is the longest step between consecutive vertices in the
                            // order GetFaceVertices yields them. It sets the scale for the
                            // off-plane tolerance.
                            float faceLen = 0;
                            Vector3 faceVertPos = Vector3.zero;
                            bool firstFV = true;
                            foreach (var fv in mesh.GetFaceVertices(face))
                            {
                                Vector3 pos = mesh.GetVertex(fv).Position;
                                if (!firstFV) faceLen = Mathf.Max(faceLen, Vector3.Distance(pos, faceVertPos));
                                faceVertPos = pos;
                                firstFV = false;
                            }

                            // Tolerance is 5% of faceLen. For example, with faceLen 2, h is 0.1.
                            // Then distBefore 0.3 with distAfter 0.02 picks bvBefore as the apex,
                            // while 0.3 and 0.3 pick none.
                            float h = 0.05f * faceLen;
                            // Degenerate case: one corner lies off the face plane while the other is nearly in it.
                            if (faceLen > 1e-6f)
                            {
                                // If both corners are off the plane, or both are in it, no apex is
                                // chosen and the normal walk below is used.
                                if (distBefore > h && distAfter <= h) degenerateApex = bvBefore;
                                else if (distAfter > h && distBefore <= h) degenerateApex = bvAfter;
                            }
                        }
                    }
                }

                // Only the in-plane corner joins the gap quad. The apex corner becomes part of a
                // triangle that is handed to the bridging pass instead of this face.
                if (degenerateApex >= 0)
                {
                    // Terminal triangle degenerate case: only one gap quad, and defer the final face to the bridging pass.
                    int gapVert = (degenerateApex == bvBefore) ? bvAfter : bvBefore;
                    result.Add(gapVert);

                    var gapBoundVert = globalBoundVerts[degenerateApex];
                    var otherBoundVert = globalBoundVerts[gapVert];
                    if (gapBoundVert.MeshVertex.IsValid && otherBoundVert.MeshVertex.IsValid)
                    {
                        List<VertexHandle> faceVerts = null;

                        // heBefore's origin is the face vertex before the beveled vertex, so the
                        // triangle is that vertex, then the apex, then the other corner. If
                        // heBefore is invalid, no triangle is recorded.
                        if (degenerateApex == bvBefore && heBefore.IsValid)
                        {
                            var heData = mesh.GetHalfEdge(heBefore);
                            var bevelVertexMeshVertex = heData.Origin;
                            faceVerts = new List<VertexHandle> { bevelVertexMeshVertex, gapBoundVert.MeshVertex, otherBoundVert.MeshVertex };
                        }
                        else if (degenerateApex == bvAfter)
                        {
                            // For an apex on the after side, the triangle closes on the face
                            // vertex that follows the beveled vertex, taken as the destination of
                            // the outgoing half-edge.
                            var nextVert = mesh.GetDestination(outgoingInFace);
                            faceVerts = new List<VertexHandle> { otherBoundVert.MeshVertex, gapBoundVert.MeshVertex, nextVert };
                        }

                        if (faceVerts != null)
                        {
                            // Newell's normal is computed from the triangle's own vertices, so it
                            // follows their winding order.
                            Vector3 faceNormal = ComputeNewellNormal(mesh, faceVerts);
                            bridgingTriangles.Add((faceVerts, faceNormal));
                        }
                    }
                }
                else
                {
                    // Walk from bvBefore forward to bvAfter, including all boundary verts
                    int idx = bvBefore;
                    // Collects the ring forward from bvBefore through bvAfter, both included, and
                    // skips wire verts of other faces. For example, ring 4→5→6 with before 4 and
                    // after 6 gives [4,5,6]. If before equals after, only that one index is added.
                    for (int i = 0; i < bevelVertex.BoundVertCount; i++)
                    {
                        if (idx < 0 || idx >= globalBoundVerts.Count) break;
                        var bv = globalBoundVerts[idx];
                        if (ShouldInclude(bv))
                            result.Add(idx);
                        if (idx == bvAfter) break;
                        idx = bv.NextIndex;
                    }
                }
            }
            else if (bvBefore >= 0)
            {
                // Only the before side matched, so the gap uses bvBefore plus the first included
                // successor. The walk stops if it wraps back to bvBefore.
                result.Add(bvBefore);
                // Add the next bv after bvBefore
                int next = globalBoundVerts[bvBefore].NextIndex;
                for (int i = 0; i < bevelVertex.BoundVertCount - 1; i++)
                {
                    if (next < 0 || next >= globalBoundVerts.Count || next == bvBefore) break;
                    var nbv = globalBoundVerts[next];
                    if (ShouldInclude(nbv))
                    {
                        result.Add(next);
                        break;
                    }
                    next = nbv.NextIndex;
                }
            }
            else if (bvAfter >= 0)
            {
                // Add the bv before bvAfter, then bvAfter
                int prev = globalBoundVerts[bvAfter].PrevIndex;
                // Mirror of the branch above: the first included predecessor is added before
                // bvAfter, so the result keeps ring-forward order.
                for (int i = 0; i < bevelVertex.BoundVertCount - 1; i++)
                {
                    if (prev < 0 || prev >= globalBoundVerts.Count || prev == bvAfter) break;
                    var pbv = globalBoundVerts[prev];
                    if (ShouldInclude(pbv))
                    {
                        result.Add(prev);
                        break;
                    }
                    prev = pbv.PrevIndex;
                }
                result.Add(bvAfter);
            }
            else
            {
                // Fallback: gather all boundary verts of this bevel vert (single-face case)
                int idx = bevelVertex.FirstBoundVertIndex;
                // Neither neighbour face matched, so every included boundary vert of the ring is
                // returned.
                for (int i = 0; i < bevelVertex.BoundVertCount; i++)
                {
                    if (idx < 0 || idx >= globalBoundVerts.Count) break;
                    var bv = globalBoundVerts[idx];
                    if (ShouldInclude(bv))
                        result.Add(idx);
                    idx = bv.NextIndex;
                }
            }

            return result;
        }

        /// <summary>
        /// Linear scan of the face loop. Returns the first half-edge that starts at the vertex, or
        /// Invalid if the vertex is not on the face.
        /// </summary>
        private static HalfEdgeHandle FindOutgoingHalfEdgeInFace(HalfEdgeMesh mesh, FaceHandle face, VertexHandle vertex)
        {
            foreach (var hh in mesh.GetFaceHalfEdges(face))
            {
                var he = mesh.GetHalfEdge(hh);
                if (he.Origin == vertex)
                    return hh;
            }
            return HalfEdgeHandle.Invalid;
        }

        /// <summary>
        /// Find the BoundVert index for a given bevel edge and bevel vertex, preferring the vEdges rings (beveledges_find_orig_boundvert).
        /// </summary>
        private int FindBoundVert(BevelEdge edge, VertexHandle vertex, int edgeSide, List<BevelVertex> bevelVertices, List<BoundVert> globalBoundVerts, Dictionary<int, int> vertIdxToBevelIdx)
        {
            // Returns -1 when the mesh vertex has no bevel vertex.
            if (!vertIdxToBevelIdx.TryGetValue(vertex.Index, out int bvIdx))
                return -1;

            var bv = bevelVertices[bvIdx];

            // Walk the vEdges ring: recorded boundverts link to it.
            if (bv.EdgeHalfStart >= 0 && bv.EdgeCount > 0)
            {
                for (int i = 0; i < bv.EdgeCount; i++)
                {
                    // A bevel vertex's edge halves sit contiguously from EdgeHalfStart. Side 0
                    // reads LeftvIndex and any other side reads RightvIndex. A negative entry
                    // falls through to the next lookups.
                    var eh = globalEdgeHalfs[bv.EdgeHalfStart + i];
                    if (eh.BevelEdgeIndex == edge.Index)
                    {
                        int boundvIdx = edgeSide == 0 ? eh.LeftvIndex : eh.RightvIndex;
                        if (boundvIdx >= 0) return boundvIdx;
                    }
                }
            }

            // Fallback by edge/side
            int idx = bv.FirstBoundVertIndex;
            for (int i = 0; i < bv.BoundVertCount; i++)
            {
                if (idx < 0 || idx >= globalBoundVerts.Count) break;
                var b = globalBoundVerts[idx];
                if (b.EdgeIndex == edge.Index && b.EdgeSide == edgeSide)
                    return idx;
                idx = b.NextIndex;
            }

            // Final fallback: search globally
            for (int i = 0; i < globalBoundVerts.Count; i++)
            {
                var b = globalBoundVerts[i];
                if (b.BevelVertexIndex == bvIdx && b.EdgeIndex == edge.Index && b.EdgeSide == edgeSide)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Walks the ring ccw from <paramref name="bvAIndex"/> for one cycle.
        /// If B is found first, ring goes A -> ccw -> B (forward) -> return true.
        /// If A is reached again first, ring goes B -> ccw -> A (reverse) -> return false.
        /// </summary>
        private static bool RingGoesForward(BevelVertex junction, List<BoundVert> globalBoundVerts, int bvAIndex, int bvBIndex)
        {
            // Identical indices count as forward.
            if (bvAIndex == bvBIndex)
                return true;

            // Walk ccw from bvA back to bvA.
            int cur = bvAIndex;
            // For example, ring A→X→B returns true on the second step. A ring A→X→A returns false.
            // A broken ring, or B not reached within BoundVertCount steps, also ends in false.
            for (int step = 0; step < junction.BoundVertCount; step++)
            {
                if (cur < 0 || cur >= globalBoundVerts.Count) break;
                cur = globalBoundVerts[cur].NextIndex; // advance
                if (cur == bvBIndex) return true;      // found B first -> A comes before B
                if (cur == bvAIndex) return false;     // back to A, didn't find B -> A comes after B
            }
            return false; // fallback
        }

        /// <summary>
        /// Find the boundvert in a junction's ring whose original mesh vertex is
        /// <paramref name="meshVertex"/>. Returns -1 when none matches.
        /// </summary>
        private static int FindRingBoundVert(BevelVertex junction, List<BoundVert> globalBoundVerts, VertexHandle meshVertex)
        {
            // Returns the first ring vert whose MeshVertex matches, so duplicates after it are
            // never returned.
            int idx = junction.FirstBoundVertIndex;
            for (int i = 0; i < junction.BoundVertCount; i++)
            {
                if (idx < 0 || idx >= globalBoundVerts.Count) break;
                if (globalBoundVerts[idx].MeshVertex == meshVertex) return idx;
                idx = globalBoundVerts[idx].NextIndex;
            }
            return -1;
        }

        // ==================== BevVert Construction (bvm_find_abc + bevel_vert_construct) ====================

        /// <summary>Build the vert's integer half-edges (with ccw) and offsets for one selection.</summary>
        internal void BevelVertConstruct(
            HalfEdgeMesh mesh,
            ref BevelVertex bevelVertex,
            List<BevelEdge> bevelEdges,
            Dictionary<long, int> meshEdgeToBevelIdx,
            BevelParams parameters,
            List<EdgeHalf> globalEdgeHalfs)
        {
            // The original mesh vertex whose outgoing half-edges become the edge halves.
            var vertex = bevelVertex.OriginalVertex;

            // This vertex's edge halves will occupy indices offset to offset+count-1 of the list.
            // Every index stored below is absolute, not relative to the block.
            int offset = globalEdgeHalfs.Count;
            bevelVertex.EdgeHalfStart = offset;

            // Gather outgoing half-edges
            var outgoing = new List<HalfEdgeHandle>();
            foreach (var heHandle in mesh.GetVertexOutgoing(vertex))
                outgoing.Add(heHandle);

            // EdgeCount counts every outgoing half-edge, beveled or not.
            bevelVertex.EdgeCount = outgoing.Count;

            // Vertex-wire edges: outgoing half-edges whose face and twin face are both none will be stored.
            bevelVertex.WireEdges = null;
            // Records wire edges, which have no face on either side. WireEdges stays null when
            // there are none. This loop reads the mesh's own order, not the reordered list.
            foreach (var heHandle in mesh.GetVertexOutgoing(vertex))
            {
                var heData = mesh.GetHalfEdge(heHandle);
                bool faceMissing = !heData.Face.IsValid;
                bool twinFaceMissing = !(heData.Twin.IsValid && mesh.GetHalfEdge(heData.Twin).Face.IsValid);
                if (faceMissing && twinFaceMissing)
                {
                    if (bevelVertex.WireEdges == null)
                        bevelVertex.WireEdges = new List<HalfEdgeHandle>();
                    bevelVertex.WireEdges.Add(heHandle);
                }
            }

            // An isolated vertex gets EdgeHalfStart -1, which makes FindBoundVert skip its
            // edge-half lookup.
            if (outgoing.Count == 0)
            {
                bevelVertex.EdgeHalfStart = -1;
                return;
            }

            // Find the correct ordering of bevel edges
            if (outgoing.Count > 1 && !ValidateEdgeOrder(mesh, outgoing, vertex))
                FindBevelEdgeOrder(mesh, outgoing, vertex);

            // Create one EdgeHalf per outgoing half-edge, stored contiguously.
            for (int i = 0; i < outgoing.Count; i++)
            {
                var heHandle = outgoing[i];
                var he = mesh.GetHalfEdge(heHandle);
                var otherVertex = mesh.GetDestination(heHandle);

                // Looks up the mesh edge by its vertex pair. Edges with no entry become unbeveled
                // edge halves with BevelEdgeIndex -1.
                bool isBev = meshEdgeToBevelIdx.TryGetValue(PairKey(vertex.Index, otherVertex.Index), out int bevelEdgeIdx);

                var eh = EdgeHalf.Invalid;
                // GlobalIndex equals the slot in the list; the reversal pass below keeps this true
                // after moving records.
                eh.GlobalIndex = offset + i;
                eh.BevelVertexIndex = bevelVertex.Index;
                eh.HalfEdge = heHandle;
                eh.OtherVertex = otherVertex;
                eh.IsBev = isBev;
                eh.BevelEdgeIndex = isBev ? bevelEdgeIdx : -1;
                if (isBev)
                {
                    // e.is_rev: beveled edge's v1 is this bevel vertex.
                    eh.IsRev = bevelEdges[bevelEdgeIdx].V1 == vertex;
                    eh.Seg = parameters.Segments; // e->seg = amd->seg
                }

                globalEdgeHalfs.Add(eh);
            }

            // Set Next/Prev links (circular) and the faces before/after from the mesh topology.
            for (int i = 0; i < outgoing.Count; i++)
            {
                int cur = offset + i;
                int nextI = offset + (i + 1) % outgoing.Count;
                int prevI = offset + (i + outgoing.Count - 1) % outgoing.Count;

                var eh = globalEdgeHalfs[cur];
                eh.NextIndex = nextI;
                eh.PrevIndex = prevI;

                // Set fnext and fprev from the mesh topology: the face of the outgoing half-edge
                // and the face of the previous one.
                var heData = mesh.GetHalfEdge(outgoing[i]);
                eh.Fnext = heData.Face;
                eh.Fprev = mesh.GetHalfEdge(outgoing[(i + outgoing.Count - 1) % outgoing.Count]).Face;
                // EdgeHalf is written back after each change because the list holds copies, so
                // edits to the local alone would be lost.
                globalEdgeHalfs[cur] = eh;
            }

            // Then ccw via Blender's bev_ccw_test vote; reverse everything if mostly clockwise=-1.
            if (outgoing.Count > 1)
            {
                // Each consecutive pair votes +1, -1 or 0 through BevCcwTest on the current Fnext.
                // A sum of 0 leaves the order as it is.
                int ccwTestSum = 0;
                for (int i = 0; i < outgoing.Count; i++)
                {
                    int cur = offset + i;
                    int nextIdx = offset + (i + 1) % outgoing.Count;
                    var eh = globalEdgeHalfs[cur];
                    var eh2 = globalEdgeHalfs[nextIdx];
                    ccwTestSum += BevCcwTest(mesh, eh, eh2, eh.Fnext);
                }

                if (ccwTestSum < 0)
                {
                    // Mostly clockwise, so reverse the order of the edge halves and swap
                    // their face pairs, which track "before"/"after" in cw order.
                    int n = outgoing.Count;
                    // Reverses the block by swapping slots i and n-1-i, and swaps Fprev and Fnext
                    // in each record because before and after flip with the direction. For
                    // example, n=5 swaps (0,4) and (1,3).
                    for (int i = 0; i <= n / 2 - 1; i++)
                    {
                        int auIdx = offset + i;
                        int bvIdx = offset + n - i - 1;
                        var auTmp = globalEdgeHalfs[auIdx];
                        globalEdgeHalfs[auIdx] = globalEdgeHalfs[bvIdx];
                        globalEdgeHalfs[bvIdx] = auTmp;
                        { var auT = globalEdgeHalfs[auIdx]; var tmp = auT.Fprev; auT.Fprev = auT.Fnext; auT.Fnext = tmp; globalEdgeHalfs[auIdx] = auT; }
                        { var bvT = globalEdgeHalfs[bvIdx]; var tmp = bvT.Fprev; bvT.Fprev = bvT.Fnext; bvT.Fnext = tmp; globalEdgeHalfs[bvIdx] = bvT; }
                    }
                    // With an odd count, the middle record stays in place but still needs its
                    // faces swapped.
                    if (n % 2 == 1)
                    {
                        int midIdx = offset + n / 2;
                        var midT = globalEdgeHalfs[midIdx];
                        var tmp = midT.Fprev;
                        midT.Fprev = midT.Fnext;
                        midT.Fnext = tmp;
                        globalEdgeHalfs[midIdx] = midT;
                    }
                    // Re-set next/prev links now that positions have changed.
                    for (int i = 0; i < n; i++)
                    {
                        int cur = offset + i;
                        var edgeHalf = globalEdgeHalfs[cur];
                        edgeHalf.NextIndex = offset + (i + 1) % n;
                        edgeHalf.PrevIndex = offset + (i + n - 1) % n;
                        edgeHalf.GlobalIndex = cur;
                        globalEdgeHalfs[cur] = edgeHalf;
                    }
                }
            }

            // Compute offsets now that fnext is set (needed for the angle).
            for (int i = 0; i < outgoing.Count; i++)
            {
                int curIdx = offset + i;
                var eh = globalEdgeHalfs[curIdx];
                if (eh.IsBev && eh.BevelEdgeIndex >= 0)
                {
                    // One spec for both sides unless OFFSET_PERCENT (different faces) or
                    // OFFSET_ABSOLUTE (asymmetric); then multiply by the per-edge weight and by the
                    // per-vertex bevel weight when the selection is mode Vertices.
                    var bevelEdge = bevelEdges[eh.BevelEdgeIndex];
                    float amount = parameters.Amount;
                    BevelOffsetType offsetType = parameters.OffsetType;
                    switch (offsetType)
                    {
                        case BevelOffsetType.Offset:
                            eh.OffsetLSpec = amount;
                            break;
                        case BevelOffsetType.Width:
                            {
                                // Width divides by |2 sin(angle/2)|. For example, faces at a right
                                // angle give an angle of π/2 and a divisor of about 1.414, so an
                                // amount of 0.1 gives 0.0707. A missing face gives angle 0, which
                                // falls back to 1% of amount.
                                float angle = EdgeFaceAngle(mesh, eh);
                                float sinVal = Mathf.Abs(2f * Mathf.Sin(angle / 2f));
                                eh.OffsetLSpec = sinVal < 1e-6f ? 0.01f * amount : amount / sinVal;
                                break;
                            }
                        case BevelOffsetType.Depth:
                            {
                                // Depth divides by |cos(angle/2)|. A right angle gives 0.1/0.707 ≈
                                // 0.1414, while a missing face (angle 0) leaves the amount
                                // unchanged.
                                float angle = EdgeFaceAngle(mesh, eh);
                                float cosVal = Mathf.Abs(Mathf.Cos(angle / 2f));
                                eh.OffsetLSpec = cosVal < 1e-6f ? 0.01f * amount : amount / cosVal;
                                break;
                            }
                        case BevelOffsetType.Percent:
                            {
                                // Neighboring edge halves in bevel order
                                var heL = globalEdgeHalfs[eh.PrevIndex];
                                var heR = globalEdgeHalfs[eh.NextIndex];
                                float distL = Vector3.Distance(mesh.GetVertex(bevelVertex.OriginalVertex).Position, mesh.GetVertex(heL.OtherVertex).Position);
                                float distR = Vector3.Distance(mesh.GetVertex(bevelVertex.OriginalVertex).Position, mesh.GetVertex(heR.OtherVertex).Position);
                                eh.OffsetLSpec = distL * amount / 100f;
                                eh.OffsetRSpec = distR * amount / 100f;
                                break;
                            }
                        case BevelOffsetType.Absolute:
                            eh.OffsetLSpec = amount;
                            eh.OffsetRSpec = amount;
                            break;
                        default:
                            eh.OffsetLSpec = amount;
                            break;
                    }

                    // All types except Percent and Absolute use one width on both sides, so the
                    // left value is copied to the right.
                    if (parameters.OffsetType != BevelOffsetType.Percent &&
                        parameters.OffsetType != BevelOffsetType.Absolute)
                    {
                        eh.OffsetRSpec = eh.OffsetLSpec;
                    }

                    // The edge weight scales only when strictly between 0 and 1. For example, 0.5
                    // halves both sides, while 0 or 1 and above leave them unchanged.
                    if (bevelEdge.Weight > 0f && bevelEdge.Weight < 1f)
                    {
                        eh.OffsetLSpec *= bevelEdge.Weight;
                        eh.OffsetRSpec *= bevelEdge.Weight;
                    }

                    // Per-vertex bevel weight for Vertices selection mode.
                    if (parameters.Mode == BevelMode.Vertices && parameters.UseWeights)
                    {
                        float vertexWeight;
                        if (parameters.VertexWeightOverrides != null &&
                            parameters.VertexWeightOverrides.TryGetValue(bevelVertex.OriginalVertex.Index, out float ovr))
                            vertexWeight = ovr;
                        else
                            vertexWeight = mesh.GetVertex(bevelVertex.OriginalVertex).BevelWeight;
                        eh.OffsetLSpec *= vertexWeight;
                        eh.OffsetRSpec *= vertexWeight;
                    }

                    // Working offsets start equal to the specs.
                    eh.OffsetL = eh.OffsetLSpec;
                    eh.OffsetR = eh.OffsetRSpec;
                }
                else
                {
                    // Unbeveled edge halves carry zero offsets.
                    eh.OffsetLSpec = 0.0f;
                    eh.OffsetRSpec = 0.0f;
                    eh.OffsetL = 0.0f;
                    eh.OffsetR = 0.0f;
                }

                // The edge half's own half-edge data, used for the sharp flag.
                var nextHe = mesh.GetHalfEdge(eh.HalfEdge);

                // A seam where the UVs are not contiguous across the edge.
                if (eh.Fprev.IsValid && eh.Fnext.IsValid)
                    eh.IsSeam = !UVSystem.UVContiguity.ContigLdataAcrossEdge(mesh, eh.HalfEdge, eh.Fprev, eh.Fnext);
                else
                    eh.IsSeam = true;

                eh.IsSharp = nextHe.IsSharp;
                globalEdgeHalfs[curIdx] = eh;
            }
        }

        // ==================== Angle / ccw helpers ====================

        /// <summary>
        /// Angle between the faces on both sides of the edge: pi minus the angle between their normals.
        /// Returns 0 if either face is missing.
        /// </summary>
        private static float EdgeFaceAngle(HalfEdgeMesh mesh, EdgeHalf e)
        {
            // Normals are normalized and the dot is clamped to keep Acos in its domain. Coplanar
            // faces give an angle of π, and perpendicular faces give π/2.
            if (!e.Fprev.IsValid || !e.Fnext.IsValid) return 0f;
            Vector3 n0 = mesh.GetFace(e.Fprev).Normal;
            Vector3 n1 = mesh.GetFace(e.Fnext).Normal;
            float dot = Mathf.Clamp(Vector3.Dot(n0.normalized, n1.normalized), -1f, 1f);
            return Mathf.PI - Mathf.Acos(dot);
        }

        /// <summary>
        /// Returns 1 if a's half-edge follows b's on face f,
        /// -1 otherwise, and 0 when f is invalid or either edge is not on it.
        /// </summary>
        private static int BevCcwTest(HalfEdgeMesh mesh, EdgeHalf a, EdgeHalf b, FaceHandle f)
        {
            // Returns 0 when f is invalid or when either edge, or its twin, does not lie on f.
            if (!f.IsValid) return 0;
            if (!a.HalfEdge.IsValid || !b.HalfEdge.IsValid) return 0;
            var aTwin = mesh.GetHalfEdge(a.HalfEdge).Twin;
            var bTwin = mesh.GetHalfEdge(b.HalfEdge).Twin;

            HalfEdgeHandle inda = HalfEdgeHandle.Invalid;
            HalfEdgeHandle indb = HalfEdgeHandle.Invalid;
            foreach (var hh in mesh.GetFaceHalfEdges(f))
            {
                // Either direction of each edge may lie on f. If more than one matches, the last
                // match is kept.
                if (hh == a.HalfEdge || (aTwin.IsValid && hh == aTwin)) inda = hh;
                if (hh == b.HalfEdge || (bTwin.IsValid && hh == bTwin)) indb = hh;
            }
            if (!inda.IsValid || !indb.IsValid) return 0;

            // Returns +1 only when b's half-edge on f is directly followed by a's half-edge; any
            // other match returns -1.
            if (mesh.GetHalfEdge(indb).Next == inda)
                return 1;
            return -1;
        }

        /// <summary>
        /// Passes when, for each consecutive pair including last to first, the face of the first
        /// half-edge touches the far end of the second. Faceless half-edges are not checked.
        /// </summary>
        private static bool ValidateEdgeOrder(HalfEdgeMesh mesh, List<HalfEdgeHandle> outgoing, VertexHandle vertex)
        {
            // Check if consecutive edges share faces correctly
            for (int i = 0; i < outgoing.Count; i++)
            {
                int next = (i + 1) % outgoing.Count;
                var heA = outgoing[i];
                var heB = outgoing[next];

                var faceA = mesh.GetHalfEdge(heA).Face;
                if (faceA.IsValid)
                {
                    var destB = mesh.GetDestination(heB);
                    bool found = false;
                    foreach (var hh in mesh.GetFaceHalfEdges(faceA))
                    {
                        var he = mesh.GetHalfEdge(hh);
                        if (he.Origin == destB || mesh.GetDestination(hh) == destB)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Greedy single pass: at each position, take the one untagged later edge that shares a
        /// face with the previous edge. At the first step, two candidates are allowed, the start
        /// edge's neighbours on either side. Counting stops at 3.
        /// </summary>
        private static bool FastBevelEdgeOrder(HalfEdgeMesh mesh, List<HalfEdgeHandle> outgoing, VertexHandle vertex, HashSet<int> tagged)
        {
            int r_i;
            int n = outgoing.Count;

            if (n <= 1) return true;

            for (r_i = 1; r_i < n; r_i++)
            {
                var heA = outgoing[r_i - 1];
                int count = 0;
                HalfEdgeHandle unvisited = HalfEdgeHandle.Invalid;

                // See if there is exactly one unvisited he after hea with face (in CCW order)
                for (int j = r_i; j < n; j++)
                {
                    var heNext = outgoing[j];
                    if (tagged.Contains(heNext.Index))
                        continue;

                    if (EdgesShareFaceAtVert(mesh, heA, heNext))
                    {
                        count++;
                        if (!unvisited.IsValid)
                            unvisited = heNext;
                    }

                    if (count >= 3)
                        break;
                }

                if (count == 1 || (r_i == 1 && count == 2))
                {
                    // Put unvisited right after hea
                    int uIdx = -1;
                    for (int j = r_i; j < n; j++)
                    {
                        if (outgoing[j].Index == unvisited.Index)
                        {
                            uIdx = j;
                            break;
                        }
                    }

                    // Moves the chosen edge into place by a swap, so the later positions are
                    // rearranged but no edge is lost.
                    if (uIdx >= 0 && uIdx != r_i)
                    {
                        var tmp = outgoing[r_i];
                        outgoing[r_i] = outgoing[uIdx];
                        outgoing[uIdx] = tmp;
                    }
                    tagged.Add(unvisited.Index);
                }
                else
                {
                    // Remove tags
                    for (int j = 1; j < r_i; j++)
                        tagged.Remove(outgoing[j].Index);
                    return false;
                }
            }

            // Check last and first
            if (!EdgesShareFaceAtVert(mesh, outgoing[n - 1], outgoing[0]))
            {
                for (int j = 1; j < n; j++)
                    tagged.Remove(outgoing[j].Index);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Depth-first search for the longest chain of face-sharing edges from position i. It
        /// returns the last position reached, or i if nothing extends.
        /// </summary>
        private static int BevelEdgeOrderExtend(HalfEdgeMesh mesh, List<HalfEdgeHandle> outgoing, VertexHandle vertex, HashSet<int> tagged, int i)
        {
            // Get the list of he between i and i+1 exclusive (half-edges to reorder)
            var en = new List<HalfEdgeHandle>();
            var hea = outgoing[i];

            // Candidates are untagged later edges sharing a face with outgoing[i], collected
            // before any swap. Each is relocated by its Index.
            for (int j = i + 1; j < outgoing.Count; j++)
            {
                var heN = outgoing[j];
                if (!tagged.Contains(heN.Index) && EdgesShareFaceAtVert(mesh, hea, heN))
                    en.Add(heN);
            }

            int best = i;
            var bestList = new List<HalfEdgeHandle>();

            foreach (var heNext in en)
            {
                // Temporarily swap heNext into position i+1
                int idxNext = -1;
                for (int j = i + 1; j < outgoing.Count; j++)
                {
                    if (outgoing[j].Index == heNext.Index)
                    {
                        idxNext = j;
                        break;
                    }
                }

                if (idxNext >= 0)
                {
                    if (idxNext != i + 1)
                    {
                        var tmp = outgoing[i + 1];
                        outgoing[i + 1] = outgoing[idxNext];
                        outgoing[idxNext] = tmp;
                    }
                    tagged.Add(heNext.Index);

                    // Recurse
                    var k = BevelEdgeOrderExtend(mesh, outgoing, vertex, tagged, i + 1);
                    // Keeps the longest chain. On a tie, a chain whose end shares a face with
                    // outgoing[0] wins, because it closes the ring.
                    if (k > best || (k == best && EdgesShareFaceAtVert(mesh, outgoing[k], outgoing[0])))
                    {
                        best = k;
                        bestList.Clear();
                        for (int s = i + 1; s <= k; s++)
                            bestList.Add(outgoing[s]);
                    }

                    // Untag from i+1 to k
                    for (int s = i + 1; s <= k; s++)
                        tagged.Remove(outgoing[s].Index);
                }
            }

            // Place best list into positions i+1..best
            if (best > i)
            {
                for (int j = i + 1; j <= best; j++)
                {
                    var heTarget = bestList[j - (i + 1)];
                    int curIdx = -1;
                    for (int k = j; k < outgoing.Count; k++)
                    {
                        if (outgoing[k].Index == heTarget.Index)
                        {
                            curIdx = k;
                            break;
                        }
                    }

                    if (curIdx >= 0 && curIdx != j)
                    {
                        var tmp = outgoing[j];
                        outgoing[j] = outgoing[curIdx];
                        outgoing[curIdx] = tmp;
                    }

                    tagged.Add(heTarget.Index);
                }
            }

            return best;
        }

        /// <summary>
        /// Reorders outgoing in place so that neighbouring entries share faces. Each separate fan
        /// of faces forms one chain.
        /// </summary>
        internal static void FindBevelEdgeOrder(HalfEdgeMesh mesh, List<HalfEdgeHandle> outgoing, VertexHandle vertex)
        {
            if (outgoing.Count <= 1) return;

            var tagged = new HashSet<int>();

            // Find a boundary edge (no face across its twin) to start from
            int startIdx = 0;
            // Starts from the first boundary half-edge (no twin face), so an open fan can be
            // walked from its end. If none exists, position 0 is kept.
            for (int i = 0; i < outgoing.Count; i++)
            {
                var he = mesh.GetHalfEdge(outgoing[i]);
                bool twinHasFace = he.Twin.IsValid && mesh.GetHalfEdge(he.Twin).Face.IsValid;
                if (!twinHasFace)
                {
                    startIdx = i;
                    break;
                }
            }

            // Swap startIdx to position 0
            if (startIdx != 0)
            {
                var tmp = outgoing[0];
                outgoing[0] = outgoing[startIdx];
                outgoing[startIdx] = tmp;
            }

            int e = 0;
            while (true)
            {
                tagged.Add(outgoing[e].Index);

                // The fast path is tried only on the first iteration; if it succeeds, the order is
                // complete.
                if (e == 0 && FastBevelEdgeOrder(mesh, outgoing, vertex, tagged))
                    break;

                // Extend the ordering as far as possible from e
                int prevCount;
                // e moves past the furthest position the chain reached. Reaching the end of the
                // list means every edge has been placed.
                prevCount = BevelEdgeOrderExtend(mesh, outgoing, vertex, tagged, e);
                e = prevCount + 1;

                if (e >= outgoing.Count)
                    break;

                // Find an unvisited boundary edge or some unvisited edge
                HalfEdgeHandle unvisited = HalfEdgeHandle.Invalid;
                int unvisitedIdx = -1;
                // Picks the next untagged edge at or after e, preferring a boundary edge, to start
                // a new chain.
                for (int i = e; i < outgoing.Count; i++)
                {
                    if (!tagged.Contains(outgoing[i].Index))
                    {
                        if (!unvisited.IsValid)
                        {
                            unvisited = outgoing[i];
                            unvisitedIdx = i;
                        }
                        var he = mesh.GetHalfEdge(outgoing[i]);
                        bool isBoundary = !he.Twin.IsValid || !mesh.GetHalfEdge(he.Twin).Face.IsValid;
                        if (isBoundary)
                        {
                            unvisited = outgoing[i];
                            unvisitedIdx = i;
                            break;
                        }
                    }
                }

                // No untagged edge is left, so ordering stops.
                if (!unvisited.IsValid)
                    break;

                // The new chain's start is swapped into position e; the next iteration tags it and
                // extends from it.
                if (unvisitedIdx != e)
                {
                    var tmp = outgoing[e];
                    outgoing[e] = outgoing[unvisitedIdx];
                    outgoing[unvisitedIdx] = tmp;
                }
            }
        }
    }
}
