/*
 * Grows a selection from one picked triangle to the surrounding flat region and returns that
 * region's outline as pairs of original mesh vertex indices. The three original indices are mapped
 * to half-edge vertices, and FindFace locates the face holding all three. A stack-based flood fill
 * then crosses each edge the CoplanarEdgeClassifier accepts at the given angle. Region edges whose
 * other side is outside the region or absent are mapped back to original indices and returned once
 * each, and any failed lookup yields an empty list.
 */
using System;
using System.Collections.Generic;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Picking
{
    public static class FaceRegionSelector
    {
        public static IReadOnlyList<EdgePair> SelectSurfaceBoundary(
            HalfEdgeMesh mesh, int triOrigA, int triOrigB, int triOrigC, float regionMergeAngleDegrees)
        {
            var origToHandle = mesh.GetOriginalVertexMapping();
            if (origToHandle == null)
                return Array.Empty<EdgePair>();

            if (!origToHandle.TryGetValue(triOrigA, out var hA))
                return Array.Empty<EdgePair>();
            if (!origToHandle.TryGetValue(triOrigB, out var hB))
                return Array.Empty<EdgePair>();
            if (!origToHandle.TryGetValue(triOrigC, out var hC))
                return Array.Empty<EdgePair>();

            // Find the face by checking which face has all 3 original vertices
            var faceHandle = FindFace(mesh, hA, hB, hC);
            if (!faceHandle.IsValid)
                return Array.Empty<EdgePair>();

            var classifier = new CoplanarEdgeClassifier(mesh, regionMergeAngleDegrees);

            // BFS/DFS over coplanar faces
            var visited = new HashSet<FaceHandle> { faceHandle };
            var stack = new Stack<FaceHandle>();
            stack.Push(faceHandle);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                foreach (var he in mesh.GetFaceHalfEdges(current))
                {
                    if (!classifier.IsCoplanar(he))
                        continue;

                    var (left, right) = mesh.GetEdgeFaces(he);
                    // The neighbour is whichever side of the edge is not the current face. A
                    // border gives an invalid neighbour, which is skipped.
                    var neighbor = left == current ? right : left;
                    // visited.Add returns false for a face already reached, so each face is pushed
                    // at most once and the loop ends.
                    if (neighbor.IsValid && visited.Add(neighbor))
                        stack.Push(neighbor);
                }
            }

            // Build reverse mapping: internal handle index → original index
            var handleToOrig = new Dictionary<int, int>();
            foreach (var kvp in origToHandle)
            {
                // Several original indices can map to one handle. Only the first one enumerated is
                // kept, and returned pairs use that index.
                if (!handleToOrig.ContainsKey(kvp.Value.Index))
                    handleToOrig[kvp.Value.Index] = kvp.Key;
            }

            // Collect boundary edges: edges of visited faces where the opposite
            // face is NOT visited (or doesn't exist).
            var boundaryEdges = new List<EdgePair>();
            var boundarySet = new HashSet<EdgePair>();

            foreach (var f in visited)
            {
                foreach (var he in mesh.GetFaceHalfEdges(f))
                {
                    var (left, right) = mesh.GetEdgeFaces(he);
                    bool isBoundary;
                    // A missing right face marks a mesh border. Otherwise the edge is a boundary
                    // when the face across it lies outside the region.
                    if (!right.IsValid)
                    {
                        isBoundary = true;
                    }
                    else
                    {
                        var neighborFace = left == f ? right : left;
                        isBoundary = !visited.Contains(neighborFace);
                    }

                    if (!isBoundary) continue;

                    var (v1, v2) = mesh.GetEdgeVertices(he);
                    // A vertex with no original index is skipped, which drops its edge from the
                    // result.
                    if (!handleToOrig.TryGetValue(v1.Index, out int origA))
                        continue;
                    if (!handleToOrig.TryGetValue(v2.Index, out int origB))
                        continue;

                    var pair = new EdgePair(origA, origB);
                    // The set drops repeats as EdgePair equality defines them, and the list keeps
                    // the order of discovery.
                    if (boundarySet.Add(pair))
                        boundaryEdges.Add(pair);
                }
            }

            return boundaryEdges;
        }

        /// <summary>
        /// Walks each face around a through its outgoing half-edges and returns the first one whose
        /// loop also has b and c as origins. A larger polygon containing all three corners matches
        /// too. Invalid comes back when no face matches.
        /// </summary>
        private static FaceHandle FindFace(HalfEdgeMesh mesh,
            VertexHandle a, VertexHandle b, VertexHandle c)
        {
            foreach (var he in mesh.GetVertexOutgoing(a))
            {
                var heData = mesh.GetHalfEdge(he);
                var face = heData.Face;
                if (!face.IsValid) continue;

                bool hasB = false, hasC = false;
                foreach (var fheData in mesh.GetFaceHalfEdges(face))
                {
                    var origin = mesh.GetHalfEdge(fheData).Origin;
                    if (origin == b) hasB = true;
                    else if (origin == c) hasC = true;
                }

                if (hasB && hasC)
                    return face;
            }

            return FaceHandle.Invalid;
        }
    }
}
