using System.Collections.Generic;
using GardaZo.Bevel.VMesh;
using GardaZo.DataStructures;
using GardaZo.Math;
using UnityEngine;

namespace GardaZo.Bevel
{
    public partial class BevelOperation
    {
        #region Strip Face Construction

        /// <summary>
        /// Builds the strip faces for one bevel edge and appends them to quadPolygons. The profile
        /// grid has segments + 1 rows and two columns: column 0 sits at V0 and column 1 at V1. Row
        /// 0 and the last row are the bound verts, and interior rows come from a VMesh, a shared
        /// terminal column or new vertices.
        /// </summary>
        internal void BuildBevelStripFaces(HalfEdgeMesh mesh, BevelEdge edge,
            List<BevelVertex> bevelVertices, List<BoundVert> globalBoundVerts,
            Dictionary<int, int> vertIdxToBevelIdx, Profile.ProfileCurve profile,
            int segments,
            List<(List<VertexHandle> Polygon, Vector3 NewellNormal, FaceHandle OriginalFace, FaceHandle[] PerVertFaces, HalfEdgeHandle[] PerVertOutgoingHE)> quadPolygons,
            List<(int BevelVertIdx, VMeshData Data)> vmeshDataList, Dictionary<long, VertexHandle[]> terminalProfileColumns)
        {
            // Find the two bound verts for each end of this bevel edge
            int bvV0Left = FindBoundVert(edge, edge.V0, 0, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
            // Side 0 and side 1 give the two bound verts at each end. Left at V0 pairs with right
            // at V1 because the edge is seen from opposite ends.
            int bvV0Right = FindBoundVert(edge, edge.V0, 1, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
            int bvV1Left = FindBoundVert(edge, edge.V1, 0, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
            int bvV1Right = FindBoundVert(edge, edge.V1, 1, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);

            // If any of the four corners is missing, no strip is emitted for this edge. The caller
            // gets no polygon rather than a partial one.
            if (bvV0Left < 0 || bvV0Right < 0 || bvV1Left < 0 || bvV1Right < 0)
            {
                return;
            }

            // Use ring-specific bound verts if this edge ends at a junction vertex
            if (vertIdxToBevelIdx.TryGetValue(edge.V0.Index, out int v0BevelIdx))
            {
                BevelVertex bv = bevelVertices[v0BevelIdx];
                if (bv.IsJunction)
                {
                    // At a junction, the bound vert found by side may belong to another ring.
                    // FindRingBoundVert is matched by mesh vertex, and a negative result keeps the
                    // side-based index.
                    int ringIdx0 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[bvV0Left].MeshVertex);
                    int ringIdx1 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[bvV0Right].MeshVertex);
                    if (ringIdx0 >= 0) bvV0Left = ringIdx0;
                    if (ringIdx1 >= 0) bvV0Right = ringIdx1;
                }
            }

            if (vertIdxToBevelIdx.TryGetValue(edge.V1.Index, out int v1BevelIdx))
            {
                BevelVertex bv = bevelVertices[v1BevelIdx];
                if (bv.IsJunction)
                {
                    int ringIdx0 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[bvV1Left].MeshVertex);
                    int ringIdx1 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[bvV1Right].MeshVertex);
                    if (ringIdx0 >= 0) bvV1Left = ringIdx0;
                    if (ringIdx1 >= 0) bvV1Right = ringIdx1;
                }
            }

            if (segments <= 1)
            {
                // Single-segment: one quad per bevel edge
                List<VertexHandle> quadPoly = new List<VertexHandle>();
                // The order V0L, V1R, V1L, V0R walks the quad around its perimeter instead of
                // across its diagonal.
                quadPoly.Add(globalBoundVerts[bvV0Left].MeshVertex);
                quadPoly.Add(globalBoundVerts[bvV1Right].MeshVertex);
                quadPoly.Add(globalBoundVerts[bvV1Left].MeshVertex);
                quadPoly.Add(globalBoundVerts[bvV0Right].MeshVertex);

                // Compute Newell normal first and flip winding against the averaged face normal.
                Vector3 initialNormal = ComputeNewellNormal(mesh, quadPoly);
                Vector3 faceNormalSum = edge.FaceLeftNormal + edge.FaceRightNormal;
                Vector3 avgFaceNormal = faceNormalSum.normalized;
                // If both face normals cancel out (opposite faces), the average has no usable
                // direction. In that case the winding found by Newell is kept as it is.
                if (avgFaceNormal.sqrMagnitude > 0.001f && Vector3.Dot(initialNormal, avgFaceNormal) < 0f)
                {
                    quadPoly.Reverse();
                }
                // The normal is recomputed after a possible Reverse, so the stored normal always
                // matches the stored winding.
                Vector3 newellNormal = ComputeNewellNormal(mesh, quadPoly);

                // Single-segment quads are assigned wholly to FaceLeft. They have no per-vertex
                // face or half-edge overrides.
                quadPolygons.Add((quadPoly, newellNormal, edge.FaceLeft, null, null));
                return;
            }

