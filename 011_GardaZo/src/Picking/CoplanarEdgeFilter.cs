/*
 * Precomputes which edges of a welded half-edge mesh join near-coplanar faces, then answers that
 * question for edges given by original, pre-weld vertex indices. The constructor runs
 * CoplanarEdgeClassifier over every edge and stores the welded vertex indices of the edges that
 * pass. Each query maps both original indices to welded vertices and looks the pair up in that
 * set.
 */
using System.Collections.Generic;
using UnityEngine;
using GardaZo.Conversion;
using GardaZo.DataStructures;

namespace GardaZo.Picking
{
    public sealed class CoplanarEdgeFilter
    {
        private readonly HashSet<EdgePair> _coplanarWelded = new();
        private readonly Dictionary<int, VertexHandle> _originalToWelded;

        public CoplanarEdgeFilter(Mesh mesh, float coplanarAngleDegrees = 1f)
            : this(MeshConverter.FromSnapshot(MeshConverter.Snapshot(mesh)), coplanarAngleDegrees)
        {
        }

        public CoplanarEdgeFilter(MeshDataSnapshot snapshot, float coplanarAngleDegrees = 1f)
            : this(MeshConverter.FromSnapshot(snapshot), coplanarAngleDegrees)
        {
        }

        public CoplanarEdgeFilter(HalfEdgeMesh heMesh, float coplanarAngleDegrees = 1f)
        {
            // Kept so that later queries can translate original indices; a null mapping makes
            // every query return false.
            _originalToWelded = heMesh.GetOriginalVertexMapping();

            var classifier = new CoplanarEdgeClassifier(heMesh, coplanarAngleDegrees);
            foreach (var he in heMesh.AllEdges())
            {
                if (!classifier.IsCoplanar(he)) continue;

                var (a, b) = heMesh.GetEdgeVertices(he);
                _coplanarWelded.Add(new EdgePair(a.Index, b.Index));
            }
        }

        public bool IsCoplanar(int originalVertexA, int originalVertexB)
        {
            if (_originalToWelded == null) return false;
            // An original index missing from the mapping counts as not coplanar rather than as an
            // error.
            if (!_originalToWelded.TryGetValue(originalVertexA, out var wA)) return false;
            if (!_originalToWelded.TryGetValue(originalVertexB, out var wB)) return false;
            return _coplanarWelded.Contains(new EdgePair(wA.Index, wB.Index));
        }

        public bool IsCoplanar(EdgePair originalEdge) => IsCoplanar(originalEdge.VertexA, originalEdge.VertexB);
    }
}
