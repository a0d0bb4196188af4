/*
 * Builds multi-line text reports on each stage of a bevel operation and sends each one to the
 * Unity console as a single log entry. The stages covered are the input edges and vertices,
 * offsets, the rings of bound vertices around each bevel vertex, the per-vertex meshes, rebuilt
 * faces, strips, caps, face normals and the final triangle mesh. Every report fills a
 * StringBuilder, adds **WARNING** lines where a check fails, and logs once at the end. The ring
 * reports walk rings stored as indices into one shared bound-vertex list, starting at a vertex's
 * first index and following NextIndex. The polygon reports share ComputePlanarity, which measures
 * how far a polygon's points lie from its mean plane, and AppendPolygonVerts, which lists the
 * polygon's vertex positions.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using GardaZo.Bevel.VMesh;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GardaZo.Bevel
{
    /// <summary>
    /// All logging methods are [Conditional("BEVEL_DIAGNOSTICS")] — their calls are compiled out unless the define is set.
    /// </summary>
    public static class BevelDiagnostics
    {
        /// <summary>
        /// Every report header starts with this tag, so all bevel diagnostic output can be filtered
        /// together in the console.
        /// </summary>
        private const string Prefix = "[Bevel Diag]";
        /// <summary>
        /// A polygon whose farthest vertex lies more than this distance from its mean plane is
        /// flagged **NON-PLANAR**. For example, a score of 0.0002 is flagged and 0.00005 is not.
        /// Triangles always score 0, so they are never flagged.
        /// </summary>
        private const float PlanarityThreshold = 0.0001f;

        // ─────────────────────────────────────────────────────────
        // Phase 0: Input Summary
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogPhase0Summary(
            List<BevelEdge> bevelEdges,
            List<BevelVertex> bevelVertices,
            Dictionary<int, List<int>> vertexEdgeIndices)
        {
            // All edges and vertices go into one builder, so the whole phase appears as one
            // console entry instead of one entry per element.
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 0: Input Summary ===");
            sb.AppendLine($"  Bevel edges: {bevelEdges.Count}, Bevel vertices: {bevelVertices.Count}");

            for (int i = 0; i < bevelEdges.Count; i++)
            {
                var be = bevelEdges[i];
                // Offset and length use six decimals, so small offsets stay readable. The dihedral
                // angle is printed in radians.
                sb.AppendLine($"  Edge[{i}]: V({be.V0.Index})->V({be.V1.Index})" +
                    $" weight={be.Weight:F4} offset={be.Offset:F6} len={be.Length:F6}" +
                    $" dihedral={be.DihedralAngle:F4}rad boundary={be.IsBoundary}");
            }

            for (int i = 0; i < bevelVertices.Count; i++)
            {
                var bv = bevelVertices[i];
                // This lookup is keyed by the original mesh vertex index, not by the position in
                // bevelVertices. A vertex with no entry reports an edge count of 0 instead of
                // throwing.
                int edgeCount = vertexEdgeIndices.ContainsKey(bv.OriginalVertex.Index)
                    ? vertexEdgeIndices[bv.OriginalVertex.Index].Count : 0;
                sb.AppendLine($"  BevelVert[{i}]: origV={bv.OriginalVertex.Index}" +
                    $" pos=({bv.Position.x:F4},{bv.Position.y:F4},{bv.Position.z:F4})" +
                    $" edgeCount={edgeCount} isJunction={bv.IsJunction} isTerminal={bv.IsTerminal}");
            }

            // Everything is emitted in one call, after all edges and vertices have been appended.
            Debug.Log(sb.ToString());
        }

        // ─────────────────────────────────────────────────────────
        // Phase 1: Offset Values
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogOffsets(List<BevelEdge> bevelEdges, bool offsetsClamped, float effectiveOffset)
        {
            var sb = new StringBuilder();
            // The clamp state and effective offset go in the header, with the per-edge offsets
            // below, so each edge's value can be compared against the effective one.
            sb.AppendLine($"{Prefix} === Phase 1: Offsets (clamped={offsetsClamped}, effective={effectiveOffset:F6}) ===");
            for (int i = 0; i < bevelEdges.Count; i++)
            {
                var be = bevelEdges[i];
                sb.AppendLine($"  Edge[{i}]: V({be.V0.Index})->V({be.V1.Index}) offset={be.Offset:F6}");
            }
            Debug.Log(sb.ToString());
        }

        // ─────────────────────────────────────────────────────────
        // Phase 2: BoundVert Ring Dump
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogBoundVertRings(List<BevelVertex> bevelVertices, List<BoundVert> globalBoundVerts, string label)
        {
            // The label lets the same ring dump be logged at more than one point in a run and
            // still tell the snapshots apart.
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 2: BoundVert Rings [{label}] ===");
            for (int v = 0; v < bevelVertices.Count; v++)
            {
                var bv = bevelVertices[v];
                sb.AppendLine($"  BevelVert[{v}] origV={bv.OriginalVertex.Index}" +
                    $" ringSize={bv.BoundVertCount} first={bv.FirstBoundVertIndex}" +
                    $" isJunction={bv.IsJunction}");

                // This guard skips vertices with an empty ring or a first index outside the shared
                // list, such as a negative, unset index. Those vertices print only their header
                // line.
                if (bv.BoundVertCount > 0 && bv.FirstBoundVertIndex >= 0 && bv.FirstBoundVertIndex < globalBoundVerts.Count)
                {
                    int idx = bv.FirstBoundVertIndex;
                    int steps = 0;
                    // A do-while is used so the first bound vertex is printed. The loop's exit
                    // test compares against that same first index.
                    do
                    {
                        // If a NextIndex points outside the shared list, the walk stops here
                        // instead of throwing on the list access.
                        if (idx < 0 || idx >= globalBoundVerts.Count) break;
                        var bvert = globalBoundVerts[idx];
                        sb.AppendLine($"    BV[{idx}]: pos=({bvert.Position.x:F4},{bvert.Position.y:F4},{bvert.Position.z:F4})" +
                            $" edgeIdx={bvert.EdgeIndex} side={bvert.EdgeSide}" +
                            $" meshV={bvert.MeshVertex.Index} adjFace={bvert.AdjacentFace.Index}" +
                            $" isWire={bvert.IsWire} next={bvert.NextIndex} prev={bvert.PrevIndex}");
                        // Rings are linked only through NextIndex. PrevIndex is printed but never
                        // followed.
                        idx = bvert.NextIndex;
                        // Together with the loop condition, this counter caps the walk at
                        // BoundVertCount + 2 entries when the chain never returns to its first
                        // index.
                        steps++;
                    } while (idx != bv.FirstBoundVertIndex && steps < bv.BoundVertCount + 2);

                    // A closed ring of n vertices ends with steps equal to n. For example, a ring
                    // of size 4 whose chain cycles among other indices without returning to the
                    // start prints 6 entries and hits this warning.
                    if (steps > bv.BoundVertCount)
                        sb.AppendLine($"    **WARNING** Ring traversal exceeded BoundVertCount ({bv.BoundVertCount})");
                }
            }
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Phase 2d: MeshVertex dedup analysis — checks if any BoundVerts share a MeshVertex.
        /// </summary>
        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogMeshVertexDedup(List<BevelVertex> bevelVertices, List<BoundVert> globalBoundVerts)
        {
            // Unlike the ring dump, this report lists only junction vertices and only the mesh
            // vertices that are shared.
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 2d: MeshVertex Dedup ===");

            for (int v = 0; v < bevelVertices.Count; v++)
            {
                var bv = bevelVertices[v];
                // Only junction vertices are checked, because this report exists to judge whether
                // a cap can be built.
                if (!bv.IsJunction) continue;

                // This map is rebuilt for each junction. It maps a mesh vertex index to every
                // bound-vertex index on the ring that uses that mesh vertex.
                var meshVertToBoundVerts = new Dictionary<int, List<int>>();
                int idx = bv.FirstBoundVertIndex;
                int steps = 0;

                // The bounds check and step cap are the same as in LogBoundVertRings. A junction
                // with an invalid first index leaves the map empty, reports 0 distinct, and gets
                // the warning below.
                if (idx >= 0 && idx < globalBoundVerts.Count)
                {
                    do
                    {
                        if (idx < 0 || idx >= globalBoundVerts.Count) break;
                        var bvert = globalBoundVerts[idx];
                        int meshId = bvert.MeshVertex.Index;
                        if (!meshVertToBoundVerts.ContainsKey(meshId))
                            meshVertToBoundVerts[meshId] = new List<int>();
                        meshVertToBoundVerts[meshId].Add(idx);
                        idx = bvert.NextIndex;
                        steps++;
                    } while (idx != bv.FirstBoundVertIndex && steps < bv.BoundVertCount + 2);
                }

                // For example, a ring of four bound vertices with mesh vertices 10, 11, 11 and 12
                // gives 3 distinct, and MeshV[11] is listed as shared by two bound vertices.
                int distinct = meshVertToBoundVerts.Count;
                sb.AppendLine($"  BevelVert[{v}] origV={bv.OriginalVertex.Index}: {distinct} distinct MeshVertices");

                foreach (var kvp in meshVertToBoundVerts)
                {
                    // Mesh vertices used by only one bound vertex are not printed.
                    if (kvp.Value.Count > 1)
                    {
                        sb.AppendLine($"    MeshV[{kvp.Key}] shared by BV: [{string.Join(", ", kvp.Value)}]");
                    }
                }

                // A cap polygon needs at least three different mesh vertices. A ring whose bound
                // vertices collapse onto two mesh vertices is warned here.
                if (distinct < 3)
                    sb.AppendLine($"    **WARNING** Junction has only {distinct} distinct MeshVertices (need >= 3 for valid cap)");
            }

            Debug.Log(sb.ToString());
        }

        // ─────────────────────────────────────────────────────────
        // Phase 4: VMesh Construction
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogVMeshConstruction(
            List<(int bevelVertexIndex, VMeshData meshData)> vmeshDataList,
            List<BevelVertex> bevelVertices,
            List<BoundVert> globalBoundVerts)
        {
            // Each entry pairs a bevel vertex index with the mesh data built for it. The header
            // gives the number of entries.
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 4: VMesh Construction ({vmeshDataList.Count} meshes) ===");

            for (int i = 0; i < vmeshDataList.Count; i++)
            {
                // bvIdx indexes bevelVertices directly, with no bounds check.
                var (bvIdx, vd) = vmeshDataList[i];
                var bv = bevelVertices[bvIdx];
                // Null arrays or collections count as 0, so an entry that was only partly built
                // still produces a line.
                int posCount = vd.Positions != null ? vd.Positions.Length : 0;
                int quadCount = vd.Quads != null ? vd.Quads.Length : 0;
                int edgeBCCount = vd.EdgeBoundaryColumns != null ? vd.EdgeBoundaryColumns.Count : 0;

                sb.AppendLine($"  VMesh[{i}] for BevelVert[{bvIdx}] origV={bv.OriginalVertex.Index}:" +
                    $" rings={vd.RingCount} segs={vd.Segments}" +
                    $" positions={posCount} quads={quadCount}" +
                    $" edgeBoundaryCols={edgeBCCount}" +
                    $" centerIdx={vd.CenterVertexIndex} valid={vd.IsValid}");
            }

            Debug.Log(sb.ToString());
        }

        // ─────────────────────────────────────────────────────────
        // Phase 5: Face Reconstruction polygon dump
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogFaceRebuilds(
            List<(FaceHandle face, List<VertexHandle> verts, Vector3 normal)> faceRebuilds,
            HalfEdgeMesh mesh)
        {
            // Each rebuilt face is reported with its stored normal, a planarity score and its
            // vertex positions.
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 5b: Rebuilt Faces ({faceRebuilds.Count}) ===");

            for (int i = 0; i < faceRebuilds.Count; i++)
            {
                var (face, verts, normal) = faceRebuilds[i];
                // The score comes from the current mesh positions of the vertex handles, not from
                // the stored normal in the tuple. A bad stored normal therefore does not affect
                // the score.
                float planarity = ComputePlanarity(mesh, verts);
                // The flag is appended only above the shared threshold. A collinear polygon scores
                // float.MaxValue, so it is always flagged.
                string planarFlag = planarity > PlanarityThreshold ? " **NON-PLANAR**" : "";

                sb.AppendLine($"  Face[{face.Index}]: {verts.Count} verts" +
                    $" normal=({normal.x:F4},{normal.y:F4},{normal.z:F4})" +
                    $" planarity={planarity:F6}{planarFlag}");

                // ComputePlanarity returns 0 for fewer than three vertices, so this warning is the
                // only sign that such a polygon is degenerate.
                if (verts.Count < 3)
                    sb.AppendLine($"    **WARNING** Degenerate polygon (< 3 verts)");

                // The vertex list follows the face line, indented one level deeper.
                AppendPolygonVerts(sb, mesh, verts);
            }

            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Bevel strips use the same layout as rebuilt faces. Only the vertex list and normal from
        /// each tuple are read.
        /// </summary>
        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogBevelStrips(
            List<(List<VertexHandle> verts, Vector3 normal, FaceHandle leftFace, FaceHandle[] cornerTris, HalfEdgeHandle[] cornerTriBackbone)> bevelStripPolygons,
            HalfEdgeMesh mesh)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 5c: Bevel Strips ({bevelStripPolygons.Count}) ===");

            for (int i = 0; i < bevelStripPolygons.Count; i++)
            {
                // The left face, corner triangles and backbone half-edges are discarded, so they
                // are never logged here.
                var (verts, normal, _, _, _) = bevelStripPolygons[i];
                float planarity = ComputePlanarity(mesh, verts);
                string planarFlag = planarity > PlanarityThreshold ? " **NON-PLANAR**" : "";

                sb.AppendLine($"  Strip[{i}]: {verts.Count} verts" +
                    $" normal=({normal.x:F4},{normal.y:F4},{normal.z:F4})" +
                    $" planarity={planarity:F6}{planarFlag}");

                if (verts.Count < 3)
                    sb.AppendLine($"    **WARNING** Degenerate strip (< 3 verts)");

                AppendPolygonVerts(sb, mesh, verts);
            }

            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Vertex caps are reported in the same format as faces and strips, with their own warning
        /// wording.
        /// </summary>
        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogVertexCaps(
            List<(List<VertexHandle> verts, Vector3 normal)> vertexCapPolygons,
            HalfEdgeMesh mesh)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 5d: Vertex Caps ({vertexCapPolygons.Count}) ===");

            for (int i = 0; i < vertexCapPolygons.Count; i++)
            {
                var (verts, normal) = vertexCapPolygons[i];
                float planarity = ComputePlanarity(mesh, verts);
                string planarFlag = planarity > PlanarityThreshold ? " **NON-PLANAR**" : "";

                sb.AppendLine($"  Cap[{i}]: {verts.Count} verts" +
                    $" normal=({normal.x:F4},{normal.y:F4},{normal.z:F4})" +
                    $" planarity={planarity:F6}{planarFlag}");

                if (verts.Count < 3)
                    sb.AppendLine($"    **WARNING** Degenerate cap (< 3 verts)");

                AppendPolygonVerts(sb, mesh, verts);
            }

            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Junction diagnostics: comprehensive per-junction report + overall degenerate/planarity summary.
        /// </summary>
        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogJunctionDiagnostics(
            List<BevelVertex> bevelVertices,
            List<BoundVert> globalBoundVerts,
            HalfEdgeMesh mesh,
            List<(List<VertexHandle> verts, Vector3 normal)> vertexCapPolygons,
            List<(FaceHandle face, List<VertexHandle> verts, Vector3 normal)> faceRebuilds,
            List<(List<VertexHandle> verts, Vector3 normal, FaceHandle leftFace, FaceHandle[] cornerTris, HalfEdgeHandle[] cornerTriBackbone)> bevelStripPolygons)
        {
            // Two parts follow: a per-junction ring listing, then one summary that counts
            // degenerate and non-planar polygons across caps, rebuilt faces and strips.
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 5: Junction Diagnostics ===");

            // Report all junctions
            for (int v = 0; v < bevelVertices.Count; v++)
            {
                var bv = bevelVertices[v];
                // Non-junction vertices are skipped entirely.
                if (bv.IsJunction)
                {
                    sb.AppendLine($"  Junction BevelVert[{v}] origV={bv.OriginalVertex.Index}" +
                        $" ringSize={bv.BoundVertCount} vmeshIdx={bv.VMeshIndex}");

                    // The set counts distinct mesh vertices on the ring, the same count
                    // LogMeshVertexDedup reports. This report also prints every bound vertex on
                    // the way.
                    var meshVertsUsed = new HashSet<int>();
                    int idx = bv.FirstBoundVertIndex;
                    int steps = 0;
                    if (idx >= 0 && idx < globalBoundVerts.Count)
                    {
                        do
                        {
                            if (idx < 0 || idx >= globalBoundVerts.Count) break;
                            var bvert = globalBoundVerts[idx];
                            meshVertsUsed.Add(bvert.MeshVertex.Index);
                            sb.AppendLine($"    BV[{idx}]: meshV={bvert.MeshVertex.Index}" +
                                $" pos=({bvert.Position.x:F4},{bvert.Position.y:F4},{bvert.Position.z:F4})" +
                                $" edge={bvert.EdgeIndex} side={bvert.EdgeSide}");
                            idx = bvert.NextIndex;
                            steps++;
                        } while (idx != bv.FirstBoundVertIndex && steps < bv.BoundVertCount + 2);
                    }
                    sb.AppendLine($"    Distinct MeshVertices: {meshVertsUsed.Count}");

                    // Fewer than three distinct mesh vertices means the junction's cap cannot be a
                    // valid polygon.
                    if (meshVertsUsed.Count < 3)
                        sb.AppendLine($"    **WARNING** < 3 distinct MeshVertices");
                }
            }

            // Count degenerate/non-planar across all polygons
            int nonPlanarCaps = 0, nonPlanarRebuilds = 0, nonPlanarStrips = 0;
            // There are separate counters for each polygon kind, so the summary line can show
            // where the problems are.
            int degenerateCaps = 0, degenerateRebuilds = 0, degenerateStrips = 0;

            foreach (var cap in vertexCapPolygons)
            {
                // A degenerate polygon is counted and skipped, so it is never also counted as
                // non-planar. A collinear polygon with four or more vertices is counted as
                // non-planar instead, because it scores float.MaxValue.
                if (cap.verts.Count < 3) { degenerateCaps++; continue; }
                float p = ComputePlanarity(mesh, cap.verts);
                if (p > PlanarityThreshold) nonPlanarCaps++;
            }

            foreach (var rebuild in faceRebuilds)
            {
                if (rebuild.verts.Count < 3) { degenerateRebuilds++; continue; }
                float p = ComputePlanarity(mesh, rebuild.verts);
                if (p > PlanarityThreshold) nonPlanarRebuilds++;
            }

            foreach (var strip in bevelStripPolygons)
            {
                if (strip.verts.Count < 3) { degenerateStrips++; continue; }
                float p = ComputePlanarity(mesh, strip.verts);
                if (p > PlanarityThreshold) nonPlanarStrips++;
            }

            sb.AppendLine($"  Summary: caps={vertexCapPolygons.Count} (degenerate={degenerateCaps}, nonPlanar={nonPlanarCaps})" +
                $" rebuilds={faceRebuilds.Count} (degenerate={degenerateRebuilds}, nonPlanar={nonPlanarRebuilds})" +
                $" strips={bevelStripPolygons.Count} (degenerate={degenerateStrips}, nonPlanar={nonPlanarStrips})");

            // A warning line is added only when at least one polygon of any kind is degenerate.
            int totalDegenerate = degenerateCaps + degenerateRebuilds + degenerateStrips;
            if (totalDegenerate > 0)
                sb.AppendLine($"  **WARNING** {totalDegenerate} degenerate polygons detected");

            // The non-planar total uses the same threshold as the per-polygon flags in the other
            // reports.
            int totalNonPlanar = nonPlanarCaps + nonPlanarRebuilds + nonPlanarStrips;
            if (totalNonPlanar > 0)
                sb.AppendLine($"  **WARNING** {totalNonPlanar} non-planar polygons detected");

            Debug.Log(sb.ToString());
        }

        // ─────────────────────────────────────────────────────────
        // Phase 7: Normals
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogNormals(HalfEdgeMesh mesh, List<BevelEdge> bevelEdges)
        {
            // This report counts live faces and those with zero-length normals. The edge list
            // parameter is not read.
            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} === Phase 7: Normals ===");

            int totalFaces = 0;
            int zeroNormals = 0;
            // Face enumeration can include deleted slots, which are skipped so they count neither
            // as active nor as zero-normal.
            foreach (var faceHandle in mesh.AllFaces())
            {
                var fd = mesh.GetFace(faceHandle);
                if (fd.IsDeleted) continue;
                totalFaces++;
                // Count faces whose normal is zero-length
                if (fd.Normal.sqrMagnitude < 1e-12f) zeroNormals++;
            }

            sb.AppendLine($"  Total active faces: {totalFaces}");
            // A zero-length normal is one whose squared length is below 1e-12, roughly a length
            // under 1e-6.
            if (zeroNormals > 0)
                sb.AppendLine($"  **WARNING** {zeroNormals} faces have zero-length normals");

            Debug.Log(sb.ToString());
        }

        // ─────────────────────────────────────────────────────────
        // Conversion: Triangle Diagonal Visibility
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogQuadReconWarning(int removedCount)
        {
            // This is logged at warning level, unlike the phase reports, so it stands out in the
            // console.
            Debug.LogWarning($"{Prefix} {removedCount} selected edge(s) were triangle diagonals removed during quad reconstruction.");
        }

        // ─────────────────────────────────────────────────────────
        // Result Vertex & Triangle Dump
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogResultMesh(MeshDataSnapshot snapshot)
        {
            // Vertices, normals and triangle indices are read straight from the snapshot. Normals
            // may be missing.
            var vertices = snapshot.Vertices;
            var normals = snapshot.Normals;
            var triangles = snapshot.Triangles;

            var sb = new StringBuilder();
            sb.AppendLine($"{Prefix} Result mesh vertices ({vertices.Length}):");
            for (int i = 0; i < vertices.Length; i++)
            {
                var v = vertices[i];
                // If the normals array is null or shorter than the vertex array, a zero normal is
                // printed instead of throwing.
                var n = normals != null && i < normals.Length ? normals[i] : Vector3.zero;
                sb.AppendLine($"  [{i}] pos=({v.x:F6}, {v.y:F6}, {v.z:F6}) nrm=({n.x:F6}, {n.y:F6}, {n.z:F6})");
            }
            Debug.Log(sb.ToString());

            // The builder is reused, so vertices and triangles appear as two separate console
            // entries.
            sb.Clear();
            // Integer division drops any trailing indices that do not form a full triangle. For
            // example, 10 indices give 3 triangles and the tenth index is ignored.
            int triCount = triangles.Length / 3;
            sb.AppendLine($"{Prefix} Result mesh triangles ({triCount}):");
            for (int i = 0; i < triCount; i++)
            {
                // Each index is used directly into the vertex array, with no range check.
                int a = triangles[i * 3], b = triangles[i * 3 + 1], c = triangles[i * 3 + 2];
                sb.AppendLine($"  [{i}] ({a}, {b}, {c})  " +
                    $"A=({vertices[a].x:F6}, {vertices[a].y:F6}, {vertices[a].z:F6}) " +
                    $"B=({vertices[b].x:F6}, {vertices[b].y:F6}, {vertices[b].z:F6}) " +
                    $"C=({vertices[c].x:F6}, {vertices[c].y:F6}, {vertices[c].z:F6})");
            }
            Debug.Log(sb.ToString());
        }

        // ─────────────────────────────────────────────────────────
        // Edge Resolution
        // ─────────────────────────────────────────────────────────

        [Conditional("BEVEL_DIAGNOSTICS")]
        public static void LogEdgeResolutionWarning(
            int vertexA, int vertexB,
            int weldedA, int weldedB)
        {
            // This warning fires when an edge's two welded vertices have no half-edge between
            // them.
            Debug.LogWarning($"{Prefix} Edge ({vertexA}, {vertexB}) mapped to welded " +
                $"V({weldedA})->V({weldedB}) but no half-edge exists. " +
                $"May be an unreconstructed diagonal.");
        }

        // ─────────────────────────────────────────────────────────
        // Helpers
        // ─────────────────────────────────────────────────────────

        public static float ComputePlanarity(HalfEdgeMesh mesh, List<VertexHandle> polygon)
        {
            // Polygons of three or fewer vertices always lie in a plane and return 0. Two-vertex
            // and empty lists also return 0.
            if (polygon.Count <= 3) return 0f;

            // Compute centroid
            Vector3 centroid = Vector3.zero;
            // Positions are fetched once and cached, because they are read in three passes:
            // centroid, normal and deviation.
            var positions = new Vector3[polygon.Count];
            for (int i = 0; i < polygon.Count; i++)
            {
                positions[i] = mesh.GetVertex(polygon[i]).Position;
                centroid += positions[i];
            }
            // The centroid is the point the mean plane passes through.
            centroid /= polygon.Count;

            // Compute normal via Newell's method
            Vector3 normal = Vector3.zero;
            // Newell's method sums one term per edge, including the wrap-around edge from the last
            // vertex to the first. The result's length is twice the polygon's area, and the method
            // works for concave or slightly non-planar polygons. For the unit square
            // (0,0,0),(1,0,0),(1,1,0),(0,1,0), the sums give (0,0,2).
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector3 curr = positions[i];
                Vector3 next = positions[(i + 1) % polygon.Count];
                normal.x += (curr.y - next.y) * (curr.z + next.z);
                normal.y += (curr.z - next.z) * (curr.x + next.x);
                normal.z += (curr.x - next.x) * (curr.y + next.y);
            }

            float len = normal.magnitude;
            // A zero-area polygon gets float.MaxValue, so every caller's threshold test flags it
            // as non-planar.
            if (len < 1e-12f) return float.MaxValue; // Degenerate (all collinear)

            // The normal must have unit length so that the dot products below are true distances.
            normal /= len;

            // Max deviation from mean plane
            float maxDeviation = 0f;
            // Each vertex's deviation is its absolute distance from the plane through the
            // centroid. The unit square above gives 0 for every vertex.
            for (int i = 0; i < polygon.Count; i++)
            {
                float dev = Mathf.Abs(Vector3.Dot(positions[i] - centroid, normal));
                if (dev > maxDeviation) maxDeviation = dev;
            }

            return maxDeviation;
        }

        /// <summary>
        /// This helper lists each vertex handle's index and current position with four decimals,
        /// indented under the polygon line it follows.
        /// </summary>
        private static void AppendPolygonVerts(StringBuilder sb, HalfEdgeMesh mesh, List<VertexHandle> polygon)
        {
            for (int j = 0; j < polygon.Count; j++)
            {
                var pos = mesh.GetVertex(polygon[j]).Position;
                sb.AppendLine($"    V[{polygon[j].Index}]: ({pos.x:F4},{pos.y:F4},{pos.z:F4})");
            }
        }
    }
}
