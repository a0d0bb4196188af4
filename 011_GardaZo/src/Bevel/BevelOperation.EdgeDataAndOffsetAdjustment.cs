/*
 * Adjusts bevel results after the main bevel geometry is built. It carries seam and sharp flags
 * across the new boundary edges, marks sharp edges between face kinds, and rebalances per-edge
 * offsets with a least-squares solve. It also moves miter corner BoundVerts and chooses the
 * profile orientation flag on each BoundVert. Nearly every method works on shared index-linked
 * lists (EdgeHalf, BoundVert, BevelVertex) whose elements are structs, so each change is written
 * back with list[i] = copy. AdjustOffsets clears and then rebuilds the Visited and AdjChainIndex
 * links that AdjustTheCycleOrChain follows. RegularizeProfileOrientation owns the VisitedRpo flags
 * and relies on NextEdgehalfBev and FindOtherEndEdgeHalf to step between edge halves.
 */
using System;
using System.Collections.Generic;
using GardaZo.API;
using GardaZo.Bevel.VMesh;
using GardaZo.Math;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Bevel
{
    public partial class BevelOperation
    {
        /// <summary>
        /// Copies seam and sharp flags onto the boundary edges of one VMesh boundary row for edge
        /// half e. It reads the neighbouring edge halves on either side of e in the vertex's
        /// four-slot EdgeHalf block. A flag is set on the new edges only when both neighbours carry
        /// it: if they agree, the shared value is written, and if they disagree, the flag is
        /// cleared.
        /// </summary>
        private static void WeldCrossAttrsCopy(HalfEdgeMesh mesh, BevelVertex bv,
            List<EdgeHalf> globalEdgeHalfs, VMesh.VMeshData vmeshData, int vmIndex, EdgeHalf e)
        {
            // Without valid VMesh data or boundary rows there are no new edges to flag, so the
            // method returns without touching the mesh.
            if (!vmeshData.IsValid || vmeshData.BoundaryRow == null)
                return;

            // Find the EdgeHalf data for this edge
            int ehStart = bv.EdgeHalfStart;
            // A negative EdgeHalfStart means this vertex has no EdgeHalf block to look e up in.
            if (ehStart < 0) return;

            EdgeHalf onFaceEh = default;
            EdgeHalf offFaceEh = default;
            bool found = false;

            // Assumes exactly four consecutive EdgeHalf entries from ehStart. Slots wrap modulo 4,
            // so for e in slot 0 the off-face half is slot 3 and the on-face half is slot 1.
            for (int edgeSlot = 0; edgeSlot < 4; edgeSlot++)
            {
                if (globalEdgeHalfs[ehStart + edgeSlot].GlobalIndex == e.GlobalIndex)
                {
                    offFaceEh = globalEdgeHalfs[ehStart + (edgeSlot + 3) % 4];
                    onFaceEh = globalEdgeHalfs[ehStart + (edgeSlot + 1) % 4];
                    found = true;
                    break;
                }
            }

            // If e is not one of the four slots, nothing is changed.
            if (!found) return;

            // Copy attributes from off-face to on-face half
            bool offSeam = offFaceEh.IsSeam;
            bool onSeam = onFaceEh.IsSeam;
            bool offSharp = offFaceEh.IsSharp;
            bool onSharp = onFaceEh.IsSharp;

            // These two flags turn the off-face copy below into a logical AND. For example, off
            // seam true and on seam false gives disagree, so the seam is first set true and then
            // cleared to false.
            bool boundaryDisagree = offSeam != onSeam;
            bool boundarySharpDisagree = offSharp != onSharp;

            // Apply to boundary edge
            VertexHandle[] boundaryRow = vmeshData.BoundaryRow != null && vmIndex < vmeshData.BoundaryRow.Length
                ? vmeshData.BoundaryRow[vmIndex] : null;
            // vmIndex past the end of BoundaryRow, or a null row, leaves the mesh unchanged.
            if (boundaryRow == null)
                return;
            // Apply boundary attributes across all boundary edges along this face boundary.
            {
                int seg = e.Seg;
                // At most e.Seg edges are visited, and never more than the row has vertex pairs. A
                // row of n vertices yields n-1 edges.
                for (int k = 0; k < seg && k < boundaryRow.Length - 1; k++)
                {
                    VertexHandle vHandle = boundaryRow[k];
                    VertexHandle vNextHandle = boundaryRow[k + 1];

                    // The edge between two boundary vertices may exist in either orientation, so
                    // both directions are tried before giving up on that pair.
                    HalfEdgeHandle meshEh = mesh.FindHalfEdge(vHandle, vNextHandle);
                    if (!meshEh.IsValid)
                        meshEh = mesh.FindHalfEdge(vNextHandle, vHandle);

                    if (meshEh.IsValid)
                    {
                        // Order matters here: the off-face values are written first, then
                        // overridden to false when the two sides differ.
                        mesh.SetEdgeSeam(meshEh, offSeam);
                        mesh.SetEdgeSharp(meshEh, offSharp);
                        if (boundaryDisagree)
                            mesh.SetEdgeSeam(meshEh, false);
                        if (boundarySharpDisagree)
                            mesh.SetEdgeSharp(meshEh, false);
                    }
                }
            }
        }

        /// <summary>
        /// Extends seam/sharp edge data through the mesh for a specific vertex.
        /// Ported from blender/bmesh_bevel.cc — bevel_extend_edge_data().
        /// 
        /// Walks the boundary vertices of a beveled vertex and propagates
        /// seam/sharp flags along the perpendicular direction, extending
        /// creases through the adjacent face/edge topology.
        /// 
        /// Without this, seam/sharp edges stop abruptly at bevel boundaries,
        /// severing the crease pattern from the original mesh surface.
        /// </summary>
        internal void BevelExtendEdgeDataEx(BevelVertex bv,
            List<BoundVert> globalBoundVerts, VMesh.VMeshData vmeshData,
            HalfEdgeMesh mesh, bool isSeamFlag)
        {
            // Returns early on invalid VMesh data, and on zero ring count or segment count
            // (checked just below), because there are no section rows to walk.
            if (!vmeshData.IsValid || vmeshData.BoundaryRow == null)
                return;

            // ns is the number of section rows, used as the modulus when stepping through
            // sections. ns2 caps how many edges are taken from each row.
            int ns = vmeshData.RingCount;
            int ns2 = vmeshData.Segments;
            if (ns <= 0 || ns2 <= 0)
                return;

            // bvStart marks where the BoundVert cycle walk ends. It may be moved forward below, so
            // the walk then starts and ends at the first BoundVert that carries a run.
            int vFirst = bv.FirstBoundVertIndex;
            int bvStart = vFirst;
            int bv2 = bvStart;
            BoundVert firstBv = globalBoundVerts[vFirst];
            // bevZeroSeg records whether the first BoundVert already carries a seam or sharp run.
            // If it does not, bvStart is moved once to the first BoundVert that does.
            bool bevZeroSeg = isSeamFlag ? (firstBv.SeamLen > 0) : (firstBv.SharpLen > 0);

            // Walks the ring through NextIndex. Each BoundVert with a nonzero run length flags
            // that many consecutive section rows and then jumps that many BoundVerts ahead.
            do
            {
                var bvData = globalBoundVerts[bv2];
                int seamLen = isSeamFlag ? bvData.SeamLen : bvData.SharpLen;

                if (seamLen > 0)
                {
                    // The bvStart == vFirst test lets the start be moved only once. The loop then
                    // stops when it comes back around to that BoundVert.
                    if (!bevZeroSeg && bvStart == vFirst)
                    {
                        bvStart = bv2;
                    }

                    // Map boundary vert to section ring and find boundary edges
                    if (!vmeshData.BvToSectionIndex.TryGetValue(bvData.GlobalIndex, out int ringIdx))
                    {
                        // A BoundVert with no section mapping is passed over. The continue goes to
                        // the while condition, so the loop still ends at bvStart.
                        bv2 = bvData.NextIndex;
                        continue;
                    }

                    // Process seamLen consecutive ring sections (usually 1)
                    for (int sl = seamLen, ii = ringIdx; sl-- > 0; ii++)
                    {
                        // Sections wrap modulo ns. For example, ringIdx 3 with a run length of 2
                        // and ns 4 visits sections 3 and then 0.
                        int section = ii % ns;
                        var boundaryRow = vmeshData.BoundaryRow[section];
                        if (boundaryRow == null)
                            continue;

                        // Walk boundary edges along this section's row
                        for (int kk = 0; kk < ns2 && kk < boundaryRow.Length - 1; kk++)
                        {
                            // Every edge along the row is forced on for the chosen flag. Unlike
                            // WeldCrossAttrsCopy, nothing is ever cleared here.
                            var bVert = boundaryRow[kk];
                            var bVertNext = boundaryRow[kk + 1];

                            HalfEdgeHandle boundaryEh = mesh.FindHalfEdge(bVert, bVertNext);
                            if (!boundaryEh.IsValid)
                                boundaryEh = mesh.FindHalfEdge(bVertNext, bVert);

                            if (boundaryEh.IsValid)
                            {
                                if (isSeamFlag)
                                    mesh.SetEdgeSeam(boundaryEh, true);
                                else
                                    mesh.SetEdgeSharp(boundaryEh, true);
                            }
                        }

                        // Handle corner vertex between adjacent section rows
                        int nextSection = (ii + 1) % ns;
                        // Also flags the edge joining this row's last vertex to the next section's
                        // first vertex, so the crease continues around the ring corner. When both
                        // ends are the same vertex, no edge exists and the step is skipped.
                        var nextRow = vmeshData.BoundaryRow[nextSection];
                        if (nextRow != null && boundaryRow.Length > 0 && nextRow.Length > 0)
                        {
                            var lastInRow = boundaryRow[boundaryRow.Length - 1];
                            var firstInNext = nextRow[0];
                            // Vertices are compared by Index because adjacent rows often share
                            // their end vertex.
                            if (lastInRow.Index != firstInNext.Index)
                            {
                                HalfEdgeHandle cornerEh = mesh.FindHalfEdge(lastInRow, firstInNext);
                                if (!cornerEh.IsValid)
                                    cornerEh = mesh.FindHalfEdge(firstInNext, lastInRow);
                                if (cornerEh.IsValid)
                                {
                                    if (isSeamFlag)
                                        mesh.SetEdgeSeam(cornerEh, true);
                                    else
                                        mesh.SetEdgeSharp(cornerEh, true);
                                }
                            }
                        }
                    }

                    // Skip past the other BoundVerts on the same ring section
                    // (they share the same edge extension pass)
                    int skip = seamLen;
                    // Advances seamLen BoundVerts, since those BoundVerts' sections were already
                    // handled by this run.
                    int c = bv2;
                    for (int s = 0; s < skip; s++)
                        c = globalBoundVerts[c].NextIndex;
                    bv2 = c;
                }
                else
                {
                    bv2 = bvData.NextIndex;
                }
            } while (bv2 != bvStart);
        }

        /// <summary>
        /// Wrapper that calls both seam and sharp extensions.
        /// </summary>
        internal void BevelExtendEdgeData(BevelVertex bv,
            List<BoundVert> globalBoundVerts, VMesh.VMeshData vmeshData,
            HalfEdgeMesh mesh)
        {
            // Skip for tri-fan vertices (Blender: if nseg == 0)
            if (bv.MeshKind == MeshKind.TriFan || bv.SelectedEdgeCount < 2)
                return;

            // The seam pass and the sharp pass each write only their own flag, so running them one
            // after the other does not change the other flag.
            BevelExtendEdgeDataEx(bv, globalBoundVerts, vmeshData, mesh, true);
            BevelExtendEdgeDataEx(bv, globalBoundVerts, vmeshData, mesh, false);
        }

        /// <summary>
        /// Marks edges where Recon faces meet Verts/Edge boundary faces as sharp.
        /// </summary>
        private void BevelEdgesSharpBoundary(HalfEdgeMesh mesh)
        {
            // Only non-deleted, smooth faces of kind Recon are examined. Each is checked against
            // its neighbours across every edge.
            foreach (var f in mesh.AllFaces())
            {
                var face = mesh.GetFace(f);
                // Faces that are already flat-shaded are skipped, because only smooth faces need a
                // sharp edge to separate their shading.
                if (face.IsDeleted || !face.IsSmooth) continue;

                var kind = GetFaceKind(f);
                if (kind != FaceKind.Recon) continue;

                // Check neighbors
                foreach (var he in mesh.GetFaceHalfEdges(f))
                {
                    var heData = mesh.GetHalfEdge(he);
                    // Open boundary half-edges have no twin, and twins without a face have no
                    // neighbour, so neither can form an Edge or Vert boundary.
                    if (!heData.Twin.IsValid) continue;

                    var twinHe = mesh.GetHalfEdge(heData.Twin);
                    if (!twinHe.Face.IsValid) continue;

                    var neighborKind = GetFaceKind(twinHe.Face);
                    // The sharp flag is set through the Recon face's half-edge. Whether this also
                    // marks the twin depends on how SetEdgeSharp stores edge flags.
                    if (neighborKind == FaceKind.Edge || neighborKind == FaceKind.Vert)
                    {
                        mesh.SetEdgeSharp(he, true);
                    }
                }
            }
        }

        /// <summary>
        /// Tolerance for comparing two dot products in NextEdgehalfBev. It equals 1 minus the
        /// cosine of 0.17453292 radians, about 0.0152.
        /// </summary>
        private static readonly float BEVEL_SMALL_ANG_DOT = 1.0f - Mathf.Cos(0.17453292f);

        /// <summary>
        /// Builds an order-independent 64-bit key for an unordered pair. PairKey(5, 3) and
        /// PairKey(3, 5) both give (3 &lt;&lt; 32) | 5.
        /// </summary>
        private static long PairKey(int a, int b)
        {
            int lo = a < b ? a : b, hi = a < b ? b : a;
            // Casting hi to uint keeps a negative value from sign-extending into the upper 32 bits
            // that hold lo.
            return ((long)lo << 32) | (uint)hi;
        }

        /// <summary>
        /// Ordered key with the edge index in the upper half and the vertex index in the lower
        /// half, so (e, v) and (v, e) give different keys.
        /// </summary>
        private static long EdgeVertKey(int edgeIndex, int vertexIndex)
            => ((long)edgeIndex << 32) | (uint)vertexIndex;

        /// <summary>
        /// Same packing as EdgeVertKey: vertex in the upper 32 bits, face in the lower 32 bits.
        /// </summary>
        private static long VertFaceKey(int vertIdx, int faceIdx)
            => ((long)vertIdx << 32) | (uint)faceIdx;

        /// <summary>
        /// Detects pipe configurations (opposite edges) which Blender treats as special.
        /// Ported from bmesh_bevel_is_pipe().
        /// </summary>
        internal static bool IsPipeConfiguration(BevelVertex bv, List<BevelEdge> allEdges, HalfEdgeMesh mesh)
        {
            // Only vertices with two to four selected edges can count as a pipe. Any other count
            // returns false without looking at geometry.
            if (bv.SelectedEdgeCount < 2 || bv.SelectedEdgeCount > 4)
                return false;

            mesh.GetVertex(bv.OriginalVertex);

            // Gather edge directions pointing away from this vertex
            var dirs = new List<Vector3>();
            // Each direction is flipped as needed so that it points away from the bevel vertex,
            // which makes opposite edges show a dot product near -1.
            foreach (var e in allEdges)
            {
                var edge = e;
                if (edge.V0.Index == bv.OriginalVertex.Index)
                    dirs.Add(edge.Direction);
                else if (edge.V1.Index == bv.OriginalVertex.Index)
                    dirs.Add(-edge.Direction);
            }

            // Check for any pair of opposite edges
            for (int i = 0; i < dirs.Count; i++)
            {
                for (int j = i + 1; j < dirs.Count; j++)
                {
                    float dot = Vector3.Dot(dirs[i], dirs[j]);
                    // Two directions count as opposite only when their dot product is below
                    // -0.999. The first such pair found ends the search.
                    if (dot < -0.999f)
                        return true; // Found opposite edge pair
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the edge half at the far vertex that belongs to the same BevelEdge
        /// as eh, or -1 if none is found. The index refers to the class's globalEdgeHalfs list.
        /// otherBvIdx receives the far vertex's BevelVertex index.
        /// </summary>
        private int FindOtherEndEdgeHalf(EdgeHalf eh, List<BevelVertex> bevelVertices,
            Dictionary<int, int> vertIdxToBevelIdx, out int otherBvIdx)
        {
            // When the far vertex is missing from the map, TryGetValue overwrites this -1 with 0.
            // Callers should therefore test the return value rather than otherBvIdx.
            otherBvIdx = -1;
            if (eh.BevelEdgeIndex < 0)
                return -1;

            // The far end is reached through OtherVertex, which is the mesh vertex at the other
            // end of the edge half.
            int otherMeshVert = eh.OtherVertex.Index;
            if (!vertIdxToBevelIdx.TryGetValue(otherMeshVert, out otherBvIdx))
                return -1;

            var otherBv = bevelVertices[otherBvIdx];
            if (otherBv.EdgeHalfStart < 0 || otherBv.EdgeCount <= 0)
                return -1;

            // Does a linear scan over the far vertex's EdgeCount entries, matching on
            // BevelEdgeIndex. It stops early if the block would run past the list.
            for (int i = 0; i < otherBv.EdgeCount; i++)
            {
                int idx = otherBv.EdgeHalfStart + i;
                if (idx >= globalEdgeHalfs.Count)
                    break;
                if (globalEdgeHalfs[idx].BevelEdgeIndex == eh.BevelEdgeIndex)
                    return idx;
            }

            return -1;
        }

        /// <summary>
        /// Adjusts boundary offsets using least-squares normal equations.
        /// Ported from blender/bmesh_bevel.cc — adjust_offsets().
        /// 
        /// Walks BoundVert cycles/arcs and solves a linear system that ensures
        /// geometric continuity at bevel loop corners. Also calls BuildBoundary
        /// for each vertex after adjustment to recompute boundary positions.
        /// </summary>
        internal void AdjustOffsets(List<BevelVertex> bevelVertices,
            List<BoundVert> globalBoundVerts, List<BevelEdge> bevelEdges,
            List<EdgeHalf> edgeHalfs, Dictionary<int, int> vertIdxToBevelIdx,
            HalfEdgeMesh mesh, BevelParams parameters)
        {
            // Clear visited flags
            for (int i = 0; i < globalBoundVerts.Count; i++)
            {
                // Each reset resets both Visited and AdjChainIndex, since the chain walks below
                // use Visited to avoid revisiting and AdjChainIndex to link the chain together.
                var bvData = globalBoundVerts[i];
                bvData.Visited = false;
                bvData.AdjChainIndex = -1;
                globalBoundVerts[i] = bvData;
            }

            // Process each beveled vertex
            for (int bvIdx = 0; bvIdx < bevelVertices.Count; bvIdx++)
            {
                // Vertices without BoundVerts have no ring to walk.
                var bv = bevelVertices[bvIdx];
                if (bv.BoundVertCount == 0)
                    continue;

                // startV is the fixed place where the outer ring walk stops. vStart moves forward
                // by NextIndex after each chain attempt.
                int vStart = bv.FirstBoundVertIndex;
                int startV = vStart;

                do
                {
                    if (vStart < 0 || vStart >= globalBoundVerts.Count)
                        break;

                    var bvData = globalBoundVerts[vStart];
                    // BoundVerts that are already part of a chain, or that have no on-edge
                    // (EonIndex < 0), cannot start a new chain.
                    if (bvData.Visited || bvData.EonIndex < 0)
                    {
                        vStart = bvData.NextIndex;
                        continue;
                    }

                    // Follow the chain in ccw direction
                    int v = vStart;
                    // vLast stays at vStart during the counterclockwise walk. Coming back to it is
                    // how a closed cycle is recognised.
                    int vLast = vStart;
                    int vpipe = vStart;
                    int bvci = bvIdx;
                    bool cycle = false;

                    // numv counts chain members across both walk directions. Only chains of three
                    // or more are solved.
                    int numv = 1;
                    while (true)
                    {
                        var vCur = globalBoundVerts[v];
                        // The counterclockwise walk stops at a BoundVert that is already visited
                        // or has no on-edge.
                        if (vCur.EonIndex < 0 || vCur.Visited) break;
                        if (cycle) break;

                        vCur.Visited = true;
                        globalBoundVerts[v] = vCur;

                        if (vCur.EfirstIndex < 0)
                            break;

                        // Crosses the bevel edge at EfirstIndex to its edge half at the
                        // neighbouring vertex, whose LeftvIndex is the next BoundVert in the
                        // chain.
                        var eh2 = edgeHalfs[vCur.EfirstIndex];
                        int otherBvIdx = FindOtherEndEdgeHalf(eh2, bevelVertices, vertIdxToBevelIdx, out bvci);
                        if (otherBvIdx < 0)
                            break;

                        int otherBvLeftV = edgeHalfs[otherBvIdx].LeftvIndex;
                        if (otherBvLeftV < 0)
                            break;

                        vCur = globalBoundVerts[v];
                        vCur.AdjChainIndex = otherBvLeftV;
                        globalBoundVerts[v] = vCur;

                        // vpipe ends up as the last BoundVert reached counterclockwise. It is the
                        // far end checked before a chain is solved.
                        vpipe = otherBvLeftV;
                        numv++;

                        // Reaching a visited BoundVert ends the walk. Only reaching the starting
                        // BoundVert counts as a cycle; any other visited BoundVert just stops the
                        // chain.
                        if (globalBoundVerts[otherBvLeftV].Visited)
                        {
                            // The cycle is solved starting from vLast, which is this walk's start,
                            // following the AdjChainIndex links just written.
                            if (otherBvLeftV != vLast)
                                break;

                            // Found a closed cycle
                            AdjustTheCycleOrChain(vLast, true, globalBoundVerts, edgeHalfs);
                            cycle = true;
                            break;
                        }

                        v = otherBvLeftV;
                    }

                    if (!cycle)
                    {
                        // Terminate the chain
                        var vCur = globalBoundVerts[v];
                        // Clears the forward link of the last BoundVert reached, so later walks
                        // treat it as the end of the chain.
                        vCur.AdjChainIndex = -1;
                        globalBoundVerts[v] = vCur;

                        // Start at beginning and go cw
                        v = vLast;
                        // Walks clockwise from the start through ElastIndex. Each BoundVert
                        // reached gets AdjChainIndex pointing back to the current one, so the
                        // links still run from the new head toward the old start.
                        bvci = bvIdx;

                        // otherBv is assigned in every pass of the do-while that reaches the while
                        // test, because each break leaves the loop before the test is evaluated.
                        BoundVert otherBv;
                        do
                        {
                            var vPrev = globalBoundVerts[v];
                            vPrev.Visited = true;
                            globalBoundVerts[v] = vPrev;

                            if (vPrev.ElastIndex < 0) break;
                            // Crosses the bevel edge at ElastIndex. The far edge half's
                            // RightvIndex is the previous BoundVert in counterclockwise order.
                            var eh2 = edgeHalfs[vPrev.ElastIndex];

                            int otherBvIdx = FindOtherEndEdgeHalf(eh2, bevelVertices, vertIdxToBevelIdx, out bvci);
                            if (otherBvIdx < 0) break;

                            int otherBvRightV = edgeHalfs[otherBvIdx].RightvIndex;
                            if (otherBvRightV < 0) break;

                            otherBv = globalBoundVerts[otherBvRightV];
                            otherBv.AdjChainIndex = v;
                            globalBoundVerts[otherBvRightV] = otherBv;

                            numv++;
                            vLast = otherBvRightV;
                            v = otherBvRightV;

                            // Re-read after the write above so that the loop test sees the stored
                            // Visited and EonIndex values.
                            otherBv = globalBoundVerts[otherBvRightV];
                        } while (!otherBv.Visited && otherBv.EonIndex >= 0);

                        // A chain is solved only when it has at least three members and both ends
                        // (vLast and vpipe) have no on-edge. Otherwise its offsets are left as
                        // they were.
                        if (numv >= 3)
                        {
                            var vLastBv = globalBoundVerts[vLast];
                            var vpipeBv = globalBoundVerts[vpipe];
                            if (vLastBv.EonIndex < 0 && vpipeBv.EonIndex < 0)
                            {
                                AdjustTheCycleOrChain(vLast, false, globalBoundVerts, edgeHalfs);
                            }
                        }
                    }

                    // Moves to the next BoundVert on this vertex's ring. The do-while stops after
                    // a full turn or at a broken link.
                    vStart = globalBoundVerts[vStart].NextIndex;
                } while (vStart != startV && vStart >= 0);
            }

            // Build boundary for all beveled vertices
            for (int bvIdx = 0; bvIdx < bevelVertices.Count; bvIdx++)
            {
                var bv = bevelVertices[bvIdx];
                // Boundaries are rebuilt only for vertices with at least two selected edges. The
                // rebuilt BevelVertex struct is stored back in the list.
                if (bv.SelectedEdgeCount >= 2)
                {
                    BoundVertBuilder.BuildBoundary(ref bv, bevelEdges, edgeHalfs, mesh, parameters, globalBoundVerts, false);
                    bevelVertices[bvIdx] = bv;
                }
            }
        }

        // ──────── Adjustment Solver ────────

        /// <summary>
        /// Solves the cycle or chain of BoundVerts (Blender: adjust_the_cycle_or_chain).
        /// </summary>
        private static void AdjustTheCycleOrChain(int vstartIdx, bool isCycle,
            List<BoundVert> globalBoundVerts, List<EdgeHalf> edgeHalfs)
        {
            // Counts chain members by following AdjChainIndex until it reaches -1 for a chain, or
            // returns to vstartIdx for a cycle.
            int numv = 0;
            int v = vstartIdx;
            do { numv++; v = globalBoundVerts[v].AdjChainIndex; }
            while (v >= 0 && v != vstartIdx);

            if (numv < 2)
                return;

            // A cycle has numv continuity rows plus two weighted offset rows per member. A chain
            // has numv-1 of each kind, so numv = 2 gives 1 + 2 = 3 rows.
            int nrows = isCycle ? 3 * numv : 3 * numv - 3;
            if (nrows <= 0)
                return;

            // There is one unknown per member: the offset on its first edge. A is filled sparsely,
            // and every entry not set stays zero.
            double[,] A = new double[nrows, numv];
            double[] b = new double[nrows];

            v = vstartIdx;
            int i = 0;
            // The unknowns are filled in chain order, so column i matches the i-th BoundVert
            // reached from vstartIdx.
            do
            {
                var bvData = globalBoundVerts[v];

                // A cycle gives every member continuity and offset rows. In a chain, the last
                // member gets only the -1 entry in the else branch.
                if (isCycle || i < numv - 1)
                {
                    // The continuity row for the previous member gets -SinRatio of this member in
                    // column i. Row k therefore asks that x_k equal SinRatio(k+1) times x_(k+1).
                    // This diagonal entry is that row's x_i term.
                    A[i, i] = 1.0;
                    b[i] = 0.0;

                    if (isCycle)
                    {
                        // In a cycle, member 0's previous member is numv-1, which closes the loop
                        // of continuity rows.
                        int im1 = i > 0 ? i - 1 : numv - 1;
                        A[im1, i] = -bvData.SinRatio;
                    }
                    else if (i > 0)
                    {
                        A[i - 1, i] = -bvData.SinRatio;
                    }

                    // Offset rows start after the continuity rows, two per member. For a cycle
                    // with numv 3, member 1 uses rows 5 and 6.
                    int offR = isCycle ? numv + 2 * i : numv - 1 + 2 * i;
                    if (offR < nrows && bvData.EfirstIndex >= 0)
                    {
                        var eh = edgeHalfs[bvData.EfirstIndex];
                        // The 0.2 weight makes these rows, which pull toward the requested
                        // OffsetR, softer than the continuity rows.
                        A[offR, i] = 0.2;
                        b[offR] = 0.2 * eh.OffsetR;
                    }

                    int offL = offR + 1;
                    if (offL < nrows && bvData.AdjChainIndex >= 0)
                    {
                        var adjBv = globalBoundVerts[bvData.AdjChainIndex];
                        // In a cycle, the last member's left offset is tied to column 0, which
                        // wraps the chain's neighbour index around.
                        int j = (i == numv - 1) ? 0 : i + 1;
                        A[offL, j] = 0.2 * adjBv.SinRatio;
                        if (adjBv.ElastIndex >= 0)
                        {
                            var eh = edgeHalfs[adjBv.ElastIndex];
                            b[offL] = 0.2 * eh.OffsetL;
                        }
                    }
                }
                else if (i > 0)
                {
                    // In a chain, the last member's column links to the previous continuity row
                    // with -1, so that row asks for x_(n-2) equal to x_(n-1).
                    A[i - 1, i] = -1.0;
                }

                i++;
                v = globalBoundVerts[v].AdjChainIndex;
            } while (v >= 0 && v != vstartIdx);

            // Solve least squares A * x = b
            var x = SolveLeastSquaresNormalEq(A, b, nrows, numv);
            // A singular system leaves every offset unchanged.
            if (x == null) return;

            // Apply offsets back
            v = vstartIdx;
            i = 0;
            do
            {
                var bvData = globalBoundVerts[v];
                double solvedOffset = x[i];

                // Member i's solved value becomes OffsetR on its first edge and SinRatio times
                // that value as OffsetL on its last edge. The chain head keeps its OffsetL, and
                // the chain tail receives the raw value as OffsetL.
                if (isCycle || i < numv - 1)
                {
                    if (bvData.EfirstIndex >= 0)
                    {
                        var eh = edgeHalfs[bvData.EfirstIndex];
                        eh.OffsetR = (float)solvedOffset;
                        edgeHalfs[bvData.EfirstIndex] = eh;
                    }
                    if ((isCycle || v != vstartIdx) && bvData.ElastIndex >= 0)
                    {
                        var eh = edgeHalfs[bvData.ElastIndex];
                        eh.OffsetL = (float)(bvData.SinRatio * solvedOffset);
                        edgeHalfs[bvData.ElastIndex] = eh;
                    }
                }
                else if (bvData.ElastIndex >= 0)
                {
                    var eh = edgeHalfs[bvData.ElastIndex];
                    eh.OffsetL = (float)solvedOffset;
                    edgeHalfs[bvData.ElastIndex] = eh;
                }

                i++;
                v = globalBoundVerts[v].AdjChainIndex;
            } while (v >= 0 && v != vstartIdx);
        }

        /// <summary>
        /// Solves the normal equations (A^T A) x = A^T b via Gauss-Jordan elimination.
        /// </summary>
        internal static double[] SolveLeastSquaresNormalEq(double[,] A, double[] b, int nrows, int np)
        {
            // Build A^T A (np x np)
            var ATA = new double[np, np];
            // Builds the normal equations from column dot products. For example, A = [[1], [1]]
            // and b = [2, 4] give ATA = 2 and ATb = 6, so x = 3.
            var ATb = new double[np];

            for (int i = 0; i < np; i++)
            {
                for (int j = 0; j < np; j++)
                {
                    double s = 0;
                    for (int k = 0; k < nrows; k++)
                        s += A[k, i] * A[k, j];
                    ATA[i, j] = s;
                }
                double sb = 0;
                for (int k = 0; k < nrows; k++)
                    sb += A[k, i] * b[k];
                ATb[i] = sb;
            }

            // Augment matrix [ATA | ATb] and solve via Gauss-Jordan
            var aug = new double[np, np + 1];
            // The right-hand side is stored as column np of the augmented matrix, so the row swaps
            // and eliminations below apply to it as well.
            for (int i = 0; i < np; i++)
            {
                for (int j = 0; j < np; j++)
                    aug[i, j] = ATA[i, j];
                aug[i, np] = ATb[i];
            }

            // Forward elimination with partial pivoting
            for (int col = 0; col < np; col++)
            {
                // Partial pivoting picks the row with the largest absolute value in this column,
                // which limits rounding growth during elimination.
                int maxRow = col;
                double maxVal = System.Math.Abs(aug[col, col]);
                for (int row = col + 1; row < np; row++)
                {
                    double val = System.Math.Abs(aug[row, col]);
                    if (val > maxVal)
                    {
                        maxVal = val;
                        maxRow = row;
                    }
                }

                // A best pivot below 1e-12 means the columns are effectively dependent, so null is
                // returned and no solution is attempted.
                if (maxVal < 1e-12)
                    return null; // Singular

                if (maxRow != col)
                {
                    for (int c = 0; c <= np; c++)
                    {
                        double tmp = aug[col, c];
                        aug[col, c] = aug[maxRow, c];
                        aug[maxRow, c] = tmp;
                    }
                }

                // Only the rows below the pivot are eliminated, which leaves an upper-triangular
                // system for the back substitution that follows.
                double pivot = aug[col, col];
                for (int row = col + 1; row < np; row++)
                {
                    double fac = aug[row, col] / pivot;
                    for (int c = col; c <= np; c++)
                        aug[row, c] -= fac * aug[col, c];
                }
            }

            // Back substitution
            var x = new double[np];
            // Solves from the last row upward, using the x values already found for the rows
            // below.
            for (int i = np - 1; i >= 0; i--)
            {
                double sum = aug[i, np];
                for (int j = i + 1; j < np; j++)
                    sum -= aug[i, j] * x[j];
                if (System.Math.Abs(aug[i, i]) < 1e-12)
                    return null;
                x[i] = sum / aug[i, i];
            }

            return x;
        }

        /// <summary>
        /// Adjusts both end BoundVerts of a miter edge HalfEdge to follow a perpendicular line
        /// at offset distance, matching Blender's bevel_harden_miter_offset_hits().
        /// Places both endpoints on a line perpendicular to the bevel edge direction,
        /// creating a flat 'D' chamfer pattern instead of corner samples around the miter.
        /// </summary>
        internal void AdjustMiterCoords(BevelVertex bv, int emiterEhIdx,
            List<EdgeHalf> edgeHalfs, List<BoundVert> boundVerts,
            HalfEdgeMesh mesh, float offset, int segments)
        {
            // The right BoundVert of the miter edge half is required. Without it the method
            // returns and nothing moves.
            var emiterEh = edgeHalfs[emiterEhIdx];
            if (emiterEh.RightvIndex < 0)
                return;

            int rightvIdx = emiterEh.RightvIndex;
            var rightv = boundVerts[rightvIdx];
            int leftvIdx;
            // When rightv starts a patch, one BoundVert is skipped, so leftv is two steps along
            // NextIndex instead of one.
            if (rightv.IsPatchStart)
                leftvIdx = boundVerts[rightv.NextIndex].NextIndex;
            else
                leftvIdx = rightv.NextIndex;

            if (leftvIdx < 0 || leftvIdx >= boundVerts.Count)
                return;

            var leftv = boundVerts[leftvIdx];
            var rightvFrom = boundVerts[rightv.PrevIndex];
            var leftvTo = boundVerts[leftv.NextIndex];
            // leftvCo holds rightv's position before any move. Both endpoints are later moved
            // starting from this same point.
            Vector3 leftvCo = rightv.Position;

            // Arc-start BoundVerts keep their original corner as ProfileMiddle before the position
            // is overwritten below.
            if (rightv.IsArcStart)
            {
                rightv.ProfileMiddle = leftvCo;
                boundVerts[rightvIdx] = rightv;
            }

            Vector3 emiterOtherCo = mesh.GetVertex(emiterEh.OtherVertex).Position;
            // Unit vector pointing from the miter edge's far vertex toward the bevel vertex.
            Vector3 meanPerp = (bv.Position - emiterOtherCo).normalized;

            // Offset along the mean perpendicular: (offset / (segments/2.0)) * meanPerp
            float moveDist = segments > 0 ? offset / (segments / 2.0f) : offset;
            Vector3 moveRight = leftvCo + meanPerp * moveDist;
            Vector3 isect;

            // rightv takes the point returned by GeometryMath.IsectLinePlane. That call uses the
            // line through leftvCo and moveRight, and the plane given by rightvFrom's position and
            // meanPerp. If no intersection is reported, rightv keeps its position.
            if (GeometryMath.IsectLinePlane(leftvCo, moveRight, rightvFrom.Position, meanPerp, out isect))
            {
                rightv.Position = isect;
                boundVerts[rightvIdx] = rightv;
            }

            // Move the left BoundVert along its elast edge direction
            if (leftv.ElastIndex >= 0 && leftv.ElastIndex < edgeHalfs.Count)
            {
                var elastEh = edgeHalfs[leftv.ElastIndex];
                Vector3 elastOtherCo = mesh.GetVertex(elastEh.OtherVertex).Position;
                Vector3 elastPerp = (bv.Position - elastOtherCo).normalized;

                // Same construction as for rightv, but using the direction of leftv's last edge
                // and the position of leftv's successor.
                Vector3 moveLeft = leftvCo + elastPerp * moveDist;
                if (GeometryMath.IsectLinePlane(leftvCo, moveLeft, leftvTo.Position, elastPerp, out isect))
                {
                    leftv.Position = isect;
                    boundVerts[leftvIdx] = leftv;
                }
            }
        }

        /// <summary>
        /// Adjusts inner BoundVerts at arc-start positions to spread perpendicular to beveled edges.
        /// Matches Blender's bevel_harden_miter_inner_stage0 and miter_inner_radapt_stage1.
        /// When spread > 0, moves arc-start BoundVerts perpendicular to their edge direction
        /// to create the desired inner miter offset along the boundary.
        /// </summary>
        internal void AdjustMiterInnerCoords(BevelVertex bv, int emiterEhIdx,
            List<EdgeHalf> edgeHalfs, List<BoundVert> boundVerts,
            HalfEdgeMesh mesh, float spread)
        {
            // Zero or negative spread leaves all positions as they are.
            if (spread <= 0f)
                return;

            // Walk BoundVert cycle for vertices with both left and right edges beveled (ArcStart)
            int vstart = bv.FirstBoundVertIndex;
            // The loop runs at most BoundVertCount times and also stops on returning to vstart.
            // One iteration can advance two BoundVerts.
            int v = vstart;
            for (int i = 0; i < bv.BoundVertCount; i++)
            {
                if (v < 0 || v >= boundVerts.Count)
                    break;
                var bvData = boundVerts[v];
                // Only arc-start BoundVerts are moved, and the BoundVert on the miter edge itself
                // is left alone.
                if (bvData.IsArcStart && bvData.EfirstIndex >= 0 && bvData.EfirstIndex != emiterEhIdx)
                {
                    var eh = edgeHalfs[bvData.EfirstIndex];
                    Vector3 currentPos = bvData.Position;
                    Vector3 otherCo = mesh.GetVertex(eh.OtherVertex).Position;
                    // The push is along the unit direction from the bevel vertex to the edge's far
                    // end. A spread of 0.02 moves the point 0.02 units.
                    Vector3 dir = (otherCo - bv.Position).normalized;
                    bvData.Position = currentPos + dir * spread;
                    boundVerts[v] = bvData;

                    // Also adjust the far-end BoundVert along elast edge
                    int nextV = bvData.NextIndex;
                    // The following BoundVert is placed from the first one's original position,
                    // pushed along its own last edge. That is why currentPos is captured before
                    // the first move.
                    if (nextV >= 0 && nextV < boundVerts.Count)
                    {
                        var nextBv = boundVerts[nextV];
                        if (nextBv.ElastIndex >= 0 && nextBv.ElastIndex < edgeHalfs.Count)
                        {
                            var elastEh = edgeHalfs[nextBv.ElastIndex];
                            Vector3 otherCo2 = mesh.GetVertex(elastEh.OtherVertex).Position;
                            Vector3 dir2 = (otherCo2 - bv.Position).normalized;
                            nextBv.Position = currentPos + dir2 * spread;
                            boundVerts[nextV] = nextBv;
                        }
                        // Skips past the partner that was just adjusted, so it is not treated as a
                        // separate start.
                        v = nextBv.NextIndex;
                    }
                    else
                    {
                        v = bvData.NextIndex;
                    }
                }
                else
                {
                    v = bvData.NextIndex;
                }

                if (v == vstart)
                    break;
            }
        }

        /// <summary>
        /// Computes the IsProfileStart direction for each BoundVert by propagating
        /// from a starting BoundVert along Blender's emanating-edges graph.
        /// Matches Blender's bevel_rebuild_profile_direction_order (contextual bevel path).
        ///
        /// Propagation: from startEdgeHalf, walk towardBv/towardEd alternately through
        /// beveled edge halves, setting BoundVert.IsProfileStart on LeftvIndex of each.
        /// </summary>
        private void RegularizeProfileOrientation(List<BevelEdge> bevelEdges,
            List<BevelVertex> bevelVertices, List<EdgeHalf> edgeHalfs,
            List<BoundVert> globalBoundVerts, Dictionary<int, int> vertIdxToBevelIdx,
            HalfEdgeMesh mesh)
        {
            // Clear visited flags
            for (int i = 0; i < edgeHalfs.Count; i++)
            {
                // Every VisitedRpo flag is cleared first, since the walks below stop at any edge
                // half that is already marked.
                var eh = edgeHalfs[i];
                eh.VisitedRpo = false;
                edgeHalfs[i] = eh;
            }

            // Find the first beveled edge half for each bevel edge
            foreach (var le in bevelEdges)
            {
                var edge = le;
                // Each bevel edge is seeded from its V0 end. Edges whose V0 is not a bevel vertex
                // are skipped.
                if (!vertIdxToBevelIdx.TryGetValue(edge.V0.Index, out int bvIdx))
                    continue;

                var bv = bevelVertices[bvIdx];
                if (bv.EdgeHalfStart < 0) continue;

                // Find the edge half for this bevel edge at this vertex
                int ehIdx = -1;
                for (int i = 0; i < bv.EdgeCount; i++)
                {
                    int idx = bv.EdgeHalfStart + i;
                    if (idx < edgeHalfs.Count && edgeHalfs[idx].BevelEdgeIndex == edge.Index)
                    {
                        ehIdx = idx;
                        break;
                    }
                }
                if (ehIdx < 0)
                    continue;

                var eh = edgeHalfs[ehIdx];
                // Edge halves that are not beveled, or that an earlier walk already reached, are
                // not used as new seeds.
                if (!eh.IsBev || eh.VisitedRpo)
                    continue;

                // Determine initial profile orientation based on Z values
                float locz = eh.LeftvIndex >= 0 && eh.LeftvIndex < globalBoundVerts.Count
                    ? globalBoundVerts[eh.LeftvIndex].Position.z : 0f;
                // cur is true when the left BoundVert sits lower in z than the right one. A
                // missing BoundVert counts as z = 0.
                float otherz = eh.RightvIndex >= 0 && eh.RightvIndex < globalBoundVerts.Count
                    ? globalBoundVerts[eh.RightvIndex].Position.z : 0f;
                // cur sets the orientation that the rest of this seed's walk alternates from.
                bool cur = locz < otherz;

                // Set initial IsProfileStart on the starting edge's LeftvIndex
                if (eh.LeftvIndex >= 0 && eh.LeftvIndex < globalBoundVerts.Count)
                {
                    var bvData = globalBoundVerts[eh.LeftvIndex];
                    bvData.IsProfileStart = cur;
                    globalBoundVerts[eh.LeftvIndex] = bvData;
                }

                // Mark visited and propagate both directions
                eh.VisitedRpo = true;
                // The seed is marked before the two passes so that neither walk can come back
                // through it.
                edgeHalfs[ehIdx] = eh;

                // Two passes: towards the vertex (vn = true), then towards the edge (vn = false)
                for (int pass = 0; pass < 2; pass++)
                {
                    // Both passes start again from the seed edge half and its own bevel vertex.
                    int currentEhIdx = ehIdx;
                    int currentBvIdx = bvIdx;
                    // Pass 0 first turns at the vertex (vn true). Pass 1 first crosses the edge
                    // (vn false).
                    bool vn = (pass == 0);

                    // currentBvIdx is passed by ref because crossing an edge changes which bevel
                    // vertex the walk is at.
                    currentEhIdx = NextEdgehalfBev(currentEhIdx, vn, edgeHalfs, bevelVertices,
                        vertIdxToBevelIdx, mesh, ref currentBvIdx);

                    // A walk ends at -1 (no next edge half or an ambiguous turn) or at an edge
                    // half that has already been visited.
                    while (currentEhIdx >= 0 && !edgeHalfs[currentEhIdx].VisitedRpo)
                    {
                        var curEh = edgeHalfs[currentEhIdx];

                        // Record direction for this BoundVert
                        if (curEh.LeftvIndex >= 0 && curEh.LeftvIndex < globalBoundVerts.Count)
                        {
                            var bvData = globalBoundVerts[curEh.LeftvIndex];
                            // The result alternates with each step. With cur true, pass 0 gives
                            // false, then true, and so on, while pass 1's first step gives false.
                            bvData.IsProfileStart = pass == 0 ? (vn ^ cur) : (!vn ^ cur);
                            globalBoundVerts[curEh.LeftvIndex] = bvData;
                        }

                        // vn alternates, so each step turns at a vertex and then crosses an edge
                        // in turn.
                        vn = !vn;
                        curEh.VisitedRpo = true;
                        edgeHalfs[currentEhIdx] = curEh;

                        currentEhIdx = NextEdgehalfBev(currentEhIdx, vn, edgeHalfs, bevelVertices,
                            vertIdxToBevelIdx, mesh, ref currentBvIdx);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the next beveled edge half along the emanating-edges graph.
        /// Matches Blender's next_edgehalf_bev() for the contextual bevel path.
        /// Non-recursive: avoids infinite loops on closed edge loops.
        /// </summary>
        private int NextEdgehalfBev(int startEhIdx, bool towardBv,
            List<EdgeHalf> edgeHalfs, List<BevelVertex> bevelVertices,
            Dictionary<int, int> vertIdxToBevelIdx, HalfEdgeMesh mesh,
            ref int curBvIdx)
        {
            if (!towardBv)
            {
                // Towards Ed path: use BevelEdgeIndex lookup to cross to other bevel vertex
                var eh = edgeHalfs[startEhIdx];
                // Crossing an edge moves to the matching edge half at the far vertex and updates
                // curBvIdx to that vertex. -1 means the far end is not beveled or has no matching
                // edge half.
                int otherBvIdx = FindOtherEndEdgeHalf(eh, bevelVertices, vertIdxToBevelIdx, out curBvIdx);
                return otherBvIdx;
            }

            // Towards Bv path: find best next beveled edge half at this vertex
            if (curBvIdx < 0 || curBvIdx >= bevelVertices.Count)
                return -1;

            // curBvIdx must be the bevel vertex that owns startEhIdx. The edge-crossing step keeps
            // this true.
            var bv = bevelVertices[curBvIdx];
            // A vertex with at most one selected edge offers no other beveled edge to continue
            // along.
            if (bv.SelectedEdgeCount <= 1)
                return -1;

            // With exactly two selected edges, the walk goes around NextIndex to the other beveled
            // edge half. It returns -1 if it finds none before coming back around or hitting a
            // broken link.
            if (bv.SelectedEdgeCount == 2)
            {
                // Only two beveled edges; find the other beveled edge half at this vertex
                int ehNext = edgeHalfs[startEhIdx].NextIndex;
                while (ehNext != startEhIdx && ehNext >= 0)
                {
                    if (edgeHalfs[ehNext].IsBev)
                        return ehNext;
                    ehNext = edgeHalfs[ehNext].NextIndex;
                }
                return -1;
            }

            // More than two beveled edges — find the one with largest angle from this edge
            Vector3 bvPos = bv.Position;
            // dir0 points from the edge's far end toward the vertex, so the candidate with the
            // largest dot product is the straightest continuation through the vertex.
            Vector3 edVert = mesh.GetVertex(edgeHalfs[startEhIdx].OtherVertex).Position;
            Vector3 dir0 = (bvPos - edVert).normalized;

            // -2 is below any dot product of unit vectors, so the first beveled candidate always
            // replaces it.
            float largestIp = -2.0f;
            float secondIp = -2.0f;
            int nextEh = -1;

            // Iterate circularly around the vertex's EdgeHalf set
            int walker = edgeHalfs[startEhIdx].NextIndex;
            // Only NextIndex links are followed. The ring must lead back to startEhIdx or to -1,
            // or this loop will not end.
            while (walker != startEhIdx && walker >= 0)
            {
                if (edgeHalfs[walker].IsBev)
                {
                    Vector3 otherCo = mesh.GetVertex(edgeHalfs[walker].OtherVertex).Position;
                    // The best and second-best dot products are both tracked, so that a near tie
                    // can be detected afterwards.
                    float ip = Vector3.Dot((otherCo - bvPos).normalized, dir0);
                    if (ip > largestIp)
                    {
                        secondIp = largestIp;
                        largestIp = ip;
                        nextEh = walker;
                    }
                    else if (ip > secondIp)
                    {
                        secondIp = ip;
                    }
                }
                walker = edgeHalfs[walker].NextIndex;
            }

            // A near tie means there is no clear straight path. For example, dot products of 0.95
            // and 0.94 differ by 0.01, below about 0.0152, so -1 is returned. With a single
            // candidate, the second value stays at -2 and never counts as a tie.
            if (nextEh >= 0 && UnityEngine.Mathf.Abs(largestIp - secondIp) < BEVEL_SMALL_ANG_DOT)
                return -1; // Ambiguous turn

            // Returns -1 when no other beveled edge half exists at the vertex.
            return nextEh;
        }
    }
}
