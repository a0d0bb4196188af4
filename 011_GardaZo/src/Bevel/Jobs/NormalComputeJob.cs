using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace GardaZo.Bevel.Jobs
{
    /// <summary>
    /// Burst-compiled parallel job for Step 6: Per-vertex normal computation.
    ///
    /// For each vertex, accumulates the face normals of all faces adjacent to
    /// the vertex, weighted by face area and strength, then normalizes the result.
    ///
    /// The CPU pre-computes:
    ///   - FaceNormals: normal vector for each face (after bevel)
    ///   - FaceAreas: area of each face
    ///   - FaceStrengthWeights: per-face strength weighting factor
    ///   - VertFaceOffsets: CSR offset array mapping vertex to face indices
    ///   - VertFaceIndices: flattened face index list
    /// </summary>
    [BurstCompile]
    public struct NormalComputeJob : IJobParallelFor
    {
        /// <summary>Face normals (one per original face after bevel).</summary>
        [ReadOnly] public NativeArray<float3> FaceNormals;

        /// <summary>Face areas (one per original face after bevel).</summary>
        [ReadOnly] public NativeArray<float> FaceAreas;

        /// <summary>Per-face strength weighting factors.</summary>
        [ReadOnly] public NativeArray<float> FaceStrengthWeights;

        /// <summary>CSR-style offset array: VertFaceOffsets[v] .. VertFaceOffsets[v+1] gives face range for vertex v.</summary>
        [ReadOnly] public NativeArray<int> VertFaceOffsets;

        /// <summary>Flattened face index data for CSR traversal.</summary>
        [ReadOnly] public NativeArray<int> VertFaceIndices;

        /// <summary>Output computed normals per vertex.</summary>
        [WriteOnly] public NativeArray<float3> OutputNormals;

        /// <summary>Computes the normal for a single vertex by averaging adjacent face normals.</summary>
        public void Execute(int vertexIndex)
        {
            // A vertex's normal is the normalized sum of its face normals, each scaled by area
            // times strength, so large or strongly weighted faces pull harder.
            float3 accumNormal = float3.zero;
            int faceStart = VertFaceOffsets[vertexIndex];
            // Reading offset v+1 requires VertFaceOffsets to hold vertexCount+1 entries.
            int faceEnd = VertFaceOffsets[vertexIndex + 1];

            for (int fi = faceStart; fi < faceEnd; fi++)
            {
                int faceIdx = VertFaceIndices[fi];
                accumNormal += FaceNormals[faceIdx] * FaceAreas[faceIdx] * FaceStrengthWeights[faceIdx];
            }

            float len = math.length(accumNormal);
            // Vertices with no faces, or with weights that cancel to near zero, get +Y instead of
            // a normalized zero vector, which would be NaN.
            if (len > 1e-8f)
            {
                OutputNormals[vertexIndex] = accumNormal / len;
            }
            else
            {
                OutputNormals[vertexIndex] = new float3(0, 1, 0);
            }
        }
    }
}
