/*
 * Holds the output buffers of a simplification run and writes them into a Unity Mesh.
 * RuntimeSimplifyResult follows the snapshot layout with growable lists: positions, optional
 * normals, colors and UV0, one flat index list, and per-submesh start and length arrays.
 * WriteToMesh clears the mesh and chooses 16- or 32-bit indices from the vertex count. It then
 * applies each optional attribute only when it is flagged and its length matches the positions,
 * and slices the flat indices into submeshes. BuildMesh does the same for a new named mesh, and
 * the result itself is not disposed there.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Jobs;
using Unity.Burst;
using UnityEngine;
using UnityEngine.Rendering;

namespace MantisLODNativeRuntime {
    internal struct RuntimeSimplifyResult : IDisposable {
        public NativeList<float3> positions;
        public NativeList<float3> normals;
        public NativeList<float4> colors;
        public NativeList<float2> uv0;
        public NativeList<int> flatTriangles;
        public NativeArray<int> subMeshStarts;
        public NativeArray<int> subMeshLengths;
        public bool hasNormals;
        public bool hasColors;
        public bool hasUv0;
        public bool valid;

        public void Dispose() {
            if (positions.IsCreated) { positions.Dispose(); }
            if (normals.IsCreated) { normals.Dispose(); }
            if (colors.IsCreated) { colors.Dispose(); }
            if (uv0.IsCreated) { uv0.Dispose(); }
            if (flatTriangles.IsCreated) { flatTriangles.Dispose(); }
            if (subMeshStarts.IsCreated) { subMeshStarts.Dispose(); }
            if (subMeshLengths.IsCreated) { subMeshLengths.Dispose(); }
        }
    }

    internal static class MeshWriteBackUtility {
        public static Mesh BuildMesh(string meshName, RuntimeSimplifySettings settings, RuntimeSimplifyResult result) {
            var mesh = new Mesh {
                name = meshName
            };

            WriteToMesh(mesh, settings, result);
            return mesh;
        }

        public static void WriteToMesh(Mesh mesh, RuntimeSimplifySettings settings, RuntimeSimplifyResult result) {
            // keepVertexLayout keeps the mesh's existing attribute layout while dropping its data.
            mesh.Clear(keepVertexLayout: true);

            int vertexCount = result.positions.IsCreated ? result.positions.Length : 0;
            // 16-bit indices can address at most 65535, so 70000 vertices switch to UInt32. This
            // is set before SetIndices so that large indices fit.
            mesh.indexFormat = vertexCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;

            if (vertexCount > 0) {
                mesh.SetVertices(result.positions.AsArray().Reinterpret<Vector3>());
            }

            // A flagged attribute whose length differs from the vertex count is skipped rather
            // than applied. This flag also decides later whether normals are recalculated.
            bool hasNormalsToApply = result.hasNormals && result.normals.IsCreated && result.normals.Length == vertexCount;
            if (hasNormalsToApply) {
                mesh.SetNormals(result.normals.AsArray().Reinterpret<Vector3>());
            }

            if (result.hasColors && result.colors.IsCreated && result.colors.Length == vertexCount) {
                mesh.SetColors(result.colors.AsArray().Reinterpret<Color>());
            }

            if (result.hasUv0 && result.uv0.IsCreated && result.uv0.Length == vertexCount) {
                mesh.SetUVs(0, result.uv0.AsArray().Reinterpret<Vector2>());
            }

            // The submesh count comes from the lengths array, and each entry is paired with the
            // start at the same position.
            int submeshCount = result.subMeshLengths.IsCreated ? result.subMeshLengths.Length : 0;
            mesh.subMeshCount = submeshCount;

            if (result.flatTriangles.IsCreated) {
                var flat = result.flatTriangles.AsArray();
                for (int submesh = 0; submesh < submeshCount; submesh++) {
                    int start = result.subMeshStarts[submesh];
                    int length = result.subMeshLengths[submesh];
                    // Bounds are skipped per submesh because they are computed once at the end.
                    mesh.SetIndices(flat, start, length, MeshTopology.Triangles, submesh, calculateBounds: false);
                }
            }

            // Normals are rebuilt from the geometry only when none were applied and the settings
            // ask for it.
            if (!hasNormalsToApply && settings.recalculateNormalsIfMissing) {
                mesh.RecalculateNormals();
            }

            // Bounds are recalculated last, after all vertices and indices are in place.
            mesh.RecalculateBounds();
        }
    }
}