            // Multi-segment: interpolate along the bevel edge creating strip faces
            // profilePoints[i, 0] = profile column at V0
            // profilePoints[i, 1] = profile column at V1
            VertexHandle[,] profilePoints = new VertexHandle[segments + 1, 2];

            // Row 0 is the start (bound verts)
            profilePoints[0, 0] = globalBoundVerts[bvV0Left].MeshVertex;
            // Column 1 runs in the opposite direction: row 0 at V1 is V1's right bound vert. Both
            // columns then start on the same physical side of the strip.
            profilePoints[0, 1] = globalBoundVerts[bvV1Right].MeshVertex;

            // Row segments is the end (bound verts)
            profilePoints[segments, 0] = globalBoundVerts[bvV0Right].MeshVertex;
            profilePoints[segments, 1] = globalBoundVerts[bvV1Left].MeshVertex;

            // Map profile points to world-space along the bevel edge.
            // Use per-edge fillet arc centers so the profile maps consistently.
            Vector3 p0Pos = globalBoundVerts[bvV0Left].Position;
            Vector3 p1Pos = globalBoundVerts[bvV0Right].Position;
            Vector3 p2Pos = globalBoundVerts[bvV1Left].Position;
            Vector3 p3Pos = globalBoundVerts[bvV1Right].Position;

            // Each end gets its own arc center because the vertex positions differ. Face normals,
            // direction and offset are shared by the whole edge.
            Vector3 arcCenter0 = GeometryMath.FilletArcCenter(mesh.GetVertex(edge.V0).Position, edge.FaceLeftNormal, edge.FaceRightNormal, edge.Direction, edge.Offset);
            Vector3 arcCenter1 = GeometryMath.FilletArcCenter(mesh.GetVertex(edge.V1).Position, edge.FaceLeftNormal, edge.FaceRightNormal, edge.Direction, edge.Offset);

            // Build bases from the two arc centers to their respective bound verts
            Vector3 profileAxis0 = (p0Pos - arcCenter0).normalized;
            // The axis points to the row-0 bound vert and the bitangent to the last-row bound
            // vert. For V1, p2/p3 (left/right) are used, so that profile runs the opposite way to
            // column 1's rows. The t1 = 1 - t below accounts for this.
            Vector3 profileBitan0 = (p1Pos - arcCenter0).normalized;
            float profileRadius0 = Vector3.Distance(p0Pos, arcCenter0);

            Vector3 profileAxis1 = (p2Pos - arcCenter1).normalized;
            Vector3 profileBitan1 = (p3Pos - arcCenter1).normalized;
            float profileRadius1 = Vector3.Distance(p2Pos, arcCenter1);

            // Degenerate arc check: when the faces are nearly coplanar or opposite, or the
            // arc radius vanishes, the fillet arc is degenerate.
            // Fall back to linear interpolation instead of the degenerate fillet arc.
            float cornerAngle = GeometryMath.AngleBetween(edge.FaceLeftNormal, edge.FaceRightNormal);
            // 3.1414928 is just under pi. Near 0 or near pi the two faces are coplanar or folded
            // back, so no fillet arc exists. A radius under 1e-6 is treated as degenerate too.
            bool isDegenerateArc = cornerAngle < 0.0001f || cornerAngle > 3.1414928f || profileRadius0 < 0.000001f || profileRadius1 < 0.000001f;

            // Check if either endpoint has a VMesh grid covering this edge.
            // If so, use the VMesh's boundary columns instead of creating new strip verts.
            VertexHandle[] v0VMeshCol1 = null;  // Column 1 of VMesh at V0 (adjacent to column 0)
            VertexHandle[] v1VMeshCol1 = null;  // Column 1 of VMesh at V1
            // A VMesh at an endpoint has already created the vertices next to its boundary.
            // Reusing them keeps the strip and the VMesh watertight instead of leaving a gap of
            // duplicate verts.
            if (vmeshDataList != null)
            {
                if (vertIdxToBevelIdx.TryGetValue(edge.V0.Index, out int v0VBevIdx3))
                {
                    var bv0v = bevelVertices[v0VBevIdx3];
                    if (bv0v.VMeshIndex >= 0)
                        vmeshDataList[bv0v.VMeshIndex].Data.EdgeBoundaryColumns?.TryGetValue(edge.Index, out v0VMeshCol1);
                }
                if (vertIdxToBevelIdx.TryGetValue(edge.V1.Index, out int v1VBevIdx3))
                {
                    var bv1v = bevelVertices[v1VBevIdx3];
                    if (bv1v.VMeshIndex >= 0)
                        vmeshDataList[bv1v.VMeshIndex].Data.EdgeBoundaryColumns?.TryGetValue(edge.Index, out v1VMeshCol1);
                }
            }

