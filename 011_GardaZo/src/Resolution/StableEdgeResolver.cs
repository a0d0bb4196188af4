/*
 * Finds the edge in the current mesh that corresponds to a stored edge handle, trying cheaper and
 * surer methods first. Resolve first looks for an exact match through the original-to-welded
 * vertex mapping. It then gathers edges between vertices near the handle's two stored positions
 * through PositionSpatialIndex, and if several remain, ranks them by face anchors with
 * EdgeCandidateScorer. Every outcome passes through Finish, which applies the minimum accepted
 * confidence and the throw-on-unresolved option. The spatial index and mesh centroid are built
 * once in the constructor.
 */
using System.Collections.Generic;
using GardaZo.Conversion;
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Resolution
{
    public sealed class StableEdgeResolver
    {
        private readonly HalfEdgeMesh _mesh;
        private readonly StableEdgeResolveOptions _options;
        private readonly PositionSpatialIndex _vertexIndex;
        private readonly Vector3 _meshCentroid;

        public StableEdgeResolver(HalfEdgeMesh mesh, StableEdgeResolveOptions options = default)
        {
            _mesh = mesh;
            _options = options.OrDefault();
            // The grid cell size equals the position tolerance, which keeps every match inside the
            // 27 cells that Query searches.
            _vertexIndex = new PositionSpatialIndex(mesh, _options.PositionTolerance);
            _meshCentroid = EdgeCandidateScorer.ComputeMeshCentroid(mesh);
        }

        public ResolveResult Resolve(in StableEdgeHandle handle)
        {
            if (!handle.IsInitialized)
            {
                return Finish(handle, ResolveResult.Unresolved(
                    "Handle is uninitialized (default struct)."));
            }

            // A default result carries ResolveConfidence.Unresolved, so any failure in tier zero drops
            // through to the position search.
            var tierZero = TryTierZero(handle);
            if (tierZero.Confidence == ResolveConfidence.Exact)
                return Finish(handle, tierZero);

            var (candidates, gatherDiag) = GatherCandidates(handle);
            if (candidates.Count == 0)
                return Finish(handle, ResolveResult.Unresolved(gatherDiag));

            if (candidates.Count == 1)
            {
                // Single-candidate fast path: face-anchor scoring is skipped here.
                return Finish(handle, new ResolveResult(candidates[0], ResolveConfidence.High, string.Empty));
            }

            return Finish(handle, ScoreCandidates(handle, candidates));
        }

        private ResolveResult TryTierZero(in StableEdgeHandle handle)
        {
            var originalMap = _mesh.GetOriginalVertexMapping();
            if (originalMap == null) return default;

            if (!originalMap.TryGetValue(handle.OriginalIndexA, out var vA)) return default;
            if (!originalMap.TryGetValue(handle.OriginalIndexB, out var vB)) return default;

            var weldedPosA = _mesh.GetVertex(vA).Position;
            var weldedPosB = _mesh.GetVertex(vB).Position;

            // Both endpoint orders are accepted because the handle's A and B need not follow the
            // mapped vertices' order. A limit of 1e-12 on squared length means the positions must
            // agree within 1e-6.
            var matchesForward =
                (weldedPosA - handle.PositionA).sqrMagnitude <= 1e-12f &&
                (weldedPosB - handle.PositionB).sqrMagnitude <= 1e-12f;
            var matchesReversed =
                (weldedPosA - handle.PositionB).sqrMagnitude <= 1e-12f &&
                (weldedPosB - handle.PositionA).sqrMagnitude <= 1e-12f;

            if (!matchesForward && !matchesReversed) return default;

            // Either half-edge direction counts, since the handle describes an undirected edge.
            var he = _mesh.FindHalfEdge(vA, vB);
            if (!he.IsValid) he = _mesh.FindHalfEdge(vB, vA);
            if (!he.IsValid) return default;

            return new ResolveResult(he, ResolveConfidence.Exact, string.Empty);
        }

        private (List<HalfEdgeHandle> candidates, string diagnostic) GatherCandidates(in StableEdgeHandle handle)
        {
            var vertsA = _vertexIndex.Query(handle.PositionA, _options.PositionTolerance);
            var vertsB = _vertexIndex.Query(handle.PositionB, _options.PositionTolerance);

            if (vertsA.Count == 0 && vertsB.Count == 0)
                return (new List<HalfEdgeHandle>(),
                    $"No vertices found near either endpoint within tolerance {_options.PositionTolerance:E2}.");
            if (vertsA.Count == 0)
                return (new List<HalfEdgeHandle>(),
                    $"No vertices found near PositionA {handle.PositionA} within tolerance " +
                    $"{_options.PositionTolerance:E2}.");
            if (vertsB.Count == 0)
                return (new List<HalfEdgeHandle>(),
                    $"No vertices found near PositionB {handle.PositionB} within tolerance " +
                    $"{_options.PositionTolerance:E2}.");

            // Every pair of nearby vertices is checked, so 2 vertices near A and 3 near B cost 6
            // lookups. A vertex near both endpoints is not paired with itself, and both halves of
            // one edge collapse to a single candidate through UndirectedEdgeKey.
            var seenPairs = new HashSet<int>();
            var candidates = new List<HalfEdgeHandle>();

            foreach (var a in vertsA)
            foreach (var b in vertsB)
            {
                if (a == b) continue;
                var he = _mesh.FindHalfEdge(a, b);
                if (!he.IsValid) he = _mesh.FindHalfEdge(b, a);
                if (!he.IsValid) continue;

                var key = UndirectedEdgeKey(_mesh, he);
                if (seenPairs.Add(key)) candidates.Add(he);
            }

            if (candidates.Count == 0)
            {
                return (candidates,
                    $"Found {vertsA.Count} vertex/vertices near PositionA and {vertsB.Count} near PositionB, " +
                    $"but no half-edge connects any pair.");
            }

            return (candidates, string.Empty);
        }

        private ResolveResult ScoreCandidates(in StableEdgeHandle handle, List<HalfEdgeHandle> candidates)
        {
            var best = new EdgeCandidateScorer.Score();
            var bestCandidate = HalfEdgeHandle.Invalid;
            var secondBest = new EdgeCandidateScorer.Score();

            foreach (var candidate in candidates)
            {
                var score = EdgeCandidateScorer.Compute(_mesh, candidate, handle, _options, _meshCentroid);
                // Strict comparisons keep the earlier candidate on a tie. Because best starts at a
                // total of 0, a candidate scoring 0 can never be chosen.
                if (score.Total > best.Total)
                {
                    secondBest = best;
                    best = score;
                    bestCandidate = candidate;
                }
                else if (score.Total > secondBest.Total)
                {
                    secondBest = score;
                }
            }

            if (!bestCandidate.IsValid)
                return ResolveResult.Unresolved("Face-anchor scoring rejected every candidate.");

            // With only one nonzero candidate, the runner-up total stays 0 and the margin equals
            // the best total.
            var margin = best.Total - secondBest.Total;

            // High needs both anchors matched and a lead of at least 0.05. With both matched but
            // totals of 0.90 and 0.87, the margin is 0.03 and the result falls through to Low.
            if (best.LeftMatched && best.RightMatched && margin >= 0.05f)
                return new ResolveResult(bestCandidate, ResolveConfidence.High, string.Empty);

            if (best.LeftMatched ^ best.RightMatched)
            {
                return new ResolveResult(bestCandidate, ResolveConfidence.Medium,
                    $"Only one face anchor matched (left={best.LeftMatched}, " +
                    $"right={best.RightMatched}); topology drift suspected.");
            }

            if (best.Total > 0f)
            {
                return new ResolveResult(bestCandidate, ResolveConfidence.Low,
                    $"Best face-anchor score {best.Total:F2} with margin {margin:F2} over runner-up; " +
                    $"edge is geometrically ambiguous.");
            }

            return ResolveResult.Unresolved(
                "No candidate's face anchors agreed with the handle.");
        }

        private ResolveResult Finish(in StableEdgeHandle handle, ResolveResult result)
        {
            // A result below the minimum is turned into Unresolved. It keeps its diagnostic and,
            // for a resolved result, also states which confidence fell short.
            if (result.Confidence < _options.MinAcceptedConfidence)
            {
                var diag = result.Confidence == ResolveConfidence.Unresolved
                    ? result.Diagnostic
                    : $"Best confidence was {result.Confidence}, below minimum {_options.MinAcceptedConfidence}. " +
                      result.Diagnostic;
                if (_options.ThrowOnUnresolved) throw new HandleResolveException(handle, diag);
                return ResolveResult.Unresolved(diag);
            }

            // An unresolved result reaches this line only when the minimum does not exceed
            // Unresolved, so the throw option still applies.
            if (result.Confidence == ResolveConfidence.Unresolved && _options.ThrowOnUnresolved)
                throw new HandleResolveException(handle, result.Diagnostic);

            return result;
        }

        private static int UndirectedEdgeKey(HalfEdgeMesh mesh, HalfEdgeHandle he)
        {
            var twin = mesh.GetHalfEdge(he).Twin;
            // A boundary half-edge without a twin is keyed by its own index; otherwise the smaller
            // of the two indices identifies the undirected edge.
            if (!twin.IsValid) return he.Index;
            return he.Index < twin.Index ? he.Index : twin.Index;
        }
    }
}
