/*
 * Turns an edge of a Unity mesh, given as two source vertex indices, into a StableEdgeHandle
 * described by positions and neighbouring faces, and resolves such handles against another mesh.
 * Minting snapshots the mesh, builds a welded half-edge mesh and its centroid, then
 * MintFromHalfEdgeMesh checks that the pair maps to welded vertices joined by a half-edge before
 * recording the edge's geometry. Endpoints and face anchors are put into a fixed lexicographic
 * order, so the same edge gives the same handle whichever endpoint the caller lists first.
 * MintMany does the conversion and centroid work once and reuses it for every pair.
 */
using System;
using UnityEngine;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using GardaZo.Resolution;

namespace GardaZo.API
{
    /// <summary>
    /// Factory methods for creating and resolving StableEdgeHandles.
    /// </summary>
    public static class StableEdgeHandleFactory
    {
        /// <summary>
        /// Creates a StableEdgeHandle from a mesh and two vertex indices.
        /// </summary>
        public static StableEdgeHandle Mint(Mesh sourceMesh, int vertexA, int vertexB)
        {
            if (sourceMesh == null)
                throw new ArgumentNullException(nameof(sourceMesh));

            return Mint(sourceMesh, new EdgePair(vertexA, vertexB));
        }

        /// <summary>
        /// Creates a StableEdgeHandle from a mesh and an EdgePair.
        /// </summary>
        public static StableEdgeHandle Mint(Mesh sourceMesh, EdgePair pair)
        {
            if (sourceMesh == null)
                throw new ArgumentNullException(nameof(sourceMesh));

            // Convert mesh to snapshot and HalfEdge mesh
            var sourceSnapshot = MeshConverter.Snapshot(sourceMesh);
            var heMesh = MeshConverter.FromSnapshot(sourceSnapshot);
            // The centroid is computed over the whole mesh once and passed to each anchor built
            // for this edge.
            var meshCentroid = EdgeCandidateScorer.ComputeMeshCentroid(heMesh);

            return MintFromHalfEdgeMesh(heMesh, sourceSnapshot.Vertices, pair, meshCentroid);
        }

        /// <summary>
        /// Creates multiple StableEdgeHandles from a mesh and multiple EdgePairs.
        /// </summary>
        public static StableEdgeHandle[] MintMany(Mesh sourceMesh, System.Collections.Generic.IEnumerable<EdgePair> pairs)
        {
            if (sourceMesh == null)
                throw new ArgumentNullException(nameof(sourceMesh));
            if (pairs == null)
                throw new ArgumentNullException(nameof(pairs));

            var sourceSnapshot = MeshConverter.Snapshot(sourceMesh);
            var heMesh = MeshConverter.FromSnapshot(sourceSnapshot);
            var meshCentroid = EdgeCandidateScorer.ComputeMeshCentroid(heMesh);

            var handles = new System.Collections.Generic.List<StableEdgeHandle>();
            // The first pair that fails validation throws, so no partial array is ever returned.
            foreach (var pair in pairs)
            {
                var handle = MintFromHalfEdgeMesh(heMesh, sourceSnapshot.Vertices, pair, meshCentroid);
                handles.Add(handle);
            }

            return handles.ToArray();
        }

        /// <summary>
        /// Resolves a StableEdgeHandle against a target mesh.
        /// </summary>
        public static ResolveResult Resolve(
            Mesh targetMesh,
            StableEdgeHandle handle,
            StableEdgeResolveOptions options = default)
        {
            if (targetMesh == null)
                throw new ArgumentNullException(nameof(targetMesh));

            // Each call converts the whole target mesh and builds a new resolver, unlike
            // BevelProcessor, which resolves all its handles through one resolver.
            var targetSnapshot = MeshConverter.Snapshot(targetMesh);
            var targetHeMesh = MeshConverter.FromSnapshot(targetSnapshot);
            var resolver = new StableEdgeResolver(targetHeMesh, options);

            return resolver.Resolve(in handle);
        }

