using System;
using UnityEngine;
using GardaZo.DataStructures;
using GardaZo.Math;

namespace GardaZo.Bevel.Offset
{
    /// <summary>
    /// Computes per-edge bevel offset distances for the five Blender offset types.
    /// </summary>
    public static class OffsetCalculator
    {
        /// <summary>
        /// Computes the absolute offset distance along each adjacent face
        /// based on the offset type and local geometry.
        /// </summary>
        public static float ComputeOffset(
            float amount,
            BevelOffsetType offsetType,
            float edgeLength,
            float dihedralAngle,
            float weight)
        {
            // The dihedral angle here is π for flat faces, so the half angle is π/2 on a flat
            // edge.
            float halfAngle = dihedralAngle * 0.5f;
            float sinHalf = Mathf.Sin(halfAngle);
            float cosHalf = Mathf.Cos(halfAngle);

            // Guard against degenerate angles
            sinHalf = Mathf.Max(sinHalf, 1e-4f);
            // Keeps cosHalf's sign while pushing its size up to at least 1e-4.
            cosHalf = Mathf.Max(Mathf.Abs(cosHalf), 1e-4f) * Mathf.Sign(cosHalf);
            if (Mathf.Abs(cosHalf) < 1e-4f) cosHalf = 1e-4f;

            float d;

            switch (offsetType)
            {
                case BevelOffsetType.Absolute:
                    d = amount;
                    break;

                case BevelOffsetType.Offset:
                    // Worked number: a 90° edge has sinHalf ≈ 0.707, so amount 1 gives offset ≈
                    // 1.414.
                    d = amount / sinHalf;
                    break;

                case BevelOffsetType.Width:
                    // Width is measured across the bevel, so each side takes half of it before the
                    // same sine scaling.
                    d = (amount * 0.5f) / sinHalf;
                    break;

                case BevelOffsetType.Depth:
                    // Depth targets the perpendicular cut distance.
                    // When cosHalf is near zero (nearly perpendicular faces),
                    // Depth mode degenerates — fall back to Offset mode.
                    if (Mathf.Abs(cosHalf) < 0.01f)
                        d = amount / sinHalf;
                    else
                        d = amount / Mathf.Abs(cosHalf);
                    break;

                case BevelOffsetType.Percent:
                    // Amount is a percentage of the edge length: 50 on a 2-unit edge gives 1.
                    d = (amount * 0.01f) * edgeLength;
                    break;

                default:
                    d = amount;
                    break;
            }

            // Non-positive weight disables the offset; otherwise the weight scales it.
            if (weight <= 0f) return 0f;

            // Absolute value keeps the offset non-negative whatever sign the amount has.
            return Mathf.Abs(d * weight);
        }

        /// <summary>
        /// Computes the dihedral angle between two face normals at a shared edge.
        /// </summary>
        public static float ComputeDihedralAngle(Vector3 faceNormal0, Vector3 faceNormal1,
                                                   Vector3 edgeDirection)
        {
            // Angle between face normals, sine measured along the edge direction
            var axis = Vector3.Cross(faceNormal0, faceNormal1);
            // The sine is taken unsigned, so convex and concave folds of the same size give the
            // same angle.
            float s = Mathf.Abs(Vector3.Dot(axis, edgeDirection.normalized));
            float c = Vector3.Dot(faceNormal0, faceNormal1);
            float angle = Mathf.Atan2(s, c);
            // Map to [0, π] with convention: flat = π, folded back = 0
            return Mathf.Clamp(Mathf.PI - angle, 0f, Mathf.PI);
        }

        public static float ComputeDihedralAngle(Vector3 faceNormal0, Vector3 faceNormal1)
        {
            float angle = GeometryMath.AngleBetween(faceNormal0, faceNormal1);
            // This overload takes no edge direction, so it has no way to use the edge axis.
            return Mathf.PI - angle;
        }

        /// <summary>
        /// Enriches a <see cref="BevelEdge"/> with offset and dihedral angle data
        /// using the same direction convention as <see cref="HalfEdgeMesh.GetEdgeVertices"/>.
        /// </summary>
        public static BevelEdge BuildBevelEdge(HalfEdgeMesh mesh, HalfEdgeHandle he,
                                               int index, float amount, BevelOffsetType offsetType,
                                               float weightOverride = -1f)
        {
            var heData = mesh.GetHalfEdge(he);
            var (v0h, v1h) = mesh.GetEdgeVertices(he);

            var v0 = v0h;
            var v1 = v1h;
            var pos0 = mesh.GetVertex(v0).Position;
            var pos1 = mesh.GetVertex(v1).Position;
            var edgeDir = pos1 - pos0;
            float edgeLength = edgeDir.magnitude;
            // A zero-length edge keeps a zero direction rather than dividing by zero.
            if (edgeLength > 1e-8f) edgeDir /= edgeLength;

            var fl = heData.Face;
            // Faceless sides fall back to an up normal so later maths has a finite vector.
            var nl = fl.IsValid ? mesh.GetFace(fl).Normal : Vector3.up;

            var fr = FaceHandle.Invalid;
            var nr = Vector3.up;
            bool isBoundary = !heData.Twin.IsValid;

            if (!isBoundary)
            {
                var twinData = mesh.GetHalfEdge(heData.Twin);
                fr = twinData.Face;
                nr = fr.IsValid ? mesh.GetFace(fr).Normal : Vector3.up;
            }

            // Boundary edges have no second face, so a right-angle dihedral is assumed.
            float dihedral = isBoundary
                ? Mathf.PI * 0.5f
                : ComputeDihedralAngle(nl, nr, edgeDir);

            // Resolve effective weight:
            //   weightOverride >= 0 → use it
            //   weightOverride < 0 → fall back to mesh BWeight, defaulting to 1.0
            float effectiveWeight = weightOverride >= 0f
                ? weightOverride
                : heData.BevelWeight;
            // Only the mesh weight falls back to 1; an explicit override of 0 still disables the
            // offset.
            if (weightOverride < 0f && effectiveWeight <= 0f)
                effectiveWeight = 1f; // fallback: no weight data → neutral
            float offset      = ComputeOffset(amount, offsetType, edgeLength, dihedral, effectiveWeight);

            return new BevelEdge
            {
                HalfEdge            = he,
                V0                  = v0,
                V1                  = v1,
                Offset              = offset,
                Weight              = effectiveWeight,
                FaceLeft            = fl,
                FaceRight           = fr,
                FaceLeftNormal      = nl,
                FaceRightNormal     = nr,
                Direction           = edgeDir,
                Length               = edgeLength,
                IsBoundary          = isBoundary,
                Index               = index,
                DihedralAngle       = dihedral,
                IsSeam              = heData.IsSeam,
                IsSharp             = heData.IsSharp
            };
        }
    }
}
