/*
 * Describes a mesh edge by its geometry and neighboring face anchors instead of a half-edge index,
 * with options and a result type for resolving such a description back to a half-edge, and an
 * exception that carries the handle that failed to resolve.
 */
using System;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

namespace GardaZo.DataStructures
{
    /// <summary>
    /// Topology-independent edge reference that survives bevel and mesh rebuild.
    /// </summary>
    [Serializable]
    public struct StableEdgeHandle : IEquatable<StableEdgeHandle>
    {
        /// <summary>
        /// A SchemaVersion of zero marks an unset handle; see IsInitialized.
        /// </summary>
        public const uint CurrentSchemaVersion = 1;

        public Vector3 PositionA;
        public Vector3 PositionB;
        public Vector3 Midpoint;
        public float Length;
        public Vector3 Direction;
        public FaceAnchor FaceLeft;
        public FaceAnchor FaceRight;
        public int OriginalIndexA;
        public int OriginalIndexB;
        public uint SchemaVersion;

        /// <summary>
        /// Needs a nonzero schema version and a positive length, so a default-constructed handle is
        /// never initialized.
        /// </summary>
        public bool IsInitialized => SchemaVersion != 0 && Length > 0f;

        public bool Equals(StableEdgeHandle other)
        {
            // Compares the schema version, both endpoints and both face anchors exactly; Midpoint,
            // Length, Direction and the original indices take no part.
            return SchemaVersion == other.SchemaVersion
                && PositionA.Equals(other.PositionA)
                && PositionB.Equals(other.PositionB)
                && FaceLeft.Equals(other.FaceLeft)
                && FaceRight.Equals(other.FaceRight);
        }

        public override bool Equals(object obj)
        {
            return obj is StableEdgeHandle other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Combines the fields Equals compares except SchemaVersion, multiplying by 397 before
            // each XOR; unchecked lets the products wrap.
            unchecked
            {
                int hash = PositionA.GetHashCode();
                hash = hash * 397 ^ PositionB.GetHashCode();
                hash = hash * 397 ^ FaceLeft.GetHashCode();
                hash = hash * 397 ^ FaceRight.GetHashCode();
                return hash;
            }
        }

        public static bool operator ==(StableEdgeHandle a, StableEdgeHandle b) => a.Equals(b);

        public static bool operator !=(StableEdgeHandle a, StableEdgeHandle b) => !a.Equals(b);

        public override string ToString()
        {
            return $"StableEdgeHandle({PositionA} -> {PositionB}, len={Length:F4})";
        }
    }

    /// <summary>
    /// Result of resolving a StableEdgeHandle against a mesh.
    /// </summary>
    public readonly struct ResolveResult
    {
        public readonly HalfEdgeHandle Edge;
        public readonly ResolveConfidence Confidence;
        public readonly string Diagnostic;

        public ResolveResult(HalfEdgeHandle edge, ResolveConfidence confidence, string diagnostic)
        {
            Edge = edge;
            Confidence = confidence;
            // A null diagnostic is stored as an empty string.
            Diagnostic = diagnostic ?? string.Empty;
        }

        public static ResolveResult Unresolved(string diagnostic)
        {
            return new ResolveResult(HalfEdgeHandle.Invalid, ResolveConfidence.Unresolved, diagnostic);
        }
    }

    /// <summary>
    /// Configuration for StableEdgeHandle resolution strictness.
    /// </summary>
    [Serializable]
    public struct StableEdgeResolveOptions
    {
        public float PositionTolerance;
        public float FaceCentroidTolerance;
        public float FaceNormalToleranceDeg;
        public ResolveConfidence MinAcceptedConfidence;
        public bool ThrowOnUnresolved;

        public static StableEdgeResolveOptions Default => new StableEdgeResolveOptions
        {
            PositionTolerance = 1e-5f,
            FaceCentroidTolerance = 1e-4f,
            FaceNormalToleranceDeg = 1f,
            MinAcceptedConfidence = ResolveConfidence.High,
            ThrowOnUnresolved = false
        };

        /// <summary>
        /// True when every tolerance is zero, ThrowOnUnresolved is false and MinAcceptedConfidence
        /// is Unresolved, as in a value that was never filled in.
        /// </summary>
        public bool IsDefaultStruct => PositionTolerance == 0f
            && FaceCentroidTolerance == 0f
            && FaceNormalToleranceDeg == 0f
            && MinAcceptedConfidence == ResolveConfidence.Unresolved
            && ThrowOnUnresolved == false;

        public StableEdgeResolveOptions OrDefault()
        {
            // Such an unfilled value is swapped for Default, with tolerances 1e-5 and 1e-4, 1
            // degree and High confidence.
            return IsDefaultStruct ? Default : this;
        }
    }

    public class HandleResolveException : Exception
    {
        /// <summary>
        /// The handle that could not be resolved; the diagnostic becomes the exception message.
        /// </summary>
        public StableEdgeHandle Handle { get; }

        public HandleResolveException(StableEdgeHandle handle, string diagnostic)
            : base(diagnostic)
        {
            Handle = handle;
        }
    }
}