            // Check if this edge has terminal profile columns (non-VMesh vertices
            // at both endpoints that share terminal columns with adjacent strips).
            VertexHandle[] v0TermCols = null;
            VertexHandle[] v1TermCols = null;
            // Terminal columns are only consulted when no VMesh column exists. The VMesh always
            // takes priority.
            if (v0VMeshCol1 == null)
            {
                terminalProfileColumns.TryGetValue(EdgeVertKey(edge.Index, edge.V0.Index), out v0TermCols);
            }
            if (v1VMeshCol1 == null)
            {
                terminalProfileColumns.TryGetValue(EdgeVertKey(edge.Index, edge.V1.Index), out v1TermCols);
            }

            // Create interior profile vertices
            for (int g = 1; g < segments; g++)
            {
                // Example: segments = 4 gives t = 0.25, 0.5 and 0.75 for rows 1 to 3. Rows 0 and 4
                // are the bound verts already set.
                float t = (float)g / segments;

                // Column 0: from V0 left to V0 right
                // If endpoint 0 has a VMesh, use its column 1 instead of creating a new vert.
                if (v0VMeshCol1 != null)
                {
                    // This assumes the VMesh column has at least segments + 1 entries indexed in
                    // the same direction as column 0.
                    profilePoints[g, 0] = v0VMeshCol1[g]; // VMesh col 1 row g
                }
                else if (v0TermCols != null)
                {
                    profilePoints[g, 0] = v0TermCols[g]; // Terminal col 1 row g
                }
                else
                {
                    Vector3 strip0Pos;
                    if (isDegenerateArc)
                    {
                        strip0Pos = Vector3.Lerp(p0Pos, p1Pos, t);
                    }
                    else
                    {
                        Vector3 profile0Uv = profile.Evaluate(t);
                        strip0Pos = Profile.ProfileCurve.MapToWorld(profile0Uv, arcCenter0, profileAxis0, profileBitan0, profileRadius0);
                    }
                    profilePoints[g, 0] = mesh.AddVertex(strip0Pos, new Vector3(0f, 0f, 0f));
                }

                // Column 1: from V1 right to V1 left
                if (v1VMeshCol1 != null)
                {
                    // Column 1 is stored flipped relative to the VMesh and terminal column
                    // ordering. Example: with segments = 4, row 1 reads entry 3.
                    profilePoints[g, 1] = v1VMeshCol1[segments - g]; // VMesh col 1, row segments-g (index flipped)
                }
                else if (v1TermCols != null)
                {
                    profilePoints[g, 1] = v1TermCols[segments - g]; // Terminal col 1, row segments-g (index flipped)
                }
                else
                {
                    // t1 = 1 - t mirrors the V1 profile so that row g at both ends lands at the
                    // same fraction across the strip.
                    float t1 = 1f - t;
                    Vector3 strip1Pos;
                    if (isDegenerateArc)
                    {
                        strip1Pos = Vector3.Lerp(p2Pos, p3Pos, t1);
                    }
                    else
                    {
                        Vector3 profile1Uv = profile.Evaluate(t1);
                        strip1Pos = Profile.ProfileCurve.MapToWorld(profile1Uv, arcCenter1, profileAxis1, profileBitan1, profileRadius1);
                    }
                    profilePoints[g, 1] = mesh.AddVertex(strip1Pos, new Vector3(0f, 0f, 0f));
                }
            }

            bool windingFlipped = false;
            FaceHandle faceLeft = edge.FaceLeft;
            FaceHandle faceRight = edge.FaceRight;
            // The parity and the half split decide which original face each quad is assigned to.
            // The lower half goes to FaceLeft and the upper half to FaceRight.
            int oddCount = segments % 2;
            int halfSegments = segments / 2;

            // Look up whether the bevelled edge half of this edge is a seam
            bool isSeam = false;
            // Uses the first bevelled edge half found for this edge. If none matches, the edge is
            // treated as a non-seam.
            for (int h = 0; h < globalEdgeHalfs.Count; h++)
            {
                if (globalEdgeHalfs[h].BevelEdgeIndex == edge.Index && globalEdgeHalfs[h].IsBev)
                {
                    isSeam = globalEdgeHalfs[h].IsSeam;
                    break;
                }
            }

