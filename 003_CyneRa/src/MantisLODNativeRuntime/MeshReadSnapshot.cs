/*
 * Copies a Unity mesh's vertex attributes and triangle indices into native arrays, so that later
 * work can read them without going back to the Mesh object. Capture sizes the position array and
 * the per-submesh arrays up front. It allocates normals, colors and UV0 only when the mesh reports
 * that attribute, then fills everything from a read-only mesh data view. Indices from every
 * submesh are packed back to back into one flat array, and each submesh's start offset and length
 * are recorded. The caller owns the snapshot and must call Dispose.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace MantisLODNativeRuntime {
    public struct MeshReadSnapshot : IDisposable {
        public NativeArray<float3> positions;
        public NativeArray<float3> normals;
        public NativeArray<float4> colors;
        public NativeArray<float2> uv0;
        public NativeArray<int> flatTriangles;
        public NativeArray<int> subMeshStarts;
        public NativeArray<int> subMeshLengths;
        /// <summary>
        /// vertexCount and indexFormat copy the source mesh's values, but flatTriangles stores
        /// every index as int whatever the source format.
        /// </summary>
        public int vertexCount;
        public int subMeshCount;
        public IndexFormat indexFormat;
        public bool hasNormals;
        public bool hasColors;
        public bool hasUv0;

        /// <summary>
        /// Each array is checked with IsCreated, so this works on a snapshot whose optional arrays
        /// were never allocated and on one left half-filled by a failed Capture.
        /// </summary>
        public void Dispose() {
            if (positions.IsCreated) { positions.Dispose(); }
            if (normals.IsCreated) { normals.Dispose(); }
            if (colors.IsCreated) { colors.Dispose(); }
            if (uv0.IsCreated) { uv0.Dispose(); }
            if (flatTriangles.IsCreated) { flatTriangles.Dispose(); }
            if (subMeshStarts.IsCreated) { subMeshStarts.Dispose(); }
            if (subMeshLengths.IsCreated) { subMeshLengths.Dispose(); }
        }

        public static MeshReadSnapshot Capture(Mesh mesh, Allocator allocator) {
            var snapshot = new MeshReadSnapshot {
                vertexCount = mesh.vertexCount,
                subMeshCount = mesh.subMeshCount,
                indexFormat = mesh.indexFormat,
                positions = new NativeArray<float3>(mesh.vertexCount, allocator, NativeArrayOptions.UninitializedMemory),
                hasNormals = mesh.HasVertexAttribute(VertexAttribute.Normal),
                hasColors = mesh.HasVertexAttribute(VertexAttribute.Color),
                hasUv0 = mesh.HasVertexAttribute(VertexAttribute.TexCoord0),
                subMeshStarts = new NativeArray<int>(mesh.subMeshCount, allocator, NativeArrayOptions.UninitializedMemory),
                subMeshLengths = new NativeArray<int>(mesh.subMeshCount, allocator, NativeArrayOptions.UninitializedMemory)
            };

            // If any read throws, the partly filled snapshot is disposed before rethrowing, so the
            // arrays already allocated are not leaked.
            try {
                // The using block releases the read-only mesh data once copying ends; the snapshot
                // keeps its own copies.
                using (var meshDataArray = Mesh.AcquireReadOnlyMeshData(mesh)) {
                    Mesh.MeshData meshData = meshDataArray[0];
                    // Reinterpret lets GetVertices write Vector3 values straight into the float3
                    // buffer, since both are three floats of the same size.
                    meshData.GetVertices(snapshot.positions.Reinterpret<Vector3>());

                    if (snapshot.hasNormals) {
                        snapshot.normals = new NativeArray<float3>(mesh.vertexCount, allocator, NativeArrayOptions.UninitializedMemory);
                        meshData.GetNormals(snapshot.normals.Reinterpret<Vector3>());
                    }

                    if (snapshot.hasColors) {
                        snapshot.colors = new NativeArray<float4>(mesh.vertexCount, allocator, NativeArrayOptions.UninitializedMemory);
                        meshData.GetColors(snapshot.colors.Reinterpret<Color>());
                    }

                    if (snapshot.hasUv0) {
                        snapshot.uv0 = new NativeArray<float2>(mesh.vertexCount, allocator, NativeArrayOptions.UninitializedMemory);
                        meshData.GetUVs(0, snapshot.uv0.Reinterpret<Vector2>());
                    }

                    // The first pass only sums index counts to size the flat array; for example,
                    // submeshes with 36 and 12 indices give 48.
                    int flatLength = 0;
                    for (int submesh = 0; submesh < meshData.subMeshCount; submesh++) {
                        flatLength += meshData.GetSubMesh(submesh).indexCount;
                    }
                    snapshot.flatTriangles = new NativeArray<int>(flatLength, allocator, NativeArrayOptions.UninitializedMemory);

                    // The second pass fills that array in order: with counts 36 and 12, the starts
                    // are 0 and 36 and the lengths are 36 and 12.
                    int writeOffset = 0;
                    for (int submesh = 0; submesh < meshData.subMeshCount; submesh++) {
                        int subMeshIndexCount = meshData.GetSubMesh(submesh).indexCount;
                        snapshot.subMeshStarts[submesh] = writeOffset;
                        snapshot.subMeshLengths[submesh] = subMeshIndexCount;

                        // An empty submesh still gets its start and length recorded, but the read
                        // is skipped because it would ask for a zero-length slice.
                        if (subMeshIndexCount > 0) {
                            // applyBaseVertex adds each submesh's base vertex, so every stored
                            // index points straight into the shared vertex arrays.
                            meshData.GetIndices(snapshot.flatTriangles.GetSubArray(writeOffset, subMeshIndexCount), submesh, applyBaseVertex: true);
                        }

                        writeOffset += subMeshIndexCount;
                    }
                }
            } catch {
                snapshot.Dispose();
                throw;
            }

            return snapshot;
        }
    }
}
