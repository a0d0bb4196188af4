/*
 * Rebuilds the vertex loop of one face after a bevel. Each corner of the face is either kept or
 * replaced by the mesh vertices of its bound verts plus the profile and VMesh boundary vertices
 * between them, and the result comes back as a new list without editing the face.
 * BuildRebuiltFacePolygon runs the per-corner loop and tries three strategies in turn:
 * RebuildPolygonVMeshWalk, which follows the edge halves and bound-vert ring of a bevel vertex; a
 * single profile column when two bound verts share an edge; and a walk over the bound verts that
 * fills gaps from VMesh gap columns or terminal profile columns. Every append goes through
 * AddIfNotDuplicate, and the finished loop is trimmed of a closing repeat and of later repeats.
 * The other helpers search edge-half and bound-vert rings through their index links, and
 * SortVerticesByAngle orders vertices around a bevel vertex by angle in a plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Bevel
{
    public partial class BevelOperation 
    {
        /// <summary>
        /// Builds the new corner sequence for one face, following the face's half-edge order. The
        /// mesh is only read here; the caller decides what to do with the returned list. Corners
        /// not in affectedVertices pass through unchanged, and affected corners expand into several
        /// vertices. A corner that has no bound-vert entry for this face is also kept as it is.
        /// </summary>
        internal List<VertexHandle> BuildRebuiltFacePolygon(
            HalfEdgeMesh mesh, FaceHandle face,
            HashSet<int> affectedVertices,
            Dictionary<long, List<int>> vertFaceToBoundVerts,
            List<BoundVert> globalBoundVerts,
            Dictionary<long, VertexHandle[]> terminalProfileColumns,
            int segments, List<BevelVertex> bevelVertices, Dictionary<int, int> vertIdxToBevelIdx,
            List<(int, VMesh.VMeshData)> vmeshDataList,
            List<BevelEdge> bevelEdges, Dictionary<long, int> meshEdgeToBevelIdx,
            List<EdgeHalf> edgeHalfs = null)
        {
            var poly = new List<VertexHandle>();
            foreach (var he in mesh.GetFaceHalfEdges(face))
            {
                // The origin of each half-edge in face order is the corner being rebuilt, so the
                // output keeps the face's winding.
                var v = mesh.GetHalfEdge(he).Origin;

                if (!affectedVertices.Contains(v.Index))
                {
                    poly.Add(v);
                    continue;
                }

                bool handled = false;

                // VMESH walk
                if (vertIdxToBevelIdx.TryGetValue(v.Index, out int bvIdx))
                {
                    var bv = bevelVertices[bvIdx];
                    // Only bevel vertices that own a range of edge halves can take the VMesh walk.
                    // The others go straight to the bound-vert fallback.
                    if (bv.EdgeHalfStart >= 0)
                    {
                        // When VMeshIndex is out of range, a default VMeshData is passed. The walk
                        // then depends on vmData.IsValid and the null checks on its tables.
                        VMesh.VMeshData vmData = default;
                        if (bv.VMeshIndex >= 0 && bv.VMeshIndex < vmeshDataList.Count)
                            vmData = vmeshDataList[bv.VMeshIndex].Item2;

                        // The class's globalEdgeHalfs list is used when no edge-half list is
                        // given. RebuildPolygonVMeshWalk returns false only before it appends
                        // anything, so falling through never leaves part of this corner in poly.
                        handled = RebuildPolygonVMeshWalk(mesh, face, he, v,
                            bv, globalBoundVerts, edgeHalfs ?? globalEdgeHalfs, vmData,
                            segments, terminalProfileColumns, poly);
                    }
                }
                if (handled) continue;

                // Global bound verts fallback 
                long key = VertFaceKey(v.Index, face.Index);
                // The bound verts for this corner are looked up by a combined (vertex, face) key.
                // With no entry, the original vertex is kept.
                if (!vertFaceToBoundVerts.TryGetValue(key, out var bvList))
                {
                    poly.Add(v);
                    continue;
                }

                bool profileHandled = false;
                // Two bound verts on the same mesh edge are joined by one profile column when
                // there is more than one segment.
                if (segments > 1 && bvList.Count == 2)
                {
                    var bvA = globalBoundVerts[bvList[0]];
                    var bvB = globalBoundVerts[bvList[1]];
                    if (bvA.EdgeIndex >= 0 && bvA.EdgeIndex == bvB.EdgeIndex)
                    {
                        VertexHandle[] column = null;
                        // Columns are looked up first in terminalProfileColumns under an (edge,
                        // vertex) key. If none is found, the VMesh's EdgeBoundaryColumns, keyed by
                        // edge index alone, is tried next.
                        long profileKey = EdgeVertKey(bvA.EdgeIndex, v.Index);
                        terminalProfileColumns.TryGetValue(profileKey, out column);

                        if (column == null && vertIdxToBevelIdx.TryGetValue(v.Index, out int bvei))
                        {
                            var vert = bevelVertices[bvei];
                            if (vert.VMeshIndex >= 0 && vert.VMeshIndex < vmeshDataList.Count &&
                                vmeshDataList[vert.VMeshIndex].Item2.EdgeBoundaryColumns != null)
                                vmeshDataList[vert.VMeshIndex].Item2.EdgeBoundaryColumns.TryGetValue(
                                    bvA.EdgeIndex, out column);
                        }

                        if (column != null)
                        {
                            // EdgeSide 0 emits the column in stored order and any other side emits
                            // it reversed. For example, [a,b,c] with side 1 gives c,b,a.
                            if (bvA.EdgeSide == 0)
                                for (int k = 0; k < column.Length; k++) AddIfNotDuplicate(poly, column[k]);
                            else
                                for (int k = column.Length - 1; k >= 0; k--) AddIfNotDuplicate(poly, column[k]);
                            // If no column was found, profileHandled stays false and the general
                            // bound-vert walk below handles this corner instead.
                            profileHandled = true;
                        }
                    }
                }

                // ---------------------------------------------------------------
                // Multi-BV walk for vertices with 2+ bound verts at same face
                // (junction verts and terminal verts)
                // ---------------------------------------------------------------
                if (!profileHandled)
                {
                    Dictionary<long, VertexHandle[]> gapColumns = null;
                    bool useTerminalProfiles = false;

                    // Gap columns come from the corner's VMesh when it has one. A junction vertex
                    // without a VMesh uses terminal profiles instead. In every other case,
                    // including a single bound vert or one segment, only the bound verts' own mesh
                    // vertices are emitted.
                    if (segments >= 2 && bvList.Count >= 2 &&
                        vertIdxToBevelIdx.TryGetValue(v.Index, out int bvviIdx))
                    {
                        BevelVertex bvv = bevelVertices[bvviIdx];

                        if (bvv.VMeshIndex >= 0 && bvv.VMeshIndex < vmeshDataList.Count)
                            gapColumns = vmeshDataList[bvv.VMeshIndex].Item2.GapBoundaryColumns;
                        else if (bvv.IsJunction)
                            useTerminalProfiles = true;
                    }

                    for (int i = 0; i < bvList.Count; i++)
                    {
                        var bv = globalBoundVerts[bvList[i]];
                        // A bound vert without a mesh vertex is skipped along with any filling
                        // toward its successor. If every bound vert is like this, the corner
                        // contributes nothing.
                        if (!bv.MeshVertex.IsValid)
                            continue;

                        AddIfNotDuplicate(poly, bv.MeshVertex);

                        bool addedProfilePoints = false;

                        // Filling is done only between a bound vert and the next one in bvList.
                        // There is no wrap from the last bound vert back to the first.
                        if (gapColumns != null && i < bvList.Count - 1)
                        {
                            var nextBv = globalBoundVerts[bvList[i + 1]];

                            if (bv.MeshVertex.IsValid && nextBv.MeshVertex.IsValid)
                            {
                                if (bv.MeshVertex != nextBv.MeshVertex)
                                {
                                    // Takes the first gap column, in dictionary enumeration order,
                                    // that has at least 3 entries and holds both vertices. Only
                                    // the entries strictly between them are added, in the
                                    // direction from bv to nextBv.
                                    foreach (var (_, cols) in gapColumns)
                                    {
                                        var col = cols;
                                        if (col.Length < 3) continue;

                                        int startIdx = -1, endIdx = -1;
                                        for (int mi = 0; mi < col.Length; mi++)
                                        {
                                            if (col[mi] == bv.MeshVertex) startIdx = mi;
                                            if (col[mi] == nextBv.MeshVertex) endIdx = mi;
                                        }

                                        if (startIdx >= 0 && endIdx >= 0 && startIdx != endIdx)
                                        {
                                            // For example, column [p,a,q,r,b] with bv=a at index 1
                                            // and nextBv=b at index 4 adds q,r. With the roles
                                            // swapped it adds r,q.
                                            if (startIdx < endIdx)
                                            {
                                                for (int mi = startIdx + 1; mi < endIdx; mi++)
                                                    AddIfNotDuplicate(poly, col[mi]);
                                            }
                                            else
                                            {
                                                for (int mi = startIdx - 1; mi > endIdx; mi--)
                                                    AddIfNotDuplicate(poly, col[mi]);
                                            }
                                            addedProfilePoints = true;
                                            break;
                                        }
                                    }
                                }

                                // When both bound verts share one mesh vertex, a closed column
                                // that starts and ends at that vertex supplies its interior
                                // entries.
                                if (!addedProfilePoints && bv.MeshVertex == nextBv.MeshVertex)
                                {
                                    foreach (var (_, cols) in gapColumns)
                                    {
                                        var col = cols;
                                        if (col.Length < 3) continue;

                                        if (col[0] == bv.MeshVertex &&
                                            col[col.Length - 1] == bv.MeshVertex)
                                        {
                                            for (int mi = 1; mi < col.Length - 1; mi++)
                                                AddIfNotDuplicate(poly, col[mi]);
                                            addedProfilePoints = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (useTerminalProfiles && terminalProfileColumns != null &&
                                 i < bvList.Count - 1)
                        {
                            // Junction vert: find the terminal profile column that connects
                            // the BV on THIS edge (bv) to the BV on the OTHER edge
                            // (nextBv). Append the intermediate mesh vertices directly,
                            // mirroring the gapColumns logic above.
                            var nextBv = globalBoundVerts[bvList[i + 1]];

                            // Only pairs that lie on different edges and have distinct valid mesh
                            // vertices are filled. Candidate columns must have exactly segments+1
                            // entries, so the two ends sit at indices 0 and segments.
                            if (bv.EdgeIndex != nextBv.EdgeIndex &&
                                bv.MeshVertex.IsValid && nextBv.MeshVertex.IsValid &&
                                bv.MeshVertex != nextBv.MeshVertex)
                            {
                                VertexHandle startMv = bv.MeshVertex;
                                VertexHandle endMv = nextBv.MeshVertex;

                                foreach (var (_, tpc) in terminalProfileColumns)
                                {
                                    var tpcArr = tpc;
                                    if (tpcArr.Length != segments + 1) continue;

                                    // For example, with segments=3, column [S,p,q,E] adds p,q. The
                                    // reversed column [E,q,p,S] also adds p,q, because k runs 2
                                    // down to 1.
                                    if (tpcArr[0] == startMv && tpcArr[segments] == endMv)
                                    {
                                        // Forward order: append intermediate verts.
                                        for (int k = 1; k < segments; k++)
                                            AddIfNotDuplicate(poly, tpcArr[k]);
                                        break;
                                    }
                                    else if (tpcArr[segments] == startMv && tpcArr[0] == endMv)
                                    {
                                        // Reversed order.
                                        for (int k = segments - 1; k >= 1; k--)
                                            AddIfNotDuplicate(poly, tpcArr[k]);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // This continue is inside the !profileHandled branch. A corner filled by the
                    // single-column path reaches the end of the loop body anyway.
                    continue; // Handled v
                }
            }

            // A column can end on the vertex the loop started with. Dropping the final copy keeps
            // the ring from closing on itself.
            if (poly.Count > 1 && poly[0] == poly[poly.Count - 1])
                poly.RemoveAt(poly.Count - 1);

            // This pass runs after the closing-copy removal. It scans from the start, so the first
            // occurrence of each index is kept; for example [a,b,c,b] becomes [a,b,c].
            RemoveNonConsecutiveDuplicates(poly);

            return poly;
        }

        // ------------------------------------------------------------------ //
        //  Rebuild walk for VMESH vertices
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Walk the bound verts of a bevel vertex around the given face,
        /// appending VMesh boundary verts and terminal profile columns
        /// to the polygon. Returns true if handled, false to fall through.
        /// </summary>
        internal bool RebuildPolygonVMeshWalk(
            HalfEdgeMesh mesh, FaceHandle face, HalfEdgeHandle he, VertexHandle vertex,
            BevelVertex bevelVert,
            List<BoundVert> globalBoundVerts, List<EdgeHalf> edgeHalfs,
            VMesh.VMeshData vmData,
            int segments, Dictionary<long, VertexHandle[]> terminalProfileColumns,
            List<VertexHandle> polygon)
        {
            if (edgeHalfs == null || bevelVert.EdgeHalfStart < 0 || bevelVert.EdgeCount <= 0)
                return false;

            // Find which half-edge in this face targets this vertex
            var pred = mesh.GetHalfEdge(he);
            // he starts at the corner, so the origin of pred.Next is the corner's successor in
            // face order.
            int inFaceOriginIdx = mesh.GetHalfEdge(pred.Next).Origin.Index;
            HalfEdgeHandle currHe = he;
            // Looks for the face half-edge that ends at the corner. Its origin is the corner's
            // predecessor. If none matches, currHe stays he.
            foreach (var fhe in mesh.GetFaceHalfEdges(face))
            {
                var d = mesh.GetHalfEdge(fhe);
                if (mesh.GetHalfEdge(d.Next).Origin.Index == vertex.Index)
                {
                    currHe = fhe;
                    break;
                }
            }
            int outFaceOriginIdx = mesh.GetHalfEdge(currHe).Origin.Index;

            // Find the EdgeHalf entries on each side
            int ehInIdx = FindEdgeHalfAtVertex(bevelVert, edgeHalfs, inFaceOriginIdx);
            int ehOutIdx = FindEdgeHalfAtVertex(bevelVert, edgeHalfs, outFaceOriginIdx);
            if (ehInIdx < 0 || ehOutIdx < 0)
                return false;

            var ehIn = edgeHalfs[ehInIdx];
            var ehOut = edgeHalfs[ehOutIdx];

            // V corner column indices
            int leftIdx = ehIn.LeftvIndex;
            int rightIdx = ehIn.RightvIndex;
            int leftvOut = ehOut.LeftvIndex;
            int rightvOut = ehOut.RightvIndex;

            // Only the corners used by the forward walk are checked here. leftvOut and rightIdx
            // are caught by the x0/x1 test below when the backward walk needs them.
            if (leftIdx < 0 || rightvOut < 0) return false;

            // Determine walk direction using the PrevIndex links of both edge halves.
            bool walkForward;
            // If ehOut directly precedes ehIn, the walk goes forward, and if ehIn directly
            // precedes ehOut, it goes backward. When each precedes the other, as in a ring of two
            // edge halves, the face on ehIn's Fnext side breaks the tie.
            if (ehIn.PrevIndex == ehOutIdx)
            {
                if (ehOut.PrevIndex == ehInIdx)
                    walkForward = ehIn.Fnext != face;
                else
                    walkForward = true;
            }
            else if (ehOut.PrevIndex == ehInIdx)
                walkForward = false;
            else
            {
                // Take the shorter way round; on a tie walk backward
                int fwdCount = CountEdgeHalfsBetween(ehOutIdx, ehInIdx, edgeHalfs, forward: true);
                // For example, in a 5-ring where NextIndex goes i to i+1 mod 5, with ehOut=0 and
                // ehIn=3, fwdCount=3 and bwdCount=2, so the walk goes backward. Two unreachable
                // counts, both int.MaxValue, also give backward.
                int bwdCount = CountEdgeHalfsBetween(ehInIdx, ehOutIdx, edgeHalfs, forward: true);
                walkForward = fwdCount < bwdCount;
            }

            bool isTerminalStart = false;

            int x0;  // Start BV col
            int x1;  // End BV col

            // The forward walk follows NextIndex from corner rightvOut to corner leftIdx. The
            // backward walk follows PrevIndex from leftvOut to rightIdx.
            if (walkForward)
            {
                x0 = rightvOut;
                x1 = leftIdx;


                // A positive ProfileIndex starts one bound vert earlier and marks the start as
                // terminal. The start's mesh vertex is then not emitted, and the first section or
                // profile begins at column ProfileIndex instead of 1.
                if (ehIn.ProfileIndex > 0)
                {

                    x0 = globalBoundVerts[x0].PrevIndex;
                    isTerminalStart = true;
                }
            }
            else
            {
                x0 = leftvOut;
                x1 = rightIdx;

                if (ehOut.ProfileIndex > 0 && x0 >= 0)
                {
                    x0 = globalBoundVerts[x0].NextIndex;
                    isTerminalStart = true;
                }
            }

            // A missing corner, or a PrevIndex/NextIndex of -1, ends the walk here before anything
            // has been appended.
            if (x0 < 0 || x1 < 0)
                return false;

            bool hasVMeshBoundary = vmData.IsValid &&
                                    vmData.BoundaryRow != null &&
                                    vmData.BvToSectionIndex != null;
            int vmeshSegments = hasVMeshBoundary ? vmData.Segments : 1;

            // Maximum few steps in case of infinite loop protection
            int maxSteps = bevelVert.BoundVertCount + 2;

            // Add start BV mesh vertex if not the V corners
            int cWalk = x0;
            if (!isTerminalStart)
            {
                BoundVert bv = globalBoundVerts[x0];
                if (bv.MeshVertex.IsValid)
                    AddIfNotDuplicate(polygon, bv.MeshVertex);
            }

            int step = 0;
            while (cWalk != x1 && step < maxSteps)
            {
                step++;

                if (walkForward)
                {
                    // Crossing from V corner cWalk onto the boundary of a mesh edge
                    if (hasVMeshBoundary && vmData.BvToSectionIndex.TryGetValue(cWalk, out int section))
                    {
                        int colMin = isTerminalStart ? ehIn.ProfileIndex : 1;
                        isTerminalStart = false;

                        // If the outgoing edge's corner is on this boundary, limit to its ProfileIndex
                        int colMax = vmeshSegments;
                        // When this section belongs to the outgoing corner, it stops at
                        // ehOut.ProfileIndex. For example, with ProfileIndex 2, only columns 1 and
                        // 2 are added.
                        if (rightvOut == cWalk && ehOut.ProfileIndex > 0)
                        {
                            colMax = ehOut.ProfileIndex;
                        }

                        // A section number past the end of BoundaryRow adds nothing, but the walk
                        // still advances.
                        if (section < vmData.BoundaryRow.Length)
                        {
                            var boundaryRow = vmData.BoundaryRow[section];
                            for (int k = colMin; k <= colMax && k < boundaryRow.Length; k++)
                            {
                                if (boundaryRow[k].IsValid)
                                    AddIfNotDuplicate(polygon, boundaryRow[k]);
                            }
                        }
                    }
                    // Crossing from terminal VB corner onto VMESH
                    else
                    {
                        // With no VMesh section, the step to the next bound vert follows a
                        // terminal profile column when one joins the two mesh vertices. A terminal
                        // start enters that column at ProfileIndex instead of 1.
                        int transition = globalBoundVerts[cWalk].NextIndex;
                        bool handledTerminalProfile = false;
                        if (segments > 1 && terminalProfileColumns != null &&
                            transition >= 0 && transition < globalBoundVerts.Count)
                        {
                            var mcWalk = globalBoundVerts[cWalk].MeshVertex;
                            var mTransition = globalBoundVerts[transition].MeshVertex;
                            if (mcWalk.IsValid && mTransition.IsValid && mcWalk != mTransition)
                            {
                                handledTerminalProfile = WalkProfileColumnForward(
                                    terminalProfileColumns, segments,
                                    mcWalk, mTransition,
                                    isTerminalStart ? ehIn.ProfileIndex : 1,
                                    polygon);
                            }
                        }

                        // When no profile column matches, the step adds only the next bound vert's
                        // mesh vertex.
                        if (!handledTerminalProfile && transition >= 0 &&
                            transition < globalBoundVerts.Count)
                        {
                            var bv = globalBoundVerts[transition];
                            if (bv.MeshVertex.IsValid)
                                AddIfNotDuplicate(polygon, bv.MeshVertex);
                        }
                        isTerminalStart = false;
                    }

                    cWalk = globalBoundVerts[cWalk].NextIndex;
                }
                else
                {
                    // Going backward, the section is keyed by the previous bound vert rather than
                    // the current one.
                    int transition = globalBoundVerts[cWalk].PrevIndex;

                    if (hasVMeshBoundary && vmData.BvToSectionIndex.TryGetValue(
                            transition, out int section))
                    {
                        // Columns are read from high to low. Without a terminal start, 4 segments
                        // give 3,2,1,0, so the column at the other end is left out. A terminal
                        // start with ProfileIndex 2 gives 2,1,0.
                        int colMax = isTerminalStart
                            ? ehOut.ProfileIndex
                            : vmeshSegments - 1;
                        isTerminalStart = false;

                        // If the end corner is also on this boundary, limit to its ProfileIndex
                        int colMin = 0;
                        // When the previous bound vert is the end corner rightIdx, the read stops
                        // at ehIn.ProfileIndex instead of 0.
                        if (rightIdx >= 0 && transition == rightIdx && ehIn.ProfileIndex > 0)
                        {
                            colMin = ehIn.ProfileIndex;
                        }

                        if (section < vmData.BoundaryRow.Length)
                        {
                            var boundaryRow = vmData.BoundaryRow[section];
                            for (int k = colMax; k >= colMin && k >= 0; k--)
                            {
                                if (boundaryRow[k].IsValid)
                                    AddIfNotDuplicate(polygon, boundaryRow[k]);
                            }
                        }
                    }
                    else
                    {
                        bool handledTerminalProfile = false;
                        if (segments > 1 && terminalProfileColumns != null &&
                            transition >= 0 && transition < globalBoundVerts.Count)
                        {
                            var mcWalk = globalBoundVerts[cWalk].MeshVertex;
                            var mTransition = globalBoundVerts[transition].MeshVertex;
                            if (mcWalk.IsValid && mTransition.IsValid && mcWalk != mTransition)
                            {
                                // The start and end are swapped so that the column is matched from
                                // the transition's side. A kstart of segments-1 leaves out cWalk's
                                // own vertex at index segments.
                                handledTerminalProfile = WalkProfileColumnBackward(
                                    terminalProfileColumns, segments,
                                    mTransition, mcWalk,
                                    isTerminalStart ? ehOut.ProfileIndex : segments - 1,
                                    polygon);
                            }
                        }

                        if (!handledTerminalProfile && transition >= 0 &&
                            transition < globalBoundVerts.Count)
                        {
                            var bv = globalBoundVerts[transition];
                            if (bv.MeshVertex.IsValid)
                                AddIfNotDuplicate(polygon, bv.MeshVertex);
                        }
                        isTerminalStart = false;
                    }
                    cWalk = transition;
                }
            }

            // The corner counts as handled even if the step cap ended the loop before reaching x1.
            return true;
        }

        // ------------------------------------------------------------------ //
        //  Walk helpers
        // ------------------------------------------------------------------ //

        private static int FindEdgeHalfAtVertex(BevelVertex bv, List<EdgeHalf> edgeHalfs,
                                                int otherVertexIndex)
        {
            // Scans the bevel vertex's edge halves, which sit in one block from EdgeHalfStart, and
            // returns the first whose far vertex matches. It returns -1 when none matches or the
            // block runs past the list.
            for (int i = 0; i < bv.EdgeCount; i++)
            {
                int idx = bv.EdgeHalfStart + i;
                if (idx >= edgeHalfs.Count) break;
                if (edgeHalfs[idx].OtherVertex.Index == otherVertexIndex)
                    return idx;
            }
            return -1;
        }

        private static int CountEdgeHalfsBetween(int fromEhIdx, int toEhIdx,
                                                   List<EdgeHalf> edgeHalfs, bool forward)
        {
            int count = 0;
            int cur = fromEhIdx;
            // Safety guard: at most N steps before we know something is off
            int guard = edgeHalfs.Count;
            // Counts hops along NextIndex or PrevIndex, with at most edgeHalfs.Count steps. A link
            // out of range, or a target never reached, yields int.MaxValue.
            for (int g = 0; g < guard; g++)
            {
                if (cur == toEhIdx) return count;
                cur = forward ? edgeHalfs[cur].NextIndex : edgeHalfs[cur].PrevIndex;
                if (cur < 0 || cur >= edgeHalfs.Count) break;
                count++;
            }
            return int.MaxValue; // Unreachable - will lose tie-breaks  
        }

        /// <summary>
        /// Find global bound vert index for a given edge or vertex index, and side.
        /// Returns -1 if not found.
        /// </summary>
        private int FindBVIndex(int edgeIdx, VertexHandle vertex, int side,
            BevelVertex bevelVert, List<BoundVert> globalBoundVerts)
        {
            // Follows NextIndex from the bevel vertex's first bound vert for at most
            // BoundVertCount entries. It matches on both EdgeIndex and EdgeSide, and an
            // out-of-range link ends the search.
            int bvIdx = bevelVert.FirstBoundVertIndex;
            for (int k = 0; k < bevelVert.BoundVertCount; k++)
            {
                if (bvIdx < 0 || bvIdx >= globalBoundVerts.Count)
                    break;

                var bv = globalBoundVerts[bvIdx];
                if (bv.EdgeIndex == edgeIdx && bv.EdgeSide == side)
                    return bvIdx;
                else
                    bvIdx = bv.NextIndex;
            
            }
            return -1;
        }

        /// <summary>
        /// Count consecutive steps between two BV indices. Returns the number of
        /// NextIndex hops from fromIdx to toIdx, or Int.MaxValue if toIdx is not
        /// reachable (forward or backward from fromIdx).
        /// </summary>
        private int CountBVsBetween(int fromIdx, int toIdx,
            List<BoundVert> globalBoundVerts, BevelVertex bevelVert, bool forward)
        {
            int count = 0;
            int cur = fromIdx;
            // With BoundVertCount+1 iterations, distances from 0 to BoundVertCount can be
            // returned. For example, in a 4-ring walked forward from 1 to 3, the result is 2.
            for (int k = 0; k < bevelVert.BoundVertCount+1; k++)
            {
                if (cur == toIdx)
                    return count;
                cur = forward ? globalBoundVerts[cur].NextIndex : globalBoundVerts[cur].PrevIndex;
                count++;
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Skips invalid handles and suppresses only a repeat of the last entry. Repeats that are
        /// not adjacent stay in the list until RemoveNonConsecutiveDuplicates runs.
        /// </summary>
        private static void AddIfNotDuplicate(List<VertexHandle> polygon, VertexHandle vh)
        {
            if (!vh.IsValid) return;
            if (polygon.Count == 0 || polygon[polygon.Count - 1] != vh)
                polygon.Add(vh);
        }

        private static void RemoveNonConsecutiveDuplicates(List<VertexHandle> polygon)
        {
            // Duplicates are detected by vertex Index. Removing in place shifts the later entries,
            // so i advances only when an entry is kept.
            var seen = new HashSet<int>();
            for (int i = 0; i < polygon.Count; )
            {
                if (!seen.Add(polygon[i].Index))
                    polygon.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Walk a terminal Junction Vert profile column from
        /// start to end <i>forward</i> (kstart → segments), appending each
        /// mesh vertex to the polygon (skipping any duplicates).
        /// Returns true if a matching column was found.
        /// </summary>
        private static bool WalkProfileColumnForward(
            Dictionary<long, VertexHandle[]> terminalProfileColumns,
            int segments,
            VertexHandle startMv, VertexHandle endMv,
            int kstart,
            List<VertexHandle> polygon)
        {
            foreach (var (_, tpc) in terminalProfileColumns)
            {
                var tpcArr = tpc;
                if (tpcArr.Length != segments + 1) continue;

                // For example, with segments=3 and kstart=1, column [A,p,q,B] from A to B adds
                // p,q,B. The stored reverse [B,q,p,A] reads indices 2 to 0 and adds the same
                // p,q,B, so the start vertex itself is left out.
                if (tpcArr[0] == startMv && tpcArr[segments] == endMv)
                {
                    for (int k = kstart; k < tpcArr.Length; k++)
                    {
                        if (tpcArr[k].IsValid) AddIfNotDuplicate(polygon, tpcArr[k]);
                    }
                    return true;
                }
                else if (tpcArr[segments] == startMv && tpcArr[0] == endMv)
                {
                    // segments-kstart mirrors kstart onto the reversed storage, so the same
                    // profile position is the first one emitted.
                    for (int k = segments - kstart; k >= 0; k--)
                    {
                        if (tpcArr[k].IsValid) AddIfNotDuplicate(polygon, tpcArr[k]);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walk a terminal Junction Vert profile column from
        /// start to end <i>backward</i> (<c>kstart</c> → 0),
        /// appending each mesh vertex in decreasing index order.
        /// </summary>
        private static bool WalkProfileColumnBackward(
            Dictionary<long, VertexHandle[]> terminalProfileColumns,
            int segments,
            VertexHandle startMv, VertexHandle endMv,
            int kstart,
            List<VertexHandle> polygon)
        {
            foreach (var (_, tpc) in terminalProfileColumns)
            {
                var tpcArr = tpc;
                if (tpcArr.Length != segments + 1) continue;

                if (tpcArr[0] == startMv && tpcArr[segments] == endMv)
                {
                    // Emits from kstart down to index 0, ending at startMv. For example, with
                    // segments=3, kstart=2 and [S,p,q,E], the result is q,p,S.
                    for (int k = kstart; k >= 0; k--)
                    {
                        if (tpcArr[k].IsValid) AddIfNotDuplicate(polygon, tpcArr[k]);
                    }
                    return true;
                }
                else if (tpcArr[segments] == startMv && tpcArr[0] == endMv)
                {
                    // The reversed storage is read upward from segments-kstart. For [E,q,p,S],
                    // this gives q,p,S in the same order as the forward-stored case.
                    for (int k = segments - kstart; k < tpcArr.Length; k++)
                    {
                        if (tpcArr[k].IsValid) AddIfNotDuplicate(polygon, tpcArr[k]);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Angle-based ordering of polygon vertices around a bevel vertex's center.
        /// </summary>
        private static void SortVerticesByAngle(
            List<VertexHandle> verts, BevelVertex bv, HalfEdgeMesh mesh)
        {
            // The centroid is the mean of the positions, so the list must not be empty.
            Vector3 centroid = Vector3.zero;
            for (int i = 0; i < verts.Count; i++)
                centroid += mesh.GetVertex(verts[i]).Position;
            centroid /= verts.Count;

            var normal = mesh.GetVertex(bv.OriginalVertex).Normal;
            // A near-zero vertex normal is replaced by the direction from the centroid to the
            // bevel vertex's position.
            if (normal.sqrMagnitude < 1e-8f)
                normal = (bv.Position - centroid).normalized;

            // The world up axis is used as the reference unless the normal is almost parallel to
            // it, with |dot| of 0.99 or more. In that case the cross product would vanish, so the
            // right axis is used instead.
            Vector3 refAxis = Mathf.Abs(Vector3.Dot(normal, Vector3.up)) < 0.99f
                ? Vector3.up : Vector3.right;
            var axisX = Vector3.Cross(normal, refAxis).normalized;
            // axisX, axisY and normal form a right-handed basis, so each vertex becomes a 2D point
            // in the plane perpendicular to the normal.
            var axisY = Vector3.Cross(normal, axisX).normalized;

            // Sorts by Atan2 angle in ascending order, starting from -π and turning from axisX
            // toward axisY. The angles are recomputed on every comparison, and List.Sort does not
            // keep the order of vertices whose angles are equal.
            verts.Sort(delegate (VertexHandle vhA, VertexHandle vhB)
            {
                Vector3 a = mesh.GetVertex(vhA).Position - centroid;
                Vector3 b = mesh.GetVertex(vhB).Position - centroid;
                float angleA = Mathf.Atan2(Vector3.Dot(a, axisY), Vector3.Dot(a, axisX));
                float angleB = Mathf.Atan2(Vector3.Dot(b, axisY), Vector3.Dot(b, axisX));
                return angleA.CompareTo(angleB);
            });
        }
    }
}