            // For odd segment counts on seam edges, choose a representative face for the middle quad
            FaceHandle repFace = FaceHandle.Invalid;
            int repSegment = -1;
            if (oddCount != 0 && isSeam)
            {
                List<FaceHandle> candidateFaces = new List<FaceHandle>();
                candidateFaces.Add(faceLeft);
                candidateFaces.Add(faceRight);
                repFace = VMeshBuilder.ChooseRepFace(mesh, candidateFaces, null);
                if (segments > 1)
                {
                    // With segments = 5, halfSegments is 2 and the middle quad is segment 3. The
                    // neighbour on the rep-face side is segment 4 for FaceLeft and segment 2
                    // otherwise.
                    repSegment = repFace.Index == faceLeft.Index ? halfSegments + 2 : halfSegments;
                }
            }

            HalfEdgeHandle edgeHalfEdge = edge.HalfEdge;

            // Create quads for each segment
            for (int i = 0; i < segments; i++)
            {
                VertexHandle quadP0 = profilePoints[i, 0];
                VertexHandle quadP1 = profilePoints[i, 1];
                VertexHandle quadP2 = profilePoints[i + 1, 1];
                VertexHandle quadP3 = profilePoints[i + 1, 0];

                // Detect flat-quad winding reversal on the first quad.
                if (i == 0)
                {
                    // Only the first quad is tested, and the result is applied to all of them. The
                    // whole strip shares one orientation, so adjacent quads stay consistent.
                    Vector3 pos0 = mesh.GetVertex(quadP0).Position;
                    Vector3 pos1 = mesh.GetVertex(quadP1).Position;
                    Vector3 pos2 = mesh.GetVertex(quadP2).Position;
                    Vector3 computedNormal = Vector3.Cross(pos1 - pos0, pos2 - pos0);
                    Vector3 faceNormalSum = edge.FaceLeftNormal + edge.FaceRightNormal;
                    Vector3 avgFaceNormal = faceNormalSum.normalized;
                    if (avgFaceNormal.sqrMagnitude > 0.001f && Vector3.Dot(computedNormal, avgFaceNormal) < 0f)
                    {
                        windingFlipped = true;
                    }
                }

                List<VertexHandle> quadPoly;
                if (windingFlipped)
                {
                    // The flipped order keeps row i at positions 0 and 1 and row i + 1 at 2 and 3,
                    // so the index positions of perVertFaces and perVertOutgoingHE still mean the same rows.
                    quadPoly = new List<VertexHandle> { quadP1, quadP0, quadP3, quadP2 };
                }
                else
                {
                    quadPoly = new List<VertexHandle> { quadP0, quadP1, quadP2, quadP3 };
                }

                Vector3 computedNormals = ComputeNewellNormal(mesh, quadPoly);

                // Segments are 1-based here so they can be compared with halfSegments. Example:
                // segments = 4 gives FaceLeft for 1–2 and FaceRight for 3–4.
                int currentSegment = i + 1;

                // Track per-vertex face/half-edge assignments to mirror VMesh logic.
                FaceHandle quadAssignFace = FaceHandle.Invalid;
                FaceHandle[] perVertFaces = null;
                HalfEdgeHandle[] perVertOutgoingHE = null;

                if (oddCount != 0 && currentSegment == halfSegments + 1)
                {
                    // Middle quad of an odd segment count.
                    if (isSeam)
                    {
                        quadAssignFace = repFace;
                        if (repFace.Index == faceLeft.Index)
                        {
                            // Entries 2 and 3 are the verts on the far row of the quad. They are
                            // given the edge's half-edge, marking the boundary between the two
                            // halves.
                            perVertOutgoingHE = new HalfEdgeHandle[] {
                                HalfEdgeHandle.Invalid,
                                HalfEdgeHandle.Invalid,
                                edgeHalfEdge,
                                edgeHalfEdge
                            };
                        }
                        else
                        {
                            perVertOutgoingHE = new HalfEdgeHandle[] {
                                edgeHalfEdge,
                                edgeHalfEdge,
                                HalfEdgeHandle.Invalid,
                                HalfEdgeHandle.Invalid
                            };
                        }
                    }
                    else
                    {
                        // On a non-seam edge the middle quad is not assigned to one face. Its
                        // corners split per vertex: row i goes to FaceLeft and row i + 1 to
                        // FaceRight.
                        perVertFaces = new FaceHandle[] { faceLeft, faceLeft, faceRight, faceRight };
                    }
                }
                else if (oddCount != 0 && currentSegment == repSegment && isSeam)
                {
                    // Quad next to the middle quad on the side of the representative face.
                    if (currentSegment == halfSegments)
                    {
                        quadAssignFace = faceLeft;
                        perVertOutgoingHE = new HalfEdgeHandle[] {
                            HalfEdgeHandle.Invalid,
                            HalfEdgeHandle.Invalid,
                            edgeHalfEdge,
                            edgeHalfEdge
                        };
                    }
                    else
                    {
                        quadAssignFace = faceRight;
                        perVertOutgoingHE = new HalfEdgeHandle[] {
                            edgeHalfEdge,
                            edgeHalfEdge,
                            HalfEdgeHandle.Invalid,
                            HalfEdgeHandle.Invalid
                        };
                    }
                }
                else if (oddCount == 0 && currentSegment == halfSegments)
                {
                    // Even segment count: last quad on the FaceLeft side.
                    quadAssignFace = faceLeft;
                    perVertOutgoingHE = new HalfEdgeHandle[] {
                        HalfEdgeHandle.Invalid,
                        HalfEdgeHandle.Invalid,
                        edgeHalfEdge,
                        edgeHalfEdge
                    };
                }
                else if (oddCount == 0 && currentSegment == halfSegments + 1)
                {
                    // Even segment count: first quad on the FaceRight side.
                    quadAssignFace = faceRight;
                    perVertOutgoingHE = new HalfEdgeHandle[] {
                        edgeHalfEdge,
                        edgeHalfEdge,
                        HalfEdgeHandle.Invalid,
                        HalfEdgeHandle.Invalid
                    };
                }
                else
                {
                    // Other quads belong to the face on their half of the strip.
                    quadAssignFace = currentSegment <= halfSegments ? faceLeft : faceRight;
                }

                quadPolygons.Add((quadPoly, computedNormals, quadAssignFace, perVertFaces, perVertOutgoingHE));
            }
        }
        #endregion

