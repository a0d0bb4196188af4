/*
 * Simplifies a Unity mesh by vertex clustering. Vertices are bucketed into a uniform 3D grid whose
 * cell size comes from the surface area and the triangle budget, and each occupied cell becomes
 * one averaged vertex. Triangles whose corners fall into fewer than three distinct cells are
 * dropped. ClusterDecimateMeshAsync snapshots the mesh on the main thread, runs BuildClusters on
 * the thread pool, then returns to the main thread and calls WriteBack only for a result flagged
 * reduced. All native data uses a persistent allocator: BuildClusters frees its own scratch
 * buffers, and the caller disposes the snapshot and the result in a finally block.
 */
using System;
using System.Threading;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Cysharp.Threading.Tasks;

namespace MantisLODNativeRuntime
{
    public static class MeshClusterDecimator
    {
        /// <summary>
        /// Rebuilds the mesh in place when its triangle count exceeds the budget, and otherwise
        /// leaves it untouched. The budget only sets the grid resolution, so the final triangle
        /// count is never checked against it. Cancellation surfaces as an
        /// OperationCanceledException.
        /// </summary>
        public static async UniTask ClusterDecimateMeshAsync(Mesh mesh, int targetTriangleBudget, CancellationToken cancellationToken = default)
        {
            // Unity mesh API calls stay on the main thread; only the clustering runs on the thread pool.
            MeshReadSnapshot snapshot;
            if (mesh == null || targetTriangleBudget <= 0)
            {
                return;
            }

            // Reading mesh.vertexCount and capturing the snapshot both need the main thread, so
            // the method switches there first, whatever thread the caller is on.
            await UniTask.SwitchToMainThread(cancellationToken);
            if (mesh.vertexCount == 0)
            {
                return; // Nothing to decimate
            }

            // Persistent allocation lets the snapshot outlive the thread hop; the finally block
            // below releases it on every path, including cancellation.
            snapshot = MeshReadSnapshot.Capture(mesh, Allocator.Persistent);

            // A default result has no created containers, so disposing it in the finally block is
            // harmless if BuildClusters throws before assigning it.
            ClusterResultNative result = default;
            try
            {
                result = await UniTask.RunOnThreadPool(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return BuildClusters(snapshot, targetTriangleBudget, Allocator.Persistent, cancellationToken);
                }, true, cancellationToken);

                // WriteBack uses the Mesh API, so execution is moved back to the main thread
                // explicitly before it runs.
                await UniTask.SwitchToMainThread(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // An unreduced result comes from an early exit in BuildClusters, and in that case
                // the mesh keeps its original contents.
                if (result.reduced)
                {
                    WriteBack(mesh, result);
                }
            }
            finally
            {
                // Both native allocations are released whether or not WriteBack ran.
                result.Dispose();
                snapshot.Dispose();
            }
        }

