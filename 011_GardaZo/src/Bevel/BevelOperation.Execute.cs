/*
 * Bevels the selected edges, or the interior edges around the selected vertices, of a half-edge
 * mesh in place. Execute runs phases that hand data forward by list index: bevel edges,
 * BevelVertex nodes per original vertex, a shared EdgeHalf list sliced per vertex, BoundVert rings
 * and per-junction V-mesh data. After the miter adjustments it adds mesh vertices and gathers
 * polygons for rebuilt neighbour faces, bevel strips and caps. Only then does it delete the old
 * faces and create the new ones. Instance fields reset at the start carry per-call state, such as
 * face kinds and the new-vertex and new-edge sets returned in the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GardaZo.DataStructures;
using GardaZo.API;
using GardaZo.Bevel.Profile;
using GardaZo.Bevel.Offset;
using GardaZo.Bevel.VMesh;
using GardaZo.Bevel.UVSystem;
using GardaZo.Conversion;
using GardaZo.Operations;

namespace GardaZo.Bevel
{
    /// <summary>
    /// Main bevel operation. Orchestrates the full pipeline:
    /// 1. Build BevelEdge list from selected half-edges
    /// 2. Group into BevelVertex nodes at junctions
    /// 3. Compute offsets via miter solve
    /// 4. Build profile-extruded geometry per BevelVertex
    /// 5. Replace original selected edges with new bevel faces
    /// </summary>
    public partial class BevelOperation
    {
        /// <summary>
        /// Runs the whole bevel on mesh, changing it in place. If the selection is empty, or no
        /// edge with a twin survives Phase 1, the result holds only the warnings. Each checkpoint
        /// on cancellationToken throws OperationCanceledException if cancellation was requested. In
        /// CUTOFF mode both miter types on parameters are overwritten to Sharp before any later
        /// phase reads them.
        /// </summary>
        public BevelOperationResult Execute(
            HalfEdgeMesh mesh,
            HashSet<HalfEdgeHandle> selectedEdges,
            BevelParams parameters,
            System.Threading.CancellationToken cancellationToken)
        {
            var warnings = new List<string>();
            int bevelFaceCount = 0;
            bool offsetsClamped = false;
            // Starts as the requested amount and is lowered only when a clamp phase reports
            // clamping; it is the value returned as EffectiveOffset.
            float effectiveOffset = parameters.Amount;

            // These fields are replaced rather than cleared on every call, so a result returned by
            // an earlier call keeps the sets it was given.
            _faceKindMap = new Dictionary<int, FaceKind>();
            _longTagHalfEdges = new HashSet<int>();
            _outVerts = new HashSet<int>();
            _outEdges = new HashSet<int>();

            // Math-layer info and one UVVertMap per UV layer are set up before the early returns,
            // so the fields are fresh even when nothing is bevelled; the maps are filled in Phase
            // 4.5 and consumed by the UV merge near the end.
            _mathLayerInfo = MathLayerInfo.Initialize(mesh, parameters.Segments);
            _uvFaceHash = new Dictionary<int, UVFace>();
            _uvVertMaps = new List<UVVertMap>();
            for (int i = 0; i < mesh.UVLayerCount; i++)
            {
                _uvVertMaps.Add(new UVVertMap());
            }

            // This return comes before the first cancellation check, so an empty selection never
            // throws even if cancellation was already requested.
            if (selectedEdges.Count == 0) 
            {
                var emptyResult = new BevelOperationResult { Warnings = warnings.ToArray() };
                return emptyResult;
            }

            cancellationToken.ThrowIfCancellationRequested();

            // ============================================================
            // PHASE 0: Prepare edge set
            // ============================================================

            if (parameters.VMeshMethod == VMeshMethod.CUTOFF)
            {
                // With both miters Sharp, Phase 6 does nothing for CUTOFF, because its outer
                // search and inner adjustment are gated on non-sharp types, and a custom profile's
                // section curve stays the profile curve.
                parameters.InnerMiterType = MiterType.Sharp;
                parameters.OuterMiterType = MiterType.Sharp;
            }

            // Edges mode iterates the caller's set directly; Vertices mode swaps in a new set
            // below, so the caller's set is never modified here.
            HashSet<HalfEdgeHandle> edgeSet = selectedEdges;

            // In Vertices mode, collect all edges connected to selected vertices
            if (parameters.Mode == BevelMode.Vertices)
            {
                edgeSet = new HashSet<HalfEdgeHandle>();
                HashSet<int> processedVerts = new HashSet<int>();

                // Collect vertex indices from selected edges
                foreach (var he in selectedEdges)
                {
                    // Both endpoints of each selected half-edge count as selected vertices; a
                    // vertex shared by several selected edges is stored once.
                    var (v0, v1) = mesh.GetEdgeVertices(he);
                    processedVerts.Add(v0.Index);
                    processedVerts.Add(v1.Index);
                }

                // For each vertex, find all interior edges connected to it
                HashSet<long> recordedPairs = new HashSet<long>();
                foreach (int vIdx in processedVerts)
                {
                    var v = new VertexHandle(vIdx);
                    foreach (var outHe in mesh.GetVertexOutgoing(v))
                    {
                        // Skip boundary edges
                        var heData = mesh.GetHalfEdge(outHe);
                        // Half-edges without a twin are boundary edges and are dropped here
                        // without a warning, unlike in Phase 1.
                        if (!heData.Twin.IsValid) continue;

                        VertexHandle dest = mesh.GetDestination(outHe);
                        // Only the first outgoing half-edge seen for each PairKey of origin and
                        // destination indices enters edgeSet, across all the selected vertices.
                        long pk = PairKey(vIdx, dest.Index);
                        if (recordedPairs.Add(pk))
                        {
                            edgeSet.Add(outHe);
                        }
                    }
                }
            }

            // ============================================================
            // PHASE 1: Build BevelEdge list from half-edge set
            // ============================================================

            var bevelEdges = new List<BevelEdge>();
            var processedPairs = new HashSet<long>(); // avoid processing twin edge twice

            int bevelEdgeIdx = 0;
            foreach (var heHandle in edgeSet)
            {
                var (va, vb) = mesh.GetEdgeVertices(heHandle);
                // Each edge is keyed by PairKey of its endpoint indices; any later half-edge with
                // a key already seen is skipped, so at most one bevel edge is built per key.
                long pairKey = PairKey(va.Index, vb.Index);
                if (processedPairs.Contains(pairKey)) continue;
                processedPairs.Add(pairKey);

                var heData = mesh.GetHalfEdge(heHandle);
                // A boundary half-edge still consumes its key but is logged and skipped without
                // advancing bevelEdgeIdx, so bevel edge indices stay dense.
                if (!heData.Twin.IsValid)
                {
                    warnings.Add($"Boundary edge ({va.Index},{vb.Index}) skipped.");
                    continue;
                }

                // -1 is passed when there is no override; the override is looked up by the index
                // of the half-edge that survived the key check, not by its twin's index.
                float edgeWeight = -1f;
                if (parameters.EdgeWeightOverrides != null &&
                    parameters.EdgeWeightOverrides.TryGetValue(heHandle.Index, out float w))
                {
                    edgeWeight = w;
                }

                // bevelEdgeIdx always equals bevelEdges.Count at this call, so each BevelEdge's
                // index is its list position, the same position edgeKeyToIdx records for it.
                var be = Offset.OffsetCalculator.BuildBevelEdge(mesh, heHandle, bevelEdgeIdx,
                    parameters.Amount, parameters.OffsetType, edgeWeight);
                bevelEdges.Add(be);
                bevelEdgeIdx++;
            }

            // In Edges mode this is reached when every selected edge was a boundary edge, each
            // already named in warnings.
            if (bevelEdges.Count == 0) 
            {
                return new BevelOperationResult { Warnings = warnings.ToArray() };
            }

            // ============================================================
            // PHASE 2: Group BevelEdges into BevelVertex nodes at junctions
            // ============================================================

            var vertMap = new Dictionary<int, BevelVertex>(); // orig vertex index → BevelVertex
            var adjacentEdges = new Dictionary<int, List<int>>();   // orig vertex index → list of bevEdge indices

            // Each bevel edge hands both endpoints and its index ei to RegisterVertex, which fills
            // vertMap and adjacentEdges keyed by original vertex index; neither dictionary is read
            // until this loop has finished.
            for (int ei = 0; ei < bevelEdges.Count; ei++)
            {
                var be = bevelEdges[ei];

                RegisterVertex(vertMap, adjacentEdges, be.V0, ei, mesh, parameters);
                RegisterVertex(vertMap, adjacentEdges, be.V1, ei, mesh, parameters);
            }

            var bevelVertices = new List<BevelVertex>();
            foreach (var kv in vertMap)
            {
                var bv = kv.Value;
                // Index is the node's position in bevelVertices, so bevelVertices[bv.Index] is
                // that node; later phases write their updated bv back into this list.
                bv.Index = bevelVertices.Count;
                bevelVertices.Add(bv);
            }

            // Build int-key fast lookup: vertex index → bevel vertex index
            var vertIdxToBevelIdx = new Dictionary<int, int>();
            // Maps an original vertex index to its position in bevelVertices; it is passed to
            // every later phase that has to get from a mesh vertex to its BevelVertex.
            for (int bvi = 0; bvi < bevelVertices.Count; bvi++)
                vertIdxToBevelIdx[bevelVertices[bvi].OriginalVertex.Index] = bvi;

            // Maps an edge's PairKey to its position in bevelEdges, so BevelVertConstruct and the
            // face rebuild can find a bevel edge from its two endpoint indices.
            var edgeKeyToIdx = new Dictionary<long, int>();
            for (int i = 0; i < bevelEdges.Count; i++)
            {
                var be = bevelEdges[i];
                edgeKeyToIdx[PairKey(be.V0.Index, be.V1.Index)] = i;
            }
            
            BevelDiagnostics.LogPhase0Summary(bevelEdges, bevelVertices, adjacentEdges);
            cancellationToken.ThrowIfCancellationRequested();

            // ============================================================
            // PHASE 3: Solve widths / clamp overlaps
            // ============================================================

            if (parameters.ClampOverlap > 0f)
            {
                // This first clamp works on the bevel edges alone. When it reports clamping,
                // effectiveOffset becomes the smallest Offset over all bevel edges: offsets 0.2,
                // 0.15 and 0.3 give 0.15. Unless ClampOverlap is above zero, neither this phase
                // nor the edge-half phase clamps anything.
                offsetsClamped = WidthSolver.LimitOffset(bevelEdges, mesh, parameters.Amount);
                if (offsetsClamped)
                {
                    float minOff = float.MaxValue;
                    foreach (var be in bevelEdges)
                        if (be.Offset < minOff) minOff = be.Offset;
                    effectiveOffset = minOff;
                    warnings.Add("Offsets were clamped to prevent overlap.");
                }
            }

            BevelDiagnostics.LogOffsets(bevelEdges, offsetsClamped, effectiveOffset);


            // ============================================================
            // PHASE 4: Build EdgeHalf geometry per BevelVertex
            // ============================================================

            // Global EdgeHalf list - all edge halves in CCW order around all bevel vertices
            globalEdgeHalfs = new List<EdgeHalf>();

            for (int bvi = 0; bvi < bevelVertices.Count; bvi++)
            {
                var bv = bevelVertices[bvi];
                // bv is passed by ref, so the call may update or replace it; writing it back keeps
                // bevelVertices in step.
                BevelVertConstruct(mesh, ref bv, bevelEdges, edgeKeyToIdx, parameters, globalEdgeHalfs);
                bevelVertices[bvi] = bv;
            }

            // Phase 4.5: Determine UV vertex connectivity (must run after BevelVertConstruct builds the EdgeHalfs)
            if (_mathLayerInfo.HasMathLayers)
            {
                for (int bvi = 0; bvi < bevelVertices.Count; bvi++)
                {
                    var bv = bevelVertices[bvi];
                    if (bv.OriginalVertex.IsValid)
                    {
                        UVVertMap.DetermineUVVertConnectivity(mesh, bv.OriginalVertex, _uvVertMaps);
                    }
                }
            }

            // Phase 4: Solve constrained offsets using edge-half data
            if (parameters.ClampOverlap > 0f)
            {
                // The edge-half clamp starts from the current effective offset, or from the
                // requested amount if that is not positive, and replaces effectiveOffset only when
                // it reports limiting. With Amount 0.3 and a first-phase result of 0.15, it starts
                // at 0.15.
                float newEffectiveOffset = effectiveOffset > 0f ? effectiveOffset : parameters.Amount;
                bool limited = WidthSolver.LimitOffsetWithEdgeHalfs(
                    globalEdgeHalfs, bevelVertices, vertIdxToBevelIdx, mesh, ref newEffectiveOffset, parameters.OffsetType,
                    (int ehIdx, int bvIdx) =>
                    {
                        int otherIdx;
                        // The callback answers with what FindOtherEndEdgeHalf reports as the
                        // matching edge half at the other end, together with the bevel-vertex
                        // index it returns through otherIdx.
                        int otherEhIdx = FindOtherEndEdgeHalf(globalEdgeHalfs[ehIdx], bevelVertices,
                            vertIdxToBevelIdx, out otherIdx);
                        return (otherEhIdx, otherIdx);
                    },
                    parameters.Mode);

                if (limited)
                {
                    offsetsClamped = true;
                    effectiveOffset = newEffectiveOffset;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // ============================================================
            // PHASE 5: Build boundary BoundVert rings
            // ============================================================

            var allBoundVerts = new List<BoundVert>();

            // All BoundVerts of all vertices go into allBoundVerts; each BevelVertex keeps
            // FirstBoundVertIndex and BoundVertCount, and the ring walks in Phase 7 step through
            // NextIndex.
            for (int bvi = 0; bvi < bevelVertices.Count; bvi++)
            {
                var bv = bevelVertices[bvi];

                // Vertices mode always uses the vertex-only builder. In edge mode, two or more
                // selected edges build a full junction ring and exactly one builds a terminal
                // ring. A vertex with no selected edge gets no ring.
                if (parameters.Mode == BevelMode.Vertices)
                {
                    BoundVertBuilder.BuildBoundaryVertexOnly(ref bv, bevelEdges, globalEdgeHalfs,
                        mesh, parameters, allBoundVerts, true);
                }
                else if (bv.SelectedEdgeCount >= 2)
                {
                    BoundVertBuilder.BuildBoundary(ref bv, bevelEdges, globalEdgeHalfs,
                        mesh, parameters, allBoundVerts, true);
                }
                else if (bv.SelectedEdgeCount == 1)
                {
                    BoundVertBuilder.BuildBoundaryTerminalEdge(ref bv, bevelEdges, globalEdgeHalfs,
                        mesh, parameters, allBoundVerts, true);
                }

                bevelVertices[bvi] = bv;
            }

            BevelDiagnostics.LogBoundVertRings(bevelVertices, allBoundVerts, "AfterBuildBoundary");

            // Phase 5.5: Adjust BoundVert offsets (not for vertex-only bevels
            // or percent / absolute offset types).
            if (parameters.Mode != BevelMode.Vertices && 
                parameters.OffsetType != BevelOffsetType.Percent &&
                parameters.OffsetType != BevelOffsetType.Absolute)
            {
                AdjustOffsets(bevelVertices, allBoundVerts, bevelEdges, globalEdgeHalfs, vertIdxToBevelIdx,
                             mesh, parameters);
            }

            // Phase 5.5.5: Normalize custom profile orientation per boundary pair.
            if (parameters.ProfileType == ProfileType.Custom)
            {
                RegularizeProfileOrientation(
                    bevelEdges, bevelVertices, globalEdgeHalfs,
                    allBoundVerts, vertIdxToBevelIdx, mesh);
            }

            // Phase 6: Adjust miter coordinates at multi-edge junctions

            for (int bvi = 0; bvi < bevelVertices.Count; bvi++)
            {
                var bv = bevelVertices[bvi];
                // Only junctions with at least two selected edges and a built edge-half slice get
                // miter adjustment; one-edge terminals keep their boundary positions.
                if (bv.SelectedEdgeCount >= 2 && bv.EdgeHalfStart >= 0)
                {
                    // Find the bevelled EdgeHalf whose right BoundVert starts
                    // an outer-miter patch or arc.
                    int bisectIdx = -1;
                    // The search takes the first bevelled edge half in the slice whose right
                    // BoundVert starts a patch or arc. Out-of-range BoundVert indices are skipped,
                    // and reaching the end of the global list stops it. With a Sharp outer miter,
                    // bisectIdx stays -1.
                    if (parameters.OuterMiterType != MiterType.Sharp)
                    {
                        for (int e = 0; e < bv.EdgeCount; e++)
                        {
                            int ehIdx = bv.EdgeHalfStart + e;
                            if (ehIdx >= globalEdgeHalfs.Count) break;
                            EdgeHalf eh = globalEdgeHalfs[ehIdx];
                            if (!eh.IsBev || eh.RightvIndex < 0 || eh.RightvIndex >= allBoundVerts.Count) continue;
                            BoundVert rightVert = allBoundVerts[eh.RightvIndex];
                            if (rightVert.IsPatchStart || rightVert.IsArcStart)
                            {
                                bisectIdx = ehIdx;
                                break;
                            }
                        }
                    }

                    // The inner adjustment runs whenever the inner miter is not Sharp, even with
                    // bisectIdx at -1; the outer AdjustMiterCoords call needs a found index.
                    if (parameters.InnerMiterType != MiterType.Sharp)
                    {
                        AdjustMiterInnerCoords(bv, bisectIdx, globalEdgeHalfs, allBoundVerts, mesh, parameters.MiterSpread);
                    }
                    if (bisectIdx >= 0)
                    {
                        AdjustMiterCoords(bv, bisectIdx, globalEdgeHalfs, allBoundVerts, mesh, effectiveOffset, parameters.Segments);
                    }
                }
            }

            // Phase 6.8: Create MeshVertices for all BoundVerts
            // (must happen BEFORE VMesh build so MeshVertex values are valid)
            for (int bi = 0; bi < allBoundVerts.Count; bi++)
            {
                // BoundVerts that already carry a valid MeshVertex are left alone, so this loop
                // adds at most one vertex each. The rest get a vertex at their current position
                // and normal, which is why this runs after all offset and miter adjustments.
                var bv = allBoundVerts[bi];
                if (!bv.MeshVertex.IsValid)
                {
                    bv.MeshVertex = mesh.AddVertex(bv.Position, bv.Normal);
                    FlagOutVert(bv.MeshVertex);
                }
                allBoundVerts[bi] = bv;
            }

            // ============================================================
            // PHASE 7: Generate bevel face geometry
            // ============================================================

            cancellationToken.ThrowIfCancellationRequested();

            // Build ProfileCurve — choose custom profile or parametric superellipse
            ProfileCurve profileCurve;
            // Custom profiles prefer CurveProfilePoints when it has at least two points, then
            // CustomProfilePoints, then SampleBezier with null; other types sample a superellipse
            // from parameters.Profile, all at parameters.Segments.
            if (parameters.ProfileType == ProfileType.Custom)
            {
                if (parameters.CurveProfilePoints != null && parameters.CurveProfilePoints.Length >= 2)
                {
                    profileCurve = ProfileCurve.SampleCurveProfile(parameters.CurveProfilePoints, parameters.Segments);
                }
                else  if (parameters.CustomProfilePoints != null)
                {
                    profileCurve = ProfileCurve.SampleBezier(parameters.CustomProfilePoints, parameters.Segments);
                }
                else
                {
                    profileCurve = ProfileCurve.SampleBezier(null, parameters.Segments);
                }
            }
            else
            {
                profileCurve = ProfileCurve.SampleSuperellipse(parameters.Profile, parameters.Segments);
            }


            // Section curve for miters: a custom profile with non-sharp miters
            // uses the superellipse of the profile shape.
            ProfileCurve sectionCurve = profileCurve;
            // sectionCurve differs from profileCurve only for a custom profile with a non-sharp
            // miter, and it reaches PopulateProfileFields only for custom profiles; otherwise null
            // is passed.
            bool useMiterProfile = parameters.ProfileType == ProfileType.Custom;
            if (useMiterProfile)
            {
                if (parameters.InnerMiterType != MiterType.Sharp || parameters.OuterMiterType != MiterType.Sharp)
                {
                    // miter arc = regular superellipse of matching exponent
                    sectionCurve = ProfileCurve.SampleSuperellipse(parameters.Profile, parameters.Segments);
                }
            }

            // VMesh curve: resampled at a power-of-two segment count (at least 4).
            int pow2Seg = 1;
            while (pow2Seg < parameters.Segments) pow2Seg <<= 1;
            // With Segments 3 the loop doubles 1 to 2 to 4, Segments 5 reaches 8, and Segments 1
            // or 0 leave 1, which this raises to 4.
            if (pow2Seg < 4) pow2Seg = 4;
            ProfileCurve vmeshCurve = profileCurve;
            // When Segments is already a power of two of at least 4, vmeshCurve is profileCurve
            // itself; otherwise it is resampled at pow2Seg from the same source, chosen in the
            // same order as profileCurve.
            if (pow2Seg != parameters.Segments)
            {
                if (parameters.ProfileType == ProfileType.Custom)
                {
                    if (parameters.CurveProfilePoints != null && parameters.CurveProfilePoints.Length >= 2)
                        vmeshCurve = ProfileCurve.SampleCurveProfile(parameters.CurveProfilePoints, pow2Seg);
                    else if (parameters.CustomProfilePoints != null)
                        vmeshCurve = ProfileCurve.SampleBezier(parameters.CustomProfilePoints, pow2Seg);
                    else
                        vmeshCurve = ProfileCurve.SampleBezier(null, pow2Seg);
                }
                else
                {
                    vmeshCurve = ProfileCurve.SampleSuperellipse(parameters.Profile, pow2Seg);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Compute exponent for VMesh builder parameters from the profile shape.
            float effectiveExponent = SuperellipseProfile.ShapeToExponent(parameters.Profile);

            // Pairs each built V-mesh with its bevel vertex's list index; a BevelVertex's
            // VMeshIndex is its position here, and Phases 11d and 13.9 and the seam pass iterate
            // this list.
            var vmeshResults = new List<(int bevelVertIdx, VMeshData vmd)>();

            for (int bvi = 0; bvi < bevelVertices.Count; bvi++)
            {
                var bv = bevelVertices[bvi];

                // A V-mesh is tried only at junctions with two or more selected edges and two or
                // more segments. Junctions skipped here, or whose builder returns invalid data,
                // get no VMeshIndex assignment; Phase 9 caps junctions whose VMeshIndex is
                // negative.
                if (bv.IsJunction && bv.SelectedEdgeCount >= 2 && parameters.Segments >= 2)
                {
                    // --- VMesh interior ---
                    var bvMut = bv;
                    VMeshBuilder.PopulateProfileFields(bvMut, allBoundVerts, globalEdgeHalfs,
                        effectiveExponent, mesh,
                        profileCurve,
                        useMiterProfile ? sectionCurve : (ProfileCurve?)null);

                    // 2-edge junctions need weld-specific VMesh
                    bool isCurrentMax2Edge = bv.SelectedEdgeCount == 2 && bv.BoundVertCount == 2;

                    VMeshData vmd;
                    if (isCurrentMax2Edge)
                    {
                        // Find PE and NE among the 2 bound verts
                        int peIdx = -1, neIdx = -1;
                        // Walks the ring through NextIndex for at most BoundVertCount steps,
                        // taking the first BoundVert with EbevIndex of zero or more as peIdx and
                        // the second as neIdx; the profile planes move only if both are found.
                        int idx = bv.FirstBoundVertIndex;
                        for (int bi = 0; bi < bv.BoundVertCount; bi++)
                        {
                            if (idx < 0 || idx >= allBoundVerts.Count) break;
                            BoundVert bvx = allBoundVerts[idx];
                            if (bvx.EbevIndex >= 0)
                            {
                                if (peIdx < 0) peIdx = idx;
                                else neIdx = idx;
                            }
                            idx = bvx.NextIndex;
                        }

                        if (peIdx >= 0 && neIdx >= 0)
                        {
                            VMeshBuilder.MoveWeldProfilePlanes(
                                mesh.GetVertex(bv.OriginalVertex).Position, allBoundVerts, peIdx, neIdx);
                        }
                    }

                    if (isCurrentMax2Edge && parameters.Segments >= 2)
                    {
                        // The weld V-mesh is kept only if valid; an invalid result leaves this
                        // junction without a VMeshIndex, and no other builder is tried for it.
                        vmd = VMeshBuilder.BuildWeldVMesh(bv, allBoundVerts, globalEdgeHalfs, profileCurve,
                            parameters.Segments, mesh);
                        if (vmd.IsValid)
                        {
                            // One representative face per BoundVert, walked from
                            // FirstBoundVertIndex along NextIndex and stopping early if the ring
                            // closes before BoundVertCount steps; unfilled slots keep the array's
                            // default value.
                            var bndvRepFaces = new FaceHandle[bv.BoundVertCount];
                            int bnIdx = bv.FirstBoundVertIndex;
                            for (int bi = 0; bi < bv.BoundVertCount; bi++)
                            {
                                if (bnIdx >= 0 && bnIdx < allBoundVerts.Count)
                                    bndvRepFaces[bi] = BoundVertBuilder.BoundVertRepFace(allBoundVerts[bnIdx], allBoundVerts, globalEdgeHalfs, out _);
                                bnIdx = allBoundVerts[bnIdx].NextIndex;
                                if (bnIdx == bv.FirstBoundVertIndex) break;
                            }
                            vmd.BndvRepFaces = bndvRepFaces;

                            bv.VMeshIndex = vmeshResults.Count;
                            bevelVertices[bvi] = bv;
                            vmeshResults.Add((bvi, vmd));
                        }
                    }
                    else
                    {
                        // pipe-test
                        int pipeCol = -1;
                        // The pipe test runs only for three or four BoundVerts, three or more
                        // selected edges and more than one segment; a returned column of zero or
                        // more selects the pipe builder.
                        if (bv.BoundVertCount >= 3 && bv.BoundVertCount <= 4 &&
                            bv.SelectedEdgeCount >= 3 && parameters.Segments > 1)
                        {
                            pipeCol = VMeshBuilder.PipeTest(bv, allBoundVerts, globalEdgeHalfs, mesh);
                        }

                        // Precedence is pipe, then square-out, then CUTOFF, then tri-corner, then
                        // the general V-mesh; the first condition that holds picks the builder.
                        if (pipeCol >= 0)
                        {
                            vmd = VMeshBuilder.BuildPipeAdjVMesh(bv, allBoundVerts, bevelEdges,
                                globalEdgeHalfs, profileCurve, pipeCol, mesh, vmeshCurve);
                        }
                        else if (effectiveExponent == 10_000f
                                 && bv.SelectedEdgeCount >= 3
                                 && parameters.Segments % 2 == 0
                                 && parameters.ProfileType != ProfileType.Custom)
                        {
                            // Square-out junctions with an even segment count;
                            // custom profiles are excluded.
                            vmd = VMeshBuilder.BuildSquareOutAdjVMesh(bv, allBoundVerts, bevelEdges,
                                globalEdgeHalfs, profileCurve, mesh);
                        }
                        else if (parameters.VMeshMethod == VMeshMethod.CUTOFF && !IsPipeConfiguration(bv, bevelEdges, mesh))
                        {
                            // CUTOFF applies only when IsPipeConfiguration is false; a pipe-like
                            // junction that failed PipeTest falls through to the tri-corner test
                            // instead.
                            vmd = VMeshBuilder.BuildCutoff(bv, allBoundVerts, bevelEdges, profileCurve, mesh);
                        }
                        else
                        {
                            // triangle-out test
                            int triangleT = VMeshBuilder.TriCornerTest(bv, allBoundVerts, globalEdgeHalfs, mesh,
                                effectiveExponent, parameters.ProfileType);
                            // Only a TriCornerTest result of exactly 1 selects the tri-corner
                            // builder; any other value falls back to VMeshBuilder.Build.
                            if (triangleT == 1)
                            {
                                vmd = VMeshBuilder.BuildTriCornerAdjVMesh(bv, allBoundVerts, bevelEdges,
                                    globalEdgeHalfs, profileCurve, effectiveExponent, mesh, vmeshCurve);
                            }
                            else
                            {
                                vmd = VMeshBuilder.Build(bv, allBoundVerts, bevelEdges, profileCurve, mesh,
                                    vmeshCurve, globalEdgeHalfs);
                            }
                        }

                        if (vmd.IsValid)
                        {
                            // Store replacement face handle per boundvert for shared-BV detection
                            var bndvRepFaces = new FaceHandle[bv.BoundVertCount];
                            int bnIdx = bv.FirstBoundVertIndex;
                            for (int bi = 0; bi < bv.BoundVertCount; bi++)
                            {
                                if (bnIdx >= 0 && bnIdx < allBoundVerts.Count)
                                    bndvRepFaces[bi] = BoundVertBuilder.BoundVertRepFace(allBoundVerts[bnIdx], allBoundVerts, globalEdgeHalfs, out _);
                                bnIdx = allBoundVerts[bnIdx].NextIndex;
                                if (bnIdx == bv.FirstBoundVertIndex) break;
                            }
                            vmd.BndvRepFaces = bndvRepFaces;

                            bv.VMeshIndex = vmeshResults.Count;
                            bevelVertices[bvi] = bv;
                            vmeshResults.Add((bvi, vmd));
                        }
                    }
                }
            }

            BevelDiagnostics.LogVMeshConstruction(vmeshResults, bevelVertices, allBoundVerts);
            cancellationToken.ThrowIfCancellationRequested();

            // ============================================================
            // Rebuild faces adjacent to bevelled vertices
            // ============================================================

            // Collect ALL original vertex indices touched by bevels (junctions + individual terminals).
            var allTouchedVertIdx = new HashSet<int>();
            // Every bevel vertex's original vertex counts as touched, junction or terminal; these
            // indices drive face collection and the vertex removal after twin pairing.
            foreach (var bv in bevelVertices)
            {
                var bvLocal = bv;
                allTouchedVertIdx.Add(bvLocal.OriginalVertex.Index);
            }

            // Each face around a touched vertex is both the source of a rebuilt polygon and a face
            // that Phase 10 deletes.
            var adjacentFaces = CollectAllFacesAtVertices(mesh, allTouchedVertIdx);

            // Build boundary-vert lookups and pre-compute per-terminal-bevel profile
            // columns once per operation instead of once per rebuilt face.
            var bvBoundVerts = new List<(List<VertexHandle>, Vector3)>();
            // Besides the lookup it returns, this fills bvBoundVerts with polygon and normal pairs
            // that become faces in step 11e.
            var vertFaceBoundVertLookup = BuildVertFaceBoundVertLookup(bevelVertices, allBoundVerts, bevelEdges,
                mesh, bvBoundVerts);

            // The face rebuild, the strip builder, the junction caps and the terminal fills all
            // read this cache, so each terminal's profile columns are computed once for all of
            // them.
            var terminalColumnCache = PreComputeTerminalProfileColumns(mesh, bevelEdges, bevelVertices, allBoundVerts,
                vertIdxToBevelIdx, profileCurve, parameters.Segments, vmeshResults);

            var facePolyInfos = new List<(FaceHandle, List<VertexHandle>, Vector3)>();
            foreach (var faceH in adjacentFaces)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The normal is read now because the face is deleted in Phase 10 before its
                // replacement is created with this normal.
                Vector3 origNormal = mesh.GetFace(faceH).Normal;

                var reconPoly = BuildRebuiltFacePolygon(mesh, faceH, allTouchedVertIdx,
                    vertFaceBoundVertLookup, allBoundVerts, terminalColumnCache, parameters.Segments,
                    bevelVertices, vertIdxToBevelIdx, vmeshResults,
                    bevelEdges, edgeKeyToIdx, globalEdgeHalfs);
                // A rebuilt polygon with fewer than three vertices is dropped, yet its original
                // face is still deleted in Phase 10, since deletion walks adjacentFaces rather
                // than facePolyInfos.
                if (reconPoly.Count >= 3)
                {
                    facePolyInfos.Add((faceH, reconPoly, origNormal));
                }
            }

            BevelDiagnostics.LogFaceRebuilds(facePolyInfos, mesh);

            // ============================================================
            // PHASE 8: Build bevel strips (quad-like N-gons)
            // ============================================================

            var bevelStripFaces = new List<(List<VertexHandle> poly, Vector3 normal,
                FaceHandle srcFace, FaceHandle[] bndvRepFaceArray, HalfEdgeHandle[] edgeRepObjArray)>();

            for (int ei = 0; ei < bevelEdges.Count; ei++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var be = bevelEdges[ei];
                // Each call appends the strip polygons of one bevel edge, with the source face and
                // the representative face and edge arrays that BevCreateNgon uses in step 11b.
                BuildBevelStripFaces(mesh, be, bevelVertices, allBoundVerts, vertIdxToBevelIdx, profileCurve,
                    parameters.Segments, bevelStripFaces, vmeshResults, terminalColumnCache);
            }

            // bevelFaceCount starts as the strip count and later adds the size of each V-mesh's
            // face list; junction caps, terminal fills and step 11e faces are not counted.
            bevelFaceCount = bevelStripFaces.Count;
            BevelDiagnostics.LogBevelStrips(bevelStripFaces, mesh);

            // ============================================================
            // PHASE 9: Build vertex capping polygons
            // ============================================================

            var capFaces = new List<(List<VertexHandle> poly, Vector3 normal)>();

            foreach (var bv in bevelVertices)
            {
                // Only junctions without a V-mesh are capped here. Segments 2 with an even polygon
                // of more than four vertices gives a quad fan; two or more segments with more than
                // four vertices gives concentric rings; anything else is one polygon.
                if (bv.IsJunction && bv.VMeshIndex < 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var capPoly = BuildVertexCapPolygon(bv, allBoundVerts, mesh,
                        terminalColumnCache, parameters.Segments);

                    if (capPoly.Count >= 3)
                    {
                        // Two segments and an even cap polygon: fan of quads
                        // around the centroid.
                        if (parameters.Segments == 2 && capPoly.Count > 4 && capPoly.Count % 2 == 0)
                        {
                            // 1. Compute centroid
                            Vector3 centroid = Vector3.zero;
                            foreach (var vh in capPoly)
                                centroid += mesh.GetVertex(vh).Position;
                            centroid /= capPoly.Count;

                            // 2. Compute cap normal
                            Vector3 capNormal = ComputeCapNormal(mesh, bv, capPoly, allBoundVerts);

                            // 3. AddVertex for centroid (deterministic handle)
                            VertexHandle centroidH = mesh.AddVertex(centroid, capNormal);

                            // 4. Alternating quads: [centroid, capPoly[2k], capPoly[2k+1], capPoly[2k+2]]
                            int nQuads = capPoly.Count / 2;
                            // With six cap vertices nQuads is 3 and the quads use indices 0,1,2
                            // then 2,3,4 then 4,5,0, so neighbouring quads share each even-indexed
                            // vertex and the last wraps to the start.
                            for (int k = 0; k < nQuads; k++)
                            {
                                int a = k * 2;
                                int b = k * 2 + 1;
                                int c = ((k + 1) * 2) % capPoly.Count;
                                var quad = new List<VertexHandle>
                                {
                                    centroidH, capPoly[a], capPoly[b], capPoly[c]
                                };
                                Vector3 qn = QuadReconstructor.ComputeNewellNormal(mesh, quad);
                                // A quad whose Newell normal points against the cap normal is
                                // reversed, so every quad faces the same side as the cap.
                                if (Vector3.Dot(qn, capNormal) < 0f) { quad.Reverse(); qn = -qn; }
                                capFaces.Add((quad, qn));
                            }
                        }
                        else if (parameters.Segments >= 2 && capPoly.Count > 4)
                        {
                            // Concentric contour cap: inner rings scaled toward the
                            // centroid, one ring per segment.
                            int nPoly = capPoly.Count;
                            int maxSegments = parameters.Segments;

                            // Compute centroid
                            Vector3 centroid = Vector3.zero;
                            foreach (var h in capPoly)
                                centroid += mesh.GetVertex(h).Position;
                            centroid /= nPoly;

                            Vector3 capNormal = ComputeCapNormal(mesh, bv, capPoly, allBoundVerts);

                            VertexHandle centroidH = mesh.AddVertex(centroid, capNormal);

                            // Ring s is the boundary shrunk toward the centroid by s/Segments,
                            // ring Segments is the boundary itself, and slot 0 stays empty because
                            // the centroid vertex takes its place. With Segments 3 and five
                            // boundary vertices, rings 1 and 2 sit at one third and two thirds,
                            // giving 5 triangles and 10 quads.
                            var vertIndices = new VertexHandle[maxSegments + 1][];
                            vertIndices[maxSegments] = capPoly.ToArray(); // outermost (boundary)

                            for (int s = 1; s < maxSegments; s++) // inner rings
                            {
                                vertIndices[s] = new VertexHandle[nPoly];
                                float frac = s / (float)maxSegments;
                                for (int i = 0; i < nPoly; i++)
                                {
                                    Vector3 outerP = mesh.GetVertex(capPoly[i]).Position;
                                    Vector3 innerP = Vector3.Lerp(centroid, outerP, frac);
                                    vertIndices[s][i] = mesh.AddVertex(innerP, capNormal);
                                }
                            }

                            // Fan from centroid: centroid -> contour[0] -> contour[1]
                            for (int i = 0; i < nPoly; i++)
                            {
                                int j = (i + 1) % nPoly;
                                var tri = new List<VertexHandle>
                                {
                                    centroidH, vertIndices[1][i], vertIndices[1][j]
                                };
                                Vector3 tn = QuadReconstructor.ComputeNewellNormal(mesh, tri);
                                if (Vector3.Dot(tn, capNormal) < 0f) { tri.Reverse(); tn = -tn; }
                                capFaces.Add((tri, tn));
                            }

                            // Quad rings between contour levels
                            for (int s = 1; s < maxSegments; s++)
                            {
                                for (int i = 0; i < nPoly; i++)
                                {
                                    int j = (i + 1) % nPoly;
                                    var quad = new List<VertexHandle>
                                    {
                                        vertIndices[s][i],
                                        vertIndices[s + 1][i],
                                        vertIndices[s + 1][j],
                                        vertIndices[s][j]
                                    };
                                    Vector3 qn = QuadReconstructor.ComputeNewellNormal(mesh, quad);
                                    if (Vector3.Dot(qn, capNormal) < 0f) { quad.Reverse(); qn = -qn; }
                                    capFaces.Add((quad, qn));
                                }
                            }
                        }
                        else
                        {
                            // Direct cap polygon
                            {
                                // Reached when the polygon has at most four vertices or Segments
                                // is below 2; the cap is one face using ComputeCapNormal's normal,
                                // with no orientation check.
                                Vector3 capNormal = ComputeCapNormal(mesh, bv, capPoly, allBoundVerts);
                                capFaces.Add((capPoly, capNormal));
                            }
                        }
                    }
                }
            }

            // Cap open-mesh terminal junctions with profile polygon fill.
            foreach (var bv in bevelVertices)
            {
                // Terminals are filled only when they have a BoundVert ring of at least three
                // entries; a Poly terminal becomes one polygon, a TriFan terminal a triangle fan,
                // and other mesh kinds get no fill.
                if (bv.IsTerminal && bv.FirstBoundVertIndex >= 0)
                {
                    if (bv.MeshKind == MeshKind.Poly && bv.BoundVertCount >= 3)
                    {
                        // Fill open-mesh terminal junction with profile polygon
                        var termPoly = BuildPolyVertices(bv, allBoundVerts, globalEdgeHalfs, mesh,
                            terminalColumnCache, parameters.Segments);
                        if (termPoly.Count >= 3)
                        {
                            // The normal comes from the fill's own winding, not from a cap normal,
                            // so no reversal is applied.
                            Vector3 termNormal = QuadReconstructor.ComputeNewellNormal(mesh, termPoly);
                            capFaces.Add((termPoly, termNormal));
                        }
                    }
                    else if (bv.MeshKind == MeshKind.TriFan && bv.BoundVertCount >= 3)
                    {
                        var triPoly = BuildPolyVertices(bv, allBoundVerts, globalEdgeHalfs, mesh,
                            terminalColumnCache, parameters.Segments);
                        // Fan of triangles around the last polygon vertex.
                        if (triPoly.Count >= 3)
                        {
                            // Every triangle shares the last polygon vertex as its tip: with five
                            // vertices p0 to p4 the fan is (p4,p0,p1), (p4,p1,p2), (p4,p2,p3), and
                            // no triangle uses p4 twice.
                            var tipH = triPoly[triPoly.Count - 1];
                            for (int ti = 0; ti < triPoly.Count - 2; ti++)
                            {
                                var tPoly = new List<VertexHandle> { tipH, triPoly[ti], triPoly[ti + 1] };
                                Vector3 tNormal = QuadReconstructor.ComputeNewellNormal(mesh, tPoly);
                                capFaces.Add((tPoly, tNormal));
                            }
                        }
                    }
                }
            }

            BevelDiagnostics.LogVertexCaps(capFaces, mesh);
            BevelDiagnostics.LogJunctionDiagnostics(bevelVertices, allBoundVerts, mesh, capFaces, facePolyInfos, bevelStripFaces);

            // ============================================================
            // PHASE 10: Delete original adjacent faces and selected edges
            // ============================================================

            var allProtectedVerts = new HashSet<int>();

            // Deleting the faces removes the half-edges walked here, so the origin of every
            // half-edge of every adjacent face has to be saved first.
            foreach (var fi in adjacentFaces)
            {
                // Collect vertex indices before deleting faces
                foreach (var heh in mesh.GetFaceHalfEdges(fi))
                {
                    var heData = mesh.GetHalfEdge(heh);
                    VertexHandle origVert = heData.Origin;
                    allProtectedVerts.Add(origVert.Index);
                }
            }

            foreach (var fi in adjacentFaces)
            {
                OperationHelpers.DeleteFaceAndEdges(mesh, fi);
            }

            // Repair vertex.OutgoingHalfEdge if it points to a deleted half-edge.
            foreach (int vIdx in allProtectedVerts)
            {
                var vH = new VertexHandle(vIdx);
                var vData = mesh.GetVertex(vH);
                if (vData.IsDeleted) continue;
                if (vData.OutgoingHalfEdge.IsValid)
                {
                    var ohe = mesh.GetHalfEdge(vData.OutgoingHalfEdge);
                    // A vertex whose outgoing half-edge was deleted, or no longer starts at it,
                    // gets an invalid handle; Phase 13.7 later removes touched vertices still
                    // lacking a valid one.
                    if (ohe.IsDeleted || ohe.Origin.Index != vIdx)
                    {
                        vData.OutgoingHalfEdge = HalfEdgeHandle.Invalid;
                        mesh.SetVertex(vH, vData);
                    }
                }
            }

            // ============================================================
            // PHASE 11: Create polygon faces via QuadReconstructor
            // ============================================================

            var faceStrengthMode = parameters.FaceStrengthMode;

            // One scratch list is cleared before each face group, so RecordFaceKind and
            // SetFaceMaterial touch only that group's faces.
            var surfaceNewFaces = new List<FaceHandle>();

            // 11a: Rebuilt adjacent faces
            surfaceNewFaces.Clear();
            foreach (var (_, poly, normal) in facePolyInfos)
            {
                if (poly.Count >= 3)
                {
                    // Rebuilt neighbour faces take the normal of the face they replace, are tagged
                    // Recon and are not passed to SetFaceMaterial.
                    surfaceNewFaces.Add(OperationHelpers.CreatePolygonFace(mesh, poly, normal));
                }
            }
            foreach (var fh in surfaceNewFaces) RecordFaceKind(fh, FaceKind.Recon);

            // 11b: Bevel strip polygons
            surfaceNewFaces.Clear();
            for (int si = 0; si < bevelStripFaces.Count; si++)
            {
                var (poly, normal, srcFace, bndvRepFaceArray, edgeRepObjArray) = bevelStripFaces[si];
                if (poly.Count >= 3)
                {
                    // Strip faces go through BevCreateNgon, which receives the source face, the
                    // representative arrays and the bevel material index, instead of the plain
                    // polygon helper used by the other groups.
                    var newFace = BevCreateNgon(mesh, poly, normal, bndvRepFaceArray, srcFace,
                        edgeRepObjArray, VertexHandle.Invalid, null, parameters.BevelMaterialIndex, true);
                    // Tag half-edges leaving the first and third polygon vertices as long edges.
                    surfaceNewFaces.Add(newFace);
                    // Tagging waits for a valid new face of four or more vertices because the tags
                    // are that face's own half-edge indices; the set is emptied after normal
                    // recalculation, so only the steps in between see them.
                    if (newFace.IsValid && poly.Count >= 4)
                    {
                        var splitTag0 = poly[0];
                        var splitTag1 = poly[2];
                        foreach (var he in mesh.GetFaceHalfEdges(newFace))
                        {
                            var heData = mesh.GetHalfEdge(he);
                            if (heData.Origin.Index == splitTag0.Index || heData.Origin.Index == splitTag1.Index)
                            {
                                _longTagHalfEdges.Add(he.Index);
                            }
                        }
                    }
                }
            }
            // Strip faces are tagged Edge, then painted and given the bevel edges' flags on their
            // boundaries while surfaceNewFaces still holds exactly this group.
            foreach (var fh in surfaceNewFaces) RecordFaceKind(fh, FaceKind.Edge);

            // Paint bevel strips with the bevel material
            SetFaceMaterial(mesh, surfaceNewFaces, parameters.BevelMaterialIndex);

            // Copy edge flags from the bevel edges to the strip boundary half-edges.
            CopyEdgeFlagsToStripBoundaries(mesh, bevelEdges, bevelVertices, allBoundVerts, vertIdxToBevelIdx);

            // 11c: Vertex cap polygons
            surfaceNewFaces.Clear();
            foreach (var (poly, normal) in capFaces)
            {
                if (poly.Count >= 3)
                {
                    surfaceNewFaces.Add(OperationHelpers.CreatePolygonFace(mesh, poly, normal));
                }
            }
            // Cap faces are tagged Vert and every half-edge of each valid one is flagged; the
            // final pruning keeps such edges because Vert is neither Recon nor Orig.
            foreach (var fh in surfaceNewFaces)
            {
                RecordFaceKind(fh, FaceKind.Vert);
                if (fh.IsValid)
                    foreach (var he in mesh.GetFaceHalfEdges(fh)) FlagOutEdge(he);
            }

            // Paint vertex capping faces with the bevel material
            SetFaceMaterial(mesh, surfaceNewFaces, parameters.BevelMaterialIndex);

            // 11d: Additional corner vert capping faces from VMesh
            foreach (var (bevelVertIdx, vmd) in vmeshResults)
            {
                // Each V-mesh becomes faces separately, so the scratch list is cleared per
                // junction and that junction's faces are tagged, flagged and painted before the
                // next; Vertices mode is passed to GenerateFaces as a flag.
                surfaceNewFaces.Clear();
                var bv = bevelVertices[bevelVertIdx];
                var capStrips = VMeshBuilder.GenerateFaces(vmd, mesh, bv, allBoundVerts,
                    globalEdgeHalfs, parameters.Mode == BevelMode.Vertices);
                foreach (var (poly, normal) in capStrips)
                {
                    if (poly.Count >= 3)
                    {
                        surfaceNewFaces.Add(OperationHelpers.CreatePolygonFace(mesh, poly, normal));
                    }
                }
                foreach (var fh in surfaceNewFaces)
                {
                    RecordFaceKind(fh, FaceKind.Vert);
                    if (fh.IsValid)
                        foreach (var he in mesh.GetFaceHalfEdges(fh)) FlagOutEdge(he);
                }
                // Paint V-mesh corner caps + mid strips with material
                SetFaceMaterial(mesh, surfaceNewFaces, parameters.BevelMaterialIndex);
                bevelFaceCount += capStrips.Count;
            }

            // 11e: Faces from the boundary-vert lookup pass
            if (bvBoundVerts.Count > 0)
            {
                // Polygons gathered by BuildVertFaceBoundVertLookup are created last among the
                // face groups and treated like caps.
                surfaceNewFaces.Clear();
                foreach (var (poly, normal) in bvBoundVerts)
                {
                    if (poly.Count >= 3)
                    {
                        surfaceNewFaces.Add(OperationHelpers.CreatePolygonFace(mesh, poly, normal));
                    }
                }
                foreach (var fh in surfaceNewFaces)
                {
                    RecordFaceKind(fh, FaceKind.Vert);
                    if (fh.IsValid)
                        foreach (var he in mesh.GetFaceHalfEdges(fh)) FlagOutEdge(he);
                }
                SetFaceMaterial(mesh, surfaceNewFaces, parameters.BevelMaterialIndex);
            }

            // Phase 13.5: Weighted normals face strength assignment
            if (faceStrengthMode != FaceStrengthMode.None)
            {
                // Runs once all face groups exist, while the long-edge tags are still set.
                BevelSetWeightedNormalFaceStrength(mesh, faceStrengthMode);
            }

            // Final pairing
            mesh.PairTwins();

            // Phase 13.7: Remove touched vertices left without a valid outgoing half-edge
            foreach (int vIdx in allTouchedVertIdx)
            {
                var vH = new VertexHandle(vIdx);
                var vData = mesh.GetVertex(vH);
                if (!vData.IsDeleted)
                {
                    // After PairTwins, a touched vertex survives only if its outgoing half-edge is
                    // valid, not deleted and starts at it; stale handles were already reset in
                    // Phase 10.
                    bool hasIncoming = false;
                    if (vData.OutgoingHalfEdge.IsValid)
                    {
                        var he = mesh.GetHalfEdge(vData.OutgoingHalfEdge);
                        if (!he.IsDeleted && he.Origin.Index == vIdx)
                        {
                            hasIncoming = true;
                        }
                    }
                    if (!hasIncoming)
                    {
                        mesh.RemoveVertex(vH);
                    }
                }
            }

            // Phase 13.8: Reattach original wires at junction positions

            for (int bvi = 0; bvi < bevelVertices.Count; bvi++)
            {
                // Runs for every bevel vertex, after stale vertices are removed, with the full
                // BoundVert list and the vertex-to-bevel-vertex lookup.
                BevelReattachWires(mesh, bevelVertices[bvi], allBoundVerts, bevelVertices, vertIdxToBevelIdx);
            }

            // Phase 13.9: Copy attributes across weld junctions that built a V-mesh.
            foreach (var (bvi, vmd) in vmeshResults)
            {
                var bv = bevelVertices[bvi];
                // Only V-mesh junctions accepted by IsWeldCross are processed; each bevelled edge
                // half's LeftvIndex selects a section through BvToSectionIndex, and edge halves
                // without a mapped section are skipped.
                if (!IsWeldCross(bv, globalEdgeHalfs)) continue;

                int firstPatternBvIdx = bv.EdgeHalfStart;
                for (int e = 0; e < bv.EdgeCount; e++)
                {
                    var eh = globalEdgeHalfs[firstPatternBvIdx + e];
                    if (!eh.IsBev) continue;
                    int leftIdx = eh.LeftvIndex;
                    if (leftIdx >= 0 && vmd.BvToSectionIndex != null
                        && vmd.BvToSectionIndex.TryGetValue(leftIdx, out int section))
                    {
                        WeldCrossAttrsCopy(mesh, bv, globalEdgeHalfs, vmd, section, eh);
                    }
                }
            }

            // Extend seam / sharp edge data into the V-mesh junctions.
            if (parameters.MarkSeam || parameters.MarkSharp)
            {
                foreach (var (bvi, vmd) in vmeshResults)
                {
                    // Only junctions that built a V-mesh are visited, and only when seams or sharp
                    // edges were requested.
                    var bv = bevelVertices[bvi];
                    BevelExtendEdgeData(bv, allBoundVerts, vmd, mesh);
                }
            }

            // Phase 14: Merge Math Layer UVs
            if (_mathLayerInfo.HasMathLayers)
            {
                // UVs are merged only after all faces exist and twins are paired, using the maps
                // filled in Phase 4.5.
                UVVertMap.BevelMergeUVs(mesh, _uvVertMaps);
            }

            // Recalculate normals
            // CRITICAL: Must compute FACE normals first, then VERTEX normals.
            if (parameters.RecalculateNormals)
            {
                // First compute face normals from geometry
                MeshConverter.ComputeAllFaceNormals(mesh);

                // Hardened normals take the bevel edges, BoundVerts and original adjacent faces
                // instead of the plain vertex-normal recomputation.
                if (parameters.HardenNormals)
                {
                    ComputeHardenedNormals(mesh, bevelEdges, allBoundVerts, adjacentFaces);
                }
                else
                {
                    // Recompute vertex normals from the now-correct face normals
                    MeshConverter.ComputeAllVertexNormals(mesh);
                }
            }
            
            // Clear long-edge tags
            _longTagHalfEdges.Clear();
            BevelDiagnostics.LogNormals(mesh, bevelEdges);

            // Post-build: unflag edges that landed only on rebuilt or original faces.
            if (_outEdges != null && _faceKindMap != null)
            {
                // Indices are collected first because a HashSet cannot be modified while it is
                // being enumerated.
                var toRemove = new List<int>();
                foreach (var idx in _outEdges)
                {
                    var h = new HalfEdgeHandle(idx);
                    var he = mesh.GetHalfEdge(h);
                    if (he.IsDeleted) { toRemove.Add(idx); continue; }
                    // A new edge stays flagged only if it, or its twin, lies on a face recorded
                    // with a kind other than Recon or Orig; deleted half-edges and faces with no
                    // recorded kind fail this. An edge between a cap and a rebuilt face stays; one
                    // between two rebuilt faces is dropped.
                    bool keep = false;
                    if (he.Face.IsValid && _faceKindMap.TryGetValue(he.Face.Index, out var fk))
                    {
                        if (fk != FaceKind.Recon && fk != FaceKind.Orig) keep = true;
                    }
                    if (!keep && he.Twin.IsValid)
                    {
                        var tw = mesh.GetHalfEdge(he.Twin);
                        if (tw.Face.IsValid && _faceKindMap.TryGetValue(tw.Face.Index, out var twKind))
                        {
                            if (twKind != FaceKind.Recon && twKind != FaceKind.Orig) keep = true;
                        }
                    }
                    if (!keep) toRemove.Add(idx);
                }

                foreach (var idx in toRemove) _outEdges.Remove(idx);
            }

            // Warnings holds boundary-edge skips and the first clamp's notice; the edge-half clamp
            // sets OffsetsClamped without adding a warning.
            return new BevelOperationResult
            {
                BevelFaceCount = bevelFaceCount,
                OffsetsClamped = offsetsClamped,
                EffectiveOffset = effectiveOffset,
                Warnings = warnings.ToArray(),
                NewVertices = _outVerts,
                NewEdges = _outEdges
            };
        }
    }
}
