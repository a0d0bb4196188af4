using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace GardaZo.Bevel.Jobs
{
    /// <summary>
    /// Burst-compiled parallel job for Step 3: BoundVert positioning.
    ///
    /// For each boundary vertex with known face normal and edge direction,
    /// computes the offset position by projecting along the cross product
    /// of the face normal and edge direction.
    ///
    /// This is a simple per-element computation with no dependencies on
    /// other elements, making it ideal for IJobParallelFor.
    /// </summary>
    [BurstCompile]
    public struct BoundVertPositionJob : IJobParallelFor
    {
        /// <summary>Original vertex positions.</summary>
        [ReadOnly] public NativeArray<float3> VertexPositions;

        /// <summary>Face normals (one per boundary vertex).</summary>
        [ReadOnly] public NativeArray<float3> FaceNormals;

        /// <summary>Edge direction vectors (normalized).</summary>
        [ReadOnly] public NativeArray<float3> EdgeDirections;

        /// <summary>Offset distances per boundary vertex.</summary>
        [ReadOnly] public NativeArray<float> Offsets;

        /// <summary>Face centroid positions for inward direction check.</summary>
        [ReadOnly] public NativeArray<float3> FaceCentroids;

        /// <summary>Output positions for the offset vertices.</summary>
        [WriteOnly] public NativeArray<float3> OutputPositions;

        /// <summary>Computes the offset position for a single boundary vertex.</summary>
        public void Execute(int index)
        {
            // All five input arrays are read at the same index, so they must be parallel and at
            // least as long as the output.
            float3 vertPos = VertexPositions[index];
            float3 faceNormal = FaceNormals[index];
            float3 edgeDir = EdgeDirections[index];
            float offsetDist = Offsets[index];
            float3 faceCentroid = FaceCentroids[index];

            // The cross product lies in the face plane and is perpendicular to the edge, giving
            // the in-face offset direction before its sign is known.
            float3 offsetDir = math.cross(faceNormal, edgeDir);
            float dirLen = math.length(offsetDir);

            // A face normal parallel to the edge, or a zero vector, gives no usable direction, so
            // the vertex stays where it is instead of dividing by zero.
            if (dirLen < 1e-8f)
            {
                OutputPositions[index] = vertPos;
                return;
            }

            offsetDir /= dirLen;

            // The cross product's sign depends on the edge's winding, so it is flipped to point
            // toward the face centroid and the offset always moves into the face.
            if (math.dot(offsetDir, faceCentroid - vertPos) < 0.0f)
            {
                offsetDir = -offsetDir;
            }

            OutputPositions[index] = vertPos + offsetDist * offsetDir;
        }
    }
}