        internal static StableEdgeHandle MintFromHalfEdgeMesh(
            HalfEdgeMesh heMesh,
            UnityEngine.Vector3[] sourcePositions,
            EdgePair pair,
            UnityEngine.Vector3 meshCentroid)
        {
            if (pair.VertexA < 0 || pair.VertexB >= sourcePositions.Length)
                throw new ArgumentOutOfRangeException(nameof(pair),
                    $"EdgePair {pair} is out of bounds for mesh with {sourcePositions.Length} vertices.");

            var mapping = heMesh.GetOriginalVertexMapping();
            // A null mapping or a source index with no welded vertex both raise ArgumentException
            // instead of producing a handle.
            if (mapping == null || !mapping.TryGetValue(pair.VertexA, out var weldedA) ||
                !mapping.TryGetValue(pair.VertexB, out var weldedB))
            {
                throw new ArgumentException(
                    $"Vertex indices ({pair.VertexA}, {pair.VertexB}) did not map to welded vertices.",
                    nameof(pair));
            }

            // Both orientations are tried, so the pair may be given in either order and still
            // finds the edge when only one of its half-edges exists.
            var he = heMesh.FindHalfEdge(weldedA, weldedB);
            if (!he.IsValid)
                he = heMesh.FindHalfEdge(weldedB, weldedA);

            if (!he.IsValid)
            {
                throw new ArgumentException(
                    $"No half-edge connects vertices ({pair.VertexA}, {pair.VertexB}). " +
                    "Edge may not exist in the source mesh.",
                    nameof(pair));
            }

            // Positions come from the unwelded source arrays using the caller's indices.
            var posA = sourcePositions[pair.VertexA];
            var posB = sourcePositions[pair.VertexB];
            int idxA = pair.VertexA;
            int idxB = pair.VertexB;

            // For A at (1,0,0) and B at (0,5,0), x decides first: 1 - 0 > 0, so they swap and
            // PositionA becomes (0,5,0). The indices swap with them so each index stays beside its
            // own position.
            if (LexCompare(posA, posB) > 0)
            {
                var tmpPos = posA; posA = posB; posB = tmpPos;
                var tmpIdx = idxA; idxA = idxB; idxB = tmpIdx;
            }

            var diff = posB - posA;
            var length = diff.magnitude;
            // A zero-length edge gets a zero Direction instead of dividing by zero.
            var dir = length > 0 ? diff / length : UnityEngine.Vector3.zero;

            var (f0, f1) = heMesh.GetEdgeFaces(he);
            var anchor0 = EdgeCandidateScorer.BuildAnchor(heMesh, f0, meshCentroid);
            var anchor1 = EdgeCandidateScorer.BuildAnchor(heMesh, f1, meshCentroid);
            // Face anchors are ordered so FaceLeft and FaceRight do not depend on which face the
            // found half-edge happened to border.
            var (fLeft, fRight) = SortFaceAnchors(anchor0, anchor1);

            // SchemaVersion is set to 1 on every handle minted here.
            return new StableEdgeHandle
            {
                PositionA = posA,
                PositionB = posB,
                Midpoint = (posA + posB) * 0.5f,
                Length = length,
                Direction = dir,
                FaceLeft = fLeft,
                FaceRight = fRight,
                OriginalIndexA = idxA,
                OriginalIndexB = idxB,
                SchemaVersion = 1u
            };
        }

        private static (FaceAnchor left, FaceAnchor right) SortFaceAnchors(FaceAnchor a, FaceAnchor b)
        {
            // A single null anchor is always placed on the right, so an edge with one face keeps
            // that face in FaceLeft; two nulls keep input order.
            if (a.IsNull && !b.IsNull) return (b, a);
            if (b.IsNull && !a.IsNull) return (a, b);
            if (a.IsNull && b.IsNull) return (a, b);

            // Equal centroids, within LexCompare's tolerance, keep the input order.
            if (LexCompare(a.Centroid, b.Centroid) <= 0) return (a, b);
            return (b, a);
        }

        /// <summary>
        /// Compares x, then y, then z, treating a component difference of at most 1e-7 as equal.
        /// For (0,1,0) against (0,0,5) the x parts tie and dy is 1, so the result is 1.
        /// </summary>
        private static int LexCompare(UnityEngine.Vector3 x, UnityEngine.Vector3 y)
        {
            float dx = x.x - y.x;
            if (UnityEngine.Mathf.Abs(dx) > 1e-7f) return dx < 0f ? -1 : 1;
            float dy = x.y - y.y;
            if (UnityEngine.Mathf.Abs(dy) > 1e-7f) return dy < 0f ? -1 : 1;
            float dz = x.z - y.z;
            if (UnityEngine.Mathf.Abs(dz) > 1e-7f) return dz < 0f ? -1 : 1;
            return 0;
        }
    }
}