        /// <summary>
        /// Every early exit returns a result whose reduced flag is false and which has no output
        /// containers allocated.
        /// </summary>
        private static ClusterResultNative BuildClusters(
            MeshReadSnapshot input,
            int targetTriangleBudget,
            Allocator allocator,
            CancellationToken ct)
        {
            ClusterResultNative result = new ClusterResultNative { reduced = false };
            int vertexCount = input.vertexCount;
            if (vertexCount == 0)
            {
                return result;
            }

            // 1. Bounding box
            NativeArray<float3> inPositions = input.positions;
            // Seeding min and max from vertex 0 is valid because vertexCount is at least 1 here.
            float3 minBounds = inPositions[0];
            float3 maxBounds = inPositions[0];
            for (int i = 1; i < vertexCount; i++)
            {
                float3 p = inPositions[i];
                minBounds = math.min(minBounds, p);
                maxBounds = math.max(maxBounds, p);
            }

            float3 extents = maxBounds - minBounds;
            // If the largest extent is at most 1e-6, all vertices sit at one point and no grid can
            // be built.
            if (math.cmax(extents) <= 1e-6f)
            {
                return result; // Degenerate mesh
            }

            // 2. Compute total surface area and triangle count
            long totalTris = 0;
            double totalArea = 0;
            int loopCounter = 0;
            for (int s = 0; s < input.subMeshCount; s++)
            {
                int subMeshInputStart = input.subMeshStarts[s];
                int subMeshInputLength = input.subMeshLengths[s];
                // The t + 2 bound skips a trailing partial triangle when a submesh length is not a
                // multiple of 3.
                for (int t = 0; t + 2 < subMeshInputLength; t += 3)
                {
                    // The counter is pre-incremented and shared across submeshes, so the token is
                    // checked once every 262,144 triangles in total.
                    if ((++loopCounter & 0x3ffff) == 0)
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    float3 v0 = inPositions[input.flatTriangles[subMeshInputStart + t]];
                    float3 v1 = inPositions[input.flatTriangles[subMeshInputStart + t + 1]];
                    float3 v2 = inPositions[input.flatTriangles[subMeshInputStart + t + 2]];

                    float3 cross = math.cross(v1 - v0, v2 - v0);
                    totalArea += math.length(cross) * 0.5;
                    totalTris++;
                }
            }

            // A near-zero total area means every triangle is degenerate, which leaves nothing to
            // size the grid from.
            if (totalTris <= targetTriangleBudget || totalArea <= 1e-12)
            {
                return result; // No reduction needed
            }

            // 3. Cluster grid cell size calculation
            // Cluster target: 50% of target triangles, at least 8
            double targetClustersCount = math.max(8, targetTriangleBudget * 0.5);
            // Each cluster should cover about totalArea / targetClustersCount of surface, and side
            // is the edge of a square with that area. For example, a budget of 1000 gives 500
            // clusters. With a total area of 50, that is 0.1 per cluster and a side of about
            // 0.316, so an extent of 2 along x gives ceil(6.32) = 7 cells.
            double effectiveArea = totalArea / targetClustersCount;
            double side = math.sqrt(effectiveArea);
            if (side <= 1e-9)
            {
                return result;
            }

            // Each axis gets between 1 and 1024 cells, so there are at most 2^30 cells and every
            // cell key fits in a long.
            int gridSizeX = math.clamp((int)math.ceil(extents.x / side), 1, 1024);
            int gridSizeY = math.clamp((int)math.ceil(extents.y / side), 1, 1024);
            int gridSizeZ = math.clamp((int)math.ceil(extents.z / side), 1, 1024);

            // A flat axis gets a zero inverse size, which places every vertex in cell 0 on that
            // axis instead of dividing by zero.
            float3 invCellSize = new float3(
                extents.x > 1e-9f ? gridSizeX / extents.x : 0f,
                extents.y > 1e-9f ? gridSizeY / extents.y : 0f,
                extents.z > 1e-9f ? gridSizeZ / extents.z : 0f);

            // An attribute is carried through only when the snapshot flags it and its array was
            // actually created.
            bool hasNormals = input.hasNormals && input.normals.IsCreated;
            bool hasUv0 = input.hasUv0 && input.uv0.IsCreated;
            bool hasColors = input.hasColors && input.colors.IsCreated;

            NativeHashMap<long, int> clusterHandleMap = default;
            NativeArray<int> vertexToClusterMap = default;
            NativeList<float3> clusterPositionsSum = default;
            NativeList<float3> clusterNormalsSum = default;
            NativeList<float2> clusterUvsSum = default;
            NativeList<float4> clusterColorsSum = default;
            NativeList<int> clusterMemberCount = default;

            try
            {
                int initialCapacity = math.min(vertexCount, (int)targetClustersCount * 2 + 16);
                clusterHandleMap = new NativeHashMap<long, int>(initialCapacity, allocator);
                vertexToClusterMap = new NativeArray<int>(vertexCount, allocator);
                clusterPositionsSum = new NativeList<float3>(16, allocator);
                if (hasNormals)
                    clusterNormalsSum = new NativeList<float3>(16, allocator);
                if (hasUv0)
                    clusterUvsSum = new NativeList<float2>(16, allocator);
                if (hasColors)
                    clusterColorsSum = new NativeList<float4>(16, allocator);
                clusterMemberCount = new NativeList<int>(16, allocator);

                // 4. Aggregate vertices into grid cells
                for (int v = 0; v < vertexCount; v++)
                {
                    // Checks the token at vertex 0 and then every 65,536 vertices.
                    if ((v & 0xffff) == 0)
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    float3 vertexPosition = inPositions[v];
                    // The clamp catches vertices on the max bound, which land exactly on gridSize.
                    // With an extent of 2 and 7 cells, x at the max gives 2 * 3.5 = 7, which is
                    // clamped to 6.
                    int cx = math.clamp((int)((vertexPosition.x - minBounds.x) * invCellSize.x), 0, gridSizeX - 1);
                    int cy = math.clamp((int)((vertexPosition.y - minBounds.y) * invCellSize.y), 0, gridSizeY - 1);
                    int cz = math.clamp((int)((vertexPosition.z - minBounds.z) * invCellSize.z), 0, gridSizeZ - 1);

                    // Row-major cell key: with 7 by 5 cells in x and y, cell (3, 2, 1) maps to 3 +
                    // 2*7 + 1*7*5 = 52.
                    long cellKey = cx + (long)cy * gridSizeX + (long)cz * gridSizeX * gridSizeY;

                    bool isNewCluster = !clusterHandleMap.TryGetValue(cellKey, out int clusterIndex);
                    if (isNewCluster)
                    {
                        // A new cluster takes the next list index. Cluster indices are therefore
                        // dense and in first-seen vertex order, and every sum list shares that
                        // indexing.
                        clusterIndex = clusterPositionsSum.Length;
                        clusterHandleMap.Add(cellKey, clusterIndex);
                        clusterPositionsSum.Add(vertexPosition);
                        if (hasNormals)
                        {
                            float3 vertexNormal = input.normals[v];
                            clusterNormalsSum.Add(vertexNormal);
                        }
                        if (hasUv0)
                        {
                            float2 vertexUv = input.uv0[v];
                            clusterUvsSum.Add(vertexUv);
                        }
                        if (hasColors)
                        {
                            float4 vertexColor = input.colors[v];
                            clusterColorsSum.Add(vertexColor);
                        }
                        clusterMemberCount.Add(1);
                    }
                    else
                    {
                        clusterPositionsSum[clusterIndex] += vertexPosition;
                        if (hasNormals)
                        {
                            clusterNormalsSum[clusterIndex] += input.normals[v];
                        }
                        if (hasUv0)
                        {
                            clusterUvsSum[clusterIndex] += input.uv0[v];
                        }
                        if (hasColors)
                        {
                            clusterColorsSum[clusterIndex] += input.colors[v];
                        }
                        clusterMemberCount[clusterIndex] += 1;
                    }

                    // This per-vertex cluster index is what remaps the triangles in step 6.
                    vertexToClusterMap[v] = clusterIndex;
                }

                int collapsedVertexCount = clusterPositionsSum.Length;
                // Equal counts mean every vertex got its own cell, so nothing is reduced and the
                // mesh is left unchanged.
                if (collapsedVertexCount >= vertexCount)
                {
                    return result; // No actual vertex reduction occurred, skip write-back
                }

                // 5. Average position and normals
                result.positions = new NativeList<float3>(collapsedVertexCount, allocator);
                if (hasNormals)
                    result.normals = new NativeList<float3>(collapsedVertexCount, allocator);
                if (hasUv0)
                    result.uvs = new NativeList<float2>(collapsedVertexCount, allocator);
                if (hasColors)
                    result.colors = new NativeList<float4>(collapsedVertexCount, allocator);

                for (int c = 0; c < collapsedVertexCount; c++)
                {
                    float invCount = 1.0f / clusterMemberCount[c];
                    result.positions.Add(clusterPositionsSum[c] * invCount);

                    if (hasNormals)
                    {
                        float3 avgNormal = clusterNormalsSum[c];
                        // Normals are normalized rather than divided by the count. If they cancel
                        // out to near-zero length, the up vector (0, 1, 0) is used instead.
                        result.normals.Add(math.lengthsq(avgNormal) > 1e-12f ? math.normalize(avgNormal) : new float3(0, 1, 0));
                    }
                    if (hasUv0)
                    {
                        result.uvs.Add(clusterUvsSum[c] * invCount);
                    }
                    if (hasColors)
                    {
                        result.colors.Add(clusterColorsSum[c] * invCount);
                    }
                }

                // 6. Assemble triangles (skip degenerate triangles where two/three corners map to same cluster)
                result.subMeshStarts = new NativeArray<int>(input.subMeshCount, allocator);
                result.subMeshLengths = new NativeArray<int>(input.subMeshCount, allocator);
                // The capacity is the input triangle count; the list grows if it needs more room.
                result.flatTriangles = new NativeList<int>(math.max(8, (int)totalTris), allocator);

                int outTriOffset = 0;
                for (int s = 0; s < input.subMeshCount; s++)
                {
                    result.subMeshStarts[s] = outTriOffset;
                    int inputSubMeshStart = input.subMeshStarts[s];
                    int inputSubMeshLength = input.subMeshLengths[s];
                    int subMeshOutTriCount = 0;

                    for (int t = 0; t + 2 < inputSubMeshLength; t += 3)
                    {
                        // Because t steps by 3, this check fires at t = 0 and then every 262,144
                        // triangles within the submesh.
                        if ((t & 0x3ffff) == 0)
                        {
                            ct.ThrowIfCancellationRequested();
                        }

                        int c0 = vertexToClusterMap[input.flatTriangles[inputSubMeshStart + t]];
                        int c1 = vertexToClusterMap[input.flatTriangles[inputSubMeshStart + t + 1]];
                        int c2 = vertexToClusterMap[input.flatTriangles[inputSubMeshStart + t + 2]];

                        // A triangle survives only if its three corners fall in three different
                        // clusters. Corners mapped to clusters 4, 4 and 9 would collapse it to a
                        // line, so it is dropped.
                        if (c0 != c1 && c1 != c2 && c2 != c0)
                        {
                            result.flatTriangles.Add(c0);
                            result.flatTriangles.Add(c1);
                            result.flatTriangles.Add(c2);
                            subMeshOutTriCount += 3;
                        }
                    }

                    result.subMeshLengths[s] = subMeshOutTriCount;
                    outTriOffset += subMeshOutTriCount;
                }

                result.hasNormals = hasNormals;
                result.hasColors = hasColors;
                result.hasUv0 = hasUv0;
                result.reduced = true;
                return result;
            }
            catch
            {
                // On failure, including cancellation, any output containers already allocated are
                // released before the exception propagates, so the caller never holds half-built
                // buffers.
                result.Dispose();
                throw;
            }
            finally
            {
                // Scratch buffers are released on every path; the IsCreated checks skip attribute
                // sums that were never allocated.
                if (clusterHandleMap.IsCreated)
                    clusterHandleMap.Dispose();
                if (vertexToClusterMap.IsCreated)
                    vertexToClusterMap.Dispose();
                if (clusterPositionsSum.IsCreated)
                    clusterPositionsSum.Dispose();
                if (clusterNormalsSum.IsCreated)
                    clusterNormalsSum.Dispose();
                if (clusterUvsSum.IsCreated)
                    clusterUvsSum.Dispose();
                if (clusterColorsSum.IsCreated)
                    clusterColorsSum.Dispose();
                if (clusterMemberCount.IsCreated)
                    clusterMemberCount.Dispose();
            }
        }

