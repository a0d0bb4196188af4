/*
 * Runs mesh simplification off the main thread and hands the results back as Unity meshes. Each
 * entry point first skips work when quality is at or above 0.9999. It then captures a
 * MeshReadSnapshot of the mesh on the main thread and runs NativeRuntimeSimplifier on a
 * thread-pool worker. Finally it returns to the main thread to build a new mesh or overwrite the
 * target through MeshWriteBackUtility. Snapshots and native results are allocated with
 * Allocator.Persistent because they outlive a frame across the awaits, and finally blocks dispose
 * them on success, failure and cancellation alike.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Mathematics;
using Cysharp.Threading.Tasks;
using Unity.Collections;
using MantisLODNativeRuntime;

namespace MantisLODNativeRuntime
{
    /// <summary>
    /// Public entry point to the MantisLOD runtime simplifier.
    ///
    /// All entry points are UniTask-based and offload the math to a thread-pool worker so the
    /// main thread never blocks during LOD generation. Mesh snapshotting and result write-back
    /// run on the main thread (Unity mesh API contract).
    /// </summary>
    public static class MantisLodRuntime
    {
        // ---------------------------------------------------------------
        // Single-target: returns a NEW mesh, leaves source untouched.
        // ---------------------------------------------------------------
        public static async UniTask<Mesh> SimplifyMeshAsync(Mesh sourceMesh,
            RuntimeSimplifySettings settings, CancellationToken cancellationToken = default)
        {
            if (sourceMesh == null) throw new ArgumentNullException(nameof(sourceMesh));
            // A quality of 0.9999 or more counts as no simplification, so the caller still gets an
            // independent copy via Instantiate rather than the source itself.
            if (settings.quality >= 0.9999f) return UnityEngine.Object.Instantiate(sourceMesh);

            MeshReadSnapshot snapshot = default;
            RuntimeSimplifyResult result = default;
            try
            {
                // Capture reads the Unity mesh API, so the method switches to the main thread
                // first in case it was awaited from elsewhere.
                await UniTask.SwitchToMainThread(cancellationToken);
                snapshot = MeshReadSnapshot.Capture(sourceMesh, Allocator.Persistent);

                // The lambda checks the token before starting, so a cancellation that arrives
                // while waiting for a worker skips the simplification entirely.
                result = await UniTask.RunOnThreadPool(
                    () => { cancellationToken.ThrowIfCancellationRequested(); return NativeRuntimeSimplifier.Simplify(snapshot, settings, Allocator.Persistent, cancellationToken); },
                    cancellationToken: cancellationToken);

                // BuildMesh creates a Unity Mesh, which has to happen back on the main thread.
                await UniTask.SwitchToMainThread(cancellationToken);
                return MeshWriteBackUtility.BuildMesh(sourceMesh.name + "_Simplified", settings, result);
            }
            finally
            {
                // Result is disposed before snapshot, and both run even when an await throws
                // OperationCanceledException.
                result.Dispose();
                snapshot.Dispose();
            }
        }

        // ---------------------------------------------------------------
        // In-place: writes results back into targetMesh (preserves asset reference).
        // ---------------------------------------------------------------
        public static async UniTask ApplySimplificationToMeshAsync(Mesh targetMesh,
            RuntimeSimplifySettings settings, CancellationToken cancellationToken = default)
        {
            if (targetMesh == null) return;
            // Unlike SimplifyMeshAsync, a near-1 quality or a null target is a silent no-op here,
            // with no exception and no copy.
            if (settings.quality >= 0.9999f) return;

            MeshReadSnapshot snapshot = default;
            RuntimeSimplifyResult result = default;
            try
            {
                await UniTask.SwitchToMainThread(cancellationToken);
                snapshot = MeshReadSnapshot.Capture(targetMesh, Allocator.Persistent);

                result = await UniTask.RunOnThreadPool(
                    () => { cancellationToken.ThrowIfCancellationRequested(); return NativeRuntimeSimplifier.Simplify(snapshot, settings, Allocator.Persistent, cancellationToken); },
                    cancellationToken: cancellationToken);

                await UniTask.SwitchToMainThread(cancellationToken);
                // This second check means a cancellation requested during the switch back leaves
                // targetMesh unmodified.
                cancellationToken.ThrowIfCancellationRequested();
                MeshWriteBackUtility.WriteToMesh(targetMesh, settings, result);
            }
            finally
            {
                result.Dispose();
                snapshot.Dispose();
            }
        }

        /// <summary>
        /// Multi-LOD generation from a single mesh — the mesh data is read once, then each
        /// quality level is simplified from it.
        /// Returned meshes follow the input <paramref name="qualities"/> order.
        /// Qualities at or above ~1.0 are not simplified (the source mesh itself is returned for
        /// that slot — callers must not mutate it).
        /// </summary>
        public static async UniTask<Mesh[]> SimplifyMeshToLevelsAsync(Mesh sourceMesh,
            RuntimeSimplifySettings settings, float[] qualities,
            CancellationToken cancellationToken = default)
        {
            if (sourceMesh == null) throw new ArgumentNullException(nameof(sourceMesh));
            if (qualities == null || qualities.Length == 0) return Array.Empty<Mesh>();

            var results = new Mesh[qualities.Length];

            // The qualities are split into slots to simplify and slots that reuse the source. For
            // example, {1.0, 0.5, 0.25} gives simplifyIndices {1, 2} with results[0] = sourceMesh,
            // and subQualities {0.5, 0.25}.
            var simplifyIndices = new List<int>(qualities.Length);
            for (int i = 0; i < qualities.Length; ++i)
            {
                if (qualities[i] < 0.9999f) simplifyIndices.Add(i);
                else results[i] = sourceMesh;
            }
            // When every quality is near 1, no snapshot is taken and the array holds only the
            // source mesh.
            if (simplifyIndices.Count == 0) return results;

            MeshReadSnapshot snapshot = default;
            RuntimeSimplifyResult[] nativeResults = null;
            try
            {
                await UniTask.SwitchToMainThread(cancellationToken);
                snapshot = MeshReadSnapshot.Capture(sourceMesh, Allocator.Persistent);
                // The worker lambda reads this copy of the snapshot struct, while the snapshot
                // variable remains the one disposed in finally.
                var capturedSnapshot = snapshot;

                var subQualities = new float[simplifyIndices.Count];
                for (int i = 0; i < simplifyIndices.Count; ++i) subQualities[i] = qualities[simplifyIndices[i]];

                nativeResults = await UniTask.RunOnThreadPool(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The outputs array is filled in place by SimplifyToLevels, in subQualities
                    // order.
                    var outputs = new RuntimeSimplifyResult[subQualities.Length];
                    try
                    {
                        NativeRuntimeSimplifier.SimplifyToLevels(
                            capturedSnapshot, settings, subQualities, Allocator.Persistent, cancellationToken, outputs);
                    }
                    catch
                    {
                        // On failure every slot is disposed, filled or still default, because
                        // nativeResults is never assigned and the outer finally could not reach
                        // them.
                        for (int i = 0; i < outputs.Length; ++i) outputs[i].Dispose();
                        throw;
                    }
                    return outputs;
                }, cancellationToken: cancellationToken);

                await UniTask.SwitchToMainThread(cancellationToken);
                try
                {
                    for (int i = 0; i < simplifyIndices.Count; ++i)
                    {
                        // Index i in nativeResults corresponds to simplifyIndices[i], which maps
                        // the result back to the caller's original quality slot.
                        int original = simplifyIndices[i];
                        results[original] = MeshWriteBackUtility.BuildMesh(
                            sourceMesh.name + "_Simplified", settings, nativeResults[i]);
                    }
                }
                catch
                {
                    // Destroy any meshes built before the failure so callers don't leak them.
                    for (int i = 0; i < results.Length; ++i)
                    {
                        // Slots holding sourceMesh belong to the caller and are left alone. Only
                        // meshes built here are destroyed, and their slots are cleared before
                        // rethrowing.
                        if (results[i] != null && !ReferenceEquals(results[i], sourceMesh))
                        {
                            UnityEngine.Object.Destroy(results[i]);
                            results[i] = null;
                        }
                    }
                    throw;
                }
                return results;
            }
            finally
            {
                // The native results are freed once mesh building finishes or fails. nativeResults
                // is null if the worker threw, and in that case its own catch has already disposed
                // them.
                if (nativeResults != null)
                    for (int i = 0; i < nativeResults.Length; ++i) nativeResults[i].Dispose();
                snapshot.Dispose();
            }
        }
    }
}