        #region Vertex Cap Polygon

        /// <summary>
        /// Builds a polygon cap for the vertex area between bevel ends.
        /// 
        /// With two or more segments, the matching terminal profile column points are
        /// inserted between adjacent boundary verts around the polygon perimeter.
        /// 
        /// Otherwise the polygon is built from the boundary verts alone.
        /// </summary>
        internal List<VertexHandle> BuildVertexCapPolygon(
            BevelVertex bv,
            List<BoundVert> globalBoundVerts,
            HalfEdgeMesh mesh,
            Dictionary<long, VertexHandle[]> terminalProfileColumns,
            int segments)
        {
            List<VertexHandle> polyVerts = new List<VertexHandle>();

            if (bv.BoundVertCount == 0)
            {
                return polyVerts;
            }

            // Collect boundary verts around the perimeter
            List<VertexHandle> rawBoundVerts = new List<VertexHandle>();
            int bvIdx = bv.FirstBoundVertIndex;
            for (int i = 0; i < bv.BoundVertCount; i++)
            {
                // This guards against broken NextIndex links. The walk stops rather than throwing,
                // which gives a shorter polygon.
                if (bvIdx < 0 || bvIdx >= globalBoundVerts.Count) break;
                BoundVert bvData = globalBoundVerts[bvIdx];
                if (bvData.MeshVertex.IsValid)
                {
                    // Only consecutive repeats are skipped here. Repeats further apart are handled
                    // after the ring is closed.
                    if (rawBoundVerts.Count == 0 || rawBoundVerts[rawBoundVerts.Count - 1] != bvData.MeshVertex)
                    {
                        rawBoundVerts.Add(bvData.MeshVertex);
                    }
                }
                bvIdx = bvData.NextIndex;
            }

            // Remove closing vertex if it duplicates the first (closed ring)
            if (rawBoundVerts.Count > 1 && rawBoundVerts[0] == rawBoundVerts[rawBoundVerts.Count - 1])
            {
                rawBoundVerts.RemoveAt(rawBoundVerts.Count - 1);
            }

            // Remove non-consecutive duplicate vertex handles
            RemoveNonConsecutiveDuplicates(rawBoundVerts);

            // Sort by angle around the vertex for a deterministic ordering.
            // This must happen before terminal profile column insertion so that
            // the inserted profile points don't disturb the boundary vert order.
            if (rawBoundVerts.Count >= 4)
            {
                // Triangles and smaller polygons keep the ring order. A sort is only needed from
                // four verts upward.
                SortVerticesByAngle(rawBoundVerts, bv, mesh);
            }

            // With segments >= 2, fill in the points of the terminal profile
            // columns between boundary vert pairs.
            if (segments >= 2 && terminalProfileColumns != null && terminalProfileColumns.Count > 0 && rawBoundVerts.Count >= 2)
            {
                // Build ordered polygon: for each boundary-to-boundary segment,
                // insert the terminal profile column points between them.
                HashSet<long> usedTermEdges = new HashSet<long>();

                for (int i = 0; i < rawBoundVerts.Count; i++)
                {
                    polyVerts.Add(rawBoundVerts[i]);

                    // Try to find a terminal profile column where one endpoint is
                    // rawBoundVerts[i] and the other is rawBoundVerts[i+1].
                    int next = (i + 1) % rawBoundVerts.Count;
                    VertexHandle fromBv = rawBoundVerts[i];
                    VertexHandle toBv = rawBoundVerts[next];

                    foreach (var kv in terminalProfileColumns)
                    {
                        if (usedTermEdges.Contains(kv.Key)) continue;
                        VertexHandle[] col = kv.Value;
                        // Columns of a different length belong to another segment count and are
                        // ignored. This also keeps col[segments] in range.
                        if (col.Length != segments + 1) continue;

                        if (col[0] == fromBv && col[segments] == toBv)
                        {
                            for (int k = 1; k < segments; k++)
                                polyVerts.Add(col[k]);
                            usedTermEdges.Add(kv.Key);
                            break;
                        }
                        // The column runs from toBv to fromBv here, so its interior is added in
                        // reverse to keep the perimeter order.
                        if (col[segments] == fromBv && col[0] == toBv)
                        {
                            for (int k = segments - 1; k >= 1; k--)
                                polyVerts.Add(col[k]);
                            usedTermEdges.Add(kv.Key);
                            break;
                        }
                    }
                }
            }
            else
            {
                polyVerts.AddRange(rawBoundVerts);
            }

            // Final winding check: ensure the cap face normal points outward.
            if (polyVerts.Count >= 3)
            {
                Vector3 polyNormal = Vector3.zero;
                for (int i = 0; i < polyVerts.Count; i++)
                {
                    Vector3 p0 = mesh.GetVertex(polyVerts[i]).Position;
                    Vector3 p1 = mesh.GetVertex(polyVerts[(i + 1) % polyVerts.Count]).Position;
                    // This is Newell's method. The sum of edge terms gives a normal whose length
                    // is twice the polygon area, and it stays robust for non-planar polygons.
                    polyNormal.x += (p0.y - p1.y) * (p0.z + p1.z);
                    polyNormal.y += (p0.z - p1.z) * (p0.x + p1.x);
                    polyNormal.z += (p0.x - p1.x) * (p0.y + p1.y);
                }

                Vector3 polyCentroid = Vector3.zero;
                foreach (var pv in polyVerts) polyCentroid += mesh.GetVertex(pv).Position;
                polyCentroid /= polyVerts.Count;

                // Use the mesh vertex normal as reference direction
                Vector3 referenceNormal = mesh.GetVertex(bv.OriginalVertex).Normal;
                // A zero vertex normal falls back to the direction from the cap centroid to the
                // original vertex position.
                if (referenceNormal.sqrMagnitude < 0.00000001f)
                {
                    referenceNormal = (bv.Position - polyCentroid).normalized;
                }

                if (Vector3.Dot(polyNormal, referenceNormal) < 0f)
                {
                    polyVerts.Reverse();
                }
            }

            return polyVerts;
        }
        #endregion

