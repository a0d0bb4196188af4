/*
 * Scores how well a candidate edge of the current mesh matches a stored edge handle by comparing
 * face anchors: the centroid and outward normal of each face beside the edge. Compute builds
 * anchors for the candidate's two faces with BuildAnchor and scores them against the handle's left
 * and right anchors with AnchorScore, in both pairings. It reports which sides matched through
 * AnchorMatches. ComputeMeshCentroid supplies the reference point used to orient every normal.
 */
using UnityEngine;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using GardaZo.Math;

namespace GardaZo.Resolution
{
    internal static class EdgeCandidateScorer
    {
        public static Score Compute(HalfEdgeMesh mesh, HalfEdgeHandle candidate,
            in StableEdgeHandle target, in StableEdgeResolveOptions opts, Vector3 meshCentroid)
        {
            var (faceL, faceR) = mesh.GetEdgeFaces(candidate);

            var candLeft = BuildAnchor(mesh, faceL, meshCentroid);
            var candRight = BuildAnchor(mesh, faceR, meshCentroid);

            // Both pairings are tried because a candidate half-edge may run opposite to the stored
            // edge, swapping its left and right faces. Each side weighs half, so totals lie
            // between 0 and 1, and a tie keeps the straight pairing.
            var straight = AnchorScore(candLeft, target.FaceLeft, opts) * 0.5f
                         + AnchorScore(candRight, target.FaceRight, opts) * 0.5f;

            var swapped = AnchorScore(candLeft, target.FaceRight, opts) * 0.5f
                        + AnchorScore(candRight, target.FaceLeft, opts) * 0.5f;

            var total = Mathf.Max(straight, swapped);
            var straightWins = straight >= swapped;

            return new Score
            {
                Total = total,
                LeftMatched = straightWins ? AnchorMatches(candLeft, target.FaceLeft, opts) : AnchorMatches(candRight, target.FaceLeft, opts),
                RightMatched = straightWins ? AnchorMatches(candRight, target.FaceRight, opts) : AnchorMatches(candLeft, target.FaceRight, opts)
            };
        }

        public static FaceAnchor BuildAnchor(HalfEdgeMesh mesh, FaceHandle face, Vector3 meshCentroid)
        {
            if (!face.IsValid) return FaceAnchor.Null;

            var vertIndices = mesh.GetFaceVertices(face);
            // Faces with fewer than three vertices get a null anchor, the same as a missing face
            // on a boundary edge.
            if (vertIndices.Count < 3) return FaceAnchor.Null;
            var centroid = GeometryMath.ComputeFaceCentroid(mesh, face);
            var normal = QuadReconstructor.ComputeNewellNormal(mesh, vertIndices);

            // Flip convention so the normal always points away from the mesh center.
            if (Vector3.Dot(normal, centroid - meshCentroid) < 0f) normal = -normal;

            return new FaceAnchor
            {
                Centroid = centroid,
                Normal = normal,
                VertexCount = vertIndices.Count,
                IsNull = false
            };
        }

        public static Vector3 ComputeMeshCentroid(HalfEdgeMesh mesh)
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            foreach (var v in mesh.AllVertices())
            {
                sum += mesh.GetVertex(v).Position;
                count++;
            }
            // A plain average of vertex positions, not area-weighted; an empty mesh yields the
            // origin.
            return count > 0 ? sum / count : Vector3.zero;
        }

        private static float AnchorScore(FaceAnchor a, FaceAnchor b, in StableEdgeResolveOptions opts)
        {
            // Two null anchors, such as two boundary sides, count as a full match, while a single
            // null side cannot match.
            if (a.IsNull && b.IsNull) return 1f;
            if (a.IsNull != b.IsNull) return 0f;

            var centroidDist = (a.Centroid - b.Centroid).magnitude;
            if (centroidDist > opts.FaceCentroidTolerance) return 0f;

            var normalAngle = Vector3.Angle(a.Normal.normalized, b.Normal.normalized);
            if (normalAngle > opts.FaceNormalToleranceDeg) return 0f;

            // Each part falls linearly from 1 at an exact match to 0 at its tolerance. A centroid
            // half the tolerance away with identical normals scores 0.5 × 0.5 + 0.5 × 1 = 0.75.
            // The floors avoid division by zero when a tolerance is zero.
            var centroidScore = 1f - (centroidDist / Mathf.Max(opts.FaceCentroidTolerance, 1e-12f));
            var normalScore = 1f - (normalAngle / Mathf.Max(opts.FaceNormalToleranceDeg, 1e-6f));
            return 0.5f * centroidScore + 0.5f * normalScore;
        }

        private static bool AnchorMatches(FaceAnchor a, FaceAnchor b, in StableEdgeResolveOptions opts)
        {
            if (a.IsNull && b.IsNull) return true;
            if (a.IsNull != b.IsNull) return false;
            if ((a.Centroid - b.Centroid).magnitude > opts.FaceCentroidTolerance) return false;
            return Vector3.Angle(a.Normal.normalized, b.Normal.normalized) <= opts.FaceNormalToleranceDeg;
        }

        internal struct Score
        {
            public float Total;
            public bool LeftMatched;
            public bool RightMatched;
        }
    }
}
