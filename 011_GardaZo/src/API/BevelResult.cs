/*
 * Carries the outcome of a bevel in one object whose properties can only be set through its two
 * factory methods, since the constructor and every setter are private. A success holds the result
 * snapshot, before and after vertex and triangle counts and the operation statistics. An error
 * holds the message and the original counts, with ResultSnapshot null and result counts zero. Both
 * factories fall back to an empty Warnings array, so it is never null.
 */
using System;
using GardaZo.Conversion;

namespace GardaZo.API
{
    /// <summary>
    /// Result of a bevel operation.
    /// </summary>
    public class BevelResult
    {
        public bool Success { get; private set; }
        public string ErrorMessage { get; private set; }
        public string[] Warnings { get; private set; }

        public MeshDataSnapshot ResultSnapshot { get; private set; }

        public int OriginalVertexCount { get; private set; }
        public int ResultVertexCount { get; private set; }

        public int OriginalTriangleCount { get; private set; }
        public int ResultTriangleCount { get; private set; }

        public float ProcessingTimeMs { get; private set; }

        public int BevelFaceCount { get; private set; }

        public bool OffsetsWereClamped { get; private set; }

        public float EffectiveOffset { get; private set; }

        private BevelResult() { }

        internal static BevelResult CreateSuccess(
            MeshDataSnapshot snapshot,
            int origVerts,
            int origTris,
            float timeMs,
            int bevelFaceCount = 0,
            bool offsetsClamped = false,
            float effectiveOffset = 0f,
            string[] warnings = null)
        {
            // The snapshot must not be null here, because the result counts are read from it.
            return new BevelResult
            {
                Success = true,
                ResultSnapshot = snapshot,
                OriginalVertexCount = origVerts,
                ResultVertexCount = snapshot.VertexCount,
                OriginalTriangleCount = origTris,
                ResultTriangleCount = snapshot.TriangleCount,
                ProcessingTimeMs = timeMs,
                BevelFaceCount = bevelFaceCount,
                OffsetsWereClamped = offsetsClamped,
                EffectiveOffset = effectiveOffset,
                Warnings = warnings ?? Array.Empty<string>()
            };
        }

        /// <summary>
        /// Counts default to zero for failures that happen before any snapshot exists, such as a
        /// null source mesh.
        /// </summary>
        internal static BevelResult CreateError(string error, int origVerts = 0, int origTris = 0)
        {
            return new BevelResult
            {
                Success = false,
                ErrorMessage = error,
                OriginalVertexCount = origVerts,
                OriginalTriangleCount = origTris,
                Warnings = Array.Empty<string>()
            };
        }
    }
}
