/*
 * Walks outward from a clicked edge in both directions, at each vertex choosing the outgoing edge
 * that best continues the current heading, and returns edges in original vertex indices.
 * SelectLoop maps the start edge to welded vertices and records it. It then runs Traverse forward
 * from the edge's end and backward from its start. A shared visited set of half-edges, filled by
 * AddEdgePair with each edge and its twin, stops either walk on edges already taken. The list
 * holds the start edge, then the forward walk, then the backward walk.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Picking
{
    /// <summary>
    /// Turns a clicked edge into an ordered edge loop by walking the half-edge topology.
    /// </summary>
    public static class EdgeLoopSelector
    {
        public const float MinContinuationDot = -0.5f; // directions within 120° are treated as continuing the loop
        private const int MaxSteps = 500;

        public static IReadOnlyList<EdgePair> SelectLoop(HalfEdgeMesh mesh, EdgePair startEdge)
        {
            var originalToWelded = mesh.GetOriginalVertexMapping();
            if (originalToWelded == null)
                return Array.Empty<EdgePair>();

            // Inverts the mapping. When several original vertices weld to one vertex, the first
            // seen in enumeration keeps the slot, so returned indices may differ from the clicked
            // ones.
            var weldedToOriginal = new Dictionary<int, int>();
            foreach (var kvp in originalToWelded)
            {
                if (!weldedToOriginal.ContainsKey(kvp.Value.Index))
                    weldedToOriginal[kvp.Value.Index] = kvp.Key;
            }

            if (!originalToWelded.TryGetValue(startEdge.VertexA, out var startA)) return Array.Empty<EdgePair>();
            if (!originalToWelded.TryGetValue(startEdge.VertexB, out var startB)) return Array.Empty<EdgePair>();

            // If only the reverse half-edge exists, the endpoints are swapped so that startA to
            // startB follows startHE, which fixes the sign of direction below.
            var startHE = mesh.FindHalfEdge(startA, startB);
            if (!startHE.IsValid)
            {
                startHE = mesh.FindHalfEdge(startB, startA);
                if (!startHE.IsValid) return Array.Empty<EdgePair>();
                (startA, startB) = (startB, startA);
            }

            var result = new List<EdgePair>();
            var visited = new HashSet<HalfEdgeHandle>();
            AddEdgePair(result, visited, mesh, weldedToOriginal, startHE);

            var startPos = mesh.GetVertex(startA).Position;
            var direction = (mesh.GetVertex(startB).Position - startPos).normalized;

            Traverse(mesh, startB, startA, direction, result, visited, weldedToOriginal);
            Traverse(mesh, startA, startB, -direction, result, visited, weldedToOriginal);

            return result;
        }

        private static void Traverse(
            HalfEdgeMesh mesh,
            VertexHandle fromVertex, VertexHandle prevVertex, Vector3 direction,
            List<EdgePair> result,
            HashSet<HalfEdgeHandle> visited,
            Dictionary<int, int> weldedToOriginal)
        {
            var currentVertex = fromVertex;
            var previousVertex = prevVertex;
            var currentDir = direction;

            // Each step greedily takes the outgoing edge whose unit direction has the largest dot
            // product with the heading, ignoring the edge straight back; MaxSteps caps each
            // direction separately.
            for (int safety = 0; safety < MaxSteps; safety++)
            {
                var bestOut = HalfEdgeHandle.Invalid;
                var bestDot = float.MinValue;
                var currentPos = mesh.GetVertex(currentVertex).Position;

                foreach (var he in mesh.GetVertexOutgoing(currentVertex))
                {
                    var dest = mesh.GetDestination(he);
                    if (dest == previousVertex) continue;

                    var si = (mesh.GetVertex(dest).Position - currentPos).normalized;
                    var dot = Vector3.Dot(si, currentDir);
                    if (dot > bestDot)
                    {
                        bestDot = dot;
                        bestOut = he;
                    }
                }

                // Stops on a dead end, on a turn sharper than 120° (dot below -0.5), or on an edge
                // already taken. A visited best edge ends the walk instead of falling back to the
                // next-best edge.
                if (!bestOut.IsValid || bestDot < MinContinuationDot || visited.Contains(bestOut)) break;

                var twin = mesh.GetHalfEdge(bestOut).Twin;
                if (twin.IsValid && visited.Contains(twin)) break;

                AddEdgePair(result, visited, mesh, weldedToOriginal, bestOut);

                var dest2 = mesh.GetDestination(bestOut);
                // The heading becomes the direction of the step just taken, so the walk follows
                // gradual curves rather than one fixed line.
                currentDir = (mesh.GetVertex(dest2).Position - currentPos).normalized;
                previousVertex = currentVertex;
                currentVertex = dest2;
            }
        }

        private static void AddEdgePair(
            List<EdgePair> result,
            HashSet<HalfEdgeHandle> visited,
            HalfEdgeMesh mesh,
            Dictionary<int, int> weldedToOriginal,
            HalfEdgeHandle he)
        {
            visited.Add(he);

            var twin = mesh.GetHalfEdge(he).Twin;
            if (twin.IsValid) visited.Add(twin);

            var (va, vb) = mesh.GetEdgeVertices(he);
            // Both halves are marked visited even when an endpoint has no original index; in that
            // case the edge is left out of the result.
            if (!weldedToOriginal.TryGetValue(va.Index, out var origA)) return;
            if (!weldedToOriginal.TryGetValue(vb.Index, out var origB)) return;

            result.Add(new EdgePair(origA, origB));
        }
    }
}
