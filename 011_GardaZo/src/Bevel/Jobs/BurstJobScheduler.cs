/*
 * Converts managed bevel data into inputs for the Burst jobs, runs each job to completion on the
 * calling thread, and copies the results back. Each public method follows the same shape: declare
 * default NativeArrays, allocate them with Allocator.TempJob inside try, fill them, schedule and
 * immediately Complete the job, copy the outputs into managed arrays or the mesh, and dispose in
 * finally. ScheduleVMeshSubdivision does the most preparation: it builds an edge table keyed by
 * EdgeKey, plus compressed vertex-to-quad and vertex-to-edge adjacency for VMeshSubdivisionJob. No
 * state is kept between calls.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Bevel.Jobs
{
    public static class BurstJobScheduler
    {
        /// <summary>
        /// Returns segments + 1 profile points, for example 5 points for 4 segments. arcTable is
        /// read as cumulative arc lengths sampled evenly from theta 0 to PI/2, so it needs at least
        /// two entries.
        /// </summary>
        public static Vector2[] ScheduleProfileSampling(float exponent, float[] arcTable, int segments)
        {
            int outputCount = segments + 1;
            // The last cumulative entry is the length of the whole quarter curve, which the job
            // uses to turn a segment index into a target arc length.
            float totalArc = arcTable[arcTable.Length - 1];
            // Spacing of the table samples. With 65 entries the step is (PI/2)/64, so entry k sits
            // at theta = k * PI/128.
            float dTheta = (Mathf.PI * 0.5f) / (arcTable.Length - 1);

            // Default NativeArrays report IsCreated as false, so the finally block disposes only
            // the arrays that were allocated before any exception.
            var arcTableNative = default(NativeArray<float>);
            var outputNative = default(NativeArray<float2>);

            try
            {
                arcTableNative = new NativeArray<float>(arcTable, Allocator.TempJob);
                outputNative = new NativeArray<float2>(outputCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

                var job = new ProfileSamplingJob
                {
                    Exponent = exponent,
                    TotalSegments = segments,
                    ArcLengthTable = arcTableNative,
                    TotalArcLength = totalArc,
                    DTheta = dTheta,
                    OutputPoints = outputNative
                };

                // Each point is independent, so the job runs in parallel batches of 8 indices.
                // Complete blocks until all are written, so the output can be read right away.
                var handle = job.Schedule(outputCount, 8);
                handle.Complete();

                var result = new Vector2[outputCount];
                for (int i = 0; i < outputCount; i++)
                {
                    float2 pt = outputNative[i];
                    result[i] = new Vector2(pt.x, pt.y);
                }

                return result;
            }
            finally
            {
                if (outputNative.IsCreated) outputNative.Dispose();
                if (arcTableNative.IsCreated) arcTableNative.Dispose();
            }
        }

        /// <summary>
        /// Returns face points, edge points and updated vertex positions for one subdivision pass,
        /// plus the edge numbering used to index EdgePoints. Quads are index arrays into positions.
        /// Vertex centerIndex is tagged as the center, and vertices flagged in isBoundary are
        /// tagged as boundary.
        /// </summary>
        public static VMeshSubdivResult ScheduleVMeshSubdivision(
            Vector3[] positions,
            List<int[]> quads,
            bool[] isBoundary,
            int centerIndex,
            bool isCustomProfile = false)
        {
            int vertexCount = positions.Length;
            int quadCount = quads.Count;

            var quadVertsArray = default(NativeArray<int>);
            var ev0 = default(NativeArray<int>);
            var ev1 = default(NativeArray<int>);
            var eq0 = default(NativeArray<int>);
            var eq1 = default(NativeArray<int>);
            var vertQuadOffsets = default(NativeArray<int>);
            var vertQuadData = default(NativeArray<int>);
            var vertEdgeOffsets = default(NativeArray<int>);
            var vertEdgeData = default(NativeArray<int>);
            var vertTypeArr = default(NativeArray<int>);
            var posArr = default(NativeArray<float3>);
            var outputArr = default(NativeArray<float3>);

            try
            {
                // The job expects exactly four slots per quad. Shorter quads are padded with -1,
                // which the job skips when averaging; entries past the fourth are not copied.
                quadVertsArray = new NativeArray<int>(quadCount * 4, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                for (int q = 0; q < quadCount; q++)
                {
                    var quad = quads[q];
                    for (int j = 0; j < 4; j++)
                    {
                        quadVertsArray[q * 4 + j] = j < quad.Length ? quad[j] : -1;
                    }
                }

                // Maps an unordered vertex pair to its endpoints and up to two adjacent quads,
                // with q1 = -1 while only one quad has been seen. Indices outside [0, vertexCount)
                // are skipped, so every stored endpoint is valid.
                var edgeDict = new Dictionary<long, (int v0, int v1, int q0, int q1)>();
                for (int q = 0; q < quadCount; q++)
                {
                    int[] quad = quads[q];
                    for (int i = 0; i < quad.Length; i++)
                    {
                        int v0 = quad[i];
                        int v1 = quad[(i + 1) % quad.Length];
                        if (v0 < 0 || v1 < 0 || v0 >= vertexCount || v1 >= vertexCount)
                            continue;

                        long key = EdgeKey(v0, v1);
                        // Because the key is order-independent, edge (2,7) from one quad and (7,2)
                        // from its neighbour meet here. The second quad fills q1; any third quad
                        // on the same edge is ignored.
                        if (edgeDict.TryGetValue(key, out var existing))
                        {
                            if (existing.q1 < 0)
                                edgeDict[key] = (existing.v0, existing.v1, existing.q0, q);
                        }
                        else
                        {
                            edgeDict[key] = (v0, v1, q, -1);
                        }
                    }
                }

                int edgeCount = edgeDict.Count;
                ev0 = new NativeArray<int>(edgeCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                ev1 = new NativeArray<int>(edgeCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                eq0 = new NativeArray<int>(edgeCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                eq1 = new NativeArray<int>(edgeCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                var edgeKeyToIdx = new Dictionary<long, int>(edgeCount);

                // Edge indices follow the dictionary's enumeration order. edgeKeyToIdx records
                // that order so callers can find an edge's slot in EdgePoints.
                int ei = 0;
                foreach (var kvp in edgeDict)
                {
                    ev0[ei] = kvp.Value.v0;
                    ev1[ei] = kvp.Value.v1;
                    eq0[ei] = kvp.Value.q0;
                    eq1[ei] = kvp.Value.q1;
                    edgeKeyToIdx[kvp.Key] = ei;
                    ei++;
                }

                var vertQuadCounts = new int[vertexCount];
                for (int q = 0; q < quadCount; q++)
                {
                    // A vertex listed twice in one quad is counted once, so each quad appears at
                    // most once in that vertex's adjacency range.
                    var seen = new HashSet<int>();
                    foreach (int v in quads[q])
                    {
                        if (v >= 0 && v < vertexCount && seen.Add(v))
                            vertQuadCounts[v]++;
                    }
                }

                // Prefix sum over the counts. Counts [2,1,3] give offsets [0,2,3,6], so vertex 1
                // owns data slots 2..3 (exclusive) and the total is 6.
                vertQuadOffsets = new NativeArray<int>(vertexCount + 1, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                vertQuadOffsets[0] = 0;
                for (int v = 0; v < vertexCount; v++)
                    vertQuadOffsets[v + 1] = vertQuadOffsets[v] + vertQuadCounts[v];

                int vertQuadTotal = vertQuadOffsets[vertexCount];
                vertQuadData = new NativeArray<int>(vertQuadTotal, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                // Per-vertex fill cursor. The loop below repeats the counting pass with the same
                // HashSet rule, so each range is filled exactly to its counted size.
                var vertQuadInsert = new int[vertexCount];
                for (int q = 0; q < quadCount; q++)
                {
                    var seen = new HashSet<int>();
                    foreach (int v in quads[q])
                    {
                        if (v >= 0 && v < vertexCount && seen.Add(v))
                        {
                            vertQuadData[vertQuadOffsets[v] + vertQuadInsert[v]] = q;
                            vertQuadInsert[v]++;
                        }
                    }
                }

                var vertEdgeCounts = new int[vertexCount];
                // Each edge belongs to both endpoints, so it is counted once for v0 and once for
                // v1. This mirrors the fill loop below, which uses the same checks.
                foreach (var kvp in edgeDict)
                {
                    (int v0, int v1, _, _) = kvp.Value;
                    if (v0 >= 0 && v0 < vertexCount) vertEdgeCounts[v0]++;
                    if (v1 >= 0 && v1 < vertexCount) vertEdgeCounts[v1]++;
                }

                vertEdgeOffsets = new NativeArray<int>(vertexCount + 1, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                vertEdgeOffsets[0] = 0;
                for (int v = 0; v < vertexCount; v++)
                    vertEdgeOffsets[v + 1] = vertEdgeOffsets[v] + vertEdgeCounts[v];

                int vertEdgeTotal = vertEdgeOffsets[vertexCount];
                vertEdgeData = new NativeArray<int>(vertEdgeTotal, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                var vertEdgeInsert = new int[vertexCount];
                foreach (var kvp in edgeDict)
                {
                    int edgeIdx = edgeKeyToIdx[kvp.Key];
                    (int v0, int v1, _, _) = kvp.Value;
                    if (v0 >= 0 && v0 < vertexCount)
                    {
                        vertEdgeData[vertEdgeOffsets[v0] + vertEdgeInsert[v0]] = edgeIdx;
                        vertEdgeInsert[v0]++;
                    }
                    if (v1 >= 0 && v1 < vertexCount)
                    {
                        vertEdgeData[vertEdgeOffsets[v1] + vertEdgeInsert[v1]] = edgeIdx;
                        vertEdgeInsert[v1]++;
                    }
                }

                // Type codes read by the job: 2 = center, 1 = boundary, 0 = interior. The center
                // test comes first, so the center vertex is never treated as boundary. A null or
                // short isBoundary leaves the remaining vertices interior.
                vertTypeArr = new NativeArray<int>(vertexCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                for (int v = 0; v < vertexCount; v++)
                {
                    if (v == centerIndex)
                        vertTypeArr[v] = 2;
                    else if (isBoundary != null && v < isBoundary.Length && isBoundary[v])
                        vertTypeArr[v] = 1;
                    else
                        vertTypeArr[v] = 0;
                }

                posArr = new NativeArray<float3>(vertexCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                for (int i = 0; i < vertexCount; i++)
                    posArr[i] = new float3(positions[i].x, positions[i].y, positions[i].z);

                // One buffer holds all results: [0, V) updated vertices, [V, V+Q) face points,
                // [V+Q, V+Q+E) edge points. For V = 9, Q = 4, E = 12 it holds 25 entries, and edge
                // e sits at 13 + e.
                int outputCount = vertexCount + quadCount + edgeCount;
                outputArr = new NativeArray<float3>(outputCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

                var job = new VMeshSubdivisionJob
                {
                    Positions = posArr,
                    QuadVertices = quadVertsArray,
                    QuadCount = quadCount,
                    IsCustomProfile = isCustomProfile,
                    EdgeV0 = ev0,
                    EdgeV1 = ev1,
                    EdgeQuad0 = eq0,
                    EdgeQuad1 = eq1,
                    EdgeCount = edgeCount,
                    VertQuadOffsets = vertQuadOffsets,
                    VertQuadData = vertQuadData,
                    VertEdgeOffsets = vertEdgeOffsets,
                    VertEdgeData = vertEdgeData,
                    VertexType = vertTypeArr,
                    OutputPositions = outputArr
                };

                // VMeshSubdivisionJob is a single IJob because edge points read face points and
                // vertex updates read both from the same buffer. Scheduling it with a default
                // dependency and completing it at once keeps the whole pass synchronous.
                var handle = default(JobHandle);
                handle = job.Schedule(handle);
                handle.Complete();

                var output = new VMeshSubdivResult
                {
                    UpdatedPositions = new Vector3[vertexCount],
                    FacePoints = new Vector3[quadCount],
                    EdgePoints = new Vector3[edgeCount],
                    EdgeKeyToIndex = edgeKeyToIdx,
                    EdgeData = new Dictionary<long, (int, int, int, int)>(edgeDict)
                };

                for (int v = 0; v < vertexCount; v++)
                {
                    float3 pos = outputArr[v];
                    output.UpdatedPositions[v] = new Vector3(pos.x, pos.y, pos.z);
                }
                for (int q = 0; q < quadCount; q++)
                {
                    float3 pos = outputArr[vertexCount + q];
                    output.FacePoints[q] = new Vector3(pos.x, pos.y, pos.z);
                }
                for (int e = 0; e < edgeCount; e++)
                {
                    float3 pos = outputArr[vertexCount + quadCount + e];
                    output.EdgePoints[e] = new Vector3(pos.x, pos.y, pos.z);
                }

                return output;
            }
            finally
            {
                if (outputArr.IsCreated) outputArr.Dispose();
                if (posArr.IsCreated) posArr.Dispose();
                if (quadVertsArray.IsCreated) quadVertsArray.Dispose();
                if (ev0.IsCreated) ev0.Dispose();
                if (ev1.IsCreated) ev1.Dispose();
                if (eq0.IsCreated) eq0.Dispose();
                if (eq1.IsCreated) eq1.Dispose();
                if (vertQuadOffsets.IsCreated) vertQuadOffsets.Dispose();
                if (vertQuadData.IsCreated) vertQuadData.Dispose();
                if (vertEdgeOffsets.IsCreated) vertEdgeOffsets.Dispose();
                if (vertEdgeData.IsCreated) vertEdgeData.Dispose();
                if (vertTypeArr.IsCreated) vertTypeArr.Dispose();
            }
        }

        /// <summary>
        /// Computes one normal per vertex from the faces listed in vertToFaceAdj, weighting each
        /// face normal by its area and strength, and writes it into the mesh. vertToFaceAdj is
        /// indexed by the dense index 0..vertexCount-1, and each dictionary value must be such an
        /// index.
        /// </summary>
        public static void ScheduleNormalComputation(
            HalfEdgeMesh mesh,
            Dictionary<int, int> vertHandleToIndex,
            Vector3[] faceNormals,
            float[] faceAreas,
            float[] faceStrengths,
            int[][] vertToFaceAdj)
        {
            int vertexCount = vertHandleToIndex.Count;
            int faceCount = faceNormals.Length;

            var vertFaceOffsetsArray = default(NativeArray<int>);
            var vertFaceIndicesArray = default(NativeArray<int>);
            var faceNormalsArr = default(NativeArray<float3>);
            var outputNormals = default(NativeArray<float3>);
            var faceAreasArr = default(NativeArray<float>);
            var faceStrengthsArr = default(NativeArray<float>);

            try
            {
                vertFaceOffsetsArray = new NativeArray<int>(vertexCount + 1, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                vertFaceOffsetsArray[0] = 0;
                for (int v = 0; v < vertexCount; v++)
                    vertFaceOffsetsArray[v + 1] = vertFaceOffsetsArray[v] + (vertToFaceAdj[v]?.Length ?? 0);

                int totalVertFaceIndices = vertFaceOffsetsArray[vertexCount];
                vertFaceIndicesArray = new NativeArray<int>(totalVertFaceIndices, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                int insertPos = 0;
                for (int v = 0; v < vertexCount; v++)
                {
                    if (vertToFaceAdj[v] != null)
                    {
                        // Entries are appended in vertex order, so they line up with the offsets
                        // built above without a separate cursor per vertex.
                        foreach (int fi in vertToFaceAdj[v])
                            vertFaceIndicesArray[insertPos++] = fi;
                    }
                }

                faceNormalsArr = new NativeArray<float3>(faceCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                faceAreasArr = new NativeArray<float>(faceCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                faceStrengthsArr = new NativeArray<float>(faceCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                // faceAreas and faceStrengths are read by face index, so they must be at least as
                // long as faceNormals.
                for (int fi = 0; fi < faceCount; fi++)
                {
                    faceNormalsArr[fi] = new float3(faceNormals[fi].x, faceNormals[fi].y, faceNormals[fi].z);
                    faceAreasArr[fi] = faceAreas[fi];
                    faceStrengthsArr[fi] = faceStrengths[fi];
                }

                outputNormals = new NativeArray<float3>(vertexCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

                var job = new NormalComputeJob
                {
                    FaceNormals = faceNormalsArr,
                    FaceAreas = faceAreasArr,
                    FaceStrengthWeights = faceStrengthsArr,
                    VertFaceOffsets = vertFaceOffsetsArray,
                    VertFaceIndices = vertFaceIndicesArray,
                    OutputNormals = outputNormals
                };

                // Vertices are independent, so the job runs in parallel batches of 64 and is
                // completed before its output is read.
                var handle = job.Schedule(vertexCount, 64);
                handle.Complete();

                // Maps each handle to its dense index to fetch the job's result, then reads the
                // vertex, replaces its Normal and stores it back with SetVertex.
                foreach (var (vertHandle, vertIdx) in vertHandleToIndex)
                {
                    VertexHandle vh = new VertexHandle(vertHandle);
                    var vdata = mesh.GetVertex(vh);
                    float3 computedNormal = outputNormals[vertIdx];
                    vdata.Normal = new Vector3(computedNormal.x, computedNormal.y, computedNormal.z);
                    mesh.SetVertex(vh, vdata);
                }
            }
            finally
            {
                if (outputNormals.IsCreated) outputNormals.Dispose();
                if (faceStrengthsArr.IsCreated) faceStrengthsArr.Dispose();
                if (faceAreasArr.IsCreated) faceAreasArr.Dispose();
                if (faceNormalsArr.IsCreated) faceNormalsArr.Dispose();
                if (vertFaceIndicesArray.IsCreated) vertFaceIndicesArray.Dispose();
                if (vertFaceOffsetsArray.IsCreated) vertFaceOffsetsArray.Dispose();
            }
        }

        /// <summary>
        /// Packs an unordered vertex pair into one key so both edge directions map to the same
        /// entry.
        /// </summary>
        private static long EdgeKey(int v0, int v1)
        {
            int small = v0 < v1 ? v0 : v1;
            int large = v0 < v1 ? v1 : v0;
            // The smaller index goes into the high 32 bits and the larger into the low bits.
            // Casting to uint stops sign extension from overwriting the high half. For (5, 3) and
            // (3, 5) the key is (3 << 32) | 5.
            return ((long)small << 32) | (uint)large;
        }
    }
}
