/*
 * Runs a bevel as a pipeline from stable edge handles to a new mesh snapshot. The Mesh overloads
 * snapshot the mesh and hand off to the snapshot overloads, which validate inputs, resolve each
 * handle against a half-edge mesh built from the snapshot, keep only the handles that resolve and
 * convert them to source vertex indices. ProcessSnapshotInternal then builds a second half-edge
 * mesh from the same snapshot inside Task.Run, optionally reconstructs quads, maps the pairs onto
 * half-edges, runs BevelOperation and converts the changed mesh back to a snapshot. The apply
 * overloads write a successful snapshot into a separate target mesh after the await.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using GardaZo.Resolution;
using GardaZo.Bevel;

namespace GardaZo.API
{
    /// <summary>
    /// Public API for bevel operations.
    /// Uses <see cref="StableEdgeHandle"/> for robust, topology-independent edge selection.
    /// </summary>
    public static class BevelProcessor
    {
        /// <summary>
        /// Process a Unity Mesh with stable edge handles.
        /// Snapshots the mesh on the calling thread, resolves handles against the
        /// welded topology, runs the bevel operation on a thread-pool
        /// thread. Never touches the live <paramref name="sourceMesh"/>.
        /// </summary>
        public static async Task<BevelResult> ProcessAsync(
            Mesh sourceMesh,
            IReadOnlyCollection<StableEdgeHandle> selectedEdges,
            BevelParams parameters,
            StableEdgeResolveOptions resolveOptions = default,
            CancellationToken cancellationToken = default)
        {
            // Rejected before MeshConverter is touched; error results made here carry zero vertex
            // and triangle counts because nothing has been measured yet.
            if (sourceMesh == null)
                return BevelResult.CreateError("Source mesh is null.");

            MeshDataSnapshot snapshot;
            try
            {
                // Any exception from reading the Unity mesh becomes an error result carrying its
                // message, so callers check Success instead of catching.
                snapshot = MeshConverter.Snapshot(sourceMesh);
            }
            catch (Exception ex)
            {
                return BevelResult.CreateError("Failed to snapshot mesh: " + ex.Message);
            }

            // From here on only the snapshot is used, which is why sourceMesh itself is never
            // written.
            return await ProcessAsync(snapshot, selectedEdges, parameters, resolveOptions, cancellationToken);
        }

        /// <summary>
        /// Process a mesh snapshot with stable edge handles.
        /// Handles are resolved ONCE here into source-index edge pairs; the
        /// worker re-welds the snapshot itself before beveling.
        /// </summary>
        public static async Task<BevelResult> ProcessAsync(
            MeshDataSnapshot snapshot,
            IReadOnlyCollection<StableEdgeHandle> selectedEdges,
            BevelParams parameters,
            StableEdgeResolveOptions resolveOptions = default,
            CancellationToken cancellationToken = default)
        {
            if (snapshot == null)
                return BevelResult.CreateError("Snapshot is null.");
            // Null and empty selections fail fast, before any half-edge mesh is built.
            if (selectedEdges == null || selectedEdges.Count == 0)
                return BevelResult.CreateError("No edges selected.");
            // Amount must be strictly positive and Segments at least one; zero for either returns
            // an error without doing any mesh work.
            if (parameters.Amount <= 0)
                return BevelResult.CreateError("Amount must be positive.");
            if (parameters.Segments < 1)
                return BevelResult.CreateError("Segments must be at least 1.");

            List<EdgePair> positionPairs;
            string error;
            // Exceptions thrown while building the resolution mesh or resolving handles become an
            // error result that still reports the snapshot's counts.
            try
            {
                (positionPairs, error) = ResolveHandlesToEdgePairs(snapshot, selectedEdges, resolveOptions);
            }
            catch (Exception ex)
            {
                return BevelResult.CreateError("Failed to resolve edge handles: " + ex.Message,
                    snapshot.VertexCount, snapshot.TriangleCount);
            }
            // A null list is how ResolveHandlesToEdgePairs signals that not a single handle
            // resolved; error then holds the joined diagnostics.
            if (positionPairs == null)
                return BevelResult.CreateError(error, snapshot.VertexCount, snapshot.TriangleCount);

            // The selection carries source vertex indices, not welded ones, because welded indices
            // belong to the half-edge mesh built during resolution, which is dropped once that
            // method returns.
            return await ProcessSnapshotInternal(
                snapshot, new EdgeSelection(positionPairs), parameters, cancellationToken);
        }

        /// <summary>
        /// Convenience: resolve, process, and apply to a target mesh on the MAIN thread
        /// (Unity Mesh API is not thread-safe). The heavy lifting still runs off-thread;
        /// only the final mesh write happens on the calling thread.
        /// <paramref name="sourceMesh"/> is NEVER modified.
        /// </summary>
        public static async Task<BevelResult> ProcessAndApplyAsync(
            Mesh sourceMesh,
            IReadOnlyCollection<StableEdgeHandle> selectedEdges,
            BevelParams parameters,
            Mesh targetMesh,
            StableEdgeResolveOptions resolveOptions = default,
            CancellationToken cancellationToken = default)
        {
            var result = await ProcessAsync(sourceMesh, selectedEdges, parameters,
                resolveOptions, cancellationToken);
            // Only successful results are written, and a null targetMesh skips the write; the
            // result is returned either way. ApplyToMesh runs in the await continuation, which
            // resumes on the caller's captured context when there is one.
            if (result.Success && targetMesh != null)
                MeshConverter.ApplyToMesh(result.ResultSnapshot, targetMesh);
            return result;
        }

        /// <summary>
        /// Snapshot-based convenience wrapper with mesh apply (main thread only).
        /// </summary>
        public static async Task<BevelResult> ProcessAndApplyAsync(
            MeshDataSnapshot snapshot,
            IReadOnlyCollection<StableEdgeHandle> selectedEdges,
            BevelParams parameters,
            Mesh targetMesh,
            StableEdgeResolveOptions resolveOptions = default,
            CancellationToken cancellationToken = default)
        {
            var result = await ProcessAsync(snapshot, selectedEdges, parameters,
                resolveOptions, cancellationToken);
            // Same rule as the Mesh overload: write only on success and only when a target is
            // given.
            if (result.Success && targetMesh != null)
                MeshConverter.ApplyToMesh(result.ResultSnapshot, targetMesh);
            return result;
        }

        // -------------------------------------------------------------- //
        //  Internal execution — runs BevelOperation off-thread            //
        // -------------------------------------------------------------- //

        private static async Task<BevelResult> ProcessSnapshotInternal(
            MeshDataSnapshot snapshot,
            EdgeSelection selectedEdges,
            BevelParams parameters,
            CancellationToken cancellationToken)
        {
            // Captured up front so every error result from this method, cancellation included,
            // still reports the input's size.
            int origVerts = snapshot.VertexCount;
            int origTris = snapshot.TriangleCount;

            // Check for cancellation before heavy work.
            if (cancellationToken.IsCancellationRequested)
                return BevelResult.CreateError("Operation was cancelled.", origVerts, origTris);

            try
            {
                // The worker hands back everything in one tuple, so no state is shared between the
                // thread-pool delegate and this method. If the token is already cancelled,
                // Task.Run never starts the delegate and the await throws
                // OperationCanceledException, handled below.
                var (resultSnapshot, processTimeMs, bevelFaceCount, offsetsClamped, effectiveOffset, warnings) =
                    await Task.Run(() =>
                    {
                        var sw = System.Diagnostics.Stopwatch.StartNew();

                        // Checked again inside the worker because the token can be cancelled
                        // between scheduling and execution.
                        cancellationToken.ThrowIfCancellationRequested();

                        // A fresh half-edge mesh is built here rather than reusing the one from
                        // handle resolution; this is the one BevelOperation works on.
                        var heMesh = MeshConverter.FromSnapshot(snapshot);

                        // Reconstruction removes some edges; any selected edge that was one of
                        // those removed diagonals is dropped from the selection, and the number
                        // dropped is logged as a warning.
                        if (parameters.ReconstructQuads)
                        {
                            var reconstruction = QuadReconstructor.ReconstructQuads(heMesh, 0.9999f, 0.698132f);
                            if (reconstruction.RemovedEdgeKeys.Count > 0)
                            {
                                int droppedCount = selectedEdges.RemoveReconstructedDiagonals(
                                    reconstruction.RemovedEdgeKeys, heMesh.GetOriginalVertexMapping());
                                if (droppedCount > 0)
                                    BevelDiagnostics.LogQuadReconWarning(droppedCount);
                            }
                        }

                        // If nothing usable is left, the thrown InvalidOperationException surfaces
                        // as a "Processing failed" error result.
                        var halfEdges = selectedEdges.ResolveToHalfEdges(heMesh);
                        if (halfEdges.Count == 0)
                            throw new InvalidOperationException(
                                "No selected edges could be resolved in the mesh after quad reconstruction.");

                        var operation = new BevelOperation();
                        // The result snapshot is read from heMesh after Execute, so the bevel
                        // takes effect by changing heMesh in place; opResult only supplies the
                        // statistics.
                        var opResult = operation.Execute(heMesh, halfEdges, parameters, cancellationToken);
                        var output = MeshConverter.ToSnapshot(heMesh);

                        // Elapsed time covers conversion, quad reconstruction, selection mapping,
                        // the bevel and the conversion back, but not the wait for a pool thread.
                        // Whole milliseconds are cast to float, so the value has no fractional
                        // part.
                        sw.Stop();
                        return (output,
                                (float)sw.ElapsedMilliseconds,
                                opResult.BevelFaceCount,
                                opResult.OffsetsClamped,
                                opResult.EffectiveOffset,
                                opResult.Warnings);
                    }, cancellationToken);

                var result = BevelResult.CreateSuccess(
                    resultSnapshot,
                    origVerts,
                    origTris,
                    processTimeMs,
                    bevelFaceCount,
                    offsetsClamped,
                    effectiveOffset,
                    warnings);
                // Diagnostics are logged only once a success result exists.
                BevelDiagnostics.LogResultMesh(resultSnapshot);
                return result;
            }
            catch (OperationCanceledException)
            {
                // Covers a token cancelled before the delegate starts as well as cancellation
                // thrown from inside the worker or BevelOperation.
                return BevelResult.CreateError("Operation was cancelled.", origVerts, origTris);
            }
            catch (Exception ex)
            {
                // Any other failure, including exceptions from BevelOperation, becomes an error
                // result with the exception message.
                return BevelResult.CreateError("Processing failed: " + ex.Message, origVerts, origTris);
            }
        }

        // -------------------------------------------------------------- //
        //  Handle Resolution Helpers                                      //
        // -------------------------------------------------------------- //

        /// <summary>
        /// Resolve StableEdgeHandles to welded vertex-index EdgePairs.
        /// </summary>
        private static (List<EdgePair> pairs, string error) ResolveHandlesToEdgePairs(
            MeshDataSnapshot snapshot,
            IReadOnlyCollection<StableEdgeHandle> handles,
            StableEdgeResolveOptions options)
        {
            // This half-edge mesh exists only for resolution and is discarded when the method
            // returns.
            var heMesh = MeshConverter.FromSnapshot(snapshot);
            var resolver = new StableEdgeResolver(heMesh, options);

            var pairs = new List<EdgePair>();
            var errors = new List<string>();
            int index = 0;
            foreach (var handle in handles)
            {
                var result = resolver.Resolve(in handle);
                // Any confidence above Unresolved is accepted, Low included; a rejected handle
                // only adds a diagnostic tagged with its position in enumeration order.
                if (result.Confidence == ResolveConfidence.Unresolved)
                {
                    errors.Add($"[handle {index}] {result.Diagnostic}");
                }
                else
                {
                    var verts = heMesh.GetEdgeVertices(result.Edge);
                    pairs.Add(new EdgePair(verts.v0.Index, verts.v1.Index));
                }
                index++;
            }

            // Partial success counts as success: if at least one handle resolves, the diagnostics
            // of the rest are discarded and no error is reported.
            if (pairs.Count == 0)
            {
                // The fallback text is reached only when the handle collection was empty, since
                // every rejected handle adds a diagnostic.
                string errorMessage = errors.Count > 0
                    ? "No StableEdgeHandle could be resolved: " + string.Join("; ", errors)
                    : "No StableEdgeHandle could be resolved: all handles failed to resolve.";
                return (null, errorMessage);
            }

            var sourcePairs = RemapWeldedToSourceIndices(heMesh, pairs);
            return (sourcePairs, null);
        }

        /// <summary>
        /// Translate welded-vertex indices back to source vertex indices using the
        /// mesh's OriginalVertexIndices mapping. First-found source wins on collision.
        /// </summary>
        private static List<EdgePair> RemapWeldedToSourceIndices(HalfEdgeMesh heMesh, List<EdgePair> weldedPairs)
        {
            // The mapping runs from source vertex index to welded vertex, so it is inverted here.
            // Welding can send several source vertices to one welded vertex and only the first one
            // seen is kept: if sources 3 and 7 both weld to vertex 2, the endpoint becomes
            // whichever of 3 or 7 the enumeration reached first.
            var mapping = heMesh.GetOriginalVertexMapping();
            var weldedToSource = new Dictionary<int, int>();
            foreach (var kvp in mapping)
            {
                int weldedIdx = kvp.Value.Index;
                if (!weldedToSource.ContainsKey(weldedIdx))
                    weldedToSource[weldedIdx] = kvp.Key;
            }

            var sourcePairs = new List<EdgePair>(weldedPairs.Count);
            foreach (var p in weldedPairs)
            {
                // Pairs with an endpoint missing from the inverted map are skipped silently, so
                // the returned list can be shorter than the input.
                if (weldedToSource.TryGetValue(p.VertexA, out int sourceA) &&
                    weldedToSource.TryGetValue(p.VertexB, out int sourceB))
                {
                    sourcePairs.Add(new EdgePair(sourceA, sourceB));
                }
            }
            return sourcePairs;
        }
    }
}
