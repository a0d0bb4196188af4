/*
 * Decides whether the two faces on either side of a half-edge lie in nearly the same plane. It
 * compares the dot product of their unit normals with a cosine threshold fixed at construction.
 */
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Picking
{
    public sealed class CoplanarEdgeClassifier
    {
        private readonly HalfEdgeMesh _mesh;
        private readonly float _cosThreshold;

        public CoplanarEdgeClassifier(HalfEdgeMesh mesh, float coplanarAngleDegrees)
        {
            _mesh = mesh;
            // A 1° limit gives a threshold of about 0.99985. Negative angles clamp to 0°, so the
            // threshold becomes 1.
            _cosThreshold = Mathf.Cos(Mathf.Max(0f, coplanarAngleDegrees) * Mathf.Deg2Rad);
        }

        public bool IsCoplanar(HalfEdgeHandle he)
        {
            var (left, right) = _mesh.GetEdgeFaces(he);
            if (!left.IsValid || !right.IsValid) return false;

            var normalLeft = _mesh.GetFace(left).Normal;
            var normalRight = _mesh.GetFace(right).Normal;
            var magLeft = normalLeft.sqrMagnitude;
            var magRight = normalRight.sqrMagnitude;
            // Edges with no face on one side, and near-zero normals that cannot be normalised,
            // count as not coplanar.
            if (magLeft < 1e-12f || magRight < 1e-12f) return false;

            return Vector3.Dot(normalLeft / Mathf.Sqrt(magLeft), normalRight / Mathf.Sqrt(magRight)) >= _cosThreshold;
        }
    }
}
