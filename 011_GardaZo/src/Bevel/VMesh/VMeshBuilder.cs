using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using GardaZo.Bevel.Profile;
using GardaZo.Bevel.UVSystem;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using GardaZo.Math;

namespace GardaZo.Bevel.VMesh
{
    /// <summary>
    /// Stateless static class. The only shared data is the constant below and the lists and mesh
    /// passed in, which several methods change: BoundVert entries are written back into the list,
    /// and new vertices are added to the mesh.
    /// </summary>
    public static class VMeshBuilder
    {
        /// <summary>
        /// Tolerance shared by several unrelated tests: the face-normal dot product in PipeTest,
        /// the cross-product lengths in MoveProfilePlane, the near-flat dihedral test in
        /// CreateProfileSampledColumn, and the minimum projected area in IsBadUvPoly.
        /// </summary>
        private const float BEVEL_EPSILON_BIG = 0.0001f;

        // ====================================================================
        // Basic Cycle Builder  (V-Mesh)
        // ====================================================================

        /// <summary>
        /// Build the V-Mesh for a single bevel vertex from the adjacent subdivided grid.
        /// Returns VMeshData: sections of the grid around the original vertex, with
        /// mesh vertices, quads, and boundary columns for the beveled edges.
        /// </summary>
        public static VMeshData Build(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            ProfileCurve profile,
            HalfEdgeMesh mesh,
            ProfileCurve? profileSeg2 = null,
            List<EdgeHalf>? edgeHalfs = null)
        {
            // Only junctions with at least two selected edges get a patch. Every other vertex gets
            // a result with IsValid false and no geometry.
            if (!bevelVertex.IsJunction || bevelVertex.SelectedEdgeCount < 2)
                return new VMeshData { IsValid = false };

            // The profile's segment count is the target resolution. BuildAdjVMesh subdivides or
            // interpolates its grid until the grid's Seg equals this value.
            int seg = profile.Segments;
            // BoundVertCount is only an upper bound on the ring length. The walk below can stop
            // early at an index that is out of range.
            int n = bevelVertex.BoundVertCount;

            // A ring of fewer than two vertices cannot form two sections, so no grid is attempted.
            if (n < 2)
                return new VMeshData { IsValid = false };

            // === Blender adj_vmesh path ===
            var adjGrid = BuildAdjVMesh(bevelVertex, boundVerts, bevelEdges, profile, seg, mesh, profileSeg2, edgeHalfs);
            // BuildAdjVMesh returns null when fewer than two ring vertices are reachable. That
            // failure is reported here as an invalid VMeshData.
            if (adjGrid == null)
                return new VMeshData { IsValid = false };

            // nseg is the grid's own Seg, which equals seg once BuildAdjVMesh has finished. ns2 is
            // the number of rows stored per section. odd marks the case where sections meet at a
            // centre polygon rather than at a single vertex.
            int nseg = adjGrid.Seg;
            int ns2 = adjGrid.Ns2;
            bool odd = adjGrid.Odd;

            // Collect boundary vert indices in ring order
            var ringBvIndices = new List<int>();
            // Walk the ring in NextIndex order. Entry i is the BoundVert that sits at corner (i,
            // 0, 0) of the grid. The walk stops after n steps, at an invalid index, or on
            // returning to the first BoundVert.
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < n; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                ringBvIndices.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }

            // Resolve mesh verts first
            adjGrid.MeshVerts = new VertexHandle[adjGrid.TotalSize];

            // Assign a mesh vertex to every canonical slot of each section: rows 0..ns2 and
            // columns 0..nseg.
            for (int i = 0; i < adjGrid.N; i++)
            {
                for (int j = 0; j <= ns2; j++)
                {
                    for (int k = 0; k <= nseg; k++)
                    {
                        // A non-canonical slot shares its vertex with a canonical slot in a
                        // neighbouring section. It is skipped here and filled afterwards by
                        // CopyEquivMeshVerts, so no position ever gets two vertices.
                        if (!adjGrid.IsCanon(i, j, k))
                        {
                            continue;
                        }

                        int idx = adjGrid.Index(i, j, k);
                        // Corner (i, 0, 0) is the ring BoundVert itself. Reusing its existing
                        // MeshVertex welds the patch to the surrounding bevel faces instead of
                        // creating a duplicate vertex at the same spot.
                        if (j == 0 && k == 0 && i < ringBvIndices.Count)
                        {
                            var bv = boundVerts[ringBvIndices[i]];
                            if (bv.MeshVertex.IsValid)
                            {
                                adjGrid.MeshVerts[idx] = bv.MeshVertex;
                                continue;
                            }
                        }

                        // Every canonical slot that did not reuse a boundary vertex adds exactly
                        // one new vertex at its grid position.
                        adjGrid.MeshVerts[idx] = mesh.AddVertex(adjGrid.Positions[idx]);
                    }
                }
            }

            // Copy mesh verts onto the equivalent (non-canonical) grid slots.
            adjGrid.CopyEquivMeshVerts();

            // Quads — tessellate equivalence-aware.
            var quadsList = new List<int[]>();
            // Tessellate each section into ns2 rows of quads. Corner indices go through
            // CanonIndex, so quads in different sections that touch a shared slot reference the
            // same index.
            for (int i = 0; i < adjGrid.N; i++)
            {
                for (int j = 0; j < ns2; j++)
                {
                    // For even grids each section covers an ns2 by ns2 block; for example ns2 = 2
                    // gives 4 quads per section. Odd grids add one more column, which reaches the
                    // middle column shared with the neighbouring section.
                    int kMax = ns2 + (odd ? 1 : 0);
                    for (int k = 0; k < kMax; k++)
                    {
                        // Corners are listed as (j,k), (j,k+1), (j+1,k+1), (j+1,k). Every quad
                        // therefore has the same winding, and GenerateFaces later flips them all
                        // together if that winding faces the wrong way.
                        quadsList.Add(new[] {
                            adjGrid.CanonIndex(i, j, k),
                            adjGrid.CanonIndex(i, j, k + 1),
                            adjGrid.CanonIndex(i, j + 1, k + 1),
                            adjGrid.CanonIndex(i, j + 1, k)
                        });
                    }
                }
            }
            // Center polygon (top of grid)
            if (odd)
            {
                // For odd grids the centre is an N-gon made from the (ns2, ns2) slot of each
                // section, one corner per section.
                var centerTriFan = new int[adjGrid.N];
                for (int i = 0; i < adjGrid.N; i++)
                {
                    centerTriFan[i] = adjGrid.CanonIndex(i, ns2, ns2);
                }
                quadsList.Add(centerTriFan);
            }

            // Copy into a jagged array for VMeshData.
            var quads = new int[quadsList.Count][];
            for (int i = 0; i < quadsList.Count; i++) quads[i] = quadsList[i];

            // Ring -> boundary vertex mapping
            var bvToSection = new Dictionary<int, int>();
            // Map from BoundVert index to section number. Consumers use it to find which section a
            // boundary vertex starts.
            for (int i = 0; i < ringBvIndices.Count; i++)
            {
                bvToSection[ringBvIndices[i]] = i;
            }

            // Boundary row — single row at j==0, columns 0..segments (used as fallback only)
            var boundaryRow = new VertexHandle[adjGrid.N][];
            // Row 0 of each section, columns 0..seg. GenerateFaces reads BoundaryRow[0] to decide
            // face orientation and BoundaryRow[i][Segments/2] to build the odd centre polygon.
            for (int i = 0; i < adjGrid.N; i++)
            {
                boundaryRow[i] = new VertexHandle[seg + 1];
                for (int k = 0; k <= seg; k++)
                {
                    boundaryRow[i][k] = adjGrid.MeshVerts[adjGrid.CanonIndex(i, 0, k)];
                }
            }

            // CenterVertexIndex is the canonical (0, ns2, ns2) slot even for even grids, where
            // that slot is the single shared centre vertex.
            var result = new VMeshData
            {
                RingCount = adjGrid.N,
                Segments = seg,
                Positions = adjGrid.Positions,
                MeshVertices = adjGrid.MeshVerts,
                ColumnsPerSection = seg + 1,
                CenterVertexIndex = adjGrid.CanonIndex(0, ns2, ns2),
                Quads = quads,
                BvToSectionIndex = bvToSection,
                BoundaryRow = boundaryRow,
                IsValid = true
            };

            // Populate edge/gap boundary columns from 3D grid for multi-segment corners
            var edgePairs = IdentifyEdgePairs(CollectBoundaryRing(bevelVertex, boundVerts), boundVerts, bevelVertex);
            // Edge and gap columns are only built for two or more segments. With fewer segments
            // these dictionaries are not assigned here.
            if (seg >= 2)
            {
                result.EdgeBoundaryColumns = new Dictionary<int, VertexHandle[]>();
                // Find the section that starts at the pair's left BoundVert. A match by shared
                // mesh vertex is also accepted, because IdentifyEdgePairs may name a BoundVert
                // outside the ring that shares a vertex with a ring member.
                foreach (var ep in edgePairs)
                {
                    // Find the ring index for this boundary vertex
                    int ringIdx = -1;
                    for (int r = 0; r < ringBvIndices.Count; r++)
                    {
                        if (ringBvIndices[r] == ep.LeftBvIndex ||
                            (boundVerts[ringBvIndices[r]].MeshVertex.IsValid &&
                             boundVerts[ep.LeftBvIndex].MeshVertex.IsValid &&
                             boundVerts[ringBvIndices[r]].MeshVertex == boundVerts[ep.LeftBvIndex].MeshVertex))
                        {
                            ringIdx = r;
                            break;
                        }
                    }
                    if (ringIdx >= 0)
                    {
                        // Extract the boundary column of this section
                        var col = new VertexHandle[seg + 1];
                        // The edge column is row 0 of the matched section, columns 0..seg, in grid
                        // order.
                        for (int k = 0; k <= seg; k++)
                        {
                            col[k] = adjGrid.MeshVerts[adjGrid.CanonIndex(ringIdx, 0, k)];
                        }
                        result.EdgeBoundaryColumns[ep.EdgeIndex] = col;
                    }
                }
                // Fill in missing edge columns from the boundary rows
                if (result.EdgeBoundaryColumns.Count < bevelVertex.SelectedEdgeCount)
                {
                    for (int r = 0; r < ringBvIndices.Count; r++)
                    {
                        var bv = boundVerts[ringBvIndices[r]];
                        if (bv.EdgeIndex >= 0 && !result.EdgeBoundaryColumns.ContainsKey(bv.EdgeIndex))
                        {
                            result.EdgeBoundaryColumns[bv.EdgeIndex] = boundaryRow[r];
                        }
                    }
                }
                // Gap columns are keyed by EdgeKey of the two endpoint vertex indices, so the key
                // does not depend on which endpoint comes first.
                result.GapBoundaryColumns = new Dictionary<long, VertexHandle[]>();
                // Section of each pair's left BoundVert, found with the same matching rule as
                // above; -1 when no section matches.
                int[] leftRingByPair = new int[edgePairs.Count];
                for (int p = 0; p < edgePairs.Count; p++)
                {
                    leftRingByPair[p] = -1;
                    for (int r = 0; r < ringBvIndices.Count; r++)
                    {
                        if (ringBvIndices[r] == edgePairs[p].LeftBvIndex ||
                            (boundVerts[ringBvIndices[r]].MeshVertex.IsValid &&
                             boundVerts[edgePairs[p].LeftBvIndex].MeshVertex.IsValid &&
                             boundVerts[ringBvIndices[r]].MeshVertex == boundVerts[edgePairs[p].LeftBvIndex].MeshVertex))
                        {
                            leftRingByPair[p] = r;
                            break;
                        }
                    }
                }
                // A gap runs from pair p's right BoundVert to pair p+1's left BoundVert, wrapping
                // at the end of the list. With a single pair, pNext equals p and the gap joins
                // that pair's own right and left ends.
                for (int p = 0; p < edgePairs.Count; p++)
                {
                    var ep1 = edgePairs[p];
                    int pNext = (p + 1) % edgePairs.Count;
                    var ep2 = edgePairs[pNext];
                    var vL = boundVerts[ep1.RightBvIndex].MeshVertex;
                    var vR = boundVerts[ep2.LeftBvIndex].MeshVertex;
                    if (vL.IsValid && vR.IsValid)
                    {
                        // Both sides resolve to the same vertex, so the gap collapses to one
                        // handle.
                        if (vL == vR)
                        {
                            result.GapBoundaryColumns[EdgeKey(vL.Index, vR.Index)] = new[] { vL };
                        }
                        else
                        {
                            int ringL = leftRingByPair[p];
                            int ringR = leftRingByPair[pNext];
                            // If either pair has no section, nothing is known between the
                            // endpoints, so only the two endpoints are stored.
                            if (ringL < 0 || ringR < 0)
                            {
                                result.GapBoundaryColumns[EdgeKey(vL.Index, vR.Index)] = new[] { vL, vR };
                            }
                            else
                            {
                                var gapColumn = new List<VertexHandle>();
                                // Walk the sections strictly between ringL and ringR, appending
                                // each one's row 0, then finish with ringR's corner. Consecutive
                                // duplicates are skipped. Example: N = 4, ringL = 0, ringR = 2
                                // gives section 1's row then section 2's corner. With ringR =
                                // ringL + 1, only ringR's corner is added.
                                int ring = (ringL + 1) % adjGrid.N;
                                while (true)
                                {
                                    if (ring == ringR)
                                    {
                                        var vBoundary = adjGrid.MeshVerts[adjGrid.CanonIndex(ring, 0, 0)];
                                        if (vBoundary.IsValid && (gapColumn.Count == 0 || gapColumn[gapColumn.Count - 1] != vBoundary))
                                            gapColumn.Add(vBoundary);
                                        break; // Approaching next section
                                    }
                                    
                                    for (int theta = 0; theta <= nseg; theta++)
                                    {
                                        var v3d = adjGrid.MeshVerts[adjGrid.CanonIndex(ring, 0, theta)];
                                        if (v3d.IsValid && (gapColumn.Count == 0 || gapColumn[gapColumn.Count - 1] != v3d))
                                            gapColumn.Add(v3d);
                                    }
                                    
                                    ring = (ring + 1) % adjGrid.N;

                                    // Safety break if it somehow goes full circle
                                    if (gapColumn.Count > adjGrid.N * (nseg + 1)) break;
                                }
                                
                                // The collected handles become the gap column, in ring order from
                                // the left pair toward the right pair.
                                result.GapBoundaryColumns[EdgeKey(vL.Index, vR.Index)] = gapColumn.ToArray();
                            }
                        }
                    }
                }
            }
            // result carries the grid arrays, quads and, when seg is at least 2, the boundary
            // columns.
            return result;
        }

        // ====================================================================
        // Pipe Corner: detect colinear parallel edges
        // ====================================================================