        private static void WriteBack(Mesh mesh, ClusterResultNative result)
        {
            // Clearing first drops the old vertex data and indices, so the smaller vertex arrays
            // set next cannot conflict with existing triangles.
            mesh.Clear();

            int outVertexCount = result.positions.IsCreated ? result.positions.Length : 0;
            // 16-bit indices can address only vertices 0 to 65535, so larger outputs switch to
            // 32-bit indices.
            mesh.indexFormat = outVertexCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            if (outVertexCount > 0)
            {
                // Reinterpret relies on float3 and Vector3 sharing a three-float layout; the same
                // holds for float2, float4 and Color below.
                mesh.SetVertices(result.positions.AsArray().Reinterpret<Vector3>());
            }

            if (result.hasNormals && result.normals.IsCreated)
            {
                mesh.SetNormals(result.normals.AsArray().Reinterpret<Vector3>());
            }
            if (result.hasUv0 && result.uvs.IsCreated)
            {
                mesh.SetUVs(0, result.uvs.AsArray().Reinterpret<Vector2>());
            }
            if (result.hasColors && result.colors.IsCreated)
            {
                mesh.SetColors(result.colors.AsArray().Reinterpret<Color>());
            }

            int outSubMeshCount = result.subMeshLengths.IsCreated ? result.subMeshLengths.Length : 0;
            mesh.subMeshCount = outSubMeshCount;
            if (result.flatTriangles.IsCreated)
            {
                NativeArray<int> outTri = result.flatTriangles.AsArray();
                for (int s = 0; s < outSubMeshCount; s++)
                {
                    int start = result.subMeshStarts[s];
                    int len = result.subMeshLengths[s];
                    // Each submesh reads its own range of the shared index array. Bounds
                    // calculation is skipped in each call and done once afterwards.
                    mesh.SetIndices(outTri, start, len, MeshTopology.Triangles, s, false, 0);
                }
            }

            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Owns every output buffer of BuildClusters. Dispose works on a default or partly filled
        /// instance because each container is checked with IsCreated.
        /// </summary>
        private struct ClusterResultNative : IDisposable
        {
            public NativeList<float3> positions;
            public NativeList<float3> normals;
            public NativeList<float2> uvs;
            public NativeList<float4> colors;
            public NativeList<int> flatTriangles;
            public NativeArray<int> subMeshStarts;
            public NativeArray<int> subMeshLengths;
            public bool hasNormals;
            public bool hasColors;
            public bool hasUv0;
            public bool reduced;

            public void Dispose()
            {
                if (positions.IsCreated)
                    positions.Dispose();
                if (normals.IsCreated)
                    normals.Dispose();
                if (uvs.IsCreated)
                    uvs.Dispose();
                if (colors.IsCreated)
                    colors.Dispose();
                if (flatTriangles.IsCreated)
                    flatTriangles.Dispose();
                if (subMeshStarts.IsCreated)
                    subMeshStarts.Dispose();
                if (subMeshLengths.IsCreated)
                    subMeshLengths.Dispose();
            }
        }
    }
}
