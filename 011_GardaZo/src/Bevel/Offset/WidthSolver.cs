/*
 * Shrinks bevel offsets on a half-edge mesh so that the bands grown from neighbouring bevelled
 * edges cannot cross each other or run past nearby non-bevelled edges. One path works on a list of
 * BevelEdge records: LimitOffset asks ComputeGeometryCollideOffset for a per-edge limit, using a
 * vertex-to-edge index map and order-free vertex pair keys that the obsolete-marked clamping and
 * least-squares routines also share. The other path works on EdgeHalf records grouped under
 * BevelVertex entries: LimitOffsetWithEdgeHalfs combines GeometryCollideOffsetFull, its
 * face-walking helpers and VertexCollideOffset. Both limiting paths take the smallest limit over
 * all edges. If that limit is positive and below the base amount, they scale every offset by the
 * same ratio, so relative widths are kept. Records are read out of their lists, changed and stored
 * back by index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GardaZo.DataStructures;
using GardaZo.Math;
using UnityEngine;

namespace GardaZo.Bevel.Offset
{
    /// <summary>
    /// Limits bevel offsets to prevent overlapping bevel regions.
    /// </summary>
    public static class WidthSolver
    {
        /// <summary>
        /// Caps the passes of the least-squares loop, which can also stop early when the largest
        /// change in a pass falls below SolverTolerance.
        /// </summary>
        private const int MaxSolverIterations = 50;
        private const float SolverTolerance = 0.0001f;
        /// <summary>
        /// Shared threshold for near-zero sines, denominators and offset differences, so nearly
        /// straight angles do not produce huge quotients.
        /// </summary>
        private const float BEVEL_EPSILON = 1e-6f;

        /// <summary>
        /// Scales all edge offsets down uniformly when the geometry limits them.
        /// Returns true if any offsets were modified.
        /// </summary>
        public static bool LimitOffset(
            List<BevelEdge> edges,
            HalfEdgeMesh mesh,
            float baseAmount)
        {
            // With no edges or a non-positive base there is nothing to scale, so offsets are left
            // untouched and false is returned.
            if (edges.Count == 0 || baseAmount <= 0f)
                return false;

            // Starts at float.MaxValue so the first per-edge limit always replaces it.
            float minGeometryLimit = float.MaxValue;

            // Build vertex-cycle map: vertexIndex → list of edge indices incident to it.
            var vertexEdges = new Dictionary<int, List<int>>();
            // Each edge index is filed under both of its endpoint vertices, so every vertex list
            // also holds the edge itself; the limit code skips its own index when it walks a list.
            for (int i = 0; i < edges.Count; i++)
            {
                AddToVertexEdges(vertexEdges, edges[i].V0.Index, i);
                AddToVertexEdges(vertexEdges, edges[i].V1.Index, i);
            }

            // Check each edge against its neighbors at both ends of the V0→V1 segment.
            for (int i = 0; i < edges.Count; i++)
            {
                // Each limit is expressed on the scale of baseAmount, so the smallest one can be
                // turned directly into a uniform shrink factor.
                float limit = ComputeGeometryCollideOffset(
                    edges[i], i, edges, vertexEdges, mesh, baseAmount);

                if (limit < minGeometryLimit)
                    minGeometryLimit = limit;
            }

            // If the solver scaled offsets down, apply that scale factor.
            if (minGeometryLimit < baseAmount && minGeometryLimit > 0f)
            {
                // Example: baseAmount 0.2 and smallest limit 0.15 give scale 0.75, so an offset of
                // 0.2 becomes 0.15 and one of 0.1 becomes 0.075.
                float scale = minGeometryLimit / baseAmount;
                for (int i = 0; i < edges.Count; i++)
                {
                    // The element is read, scaled and stored back by index, so the list holds the
                    // new offset afterwards.
                    var e = edges[i];
                    e.Offset *= scale;
                    edges[i] = e;
                }
                // Only a positive limit below baseAmount changes anything; a limit at or above the
                // base, or one of zero, leaves every offset as it was and returns false.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes the max safe offset for <paramref name="edge"/> given the
        /// offsets of neighboring edges at each of its two endpoints:
        ///   d = (offAdj + cos(φ) * off) / sin(φ) summed over both ends
        ///   setlimit = baseAmount * edgeLen / d
        /// </summary>
        private static float ComputeGeometryCollideOffset(
            BevelEdge edge,
            int edgeIdx,
            List<BevelEdge> allEdges,
            Dictionary<int, List<int>> vertexEdges,
            HalfEdgeMesh mesh,
            float baseAmount)
        {
            // A value far above baseAmount means no constraint was found, so the caller's test
            // against the base fails and this edge does not shrink anything.
            float result = baseAmount + 1000000.0f; // sentinel: no collision
            float setlimit = result;

            if (baseAmount <= 0f)
                return result;

            // The edge's own offset enters every formula below, through the cosine terms and the
            // slide-limit division.
            float offL = edge.Offset;

            float edgeLen = edge.Length;
            // pv1 is the V0 end and pv3 the V1 end; the angles below are measured at these two
            // points.
            var pv1 = mesh.GetVertex(edge.V0).Position;
            var pv3 = mesh.GetVertex(edge.V1).Position;

            // Get all edges radiating from V0 and V1
            List<int> edgesAtV0;
            List<int> edgesAtV1;
            // TryGetValue leaves the list null for a vertex that has no entry, which is why both
            // lists are null-checked before use.
            vertexEdges.TryGetValue(edge.V0.Index, out edgesAtV0);
            vertexEdges.TryGetValue(edge.V1.Index, out edgesAtV1);

            // Set when V0 has at least one other bevel edge.
            bool v0IsInterior = false;

            // For each adjacent edge at V0 (other than this edge)
            if (edgesAtV0 != null)
            {
                // Every other bevel edge at V0 is measured against this edge by the angle they
                // make at V0.
                foreach (int adjIdx in edgesAtV0)
                {
                    if (adjIdx == edgeIdx) continue;
                    v0IsInterior = true;

                    var adj = allEdges[adjIdx];
                    float offL10 = adj.Offset;  // offset of the other edge at V0

                    // Find the vertex on the far end of the adjacent edge from V0
                    var adjV1 = adj.V0.Index == edge.V0.Index ? adj.V1 : adj.V0;

                    // ang = angle(pv2 - pv1, pv3 - pv1), pv2 being the far end of the adjacent edge
                    float adjAngle_lstart = Vector3.Angle(
                        mesh.GetVertex(adjV1).Position - pv1, pv3 - pv1) * Mathf.Deg2Rad;
                    // Vector3.Angle returns 0 to 180 degrees, so the sine is never negative; it
                    // nears zero only when the two edges are almost collinear, and such a
                    // neighbour is skipped to avoid dividing by almost nothing.
                    float sinLstart = Mathf.Sin(adjAngle_lstart);
                    if (sinLstart < BEVEL_EPSILON) continue;

                    float cosLstart = Mathf.Cos(adjAngle_lstart);
                    // dVal is how far along this edge the two bands at V0 reach before they meet.
                    // Example: both offsets 0.1 at 90 degrees give (0.1 + 0) / 1 = 0.1; at 60
                    // degrees, (0.1 + 0.5 × 0.1) / 0.866 ≈ 0.173.
                    float dVal = (offL10 + cosLstart * offL) / sinLstart;

                    // Also consider other bevel edges at V1
                    if (edgesAtV1 != null && edgesAtV1.Count > 1)
                    {
                        // When V1 also has other bevel edges, each V0 neighbour is paired with
                        // each V1 neighbour, so the limit covers every combination of the two
                        // ends.
                        foreach (int v1AdjIdx in edgesAtV1)
                        {
                            if (v1AdjIdx == edgeIdx) continue;

                            var v1Adj = allEdges[v1AdjIdx];
                            float offL11 = v1Adj.Offset;

                            var v1AdjV1 = v1Adj.V0.Index == edge.V1.Index ? v1Adj.V1 : v1Adj.V0;
                            var pv6 = mesh.GetVertex(v1AdjV1).Position;

                            // ang = angle(pv1 - pv3, pv6 - pv3)
                            float v1AdjAngle = Vector3.Angle(pv1 - pv3, pv6 - pv3) * Mathf.Deg2Rad;
                            float sinL1 = Mathf.Sin(v1AdjAngle);
                            if (sinL1 < BEVEL_EPSILON) continue;

                            float cosL1 = Mathf.Cos(v1AdjAngle);
                            float dVal2 = (offL11 + cosL1 * offL) / sinL1;

                            // ffac is the length the bands at both ends use up together. The edge
                            // allows baseAmount × edgeLen / ffac. Example: base 0.2, ffac 0.4,
                            // edge length 0.3 give 0.15, which is below the base and so limits.
                            float ffac = dVal + dVal2;

                            if (ffac > BEVEL_EPSILON)
                            {
                                float max = baseAmount * edgeLen / ffac;
                                setlimit = Mathf.Min(setlimit, max);
                            }
                        }
                    }
                    else
                    {
                        // No bevel edges at V1: only consider this edge's angle
                        if (dVal > BEVEL_EPSILON)
                        {
                            // When V1 holds only this edge, only the reach at V0 counts against
                            // the edge length.
                            float max = baseAmount * edgeLen / dVal;
                            setlimit = Mathf.Min(setlimit, max);
                        }
                    }
                } // foreach adjacent edge at V0
            }

            // If V0 had no adjacent bevel edges, check from V1's perspective
            if (!v0IsInterior && edgesAtV1 != null)
            {
                // Runs only when V0 had no other bevel edge. v0IsInterior is set before the sine
                // test, so a V0 whose neighbours were all skipped as collinear still keeps this
                // branch from running.
                foreach (int v1AdjIdx in edgesAtV1)
                {
                    if (v1AdjIdx == edgeIdx) continue;

                    var v1Adj = allEdges[v1AdjIdx];
                    float offL11 = v1Adj.Offset;

                    var v1AdjV1 = v1Adj.V0.Index == edge.V1.Index ? v1Adj.V1 : v1Adj.V0;
                    var pv6 = mesh.GetVertex(v1AdjV1).Position;

                    // ang = angle(pv1 - pv3, pv6 - pv3)
                    float v1AdjAngle = Vector3.Angle(pv1 - pv3, pv6 - pv3) * Mathf.Deg2Rad;
                    float sinL1 = Mathf.Sin(v1AdjAngle);
                    if (sinL1 < BEVEL_EPSILON) continue;

                    float cosL1 = Mathf.Cos(v1AdjAngle);
                    // Same reach formula as at V0, with the angle measured at V1 between the way
                    // back to V0 and the neighbour's far end.
                    float dVal = (offL11 + cosL1 * offL) / sinL1;

                    if (dVal > BEVEL_EPSILON)
                    {
                        float max = baseAmount * edgeLen / dVal;
                        setlimit = Mathf.Min(setlimit, max);
                    }
                }
            }

            // Also check adjacent non-bevel edges (the edge-slide constraint):
            // setlimit ≤ distance * 0.95 * baseAmount / offL
            var v0Handle = edge.V0;
            var v1Handle = edge.V1;
            HashSet<long> bevelSetSimple;
            // Holds an order-free key for every bevel edge, so mesh edges that are not bevelled
            // can be told apart below.
            bevelSetSimple = new HashSet<long>();
            foreach (var e in allEdges)
            {
                var be = e;
                bevelSetSimple.Add(PairKey(be.V0.Index, be.V1.Index));
            }
            // Both endpoints are checked: pass 0 uses V0 and pass 1 uses V1.
            for (int vi = 0; vi < 2; vi++)
            {
                var h = vi == 0 ? v0Handle : v1Handle;
                int cycleStartIdx = h.Index;
                foreach (var outEdge in mesh.GetVertexOutgoing(h))
                {
                    var dest = mesh.GetDestination(outEdge);
                    // PairKey ignores direction, so an outgoing half-edge that lies along any
                    // bevel edge is skipped whichever way round it was stored.
                    if (bevelSetSimple.Contains(PairKey(cycleStartIdx, dest.Index))) continue;
                    // The length of a non-bevelled mesh edge leaving this endpoint bounds how far
                    // the band may slide along it.
                    float dist = Vector3.Distance(mesh.GetVertex(h).Position, mesh.GetVertex(dest).Position);
                    // Ratio: distance * 0.95 / offL_this_edge. Divides by offL to remove
                    // offset modulation; dist is the non-bevel edge length.
                    if (offL > BEVEL_EPSILON)
                        setlimit = Mathf.Min(setlimit, dist * 0.95f * baseAmount / offL);
                }
            }

            // The smallest of the angle limits and the slide limits, or the large no-limit value
            // if none applied.
            return setlimit;
        }

        /// <summary>
        /// Clamp offsets directly using pairwise max-space constraints.
        /// </summary>
        [Obsolete("Replaced by AdjustOffsets in BevelOperation (Blender's adjust_offsets)")]
        public static bool ClampOverlaps(List<BevelEdge> edges, HalfEdgeMesh mesh,
            float clampFactor = 1.0f)
        {
            bool changed = false;
            // Maps a vertex index to the largest offset any edge may take at that vertex.
            var vertexMinSpace = new Dictionary<int, float>();

            // Pass 1: compute per-vertex minimum space
            foreach (var e in edges)
            {
                var edge = e;
                // Bands coming from both ends of an edge can use at most half its length each.
                // Example: length 0.6 allows 0.3 at each end.
                float halfLen = edge.Length * 0.5f;

                UpdateMinSpace(vertexMinSpace, edge.V0.Index, halfLen);
                UpdateMinSpace(vertexMinSpace, edge.V1.Index, halfLen);

                // Adjacent non-bevel edges also constrain via vertexSpace
                ConsiderAdjacentEdges(vertexMinSpace, edge.V0, mesh, edges);
                ConsiderAdjacentEdges(vertexMinSpace, edge.V1, mesh, edges);
            }

            // Pass 2: clamp offsets below min(space₀, space₁)
            for (int i = 0; i < edges.Count; i++)
            {
                var edge = edges[i];
                // Pass 1 entered every endpoint, so the float.MaxValue default is not reached for
                // edges in this list.
                float space0 = vertexMinSpace.GetValueOrDefault(edge.V0.Index, float.MaxValue);
                float space1 = vertexMinSpace.GetValueOrDefault(edge.V1.Index, float.MaxValue);
                // clampFactor is forced into 0 to 1, so values above 1 give no extra room and
                // negative values clamp every positive offset to zero. Example: spaces 0.3 and 0.2
                // with factor 1 give 0.2.
                float maxOffset = Mathf.Min(space0, space1) * Mathf.Clamp01(clampFactor);

                // Offsets are only lowered here, never raised.
                if (edge.Offset > maxOffset)
                {
                    edge.Offset = maxOffset;
                    edges[i] = edge;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Iterative least-squares offset solver.
        /// </summary>
        [Obsolete("Replaced by AdjustOffsets in BevelOperation (Blender's adjust_offsets)")]
        public static bool SolveLeastSquares(List<BevelEdge> edges, HalfEdgeMesh mesh)
        {
            // Build vertex → edge adjacency
            var vertexEdges = new Dictionary<int, List<int>>();
            for (int i = 0; i < edges.Count; i++)
            {
                AddToVertexEdges(vertexEdges, edges[i].V0.Index, i);
                AddToVertexEdges(vertexEdges, edges[i].V1.Index, i);
            }

            // Build connected components via BFS
            var visited = new HashSet<int>();
            var components = new List<List<int>>();

            // Breadth-first search groups edges that share vertices, directly or through a chain,
            // and each group is solved on its own.
            for (int i = 0; i < edges.Count; i++)
            {
                if (visited.Contains(i)) continue;

                var component = new List<int>();
                var queue = new Queue<int>();
                queue.Enqueue(i);
                // Indices are marked visited when queued, so no edge enters the queue twice.
                visited.Add(i);

                while (queue.Count > 0)
                {
                    int idx = queue.Dequeue();
                    component.Add(idx);

                    var edge = edges[idx];
                    foreach (int adjIdx in GetAdjacentEdgeIndices(vertexEdges, edge.V0.Index, idx))
                    {
                        if (!visited.Contains(adjIdx)) { visited.Add(adjIdx); queue.Enqueue(adjIdx); }
                    }
                    foreach (int adjIdx in GetAdjacentEdgeIndices(vertexEdges, edge.V1.Index, idx))
                    {
                        if (!visited.Contains(adjIdx)) { visited.Add(adjIdx); queue.Enqueue(adjIdx); }
                    }
                }

                components.Add(component);
            }

            bool changed = false;

            foreach (var componentIdx in components)
            {
                // A component always holds at least its starting edge; a lone edge is only kept
                // within half its length.
                if (componentIdx.Count <= 1)
                {
                    int idx = componentIdx[0];
                    var e = edges[idx];
                    float halfLen = e.Length * 0.5f;
                    if (e.Offset > halfLen)
                    {
                        e.Offset = halfLen;
                        edges[idx] = e;
                        changed = true;
                    }
                    continue;
                }

                // These arrays are indexed by position within the component, not by list index;
                // BuildConstraints returns positions in the same numbering.
                var orig = new float[componentIdx.Count];
                var offset = new float[componentIdx.Count];
                for (int i = 0; i < componentIdx.Count; i++)
                {
                    orig[i] = edges[componentIdx[i]].Offset;
                    offset[i] = edges[componentIdx[i]].Offset;
                }

                // Each constraint names two component positions whose offsets must add up to no
                // more than its threshold.
                var constraints2 = BuildConstraints(
                    componentIdx, edges, vertexEdges, mesh);

                // One stored correction per constraint and per side, carried from one pass into
                // the next.
                var force = new float[constraints2.Count, 2];

                for (int iter = 0; iter < MaxSolverIterations; iter++)
                {
                    bool anyOverlap = false;
                    float maxDelta = 0f;

                    for (int ci = 0; ci < constraints2.Count; ci++)
                    {
                        var (a, b, threshold) = constraints2[ci];

                        // The working values are the current offsets less the correction this
                        // constraint stored in the previous pass.
                        float fa = orig[a] - force[ci, 0];
                        float fb = orig[b] - force[ci, 1];
                        float d_sum = fa + fb;

                        // A violated pair is scaled in proportion so the sum equals the threshold.
                        // Example: threshold 0.38 with 0.3 and 0.2 gives scale 0.76, that is 0.228
                        // and 0.152.
                        if (d_sum > threshold)
                        {
                            anyOverlap = true;
                            float f_scale = threshold / d_sum;
                            float fa_new = fa * f_scale;
                            float fb_new = fb * f_scale;

                            force[ci, 0] = fa_new - fa;
                            force[ci, 1] = fb_new - fb;

                            float deltaA = Mathf.Abs(orig[a] - fa_new);
                            float deltaB = Mathf.Abs(orig[b] - fb_new);
                            maxDelta = Mathf.Max(maxDelta, Mathf.Max(deltaA, deltaB));

                            // A floor of 0.001 keeps offsets above zero, so a threshold smaller
                            // than 0.002 cannot be met by this pair.
                            orig[a] = Mathf.Max(fa_new, 0.001f);
                            orig[b] = Mathf.Max(fb_new, 0.001f);
                        }
                        else
                        {
                            // A satisfied constraint clears its correction, so it no longer shifts
                            // the pair in later passes.
                            force[ci, 0] = 0f;
                            force[ci, 1] = 0f;
                        }
                    }

                    // Stops once a pass finds no violation, or once its largest change is below
                    // tolerance; otherwise stops after MaxSolverIterations passes.
                    if (!anyOverlap || maxDelta < SolverTolerance) break;
                }

                // A 1% margin above the threshold is tolerated before the fallback below is used.
                bool stillOverlapping = false;
                foreach (var (a, b, threshold) in constraints2)
                    if (orig[a] + orig[b] > threshold * 1.01f) { stillOverlapping = true; break; }

                if (stillOverlapping)
                {
                    // The fallback shrinks the whole component by the tightest threshold-to-sum
                    // ratio. Example: sums of 0.5 and 0.4 against thresholds 0.4 and 0.36 give
                    // min(0.8, 0.9) = 0.8 for every edge.
                    float globalScale = 1.0f;
                    foreach (var (a, b, threshold) in constraints2)
                    {
                        float sum = orig[a] + orig[b];
                        if (sum > threshold)
                            globalScale = Mathf.Min(globalScale, threshold / sum);
                    }
                    for (int i = 0; i < componentIdx.Count; i++)
                        orig[i] = Mathf.Max(orig[i] * globalScale, 0.001f);
                }

                // Only offsets that moved by more than BEVEL_EPSILON are written back and counted
                // as a change.
                for (int i = 0; i < componentIdx.Count; i++)
                {
                    if (Mathf.Abs(orig[i] - edges[componentIdx[i]].Offset) > BEVEL_EPSILON)
                    {
                        var e = edges[componentIdx[i]];
                        e.Offset = orig[i];
                        edges[componentIdx[i]] = e;
                        changed = true;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Builds the constraint list: pairs of edges that must not overlap.
        /// </summary>
        private static List<(int idx1, int idx2, float threshold)> BuildConstraints(
            List<int> group,
            List<BevelEdge> edges,
            Dictionary<int, List<int>> vertexEdges,
            HalfEdgeMesh mesh)
        {
            var constraints = new List<(int, int, float)>();
            // Maps an index in the edge list to its position in the group, the numbering the
            // solver arrays use.
            var groupSet = new Dictionary<int, int>();
            for (int i = 0; i < group.Count; i++)
                groupSet[group[i]] = i;

            // Each vertex is processed once, even though every edge meeting there would reach it
            // again.
            var processed = new HashSet<int>();

            for (int ci = 0; ci < group.Count; ci++)
            {
                var edge = edges[group[ci]];
                foreach (int endVIdx in new[] { edge.V0.Index, edge.V1.Index })
                {
                    if (processed.Contains(endVIdx)) continue;
                    processed.Add(endVIdx);

                    if (!vertexEdges.TryGetValue(endVIdx, out var adjEdgeIndices))
                        continue;

                    // Keeps only the edges at this vertex that belong to the group being solved.
                    var groupAdj = new List<int>();
                    foreach (int adjIdx in adjEdgeIndices)
                        if (groupSet.ContainsKey(adjIdx)) groupAdj.Add(adjIdx);

                    var endV = new VertexHandle(endVIdx);
                    var endPos = mesh.GetVertex(endV).Position;

                    // With one or two group edges at the vertex, one edge gives no pair and two
                    // edges give a single pair.
                    if (groupAdj.Count <= 2)
                    {
                        // Every outgoing mesh edge at the vertex counts here, bevelled or not, so
                        // the shortest one sets the space.
                        float minSpace = float.MaxValue;
                        foreach (var outEdge in mesh.GetVertexOutgoing(endV))
                        {
                            var dest = mesh.GetDestination(outEdge);
                            float d = Vector3.Distance(endPos, mesh.GetVertex(dest).Position);
                            if (d < minSpace) minSpace = d;
                        }

                        // Example: the shortest edge at the vertex is 0.4, so the pair may add up
                        // to 0.38.
                        float threshold = minSpace * 0.95f;

                        for (int i = 0; i < groupAdj.Count; i++)
                            for (int j = i + 1; j < groupAdj.Count; j++)
                                constraints.Add((groupSet[groupAdj[i]], groupSet[groupAdj[j]], threshold));
                    }
                    else
                    {
                        // With three or more edges, only edges that are neighbours in their order
                        // around the vertex normal, plus opposite edges, are paired, rather than
                        // every pair.
                        Vector3 endNormal = mesh.GetVertex(new VertexHandle(endVIdx)).Normal;

                        //   1. Build basis from this vertex's normal and one adjacent bevel edge
                        //   2. Compute angles of all adjacent edges in this basis
                        //   3. Sort by angle (counter-clockwise around vertex)
                        //   4. Each edge gets constrained against its next neighbor in angle order
                        //   5. With 4 or more edges, each edge is also constrained against
                        //      the opposite edge: edge[i] vs edge[(i + n/2) % n]
                        var basisDir = edges[groupAdj[0]].V0.Index == endVIdx
                            ? mesh.GetVertex(edges[groupAdj[0]].V1).Position - endPos
                            : mesh.GetVertex(edges[groupAdj[0]].V0).Position - endPos;
                        basisDir = basisDir.normalized;

                        // Project out the normal component to get a tangent vector
                        var basisU = (basisDir - Vector3.Dot(basisDir, endNormal) * endNormal).normalized;
                        var basisV = Vector3.Cross(endNormal, basisU).normalized;

                        var angles = new List<(int edgeIdx, float angle)>();
                        foreach (int adjIdx in groupAdj)
                        {
                            var adjEdge = edges[adjIdx];
                            var adjDir = adjEdge.V0.Index == endVIdx
                                ? mesh.GetVertex(adjEdge.V1).Position - endPos
                                : mesh.GetVertex(adjEdge.V0).Position - endPos;
                            adjDir = adjDir.normalized;
                            var adjDirTangent = adjDir - Vector3.Dot(adjDir, endNormal) * endNormal;
                            // Atan2 yields an angle in (-π, π] with the first edge at 0. Example:
                            // a direction along basisV gives π/2.
                            float angle = Mathf.Atan2(Vector3.Dot(adjDirTangent, basisV), Vector3.Dot(adjDirTangent, basisU));
                            angles.Add((adjIdx, angle));
                        }

                        // Sorting by angle puts the edges in their order around the vertex.
                        angles.Sort((a, b) => a.angle.CompareTo(b.angle));

                        for (int i = 0; i < angles.Count; i++)
                        {
                            // Adjacent constraint: distance to NEXT edge in sorted angle order
                            int nextIdx = (i + 1) % angles.Count;
                            var curEdge = edges[angles[i].edgeIdx];
                            var nexEdge = edges[angles[nextIdx].edgeIdx];
                            float curLen = curEdge.V0.Index == endVIdx ? curEdge.Length : curEdge.Length;
                            float nexLen = nexEdge.V0.Index == endVIdx ? nexEdge.Length : nexEdge.Length;
                            // The pair may use up to 95% of the shorter of the two edges' full
                            // lengths.
                            float threshold = Mathf.Min(curLen, nexLen) * 0.95f;
                            constraints.Add((groupSet[angles[i].edgeIdx], groupSet[angles[nextIdx].edgeIdx], threshold));
                        }

                        // From four edges on, each edge is also paired with the one halfway round.
                        // With four edges, each opposite pair is added twice, once from each side.
                        if (angles.Count >= 4)
                        {
                            int numEdges = angles.Count;
                            for (int i = 0; i < numEdges; i++)
                            {
                                // Example with 5 edges: half is 2, giving pairs 0–2, 1–3, 2–4, 3–0
                                // and 4–1.
                                int oppositeIdx = (i + numEdges / 2) % numEdges;
                                if (oppositeIdx == i) continue;

                                // The shortest mesh edge at the vertex does not depend on i, so
                                // every opposite pair gets the same 95% threshold.
                                float minSpace = float.MaxValue;
                                foreach (var outEdge in mesh.GetVertexOutgoing(endV))
                                {
                                    var dest = mesh.GetDestination(outEdge);
                                    float d = Vector3.Distance(endPos, mesh.GetVertex(dest).Position);
                                    if (d < minSpace) minSpace = d;
                                }

                                constraints.Add((
                                    groupSet[angles[i].edgeIdx],
                                    groupSet[angles[oppositeIdx].edgeIdx],
                                    minSpace * 0.95f
                                ));
                            }
                        }
                    }
                }
            }

            return constraints;
        }

        /// <summary>
        /// Keeps the smaller of the stored space and the new one; a vertex seen for the first time
        /// takes the new value as it is.
        /// </summary>
        private static void UpdateMinSpace(Dictionary<int, float> map, int vertIdx, float space)
        {
            if (map.TryGetValue(vertIdx, out float existing))
                map[vertIdx] = Mathf.Min(existing, space);
            else
                map[vertIdx] = space;
        }

        /// <summary>
        /// Considers non-bevel edges at a vertex, using them to reduce the
        /// min space. This models Blender's approach of treating non-bevel
        /// edges as virtual bevel edges with 0 width.
        /// </summary>
        internal static void ConsiderAdjacentEdges(
            Dictionary<int, float> vertexMinSpace,
            VertexHandle vertex,
            HalfEdgeMesh mesh,
            List<BevelEdge> bevelEdges)
        {
            // Build a set of (v1, v2) pairs for bevel edges
            var bevelSet = new HashSet<long>();
            // Builds order-free keys of all bevel edges on each call, so a match does not depend
            // on stored direction.
            foreach (var e in bevelEdges)
            {
                var be = e;
                bevelSet.Add(PairKey(be.V0.Index, be.V1.Index));
            }

            // Check all outgoing edges from this vertex
            foreach (var outEdge in mesh.GetVertexOutgoing(vertex))
            {
                var dest = mesh.GetDestination(outEdge);
                long key = PairKey(vertex.Index, dest.Index);

                // Only mesh edges that are not bevelled reduce the vertex's space; bevel edges
                // were already counted as half lengths.
                if (!bevelSet.Contains(key))
                {
                    // Non-bevel edge: contributes distance to min space
                    float dist = Vector3.Distance(
                        mesh.GetVertex(vertex).Position,
                        mesh.GetVertex(dest).Position);
                    // The space is 95% of that edge's length. Example: a 0.5 edge limits the
                    // vertex to 0.475.
                    UpdateMinSpace(vertexMinSpace, vertex.Index, dist * 0.95f);
                }
            }
        }

        /// <summary>
        /// Lazily yields the other edges filed under a vertex; a vertex with no entry yields
        /// nothing.
        /// </summary>
        private static IEnumerable<int> GetAdjacentEdgeIndices(
            Dictionary<int, List<int>> vertexEdges, int vertIdx, int excludeIdx)
        {
            if (!vertexEdges.TryGetValue(vertIdx, out var edges)) yield break;
            foreach (int idx in edges)
                if (idx != excludeIdx) yield return idx;
        }

        /// <summary>
        /// Creates the vertex's list on first use; an edge is appended once per call, so it appears
        /// under both of its endpoints.
        /// </summary>
        private static void AddToVertexEdges(
            Dictionary<int, List<int>> map, int vertIdx, int edgeIdx)
        {
            if (!map.TryGetValue(vertIdx, out var edges))
            {
                edges = new List<int>();
                map[vertIdx] = edges;
            }
            edges.Add(edgeIdx);
        }

        /// <summary>
        /// Puts the smaller index in the high 32 bits and the larger in the low 32 bits, so
        /// PairKey(7, 3) equals PairKey(3, 7). The uint cast stops a negative low part from filling
        /// the high bits through sign extension.
        /// </summary>
        private static long PairKey(int a, int b)
        {
            int lo = a < b ? a : b;
            int hi = a < b ? b : a;
            return ((long)lo << 32) | (uint)hi;
        }

        // =====================================================================
        // EdgeHalf-based geometric offset limit computation, modelled on
        // Blender's bmesh_bevel.cc.
        //
        // Uses the EdgeHalf-stored offsets (OffsetLSpec/OffsetRSpec) directly,
        // without any solver scaling, because it computes the *limit* on the
        // final offset given the stored spec offsets.
        // =====================================================================

        /// <summary>
        /// Reference: <c>geometry_collide_offset</c> in bmesh_bevel.cc.
        /// Each bevel-created EdgeHalf has its own half-width offset stored in
        /// OffsetLSpec (left offset) and OffsetRSpec (right offset). The neighbor
        /// at the other end is found through <paramref name="findOtherEnd"/>, and
        /// the vertex positions are used to compute crossing angles. Also applies
        /// the edge-slide distance constraint.
        /// </summary>
        public static float GeometryCollideOffsetFull(
            int ebIdx,
            List<EdgeHalf> edgeHalfs,
            List<BevelVertex> bevelVertices,
            Dictionary<int, int> vertIdxToBevelIdx,
            HalfEdgeMesh mesh,
            float baseOffset,
            BevelOffsetType offsetType,
            Func<int, int, (int eb2Idx, int vc2Idx)> findOtherEnd)
        {
            // A value a million above the base means no limit; every early exit returns it.
            float result = baseOffset + 1000000.0f;
            float setlimit = result;

            // Only an exact zero exits early; a negative base goes on through the angle formulas.
            if (baseOffset == 0f) return result;

            var eb = edgeHalfs[ebIdx];
            // This half's left offset is paired with the right offset of the half at NextIndex,
            // the neighbour that the angle al below is measured against.
            float offLeftLeft = eb.OffsetLSpec;
            var ebNext = edgeHalfs[eb.NextIndex];
            float offLeftRight = ebNext.OffsetRSpec;

            // low is the bevel vertex, ml the far end of this edge and mr the far end of the next
            // half's edge.
            var bvLow = bevelVertices[eb.BevelVertexIndex];
            Vector3 low = bvLow.Position;
            Vector3 ml = mesh.GetVertex(eb.OtherVertex).Position;
            Vector3 mr = mesh.GetVertex(ebNext.OtherVertex).Position;

            // --- Neighbor at the other end of this edge ---
            var (ebLidx, vcLidx) = findOtherEnd(ebIdx, eb.BevelVertexIndex);

            // For Percent and Absolute types no angle limit is computed. Percent returns 50 when
            // the next half here and the half before the match at the far end are both bevelled.
            // Absolute returns half the edge length if the base exceeds it, otherwise the full
            // length. Example: length 1 with base 0.6 gives 0.5, and with base 0.4 gives 1.
            if (offsetType == BevelOffsetType.Percent || offsetType == BevelOffsetType.Absolute)
            {
                if (ebNext.IsBev && ebLidx >= 0)
                {
                    int ebPrev = edgeHalfs[ebLidx].PrevIndex;
                    if (ebPrev >= 0 && edgeHalfs[ebPrev].IsBev)
                    {
                        if (offsetType == BevelOffsetType.Percent)
                            return 50f;
                        float dfl = Vector3.Distance(low, ml);
                        return baseOffset > dfl / 2.0f ? dfl / 2.0f : dfl;
                    }
                }
                // Any other case of these two types places no limit.
                return result;
            }

            float offLeftLeftAdj;
            Vector3 handleL;
            // With a known far-end match, ml becomes that bevel vertex's position, and the half
            // before the match supplies the far-end neighbour offset and handle point.
            if (ebLidx >= 0 && vcLidx >= 0)
            {
                var ebl = edgeHalfs[ebLidx];
                var ebPrev = edgeHalfs[ebl.PrevIndex];
                var bvl = bevelVertices[vcLidx];
                ml = bvl.Position;
                offLeftLeftAdj = ebPrev.OffsetLSpec;
                handleL = mesh.GetVertex(ebPrev.OtherVertex).Position;
            }
            else
            {
                // Without a match the far-end neighbour counts as zero offset, and its handle
                // point comes from the face beside the edge; a missing face or a failed lookup
                // places no limit.
                offLeftLeftAdj = 0f;
                var fnext = eb.Fnext;
                if (!fnext.IsValid)
                    return result;
                handleL = FindVdOnFace(eb, mesh, ml);
                if (float.IsNaN(handleL.x))
                    return result;
            }

            // A next half on the same mesh half-edge means there is no separate neighbour to make
            // an angle with.
            if (ebNext.HalfEdge.Index == eb.HalfEdge.Index)
                return result;

            // al is the angle at the bevel vertex between the next edge and this edge; bl is the
            // angle at the far end between the way back and the handle point.
            float al = GeometryMath.AngleBetween(mr - low, ml - low);
            float bl = GeometryMath.AngleBetween(low - ml, handleL - ml);

            float sinAl = Mathf.Sin(al);
            float sinBl = Mathf.Sin(bl);
            float cosAl = Mathf.Cos(al);
            float cosBl = Mathf.Cos(bl);

            // d is the length that the bands at both ends take up along this edge. SafeDivide
            // turns a near-zero sine into 0, dropping that end's term instead of producing a huge
            // value.
            float d = SafeDivide(offLeftRight + cosAl * offLeftLeft, sinAl)
                    + SafeDivide(offLeftLeftAdj + cosBl * offLeftLeft, sinBl);
            if (d > 1e-6f)
            {
                float vLow = Vector3.Distance(low, ml);
                // Example: edge length 1, d 0.5, base 0.2 give 0.4. This replaces the no-limit
                // value only when it is above 1e-6.
                float setlimit_ang = baseOffset * (vLow / d);
                if (setlimit_ang > 1e-6f)
                    setlimit = setlimit_ang;
            }

            // --- Slide distance constraint ---
            // Applies only where a neighboring offset is zero.
            if (offLeftLeft > System.Single.Epsilon)
            {
                if (offLeftRight == 0f || offLeftLeftAdj == 0f)
                {
                    // Turns a slide length into the base's scale. Example: base 0.2 with this
                    // offset 0.1 gives ratio 2.
                    float ratio = baseOffset / offLeftLeft;

                    if (offLeftRight == 0f)
                    {
                        var fnext = eb.Fnext;
                        if (fnext.IsValid)
                        {
                            // Both slide checks walk the face given by eb.Fnext. A negative length
                            // means the start edge was not found on that face, and it is ignored.
                            float len = ComputeEdgeSlideLimit(fnext, ebNext.HalfEdge, al, mesh);
                            if (len >= 0f)
                                setlimit = Mathf.Min(len * ratio, setlimit);
                        }
                    }

                    if (offLeftLeftAdj == 0f)
                    {
                        var fnext = eb.Fnext;
                        if (fnext.IsValid)
                        {
                            float len = ComputeEdgeSlideLimit(fnext, eb.HalfEdge, bl, mesh);
                            if (len >= 0f)
                                setlimit = Mathf.Min(len * ratio, setlimit);
                        }
                    }
                }
            }

            return setlimit;
        }

        /// <summary>
        /// Walks backwards around the face from a starting edge, accumulating
        /// edge length times the sine of the accumulated turning angle, until
        /// that angle becomes positive. Returns -1 if the start edge is not on
        /// the face.
        /// </summary>
        internal static float ComputeEdgeSlideLimit(
            FaceHandle face,
            HalfEdgeHandle startEdge,
            float startAngle,
            HalfEdgeMesh mesh)
        {
            // Find the starting half-edge in the face
            int startEdgeIdx = FindHalfEdgeInFace(mesh, face, startEdge);
            // An edge not on the face returns -1, which callers treat as "no slide limit".
            if (startEdgeIdx < 0)
                return -1f;

            float result = 0f;
            float limit = 0f;
            bool first = true;
            int currentEdgeIdx = startEdgeIdx;

            int maxIter = 100; // safeguard
            int iter = 0;

            // The first pass sets the angle to π minus startAngle; any start angle clearly below π
            // ends the loop after that pass. Example: π/2 gives result = start edge length ×
            // sin(π/2), the full length. The 100-pass cap bounds the walk on straight runs.
            while (limit < 0.0001f && iter < maxIter)
            {
                iter++;
                if (first)
                {
                    limit = Mathf.PI - startAngle;
                    first = false;
                }
                else
                {
                    // Later passes step to the previous half-edge around the face and add the turn
                    // taken at its origin.
                    var curHE = mesh.GetHalfEdge(new HalfEdgeHandle(currentEdgeIdx));
                    int prevIdx = curHE.Prev.Index;
                    var prevHE = mesh.GetHalfEdge(new HalfEdgeHandle(prevIdx));

                    var vo1 = mesh.GetVertex(mesh.GetHalfEdge(prevHE.Prev).Origin).Position;
                    var vo2 = mesh.GetVertex(prevHE.Origin).Position;
                    var vo3 = mesh.GetVertex(mesh.GetDestination(new HalfEdgeHandle(prevIdx))).Position;

                    // The angle at the origin of the previous edge, between its incoming and
                    // outgoing edges; π minus it is the turn, which is zero on a straight run.
                    float ang = GeometryMath.AngleBetween(vo1 - vo2, vo3 - vo2);
                    limit += Mathf.PI - ang;

                    currentEdgeIdx = prevIdx;
                }

                // The edge now current, after any step back, has its length weighted by the sine
                // of the total turn so far.
                var vo1_ = mesh.GetVertex(mesh.GetHalfEdge(new HalfEdgeHandle(currentEdgeIdx)).Origin).Position;
                var vo2_ = mesh.GetVertex(mesh.GetDestination(new HalfEdgeHandle(currentEdgeIdx))).Position;
                float edgeLen = Vector3.Distance(vo1_, vo2_);
                result += edgeLen * Mathf.Sin(limit);
            }

            return result;
        }

        private static int FindHalfEdgeInFace(HalfEdgeMesh mesh, FaceHandle face, HalfEdgeHandle edge)
        {
            // Invalid handles return -1 at once; otherwise the face ring is followed by Next until
            // it comes back to the first half-edge.
            if (!face.IsValid || !edge.IsValid) return -1;
            var f = mesh.GetFace(face);
            int startIdx = f.FirstHalfEdge.Index;
            int idx = startIdx;
            var edgeOrigin = mesh.GetHalfEdge(edge).Origin;
            var edgeDest = mesh.GetDestination(edge);
            do
            {
                var he = new HalfEdgeHandle(idx);
                var heOrigin = mesh.GetHalfEdge(he).Origin;
                var heDest = mesh.GetDestination(he);
                // Matches in either direction, so the face's own half-edge is found even when the
                // given half-edge belongs to the twin side.
                if ((heOrigin.Index == edgeOrigin.Index && heDest.Index == edgeDest.Index) ||
                    (heOrigin.Index == edgeDest.Index && heDest.Index == edgeOrigin.Index))
                    return idx;
                idx = mesh.GetHalfEdge(he).Next.Index;
            } while (idx != startIdx);
            return -1;
        }

        /// <summary>
        /// Finds the edge's half-edge on its next face and returns the position
        /// of the neighboring face vertex beyond whichever end lies closer to
        /// <paramref name="vcPos"/>. Returns NaN in x when not found.
        /// </summary>
        private static Vector3 FindVdOnFace(EdgeHalf eb, HalfEdgeMesh mesh, Vector3 vcPos)
        {
            var fnext = eb.Fnext;
            if (!fnext.IsValid)
                return new Vector3(float.NaN, 0f, 0f);

            // Locates the edge on the next face; a failed lookup gives the same NaN marker as a
            // missing face.
            int idx = FindHalfEdgeInFace(mesh, fnext, eb.HalfEdge);
            if (idx < 0)
                return new Vector3(float.NaN, 0f, 0f);

            var curHE = mesh.GetHalfEdge(new HalfEdgeHandle(idx));
            var curOrigin = mesh.GetVertex(curHE.Origin).Position;
            var curDest = mesh.GetVertex(mesh.GetDestination(new HalfEdgeHandle(idx))).Position;

            // When the destination is closer to vcPos, the point one step past it along the face
            // is taken; otherwise the point one step before the origin.
            float du = Vector3.Distance(curDest, vcPos);
            float dv = Vector3.Distance(curOrigin, vcPos);

            return du < dv
                ? mesh.GetVertex(mesh.GetDestination(curHE.Next)).Position
                : mesh.GetVertex(mesh.GetHalfEdge(curHE.Prev).Origin).Position;
        }

        private static float SafeDivide(float a, float b)
        {
            // Example: SafeDivide(1, 1e-7) returns 0, not 10,000,000.
            return Mathf.Abs(b) > 1e-6f ? a / b : 0f;
        }

        /// <summary>
        /// Reference: <c>vertex_collide_offset</c> in bmesh_bevel.cc.
        /// Computes, for a bevel vertex, the max safe offset along its edge:
        /// Limit = edge_length / (offNext + offPrev), where each term is an
        /// edge's OffsetLSpec divided by the base offset.
        /// </summary>
        public static float VertexCollideOffset(
            int eaIdx,
            List<EdgeHalf> edgeHalfs,
            List<BevelVertex> bevelVertices,
            HalfEdgeMesh mesh,
            float baseOffset,
            Func<int, int, (int eb2Idx, int vc2Idx)> findOtherEnd)
        {
            float result = baseOffset + 1000000.0f;
            // As in the other limit functions, a zero base returns the no-limit value.
            if (baseOffset == 0f) return result;

            var ea = edgeHalfs[eaIdx];
            // Offsets are divided by the base so they act as fractions. Example: spec 0.1 with
            // base 0.2 gives 0.5.
            float offLNext = ea.OffsetLSpec / baseOffset;

            var (ebPrevIdx, _) = findOtherEnd(eaIdx, ea.BevelVertexIndex);
            // Without a matching half at the far end, that end uses up nothing.
            float offLPrev = ebPrevIdx >= 0 ? edgeHalfs[ebPrevIdx].OffsetLSpec / baseOffset : 0f;

            float safety = offLNext + offLPrev;
            // If neither end uses any space, this edge places no limit.
            if (safety <= 0f) return result;

            Vector3 vaPos = bevelVertices[ea.BevelVertexIndex].Position;
            Vector3 otherPos = mesh.GetVertex(ea.OtherVertex).Position;
            float edgeLen = Vector3.Distance(vaPos, otherPos);
            // Example: edge length 1 with both fractions at 1 gives a limit of 0.5, so each end
            // can take half the edge.
            return edgeLen / safety;
        }

        /// <summary>
        /// Applies geometric offset limits and clamps to all EdgeHalfs.
        /// Uses stored OffsetLSpec/OffsetRSpec directly (no solver scaling needed).
        /// </summary>
        public static bool LimitOffsetWithEdgeHalfs(
            List<EdgeHalf> edgeHalfs,
            List<BevelVertex> bevelVertices,
            Dictionary<int, int> vertIdxToBevelIdx,
            HalfEdgeMesh mesh,
            ref float effectiveOffset,
            BevelOffsetType offsetType,
            Func<int, int, (int eb2Idx, int vc2Idx)> findOtherEnd,
            BevelMode mode = BevelMode.Edges)
        {
            // No halves or a non-positive offset means nothing to limit, and the ref value is left
            // as it is.
            if (edgeHalfs.Count == 0 || effectiveOffset <= 0f) return false;

            // Starts at the same no-limit value the per-edge functions return, so only a real
            // limit can lower it.
            float minLimit = effectiveOffset + 1000000.0f;

            // --- Full geometric collision check ---
            for (int vi = 0; vi < bevelVertices.Count; vi++)
            {
                var bv = bevelVertices[vi];
                // Vertices with no start index or no halves are skipped.
                if (bv.EdgeHalfStart < 0 || bv.EdgeCount <= 0) continue;

                // A vertex's halves sit in a contiguous run from EdgeHalfStart; the break stops a
                // run that would go past the list.
                for (int j = 0; j < bv.EdgeCount; j++)
                {
                    int edgeIdx = bv.EdgeHalfStart + j;
                    if (edgeIdx >= edgeHalfs.Count) break;
                    // Non-bevelled halves get no limit of their own, though they still take part
                    // as neighbours.
                    if (!edgeHalfs[edgeIdx].IsBev) continue;

                    float edgeLimit = GeometryCollideOffsetFull(
                        edgeIdx, edgeHalfs, bevelVertices,
                        vertIdxToBevelIdx, mesh,
                        effectiveOffset, offsetType, findOtherEnd);
                    if (edgeLimit < minLimit) minLimit = edgeLimit;

                    // In Vertices mode, each edge is also limited so the bands from its two ends
                    // cannot pass each other.
                    if (mode == BevelMode.Vertices)
                    {
                        float vertexLimit = VertexCollideOffset(edgeIdx, edgeHalfs, bevelVertices, mesh, effectiveOffset, findOtherEnd);
                        if (vertexLimit < minLimit) minLimit = vertexLimit;
                    }
                }
            }

            // Every half's four offsets are shrunk by the same ratio. Example: offset 0.2 with
            // limit 0.1 halves them all.
            if (minLimit < effectiveOffset && minLimit > 0f)
            {
                float scale = minLimit / effectiveOffset;
                for (int i = 0; i < edgeHalfs.Count; i++)
                {
                    var eh = edgeHalfs[i];
                    eh.OffsetL *= scale;
                    eh.OffsetR *= scale;
                    eh.OffsetLSpec *= scale;
                    eh.OffsetRSpec *= scale;
                    edgeHalfs[i] = eh;
                }
                // The ref parameter hands the shrunk base back to the caller together with the
                // scaled offsets.
                effectiveOffset = minLimit;
                return true;
            }

            return false;
        }
    }
}