        #region Finalize


        /// <summary>
        /// Unlike BuildVertexCapPolygon, this keeps the linked-list order without sorting. Terminal
        /// columns are inserted right after the bound vert that owns their bevel edge half, always
        /// running forward from index 1.
        /// </summary>
        private static List<VertexHandle> BuildPolyVertices(
            BevelVertex bv,
            List<BoundVert> globalBoundVerts,
            List<EdgeHalf> globalEdgeHalfs,
            HalfEdgeMesh mesh,
            Dictionary<long, VertexHandle[]> terminalProfileColumns,
            int segments)
        {
            List<VertexHandle> polyVertices = new List<VertexHandle>();

            if (bv.BoundVertCount == 0 || bv.FirstBoundVertIndex < 0)
            {
                return polyVertices;
            }

            int bvIdx = bv.FirstBoundVertIndex;
            for (int i = 0; i < bv.BoundVertCount; i++)
            {
                if (bvIdx < 0 || bvIdx >= globalBoundVerts.Count) break;

                BoundVert bound = globalBoundVerts[bvIdx];
                if (bound.MeshVertex.IsValid)
                {
                    if (polyVertices.Count == 0 || polyVertices[polyVertices.Count - 1] != bound.MeshVertex)
                    {
                        polyVertices.Add(bound.MeshVertex);
                    }
                }

                // Terminal profile columns for this corner
                if (bound.EbevIndex >= 0 && segments > 1 && terminalProfileColumns != null)
                {
                    EdgeHalf eh = globalEdgeHalfs[bound.EbevIndex];
                    if (eh.IsBev && eh.BevelEdgeIndex >= 0)
                    {
                        long termKey = EdgeVertKey(eh.BevelEdgeIndex, bv.OriginalVertex.Index);
                        if (terminalProfileColumns.TryGetValue(termKey, out VertexHandle[] termCol) && termCol != null && termCol.Length == segments + 1)
                        {
                            for (int s = 1; s < segments; s++)
                            {
                                if (termCol[s].IsValid)
                                {
                                    if (polyVertices.Count == 0 || polyVertices[polyVertices.Count - 1] != termCol[s])
                                    {
                                        polyVertices.Add(termCol[s]);
                                    }
                                }
                            }
                        }
                    }
                }

                bvIdx = bound.NextIndex;
                // The walk stops early when the ring returns to its start, even if BoundVertCount
                // is larger.
                if (bvIdx == bv.FirstBoundVertIndex) break;
            }

            // Remove closing vertex if it duplicates the first (closed ring)
            if (polyVertices.Count > 1 && polyVertices[0] == polyVertices[polyVertices.Count - 1])
            {
                polyVertices.RemoveAt(polyVertices.Count - 1);
            }

            return polyVertices;
        }