        public static int PipeTest(
            BevelVertex bv,
            List<BoundVert> boundVerts,
            List<EdgeHalf> edgeHalfs,
            HalfEdgeMesh mesh)
        {
            // Pipe detection is only attempted for 3 or 4 boundary vertices with 3 or 4 selected
            // edges; anything else returns -1.
            int n = bv.BoundVertCount;
            if (n < 3 || n > 4 || bv.SelectedEdgeCount < 3 || bv.SelectedEdgeCount > 4)
                return -1;

            Vector3 co = bv.Position;
            // Look for three consecutive BoundVerts that all lie on beveled edge halves, meaning
            // each has EbevIndex set.
            int curBv = bv.FirstBoundVertIndex;

            for (int i = 0; i < n; i++)
            {
                var vright = boundVerts[curBv];
                int vnextIdx = vright.NextIndex;
                // A BoundVert without a successor cannot start a run of three, so the loop moves
                // to the next one.
                if (vnextIdx < 0) { curBv = boundVerts[curBv].NextIndex; continue; }
                var vnext = boundVerts[vnextIdx];

                int vnextnextIdx = vnext.NextIndex;
                if (vnextnextIdx < 0) { curBv = boundVerts[curBv].NextIndex; continue; }
                var vnextnext = boundVerts[vnextnextIdx];

                // All three in the run must be bevel BoundVerts; the first and third supply the
                // two edges being compared.
                if (vright.EbevIndex >= 0 && vnext.EbevIndex >= 0 && vnextnext.EbevIndex >= 0)
                {
                    // e1 belongs to the first BoundVert and e2 to the third. The test asks whether
                    // the edge arriving from e1's far vertex carries straight on out along e2.
                    var e1 = edgeHalfs[vright.EbevIndex];
                    var e2 = edgeHalfs[vnextnext.EbevIndex];

                    Vector3 vo = mesh.GetVertex(e1.OtherVertex).Position;
                    Vector3 vn = mesh.GetVertex(e2.OtherVertex).Position;

                    // dir1 points from e1's far end toward the vertex, and dir3 points from the
                    // vertex toward e2's far end. For collinear edges both point the same way, so
                    // the angle between them is near zero.
                    Vector3 dir1 = (co - vo).normalized;
                    Vector3 dir3 = (vn - co).normalized;

                    // Check if parallel
                    if (GeometryMath.AngleBetween(dir1, dir3) < 0.03491f) // about 2 degrees in radians
                    {
                        bool accept = true;
                        // The through direction must also lie in the plane of every face next to
                        // the vertex: its dot product with each Fnext normal has to stay within
                        // BEVEL_EPSILON_BIG of zero. The vertex's edge halves are read as a
                        // contiguous block starting at EdgeHalfStart.
                        if (bv.EdgeHalfStart >= 0)
                        {
                            for (int j = 0; j < bv.EdgeCount; j++)
                            {
                                int eidx = bv.EdgeHalfStart + j;
                                if (eidx >= edgeHalfs.Count) break;
                                var ee = edgeHalfs[eidx];
                                if (ee.Fnext.IsValid)
                                {
                                    var fFn = mesh.GetFace(ee.Fnext).Normal;
                                    if (Mathf.Abs(Vector3.Dot(dir1, fFn)) > BEVEL_EPSILON_BIG)
                                    {
                                        accept = false;
                                        break;
                                    }
                                }
                            }
                        }

                        // Returns the first BoundVert of the accepted run. BuildPipeAdjVMesh takes
                        // it as vpipeBvIdx and treats the BoundVert two steps later as the other
                        // end of the pipe.
                        if (accept) return curBv;
                    }
                }
                
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bv.FirstBoundVertIndex) break;
            }
            // No run passed the collinear and coplanar tests.
            return -1;
        }

        /// <summary>
        /// Moves co onto the pipe's cross-section. The three profile points are projected into the
        /// plane through co that is perpendicular to the beveled edge, co is mapped into
        /// unit-square space, snapped onto a superellipsoid using ProfileSuperR, and mapped back to
        /// world space.
        /// </summary>
        public static Vector3 SnapToPipeProfile(BoundVert vpipe, List<EdgeHalf> edgeHalfs, HalfEdgeMesh mesh, bool midline, Vector3 co)
        {
            Vector3 A = vpipe.ProfileStart;
            Vector3 B = vpipe.ProfileEnd;
            Vector3 C = vpipe.ProfileMiddle;

            // If the profile start and end coincide, there is no cross-section to snap to, so
            // every point collapses to that start point.
            if (Vector3.Distance(A, B) < 1e-6f)
                return A;

            var hE = edgeHalfs[vpipe.EbevIndex];
            var startVert = mesh.GetHalfEdge(hE.HalfEdge).Origin;
            var endVert = mesh.GetDestination(hE.HalfEdge);
            // The direction of the beveled edge is used as the plane normal, which makes the
            // section plane through co perpendicular to the pipe's axis.
            Vector3 nv_hat = (mesh.GetVertex(startVert).Position - mesh.GetVertex(endVert).Position).normalized;

            // Project start, end and middle into that plane so that all three share the plane of
            // co.
            Vector3 A1 = GeometryMath.ClosestToPlane(A, co, nv_hat);
            Vector3 B1 = GeometryMath.ClosestToPlane(B, co, nv_hat);
            Vector3 C1 = GeometryMath.ClosestToPlane(C, co, nv_hat);

            // MakeUnitSquareMap receives start, middle, end in that order. Its matrix maps unit
            // space to the profile, so the inverse brings co into unit space.
            if (GeometryMath.MakeUnitSquareMap(A1, C1, B1, out var mat))
            {
                var matinv = mat.inverse;
                // A singular inverse cannot map back, so the code falls through to the
                // straight-segment result.
                if (matinv.determinant != 0f)
                {
                    Vector3 pAdj = matinv.MultiplyPoint3x4(co);
                    // The snap happens in unit space, where the superellipsoid shape is defined by
                    // ProfileSuperR; midline is passed through to SnapToSuperellipsoid.
                    pAdj = GeometryMath.SnapToSuperellipsoid(pAdj, vpipe.ProfileSuperR, midline);
                    return mat.MultiplyPoint3x4(pAdj);
                }
            }
            // Fallback when the map fails: the nearest point on the projected chord from start to
            // end.
            return GeometryMath.ClosestToLineSegment(co, A1, B1);
        }

        /// <summary>
        /// Builds the standard adjacent grid, moves the canonical vertices in the lower-left
        /// quarter of each section (rows 1..halfSeg, columns 0..halfSeg) onto the pipe
        /// cross-section, then creates vertices and quads through BuildVMeshDataFromGrid.
        /// </summary>
        public static VMeshData BuildPipeAdjVMesh(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            List<EdgeHalf> edgeHalfs,
            ProfileCurve profile,
            int vpipeBvIdx,
            HalfEdgeMesh mesh,
            ProfileCurve? profileSeg2 = null)
        {
            int seg = profile.Segments;
            int n = bevelVertex.BoundVertCount;

            // edgeHalfs is passed so that miter section arcs can be used when building the grid.
            var adjGrid = BuildAdjVMesh(bevelVertex, boundVerts, bevelEdges, profile, seg, mesh, profileSeg2, edgeHalfs);
            if (adjGrid == null)
                return new VMeshData { IsValid = false };

            int nseg = adjGrid.Seg;
            // Integer half of the grid resolution; for example nseg = 4 or 5 both give 2.
            int halfSeg = nseg / 2;

            // Ring order, used to turn BoundVert indices into section numbers.
            var bvPositions = new List<int>();
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i=0; i<n; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                bvPositions.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }

            int vpipePos = -1;
            // The BoundVert two steps after vpipe, that is, the third BoundVert of the run
            // PipeTest accepted.
            int vbm1Idx = boundVerts[boundVerts[vpipeBvIdx].NextIndex].NextIndex;
            int vbm1Pos = -1;

            for (int i=0; i < bvPositions.Count; i++)
            {
                if (bvPositions[i] == vpipeBvIdx) vpipePos = i;
                if (bvPositions[i] == vbm1Idx) vbm1Pos = i;
            }

            // If either end of the pipe is not on the walked ring, the plain Build path is used
            // instead. It receives neither profileSeg2 nor edgeHalfs, so it uses profile for both
            // curves and no miter arcs.
            if (vpipePos < 0 || vbm1Pos < 0)
            {
                // Fallback to original basic cycle
                return Build(bevelVertex, boundVerts, bevelEdges, profile, mesh);
            }

            // vpipe's profile frame is used for snapping every section.
            var vpipe = boundVerts[vpipeBvIdx];
            bool evenCorner = false;
            bool oddSeg = (nseg % 2 == 0);

            // Snap to pipe
            for (int i = 0; i < n; i++)
            {
                // Row 0, the boundary, is never moved; only rows 1..halfSeg are adjusted.
                for (int j = 1; j <= halfSeg; j++)
                {
                    for (int k = 0; k <= halfSeg; k++)
                    {
                        if (adjGrid.IsCanon(i, j, k))
                        {
                            int cur = adjGrid.Index(i, j, k);
                            if (evenCorner)
                            {
                                Vector3 a, b;
                                float frac;
                                if (i == vpipePos || i == vbm1Pos)
                                {
                                    if (n == 3 && i == vpipePos)
                                    {
                                        int l = Mathf.Max(j, k);
                                        a = adjGrid.Positions[adjGrid.Index(i, l, 0)];
                                        b = adjGrid.Positions[adjGrid.Index(i, 0, l)];
                                        frac = k < j ? (float)Mathf.Min(j, k) / (2f * l) : (2f * l - j) / (2f * l);
                                    }
                                    else
                                    {
                                        a = adjGrid.Positions[adjGrid.Index(i, 0, k)];
                                        b = adjGrid.Positions[adjGrid.Index(i == vpipePos ? vbm1Pos : vpipePos, 0, nseg - k)];
                                        frac = (float)j / nseg;
                                    }
                                }
                                else
                                {
                                    a = adjGrid.Positions[adjGrid.Index(i, j, 0)];
                                    b = adjGrid.Positions[adjGrid.Index(i, j, nseg)];
                                    frac = (float)k / nseg;
                                }
                                adjGrid.Positions[cur] = Vector3.Lerp(a, b, frac);
                            }
                            else
                            {
                                // oddSeg is true when nseg is even. midline is set only at column
                                // halfSeg, and only for section 0's row halfSeg or for either pipe
                                // section.
                                bool midline = oddSeg && k == halfSeg && ((i == 0 && j == halfSeg) || i == vpipePos || i == vbm1Pos);
                                // Each canonical vertex in the range is replaced by its projection
                                // onto vpipe's cross-section.
                                adjGrid.Positions[cur] = SnapToPipeProfile(vpipe, edgeHalfs, mesh, midline, adjGrid.Positions[cur]);
                            }
                        }
                    }
                }
            }

            // Copy the snapped canonical positions to their equivalent slots before any mesh
            // vertices are created from them.
            adjGrid.CopyEquivVerts();
            // BuildVMeshDataFromGrid creates the vertices, quads and boundary columns from the
            // adjusted grid.
            return BuildVMeshDataFromGrid(bevelVertex, boundVerts, bevelEdges, profile, adjGrid, mesh);
        }

        /// <summary>
        /// Fills the profile frame of every BoundVert on the vertex's ring: start, end, middle,
        /// plane, projection direction, sampled ProfCo and super-ellipse exponent. Each modified
        /// entry is stored back into boundVerts, where MoveProfilePlane, SnapToPipeProfile,
        /// BuildCutoff and the section-arc code read it.
        /// </summary>
        public static void PopulateProfileFields(
            BevelVertex bv,
            List<BoundVert> boundVerts,
            List<EdgeHalf> edgeHalfs,
            float profileSuperR,
            HalfEdgeMesh? mesh = null,
            ProfileCurve? profile = null,
            ProfileCurve? miterProfile = null)
        {
            // Same bounded ring walk as the builders.
            int curBv = bv.FirstBoundVertIndex;
            for (int i = 0; i < bv.BoundVertCount; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                var bndv = boundVerts[curBv];

                // A BoundVert on a beveled edge gets a profile that runs from its own position to
                // its successor's position.
                if (bndv.EbevIndex >= 0)
                {
                    var hEdge = edgeHalfs[bndv.EbevIndex];
                    bndv.ProfileStart = bndv.Position;
                    var nextBv = boundVerts[bndv.NextIndex];
                    bndv.ProfileEnd = nextBv.Position;

                    Vector3 projDir = Vector3.zero;
                    Vector3 cV1co = Vector3.zero, 
                            cV2co = Vector3.zero;

                    // With a mesh available, ProjDir is the unit direction of the beveled edge,
                    // from its origin toward its destination.
                    if (mesh != null)
                    {
                        cV1co = mesh.GetVertex(mesh.GetHalfEdge(hEdge.HalfEdge).Origin).Position;
                        cV2co = mesh.GetVertex(mesh.GetDestination(hEdge.HalfEdge)).Position;
                        projDir = (cV2co - cV1co).normalized;
                        bndv.ProjDir = projDir;
                    }
                    
                    if (mesh != null)
                    {
                        // The profile middle comes from ProjectToEdge of the edge line onto the
                        // start-end chord. Without a mesh, the chord midpoint is used.
                        bndv.ProfileMiddle = GeometryMath.ProjectToEdge(cV1co, cV2co, bndv.ProfileStart, bndv.ProfileEnd);
                    }
                    else 
                    {
                        bndv.ProfileMiddle = (bndv.ProfileStart + bndv.ProfileEnd) * 0.5f;
                    }

                    bool falsePE = false;

                    // When start, middle and end form a proper triangle, the cross product of the
                    // two directions toward the middle gives the profile plane normal, anchored at
                    // the profile start.
                    Vector3 dir1 = (bndv.ProfileMiddle - bndv.ProfileStart).normalized;
                    Vector3 dir2 = (bndv.ProfileMiddle - bndv.ProfileEnd).normalized;
                    Vector3 cross = Vector3.Cross(dir1, dir2);

                    if (cross.sqrMagnitude > 1e-12f && !GeometryMath.NearlyParallel(dir1, dir2))
                    {
                        bndv.PlaneNo = cross.normalized;
                        bndv.PlaneCo = bndv.ProfileStart;
                    }
                    else
                    {
                        // False PE or Parallel
                        bndv.ProfileMiddle = bv.Position;

                        if (hEdge.PrevIndex >= 0 && hEdge.NextIndex >= 0 && 
                            edgeHalfs[hEdge.PrevIndex].IsBev && edgeHalfs[hEdge.NextIndex].IsBev &&
                            bv.SelectedEdgeCount >= 3 && mesh != null)
                        {
                            var hPrev = edgeHalfs[hEdge.PrevIndex];
                            var hNext = edgeHalfs[hEdge.NextIndex];

                            Vector3 t_candidate = (mesh.GetVertex(hPrev.OtherVertex).Position - bv.Position).normalized;
                            Vector3 t2_candidate = (mesh.GetVertex(hNext.OtherVertex).Position - bv.Position).normalized;

                            // Parallel neighbour directions give no usable intersection, so the
                            // chord midpoint is used and the profile is marked flat.
                            if (GeometryMath.NearlyParallel(t_candidate, t2_candidate))
                            {
                                bndv.ProfileMiddle = (bndv.ProfileStart + bndv.ProfileEnd) * 0.5f;
                                falsePE = true;
                            }
                            else
                            {
                                Vector3 point1 = bndv.ProfileStart + t_candidate;
                                Vector3 point2 = bndv.ProfileEnd + t2_candidate;
                                
                                // IsectLineLine returns 0 when the lines do not meet. Otherwise
                                // mid is a point on the two lines.
                                if (Math.GeometryMath.IsectLineLine(bndv.ProfileStart, point1, bndv.ProfileEnd, point2, out Vector3 mid, out _) != 0)
                                {
                                    bndv.ProfileMiddle = mid;
                                }
                                else
                                {
                                    bndv.ProfileMiddle = (bndv.ProfileStart + bndv.ProfileEnd) * 0.5f;
                                    falsePE = true;
                                }
                            }
                        }

                        // Recheck with the new middle. A valid plane is anchored at the vertex
                        // position, and ProjDir follows the plane normal.
                        dir1 = (bndv.ProfileMiddle - bndv.ProfileStart).normalized;
                        dir2 = (bndv.ProfileMiddle - bndv.ProfileEnd).normalized;
                        cross = Vector3.Cross(dir1, dir2);

                        if (cross.sqrMagnitude > 1e-12f && !GeometryMath.NearlyParallel(dir1, dir2))
                        {
                            bndv.PlaneNo = cross.normalized;
                            bndv.PlaneCo = bv.Position;
                            bndv.ProjDir = bndv.PlaneNo;
                        }
                        else
                        {
                            falsePE = true;
                        }

                        // A flat profile gets the chord midpoint and a zeroed plane and projection
                        // direction, so later code treats it as a straight line.
                        if (falsePE)
                        {
                            bndv.ProfileMiddle = (bndv.ProfileStart + bndv.ProfileEnd) * 0.5f;
                            bndv.PlaneNo = Vector3.zero;
                            bndv.PlaneCo = Vector3.zero;
                            bndv.ProjDir = Vector3.zero;
                            bndv.ProfileSuperR = 1f;
                        }
                    }

                    ProfileCurve? prof;
                    // Arc-start and patch-start BoundVerts use the miter profile when one is
                    // given; all others use the main profile.
                    if (miterProfile != null && (bndv.IsArcStart || bndv.IsPatchStart))
                        prof = miterProfile;
                    else
                        prof = profile;

                    // Sampling only runs when a profile with at least one segment was supplied;
                    // otherwise ProfCo is left as it was.
                    if (prof != null && prof.HasValue && prof.Value.Segments > 0)
                    {
                        ProfileCurve p = prof.Value;
                        Matrix4x4 mat;
                        // With a plane or projection direction and a working unit-square map, the
                        // profile curve is sampled at s/ns for s = 0..ns and handed to
                        // CalculateProfileSegments, which produces ProfCo in world space.
                        if ((bndv.ProjDir.sqrMagnitude > 1e-12f || bndv.PlaneNo.sqrMagnitude > 1e-12f) && GeometryMath.MakeUnitSquareMap(bndv.ProfileStart, bndv.ProfileMiddle, bndv.ProfileEnd, out mat))
                        {
                            int ns = p.Segments;
                            float[] profX = new float[ns + 1];
                            float[] profY = new float[ns + 1];
                            for (int s = 0; s <= ns; s++)
                            {
                                var pt = p.Evaluate((float)s / ns);
                                profX[s] = pt.x;
                                profY[s] = pt.y;
                            }
                            
                            bndv.ProfCo = GeometryMath.CalculateProfileSegments(
                                bndv.ProfileStart, bndv.ProfileEnd, bndv.ProjDir, 
                                bndv.PlaneCo, bndv.PlaneNo, mat, true, bndv.IsProfileStart, 
                                ns, profX, profY);
                        }
                        else
                        {
                            // Without a usable frame, ProfCo holds ns + 1 evenly spaced points on
                            // the chord; for example ns = 4 samples at 0, 0.25, 0.5, 0.75 and 1.
                            int ns = p.Segments;
                            bndv.ProfCo = new Vector3[ns + 1];
                            for (int s = 0; s <= ns; s++)
                                bndv.ProfCo[s] = Vector3.Lerp(bndv.ProfileStart, bndv.ProfileEnd, (float)s / ns);
                        }
                    }
                }
                else if (bndv.IsArcStart)
                {
                    // An arc start that is not on a beveled edge spans to its successor with no
                    // plane or projection direction. ProfCo is left unchanged.
                    bndv.ProfileStart = bndv.Position;
                    bndv.ProfileEnd = boundVerts[bndv.NextIndex].Position;
                    bndv.ProfileSuperR = 2f;
                    bndv.ProjDir = Vector3.zero;
                    bndv.PlaneNo = Vector3.zero;
                    bndv.PlaneCo = Vector3.zero;
                }
                else
                {
                    // Every other BoundVert gets a zero-length profile at its own position.
                    bndv.ProfileStart = bndv.Position;
                    bndv.ProfileEnd = bndv.Position;
                    bndv.ProjDir = Vector3.zero;
                    bndv.PlaneNo = Vector3.zero;
                    bndv.PlaneCo = Vector3.zero;
                }

                // Every visited BoundVert ends with the passed profileSuperR as its exponent.
                bndv.ProfileSuperR = profileSuperR;
                // The modified entry is stored back into the list.
                boundVerts[curBv] = bndv;

                // Advance along the ring; the loop ends after BoundVertCount steps or on returning
                // to the first BoundVert.
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bv.FirstBoundVertIndex) break;
            }
        }

        /// <summary>
        /// Builds the grid for an outward square profile directly, without subdivision. Each
        /// section gets an arc point from miter-line intersections, straight runs lead from the
        /// boundary and from the arc point toward the vertex, and interior points come from
        /// intersecting those runs.
        /// </summary>
        public static VMeshData BuildSquareOutAdjVMesh(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            List<EdgeHalf> edgeHalfs,
            ProfileCurve profile,
            HalfEdgeMesh mesh)
        {
            int n = bevelVertex.BoundVertCount;
            int seg = profile.Segments;
            // halfseg is the number of steps from the boundary to the centre. For example seg = 4
            // gives halfseg = 2 and invHalfseg = 0.5.
            int halfseg = seg / 2;
            float invHalfseg = 1f / halfseg;

            var sortedBv = new List<int>();
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < n; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                sortedBv.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }
            // n becomes the length actually walked; fewer than three sections cannot form this
            // corner.
            n = sortedBv.Count;
            if (n < 3)
                return new VMeshData { IsValid = false };

            // A fresh grid sized for n sections at the full segment count.
            var grid = new VMeshGrid(n, seg);

            Vector3 coOrigV = bevelVertex.Position;

            // Boundary ring positions
            for (int i = 0; i < n; i++)
            {
                var bv = boundVerts[sortedBv[i]];
                // Corner (i, 0, 0) of each section is its BoundVert's position.
                grid.Positions[grid.Index(i, 0, 0)] = bv.Position;
            }

            // FIRST: Compute each section's arc point from miter geometry, then compute subdivision vertices.
            var sectionArc = new Vector3[n, halfseg + 1];
            // Records whether sectionArc[i, 0] has been set yet, so later candidates can be
            // compared against it.
            var arcValid = new bool[n];

            for (int i = 0; i < n; i++)
            {
                var bv = boundVerts[sortedBv[i]];

                // For an arc start, the arc point is the BoundVert's ProfileMiddle.
                if (bv.IsArcStart)
                {
                    // Arc start: profileMiddle is the arc endpoint
                    sectionArc[i, 0] = bv.ProfileMiddle;
                    arcValid[i] = true;
                }
                else if (bv.IsPatchStart)
                {
                    // Mid of BoundVert and successor
                    var bvNext = boundVerts[bv.NextIndex];
                    // For a patch start, the arc point is the midpoint between the BoundVert and
                    // its successor.
                    sectionArc[i, 0] = (bv.Position + bvNext.Position) * 0.5f;
                    arcValid[i] = true;
                }
                else if (bv.EbevIndex >= 0)
                {
                    // Regular boundary vert — intersect miter lines of adjacent E1/E2
                    var heBev = edgeHalfs[bv.EbevIndex];
                    // A regular bevel BoundVert uses its first and last edge halves. Their far
                    // vertices give the directions from the original vertex along the two
                    // neighbouring edges.
                    int efirst = bv.EfirstIndex;
                    int elast = bv.ElastIndex;
                    if (efirst >= 0 && elast >= 0)
                    {
                        var eb1 = edgeHalfs[efirst];
                        var eb2 = edgeHalfs[elast];
                        Vector3 dir1 = mesh.GetVertex(eb1.OtherVertex).Position - coOrigV;
                        Vector3 dir2 = mesh.GetVertex(eb2.OtherVertex).Position - coOrigV;

                        // t_next and t_next_next are second points on lines through bv parallel to
                        // the first and last edge, used as line ends in the intersections below.
                        Vector3 t_next = bv.Position + dir1;
                        Vector3 t_next_next = bv.Position + dir2;

                        // The second candidate belongs to the previous section, wrapping from 0 to
                        // n - 1.
                        int n_idx = i == 0 ? n - 1 : i - 1;

                        Vector3 coOrigV_pt = bevelVertex.Position;
                        Vector3 nextVertPos = mesh.GetVertex(eb2.OtherVertex).Position;
                        // The line from the vertex toward eb2's far end, intersected with the line
                        // through bv parallel to eb1, gives this section's candidate. If a point
                        // is already set, the candidate closer to the original vertex is kept.
                        if (GeometryMath.IsectLineLine(
                                coOrigV_pt, nextVertPos,
                                bv.Position, t_next, out Vector3 result, out _) != 0)
                        {
                            if (arcValid[i])
                            {
                                if (Vector3.Distance(result, coOrigV) < Vector3.Distance(sectionArc[i, 0], coOrigV))
                                    sectionArc[i, 0] = result;
                            }
                            else
                            {
                                sectionArc[i, 0] = result;
                                arcValid[i] = true;
                            }
                        }

                        Vector3 coOrigV_pt2 = bevelVertex.Position;
                        Vector3 prevVertPos = mesh.GetVertex(eb1.OtherVertex).Position;
                        // The mirror construction, the vertex-to-eb1 line against the line through
                        // bv parallel to eb2, gives a candidate for the previous section, again
                        // keeping the one closer to the vertex.
                        if (GeometryMath.IsectLineLine(
                                coOrigV_pt2, prevVertPos,
                                bv.Position, t_next_next, out Vector3 result_n, out _) != 0)
                        {
                            if (arcValid[n_idx])
                            {
                                if (Vector3.Distance(result_n, coOrigV) < Vector3.Distance(sectionArc[n_idx, 0], coOrigV))
                                    sectionArc[n_idx, 0] = result_n;
                            }
                            else
                            {
                                sectionArc[n_idx, 0] = result_n;
                                arcValid[n_idx] = true;
                            }
                        }
                    }
                }
            }

            // Fill invalid arcs with edge midpoints
            for (int i = 0; i < n; i++)
            {
                // Any section still without an arc point uses the midpoint between its BoundVert
                // and the next ring BoundVert.
                if (!arcValid[i])
                {
                    var bv = boundVerts[sortedBv[i]];
                    var bvNext = boundVerts[sortedBv[(i + 1) % n]];
                    sectionArc[i, 0] = (bv.Position + bvNext.Position) * 0.5f;
                    arcValid[i] = true;
                }
            }

            // Compute subdivision points between arc and center using linear lerp
            for (int i = 0; i < n; i++)
            {
                // Rows 1..halfseg of sectionArc run straight from the arc point to the vertex; row
                // halfseg is the vertex itself. For example, with halfseg = 2 row 1 lies halfway.
                Vector3 co1 = sectionArc[i, 0];
                for (int j = 1; j <= halfseg; j++)
                {
                    sectionArc[i, j] = Vector3.Lerp(co1, coOrigV, j * invHalfseg);
                }
            }

            // Place first row and first column of each section toward the arc points
            for (int i = 0; i < n; i++)
            {
                var bv = boundVerts[sortedBv[i]];
                // The previous section's arc point bounds this section's first column.
                int previ = i == 0 ? n - 1 : i - 1;

                // First column: toward the previous section's arc point
                for (int k = 1; k < halfseg; k++)
                {
                    // Column 0, rows 1..halfseg-1, runs from bv toward the previous section's arc
                    // point. The row at halfseg is left for the equivalent slot.
                    grid.Positions[grid.Index(i, k, 0)] = Vector3.Lerp(bv.Position, sectionArc[previ, 0], k * invHalfseg);
                }

                // First row: toward this section's arc point
                for (int j = 1; j <= halfseg; j++)
                {
                    // Row 0, columns 1..halfseg, runs from bv toward this section's own arc point;
                    // column halfseg lands on the arc point.
                    grid.Positions[grid.Index(i, 0, j)] = Vector3.Lerp(bv.Position, sectionArc[i, 0], j * invHalfseg);
                }
            }

            // Center point coincides with the bevel vertex
            grid.Positions[grid.Index(0, halfseg, halfseg)] = coOrigV;

            // Fill interior by intersecting section curves
            for (int i = 0; i < n; i++)
            {
                // Interior slot (j, k) is where two lines cross: one from the row-0 point at
                // column k toward the previous section's run at k, and one from the column-0 point
                // at row j toward this section's run at j.
                int previ = (i == 0) ? n - 1 : i - 1;
                for (int j = 1; j < halfseg; j++)
                {
                    for (int k = 1; k <= halfseg; k++)
                    {
                        var co1 = grid.Positions[grid.Index(i, 0, k)];  // section i, row 0, col k
                        var co2 = sectionArc[previ, k];                 // section previ, snap at col k
                        var co3 = grid.Positions[grid.Index(i, j, 0)]; // j=0
                        var co4 = sectionArc[i, j];                     // column section, row j snap
                        int ret = GeometryMath.IsectLineLine(co1, co2, co3, co4,
                                                             out Vector3 i1, out Vector3 i2);
                        // IsectLineLine returns 0 for no intersection, 1 for an exact crossing,
                        // and otherwise two closest points. No crossing falls back to moving
                        // j/halfseg of the way along the first line.
                        if (ret == 0)
                        {
                            grid.Positions[grid.Index(i, j, k)] = Vector3.Lerp(co1, co2, j * invHalfseg);
                        }
                        else if (ret == 1)
                        {
                            grid.Positions[grid.Index(i, j, k)] = i1;
                        }
                        else
                        {
                            // Use the midpoint of the two closest points.
                            grid.Positions[grid.Index(i, j, k)] = (i1 + i2) * 0.5f;
                        }
                    }
                }
            }

            // Copy the canonical positions to their equivalent slots, then BuildVMeshDataFromGrid
            // creates vertices and faces.
            grid.CopyEquivVerts();

            return BuildVMeshDataFromGrid(bevelVertex, boundVerts, bevelEdges, profile, grid, mesh);
        }

        /// <summary>
        /// Move profile plane for miter nodes (arc_start and pipe corners).
        /// Blender: move_profile_plane.
        /// </summary>
        public static void MoveProfilePlane(
            List<BoundVert> boundVerts,
            int bndvIdx,
            Vector3 bmvertPos)
        {
            // A BoundVert with no projection direction cannot tilt its plane. SpecialParams makes
            // the method run once per BoundVert, and MoveWeldProfilePlanes sets it too.
            var bv = boundVerts[bndvIdx];
            if (bv.ProjDir.sqrMagnitude < 1e-8f) return;
            if (bv.SpecialParams) return;

            // proj1 and proj2 point from the profile ends toward bmvertPos. Their cross product is
            // the normal of the plane through both ends and that point.
            Vector3 proj1 = (bmvertPos - bv.ProfileStart).normalized;
            Vector3 proj2 = (bmvertPos - bv.ProfileEnd).normalized;
            Vector3 orthoDir = Vector3.Cross(proj1, proj2);

            // Each end's direction crossed with ProjDir. A short result means the direction is
            // nearly parallel to the projection direction.
            Vector3 projdir1 = Vector3.Cross(proj1, bv.ProjDir);
            Vector3 projdir2 = Vector3.Cross(proj2, bv.ProjDir);

            float projlen = orthoDir.magnitude;
            float projlen1 = projdir1.magnitude;
            float projlen2 = projdir2.magnitude;

            // All three cross products must be longer than BEVEL_EPSILON_BIG before any of them is
            // normalized.
            if (projlen > BEVEL_EPSILON_BIG && projlen1 > BEVEL_EPSILON_BIG && projlen2 > BEVEL_EPSILON_BIG)
            {
                orthoDir = orthoDir.normalized;
                projdir1 = projdir1.normalized;
                projdir2 = projdir2.normalized;

                float dp1 = Mathf.Abs(Vector3.Dot(orthoDir, projdir1));
                float dp2 = Mathf.Abs(Vector3.Dot(orthoDir, projdir2));

                // The new normal is accepted only when it is not almost parallel to either of the
                // two cross-product directions.
                if (dp1 < 0.9999f && dp2 < 0.9999f)
                {
                    bv.PlaneNo = orthoDir;
                }
            }

            // The flag is set even when PlaneNo was left unchanged, so the BoundVert is not
            // reconsidered.
            bv.SpecialParams = true;
            boundVerts[bndvIdx] = bv;
        }

        /// <summary>
        /// Move weld profile planes when two bev edges form a 2-edge weld.
        /// Blender: move_weld_profile_planes.
        /// </summary>
        public static void MoveWeldProfilePlanes(
            Vector3 bvPos,
            List<BoundVert> boundVerts,
            int bndv1Idx,
            int bndv2Idx)
        {
            // Tilts the profile planes of the two BoundVerts of a two-edge weld so that they share
            // one plane through both BoundVerts and bvPos.
            var bv1 = boundVerts[bndv1Idx];
            var bv2 = boundVerts[bndv2Idx];

            // Both BoundVerts need a projection direction; otherwise neither plane is touched and
            // neither is flagged.
            if (bv1.ProjDir.sqrMagnitude < 1e-8f || bv2.ProjDir.sqrMagnitude < 1e-8f)
                return;

            // Directions from each BoundVert toward bvPos. Their cross product is the normal of
            // the shared plane.
            Vector3 dir1 = (bvPos - bv1.Position).normalized;
            Vector3 dir2 = (bvPos - bv2.Position).normalized;
            Vector3 cross = Vector3.Cross(dir1, dir2);
            float lenCross = cross.magnitude;

            // Only a non-zero cross product is normalized; a zero one fails the check below.
            if (lenCross > 1e-8f)
                cross = cross.normalized;

            Vector3 dir1Proj = Vector3.Cross(dir1, bv1.ProjDir);
            Vector3 dir2Proj = Vector3.Cross(dir2, bv2.ProjDir);
            float len1 = dir1Proj.magnitude;
            float len2 = dir2Proj.magnitude;

            // Each BoundVert takes the shared normal unless its direction crossed with ProjDir is
            // zero or lies within 1e-6 of parallel to that normal.
            if (lenCross > 1e-8f && (len1 > 0f || len2 > 0f))
            {
                if (len1 > 0f)
                {
                    dir1Proj = dir1Proj.normalized;
                    if (Mathf.Abs(Mathf.Abs(Vector3.Dot(cross, dir1Proj)) - 1f) > 1e-6f)
                        bv1.PlaneNo = cross;
                }

                if (len2 > 0f)
                {
                    dir2Proj = dir2Proj.normalized;
                    if (Mathf.Abs(Mathf.Abs(Vector3.Dot(cross, dir2Proj)) - 1f) > 1e-6f)
                        bv2.PlaneNo = cross;
                }
            }

            // Both are flagged, so a later MoveProfilePlane call returns early for them.
            bv1.SpecialParams = true;
            bv2.SpecialParams = true;
            boundVerts[bndv1Idx] = bv1;
            boundVerts[bndv2Idx] = bv2;
        }

        /// <summary>
        /// Returns sample k of ns along a weld BoundVert's profile. The two ends are exact,
        /// interior samples go through the unit-square map, and when a plane is set the point is
        /// projected along ProjDir onto it.
        /// </summary>
        private static Vector3 SampleWeldProfilePoint(
            BoundVert weld,
            ProfileCurve profile,
            int ns,
            int k)
        {
            // The ends return the exact profile ends, so they match the BoundVert positions
            // without rounding.
            if (k == 0)
                return weld.ProfileStart;
            if (k == ns)
                return weld.ProfileEnd;

            // The curve point's components are placed as (y, x, 0) before the unit-square map is
            // applied.
            Vector2 pt = profile.Evaluate((float)k / (float)ns);
            Vector3 profileCo = new Vector3(pt.y, pt.x, 0f);

            Matrix4x4 m;
            // If the unit-square map cannot be built, the sample lies on the straight chord at
            // k/ns.
            if (!GeometryMath.MakeUnitSquareMap(weld.ProfileStart, weld.ProfileMiddle, weld.ProfileEnd, out m))
            {
                return Vector3.Lerp(weld.ProfileStart, weld.ProfileEnd, (float)k / (float)ns);
            }

            Vector3 co = m.MultiplyPoint3x4(profileCo);

            // Projection needs both a direction and a plane normal.
            if (weld.ProjDir.sqrMagnitude > 1e-12f && weld.PlaneNo.sqrMagnitude > 1e-12f)
            {
                // Cast from co along ProjDir and keep the hit on the profile plane when the line
                // meets it.
                Vector3 projEnd = co + weld.ProjDir;
                if (GeometryMath.IsectLinePlane(
                        co, projEnd,
                        weld.PlaneCo, weld.PlaneNo,
                        out Vector3 snapped))
                {
                    co = snapped;
                }
            }

            return co;
        }

        /// <summary>
        /// Blender-style weld mesh for exactly two adjacent bevels.
        /// Returns VMeshData with degenerate section structure.
        /// </summary>
        public static VMeshData BuildWeldVMesh(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<EdgeHalf> edgeHalfs,
            ProfileCurve profile,
            int segments,
            HalfEdgeMesh mesh)
        {
            // The segment count comes from the argument rather than from profile.Segments.
            int seg = segments;
            int n = bevelVertex.BoundVertCount;

            // Only two BoundVerts with at least two segments qualify. Any other input returns the
            // default VMeshData.
            if (n != 2 || seg < 2)
                return default(VMeshData);

            // The two weld BoundVerts are the first on the ring and its successor.
            int bv1Idx = bevelVertex.FirstBoundVertIndex;
            int bv2Idx = boundVerts[bv1Idx].NextIndex;

            var weld1 = boundVerts[bv1Idx];
            var weld2 = boundVerts[bv2Idx];

            // grid[section][columnOnLine] = shared vertex
            VertexHandle[][] grid = new VertexHandle[2][];
            // Section 0 runs from weld1 to weld2 and section 1 from weld2 to weld1. The interior
            // handles are shared at mirrored positions.
            grid[0] = new VertexHandle[seg + 1];
            grid[1] = new VertexHandle[seg + 1];

            grid[0][0] = weld1.MeshVertex;
            grid[0][seg] = weld2.MeshVertex;
            grid[1][0] = weld2.MeshVertex;
            grid[1][seg] = weld1.MeshVertex;

            // Each interior point averages weld1's sample at i with weld2's sample at seg - i, so
            // both profiles meet in one seam. For example, seg = 4 and i = 1 pairs weld1 at 1/4
            // with weld2 at 3/4.
            for (int i = 1; i < seg; i++)
            {
                Vector3 p1 = SampleWeldProfilePoint(weld1, profile, seg, i);
                Vector3 p2 = SampleWeldProfilePoint(weld2, profile, seg, seg - i);

                Vector3 shared = (p1 + p2) * 0.5f;

                var shVh = mesh.AddVertex(shared);

                // One handle appears in both rows, at i in row 0 and at seg - i in row 1.
                grid[0][i] = shVh;
                grid[1][seg - i] = shVh;
            }

            // Section 0 belongs to the first BoundVert and section 1 to its successor.
            var bvToSectionIndex = new Dictionary<int, int>
            {
                { bv1Idx, 0 },
                { bv2Idx, 1 }
            };

            // Each weld BoundVert with an edge gets its own row as that edge's column.
            var edgeBoundaryColumns = new Dictionary<int, VertexHandle[]>();
            if (weld1.EdgeIndex >= 0)
                edgeBoundaryColumns[weld1.EdgeIndex] = grid[0];
            if (weld2.EdgeIndex >= 0)
                edgeBoundaryColumns[weld2.EdgeIndex] = grid[1];

            // Gap columns are not used for weld output, keep it empty.
            var gapBoundaryColumns = new Dictionary<long, VertexHandle[]>();

            // No positions, vertex array or quads are returned, so GenerateFaces returns nothing
            // for this result; only the shared boundary rows carry geometry.
            return new VMeshData
            {
                RingCount = n,
                Segments = seg,
                Positions = null,
                MeshVertices = null,
                ColumnsPerSection = seg + 1,
                CenterVertexIndex = -1,
                Quads = Array.Empty<int[]>(),
                EdgeBoundaryColumns = edgeBoundaryColumns,
                GapBoundaryColumns = gapBoundaryColumns,
                BoundaryRow = grid,
                BvToSectionIndex = bvToSectionIndex,
                BndvRepFaces = null,
                IsValid = true
            };
        }

        // Blender: tri_corner_test
        public static int TriCornerTest(
            BevelVertex bv,
            List<BoundVert> boundVerts,
            List<EdgeHalf> edgeHalfs,
            HalfEdgeMesh mesh,
            float profileSuperR,
            ProfileType profileType)
        {
            // Custom profiles are rejected outright.
            if (profileType == ProfileType.Custom) return -1;

            int totseg = bv.EdgeCount;
            int nsel = bv.SelectedEdgeCount;
            int n = bv.BoundVertCount;

            // Returns -1 when the corner is rejected, 0 when it has not exactly three BoundVerts,
            // lacks edge data, or is not exactly three selected edges, and 1 when every test
            // passes.
            if (n != 3) return 0;
            if (bv.EdgeHalfStart < 0 || totseg <= 0) return 0;

            // check for equal widths
            float re = -1f;
            // All beveled edge halves must have the same OffsetL within 1e-6; the first one found
            // sets the reference.
            for (int i = 0; i < totseg; i++)
            {
                int eidx = bv.EdgeHalfStart + i;
                if (eidx >= edgeHalfs.Count) break;
                var e = edgeHalfs[eidx];
                if (e.IsBev)
                {
                    if (re < 0f) re = e.OffsetL;
                    else if (Mathf.Abs(e.OffsetL - re) > 1e-6f) return -1;
                }
            }

            // sum the dihedral angles and count the flat ones
            float a = 0f;
            int nt13 = 0;
            for (int i = 0; i < totseg; i++)
            {
                int eidx = bv.EdgeHalfStart + i;
                if (eidx >= edgeHalfs.Count) break;
                var e = edgeHalfs[eidx];
                // A missing neighbouring face leaves the angle at PI, which falls in the rejection
                // range below.
                float f = Mathf.PI;
                if (e.Fnext.IsValid && e.Fprev.IsValid)
                {
                    Vector3 fFn = mesh.GetFace(e.Fnext).Normal;
                    Vector3 fFp = mesh.GetFace(e.Fprev).Normal;
                    // Angle between the normals of the two faces around the edge, clamped so Acos
                    // stays defined.
                    f = Mathf.Acos(Mathf.Clamp(Vector3.Dot(fFn, fFp), -1f, 1f));
                }

                // Angles up to 45 degrees count as flat; angles of 135 degrees or more reject the
                // corner.
                if (f <= Mathf.PI / 4f)
                    nt13++;
                else if (f >= 3f * Mathf.PI / 4f)
                    return -1;
                a += f;
            }

            // Exactly three edges may be non-flat. For example, 5 edges need 2 flat ones.
            if (nt13 != totseg - 3)
                return -1;

            // The summed angles must be close to 3*PI/2. Three edges at PI/2 each give a diff of
            // 0.
            float diff = Mathf.Abs(a - 3f * Mathf.PI / 2f);
            // The tolerance is tighter when profileSuperR is exactly 10000, the value
            // MakeCubeCornerAdjVMesh treats as square.
            float thresh = (profileSuperR == 10000f) ?
                Mathf.PI / 16f : // 11.25 degrees
                Mathf.PI / 4f;   // 45 degrees

            if (diff > thresh) return -1;

            // Only a corner with exactly three edges, all selected, returns 1.
            if (totseg != 3 || nsel != 3) return 0;
            return 1;
        }

        /// <summary>
        /// Builds a three-section cube-corner grid in unit space, maps it onto the three boundary
        /// positions and the original vertex with a unit-cube transform, and converts it to
        /// VMeshData.
        /// </summary>
        public static VMeshData BuildTriCornerAdjVMesh(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            List<EdgeHalf> edgeHalfs,
            ProfileCurve profile,
            float profileSuperR,
            HalfEdgeMesh mesh,
            ProfileCurve? profileSeg2 = null)
        {
            // The cube-corner map needs exactly three BoundVerts.
            if (bevelVertex.BoundVertCount != 3)
                return new VMeshData { IsValid = false };

            int seg = profile.Segments;
            var coords = new Vector3[3];

            int curBv = bevelVertex.FirstBoundVertIndex;
            // The first three ring positions are read in NextIndex order; they become the three
            // cube axes.
            for (int i = 0; i < 3; i++)
            {
                if (curBv < 0) return new VMeshData { IsValid = false };
                coords[i] = boundVerts[curBv].Position;
                curBv = boundVerts[curBv].NextIndex;
            }

            // profileSeg2 defaults to the main profile for the coarse midpoint and boundary
            // samples.
            var fg2 = MakeCubeCornerAdjVMesh(profileSuperR, seg, profile, profileSeg2 ?? profile);
            if (fg2 == null)
                return new VMeshData { IsValid = false };

            GeometryMath.MakeUnitCubeMap(coords[0], coords[1], coords[2], bevelVertex.Position, out var mat);

            int ns2 = fg2.Ns2;
            // Every slot, canonical or not, is transformed, so equivalent slots stay equal without
            // another copy.
            for (int i = 0; i < fg2.N; i++)
            {
                for (int j = 0; j <= ns2; j++)
                {
                    for (int k = 0; k <= seg; k++)
                    {
                        int idx = fg2.Index(i, j, k);
                        var v = fg2.Positions[idx];
                        fg2.Positions[idx] = mat.MultiplyPoint3x4(v);
                    }
                }
            }

            // An inward square profile takes BuildSquareInVMesh, which creates only boundary
            // vertices and an optional centre polygon.
            if (profileSuperR == 0f)
                return BuildSquareInVMesh(bevelVertex, boundVerts, bevelEdges, profile, fg2, mesh);

            return BuildVMeshDataFromGrid(bevelVertex, boundVerts, bevelEdges, profile, fg2, mesh);
        }

        /// <summary>
        /// Builds only the boundary rows of the square-in grid. Neighbouring sections share
        /// mirrored boundary vertices, and odd segment counts add one centre N-gon; even counts
        /// produce no faces.
        /// </summary>
        private static VMeshData BuildSquareInVMesh(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            ProfileCurve profile,
            VMeshGrid grid,
            HalfEdgeMesh mesh)
        {
            int N = grid.N;
            int seg = grid.Seg;
            int halfseg = seg / 2;
            // odd decides whether a centre polygon exists.
            bool odd = seg % 2 == 1;

            // Ring order for corner reuse and section mapping.
            var sortedBv = new List<int>();
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < N; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                sortedBv.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }

            grid.MeshVerts = new VertexHandle[grid.TotalSize];
            // Each section's corner reuses its BoundVert's MeshVertex when valid, or adds one at
            // the grid position.
            for (int i = 0; i < N; i++)
            {
                if (i < sortedBv.Count)
                {
                    var bv = boundVerts[sortedBv[i]];
                    if (bv.MeshVertex.IsValid)
                        grid.MeshVerts[grid.Index(i, 0, 0)] = bv.MeshVertex;
                    else
                        grid.MeshVerts[grid.Index(i, 0, 0)] = mesh.AddVertex(grid.Positions[grid.Index(i, 0, 0)]);
                }

                for (int k = 1; k < seg; k++)
                {
                    int curIdx = grid.Index(i, 0, k);
                    grid.Positions[curIdx] = grid.Positions[curIdx];

                    // The lower half of section i > 0 reuses section i-1's column seg - k. The
                    // last section's upper half reuses section 0's mirrored column. For example,
                    // seg = 4, i = 1, k = 1 takes section 0 column 3.
                    if (i > 0 && k <= halfseg)
                    {
                        int prevIdx = grid.Index(i - 1, 0, seg - k);
                        grid.MeshVerts[curIdx] = grid.MeshVerts[prevIdx];
                    }
                    else if (i == N - 1 && k > halfseg)
                    {
                        int firstIdx = grid.Index(0, 0, seg - k);
                        grid.MeshVerts[curIdx] = grid.MeshVerts[firstIdx];
                    }
                    else
                    {
                        grid.MeshVerts[curIdx] = mesh.AddVertex(grid.Positions[curIdx]);
                    }
                }

                // Column seg of each section is the next BoundVert's vertex, or a new one at that
                // slot.
                int nextBvIdx = (i + 1) % N;
                if (nextBvIdx < sortedBv.Count)
                {
                    var bvNext = boundVerts[sortedBv[nextBvIdx]];
                    if (bvNext.MeshVertex.IsValid)
                        grid.MeshVerts[grid.Index(i, 0, seg)] = bvNext.MeshVertex;
                    else
                        grid.MeshVerts[grid.Index(i, 0, seg)] = mesh.AddVertex(grid.Positions[grid.Index(i, 0, seg)]);
                }
            }

            // For odd counts each section's centre slot takes its middle boundary vertex and
            // position.
            if (odd)
            {
                for (int i = 0; i < N; i++)
                {
                    int centerIdx = grid.Index(i, halfseg, halfseg);
                    int firstRowIdx = grid.Index(i, 0, halfseg);
                    grid.MeshVerts[centerIdx] = grid.MeshVerts[firstRowIdx];
                    grid.Positions[centerIdx] = grid.Positions[firstRowIdx];
                }
            }

            var quadsList = new List<int[]>();
            // The only face is the N-gon through each section's column halfseg on row 0.
            if (odd)
            {
                var centerTriFan = new int[N];
                for (int i = 0; i < N; i++)
                {
                    centerTriFan[i] = grid.Index(i, 0, halfseg);
                }
                quadsList.Add(centerTriFan);
            }

            var boundaryRow = new VertexHandle[N][];
            for (int i = 0; i < N; i++)
            {
                boundaryRow[i] = new VertexHandle[seg + 1];
                for (int k = 0; k <= seg; k++)
                {
                    boundaryRow[i][k] = grid.MeshVerts[grid.Index(i, 0, k)];
                }
            }

            // The first section carrying an edge index provides that edge's column.
            var edgeBoundaryColumns = new Dictionary<int, VertexHandle[]>();
            var gapBoundaryColumns = new Dictionary<long, VertexHandle[]>();
            if (seg >= 2)
            {
                for (int i = 0; i < sortedBv.Count; i++)
                {
                    var bv = boundVerts[sortedBv[i]];
                    if (bv.EdgeIndex >= 0 && !edgeBoundaryColumns.ContainsKey(bv.EdgeIndex))
                    {
                        edgeBoundaryColumns[bv.EdgeIndex] = boundaryRow[i];
                    }
                }

                // Gap columns here use PairKey of consecutive BoundVert indices, which depends on
                // order, and hold only the end of section i.
                for (int i = 0; i < sortedBv.Count; i++)
                {
                    int nextIdx = (i + 1) % sortedBv.Count;
                    int bv1Idx = sortedBv[i];
                    int bv2Idx = sortedBv[nextIdx];
                    long pairKey = PairKey(bv1Idx, bv2Idx);
                    gapBoundaryColumns[pairKey] = new[] { boundaryRow[i][seg] };
                }
            }

            // CenterVertexIndex is -1 for even counts, which have no centre slot in use.
            return new VMeshData
            {
                IsValid = true,
                Positions = grid.Positions,
                MeshVertices = grid.MeshVerts,
                Quads = quadsList.Count > 0 ? quadsList.ToArray() : Array.Empty<int[]>(),
                Segments = seg,
                RingCount = N,
                ColumnsPerSection = seg + 1,
                CenterVertexIndex = odd ? grid.Index(0, halfseg, halfseg) : -1,
                BvToSectionIndex = CreateBvToSectionMap(bevelVertex, boundVerts, N),
                BoundaryRow = boundaryRow,
                EdgeBoundaryColumns = edgeBoundaryColumns,
                GapBoundaryColumns = gapBoundaryColumns
            };
        }


        /// <summary>
        /// Same bounded ring walk as the builders, recording each BoundVert's section number; at
        /// most N entries.
        /// </summary>
        private static Dictionary<int, int> CreateBvToSectionMap(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            int N)
        {
            var map = new Dictionary<int, int>();
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < N; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                map[curBv] = i;
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }
            return map;
        }

        /// <summary>
        /// Packs a into the high 32 bits and b into the low 32. Order matters: PairKey(1, 2)
        /// differs from PairKey(2, 1). The uint cast stops a negative b from spilling into the high
        /// half.
        /// </summary>
        private static long PairKey(int a, int b)
        {
            return ((long)a << 32) | (uint)b;
        }

        // ====================================================================
        // Cube-corner VMesh construction
        // ====================================================================

        /// <summary>
        /// Cube corner mesh in unit space: coarse seg-2 grid, subdivided to the
        /// target count and snapped onto the superellipsoid.
        /// </summary>
        private static VMeshGrid MakeCubeCornerAdjVMesh(
            float profileSuperR,
            int targetSeg,
            ProfileCurve profile,
            ProfileCurve profileSeg2)
        {
            // Two exponent values use closed-form grids instead of subdivision.
            if (profileSuperR == 10000f)
            {
                return MakeCubeCornerSquare(targetSeg);
            }

            if (profileSuperR == 0f)
            {
                return MakeCubeCornerSquareIn(targetSeg);
            }

            // Part 1: Build seg 2 result
            int initialSeg = 2;
            // Three sections at two segments form the coarse starting grid.
            var grid = new VMeshGrid(3, initialSeg);

            // Unit quarter arcs between the axes.
            var sectionArc = new SectionArc[3];
            // Arc i is a unit quarter circle about the origin, from axis i to axis i+1 (mod 3).
            for (int i = 0; i < 3; i++)
            {
                Vector3 startDir = Vector3.zero;
                // Vector3's indexer sets component i, so startDir is the i-th unit axis.
                startDir[i] = 1f;

                Vector3 endDir = Vector3.zero;
                endDir[(i + 1) % 3] = 1f;

                sectionArc[i] = new SectionArc
                {
                    Center = Vector3.zero,
                    StartDir = startDir,
                    EndDir = endDir,
                    Radius = 1f,
                    IsValid = true,
                    UseBlenderMap = false
                };
            }

            // Boundary start points
            grid.Positions[grid.Index(0, 0, 0)] = new Vector3(1, 0, 0);
            // Row 0 starts on each section's own axis.
            grid.Positions[grid.Index(1, 0, 0)] = new Vector3(0, 1, 0);
            grid.Positions[grid.Index(2, 0, 0)] = new Vector3(0, 0, 1);

            // Middle of each boundary arc uses the profile sample at 0.5.
            Vector2 profileMid = profileSeg2.Evaluate(0.5f);

            for (int i = 0; i < 3; i++)
            {
                // Column 1 is the profile's midpoint placed on that section's quarter arc.
                grid.Positions[grid.Index(i, 0, 1)] = ProfileCurve.MapToWorld(
                    profileMid,
                    sectionArc[i].Center,
                    sectionArc[i].StartDir,
                    sectionArc[i].EndDir,
                    sectionArc[i].Radius);
            }

            // Boundary end points
            grid.Positions[grid.Index(0, 0, 2)] = new Vector3(0, 1, 0);
            // Row 0 ends on the next axis, which is the start of the following section.
            grid.Positions[grid.Index(1, 0, 2)] = new Vector3(0, 0, 1);
            grid.Positions[grid.Index(2, 0, 2)] = new Vector3(1, 0, 0);

            // Corner vertex
            float sqrt3rec = 1f / Mathf.Sqrt(3f);
            // The corner starts on the unit diagonal. It is scaled by 1.4 for exponents above 1.5
            // and by 0.6 for exponents below 0.75.
            Vector3 corner = new Vector3(sqrt3rec, sqrt3rec, sqrt3rec);
            if (profileSuperR > 1.5f) corner *= 1.4f;
            else if (profileSuperR < 0.75f) corner *= 0.6f;
            grid.Positions[grid.Index(0, 1, 1)] = corner;

            // Copy equivalences
            grid.CopyEquivVerts();

            // Part 2: Doubling loop
            while (grid.Seg < targetSeg)
            {
                // Each CubicSubdiv call doubles Seg. For example, a target of 6 goes 2 to 4 to 8,
                // then is interpolated down.
                grid = CubicSubdiv(grid, profile, profileSeg2, sectionArc, null, null);
            }

            // Part 3: Interpolation if needed
            if (grid.Seg != targetSeg)
            {
                // Bilinear resampling handles targets that doubling cannot reach exactly.
                grid = InterpVMeshGrid(grid, targetSeg);
            }

            // Part 4: Normalization onto superellipsoid surface
            int seg = grid.Seg;
            // Snap every canonical slot onto the superellipsoid with the given exponent, then copy
            // to the equivalent slots.
            int ns2 = grid.Ns2;
            for (int i = 0; i < grid.N; i++)
            {
                for (int j = 0; j <= ns2; j++)
                {
                    for (int k = 0; k <= seg; k++)
                    {
                        if (grid.IsCanon(i, j, k))
                        {
                            int idx = grid.Index(i, j, k);
                            grid.Positions[idx] = GeometryMath.SnapToSuperellipsoid(
                                grid.Positions[idx], profileSuperR, false);
                        }
                    }
                }
            }

            grid.CopyEquivVerts();

            return grid;
        }

        /// <summary>
        /// Square profile (superr=10000):
        /// three square fans meeting at a central corner.
        /// </summary>
        private static VMeshGrid MakeCubeCornerSquare(int nseg)
        {
            // Each section lies on the face where coordinate i equals 1. Columns sweep coordinate
            // i+1 and rows sweep i+2, each from 0 to 2 across the full span. For example nseg = 4,
            // j = 1, k = 2 gives coordinates i, i+1, i+2 of 1, 1, 0.5.
            var grid = new VMeshGrid(3, nseg);
            int halfseg = nseg / 2;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j <= halfseg; j++)
                {
                    for (int k = 0; k <= nseg; k++)
                    {
                        if (grid.IsCanon(i, j, k))
                        {
                            Vector3 co = Vector3.zero;
                            co[i] = 1f;
                            co[(i + 1) % 3] = k * 2f / nseg;
                            co[(i + 2) % 3] = j * 2f / nseg;
                            grid.Positions[grid.Index(i, j, k)] = co;
                        }
                    }
                }
            }

            grid.CopyEquivVerts();
            return grid;
        }

        /// <summary>
        /// Inward square profile (superr=0):
        /// constructs an inverted pyramid whose sides are square.
        /// </summary>
        private static VMeshGrid MakeCubeCornerSquareIn(int nseg)
        {
            // Row 0 steps inward along the two axes of each section until it meets the origin at
            // the centre.
            var grid = new VMeshGrid(3, nseg);
            int halfseg = nseg / 2;

            // divval is the step per column. For even nseg it is 2/nseg, so nseg = 4 gives 0.5 and
            // column halfseg reaches 0. For odd nseg a root-two term in the denominator shortens
            // the steps; for example nseg = 3 gives about 0.586.
            float divval = nseg % 2 != 0 ? 2f / (2 * halfseg + Mathf.Sqrt(2f)) : 2f / nseg;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j <= halfseg; j++)
                {
                    Vector3 co1 = Vector3.zero;
                    // co1 walks down axis i from its start, and co2 walks down axis i+1 from the
                    // other end of the row.
                    co1[i] = 1f - j * divval;
                    grid.Positions[grid.CanonIndex(i, 0, j)] = co1;

                    Vector3 co2 = Vector3.zero;
                    co2[(i + 1) % 3] = 1f - j * divval;
                    grid.Positions[grid.CanonIndex(i, 0, nseg - j)] = co2;
                }
            }

            grid.Positions[grid.Index(0, halfseg, halfseg)] = Vector3.zero;

            grid.CopyEquivVerts();
            return grid;
        }

        /// <summary>
        /// Cubic subdivision step:
        /// 1) sawtooth subdivision,
        /// 2) Catmull-Clark averaging,
        /// 3) Sabin corner update.
        /// </summary>
        private static VMeshGrid CubicSubdivStep(VMeshGrid src)
        {
            // Doubles a grid's resolution by sawtooth boundary refinement, Catmull-Clark style
            // averaging passes and a Sabin centre update, leaving src unchanged.
            int origSeg = src.Seg;
            int origNs2 = src.Ns2;
            int nseg = origSeg * 2;
            int N = src.N;

            // The output grid has twice the segments.
            var subdivided = new VMeshGrid(N, nseg);
            int ns2 = subdivided.Ns2;

            // Step A: first row sawtooth
            for (int i = 0; i < N; i++)
            {
                // Row-0 ends keep their source positions.
                subdivided.Positions[subdivided.Index(i, 0, 0)] = src.Positions[src.CanonIndex(i, 0, 0)];
                subdivided.Positions[subdivided.Index(i, 0, nseg)] =
                    src.Positions[src.CanonIndex(i, 0, origSeg)];

                // Each interior source boundary point a moves to a - (b + c - 2a)/6 and goes to
                // even column 2j. For example, in one dimension b = c = 0 and a = 1 give 4/3.
                for (int j = 1; j < origSeg; j++)
                {
                    Vector3 a = src.Positions[src.CanonIndex(i, 0, j)];
                    Vector3 b = src.Positions[src.CanonIndex(i, 0, j - 1)];
                    Vector3 c = src.Positions[src.CanonIndex(i, 0, j + 1)];

                    Vector3 r0 = b + c - 2f * a;
                    Vector3 r = a - r0 * (1f / 6f);
                    subdivided.Positions[subdivided.Index(i, 0, j * 2)] = r;
                }
            }

            // New odd columns on row 0 take the midpoint of their two even neighbours.
            for (int i = 0; i < N; i++)
            {
                for (int j = 1; j < nseg; j += 2)
                {
                    Vector3 prev = subdivided.Positions[subdivided.CanonIndex(i, 0, j - 1)];
                    Vector3 next = subdivided.Positions[subdivided.CanonIndex(i, 0, j + 1)];
                    Vector3 avg = (prev + next) * 0.5f;

                    Vector3 r = prev + next - 2f * avg;
                    avg = avg - r * (1f / 6f);

                    subdivided.Positions[subdivided.CanonIndex(i, 0, j)] = avg;
                }
            }

            // Step B: copy the source vertices to the even positions
            for (int i = 0; i < N; i++)
            {
                // Interior source points are copied to even-even slots as the starting values for
                // the passes below.
                for (int row = 1; row <= origNs2; row++)
                {
                    for (int col = 0; col <= origSeg; col++)
                    {
                        if (src.IsCanon(i, row, col))
                        {
                            subdivided.Positions[subdivided.Index(i, row * 2, col * 2)] =
                                src.Positions[src.Index(i, row, col)];
                        }
                    }
                }
            }

            // Step C: CatmullClark
            // Pass 1: odd-odd (interior) vertices
            subdivided.CopyEquivVerts();
            // Odd-odd face points average the four surrounding even-even corners.
            for (int i = 0; i < N; i++)
            {
                for (int rowp = 0; rowp < origNs2; rowp++)
                {
                    for (int colp = 0; colp < origSeg; colp++)
                    {
                        int j = 2 * rowp + 1;
                        int k = 2 * colp + 1;
                        if (subdivided.IsCanon(i, j, k))
                        {
                            Vector3 avg =
                                (subdivided.Positions[subdivided.CanonIndex(i, 2 * rowp, 2 * colp)] +
                                 subdivided.Positions[subdivided.CanonIndex(i, 2 * rowp, 2 * (colp + 1))] +
                                 subdivided.Positions[subdivided.CanonIndex(i, 2 * (rowp + 1), 2 * colp)] +
                                 subdivided.Positions[subdivided.CanonIndex(i, 2 * (rowp + 1), 2 * (colp + 1))]) * 0.25f;
                            subdivided.Positions[subdivided.Index(i, j, k)] = avg;
                        }
                    }
                }
            }

            // Pass 2: odd-even vertices
            subdivided.CopyEquivVerts();
            // Odd-row, even-column points average the two source points above and below with the
            // two face points beside them.
            for (int i = 0; i < N; i++)
            {
                for (int rowp = 0; rowp < origNs2; rowp++)
                {
                    for (int colp = 1; colp < origSeg; colp++)
                    {
                        int j = 2 * rowp + 1;
                        int k = 2 * colp;
                        if (subdivided.IsCanon(i, j, k))
                        {
                            Vector3 avg =
                                (subdivided.Positions[subdivided.CanonIndex(i, 2 * rowp, k)] +         // original left
                                 subdivided.Positions[subdivided.CanonIndex(i, 2 * (rowp + 1), k)] +     // original right
                                 subdivided.Positions[subdivided.CanonIndex(i, j, k - 1)] +              // updated left
                                 subdivided.Positions[subdivided.CanonIndex(i, j, k + 1)]) * 0.25f;      // updated right
                            subdivided.Positions[subdivided.Index(i, j, k)] = avg;
                        }
                    }
                }
            }

            // Pass 3: even-odd vertices
            for (int i = 0; i < N; i++)
            {
                // Even-row, odd-column points average the two source points beside them with the
                // face points above and below.
                for (int rowp = 1; rowp < origNs2; rowp++)
                {
                    for (int colp = 0; colp < origSeg; colp++)
                    {
                        int j = 2 * rowp;
                        int k = 2 * colp + 1;
                        if (subdivided.IsCanon(i, j, k))
                        {
                            Vector3 avg =
                                (subdivided.Positions[subdivided.CanonIndex(i, j, 2 * colp)] +         // original left
                                 subdivided.Positions[subdivided.CanonIndex(i, j, 2 * (colp + 1))] +     // original right
                                 subdivided.Positions[subdivided.CanonIndex(i, j - 1, k)] +              // updated below
                                 subdivided.Positions[subdivided.CanonIndex(i, j + 1, k)]) * 0.25f;      // updated above
                            subdivided.Positions[subdivided.Index(i, j, k)] = avg;
                        }
                    }
                }
            }

            // Pass 4: even-even vertices (neighbor means and the source mesh)
            subdivided.CopyEquivVerts();
            // Even-even points become the edge-neighbour mean minus a quarter of the diagonal mean
            // plus a quarter of the source point.
            float fac1 = 0.25f;
            float fac2 = -fac1;
            for (int i = 0; i < N; i++)
            {
                for (int rowp = 1; rowp < origNs2; rowp++)
                {
                    for (int colp = 1; colp < origSeg; colp++)
                    {
                        int j = 2 * rowp;
                        int k = 2 * colp;
                        if (subdivided.IsCanon(i, j, k))
                        {
                            Vector3 val1 =
                                (subdivided.Positions[subdivided.CanonIndex(i, j, k - 1)] +   // left
                                 subdivided.Positions[subdivided.CanonIndex(i, j, k + 1)] +   // right
                                 subdivided.Positions[subdivided.CanonIndex(i, j - 1, k)] +   // up
                                 subdivided.Positions[subdivided.CanonIndex(i, j + 1, k)]) * 0.25f;

                            Vector3 val2 =
                                (subdivided.Positions[subdivided.CanonIndex(i, j - 1, k - 1)] +
                                 subdivided.Positions[subdivided.CanonIndex(i, j + 1, k - 1)] +
                                 subdivided.Positions[subdivided.CanonIndex(i, j - 1, k + 1)] +
                                 subdivided.Positions[subdivided.CanonIndex(i, j + 1, k + 1)]) * 0.25f;

                            subdivided.Positions[subdivided.Index(i, j, k)] =
                                val1 + fac2 * val2 + fac1 * src.Positions[src.CanonIndex(i, rowp, colp)];
                        }
                    }
                }
            }

            // Step D: Sabin corner handling
            float gamma = GeometryMath.SabinGamma(N);
            // Sabin centre: the mean of the edge neighbours, minus gamma/(2N) times the sum of the
            // diagonal neighbours, plus gamma times the old centre.
            float ggamma = -gamma;
            Vector3 edgeSum = Vector3.zero;
            Vector3 diagSum = Vector3.zero;
            for (int i = 0; i < N; i++)
            {
                edgeSum += subdivided.Positions[subdivided.CanonIndex(i, origSeg, origSeg - 1)];
                diagSum += subdivided.Positions[subdivided.CanonIndex(i, origSeg - 1, origSeg - 1)];
                // Bounds guard on the column after origSeg before reading that diagonal.
                if (origSeg + 1 <= nseg)
                {
                    diagSum += subdivided.Positions[subdivided.CanonIndex(i, origSeg - 1, origSeg + 1)];
                }

            }
            Vector3 cornerSrc = src.Positions[src.CanonIndex(0, origNs2, origNs2)];
            Vector3 centre = edgeSum * (1f / N) + diagSum * (ggamma / (2f * N)) + cornerSrc * gamma;
            // The centre is written once in section 0; CopyEquivVerts spreads it to the other
            // sections.
            subdivided.Positions[subdivided.Index(0, ns2, ns2)] = centre;

            subdivided.CopyEquivVerts();

            return subdivided;
        }

        /// <summary>
        /// Bilinear interpolation of an existing grid onto a new seg count.
        /// </summary>
        private static VMeshGrid InterpVMeshGrid(VMeshGrid src, int targetSeg)
        {
            // Resamples src to targetSeg by bilinear lookup in each section.
            var dst = new VMeshGrid(src.N, targetSeg);
            int origSeg = src.Seg;
            int newSeg = targetSeg;
            int ns2 = dst.Ns2;

            for (int i = 0; i < src.N; i++)
            {
                for (int j = 0; j <= ns2; j++)
                {
                    for (int k = 0; k <= newSeg; k++)
                    {
                        if (dst.IsCanon(i, j, k))
                        {
                            // Row and column are scaled into source units. For example origSeg =
                            // 8, newSeg = 6, j = 1 gives fi of about 1.33, rows 1 and 2 with ri of
                            // about 0.33.
                            float fi = j * (float)origSeg / newSeg;
                            float fj = k * (float)origSeg / newSeg;

                            int i1 = Mathf.FloorToInt(fi);
                            int j1 = Mathf.FloorToInt(fj);
                            // Upper neighbours are clamped to the last source row and column.
                            int i2 = Mathf.Min(i1 + 1, src.Ns2);
                            int j2 = Mathf.Min(j1 + 1, origSeg);

                            float ri = fi - i1;
                            float rj = fj - j1;

                            Vector3 v1 = src.Positions[src.CanonIndex(i, i1, j1)];
                            Vector3 v2 = src.Positions[src.CanonIndex(i, i1, j2)];
                            Vector3 v3 = src.Positions[src.CanonIndex(i, i2, j1)];
                            Vector3 v4 = src.Positions[src.CanonIndex(i, i2, j2)];

                            // Lerp along columns within both rows, then between the rows.
                            dst.Positions[dst.Index(i, j, k)] =
                                Vector3.Lerp(Vector3.Lerp(v1, v2, rj), Vector3.Lerp(v3, v4, rj), ri);
                        }
                    }
                }
            }

            dst.CopyEquivVerts();
            return dst;
        }

        /// <summary>
        /// Convert VMeshGrid to VMeshData with MeshVertices and Quads.
        /// </summary>
        private static VMeshData BuildVMeshDataFromGrid(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            ProfileCurve profile,
            VMeshGrid grid,
            HalfEdgeMesh mesh)
        {
            // Same conversion as the tail of Build. Boundary rows and columns use the profile's
            // segment count, while the grid loops use grid.Seg.
            int seg = profile.Segments;
            int n = bevelVertex.BoundVertCount;
            int nseg = grid.Seg;
            int ns2 = grid.Ns2;
            bool odd = grid.Odd;

            // Collect boundary vert indices in ring order
            var ringBvIndices = new List<int>();
            // Ring order used for corner reuse and section mapping.
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < n; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                ringBvIndices.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }

            // Resolve mesh verts first
            grid.MeshVerts = new VertexHandle[grid.TotalSize];

            // One vertex per canonical slot, reusing the ring BoundVert's vertex at each section's
            // corner.
            for (int i = 0; i < grid.N; i++)
            {
                for (int j = 0; j <= ns2; j++)
                {
                    for (int k = 0; k <= nseg; k++)
                    {
                        if (!grid.IsCanon(i, j, k))
                        {
                            continue;
                        }

                        int idx = grid.Index(i, j, k);
                        // Corner slots take the existing boundary vertex so the patch joins the
                        // surrounding bevel faces.
                        if (j == 0 && k == 0 && i < ringBvIndices.Count)
                        {
                            var bv = boundVerts[ringBvIndices[i]];
                            if (bv.MeshVertex.IsValid)
                            {
                                grid.MeshVerts[idx] = bv.MeshVertex;
                                continue;
                            }
                        }

                        grid.MeshVerts[idx] = mesh.AddVertex(grid.Positions[idx]);
                    }
                }
            }

            // Fill non-canonical slots from their canonical twins.
            grid.CopyEquivMeshVerts();

            // Quads — tessellate complete sectors (equivalence-aware)
            var quadsList = new List<int[]>();
            // Quads per section, using the same layout and winding as in Build.
            for (int i = 0; i < grid.N; i++)
            {
                for (int j = 0; j < ns2; j++)
                {
                    int kMax = ns2 + (odd ? 1 : 0);
                    for (int k = 0; k < kMax; k++)
                    {
                        quadsList.Add(new[] {
                            grid.CanonIndex(i, j, k),
                            grid.CanonIndex(i, j, k + 1),
                            grid.CanonIndex(i, j + 1, k + 1),
                            grid.CanonIndex(i, j + 1, k)
                        });
                    }
                }
            }
            
            // Center polygon
            if (odd)
            {
                // For odd grids the centre N-gon is formed from each section's (ns2, ns2) slot.
                var centerTriFan = new int[grid.N];
                for (int i = 0; i < grid.N; i++)
                {
                    centerTriFan[i] = grid.CanonIndex(i, ns2, ns2);
                }
                quadsList.Add(centerTriFan);
            }

            var quads = new int[quadsList.Count][];
            for (int i = 0; i < quadsList.Count; i++) quads[i] = quadsList[i];

            // Ring -> boundary vertex mapping
            var bvToSection = new Dictionary<int, int>();
            // BoundVert index to section number.
            for (int r = 0; r < ringBvIndices.Count; r++)
            {
                bvToSection[ringBvIndices[r]] = r;
            }

            // Boundary row — columns of the grid at j==0 (used as fallback only)
            var boundaryRow = new VertexHandle[grid.N][];
            // Row 0 of each section, columns 0..seg.
            for (int i = 0; i < grid.N; i++)
            {
                boundaryRow[i] = new VertexHandle[seg + 1];
                for (int k = 0; k <= seg; k++)
                {
                    boundaryRow[i][k] = grid.MeshVerts[grid.CanonIndex(i, 0, k)];
                }
            }

            // Package the grid arrays; edge and gap columns follow below.
            var result = new VMeshData
            {
                RingCount = grid.N,
                Segments = seg,
                Positions = grid.Positions,
                MeshVertices = grid.MeshVerts,
                ColumnsPerSection = seg + 1,
                CenterVertexIndex = grid.CanonIndex(0, ns2, ns2),
                Quads = quads,
                BvToSectionIndex = bvToSection,
                BoundaryRow = boundaryRow,
                IsValid = true
            };

            // Populate edge/gap boundary columns from 3D grid
            var edgePairs = IdentifyEdgePairs(CollectBoundaryRing(bevelVertex, boundVerts), boundVerts, bevelVertex);
            // Columns are only built for two or more profile segments.
            if (seg >= 2)
            {
                result.EdgeBoundaryColumns = new Dictionary<int, VertexHandle[]>();
                // Each edge pair takes the row of the section whose BoundVert matches its left
                // side, either directly or by shared mesh vertex.
                foreach (var ep in edgePairs)
                {
                    int ringIdx = -1;
                    for (int r = 0; r < ringBvIndices.Count; r++)
                    {
                        if (ringBvIndices[r] == ep.LeftBvIndex ||
                            (boundVerts[ringBvIndices[r]].MeshVertex.IsValid &&
                             boundVerts[ep.LeftBvIndex].MeshVertex.IsValid &&
                             boundVerts[ringBvIndices[r]].MeshVertex == boundVerts[ep.LeftBvIndex].MeshVertex))
                        {
                            ringIdx = r;
                            break;
                        }
                    }
                    if (ringIdx >= 0)
                    {
                        var col = new VertexHandle[seg + 1];
                        for (int k = 0; k <= seg; k++)
                        {
                            col[k] = grid.MeshVerts[grid.CanonIndex(ringIdx, 0, k)];
                        }
                        result.EdgeBoundaryColumns[ep.EdgeIndex] = col;
                    }
                }
                // Missing edges fall back to the first section whose BoundVert carries the edge.
                if (result.EdgeBoundaryColumns.Count < bevelVertex.SelectedEdgeCount)
                {
                    for (int r = 0; r < ringBvIndices.Count; r++)
                    {
                        var bv = boundVerts[ringBvIndices[r]];
                        if (bv.EdgeIndex >= 0 && !result.EdgeBoundaryColumns.ContainsKey(bv.EdgeIndex))
                        {
                            result.EdgeBoundaryColumns[bv.EdgeIndex] = boundaryRow[r];
                        }
                    }
                }
                result.GapBoundaryColumns = new Dictionary<long, VertexHandle[]>();
                // Section of each pair's left side, or -1 when none matches.
                int[] leftRingByPair = new int[edgePairs.Count];
                for (int p = 0; p < edgePairs.Count; p++)
                {
                    leftRingByPair[p] = -1;
                    for (int r = 0; r < ringBvIndices.Count; r++)
                    {
                        if (ringBvIndices[r] == edgePairs[p].LeftBvIndex ||
                            (boundVerts[ringBvIndices[r]].MeshVertex.IsValid &&
                             boundVerts[edgePairs[p].LeftBvIndex].MeshVertex.IsValid &&
                             boundVerts[ringBvIndices[r]].MeshVertex == boundVerts[edgePairs[p].LeftBvIndex].MeshVertex))
                        {
                            leftRingByPair[p] = r;
                            break;
                        }
                    }
                }
                // Gaps between consecutive pairs are filled as in Build: one handle, two
                // endpoints, or a walk across the intermediate sections' rows.
                for (int p = 0; p < edgePairs.Count; p++)
                {
                    var ep1 = edgePairs[p];
                    int pNext = (p + 1) % edgePairs.Count;
                    var ep2 = edgePairs[pNext];
                    var vL = boundVerts[ep1.RightBvIndex].MeshVertex;
                    var vR = boundVerts[ep2.LeftBvIndex].MeshVertex;
                    if (vL.IsValid && vR.IsValid)
                    {
                        if (vL == vR)
                        {
                            result.GapBoundaryColumns[EdgeKey(vL.Index, vR.Index)] = new[] { vL };
                        }
                        else
                        {
                            int ringL = leftRingByPair[p];
                            int ringR = leftRingByPair[pNext];
                            if (ringL < 0 || ringR < 0)
                            {
                                result.GapBoundaryColumns[EdgeKey(vL.Index, vR.Index)] = new[] { vL, vR };
                            }
                            else
                            {
                                var gapColumn = new List<VertexHandle>();
                                // The walk starts at the section after ringL and stops on reaching
                                // ringR's corner, skipping consecutive duplicates.
                                int ring = (ringL + 1) % grid.N;
                                while (true)
                                {
                                    if (ring == ringR)
                                    {
                                        var vBoundary = grid.MeshVerts[grid.CanonIndex(ring, 0, 0)];
                                        if (vBoundary.IsValid && (gapColumn.Count == 0 || gapColumn[gapColumn.Count - 1] != vBoundary))
                                            gapColumn.Add(vBoundary);
                                        break; // Approaching next section
                                    }
                                    
                                    for (int theta = 0; theta <= nseg; theta++)
                                    {
                                        var v3d = grid.MeshVerts[grid.CanonIndex(ring, 0, theta)];
                                        if (v3d.IsValid && (gapColumn.Count == 0 || gapColumn[gapColumn.Count - 1] != v3d))
                                            gapColumn.Add(v3d);
                                    }
                                    
                                    ring = (ring + 1) % grid.N;

                                    // Safety break if it somehow goes full circle
                                    if (gapColumn.Count > grid.N * (nseg + 1)) break;
                                }
                                
                                result.GapBoundaryColumns[EdgeKey(vL.Index, vR.Index)] = gapColumn.ToArray();
                            }
                        }
                    }
                }
            }
            return result;
        }

        // ====================================================================
        // Radial Strip
        // ====================================================================

        /// <summary>
        /// Builds a radial strip mesh connecting an inset center point to the
        /// ring of boundary points, with profile-sampled edge columns.
        /// </summary>
        public static VMeshData BuildRadialStrip(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            ProfileCurve profile,
            HalfEdgeMesh mesh)
        {
            // Same junction requirement as Build.
            if (!bevelVertex.IsJunction || bevelVertex.SelectedEdgeCount < 2)
                return new VMeshData { IsValid = false };

            int seg = profile.Segments;
            int n = bevelVertex.BoundVertCount;

            if (n < 2)
                return new VMeshData { IsValid = false };

            // Collect boundary ring positions in order
            var ringBvIndices = new List<int>();
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < n; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                ringBvIndices.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }
            // n becomes the length actually walked.
            n = ringBvIndices.Count;
            if (n < 2)
                return new VMeshData { IsValid = false };

            // Identify edge pairs
            var ringBoundary = CollectBoundaryRing(bevelVertex, boundVerts);
            // Edge pairs supply the profile-sampled columns below.
            var edgePairs = IdentifyEdgePairs(ringBoundary, boundVerts, bevelVertex);

            // Gather boundary co positions from ring order
            var coords = new Vector3[n];
            // Boundary positions in ring order.
            for (int i = 0; i < n; i++)
            {
                coords[i] = boundVerts[ringBvIndices[i]].Position;
            }

            // Compute BoundVert centroid (for inset scaling origin)
            Vector3 center = Vector3.zero;
            // The centroid of the boundary is the origin for the inset below.
            for (int i = 0; i < n; i++)
            {
                center += boundVerts[ringBvIndices[i]].Position;
            }
            // Divide by the walked count.
            center /= n;

            // Full scaling factor
            float fullness = ComputeFullness(profile, seg);

            // Inset center
            Vector3 insetCenter = center + fullness * (bevelVertex.Position - center);

            // Vertex list: 1 center + seg*n arc verts
            var positions = new List<Vector3>();
            // Faces of the strip, including fan triangles padded with -1.
            var quads = new List<int[]>();
            // The inset centre is always position 0.
            int centerIdx = 0;

            // Center first
            positions.Add(insetCenter);

            // Arc verts: linear lerp from insetCenter to boundary
            var rings = new int[seg + 1][];
            rings[0] = new int[n];
            // Ring i lies at t = i/seg between the centre and each boundary point, so ring seg
            // sits on the boundary. For example seg = 2 puts ring 1 halfway.
            for (int i = 1; i <= seg; i++)
            {
                rings[i] = new int[n];
                float t = (float)i / seg;
                for (int j = 0; j < n; j++)
                {
                    rings[i][j] = positions.Count;
                    positions.Add(Vector3.Lerp(insetCenter, coords[j], t));
                }
            }

            // Center triangle fan
            for (int j = 0; j < n; j++)
            {
                // The fan entries carry -1 as a fourth index. GenerateFaces drops negative
                // indices, which leaves a triangle.
                int jNext = (j + 1) % n;
                quads.Add(new[] { centerIdx, rings[1][j], rings[1][jNext], -1 });
            }

            // Arc quads (seg-1 rings between ring 1 and ring seg)
            for (int i = 1; i < seg; i++)
            {
                // Quads join ring i to ring i+1 between consecutive spokes.
                for (int j = 0; j < n; j++)
                {
                    int jNext = (j + 1) % n;
                    quads.Add(new[]
                    {
                        rings[i][j], rings[i + 1][j],
                        rings[i + 1][jNext], rings[i][jNext]
                    });
                }
            }

            // Marks which positions correspond to a BoundVert; -1 for all others.
            var ringBvArray = new int[positions.Count];
            for (int i = 0; i < positions.Count; i++)
            {
                ringBvArray[i] = -1; // non-boundary vertices have no BoundVert mapping
            }

            // Map ring seg positions to boundary BoundVert indices
            for (int j = 0; j < n; j++)
            {
                // Only the outermost ring sits on BoundVerts.
                ringBvArray[rings[seg][j]] = ringBvIndices[j];
            }

            // The vertex array is filled below.
            var result = new VMeshData
            {
                RingCount = n,
                Segments = seg,
                Positions = positions.ToArray(),
                ColumnsPerSection = seg + 1,
                CenterVertexIndex = centerIdx,
                Quads = quads.ToArray(),
                IsValid = true,
            };

            // Assign mesh vertex handles
            result.MeshVertices = new VertexHandle[result.Positions.Length];
            // Boundary positions reuse the BoundVert's vertex and snap to its exact position;
            // every other position adds a new vertex.
            for (int i = 0; i < result.Positions.Length; i++)
            {
                int bvIdx = ringBvArray[i];
                if (bvIdx >= 0 && bvIdx < boundVerts.Count)
                {
                    var bv = boundVerts[bvIdx];
                    if (bv.MeshVertex.IsValid)
                    {
                        result.MeshVertices[i] = boundVerts[bvIdx].MeshVertex;
                        result.Positions[i] = boundVerts[bvIdx].Position;
                        continue;
                    }
                }
                result.MeshVertices[i] = mesh.AddVertex(result.Positions[i]);
            }

            // Edge column: profile-sampled column from left vert to right vert.
            if (seg >= 2)
            {
                // Each edge pair gets a column sampled along its fillet arc. Pairs whose edge
                // index is out of range or whose end vertex is missing are skipped.
                result.EdgeBoundaryColumns = new Dictionary<int, VertexHandle[]>();

                foreach (var ep in edgePairs)
                {
                    var column = CreateProfileSampledColumn(
                        ep,
                        boundVerts,
                        bevelEdges,
                        bevelVertex,
                        profile,
                        seg,
                        mesh);

                    if (column != null)
                    {
                        result.EdgeBoundaryColumns[ep.EdgeIndex] = column;
                    }
                }

                // Gap columns between consecutive edge pairs
                result.GapBoundaryColumns = new Dictionary<long, VertexHandle[]>();
                // Gaps here hold only their endpoints, or a single handle when both ends are the
                // same vertex.
                for (int ei = 0; ei < edgePairs.Count; ei++)
                {
                    var ep1 = edgePairs[ei];
                    int nextEi = (ei + 1) % edgePairs.Count;
                    var ep2 = edgePairs[nextEi];

                    var vRight = boundVerts[ep1.RightBvIndex].MeshVertex;
                    var vLeft = boundVerts[ep2.LeftBvIndex].MeshVertex;
                    if (vRight.IsValid && vLeft.IsValid)
                    {
                        VertexHandle[] gapColumn;
                        if (vRight == vLeft)
                        {
                            gapColumn = new[] { vRight };
                        }
                        else
                        {
                            gapColumn = new[] { vRight, vLeft };
                        }

                        result.GapBoundaryColumns[EdgeKey(vRight.Index, vLeft.Index)] = gapColumn;
                    }
                }
            }

            return result;
        }

        // ====================================================================
        // Adjacent V-Mesh
        // ====================================================================

        /// <summary>
        /// Build a basic VMeshGrid from geometry and subdivide it to the target segment count.
        /// </summary>
        public static VMeshGrid? BuildAdjVMesh(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            ProfileCurve profile,
            int targetSeg,
            HalfEdgeMesh mesh,
            ProfileCurve? profileSeg2 = null,
            List<EdgeHalf>? edgeHalfs = null)
        {
            // Seeds a two-segment grid from the ring and its section arcs, then doubles and
            // interpolates it up to targetSeg. Returns null when fewer than two ring vertices are
            // reachable.
            int n = bevelVertex.BoundVertCount;
            if (n < 2) return null;

            var ringBvIndices = new List<int>();
            int curBv = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < n; i++)
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                ringBvIndices.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
                if (curBv == bevelVertex.FirstBoundVertIndex) break;
            }
            // n becomes the length actually walked.
            n = ringBvIndices.Count;
            if (n < 2) return null;


            // Edge pair identification
            var edgePairs = IdentifyEdgePairs(CollectBoundaryRing(bevelVertex, boundVerts), boundVerts, bevelVertex);

            // Per-boundVert section arc computation (like Blender vmarc)
            // Each arc may have a different center and radius
            var sectionArcs = ComputeSectionArcs(n, ringBvIndices, boundVerts, bevelEdges, edgePairs, bevelVertex, mesh, edgeHalfs);

            // Create basic V-Mesh: seg 2, N sections
            var grid = new VMeshGrid(n, 2);

            // Ring 0: boundary vertices
            var profileStart = profileSeg2 ?? profile;
            // Seed layout: column 0 of row 0 holds the BoundVert, column 1 the profile midpoint on
            // that section's arc, and slot (0, 1, 1) the inset centre. centerPos accumulates for
            // the centroid.
            Vector3 centerPos = Vector3.zero;
            for (int i = 0; i < n; i++)
            {
                Vector3 bvPos = boundVerts[ringBvIndices[i]].Position;
                grid.Positions[grid.Index(i, 0, 0)] = bvPos;
                centerPos += bvPos;

                // A valid arc maps the profile midpoint onto it. UseBlenderMap selects the
                // three-point plane mapping over the circular one.
                if (sectionArcs != null && i < sectionArcs.Length && sectionArcs[i].IsValid)
                {
                    var arc = sectionArcs[i];
                    // The midpoint comes from profileSeg2 when given, otherwise from profile.
                    Vector2 profileMid = profileStart.Evaluate(0.5f);
                    grid.Positions[grid.Index(i, 0, 1)] = arc.UseBlenderMap
                        ? ProfileCurve.MapToWorldBlender(
                            profileMid,
                            arc.Start,
                            arc.Middle,
                            arc.End,
                            arc.PlaneCo,
                            arc.PlaneNo,
                            arc.ProjDir)
                        : ProfileCurve.MapToWorld(
                            profileMid,
                            arc.Center,
                            arc.StartDir,
                            arc.EndDir,
                            arc.Radius);
                }
                else
                {
                    // Fallback: midpoint between BoundVerts
                    int nextIdx = (i + 1) % n;
                    // Without an arc, column 1 is the midpoint between consecutive BoundVerts.
                    Vector3 bvNextPos = boundVerts[ringBvIndices[nextIdx]].Position;
                    grid.Positions[grid.Index(i, 0, 1)] = (bvPos + bvNextPos) * 0.5f;
                }
            }
            // Mean of the boundary positions.
            centerPos /= n;

            // Fullness depends on the final segment count, not on the seed's two segments.
            float fullness = ComputeFullness(profile, targetSeg);

            Vector3 insetCenter;
            // The centre moves from the centroid toward the original vertex by the fullness
            // fraction: 0 keeps the centroid, 1 reaches the vertex, 0.5 stops halfway.
            Vector3 diff = bevelVertex.Position - centerPos;
            if (diff.sqrMagnitude > 1e-12f)
            {
                insetCenter = centerPos + fullness * diff;
            }
            else
            {
                insetCenter = centerPos;
            }

            grid.Positions[grid.Index(0, 1, 1)] = insetCenter;

            // Equivalent slots must match before the first subdivision reads them.
            grid.CopyEquivVerts();

            // Repeatedly subdivide until we reach target segment count.
            while (grid.Seg < targetSeg)
            {
                // Doubling: 2, 4, 8 and so on. A target of 4 is hit exactly; a target of 5
                // overshoots to 8 and is interpolated back.
                grid = CubicSubdiv(grid, profile, profileStart, sectionArcs, boundVerts, ringBvIndices);
            }

            // If targetSeg isn't a power of two, interpolate the final mesh to the target.
            if (grid.Seg != targetSeg)
            {
                // InterpVMesh resamples using boundary and arc-length fractions.
                grid = InterpVMesh(grid, targetSeg, profile, sectionArcs, boundVerts, ringBvIndices);
            }

            return grid;
        }

        // ====================================================================
        // Internal Implementation
        // ====================================================================

        /// <summary>
        /// Cubic subdivision: doubles the VMeshGrid segment count (seg -> seg*2).
        ///
        /// The boundary is first resampled along the section arcs so the bevel
        /// profile shape propagates inward through subdivision.
        /// </summary>
        internal static VMeshGrid CubicSubdiv(
            VMeshGrid gridIn,
            ProfileCurve profile,
            ProfileCurve profileSeg2,
            SectionArc[]? sectionArcs,
            List<BoundVert>? boundVerts,
            List<int>? ringBvIndices)
        {
            // Doubles the grid's resolution. gridIn's boundary row is overwritten with the
            // smoothed samples, so the caller's grid changes during the call.
            int N = gridIn.N;
            int origSeg = gridIn.Seg;
            // Number of source rows per section.
            int origNs2 = origSeg / 2;
            int nseg = origSeg * 2;

            var subdivided = new VMeshGrid(N, nseg);

            // Step 1: sawtooth — copy original row-0 as even vertices
            for (int i = 0; i < N; i++)
            {
                // Each section's corner is kept.
                subdivided.Positions[subdivided.Index(i, 0, 0)] = gridIn.Positions[gridIn.Index(i, 0, 0)];
                // Interior boundary points move to a - (b + c - 2a)/6 and become even columns of
                // the new row.
                for (int j = 1; j < origSeg; j++)
                {
                    Vector3 a = gridIn.Positions[gridIn.Index(i, 0, j)];
                    Vector3 b = gridIn.Positions[gridIn.Index(i, 0, j - 1)];
                    Vector3 c = gridIn.Positions[gridIn.Index(i, 0, j + 1)];
                    Vector3 r = b + c - 2f * a;
                    a = a - 1f / 6f * r;
                    subdivided.Positions[subdivided.CanonIndex(i, 0, j * 2)] = a;
                }
            }

            // Sample the section arcs for the new odd boundary vertices
            for (int i = 0; i < N; i++)
            {
                // New odd boundary columns are sampled from the section arc at j/nseg. For example
                // origSeg = 2 gives nseg = 4 and samples at 0.25 and 0.75.
                for (int j = 1; j <= 2 * origSeg - 1; j += 2)
                {
                    float interpFrac = (float)j / nseg;
                    Vector3 pos;
                    if (sectionArcs != null && i < sectionArcs.Length && sectionArcs[i].IsValid)
                    {
                        var arc = sectionArcs[i];
                        Vector2 profilePoint = profileSeg2.Evaluate(interpFrac);
                        pos = arc.UseBlenderMap
                            ? ProfileCurve.MapToWorldBlender(
                                profilePoint,
                                arc.Start,
                                arc.Middle,
                                arc.End,
                                arc.PlaneCo,
                                arc.PlaneNo,
                                arc.ProjDir)
                            : ProfileCurve.MapToWorld(
                                profilePoint,
                                arc.Center,
                                arc.StartDir,
                                arc.EndDir,
                                arc.Radius);
                    }
                    else
                    {
                        // Simple linear interpolation between adjacent boundary points.
                        Vector3 v1 = subdivided.Positions[subdivided.CanonIndex(i, 0, j - 1)];
                        Vector3 v2 = subdivided.Positions[subdivided.CanonIndex(i, 0, j + 1)];
                        pos = (v1 + v2) * 0.5f;
                    }

                    // Each new sample is then corrected by (a + b - 2*pos)/6 against its two even
                    // neighbours.
                    Vector3 a = subdivided.Positions[subdivided.CanonIndex(i, 0, j - 1)];
                    Vector3 b = subdivided.Positions[subdivided.CanonIndex(i, 0, j + 1)];
                    Vector3 r = a + b - 2f * pos;
                    pos -= 1f / 6f * r;

                    subdivided.Positions[subdivided.CanonIndex(i, 0, j)] = pos;
                }
            }

            // Copy finished boundary points back into the source grid
            subdivided.CopyEquivVerts();
            // The smoothed even points are written back into gridIn's row 0 so that the averaging
            // passes below read the adjusted boundary.
            for (int i = 0; i < N; i++)
            {
                for (int colBorder = 0; colBorder <= origSeg; colBorder++)
                {
                    gridIn.Positions[gridIn.Index(i, 0, colBorder)] = subdivided.Positions[subdivided.CanonIndex(i, 0, colBorder * 2)];
                }
            }
            // Copy the new boundary into gridIn's equivalent slots.
            gridIn.CopyEquivVerts();

            // Step 2: Catmull-Clark subdivision in 4 passes
            // 1. odd-odd (face) vertices: average of 4 surrounding source verts
            // 2. odd-even vertices
            // 3. even-odd vertices
            // 4. even-even vertices (source vertex updates)

            // Pass 1: For each source quad, compute its center (average of 4 corners)
            for (int i = 0; i < N; i++)
            {
                // Face points: each source quad's four corners are averaged into the odd-odd slot
                // at its centre.
                for (int rowp = 0; rowp < origNs2; rowp++)
                {
                    for (int colp = 0; colp < origNs2; colp++)
                    {
                        Vector3 avg =
                            (gridIn.GetCanon(i, rowp, colp) +
                             gridIn.GetCanon(i, rowp, colp + 1) +
                             gridIn.GetCanon(i, rowp + 1, colp) +
                             gridIn.GetCanon(i, rowp + 1, colp + 1)) * 0.25f;
                        subdivided.Positions[subdivided.Index(i, 2 * rowp + 1, 2 * colp + 1)] = avg;
                    }
                }
            }

            // Pass 2: odd-even side vertices
            for (int i = 0; i < N; i++)
            {
                for (int rowp = 0; rowp < origNs2; rowp++)
                {
                    // Vertical edge points: two source points averaged with the two face points
                    // beside them.
                    for (int colp = 1; colp <= origNs2; colp++)
                    {
                        int j = 2 * rowp + 1;
                        int k = 2 * colp;
                        Vector3 avg =
                            (gridIn.GetCanon(i, rowp, colp) +                       // original below
                             gridIn.GetCanon(i, rowp + 1, colp) +                   // original above
                             subdivided.Positions[subdivided.CanonIndex(i, j, k - 1)] +           // face left
                             subdivided.Positions[subdivided.CanonIndex(i, j, k + 1)]) * 0.25f;   // face right
                        subdivided.Positions[subdivided.Index(i, j, k)] = avg;
                    }
                }
            }

            // Pass 3: even-odd side vertices
            for (int i = 0; i < N; i++)
            {
                // Horizontal edge points: two source points averaged with the face points above
                // and below.
                for (int rowp = 1; rowp < origNs2; rowp++)
                {
                    for (int colp = 0; colp < origNs2; colp++)
                    {
                        int j = 2 * rowp;
                        int k = 2 * colp + 1;
                        Vector3 avg =
                            (gridIn.GetCanon(i, rowp, colp) +                       // original left
                             gridIn.GetCanon(i, rowp, colp + 1) +                   // original right
                             subdivided.Positions[subdivided.CanonIndex(i, j - 1, k)] +           // face below
                             subdivided.Positions[subdivided.CanonIndex(i, j + 1, k)]) * 0.25f;   // face above
                        subdivided.Positions[subdivided.Index(i, j, k)] = avg;
                    }
                }
            }

            // Pass 4: even-even vertices
            float fac1 = 0.25f;
            // Weights for the vertex update: plus a quarter of the source point, minus a quarter
            // of the diagonal mean.
            float fac2 = -fac1;

            // Each even-even point is rebuilt from its four edge neighbours, four diagonals and
            // its source position.
            for (int i = 0; i < N; i++)
            {
                for (int rowp = 1; rowp < origNs2; rowp++)
                {
                    for (int colp = 1; colp <= origNs2; colp++)
                    {
                        int j = 2 * rowp;
                        int k = 2 * colp;
                        Vector3 val1 =
                            (subdivided.Positions[subdivided.CanonIndex(i, j, k - 1)] +    // left
                             subdivided.Positions[subdivided.CanonIndex(i, j, k + 1)] +    // right
                             subdivided.Positions[subdivided.CanonIndex(i, j - 1, k)] +    // down
                             subdivided.Positions[subdivided.CanonIndex(i, j + 1, k)]) * 0.25f;

                        Vector3 val2 =
                            (subdivided.Positions[subdivided.CanonIndex(i, j - 1, k - 1)] +
                             subdivided.Positions[subdivided.CanonIndex(i, j + 1, k - 1)] +
                             subdivided.Positions[subdivided.CanonIndex(i, j - 1, k + 1)] +
                             subdivided.Positions[subdivided.CanonIndex(i, j + 1, k + 1)]) * 0.25f;

                        subdivided.Positions[subdivided.Index(i, j, k)] =
                            val1 + fac2 * val2 + fac1 * gridIn.GetCanon(i, rowp, colp);
                    }
                }
            }
            // Equivalent slots pick up the new values before the centre is computed.
            subdivided.CopyEquivVerts();

            // Step 3: Sabin corner handling
            float gamma = SabinGamma(N);
            // Negated gamma weights the diagonal sum in the centre formula.
            float ggamma = -gamma;
            Vector3 edgeSum = Vector3.zero;
            Vector3 diagSum = Vector3.zero;

            // Sum the centre's edge neighbours and both diagonal neighbours in each section.
            for (int i = 0; i < N; i++)
            {
                edgeSum += subdivided.Positions[subdivided.Index(i, origSeg, origSeg - 1)];
                diagSum += subdivided.Positions[subdivided.Index(i, origSeg - 1, origSeg - 1)];
                diagSum += subdivided.Positions[subdivided.Index(i, origSeg - 1, origSeg + 1)];
            }
            // The source centre enters with weight gamma.
            Vector3 gridCorner = gridIn.Positions[gridIn.Index(0, origNs2, origNs2)];
            Vector3 centre = edgeSum / N + ggamma / (2f * N) * diagSum + gamma * gridCorner;
            // The centre is written in every section rather than copied by equivalence.
            for (int i = 0; i < N; i++)
            {
                subdivided.Positions[subdivided.Index(i, origSeg, origSeg)] = centre;
            }

            // Resample the boundary onto the section arcs at the new resolution.
            if (sectionArcs != null)
            {
                // Finally row 0 of every section with a valid arc is resampled from the arc at
                // bordcol/nseg. This replaces the averaged boundary with points exactly on the
                // profile.
                for (int i = 0; i < N; i++)
                {
                    if (i < sectionArcs.Length && sectionArcs[i].IsValid)
                    {
                        var arc = sectionArcs[i];
                        for (int bordcol = 0; bordcol <= nseg; bordcol++)
                        {
                            float fbordcol = (float)bordcol / (float)nseg;
                            Vector2 profilePoint = profileSeg2.Evaluate(fbordcol);
                            Vector3 pos = arc.UseBlenderMap
                                ? ProfileCurve.MapToWorldBlender(
                                    profilePoint,
                                    arc.Start,
                                    arc.Middle,
                                    arc.End,
                                    arc.PlaneCo,
                                    arc.PlaneNo,
                                    arc.ProjDir)
                                : ProfileCurve.MapToWorld(
                                    profilePoint,
                                    arc.Center,
                                    arc.StartDir,
                                    arc.EndDir,
                                    arc.Radius);
                            subdivided.Positions[subdivided.Index(i, 0, bordcol)] = pos;
                            int nextI = (i + 1) % N;
                            
                            // Columns from origSeg up to nseg-1 are also written into the next
                            // section's column 0, at row nseg - bordcol. For example nseg = 4
                            // sends columns 2 and 3 to rows 2 and 1.
                            if (bordcol >= origSeg && bordcol < nseg)
                            {
                                subdivided.Positions[subdivided.Index(nextI, nseg - bordcol, 0)] = pos;
                            }
                        }
                    }
                }
            }

            return subdivided;
        }

        /// <summary>
        /// Grid fill interpolation — maps each area of the existing grid
        /// onto the new grid so the shape is preserved, using boundary
        /// and profile length fractions.
        /// </summary>
        internal static VMeshGrid InterpVMesh(
            VMeshGrid gridIn,
            int targetSeg,
            ProfileCurve profile,
            SectionArc[]? sectionArcs,
            List<BoundVert> boundVerts,
            List<int> ringBvIndices)
        {
            // Resamples gridIn to targetSeg. Each output slot is located by arc-length fractions
            // measured along this section's boundary and along the previous section's boundary.
            int N = gridIn.N;
            int origSeg = gridIn.Seg;

            int newSeg = targetSeg;
            int halfseg = newSeg / 2;
            bool odd = newSeg % 2 == 1;
            // Fresh grid at the target resolution.
            var gridOut = new VMeshGrid(N, newSeg);

            for (int i = 0; i < N; i++)
            {
                // Boundary and profile fractions for this section and the previous one
                var secFrac = ComputeBoundaryFractions(gridIn, i);
                // Profile fractions at the new resolution, measured along each section's arc or
                // uniform when the arc is invalid.
                var profFrac = ComputeProfileFractions(profile, sectionArcs, i, newSeg);
                // The previous section wraps, so section 0 pairs with section N-1.
                int prevSection = (i + N - 1) % N;
                var secFracPrev = ComputeBoundaryFractions(gridIn, prevSection);
                var profFracPrev = ComputeProfileFractions(profile, sectionArcs, prevSection, newSeg);

                // Interior grid fill
                for (int r = 0; r < halfseg + (odd ? 1 : 0); r++)
                {
                    // Rows 0..halfseg-1, plus the middle row for odd targets, and columns
                    // 0..halfseg of each section.
                    for (int p = 0; p <= halfseg; p++)
                    {
                        // fraction of section by angle
                        float sectionAngle = p < profFrac.Length ? profFrac[p] : 1f;
                        // Locate column p's profile fraction inside this section's source
                        // boundary, as a source column k plus a fraction restK.
                        InterpRange(secFrac, origSeg, sectionAngle,
                            out int k, out float restK);

                        // fraction of section by distance to prev section
                        float prevSectionAngle = (newSeg - r) < profFracPrev.Length ?
                                                  profFracPrev[newSeg - r] : 0f;
                        // The previous section's boundary, read at column newSeg - r, locates the
                        // row.
                        InterpRange(secFracPrev, origSeg, prevSectionAngle,
                            out int kp, out float restKp);

                        // A column of the previous section counted from its far end is a row of
                        // this one. The negated fraction marks how far the point lies below that
                        // row.
                        int kSrc = origSeg - kp;
                        float rem = -restKp;

                        // A negative remainder means the source row lies one step back.
                        if (rem > -1e-6f)
                        {
                            // A zero remainder means the point sits exactly on that row.
                            rem = 0f;
                        }
                        else
                        {
                            // Otherwise step one row back and keep the complementary fraction; for
                            // example a fraction of 0.25 gives one row lower with rem 0.75.
                            kSrc--;
                            rem = 1f + rem;
                        }

                        // Clamp to rows and columns that exist in the source.
                        kSrc = Mathf.Clamp(kSrc, 0, gridIn.Ns2);
                        k = Mathf.Clamp(k, 0, origSeg);

                        Vector3 pos;
                        if (rem < 1e-6f && restK < 1e-6f)
                        {
                            // On a source grid point the position is copied directly.
                            pos = gridIn.GetCanon(i, kSrc, k);
                        }
                        else
                        {
                            // A zero fraction or the last row or column collapses that axis, so
                            // reads never go past the grid.
                            int kRow = (rem < 1e-6f || kSrc >= gridIn.Ns2) ? 0 : 1;
                            int kCol = (restK < 1e-6f || k >= origSeg) ? 0 : 1;

                            Vector3 v00 = gridIn.GetCanon(i, kSrc, k);
                            Vector3 v01 = gridIn.GetCanon(i, kSrc, k + kCol);
                            Vector3 v11 = gridIn.GetCanon(i, kSrc + kRow, k + kCol);
                            Vector3 v10 = gridIn.GetCanon(i, kSrc + kRow, k);

                            // Bilinear blend of the four surrounding source points.
                            pos = Vector3.Lerp(
                                Vector3.Lerp(v00, v01, restK),
                                Vector3.Lerp(v10, v11, restK),
                                rem);
                        }

                        // Write the slot for section i.
                        gridOut.Positions[gridOut.Index(i, r, p)] = pos;
                    }
                }
            }

            if (!odd) // If even, set center to the source grid's center.
            {
                // Even targets take their centre from the source grid's centre.
                Vector3 sum = gridIn.GetCenter();
                
                gridOut.Positions[gridOut.Index(0, halfseg, halfseg)] = sum;
            }

            // Copy to equivalent slots before returning.
            gridOut.CopyEquivVerts();
            return gridOut;
        }

        // ====================================================================
        // Section Arc Computation (like Blender vmarc)
        // ====================================================================

        private static SectionArc[]? ComputeSectionArcs(
            int N,
            List<int> ringBvIndices,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            List<EdgePairInfo> edgePairs,
            BevelVertex bevelVertex,
            HalfEdgeMesh mesh,
            List<EdgeHalf>? edgeHalfs = null)
        {
            // One arc per section, from BoundVert i to BoundVert i+1. Miter arcs are tried first,
            // then an arc about the bevel edge's fillet centre, and finally an arc about the
            // original vertex.
            var arcs = new SectionArc[N];

            // Build a lookup: for each boundary ring vertex, which edge does it belong to?
            var bvToEdge = new Dictionary<int, int>();
            // Each pair's left BoundVert maps to its edge; the first pair seen wins.
            foreach (var pair in edgePairs)
            {
                if (!bvToEdge.ContainsKey(pair.LeftBvIndex))
                    bvToEdge[pair.LeftBvIndex] = pair.EdgeIndex;
            }

            for (int i = 0; i < N; i++)
            {
                // The section runs from this BoundVert to the next ring BoundVert.
                int bvIdx = ringBvIndices[i];
                int nextBvIdx = ringBvIndices[(i + 1) % N];
                var bv = boundVerts[bvIdx];
                var nextBv = boundVerts[nextBvIdx];

                Vector3 A = bv.Position;
                Vector3 B = nextBv.Position;

                // Miter arcs take precedence.
                if (edgeHalfs != null && TryComputeMiterSectionArc(
                        bv, nextBv, A, B, bevelVertex, mesh, edgeHalfs, out var miterArc))
                {
                    // A miter arc replaces every other kind.
                    arcs[i] = miterArc;
                    continue;
                }

                // Check if this boundary VERTEX is an edge endpoint.
                int edgeIdx = -1;
                // The edge comes from the pair map, or from the BoundVert's own beveled edge half
                // when that is in range.
                if (bvToEdge.TryGetValue(bvIdx, out int mappedEdge) && mappedEdge >= 0 && mappedEdge < bevelEdges.Count)
                {
                    edgeIdx = mappedEdge;
                }
                else if (edgeHalfs != null && bv.EbevIndex >= 0 && bv.EbevIndex < edgeHalfs.Count)
                {
                    int fallbackEdge = edgeHalfs[bv.EbevIndex].BevelEdgeIndex;
                    if (fallbackEdge >= 0 && fallbackEdge < bevelEdges.Count)
                        edgeIdx = fallbackEdge;
                }

                if (edgeIdx >= 0)
                {
                    // ====================================================================
                    // EDGE VMARC: circular arc around the fillet center of the bevel edge.
                    // ====================================================================
                    var edge = bevelEdges[edgeIdx];
                    // The fillet centre is computed from the vertex, both face normals, the edge
                    // direction and the offset.
                    Vector3 feArc = GeometryMath.FilletArcCenter(
                        bevelVertex.Position,
                        edge.FaceLeftNormal,
                        edge.FaceRightNormal,
                        edge.Direction,
                        edge.Offset);

                    Vector3 startDir = A - feArc;
                    Vector3 endDir = B - feArc;

                    // Radius is the distance from the fillet centre to the section start.
                    float r = startDir.magnitude;
                    if (r > 1e-6f && startDir.sqrMagnitude > 1e-12f && endDir.sqrMagnitude > 1e-12f)
                    {
                        // Intersect the bevel edge line with the boundary chord; the hit point
                        // is the profile middle, the edge direction the projection direction.
                        Vector3 edgeV0 = mesh.GetVertex(edge.V0).Position;
                        // The edge line is intersected with the chord; a hit becomes the profile
                        // middle.
                        Vector3 edgeV1 = mesh.GetVertex(edge.V1).Position;
                        // A 0 result means the lines do not meet, which is handled as the parallel
                        // case.
                        bool hasParallel = GeometryMath.IsectLineLine(
                            edgeV0, edgeV1,
                            A, B, out Vector3 mid, out _) == 0;
                        bool useBlenderMap = false;
                        Vector3 planeNo = Vector3.zero;
                        Vector3 projDir = Vector3.zero;

                        if (!hasParallel)
                        {
                            // If mid lies between A and B on the chord, the two directions are
                            // almost opposite, so it is treated as parallel too.
                            Vector3 c1 = mid - A;
                            Vector3 c2 = mid - B;
                            if (c1.sqrMagnitude > 1e-12f && c2.sqrMagnitude > 1e-12f)
                            {
                                Vector3 n1 = c1.normalized;
                                Vector3 n2 = c2.normalized;
                                if (Vector3.Dot(n1, n2) <= -0.9994f)
                                {
                                    hasParallel = true;
                                }
                                else
                                {
                                    // Otherwise the plane through A, B and mid supplies PlaneNo,
                                    // the edge supplies ProjDir, and MapToWorldBlender is
                                    // selected.
                                    Vector3 normal = Vector3.Cross(n1, n2);
                                    if (normal.sqrMagnitude > 1e-12f)
                                    {
                                        planeNo = normal.normalized;
                                        projDir = (edgeV0 - edgeV1).normalized;
                                        useBlenderMap = true;
                                    }
                                }
                            }
                        }

                        // With at least three selected edges and both neighbouring halves beveled,
                        // a handle point can still be built from the two neighbouring edge
                        // directions.
                        if (hasParallel)
                        {
                            // With two beveled neighbours, place the handle at the intersection
                            // of the neighbouring edge directions through both boundary points.
                            if (bevelVertex.SelectedEdgeCount >= 3 && edgeHalfs != null && 
                                bv.EbevIndex >= 0 && bv.EbevIndex < edgeHalfs.Count)
                            {
                                var heBev = edgeHalfs[bv.EbevIndex];
                                if (heBev.PrevIndex >= 0 && heBev.PrevIndex < edgeHalfs.Count &&
                                    heBev.NextIndex >= 0 && heBev.NextIndex < edgeHalfs.Count)
                                {
                                    var hePrev = edgeHalfs[heBev.PrevIndex];
                                    var heNext = edgeHalfs[heBev.NextIndex];
                                    if (hePrev.IsBev && heNext.IsBev)
                                    {
                                        Vector3 origVPos = bevelVertex.Position;
                                        Vector3 otherPrev = mesh.GetVertex(hePrev.OtherVertex).Position;
                                        Vector3 otherNext = mesh.GetVertex(heNext.OtherVertex).Position;
                                        
                                        Vector3 ePrevDir = otherPrev - origVPos;
                                        Vector3 eNextDir = otherNext - origVPos;
                                        if (ePrevDir.sqrMagnitude > 1e-12f && eNextDir.sqrMagnitude > 1e-12f)
                                        {
                                            ePrevDir = ePrevDir.normalized;
                                            eNextDir = eNextDir.normalized;
                                            
                                            // Lines through A along the previous edge and through
                                            // B along the next edge; their crossing is the handle.
                                            Vector3 p1 = A + ePrevDir;
                                            Vector3 p2 = B + eNextDir;
                                            
                                            Vector3 handle;
                                            if (Mathf.Abs(Vector3.Dot(ePrevDir, eNextDir)) < 0.9994f &&
                                                GeometryMath.IsectLineLine(A, p1, B, p2, out handle, out _) != 0)
                                            {
                                                Vector3 t1 = (handle - A);
                                                Vector3 t2 = (handle - B);
                                                if (t1.sqrMagnitude > 1e-12f && t2.sqrMagnitude > 1e-12f)
                                                {
                                                    Vector3 n1 = t1.normalized;
                                                    Vector3 n2 = t2.normalized;
                                                    if (Mathf.Abs(Vector3.Dot(n1, n2)) < 0.9994f)
                                                    {
                                                        Vector3 normal = Vector3.Cross(n1, n2);
                                                        if (normal.sqrMagnitude > 1e-12f)
                                                        {
                                                            normal = normal.normalized;
                                                            // The arc uses the plane mapping with the handle as
                                                            // its middle and the plane normal as its projection
                                                            // direction.
                                                            arcs[i] = new SectionArc
                                                            {
                                                                IsValid = true,
                                                                UseBlenderMap = true,
                                                                Start = A,
                                                                Middle = handle,
                                                                End = B,
                                                                PlaneCo = A,
                                                                PlaneNo = normal,
                                                                ProjDir = normal,
                                                            };
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // No usable handle: the arc is invalid, so callers fall back to chord
                            // midpoints and straight interpolation.
                            arcs[i] = new SectionArc
                            {
                                IsValid = false
                            };
                            continue;
                        }

                        // Circular arc about the fillet centre. Start, Middle and End are kept for
                        // the plane mapping when useBlenderMap is set.
                        arcs[i] = new SectionArc
                        {
                            Center = feArc,
                            StartDir = startDir.normalized,
                            EndDir = endDir.normalized,
                            Radius = r,
                            IsValid = true,
                            UseBlenderMap = useBlenderMap,
                            Start = A,
                            Middle = mid,
                            End = B,
                            PlaneCo = A,
                            PlaneNo = planeNo,
                            ProjDir = projDir
                        };
                        continue;
                    }
                }

                // ====================================================================
                // STANDARD BOUNDARY VMARC: arc around the original vertex.
                // ====================================================================
                Vector3 center = bevelVertex.Position;
                // Default arc about the original vertex, with its radius taken from A. A near-zero
                // radius uses fixed axes and radius 0.01 so mapping still works.
                Vector3 ringStartDir = A - center;
                Vector3 ringEndDir = B - center;
                float ringRadius = ringStartDir.magnitude;

                arcs[i] = new SectionArc
                {
                    Center = center,
                    StartDir = ringRadius > 1e-6f ? ringStartDir.normalized : Vector3.right,
                    EndDir = ringRadius > 1e-6f ? ringEndDir.normalized : Vector3.up,
                    Radius = ringRadius > 1e-6f ? ringRadius : 0.01f,
                    IsValid = true
                };
            }

            return arcs;
        }

        /// <summary>
        /// Blender bevel_set_sabin style arc for miter vertices.
        /// </summary>
        private static bool TryComputeMiterSectionArc(
            BoundVert bv,
            BoundVert nextBv,
            Vector3 bvPos,
            Vector3 nextBvPos,
            BevelVertex bevelVertex,
            HalfEdgeMesh mesh,
            List<EdgeHalf> edgeHalfs,
            out SectionArc arc)
        {
            // Two cases are handled: bv starts an arc while nextBv does not, or the reverse. Any
            // other combination returns false.
            arc = default;
            Vector3 origCo = bevelVertex.Position;

            // bv is arc start: dir1 from bv's first edge, dir2 from nextBv's last edge.
            EdgeHalf heBev, heOther;
            Vector3 dir1, dir2;

            // The arc start's first edge gives dir1 and the next BoundVert's last edge gives dir2.
            if (bv.IsArcStart && !nextBv.IsArcStart &&
                bv.EfirstIndex >= 0 && bv.EfirstIndex < edgeHalfs.Count &&
                nextBv.ElastIndex >= 0 && nextBv.ElastIndex < edgeHalfs.Count)
            {
                heBev = edgeHalfs[bv.EfirstIndex];
                heOther = edgeHalfs[nextBv.ElastIndex];
                // Directions from the original vertex toward each edge's far end.
                dir1 = (mesh.GetVertex(heBev.OtherVertex).Position - origCo).normalized;
                dir2 = (mesh.GetVertex(heOther.OtherVertex).Position - origCo).normalized;

                // Center: intersection of the line through bv along dir2
                // and the line through nextBv along dir1.
                if (TrySolveLineIntersection(
                        bvPos, dir2, nextBvPos, dir1, out float tArc, out _))
                {
                    // The centre is the closest point on the line through bv along dir2 to the
                    // line through nextBv along dir1.
                    Vector3 center = bvPos + tArc * dir2;
                    Vector3 startDir = bvPos - center;
                    Vector3 endDir = nextBvPos - center;
                    float r = startDir.magnitude;
                    // Zero radius or a zero end direction rejects the arc.
                    if (r > 1e-6f && endDir.sqrMagnitude > 1e-12f)
                    {
                        arc = new SectionArc
                        {
                            Center = center,
                            StartDir = startDir / r,
                            EndDir = endDir.normalized,
                            Radius = r,
                            IsValid = true
                        };
                        return true;
                    }
                }

                // Parallel lines give no centre.
                return false;
            }

            // nextBv is arc start: mirror bv's projection onto its last edge.
            if (!bv.IsArcStart && nextBv.IsArcStart &&
                bv.ElastIndex >= 0 && bv.ElastIndex < edgeHalfs.Count)
            {
                // Project bv onto its last edge line from the vertex. The centre is bv + nextBv -
                // projection, the fourth corner of a parallelogram.
                heBev = edgeHalfs[bv.ElastIndex];
                Vector3 refDir = (mesh.GetVertex(heBev.OtherVertex).Position - origCo).normalized;

                float dist = Vector3.Dot(bvPos - origCo, refDir);
                Vector3 projCenter = origCo + dist * refDir;
                Vector3 center = bvPos + nextBvPos - projCenter;

                Vector3 startDir = bvPos - center;
                Vector3 endDir = nextBvPos - center;
                float r = startDir.magnitude;
                if (r > 1e-6f && endDir.sqrMagnitude > 1e-12f)
                {
                    arc = new SectionArc
                    {
                        Center = center,
                        StartDir = startDir / r,
                        EndDir = endDir.normalized,
                        Radius = r,
                        IsValid = true
                    };
                    return true;
                }

                return false;
            }

            // Neither or both BoundVerts start an arc.
            return false;
        }

        private static bool TrySolveLineIntersection(
            Vector3 p1, Vector3 d1,
            Vector3 p2, Vector3 d2,
            out float t, out float s)
        {
            // Closest points between lines p1 + t*d1 and p2 + s*d2, from the standard normal
            // equations. Example: p1 = 0, d1 = x, p2 = (1, -1, 0), d2 = y gives t = s = 1, both at
            // (1, 0, 0).
            float a = Vector3.Dot(d1, d1);
            float b = Vector3.Dot(d1, d2);
            float c = Vector3.Dot(d2, d2);
            Vector3 w0 = p1 - p2;
            float d = Vector3.Dot(d1, w0);
            float e = Vector3.Dot(d2, w0);

            // denom is zero for parallel directions, which are rejected.
            float denom = a * c - b * b;
            if (Mathf.Abs(denom) < 1e-10f)
            {
                t = 0f;
                s = 0f;
                return false;
            }

            t = (b * e - c * d) / denom;
            s = (a * e - b * d) / denom;
            return true;
        }

        // ====================================================================
        // Length fractions
        // ====================================================================

        /// <summary>
        /// Compute cumulative boundary fractions between section's ring-0 points.
        /// </summary>
        private static float[] ComputeBoundaryFractions(VMeshGrid grid, int sectionIdx)
        {
            // Cumulative chord length along row 0 of one section, divided by the total. Example:
            // segment lengths 1, 1, 2 give 0, 0.25, 0.5, 1.
            int nseg = grid.Seg;
            var frac = new float[nseg + 1];

            frac[0] = 0f;
            float total = 0f;
            for (int k = 0; k < nseg; k++)
            {
                total += Vector3.Distance(
                    grid.Positions[grid.Index(sectionIdx, 0, k)],
                    grid.Positions[grid.Index(sectionIdx, 0, k + 1)]);
                frac[k + 1] = total;
            }

            if (total > 0f)
            {
                for (int k = 1; k <= nseg; k++) frac[k] /= total;
            }
            else
            {
                // A zero-length boundary gives all zeros except the last entry, which is 1.
                frac[nseg] = 1f;
            }

            return frac;
        }

        /// <summary>
        /// Compute cumulative profile fractions using the section's arc.
        /// </summary>
        private static float[] ComputeProfileFractions(
            ProfileCurve profile,
            SectionArc[]? arcs,
            int sectionIdx,
            int nsTarget)
        {
            // Cumulative arc length of the profile mapped onto the section arc at nsTarget
            // samples, divided by the total; uniform steps when the arc is invalid.
            var frac = new float[nsTarget + 1];
            frac[0] = 0f;

            Vector3 prev = Vector3.zero;
            float total = 0f;

            if (arcs != null && sectionIdx < arcs.Length && arcs[sectionIdx].IsValid)
            {
                var arc = arcs[sectionIdx];

                // Same mapping choice as in CubicSubdiv: the plane mapping when UseBlenderMap is
                // set, otherwise the circular arc.
                Vector3 Map(Vector2 pt) =>
                    arc.UseBlenderMap
                        ? ProfileCurve.MapToWorldBlender(
                            pt,
                            arc.Start,
                            arc.Middle,
                            arc.End,
                            arc.PlaneCo,
                            arc.PlaneNo,
                            arc.ProjDir)
                        : ProfileCurve.MapToWorld(
                            pt,
                            arc.Center,
                            arc.StartDir,
                            arc.EndDir,
                            arc.Radius);

                prev = Map(profile.Evaluate(0f));

                for (int k = 1; k <= nsTarget; k++)
                {
                    float t = (float)k / nsTarget;
                    Vector3 cur = Map(profile.Evaluate(t));
                    total += Vector3.Distance(prev, cur);
                    frac[k] = total;
                    prev = cur;
                }
            }
            else
            {
                // Fallback: uniform fractions
                for (int k = 1; k <= nsTarget; k++)
                    frac[k] = (float)k / nsTarget;
                // Uniform fractions need no normalization.
                return frac;
            }

            if (total > 0f)
            {
                for (int k = 1; k <= nsTarget; k++) frac[k] /= total;
            }
            else
            {
                // A zero-length arc gives 1 only at the end.
                frac[nsTarget] = 1f;
            }

            return frac;
        }

        /// <summary>
        /// Locate a fraction within a set of cumulative fractions.
        /// </summary>
        private static void InterpRange(
            float[] frac,
            int n,
            float f,
            out int index,
            out float rest)
        {
            // Finds the first interval i with f <= frac[i + 1] and the fraction of f within it.
            // Example: frac {0, 0.25, 0.5, 1}, n = 3, f = 0.6 gives index 2 and rest 0.2.
            for (int i = 0; i < n; i++)
            {
                if (f <= frac[i + 1])
                {
                    float range = frac[i + 1] - frac[i];
                    rest = range > 1e-10f ? (f - frac[i]) / range : 0f;
                    // Keep the right-edge endpoint on the last index.
                    if (i == n - 1 && Mathf.Approximately(rest, 1f))
                    {
                        index = n;
                        rest = 0f;
                        return;
                    }

                    index = i;
                    return;
                }
            }
            // f beyond every entry is clamped to the end.
            index = n;
            rest = 0f;
        }

        // ====================================================================
        // Boundary Column Construction
        // ====================================================================

        /// <summary>
        /// Create a profile-sampled boundary column for a beveled edge.
        /// 
        /// - Row 0: the left boundary vertex
        /// - Rows 1..seg-1: profile points sampled along the edge's fillet arc
        ///   (linear when the edge is flat or degenerate)
        /// - Row seg: the right boundary vertex
        /// </summary>
        private static VertexHandle[]? CreateProfileSampledColumn(
            EdgePairInfo pair,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            BevelVertex bevelVertex,
            ProfileCurve profile,
            int segments,
            HalfEdgeMesh mesh)
        {
            // An invalid edge index gives no column.
            if (pair.EdgeIndex < 0 || pair.EdgeIndex >= bevelEdges.Count)
                return null;

            var edge = bevelEdges[pair.EdgeIndex];
            var leftBv = boundVerts[pair.LeftBvIndex];
            var rightBv = boundVerts[pair.RightBvIndex];

            // Both end vertices must already exist, because they become rows 0 and seg.
            if (!leftBv.MeshVertex.IsValid || !rightBv.MeshVertex.IsValid)
                return null;

            // Create column: seg+1 vertices
            // Row 0 = left boundary (existing offset vertex)
            // Row seg = right boundary (existing offset vertex)
            // Rows 1..seg-1 = profile-sampled vertices
            var column = new VertexHandle[segments + 1];
            column[0] = leftBv.MeshVertex;
            column[segments] = rightBv.MeshVertex;

            // One segment has no interior rows.
            if (segments <= 1)
                return column;

            // Fillet cylinder parameters
            Vector3 filletCenter = GeometryMath.FilletArcCenter(
                bevelVertex.Position,
                edge.FaceLeftNormal,
                edge.FaceRightNormal,
                edge.Direction,
                edge.Offset);

            // Start and end directions from the fillet centre, with the radius taken from the left
            // side.
            Vector3 startDir = (leftBv.Position - filletCenter).normalized;
            Vector3 endDir = (rightBv.Position - filletCenter).normalized;
            float radius = Vector3.Distance(leftBv.Position, filletCenter);

            // Handle flat/degenerate cases
            float dihedral = GeometryMath.AngleBetween(edge.FaceLeftNormal, edge.FaceRightNormal);
            // Near-zero or near-PI dihedral angles, or a zero radius, use straight interpolation
            // instead of the arc.
            bool isFlat = dihedral < BEVEL_EPSILON_BIG || dihedral > 3.1414928f || radius < 1e-6f;

            for (int i = 1; i < segments; i++)
            {
                float t = (float)i / segments;
                Vector3 pos;

                if (isFlat)
                {
                    pos = Vector3.Lerp(leftBv.Position, rightBv.Position, t);
                }
                else
                {
                    pos = ProfileCurve.MapToWorld(profile.Evaluate(t), filletCenter, startDir, endDir, radius);
                }

                // Each interior row adds one new vertex, so every call adds seg - 1 vertices.
                column[i] = mesh.AddVertex(pos);
            }

            return column;
        }

        // ====================================================================
        // Build Cutoff
        // ====================================================================

        /// <summary>
        /// Build a cutoff mesh for a junction: each boundary profile is closed
        /// against cutoff points offset from the boundary vertices.
        /// </summary>
        public static VMeshData BuildCutoff(
            BevelVertex bevelVertex,
            List<BoundVert> boundVerts,
            List<BevelEdge> bevelEdges,
            ProfileCurve profile,
            HalfEdgeMesh mesh)
        {
            // Same junction requirement as the other builders.
            if (!bevelVertex.IsJunction || bevelVertex.SelectedEdgeCount < 2)
                return new VMeshData { IsValid = false };

            int seg = profile.Segments;

            // Collect boundary ring in order
            var ringBvIndices = new List<int>();
            // Walks the ring until it returns to the start or meets an invalid index; this walk
            // has no step limit.
            int startBv = bevelVertex.FirstBoundVertIndex;
            int curBv = startBv;
            do
            {
                if (curBv < 0 || curBv >= boundVerts.Count) break;
                ringBvIndices.Add(curBv);
                curBv = boundVerts[curBv].NextIndex;
            } while (curBv != startBv && curBv >= 0 && curBv < boundVerts.Count);
            int n = ringBvIndices.Count;
            if (n < 2)
                return new VMeshData { IsValid = false };

            // Normal of the original vertex
            Vector3 normal = mesh.GetVertex(bevelVertex.OriginalVertex).Normal;

            // Per-vertex cutoff point: move each boundary vertex along the
            // intersection direction of its own and its predecessor's profile planes.
            var cutoffPos = new Vector3[n];
            // Each BoundVert gets a cutoff point, pushed along the line where its own profile
            // plane meets its predecessor's.
            for (int i = 0; i < n; i++)
            {
                int bvIdx = ringBvIndices[i];
                int bvPrevIdx = ringBvIndices[(i - 1 + n) % n];
                
                var bv = boundVerts[bvIdx];
                var bvPrev = boundVerts[bvPrevIdx];

                // Plane normals of this BoundVert and its predecessor.
                Vector3 planeNo1 = bv.PlaneNo;
                Vector3 planeNo2 = bvPrev.PlaneNo;
                
                // If profile planes degenerate, derive a plane from the profile chord
                if (planeNo1.sqrMagnitude < 1e-12f) {
                    // A missing plane is rebuilt from the profile chord crossed with the direction
                    // toward the original vertex.
                    Vector3 projDirFallback1 = Vector3.Cross(bv.ProfileEnd - bv.ProfileStart, bevelVertex.Position - bv.Position);
                    planeNo1 = projDirFallback1.normalized;
                }
                if (planeNo2.sqrMagnitude < 1e-12f) {
                    Vector3 projDirFallback2 = Vector3.Cross(bvPrev.ProfileEnd - bvPrev.ProfileStart, bevelVertex.Position - bvPrev.Position);
                    planeNo2 = projDirFallback2.normalized;
                }

                // Direction of the intersection of the two planes
                Vector3 projDir = Vector3.Cross(planeNo1, planeNo2);
                // The intersection direction is turned to point against the vertex normal.
                if (Vector3.Dot(projDir, normal) > 0f)
                {
                    // Point away from the vertex normal
                    projDir = -projDir; 
                }

                // Parallel planes give no direction, so the negated vertex normal is used.
                if (projDir.sqrMagnitude < 1e-8f)
                {
                    projDir = -normal;
                }
                projDir = projDir.normalized;

                // Cutoff length: mean of the profile chord lengths over sqrt(2)
                float len1 = Vector3.Distance(bv.ProfileStart, bv.ProfileEnd);
                float len2 = Vector3.Distance(bvPrev.ProfileStart, bvPrev.ProfileEnd);
                // The push length is the mean of the two chord lengths divided by root two.
                // Example: chords of 2 and 2 give about 1.414.
                float autoFillet = (len1 / Mathf.Sqrt(2f) + len2 / Mathf.Sqrt(2f)) / 2f;

                cutoffPos[i] = bv.Position + projDir * autoFillet;
            }

            // Keep separate cutoff points unless a triangle's points coincide
            bool separateCorners = true;
            // A triangle merges into one centre when any two cutoff points lie within 0.001 of
            // each other. Other ring sizes always keep separate points.
            if (n == 3) {
                separateCorners =
                    (cutoffPos[0] - cutoffPos[1]).sqrMagnitude > 1e-6f &&
                    (cutoffPos[0] - cutoffPos[2]).sqrMagnitude > 1e-6f &&
                    (cutoffPos[1] - cutoffPos[2]).sqrMagnitude > 1e-6f;
            }

            // Either keep the cutoff points or merge them into a single center point
            var coords = new List<Vector3>();
            int centerStart = 0;

            if (separateCorners)
            {
                // Separate: one coordinate per cutoff point.
                for (int i = 0; i < n; i++) coords.Add(cutoffPos[i]);
            }
            else
            {
                // Merged: a single averaged centre point.
                Vector3 avg = Vector3.zero;
                for (int i = 0; i < n; i++) avg += cutoffPos[i];
                coords.Add(avg / (float)n);
            }

            // Profile coordinates start after the cutoff or centre entries.
            int centerVertOffset = coords.Count;

            // Each section appends seg + 1 profile points, taken from ProfCo when it has the right
            // length and from the straight chord otherwise.
            for (int i = 0; i < n; i++)
            {
                int bvIdx = ringBvIndices[i];
                var bv = boundVerts[bvIdx];

                if (bv.ProfCo != null && bv.ProfCo.Length == seg + 1)
                {
                    for (int k = 0; k <= seg; k++)
                    {
                        coords.Add(bv.ProfCo[k]);
                    }
                }
                else
                {
                    for (int k = 0; k <= seg; k++)
                    {
                        coords.Add(Vector3.Lerp(bv.ProfileStart, bv.ProfileEnd, (float)k / seg));
                    }
                }
            }

            // Build faces
            var quads = new List<int[]>();
            // Each section's face is its cutoff point, the profile row, then the next cutoff
            // point. In the merged case it is a fan polygon of seg + 2 indices that starts at the
            // centre.
            for (int i = 0; i < n; i++)
            {
                int curStart = centerVertOffset + i * (seg + 1);
                var loop = new List<int>();
                if (separateCorners)
                    loop.Add(centerStart + i);
                else
                    loop.Add(centerStart);

                for (int k = 0; k <= seg; k++)
                    loop.Add(curStart + k);

                if (separateCorners)
                    loop.Add(centerStart + (i + 1) % n);

                quads.Add(loop.ToArray());
            }

            // A polygon through the separate cutoff points closes the middle.
            if (separateCorners)
            {
                var tri = new int[n];
                for (int i = 0; i < n; i++) tri[i] = centerStart + i;
                quads.Add(tri);
            }

            // Create mesh vertices
            var meshVertices = new VertexHandle[coords.Count];
            // Cutoff and centre points always get new vertices.
            if (separateCorners)
            {
                for (int i = 0; i < n; i++)
                    meshVertices[centerStart + i] = mesh.AddVertex(coords[centerStart + i]);
            }
            else
            {
                meshVertices[centerStart] = mesh.AddVertex(coords[centerStart]);
            }

            for (int i = 0; i < n; i++)
            {
                int curStart = centerVertOffset + i * (seg + 1);
                var boundaryBv = boundVerts[ringBvIndices[i]];

                for (int k = 0; k <= seg; k++)
                {
                    int vIdx = curStart + k;
                    // The profile's first point reuses this BoundVert's vertex and its last reuses
                    // the next BoundVert's, with the positions snapped to match.
                    if (k == 0 && boundaryBv.MeshVertex.IsValid)
                    {
                        meshVertices[vIdx] = boundVerts[ringBvIndices[i]].MeshVertex;
                        coords[vIdx] = boundVerts[ringBvIndices[i]].Position;
                        continue;
                    }
                    if (k == seg && boundVerts[ringBvIndices[(i + 1) % n]].MeshVertex.IsValid)
                    {
                        meshVertices[vIdx] = boundVerts[ringBvIndices[(i + 1) % n]].MeshVertex;
                        coords[vIdx] = boundVerts[ringBvIndices[(i + 1) % n]].Position;
                        continue;
                    }
                    meshVertices[vIdx] = mesh.AddVertex(coords[vIdx]);
                }
            }

            // Boundary columns
            var boundaryRow = new VertexHandle[n][];
            // Each section's boundary row is its profile row.
            for (int i = 0; i < n; i++)
            {
                int curStart = centerVertOffset + i * (seg + 1);
                boundaryRow[i] = new VertexHandle[seg + 1];
                for (int k = 0; k <= seg; k++)
                    boundaryRow[i][k] = meshVertices[curStart + k];
            }

            var edgeBoundaryColumns = new Dictionary<int, VertexHandle[]>();
            var gapBoundaryColumns = new Dictionary<long, VertexHandle[]>();

            // The first section carrying each edge index provides that edge's column.
            for (int i = 0; i < n; i++)
            {
                var bv = boundVerts[ringBvIndices[i]];
                if (bv.EdgeIndex >= 0 && !edgeBoundaryColumns.ContainsKey(bv.EdgeIndex))
                {
                    edgeBoundaryColumns[bv.EdgeIndex] = boundaryRow[i];
                }
            }

            // Gaps use PairKey of consecutive BoundVerts and hold the end of each profile; the
            // first key written wins.
            for (int i = 0; i < n; i++)
            {
                int nextRingIdx = (i + 1) % n;
                int bv1Idx = ringBvIndices[i];
                int bv2Idx = ringBvIndices[nextRingIdx];
                long pairKey = PairKey(bv1Idx, bv2Idx);
                
                var vL = boundaryRow[i][seg];
                if (!gapBoundaryColumns.ContainsKey(pairKey))
                    gapBoundaryColumns[pairKey] = new[] { vL };
            }

            // CenterVertexIndex is 0 only when the centre was merged.
            return new VMeshData
            {
                IsValid = true,
                RingCount = n,
                Segments = seg,
                Positions = coords.ToArray(),
                MeshVertices = meshVertices,
                ColumnsPerSection = seg + 1,
                CenterVertexIndex = separateCorners ? -1 : 0,
                Quads = quads.ToArray(),
                BvToSectionIndex = CreateBvToSectionMap(bevelVertex, boundVerts, n),
                BoundaryRow = boundaryRow,
                EdgeBoundaryColumns = edgeBoundaryColumns,
                GapBoundaryColumns = gapBoundaryColumns
            };
        }

        // ====================================================================
        // GenerateFaces
        // Converts VMeshData quads into (boundary vertex list, outward normal) pairs.
        // ====================================================================

        /// <summary>
        /// Convert VMeshData quads into (boundary VertexHandle list, outward normal) pairs.
        /// The winding of all faces is oriented by the first valid face.
        /// </summary>
        public static List<(List<VertexHandle> boundary, Vector3 normal)> GenerateFaces(
            VMeshData vmesh,
            HalfEdgeMesh mesh,
            BevelVertex bevelVertex = default,
            List<BoundVert>? boundVerts = null,
            List<EdgeHalf>? edgeHalfs = null,
            bool affectVertices = false)
        {
            // Converts the quads into vertex loops with Newell normals. A single flip decision,
            // taken from the first usable face, is applied to every face.
            var result = new List<(List<VertexHandle>, Vector3)>();
            // Results without vertices or quads, such as weld output, produce no faces.
            if (!vmesh.IsValid || vmesh.MeshVertices == null || vmesh.Quads == null)
                return result;

            // Reference point for orientation. Use original vertex position if available.
            Vector3 origVertPos;
            // The orientation reference is the original vertex, then the centre slot, then the
            // mean of all positions.
            if (bevelVertex.OriginalVertex.IsValid)
            {
                origVertPos = bevelVertex.Position;
            }
            else if (vmesh.CenterVertexIndex >= 0 && vmesh.CenterVertexIndex < vmesh.Positions.Length)
            {
                origVertPos = vmesh.Positions[vmesh.CenterVertexIndex];
            }
            else
            {
                origVertPos = Vector3.zero;
                for (int i = 0; i < vmesh.Positions.Length; i++)
                    origVertPos += vmesh.Positions[i];
                if (vmesh.Positions.Length > 0)
                    origVertPos /= vmesh.Positions.Length;
            }

            // The flip decision is made once and applied to all later faces.
            bool forceSawtoothFlip = false;
            bool quadOrientDone = false;
            foreach (var q in vmesh.Quads)
            {
                // Null or short index arrays are skipped.
                if (q == null || q.Length < 3) continue;

                var faceVerts = new List<VertexHandle>();
                foreach (int idx in q)
                {
                    // Negative, out-of-range or invalid indices are dropped, as are consecutive
                    // repeats. This collapses quads whose corners share a slot; for example
                    // indices 5, 5, 7, 8 leave three vertices.
                    if (idx < 0 || idx >= vmesh.MeshVertices.Length) continue;
                    var vh = vmesh.MeshVertices[idx];
                    if (!vh.IsValid) continue;

                    if (faceVerts.Count > 0 && faceVerts[faceVerts.Count - 1] == vh)
                        continue;
                    faceVerts.Add(vh);
                }
                // Drop a last vertex that repeats the first.
                if (faceVerts.Count > 1 && faceVerts[0] == faceVerts[faceVerts.Count - 1])
                    faceVerts.RemoveAt(faceVerts.Count - 1);

                if (faceVerts.Count >= 3)
                {
                    // The Newell normal follows the loop's winding.
                    var normal = QuadReconstructor.ComputeNewellNormal(mesh, faceVerts);

                    // Orient by the first face: flip when its normal points back
                    // toward the original vertex.
                    if (!quadOrientDone)
                    {
                        Vector3 faceCenter = Vector3.zero;
                        for (int vi = 0; vi < faceVerts.Count; vi++)
                            faceCenter += mesh.GetVertex(faceVerts[vi]).Position;
                        faceCenter /= faceVerts.Count;
                        Vector3 centerDir = faceCenter - origVertPos;
                        // The first face flips when its normal points back toward the reference
                        // point.
                        if (centerDir.sqrMagnitude > 1e-12f && Vector3.Dot(normal, centerDir) < 0f)
                        {
                            forceSawtoothFlip = true;
                        }

                        // Seam check: if the first face starts with the first boundary
                        // edge in forward order, keep it; if in reverse order, flip.
                        if (vmesh.BoundaryRow != null &&
                            vmesh.BoundaryRow.Length > 0 &&
                            vmesh.BoundaryRow[0] != null &&
                            vmesh.BoundaryRow[0].Length >= 2)
                        {
                            var e1 = vmesh.BoundaryRow[0][0];
                            var e2 = vmesh.BoundaryRow[0][1];
                            // If the first face starts with BoundaryRow[0]'s first two vertices in
                            // order, it is not flipped; if they appear in reverse at its end, it
                            // is flipped.
                            if (e1.IsValid && e2.IsValid && e1 != e2 && faceVerts.Count >= 2)
                            {
                                bool matchForward = (faceVerts[0] == e1 && faceVerts[1] == e2);
                                bool matchReverse = (faceVerts[faceVerts.Count - 1] == e2 &&
                                                     faceVerts[faceVerts.Count - 2] == e1);
                                if (matchForward && forceSawtoothFlip)
                                    forceSawtoothFlip = false;
                                else if (matchReverse && !forceSawtoothFlip)
                                    forceSawtoothFlip = true;
                            }
                        }

                        quadOrientDone = true;
                    }

                    // Reversing the loop and negating the normal keep the two consistent.
                    if (forceSawtoothFlip)
                    {
                        faceVerts.Reverse();
                        normal = -normal;
                    }

                    result.Add((faceVerts, normal));
                }
            }

            // Checks whether the quads already contain a centre: a polygon of RingCount indices,
            // or a fan of Segments + 2 indices that starts at the centre vertex, such as
            // BuildCutoff's merged faces.
            bool isEvenEdgeVMesh = false;
            if (vmesh.Quads != null)
            {
                foreach (var q in vmesh.Quads)
                {
                    // A polygon with RingCount indices shows a centre N-gon is already among the
                    // quads, so none is added below. A fan from the centre vertex across a whole
                    // profile (Segments + 2 indices) also closes the middle.
                    if (q != null && (q.Length == vmesh.RingCount ||
                        (q.Length == vmesh.Segments + 2 && vmesh.CenterVertexIndex >= 0 && q[0] == vmesh.CenterVertexIndex)))
                    {
                        isEvenEdgeVMesh = true;
                        break;
                    }
                }
            }

            // Center polygon for odd segments without a center face among the quads:
            // walk the middle boundary vertex of each section.
            if (vmesh.Segments % 2 == 1 && vmesh.BoundaryRow != null &&
                vmesh.RingCount >= 3 && !isEvenEdgeVMesh)
            {
                // The centre ring takes the middle column of each section's boundary row.
                int halfSeg = vmesh.Segments / 2;
                var centerRing = new List<VertexHandle>();
                for (int i = 0; i < vmesh.RingCount; i++)
                {
                    if (vmesh.BoundaryRow[i] != null && halfSeg < vmesh.BoundaryRow[i].Length)
                    {
                        var vh = vmesh.BoundaryRow[i][halfSeg];
                        if (vh.IsValid) centerRing.Add(vh);
                    }
                }
                if (centerRing.Count >= 3)
                {
                    // The centre face follows the same flip decision as the other faces.
                    var centerNormal = QuadReconstructor.ComputeNewellNormal(mesh, centerRing);

                    if (forceSawtoothFlip)
                    {
                        centerRing.Reverse();
                        centerNormal = -centerNormal;
                    }

                    result.Add((centerRing, centerNormal));
                }
            }

            return result;
        }

        // ====================================================================
        // Edge pairs and boundary ring
        // ====================================================================

        private static List<EdgePairInfo> IdentifyEdgePairs(
            List<int> boundary,
            List<BoundVert> boundVerts,
            BevelVertex bevelVertex)
        {
            // Pairs each beveled edge's side-0 and side-1 BoundVerts; each edge index is resolved
            // at most once.
            var result = new List<EdgePairInfo>();
            var resolved = new HashSet<int>();

            // BoundVerts outside the ring are matched to this vertex through BevelVertexIndex.
            int bvIdx = bevelVertex.Index;

            // Pass 1: pair verts that share an edge index within the ring
            for (int i = 0; i < boundary.Count; i++)
            {
                var bv = boundVerts[boundary[i]];
                // Pass 1 starts from side-0 ring members and looks for the side-1 BoundVert of the
                // same edge within the ring.
                if (bv.EdgeIndex < 0 || bv.EdgeSide != 0 || resolved.Contains(bv.EdgeIndex)) continue;

                int otherSideIdx = -1;
                for (int j = 0; j < boundary.Count; j++)
                {
                    var other = boundVerts[boundary[j]];
                    if (other.EdgeIndex == bv.EdgeIndex && other.EdgeSide == 1)
                    {
                        otherSideIdx = boundary[j];
                        break;
                    }
                }

                // Found pairs are recorded and their edge marked resolved.
                if (otherSideIdx >= 0)
                {
                    result.Add(new EdgePairInfo
                    {
                        LeftBvIndex = boundary[i],
                        RightBvIndex = otherSideIdx,
                        EdgeIndex = bv.EdgeIndex
                    });
                    resolved.Add(bv.EdgeIndex);
                }
            }

            // Pass 2: for unresolved edge indices, find the other-side vert outside the ring
            // and map it back to a ring vert sharing the same mesh vertex.
            var allBoundaryBvs = new HashSet<int>(boundary);
            // Pass 2 handles edges with only one side on the ring.
            for (int i = 0; i < boundary.Count; i++)
            {
                var bv = boundVerts[boundary[i]];
                if (bv.EdgeIndex < 0 || resolved.Contains(bv.EdgeIndex)) continue;

                int otherSide = bv.EdgeSide == 0 ? 1 : 0;

                int otherSideIdx = -1;
                // Search BoundVerts of the same vertex outside the ring for the opposite side.
                for (int j = 0; j < boundVerts.Count; j++)
                {
                    if (allBoundaryBvs.Contains(j)) continue;
                    var other = boundVerts[j];
                    if (other.BevelVertexIndex == bvIdx &&
                        other.EdgeIndex == bv.EdgeIndex &&
                        other.EdgeSide == otherSide)
                    {
                        otherSideIdx = j;
                        break;
                    }
                }

                if (otherSideIdx >= 0)
                {
                    var otherBv = boundVerts[otherSideIdx];
                    VertexHandle otherMesh = otherBv.MeshVertex;
                    int inRingMatch = otherSideIdx;
                    // A ring member sharing the outside BoundVert's mesh vertex replaces it;
                    // otherwise the outside index is kept.
                    if (otherMesh.IsValid)
                    {
                        foreach (var tIdx in boundary)
                        {
                            if (boundVerts[tIdx].MeshVertex == otherMesh)
                            {
                                inRingMatch = tIdx;
                                break;
                            }
                        }
                    }

                    // The side-0 BoundVert is always Left and the side-1 one always Right.
                    int leftIdx = bv.EdgeSide == 0 ? boundary[i] : inRingMatch;
                    int rightIdx = bv.EdgeSide == 1 ? boundary[i] : inRingMatch;

                    result.Add(new EdgePairInfo
                    {
                        LeftBvIndex = leftIdx,
                        RightBvIndex = rightIdx,
                        EdgeIndex = bv.EdgeIndex
                    });
                    resolved.Add(bv.EdgeIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the boundary vertices of a bevel vertex in ring order, then insert
        /// any other boundary verts of this vertex after their predecessor.
        /// </summary>
        private static List<int> CollectBoundaryRing(BevelVertex bv, List<BoundVert> boundVerts)
        {
            // An empty ring gives an empty list.
            var result = new List<int>();
            if (bv.BoundVertCount == 0 || bv.FirstBoundVertIndex < 0)
                return result;

            int cur = bv.FirstBoundVertIndex;
            for (int i = 0; i < bv.BoundVertCount; i++)
            {
                if (cur < 0 || cur >= boundVerts.Count) break;
                result.Add(cur);
                cur = boundVerts[cur].NextIndex;
                if (cur == bv.FirstBoundVertIndex) break;
            }

            var ringSet = new HashSet<int>(result);
            var missingGap = new List<int>();

            // Other BoundVerts of this vertex that have a mesh vertex but were not reached by the
            // walk.
            for (int i = 0; i < boundVerts.Count; i++)
            {
                if (ringSet.Contains(i)) continue;
                var b = boundVerts[i];
                if (b.BevelVertexIndex != bv.Index) continue;
                if (!b.MeshVertex.IsValid) continue;
                missingGap.Add(i);
            }

            // Each one is inserted after its PrevIndex when that is already in the list, otherwise
            // appended. Later insertions see earlier ones, in ascending index order.
            foreach (var gapIdx in missingGap)
            {
                var gap = boundVerts[gapIdx];
                int insertPos = -1;
                for (int i = 0; i < result.Count; i++)
                {
                    if (result[i] == gap.PrevIndex)
                    {
                        insertPos = i + 1;
                        break;
                    }
                }

                if (insertPos >= 0 && insertPos <= result.Count)
                    result.Insert(insertPos, gapIdx);
                else
                    result.Add(gapIdx);
            }

            return result;
        }

        // ================================================================
        // Helpers
        // ================================================================

        private static float ComputeFullness(ProfileCurve profile, int segments)
        {
            // For a custom profile, fullness is the mean of all point coordinates, sum(x + y)/(2 *
            // count). Example: points (0, 0) and (1, 1) give 0.5.
            if (profile.Type == ProfileType.Custom)
            {
                if (profile.Points == null || profile.Points.Length == 0)
                    return 0.5f;
                float sum = 0f;
                for (int i = 0; i < profile.Points.Length; i++)
                    sum += profile.Points[i].x + profile.Points[i].y;
                return sum / (2f * profile.Points.Length);
            }
            else
            {
                // Tabulated fullness values for shape 0.5
                if (Mathf.Approximately(profile.Shape, 0.5f) && segments >= 1 && segments <= 11)
                {
                    // Lookup by segments - 1 for shape 0.5 with 1 to 11 segments.
                    float[] shape05 = { 0f, 0.559f, 0.642f, 0.551f, 0.646f, 0.624f, 0.646f, 0.619f, 0.647f, 0.639f, 0.647f };
                    return shape05[segments - 1];
                }

                // Otherwise a linear fit in Shape, with a small segment term, clamped to 0..1.
                // Example: even, shape 0.5, 12 segments gives about 0.599.
                if (segments % 2 == 0)
                {
                    // Even segments: linear fit
                    return Mathf.Clamp01(2.4506f * profile.Shape - 0.000003f * segments - 0.6266f);
                }
                else
                {
                    // Odd segments: linear fit
                    return Mathf.Clamp01(2.3635f * profile.Shape + 0.000152f * segments - 0.6060f);
                }
            }
        }

        internal static float SabinGamma(int n)
        {
            // Fixed values for 3 to 6 sections. Other counts solve x^3 + b*x + c = 0 by Newton
            // steps from 1, with b and c derived from cos(PI/n), and then form gamma, clamped to
            // 0..1.
            switch (n)
            {
                case 3: return 0.06524758f;
                case 4: return 1f / 4f;
                case 5: return 0.40198344f;
                case 6: return 0.52342325f;
                default:
                {
                    float ang = Mathf.Cos(Mathf.PI / n);
                    float b = (4f * ang * ang - 3f);
                    float c = (-2f * ang);
                    float cur = 1.0f;

                    for (int i = 0; i < 30; i++)
                    {
                        float f = cur * cur * cur + b * cur + c;
                        float d = 3f * cur * cur + b;
                        if (Mathf.Abs(d) < 1e-12f) break;
                        float next = cur - f / d;
                        if (Mathf.Abs(next - cur) < 1e-10f) break;
                        cur = next;
                    }

                    float a = cur * cur * (ang * cur + 1f);
                    // Guard against dividing by zero.
                    if (Mathf.Abs(a) < 1e-12f) return 0.25f;
                    float gamma = (ang * cur + 2f * ang * ang - 1f) / a;
                    return Mathf.Clamp01(gamma);
                }
            }
        }

        /// <summary>
        /// Independent of order: EdgeKey(7, 3) equals EdgeKey(3, 7), with 3 in the high half and 7
        /// in the low half.
        /// </summary>
        private static long EdgeKey(int a, int b)
        {
            int lo = a < b ? a : b;
            int hi = a < b ? b : a;
            return ((long)lo << 32) | (uint)hi;
        }

        /// <summary>
        /// Smallest lg with 2^lg &gt;= n. Example: n = 5 gives 3; n &lt;= 1 gives 0.
        /// </summary>
        private static int CeilLog2(int n)
        {
            int lg = 0;
            int power = 1;
            while (power < n) { power <<= 1; lg++; }
            return lg;
        }

        /// <summary>
        /// n &amp; (n - 1) clears the lowest set bit, so only powers of two give zero: 8 passes, 6
        /// fails, and 0 and negatives fail.
        /// </summary>
        private static bool IsPowerOfTwo(int n)
        {
            return n > 0 && (n & (n - 1)) == 0;
        }

        /// <summary>
        /// Creates the list on first use and skips values already present, using a linear search.
        /// </summary>
        private static void AddToDict(Dictionary<int, List<long>> dict, int key, long value)
        {
            if (!dict.TryGetValue(key, out var list))
                dict[key] = list = new List<long>();
            if (!list.Contains(value)) list.Add(value);
        }

        /// <summary>
        /// Same as above, for int lists.
        /// </summary>
        private static void AddToDict(Dictionary<int, List<int>> dict, int key, int value)
        {
            if (!dict.TryGetValue(key, out var list))
                dict[key] = list = new List<int>();
            if (!list.Contains(value)) list.Add(value);
        }

        /// <summary>
        /// Walks the ring until it returns to the start, reporting the first BoundVert with
        /// AnySeam.
        /// </summary>
        private static bool HasAnySeam(BevelVertex bv, List<BoundVert> boundVerts)
        {
            if (bv.BoundVertCount <= 0) return false;
            int cur = bv.FirstBoundVertIndex;
            int loopStart = cur;
            do
            {
                if (cur < 0 || cur >= boundVerts.Count) break;
                if (boundVerts[cur].AnySeam) return true;
                cur = boundVerts[cur].NextIndex;
            } while (cur != loopStart && cur >= 0);
            return false;
        }

        /// <summary>
        /// Find the first two half-edges of face f incident to vertex v.
        /// </summary>
        public static (HalfEdgeHandle e1, HalfEdgeHandle e2) GetIncidentEdges(
            HalfEdgeMesh mesh,
            FaceHandle f,
            VertexHandle v)
        {
            // The first two half-edges of face f that start or end at v; either stays Invalid when
            // absent.
            var e1 = HalfEdgeHandle.Invalid;
            var e2 = HalfEdgeHandle.Invalid;
            if (!f.IsValid) return (e1, e2);

            foreach (var he in mesh.GetFaceHalfEdges(f))
            {
                if (mesh.GetHalfEdge(he).Origin == v || mesh.GetDestination(he) == v)
                {
                    if (!e1.IsValid) e1 = he;
                    else if (!e2.IsValid) { e2 = he; break; }
                }
            }
            return (e1, e2);
        }

        /// <summary>
        /// Choose between two candidate edges the one closer to a coordinate.
        /// </summary>
        public static HalfEdgeHandle FindCloserEdge(
            HalfEdgeMesh mesh,
            Vector3 co,
            HalfEdgeHandle e1,
            HalfEdgeHandle e2)
        {
            // Compares squared distances to the two segments; a tie returns e2.
            var he1 = mesh.GetHalfEdge(e1);
            var he2 = mesh.GetHalfEdge(e2);
            Vector3 v1a = mesh.GetVertex(he1.Origin).Position;
            Vector3 v1b = mesh.GetVertex(mesh.GetDestination(e1)).Position;
            Vector3 v2a = mesh.GetVertex(he2.Origin).Position;
            Vector3 v2b = mesh.GetVertex(mesh.GetDestination(e2)).Position;

            float d1 = GeometryMath.DistSqToLineSegment(co, v1a, v1b);
            float d2 = GeometryMath.DistSqToLineSegment(co, v2a, v2b);
            return d1 < d2 ? e1 : e2;
        }

        /// <summary>
        /// Point-in-face 2D test.
        /// </summary>
        public static bool FacePointInsideTest(HalfEdgeMesh mesh, FaceHandle face, Vector3 point)
        {
            // Projects the face polygon and the point into 2D by dropping the dominant axis of the
            // face normal, then tests containment.
            if (!face.IsValid) return false;
            var faceVerts = mesh.GetFaceVertices(face);
            if (faceVerts.Count < 3) return false;

            int axis = GeometryMath.DominantAxis(mesh.GetFace(face).Normal);
            var polyVectors = new Vector2[faceVerts.Count];
            for (int i = 0; i < faceVerts.Count; i++)
                polyVectors[i] = GeometryMath.ProjectTo2D(mesh.GetVertex(faceVerts[i]).Position, axis);

            var testPoint = GeometryMath.ProjectTo2D(point, axis);
            return GeometryMath.PointInPolygon2D(testPoint, polyVectors, polyVectors.Length);
        }

        /// <summary>
        /// Find up to 3 boundary vertices lying inside face f.
        /// </summary>
        public static int FindFaceInternalBoundVerts(
            BevelVertex bv,
            FaceHandle f,
            List<BoundVert> boundVerts,
            HalfEdgeMesh mesh,
            int[] result3)
        {
            // result3 needs at least three slots; the walk stops after three hits.
            result3[0] = result3[1] = result3[2] = -1;
            if (!f.IsValid) return 0;

            int count = 0;
            int cur = bv.FirstBoundVertIndex;
            int loopStart = cur;

            do
            {
                if (cur < 0 || cur >= boundVerts.Count) break;

                var bndv = boundVerts[cur];
                if (FacePointInsideTest(mesh, f, bndv.Position))
                {
                    result3[count++] = cur;
                    if (count == 3) break;
                }

                cur = bndv.NextIndex;
            } while (cur != loopStart && cur >= 0);

            for (int i = count; i < 3; i++) result3[i] = -1;
            return count;
        }

        /// <summary>
        /// Area of the boundary polygon projected into face f.
        /// </summary>
        public static float ProjectedBoundaryArea(
            BevelVertex bv,
            FaceHandle f,
            List<BoundVert> boundVerts,
            HalfEdgeMesh mesh)
        {
            // Area of the ring projected into face f. BoundVerts inside f keep their position; the
            // others are first moved onto the nearer of f's two edges at the vertex.
            if (!f.IsValid || bv.BoundVertCount <= 0) return 0f;

            // Both incident edges are needed to project outside points.
            var (e1h, e2h) = GetIncidentEdges(mesh, f, bv.OriginalVertex);
            if (!e1h.IsValid || !e2h.IsValid) return 0f;

            int[] faceVerts = new int[3];
            FindFaceInternalBoundVerts(bv, f, boundVerts, mesh, faceVerts);

            int axis = GeometryMath.DominantAxis(mesh.GetFace(f).Normal);

            // Sized for BoundVertCount; i counts the points actually added.
            var polyVectors = new Vector2[bv.BoundVertCount];
            int cur = bv.FirstBoundVertIndex;
            int last = cur;
            int i = 0;

            do
            {
                if (cur < 0 || cur >= boundVerts.Count) break;
                var v = boundVerts[cur];
                var co = v.Position;
                // An inside BoundVert is projected as is; an outside one goes to the closest point
                // on the closer edge first.
                if (cur == faceVerts[0] || cur == faceVerts[1] || cur == faceVerts[2])
                {
                    polyVectors[i] = GeometryMath.ProjectTo2D(co, axis);
                }
                else
                {
                    var closerEdge = FindCloserEdge(mesh, co, e1h, e2h);
                    var he = mesh.GetHalfEdge(closerEdge);
                    var v1 = mesh.GetVertex(he.Origin).Position;
                    var v2 = mesh.GetVertex(mesh.GetDestination(closerEdge)).Position;
                    var projPt = GeometryMath.ClosestToLineSegment(co, v1, v2);
                    polyVectors[i] = GeometryMath.ProjectTo2D(projPt, axis);
                }

                i++;
                cur = v.NextIndex;
            } while (cur != last && cur >= 0);

            // The area uses only the i points filled.
            return GeometryMath.AreaPolyV2(polyVectors, i);
        }

        /// <summary>
        /// Detect near-zero UV polygon area.
        /// </summary>
        public static bool IsBadUvPoly(
            BevelVertex bv,
            FaceHandle frep,
            List<BoundVert> boundVerts,
            HalfEdgeMesh mesh)
        {
            // An area below BEVEL_EPSILON_BIG counts as bad.
            return ProjectedBoundaryArea(bv, frep, boundVerts, mesh) < BEVEL_EPSILON_BIG;
        }

        // ================================================================
        // Representative faces and snap edges
        // ================================================================

        /// <summary>
        /// Find the best representative face from a list of candidates.
        /// Criteria in order: connected component → (constant) → material index
        /// → center z → center x → center y; the smallest value wins.
        /// </summary>
        public static FaceHandle ChooseRepFace(
            HalfEdgeMesh mesh,
            List<FaceHandle> candidates,
            MathLayerInfo? mathLayerInfo = null)
        {
            // Empty input gives Invalid, and one candidate is returned as is.
            int count = candidates.Count;
            if (count == 0) return FaceHandle.Invalid;
            if (count == 1) return candidates[0];

            // Six attributes per candidate: component, a constant 1, material index, then centre
            // z, x and y.
            float[,] attrs = new float[count, 6];
            bool[] active = new bool[count];
            int numActive = 0;

            for (int i = 0; i < count; i++)
            {
                var f = candidates[i];
                if (!f.IsValid) { active[i] = false; continue; }
                active[i] = true;
                numActive++;

                // attrs[0]: connected component of the face, when available.
                int ai = 0;
                float compId = 0f;
                if (mathLayerInfo != null && mathLayerInfo.FaceComponent != null && f.Index < mathLayerInfo.FaceComponent.Length)
                {
                    compId = (float)mathLayerInfo.FaceComponent[f.Index];
                }
                attrs[i, ai++] = compId;

                // The constant column never separates candidates.
                attrs[i, ai++] = 1;

                var faceData = mesh.GetFace(f);
                attrs[i, ai++] = faceData.MaterialIndex >= 0 ? (float)faceData.MaterialIndex : 0f;

                Vector3 center = ComputeFaceCenter(mesh, f);
                attrs[i, ai++] = center.z;
                attrs[i, ai++] = center.x;
                attrs[i, ai++] = center.y;
            }

            // Filter through attributes
            int index = -1;
            // For each attribute in turn, keep the running minimum. A smaller value makes it the
            // new minimum and deactivates every earlier candidate; a larger value deactivates the
            // current one; ties survive to the next attribute. Stops once one remains.
            for (int atri = 0; numActive > 1 && atri < 6; atri++)
            {
                for (int vi = 0; vi < count; vi++)
                {
                    if (!active[vi] || vi == index) continue;

                    if (index == -1)
                    {
                        index = vi;
                        continue;
                    }

                    if (attrs[vi, atri] < attrs[index, atri])
                    {
                        index = vi;
                        for (int prev = vi - 1; prev >= 0; prev--)
                        {
                            if (active[prev]) { active[prev] = false; numActive--; }
                        }
                    }
                    else if (attrs[vi, atri] > attrs[index, atri])
                    {
                        active[vi] = false;
                        numActive--;
                    }
                }
            }

            // Falls back to the first candidate when no attribute pass picked one.
            if (index == -1) index = 0;
            return candidates[index];
        }

        /// <summary>
        /// Mean of the origin vertices of the face's half-edges.
        /// </summary>
        private static Vector3 ComputeFaceCenter(HalfEdgeMesh mesh, FaceHandle face)
        {
            Vector3 center = Vector3.zero;
            int n = 0;
            foreach (var heIdx in mesh.GetFaceHalfEdges(face))
            {
                center += mesh.GetVertex(mesh.GetHalfEdge(heIdx).Origin).Position;
                n++;
            }
            return n > 0 ? center / n : Vector3.zero;
        }

        /// <summary>
        /// Picks representative faces of the beveled edges around the vertex, then
        /// chooses a single representative from them.
        /// Returns invalid handle if no valid representative found.
        /// </summary>
        /// <param name="bv">The bevel vertex</param>
        /// <param name="edgeHalfs">Edge halves array (for iterating incident edges)</param>
        /// <param name="boundVerts">Boundary verts (for UV polygon area check)</param>
        /// <param name="mesh">Half-edge mesh</param>
        /// <param name="affectVertices">True when vertices are modified (e.g. "Affect Vertices" option)</param>
        public static FaceHandle FrepForCenterPoly(
            BevelVertex bv,
            List<EdgeHalf> edgeHalfs,
            List<BoundVert> boundVerts,
            HalfEdgeMesh mesh,
            bool affectVertices,
            MathLayerInfo? mathLayerInfo = null)
        {
            var frepCandidates = new List<FaceHandle>();
            FaceHandle found = FaceHandle.Invalid;

            // Treat unselected edges as selected if affect_vertices is set
            bool selectAll = (bv.SelectedEdgeCount == 1 || affectVertices);
            
            // The UV area check only runs when math layers are present.
            bool hasMath = (mathLayerInfo != null && mathLayerInfo.HasMathLayers);

            // Walk the vertex's edge halves via NextIndex, at most EdgeCount steps.
            for (int e = bv.EdgeHalfStart, iter = 0; iter < bv.EdgeCount && e >= 0 && e < edgeHalfs.Count; iter++)
            {
                var e1 = edgeHalfs[e];

                // Non-beveled edges are skipped unless only one edge is selected or affectVertices
                // is set.
                if (!e1.IsBev && !selectAll)
                {
                    // Not a bevel edge, skip to next
                    e = e1.NextIndex;
                    continue;
                }

                var elist = new List<FaceHandle>(2);
                if (e1.Fprev.IsValid) elist.Add(e1.Fprev);
                if (e1.Fnext.IsValid) elist.Add(e1.Fnext);

                // Each edge's two faces are narrowed to one representative.
                var frep = ChooseRepFace(mesh, elist, mathLayerInfo);

                if (frep.IsValid)
                {
                    // The first representative is kept as the result when no candidate passes the
                    // UV check.
                    if (!found.IsValid) found = frep;
                    if (!frepCandidates.Contains(frep))
                    {
                        // UV mapping check: skip if this face's polygon has zero area
                        if (hasMath && IsBadUvPoly(bv, frep, boundVerts, mesh))
                        {
                            // A face whose projected boundary area is too small is not added.
                            e = e1.NextIndex;
                            continue;
                        }
                        frepCandidates.Add(frep);
                    }
                }

                e = e1.NextIndex;
            }

            if (frepCandidates.Count == 0)
                return found;

            // The surviving candidates are narrowed to a single face.
            return ChooseRepFace(mesh, frepCandidates, mathLayerInfo);
        }

        /// <summary>
        /// Snap edge for a vertex on the center of the V-Mesh.
        /// </summary>
        public static HalfEdgeHandle SnapEdgeForCenterVMeshVert(
            int i, // section the center line passes through
            int nBndv,
            HalfEdgeHandle eprev,
            HalfEdgeHandle enext,
            FaceHandle[] bndvRepFaces,
            FaceHandle centerFrep,
            bool[] frepBeatsNext)
        {
            // Neighbouring sections wrap; for example nBndv = 4, i = 0 gives 3 and 1.
            int pi = (i + nBndv - 1) % nBndv;
            int ni = (i + 1) % nBndv;

            // eprev is chosen when the previous section's face takes priority and is the centre
            // face.
            if (frepBeatsNext[pi] && bndvRepFaces[pi] == centerFrep)
                return eprev;
            // enext is chosen when this section's face does not take priority and the next
            // section's face is the centre face.
            if (!frepBeatsNext[i] && bndvRepFaces[ni] == centerFrep)
                return enext;

            return HalfEdgeHandle.Invalid;
        }

        /// <summary>
        /// Returns array[4] of edge snap targets for the corners of a V-Mesh quad
        /// (all Invalid for even segment counts).
        /// Order: (j, k), (j, k+1), (j+1, k+1), (j+1, k).
        /// </summary>
        public static HalfEdgeHandle[] SnapEdgesForVMeshVert(
            int i, int j, int k, int ns, int ns2,
            int nBndv,
            HalfEdgeHandle eprev,
            HalfEdgeHandle enext,
            HalfEdgeHandle enextnext,
            FaceHandle[] bndvRepFaces,
            FaceHandle centerFrep,
            bool[] frepBeatsNext)
        {
            // Four corner slots, all Invalid by default.
            var es = new HalfEdgeHandle[4];

            for (int ii = 0; ii < 4; ii++)
            {
                es[ii] = HalfEdgeHandle.Invalid;
                // Even segment counts return all Invalid.
                if (ns % 2 == 0) continue;

                int pi = (i + nBndv - 1) % nBndv;
                // Corner rows and columns follow the order (j, k), (j, k+1), (j+1, k+1), (j+1, k).
                int cj = ii < 2 ? j : j + 1;
                int ck = (ii == 0 || ii == 3) ? k : k + 1;

                // Corners inside the section get no snap edge.
                if (cj < ns2 && ck < ns2)
                {
                    continue; // not on a border
                }
                else if (cj < ns2 && ck == ns2)
                {
                    // The middle column uses enext when this section's face does not take
                    // priority.
                    if (!frepBeatsNext[i]) es[ii] = enext;
                    continue;
                }
                else if (cj < ns2 && ck == ns2 + 1)
                {
                    // The column after the middle uses enext when it does.
                    if (frepBeatsNext[i]) es[ii] = enext;
                    continue;
                }
                else if (cj == ns2 && ck < ns2)
                {
                    // The middle row uses eprev when the previous section takes priority.
                    if (frepBeatsNext[pi]) es[ii] = eprev;
                    continue;
                }
                else if (cj == ns2 && ck == ns2)
                {
                    // The centre corner defers to SnapEdgeForCenterVMeshVert for this section.
                    es[ii] = SnapEdgeForCenterVMeshVert(i, nBndv, eprev, enext, bndvRepFaces, centerFrep, frepBeatsNext);
                    continue;
                }
                else if (cj == ns2 && ck == ns2 + 1)
                {
                    // The corner past the centre is treated as the next section's centre.
                    int ci = (i + 1) % nBndv;
                    es[ii] = SnapEdgeForCenterVMeshVert(ci, nBndv, enext, enextnext, bndvRepFaces, centerFrep, frepBeatsNext);
                    continue;
                }
            }

            return es;
        }

        /// <summary>
        /// One beveled edge with its BoundVert on each side.
        /// </summary>
        private struct EdgePairInfo
        {
            /// <summary>
            /// Side-0 BoundVert, or a ring member sharing its vertex.
            /// </summary>
            public int LeftBvIndex;
            /// <summary>
            /// Side-1 BoundVert, or a ring member sharing its vertex.
            /// </summary>
            public int RightBvIndex;
            /// <summary>
            /// Index into the bevelEdges list.
            /// </summary>
            public int EdgeIndex;
        }

        /// <summary>
        /// Describes one section's boundary curve in one of two forms: a circular arc (Center,
        /// StartDir, EndDir, Radius) mapped with MapToWorld, or a three-point plane frame (Start,
        /// Middle, End, PlaneCo, PlaneNo, ProjDir) mapped with MapToWorldBlender when UseBlenderMap
        /// is set.
        /// </summary>
        internal struct SectionArc
        {
            public Vector3 Center;
            public Vector3 StartDir;
            public Vector3 EndDir;
            /// <summary>
            /// Arc radius; the default arc uses 0.01 when the true radius is near zero.
            /// </summary>
            public float Radius;
            /// <summary>
            /// False makes callers use chord midpoints and straight interpolation.
            /// </summary>
            public bool IsValid;
            /// <summary>
            /// Selects the three-point plane mapping.
            /// </summary>
            public bool UseBlenderMap;
            public Vector3 Start;
            /// <summary>
            /// Profile middle point for the plane mapping.
            /// </summary>
            public Vector3 Middle;
            public Vector3 End;
            public Vector3 PlaneCo;
            /// <summary>
            /// Plane normal for the plane mapping; zero when unset.
            /// </summary>
            public Vector3 PlaneNo;
            /// <summary>
            /// Projection direction for the plane mapping.
            /// </summary>
            public Vector3 ProjDir;
        }
    }
}