        /// <summary>
        /// Builds a lookup from (vertexIndex, faceIndex) → List of BoundVert indices
        /// where each list contains all bound verts associated with that specific corner.
        /// Uses explicit (originalVert, adjacentFace) keys from BoundVert.AdjacentFace.
        ///
        /// Gap supplemental pass: faces around a bevel vertex that have no BVs with
        /// AdjacentFace == face get their BVs from FindBoundVertsForGapFace.
        ///
        /// Junction pass: at junction vertices, faces reached over a non-bevel edge also
        /// get the connecting non-wire BV of the face on the other side of that edge.
        /// </summary>
        private Dictionary<long, List<int>> BuildVertFaceBoundVertLookup(
            List<BevelVertex> bevelVertices,
            List<BoundVert> globalBoundVerts,
            List<BevelEdge> bevelEdges,
            HalfEdgeMesh mesh,
            List<(List<VertexHandle> Triangle, Vector3 RefNormal)> bridgingTriangles)
        {
            // Key layout comes from VertFaceKey. Each value holds the global bound vert indices
            // for that corner.
            var lookup = new Dictionary<long, List<int>>();

            // Build edge-pair set for junction outgoing check.
            var bevelEdgePairs = new Dictionary<long, int>();
            for (int ei = 0; ei < bevelEdges.Count; ei++)
            {
                var edge = bevelEdges[ei];
                // PairKey is built from both endpoint indices. It is later queried in both orders
                // from the vertex's side, so it must not depend on order.
                bevelEdgePairs[PairKey(edge.V0.Index, edge.V1.Index)] = ei;
            }

            // First pass: explicit (vert, face) pairs from BoundVert data.
            for (int i = 0; i < globalBoundVerts.Count; i++)
            {
                var bv = globalBoundVerts[i];
                int vertIdx = -1;
                if (bv.BevelVertexIndex >= 0 && bv.BevelVertexIndex < bevelVertices.Count)
                {
                    vertIdx = bevelVertices[bv.BevelVertexIndex].OriginalVertex.Index;
                }

                if (vertIdx >= 0 && bv.AdjacentFace.IsValid)
                {
                    long key = VertFaceKey(vertIdx, bv.AdjacentFace.Index);
                    if (!lookup.TryGetValue(key, out var boundVertIndices))
                    {
                        boundVertIndices = new List<int>();
                        lookup[key] = boundVertIndices;
                    }
                    boundVertIndices.Add(i);
                }
            }

            // Second pass: gap faces for around-end corners.
            // Iterate over ALL bevel vertices (junctions and non-junctions).
            // For each outgoing HE from the vertex, if its face has no BVs yet, it's a
            // "gap" face between two bevel strips.
            foreach (var bevelVertex in bevelVertices)
            {
                VertexHandle origVert = bevelVertex.OriginalVertex;
                if (bevelVertex.BoundVertCount == 0)
                    continue;

                foreach (HalfEdgeHandle hEdge in mesh.GetVertexOutgoing(origVert))
                {
                    var heData = mesh.GetHalfEdge(hEdge);
                    if (!heData.Face.IsValid)
                        continue;

                    FaceHandle gapFace = heData.Face;
                    long key = VertFaceKey(origVert.Index, gapFace.Index);
                    // Faces that already have explicit bound verts are never overwritten by the
                    // gap search.
                    if (lookup.ContainsKey(key))
                        continue;

                    // This face has no BVs from this vertex — it may be a gap face.
                    List<int> gapBVs = FindBoundVertsForGapFace(mesh, gapFace, origVert,
                                                                  bevelVertex, globalBoundVerts, bridgingTriangles);
                    // Empty results are not stored, so later passes see these faces as having no
                    // entry.
                    if (gapBVs.Count > 0)
                    {
                        lookup[key] = gapBVs;
                    }
                }
            }

            // Third pass: junction non-bevel edge faces.
            // At junction vertices, for each face that already has BVs and whose outgoing
            // edge is not a bevel edge, add the connecting (non-wire) BV of the face across
            // that edge, climbing along non-bevel edges if needed.
            foreach (var bevelVertex in bevelVertices)
            {
                if (!bevelVertex.IsJunction)
                    continue;

                VertexHandle origVert = bevelVertex.OriginalVertex;

                foreach (HalfEdgeHandle outHE in mesh.GetVertexOutgoing(origVert))
                {
                    var heData = mesh.GetHalfEdge(outHE);
                    if (!heData.Face.IsValid) continue;
                    FaceHandle face = heData.Face;
                    long key = VertFaceKey(origVert.Index, face.Index);
                    if (!lookup.TryGetValue(key, out var faceBVs)) continue;

                    // Only non-bevel outgoing edges are considered.
                    VertexHandle dest = mesh.GetDestination(outHE);
                    // Bevel edges are covered by strip faces. Only non-bevel edges join two faces
                    // that must share a corner vertex.
                    if (bevelEdgePairs.ContainsKey(PairKey(origVert.Index, dest.Index))) continue;

                    HalfEdgeHandle twinHE = heData.Twin;
                    if (!twinHE.IsValid) continue;

                    FaceHandle adjFace = mesh.GetHalfEdge(twinHE).Face;
                    if (!adjFace.IsValid) continue;

                    // Search: try the adjacent face first, then climb connected non-bevel chains.
                    int connBVIdx = FindNonWireBVForFace(bevelVertex, globalBoundVerts, adjFace);

                    if (connBVIdx < 0)
                    {
                        // Climb the non-bevel chain: walk across non-bevel edges around the
                        // vertex until a bevel edge is reached or a BV is found.
                        FaceHandle currentFace = adjFace;
                        // The climb is capped at 8 steps so that a loop of non-bevel faces cannot
                        // spin forever. It also stops at the first bevel edge or open boundary.
                        for (int climb = 0; climb < 8 && connBVIdx < 0; climb++)
                        {
                            HalfEdgeHandle climbHE = FindOutgoingHalfEdgeInFace(mesh, currentFace, origVert);
                            if (!climbHE.IsValid) break;
                            VertexHandle climbDest = mesh.GetDestination(climbHE);
                            if (bevelEdgePairs.ContainsKey(PairKey(origVert.Index, climbDest.Index))) break;
                            var climbData = mesh.GetHalfEdge(climbHE);
                            if (!climbData.Twin.IsValid) break;
                            currentFace = mesh.GetHalfEdge(climbData.Twin).Face;
                            if (!currentFace.IsValid) break;
                            connBVIdx = FindNonWireBVForFace(bevelVertex, globalBoundVerts, currentFace);
                        }
                    }

                    // Contains prevents the same bound vert being added twice when several edges
                    // lead to it.
                    if (connBVIdx >= 0 && !faceBVs.Contains(connBVIdx))
                    {
                        faceBVs.Add(connBVIdx);
                    }
                }
            }

            return lookup;
        }

        /// <summary>
        /// Finds a non-wire bound vert for the given bevel vertex whose adjacent face
        /// matches the target face.
        /// </summary>
        private static int FindNonWireBVForFace(BevelVertex bevelVertex, List<BoundVert> globalBoundVerts, FaceHandle face)
        {
            int bvIdx = bevelVertex.FirstBoundVertIndex;
            for (int i = 0; i < bevelVertex.BoundVertCount; i++)
            {
                if (bvIdx < 0 || bvIdx >= globalBoundVerts.Count) break;
                var bv = globalBoundVerts[bvIdx];
                if (!bv.IsWire && bv.AdjacentFace == face)
                {
                    return bvIdx;
                }
                bvIdx = bv.NextIndex;
            }
            return -1;
        }
        #endregion


    }
}
