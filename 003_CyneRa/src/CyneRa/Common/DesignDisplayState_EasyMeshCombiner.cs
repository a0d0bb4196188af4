/*
 * Merges every renderable mesh under the design root into one GameObject with one submesh per
 * distinct material, then optionally simplifies the result before handing it on. Enter picks one
 * of two coroutine paths: a CombineMeshes-based path that keeps all vertex attributes, or a Burst
 * job path that writes only positions and indices and is used only when UVs and colours would be
 * stripped anyway. Both paths validate targets into the shared _validGameObjects list, move the
 * target roots to the world origin, group submeshes by deduplicated material, build the final
 * mesh, run the shared simplifier, and restore the roots. Completion is reported through an
 * onComplete callback that raises the state machine events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using Custom.Editor;
using CyneRa.Legacy;
using MantisLODNativeRuntime;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.Common
{
    public class DesignDisplayState_EasyMeshCombiner : DesignDisplayState_Base
    {
        #region Protected Datas
        /// <summary>
        /// Pairs a GameObject with the MeshFilter and MeshRenderer that passed validation, so later
        /// passes need no further GetComponent calls.
        /// </summary>
        protected class GameObjectWithMesh
        {
            public GameObject gameObject;
            public MeshFilter meshFilter;
            public MeshRenderer meshRenderer;

            public GameObjectWithMesh(GameObject gameObject, MeshFilter meshFilter, MeshRenderer meshRenderer)
            {
                this.gameObject = gameObject;
                this.meshFilter = meshFilter;
                this.meshRenderer = meshRenderer;
            }
        }

        /// <summary>
        /// One source submesh that will be appended into the combined submesh of its material.
        /// </summary>
        protected class SubMeshToCombine
        {
            /// <summary>
            /// Position of the owning object in the validated list; the job path uses it to index
            /// vertexStarts and the acquired read-only mesh data.
            /// </summary>
            public int          goIndex;
            public Transform    transform;
            public MeshFilter   meshFilter;
            public MeshRenderer meshRenderer;
            public int          subMeshIndex;

            public SubMeshToCombine(int goIndex, Transform transform, MeshFilter meshFilter, MeshRenderer meshRenderer, int subMeshIndex)
            {
                this.goIndex       = goIndex;
                this.transform     = transform;
                this.meshFilter    = meshFilter;
                this.meshRenderer  = meshRenderer;
                this.subMeshIndex  = subMeshIndex;
            }
        }

        /// <summary>
        /// Runs once per source mesh: copies its positions into the shared destination vertex
        /// buffer at that mesh's vertexStarts offset, transformed into world space by the matching
        /// objectToWorld matrix.
        /// </summary>
        [BurstCompile]
        protected struct TransformVerticesJob : IJobParallelFor
        {
            [ReadOnly] public Mesh.MeshDataArray          sourceMeshData;
            [ReadOnly] public NativeArray<int>            vertexStarts;
            [ReadOnly] public NativeArray<float4x4>       objectToWorld;
            /// <summary>
            /// Every mesh writes its own disjoint slice [vertexStart, vertexStart + vertexCount),
            /// so the parallel writes into this single buffer do not overlap.
            /// </summary>
            [NativeDisableContainerSafetyRestriction] public Mesh.MeshData destMeshData;

            public void Execute(int index)
            {
                Mesh.MeshData sourceMesh = sourceMeshData[index];
                int           vertexCount = sourceMesh.vertexCount;

                // A mesh with no vertices reserves a zero-length slice, so skipping it leaves the
                // buffer layout intact.
                if(vertexCount <= 0) return;

                int               vertexStart = vertexStarts[index];
                // GetVertices converts whatever position format the source uses into Vector3; the
                // temp buffer is released at the end of Execute.
                NativeArray<Vector3> sourceVerts = new NativeArray<Vector3>(vertexCount, Allocator.Temp);

                // Read the source positions as Vector3.
                sourceMesh.GetVertices(sourceVerts);

                NativeArray<Vector3> destVerts  = destMeshData.GetVertexData<Vector3>();
                float4x4              objWorld  = objectToWorld[index];

                for(int v = 0; v < vertexCount; v++)
                {
                    Vector3 localPos = sourceVerts[v];
                    // w is 1, so the translation column is applied; the result's xyz is stored
                    // as-is without a divide by w.
                    float4  pW       = math.mul(objWorld, new float4(localPos, 1f));

                    destVerts[vertexStart + v] = (Vector3)pW.xyz;
                }

                sourceVerts.Dispose();
            }
        }

        /// <summary>
        /// Runs once per SubmeshCopyDesc and is scheduled to wait for the vertex job. It rebases
        /// each local index by the owning mesh's vertex offset and writes it to the destination
        /// index buffer at dstIndexStart.
        /// </summary>
        [BurstCompile]
        protected struct CopySubmeshIndicesJob : IJobParallelFor
        {
            [ReadOnly] public Mesh.MeshDataArray                sourceMeshData;
            [ReadOnly] public NativeArray<int>                  vertexStarts;
            [ReadOnly] public NativeArray<SubmeshCopyDesc>      submeshDescs;
            /// <summary>
            /// Each descriptor owns the range [dstIndexStart, dstIndexStart + indexCount), and the
            /// ranges are laid out back to back, so the parallel writes stay disjoint.
            /// </summary>
            [NativeDisableContainerSafetyRestriction] public Mesh.MeshData destMeshData;

            public void Execute(int index)
            {
                SubmeshCopyDesc desc       = submeshDescs[index];
                Mesh.MeshData sourceMesh   = sourceMeshData[desc.goIndex];
                SubMeshDescriptor subMeshDesc = sourceMesh.GetSubMesh(desc.subMeshIndex);
                int              indexCount = subMeshDesc.indexCount;

                // Empty submeshes still received a dstIndexStart, but they contribute zero indices
                // to the running total, so the next descriptor starts at the same place.
                if(indexCount <= 0) return;

                // This is the same offset used by TransformVerticesJob, so rebased indices point
                // at the vertices that job wrote for this mesh.
                int vertexStart    = vertexStarts[desc.goIndex];
                int sourceIndexStart = subMeshDesc.indexStart;

                // Output is always 32-bit, regardless of the source indexFormat.
                NativeArray<int> outIndices = destMeshData.GetIndexData<int>();

                // GetIndexData reads the raw buffer as the declared IndexFormat type - do not cast between types.
                if(sourceMesh.indexFormat == IndexFormat.UInt16)
                {
                    NativeArray<ushort> inIndices = sourceMesh.GetIndexData<ushort>();

                    for(int i = 0; i < indexCount; i++)
                    {
                        int localIndex = inIndices[sourceIndexStart + i];
                        // Example: if the first mesh has 4 vertices and the second has 6, the
                        // second mesh has vertexStart 4, so its local index 2 becomes 6 in the
                        // merged buffer.
                        outIndices[desc.dstIndexStart + i] = vertexStart + localIndex;
                    }
                }
                else
                {
                    NativeArray<int> inIndices = sourceMesh.GetIndexData<int>();

                    for(int i = 0; i < indexCount; i++)
                    {
                        int localIndex = inIndices[sourceIndexStart + i];
                        outIndices[desc.dstIndexStart + i] = vertexStart + localIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Plain blittable data for one submesh copy, built on the main thread and copied into a
        /// NativeArray for CopySubmeshIndicesJob.
        /// </summary>
        protected struct SubmeshCopyDesc
        {
            public int goIndex;
            public int subMeshIndex;
            /// <summary>
            /// Offset in the destination index buffer; it is the running sum of the index counts of
            /// all earlier descriptors across materialOrder.
            /// </summary>
            public int dstIndexStart;
        }

        /// <summary>
        /// When the total vertex count of all valid meshes is at or below this value,
        /// CombineMeshesIEum gives the combined meshes 16-bit indices; above it they use 32-bit
        /// indices. The job path always writes 32-bit indices.
        /// </summary>
        protected const int MAX_VERTICES_FOR_16BITS_MESH = 50000;
        #endregion 

        #region Public Datas
        public const string StateName = "DesignDisplayState_MeshMerge";
        #endregion

        #region Runtime Datas
        [Header("Runtime Datas")]
        [InspectorReadOnly]
        [SerializeField] protected string _targetDesignID;

        [InspectorReadOnly]
        [SerializeField] protected Transform _designRoot;

        [InspectorReadOnly]
        [SerializeField] protected DesignDisplayFSMSettings _localSettings;

        /// <summary>
        /// These three flags strip attributes from the final mesh. When both UV and colour removal
        /// are on, Enter also switches to the positions-only job path.
        /// </summary>
        [SerializeField] protected bool _isRemoveFinalMeshTangents;
        [SerializeField] protected bool _isRemoveFinalMeshUV;
        [SerializeField] protected bool _isRemoveFinalMeshColor;
        #endregion

        #region Serialized
        [Header("Mesh Setting")]
        [SerializeField] protected int _isSimpleDesignTotalTrianglesCountThreshold = 3000;
        /// <summary>
        /// Meshes with fewer indices than this get the maximum keep ratio; larger ones get a ratio
        /// interpolated from their triangles-per-vertex density.
        /// </summary>
        [SerializeField] protected int _maxIndicesForForcedSimplification   = 50000;

        [Header("Simplyfily Setting")]
        [SerializeField] protected float _maxsimplfilyPercentageTriangles   = 0.3f;
        [SerializeField] protected float _minsimplfilyPercentageTriangles   = 0.05f;
        /// <summary>
        /// Gates InitRuntimeProgressMeshAsync in both combine paths; when off, the combined mesh is
        /// assigned unsimplified.
        /// </summary>
        [SerializeField] protected bool _isEnableSimplifyBeforeCombine      = true;

        [Header("Cluster Pre-Decimation (huge meshes only)")]
        [Tooltip("For meshes larger than the size threshold, run a fast (but lossy) vertex-clustering pass before the edge-collapse simplifier. Smaller meshes always use the original edge-collapse path.")]
        [SerializeField] protected bool _isEnableClusterPreDecimation       = true;

        [Tooltip("Only meshes whose data size exceeds this many megabytes get the clustering fast path.")]
        [SerializeField] protected int  _clusterMeshSizeThresholdMB         = 20;

        [Tooltip("Cluster the mesh down to roughly this many triangles before the edge-collapse pass, to bound its runtime.")]
        [SerializeField] protected int  _clusterDecimationMaxInputTriangles = 150000;
        #endregion

        #region State Datas
        /// <summary>
        /// Created fresh before each simplification and cancelled and disposed in
        /// DisposeRuntimeDatas, which aborts an in-flight simplification when the state is torn
        /// down.
        /// </summary>
        protected CancellationTokenSource _simplifycancellationTokenSource;
        protected Transform _combinerRoot;

        /// <summary>
        /// Filled by GetValidatedTargetGameObjects in the same order as its returned array; the job
        /// path relies on this order for goIndex, vertexStarts and the acquired mesh data.
        /// </summary>
        protected List<GameObjectWithMesh> _validGameObjects        = new List<GameObjectWithMesh>();

        /// <summary>
        /// Handle of the running combine coroutine so it can be stopped on reset or dispose.
        /// </summary>
        protected Coroutine _meshCombineCoroutine;
        #endregion

        #region Properties
        public override string GetStateName => StateName;
        #endregion

        #region Public Methods
        /// <summary>
        /// Loads the blackboard references first and stops quietly if they are missing. With
        /// settings present and forceRegenerate off, it completes at once with an empty result
        /// root. Otherwise it starts one of the two combine paths, and OnDesignMeshCombinedListener
        /// finishes the state.
        /// </summary>
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[<color=blue>DesignDisplayFSM</color>]: <color=green>entering state - easy mesh combiner</color>");

            if(!GetEssentialRuntimeDatas()) return;

            // Settings being null counts as "regenerate", so a combine always runs when no
            // settings were found.
            if(_localSettings != null && !_localSettings.forceRegenerate)
            {
                CreateDummyResultRoot();
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
            else
            {
                // The job path produces only positions, which matches the output only when UVs and
                // colours would be removed. CombineMeshes is used whenever either attribute must
                // survive.
                if(_isRemoveFinalMeshUV && _isRemoveFinalMeshColor)
                {
                    _meshCombineCoroutine = StartCoroutine(CombineMeshesJobsCoroutine(new List<Transform>() { _designRoot }, true, false, OnDesignMeshCombinedListener));
                }
                else
                {
                    CombinerMeshes(new List<Transform>() { _designRoot }, true, false, OnDesignMeshCombinedListener);
                }
            }
        }

        /// <summary>
        /// Simplifies the mesh in place through the native LOD runtime. It picks a keep ratio from
        /// triangle density, optionally clusters very large meshes first, and swallows cancellation
        /// and any other exception with a log, so a failed pass still lets the combine finish with
        /// whatever mesh state remains.
        /// </summary>
        protected async UniTask InitRuntimeProgressMeshAsync(Mesh runtimeMesh, CancellationToken cancellationToken)
        {
            try
            {
                if(runtimeMesh == null)
                {
                    return;
                }

                // Total indices and triangle count, summed across all submeshes.
                int indexCount = 0;

                for(int i = 0; i < runtimeMesh.subMeshCount; i++)
                {
                    indexCount += (int)runtimeMesh.GetIndexCount(i);
                }

                // Already small - no point optimising.
                int triCount = indexCount / 3;

                // Uses indexCount / 3, which assumes triangle topology. Example: 2,000 triangles
                // against the default 3,000 returns without touching the mesh.
                if(triCount < _isSimpleDesignTotalTrianglesCountThreshold)
                {
                    return;
                }

                // Average triangles per vertex. Above ~1.5 most edges are sharp creases - keep the normals.
                int vertexCount = Mathf.Max(1, runtimeMesh.vertexCount);

                // How hard to simplify: the share of triangles to keep, between
                // _minsimplfilyPercentageTriangles and _maxsimplfilyPercentageTriangles,
                // chosen from the triangles-per-vertex ratio of the mesh.
                float simplifierPercentageTarget;

                // Example with defaults: 30,000 indices is under 50,000, so the target is 0.3 and
                // the density check is skipped.
                if(indexCount < _maxIndicesForForcedSimplification)
                {
                    // Below the index limit, keep the largest share of triangles.
                    simplifierPercentageTarget = _maxsimplfilyPercentageTriangles;
                }
                else
                {
                    // Lower lerp weight means the ratio is closer to 1.
                    float trisPerVertex = (float)triCount / vertexCount;

                    // Example: 100,000 triangles over 60,000 vertices gives 1.667; InverseLerp
                    // gives 0.667, squaring gives 0.444, and the lerp from 0.3 to 0.05 yields
                    // about 0.189. At 1 triangle per vertex or less the target stays 0.3; at 2 or
                    // more it reaches 0.05.
                    float sparse = Mathf.InverseLerp(1f, 2f, trisPerVertex);
                    sparse *= sparse;

                    simplifierPercentageTarget = Mathf.Lerp(_maxsimplfilyPercentageTriangles, _minsimplfilyPercentageTriangles, sparse);
                    simplifierPercentageTarget = Mathf.Clamp(simplifierPercentageTarget, _minsimplfilyPercentageTriangles, _maxsimplfilyPercentageTriangles);
                }

                // Uses the same density as above. In the example, 1.667 exceeds 1.5, so normals
                // are protected during collapse.
                bool protectNormal = (float)triCount / vertexCount > 1.5f;

                // ---- Optional fast path for very large meshes ----
                // Meshes whose data size exceeds _clusterMeshSizeThresholdMB get a vertex-clustering pass
                // (MeshClusterDecimator) before the edge-collapse simplifier below, so the edge-collapse
                // pass has fewer triangles to work with. protectNormal is decided from the original mesh
                // and used for both passes.
                long meshSizeBytes = EstimateMeshSizeBytes(runtimeMesh);
                // Negative settings clamp to 0 MB, which makes every non-empty mesh qualify; the
                // multiply is done in long so large MB values do not overflow int.
                long clusterThresholdBytes = (long)Mathf.Max(0, _clusterMeshSizeThresholdMB) * 1024L * 1024L;

                // This branch always returns, so the ordinary single edge-collapse call below runs
                // only for meshes at or under the size threshold or when clustering is disabled.
                if(_isEnableClusterPreDecimation && meshSizeBytes > clusterThresholdBytes)
                {
                    // Target triangle budget after FINAL simplification - this is what we want, IF the
                    // result is already close, we skip the second pass entirely.
                    int desiredFinalTris = Mathf.Max(1, Mathf.RoundToInt(triCount * simplifierPercentageTarget));
                    // Clusters to the configured cap but never below the final budget or above the
                    // current count. Example: 1,000,000 triangles at ratio 0.1 gives a budget of
                    // 100,000 and a cluster target of 150,000; at ratio 0.3 the budget is 300,000,
                    // so the target becomes 300,000.
                    int clusterTarget    = Mathf.Clamp(_clusterDecimationMaxInputTriangles, desiredFinalTris, triCount);

                    // When the cap is not below the current count, clustering is skipped and only
                    // the edge-collapse pass runs on the original triangles.
                    if(clusterTarget < triCount)
                    {
                        await MantisLODNativeRuntime.MeshClusterDecimator.ClusterDecimateMeshAsync(runtimeMesh, clusterTarget, cancellationToken);

                        // Refresh triCount for the second pass - the cluster may keep slightly more triangles than desired.
                        indexCount = 0;

                        for(int i = 0; i < runtimeMesh.subMeshCount; i++)
                        {
                            indexCount += (int)runtimeMesh.GetIndexCount(i);
                        }

                        triCount = indexCount / 3;
                    }

                    // Guards the division below if clustering removed every triangle.
                    if(triCount <= 0) return;

                    // Quality setting for the edge-collapse pass - maps the desired triangle budget onto
                    // the clustered mesh's current size. If the cluster gave us exactly the budget,
                    // quality = 1.0f and we can skip the edge-collapse entirely.
                    float finalQuality = Mathf.Clamp((float)desiredFinalTris / triCount, 0.010f, 1f);

                    // Example: 100,000 wanted after clustering left 152,000 gives quality about
                    // 0.658, so collapse runs. If clustering landed on or under the budget, the
                    // ratio clamps to 1 and the pass is skipped. The 0.01 floor keeps the quality
                    // from reaching zero.
                    if(finalQuality < 1f - 0.0001f)
                    {
                        RuntimeSimplifySettings edgeCollapseSettings = RuntimeSimplifySettings.Default;

                        edgeCollapseSettings.quality        = finalQuality;
                        edgeCollapseSettings.protectNormal  = protectNormal;
                        edgeCollapseSettings.protectSymmetry = true; // keep the cheap symmetry guard for any borderline extreme case.

                        await MantisLODNativeRuntime.MantisLodRuntime.ApplySimplificationToMeshAsync(runtimeMesh, edgeCollapseSettings, cancellationToken);
                    }

                    // Stops the method so the mesh is not simplified a second time by the standard
                    // path below.
                    return;
                }

                // Standard path: one edge-collapse pass with the density-based keep ratio applied
                // to the whole mesh.
                RuntimeSimplifySettings settings = RuntimeSimplifySettings.Default;

                settings.quality            = simplifierPercentageTarget; // Percentage of triangles loaded.
                settings.protectNormal      = protectNormal; // Allow sharp creases. Added for simple design like cube - keep sharp edges.
                settings.protectSymmetry    = true;

                await MantisLODNativeRuntime.MantisLodRuntime.ApplySimplificationToMeshAsync(runtimeMesh, settings, cancellationToken);
            }
            catch(OperationCanceledException)
            {
                // Cancellation comes from DisposeRuntimeDatas cancelling the token source while
                // the await is pending.
                Debug.Log("[DesignDisplayFSM]: Simplification cancelled.");
            }
            catch(Exception ex)
            {
                // Only the message is logged; the caller proceeds to assign the mesh as it is.
                Debug.LogError($"[DesignDisplayFSM]: Simplification failed, skipping: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns 0 for a null mesh, which never exceeds the non-negative cluster threshold.
        /// </summary>
        protected long EstimateMeshSizeBytes(Mesh mesh)
        {
            // Rough memory-cost gauge for a mesh - used to decide whether to enable the cluster fast path.
            // Vertex bytes = sum over all vertex-attribute streams of (stride * vertexCount); the value is
            // the same for every sub-mesh on the same Mesh because they share the vertex buffer.
            // Index bytes = indexCount total, and per-index bytes set by indexFormat (16-bit or 32-bit).
            if(mesh == null)
            {
                return 0L;
            }

            long meshSizeInBytes    = 0L;
            int vertexCount     = mesh.vertexCount;

            // Each vertex stream is stride × vertexCount; a mesh with interleaved attributes in
            // one stream is counted once for that stream.
            for(int streamIndex = 0; streamIndex < mesh.vertexBufferCount; streamIndex++)
            {
                meshSizeInBytes += (long)mesh.GetVertexBufferStride(streamIndex) * vertexCount;
            }

            long indexCount = 0L;

            for(int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
            {
                indexCount += mesh.GetIndexCount(subMeshIndex);
            }

            // Example: 100,000 vertices in one 12-byte stream is 1,200,000 bytes, plus 300,000
            // 32-bit indices at 1,200,000 bytes, for 2,400,000 bytes, well under the 20 MB
            // default.
            meshSizeInBytes += indexCount * (mesh.indexFormat == IndexFormat.UInt16 ? 2L : 4L);

            return meshSizeInBytes;
        }

        /// <summary>
        /// Runs the base teardown, then clears this state's own references and cancels any pending
        /// simplification.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DisposeRuntimeDatas();
        }

        /// <summary>
        /// Routes destruction through Dispose so a combine or simplification still in flight is
        /// stopped with the component.
        /// </summary>
        protected void OnDestroy()
        {
            Dispose();
        }

        protected void DisposeRuntimeDatas()
        {
            // Stopping the coroutine first prevents it from resuming and writing to the fields
            // cleared below.
            ResetMeshCombineCoroutine();

            _targetDesignID = string.Empty;

            _designRoot     = null;
            _combinerRoot   = null;

            _validGameObjects.Clear();

            // Cancel runs before Dispose so an awaiting simplification sees the token cancelled;
            // the field is nulled so a repeated Dispose does nothing.
            _simplifycancellationTokenSource?.Cancel();
            _simplifycancellationTokenSource?.Dispose();
            _simplifycancellationTokenSource = null;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Returns false when the helper could not resolve the blackboard references. On success it
        /// fills _targetDesignID, _designRoot and _localSettings; the design info and shape canvas
        /// outputs are discarded.
        /// </summary>
        protected bool GetEssentialRuntimeDatas()
        {
            // These out parameters write straight into the fields, so they are assigned even
            // before the result is checked.
            if(!DesignDisplayFSMHelper.GetDesignDisplayRuntimeReferences(in _localDataBlackBoard, in _localEventNotifier, out _targetDesignID, out DesignInfo designInfo, out _designRoot, out ShapeCanvas shapeCanvas, out _localSettings))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Completion handler shared by both combine paths. It publishes the combined root on the
        /// blackboard, then either swaps the display over to it or reports failure.
        /// </summary>
        protected void OnDesignMeshCombinedListener(bool isSuccess)
        {
            // Runs on failure too, so the blackboard entry can hold null or a stale root when the
            // combine aborted before creating one.
            _localDataBlackBoard.TryAddData("DesignDisplayFSM_CombinerRoot", _combinerRoot);

            if(isSuccess)
            {
                _designRoot.gameObject.SetActive(false);

                // The parent setter keeps world pose, so the root keeps the position, rotation and
                // scale the combine coroutine gave it while unparented.
                _combinerRoot.parent = _designRoot.parent;

                _localEventNotifier.NotifyEvent("DesignDisplayFSMEvent_OnMeshMergeCompleted", _combinerRoot);
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
            else
            {
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
            }
        }

        /// <summary>
        /// Collects each transform under the given parents once, keeps only those with a mesh, an
        /// enabled renderer and a non-null material for every submesh, and stores the result in
        /// _validGameObjects in the same order as the returned array.
        /// </summary>
        protected GameObjectWithMesh[] GetValidatedTargetGameObjects(HashSet<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren)
        {
            _validGameObjects.Clear();

            // Gather all unique Transforms first
            List<Transform> uniqueTransforms = new List<Transform>();

            foreach(Transform t in targetParents)
            {
                if(t == null) continue;

                if(includeNestedChildren)
                {
                    // GetComponentsInChildren includes the parent itself, and the Contains check
                    // drops transforms reached through more than one parent.
                    var children = t.GetComponentsInChildren<Transform>(includeInactiveChildren);

                    foreach(var child in children)
                    {
                        if(!uniqueTransforms.Contains(child))
                        {
                            uniqueTransforms.Add(child);
                        }
                    }
                }
                else
                {
                    // Without nesting, only the parent transform itself is considered.
                    Transform originalTransform = t.GetComponent<Transform>();

                    if(!uniqueTransforms.Contains(originalTransform))
                    {
                        uniqueTransforms.Add(originalTransform);
                    }
                }
            }

            // Now, this collection of filtered GameObjects extracted using the transforms set can be validated with checking if it has filter and rendered.
            List<GameObjectWithMesh> validGameObjectWithMesh = new List<GameObjectWithMesh>();

            // The filter requires the material count to equal the submesh count, which is what
            // lets later code index sharedMaterials by subMeshIndex without a range check.
            for(int i = 0; i < uniqueTransforms.Count; i++)
            {
                var go = uniqueTransforms[i];
                var meshFilter = go.GetComponent<MeshFilter>();
                var meshRenderer = go.GetComponent<MeshRenderer>();

                // Skip if mesh or material is missing
                if(meshFilter == null || meshFilter.sharedMesh == null || meshRenderer == null || meshRenderer.enabled == false || meshFilter.sharedMesh.subMeshCount != meshRenderer.sharedMaterials.Length) continue;

                // Any null slot rejects the whole object, so a valid object never contributes a
                // submesh without a material.
                bool hasNullMaterial = false;

                for(int j = 0; j < meshRenderer.sharedMaterials.Length; j++)
                {
                    if(meshRenderer.sharedMaterials[j] != null)
                    {
                        continue;
                    }

                    hasNullMaterial = true;
                }

                if(hasNullMaterial == false)
                {
                    var gameObjectWithMesh = new GameObjectWithMesh(uniqueTransforms[i].gameObject, meshFilter, meshRenderer);

                    validGameObjectWithMesh.Add(gameObjectWithMesh);
                }
            }

            // The list is cleared at entry and refilled here, so it always mirrors the latest
            // validation.
            _validGameObjects.AddRange(validGameObjectWithMesh);

            return validGameObjectWithMesh.ToArray();
        }

        /// <summary>
        /// Does nothing when no coroutine is tracked; otherwise it stops the coroutine and forgets
        /// the handle.
        /// </summary>
        protected void ResetMeshCombineCoroutine()
        {
            if(_meshCombineCoroutine == null) return;

            StopCoroutine(_meshCombineCoroutine);
            _meshCombineCoroutine = null;
        }


        /// <summary>
        /// Entry point for the CombineMeshes path. Any coroutine already running is stopped first,
        /// so at most one combine started through here runs at a time.
        /// </summary>
        protected void CombinerMeshes(List<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren, Action<bool> onComplete)
        {
            // Reset the coroutine if a new one is initiated accidentally.
            ResetMeshCombineCoroutine();

            // Because coroutines is non-returning funcs, we use the onComplete Action to notify the caller.
           _meshCombineCoroutine = StartCoroutine(CombineMeshesIEum(targetParents, includeNestedChildren, includeInactiveChildren, onComplete));
        }
        /// <summary>
        /// Validates targets, zeroes the roots, builds one combined mesh per material with Unity's
        /// CombineMeshes, merges those into one mesh with one submesh per material, then
        /// post-processes, optionally simplifies, assigns and restores. It yields a frame after
        /// validation and after each material group.
        /// </summary>
        protected IEnumerator CombineMeshesIEum(List<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren, Action<bool> onComplete)
        {
            // The result goes onto a new GameObject, so this component's own object must carry no
            // mesh components.
            if(gameObject.GetComponent<MeshFilter>() != null || gameObject.GetComponent<MeshRenderer>() != null)
            {
                Debug.LogError("[DesignDisplayFSM]: found existing mesh components, aborted.");

                onComplete?.Invoke(false);
                yield break;
            }

            if(targetParents == null)
            {
                onComplete?.Invoke(false);
                yield break;
            }

            // Validate targetParents' GameObjects, it must be something that ready to be merge.
            if(targetParents.Count == 0)
            {
                onComplete?.Invoke(false);
                yield break;
            }
            

            // Quick runtime methods to validate targets.
            HashSet<Transform> tempValidParents = new HashSet<Transform>();

            // The HashSet removes duplicate roots, which GetCachedParentTransformAndSetToOrigin
            // needs because it keys caches by instance ID with Dictionary.Add.
            foreach(var t in targetParents)
            {
                tempValidParents.Add(t);
            }


            // Now wee go through each ones and validate for mesh stuff and get all related sharemeshes and sharematerials
            GameObjectWithMesh[] validsGameObjectsWithMesh = GetValidatedTargetGameObjects(tempValidParents, includeNestedChildren, includeInactiveChildren);

            // Now that has a valid one, we can proceed with Mesh combine.
            if(validsGameObjectsWithMesh.Length == 0)
            {
                Debug.LogError("[DesignDisplayFSM]: No valid, meshed GameObjects were found in the target GameObjects list, aborted.");

                onComplete?.Invoke(false);
                yield break;
            }


            // Extra work - wait for a frame after validating are done.
            yield return null;


            // Get reference of the root.
            var combinedRoot = _designRoot.parent;


            // We record the parent position and rotation temporarily.
            Vector3 tempRootPosition    = combinedRoot.position;
            // The pose of the design root's parent is captured before the roots move; the new
            // combined object receives it at the end.
            Quaternion tempRootRotation = combinedRoot.rotation;
            Vector3 tempRootScale       = combinedRoot.localScale;


            // Now we proceed to get all existing parent's details of the mesh stuff, then set all of them to be at 0,0,0
            var (parentTransforms, positions, rotations, scales) = GetCachedParentTransformAndSetToOrigin(tempValidParents);



            // Now we dedupe the material within the designs by check for duplications based on _materialName, shader, texture, color and matcap.
            List<Material> combineMaterials = new List<Material>();

            // Collects each distinct material reference in first-seen order; DeduplicateMaterials
            // then collapses references that share its key.
            for(int i = 0; i < validsGameObjectsWithMesh.Length; i++)
            {
                for(int j = 0; j < validsGameObjectsWithMesh[i].meshRenderer.sharedMaterials.Length; j++)
                {
                    var mat = validsGameObjectsWithMesh[i].meshRenderer.sharedMaterials[j];

                    if(mat != null && !combineMaterials.Contains(mat))
                    {
                        combineMaterials.Add(mat);
                    }
                }
            }

            // The return for combinked material set mapping for keep submeshes limited to max number in the hardware. (not exceed unique materials count).
            Dictionary<Material, Material> materialMappings = DeduplicateMaterials(combineMaterials.ToArray());

            // Group sub-meshes by their material
            Dictionary<Material, List<SubMeshToCombine>> subMeshesPerMaterial = new Dictionary<Material, List<SubMeshToCombine>>();

            // The order of submeshes.
            List<Material> materialOrder = new List<Material>();


            // materialOrder records each target material when first met, which fixes the submesh
            // order of the final mesh and must match the sharedMaterials array assigned later.
            for(int gameObjectIndex = 0; gameObjectIndex < validsGameObjectsWithMesh.Length; gameObjectIndex++)
            {
                var gameObjectWithMesh = validsGameObjectsWithMesh[gameObjectIndex];

                // Foreach Submesh
                for(int subMeshIndex = 0; subMeshIndex < gameObjectWithMesh.meshFilter.sharedMesh.subMeshCount; subMeshIndex++)
                {
                    // This index is in range because validation required one material per submesh.
                    Material mat = gameObjectWithMesh.meshRenderer.sharedMaterials[subMeshIndex];
                    Material targetMat = mat; // Default fallback to the original material.

                    // Use the deduplicated material if there is one.
                    if(mat != null && materialMappings != null && materialMappings.TryGetValue(mat, out Material mappedMat))
                    {
                        targetMat = mappedMat;
                    }

                    // Validation already rejected null material slots, so this skip only applies
                    // if a mapping yields null.
                    if(targetMat == null)
                    {
                        continue; // Skip slots with no material.
                    }

                    // Group sub-meshes by their material
                    if(!subMeshesPerMaterial.ContainsKey(targetMat))
                    {
                        subMeshesPerMaterial[targetMat] = new List<SubMeshToCombine>();
                        materialOrder.Add(targetMat);
                    }

                    // With the roots at the origin, this transform's world matrix is its pose
                    // relative to the root, and the combine below bakes that into the vertices.
                    subMeshesPerMaterial[targetMat].Add(new SubMeshToCombine(gameObjectIndex, gameObjectWithMesh.gameObject.transform, gameObjectWithMesh.meshFilter, gameObjectWithMesh.meshRenderer, subMeshIndex));
                }
            }


            // Now that all valid one was merged into a SubMeshToCombine group with unique materils to corresponding to.
            GameObject newObj               = new GameObject("CombinedDesign_" + _targetDesignID);
            Transform combinedTransform     = newObj.transform;

            // Stored so OnDesignMeshCombinedListener and the blackboard can find the result.
            _combinerRoot = combinedTransform;

            // Setup Holder GameObject
            var holderMeshFilter = _combinerRoot.gameObject.GetComponent<MeshFilter>();

            if(holderMeshFilter == null)
            {
                holderMeshFilter = _combinerRoot.gameObject.AddComponent<MeshFilter>();
            }

            var holderMeshRenderer = _combinerRoot.GetComponent<MeshRenderer>();
            if(holderMeshRenderer == null)
            {
                holderMeshRenderer = _combinerRoot.gameObject.AddComponent<MeshRenderer>();
            }

            // This total covers every valid mesh, not one material group, so one index format is
            // chosen for all intermediate meshes and the final mesh.
            int vertexCountInValidsGameObjects = 0;

            foreach(var validGameObjectWithMesh in validsGameObjectsWithMesh)
            {
                vertexCountInValidsGameObjects += validGameObjectWithMesh.meshFilter.sharedMesh.vertexCount;
            }

            List<Mesh> combinedSubmehesPerMaterial = new List<Mesh>(materialOrder.Count);

            // Now go through the material group.
            foreach(var mat in materialOrder)
            {
                // Get the Material's submesh group.
                List<SubMeshToCombine> subMeshGroup = subMeshesPerMaterial[mat];

                // Create New CombinedInstant for combine data usages.
                List<CombineInstance> combines = new List<CombineInstance>(subMeshGroup.Count);

                // Then we go through the material's submesh group. which is supposed to combine into once.
                for(int i = 0; i < subMeshGroup.Count; i++)
                {
                    var data = subMeshGroup[i];

                    CombineInstance combine     = new CombineInstance();
                    combine.mesh                = data.meshFilter.sharedMesh;
                    combine.subMeshIndex        = data.subMeshIndex;
                    // The world matrix is taken with the roots zeroed, so vertices end up in
                    // root-relative space.
                    combine.transform           = data.transform.localToWorldMatrix;

                    combines.Add(combine);
                }

                // Bake the submesh group with a new Mesh.
                Mesh subMeshGroupMergedMesh     = new Mesh();
                subMeshGroupMergedMesh.name     = "Combined_SubMesh_" + (mat?.name ?? "null");

                // The total bounds each per-material mesh and the final mesh, so 16-bit indices
                // are chosen only when every combined mesh fits.
                if(vertexCountInValidsGameObjects <= MAX_VERTICES_FOR_16BITS_MESH)
                {
                    subMeshGroupMergedMesh.indexFormat = IndexFormat.UInt16;
                }
                else
                {
                    subMeshGroupMergedMesh.indexFormat = IndexFormat.UInt32;
                }

                // mergeSubMeshes is true so all submeshes sharing this material become one
                // submesh; useMatrices is true so each instance's transform is applied to its
                // vertices.
                subMeshGroupMergedMesh.CombineMeshes(combines.ToArray(), true, true);

                combinedSubmehesPerMaterial.Add(subMeshGroupMergedMesh);


                // Wait for a frame!
                yield return null;
            }

            // Merge the per-material meshes into one mesh, one submesh per material.
            List<CombineInstance> finalCombineGroup     = new List<CombineInstance>(combinedSubmehesPerMaterial.Count);

            // Identity transforms are used because vertices were already transformed in the
            // per-material pass.
            foreach(var mergedMesh in combinedSubmehesPerMaterial)
            {
                CombineInstance combineGroup            = new CombineInstance();
                combineGroup.mesh                       = mergedMesh;
                combineGroup.subMeshIndex               = 0;
                combineGroup.transform                  = Matrix4x4.identity;

                finalCombineGroup.Add(combineGroup);
            }

            Mesh finalMesh                              = new Mesh();
            finalMesh.name                              = gameObject.name + "_TempMerge";

            if(vertexCountInValidsGameObjects <= MAX_VERTICES_FOR_16BITS_MESH)
            {
                finalMesh.indexFormat = IndexFormat.UInt16;
            }
            else
            {
                finalMesh.indexFormat = IndexFormat.UInt32;
            }

            // mergeSubMeshes is false, so each per-material mesh becomes its own submesh in
            // materialOrder order; matrices are ignored because they are identity.
            finalMesh.CombineMeshes(finalCombineGroup.ToArray(), false, false);
            finalMesh.RecalculateBounds();
            // Normals are rebuilt from the merged triangles before tangents, which are computed
            // from normals and UVs.
            finalMesh.RecalculateNormals();

            if(!_isRemoveFinalMeshTangents)
            {
                finalMesh.RecalculateTangents();
            }

            // Tangents are cleared only when the flag is set, so they are never both recalculated
            // and removed.
            if(_isRemoveFinalMeshTangents)
            {
                finalMesh.tangents = null;
            }

            if(_isRemoveFinalMeshColor)
            {
                finalMesh.colors    = null;
            }

            if(_isRemoveFinalMeshUV)
            {
                finalMesh.uv    = null;
                finalMesh.uv2   = null;
                finalMesh.uv3   = null;
                finalMesh.uv4   = null;
            }

            // The async simplification is driven as a coroutine step, so the combine resumes only
            // after it finishes or is cancelled.
            if(_isEnableSimplifyBeforeCombine)
            {
                _simplifycancellationTokenSource = new CancellationTokenSource();
                yield return InitRuntimeProgressMeshAsync(finalMesh, _simplifycancellationTokenSource.Token).ToCoroutine();
            }

            // Assigned after simplification so the renderer never shows the unsimplified mesh.
            holderMeshFilter.sharedMesh = finalMesh;

            // Material get assigned as group.
            holderMeshRenderer.sharedMaterials = materialOrder.ToArray();

            // Dispose all combined mesh.
            foreach(Mesh combinedMesh in combinedSubmehesPerMaterial)
            {
                if(combinedMesh != null)
                {
                    // The intermediate per-material meshes have been copied into finalMesh, so
                    // they are destroyed to free them.
                    Destroy(combinedMesh);
                }
            }

            // Shift the origin to the geometry origin unless the settings disable it.
            if(_localSettings == null || !_localSettings.disableOriginShift)
            {
                // The helper receives the mesh now held by the filter, which is finalMesh.
                DesignDisplayFSMHelper.ShiftOriginToGeometryOrigin(holderMeshFilter.sharedMesh);
            }

            // Reset the roots back to the initial values.
            combinedTransform.position = tempRootPosition;
            // The new object is unparented here, so these are world values that match the captured
            // pose of the design root's parent.
            combinedTransform.rotation = tempRootRotation;
            combinedTransform.localScale = tempRootScale;


            // Now that all mesh combine are done, we reset the cached all parents that been set before this function.
            ResetCachedParentTransforms(tempValidParents, parentTransforms, positions, rotations, scales);


            // Finished, we do callback.
            onComplete?.Invoke(true);
        }

        /// <summary>
        /// Positions-only variant of the combine. It lays out vertex offsets and index ranges on
        /// the main thread, fills one writable mesh with two chained Burst jobs, and then shares
        /// the same post-processing, simplification and restore steps as the CombineMeshes path.
        /// </summary>
        protected IEnumerator CombineMeshesJobsCoroutine(List<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren, Action<bool> onComplete)
        {
            // Same guard as the CombineMeshes path: this object must not carry a mesh, because the
            // result goes on a new GameObject.
            if(gameObject.GetComponent<MeshFilter>() != null || gameObject.GetComponent<MeshRenderer>() != null)
            {
                Debug.LogError("[DesignDisplayFSM]: found existing mesh components, aborted.");
                onComplete?.Invoke(false);
                yield break;
            }

            if(targetParents == null || targetParents.Count == 0)
            {
                onComplete?.Invoke(false);
                yield break;
            }

            HashSet<Transform> tempValidParents = new HashSet<Transform>();
            foreach(var t in targetParents) tempValidParents.Add(t);

            var validsGameObjectsWithMesh = GetValidatedTargetGameObjects(tempValidParents, includeNestedChildren, includeInactiveChildren);
            if(validsGameObjectsWithMesh.Length == 0)
            {
                Debug.LogError("[DesignDisplayFSM]: No valid, meshed GameObjects were found in the target GameObjects list, aborted.");
                onComplete?.Invoke(false);
                yield break;
            }

            yield return null;

            var combinedRoot = _designRoot.parent;
            Vector3 tempRootPosition = combinedRoot.position;
            Quaternion tempRootRotation = combinedRoot.rotation;
            Vector3 tempRootScale = combinedRoot.localScale;

            // Tuple items 1 to 4 are the cached parents, positions, rotations and scales, passed
            // back unchanged on every restore call below.
            var cachedTransforms = GetCachedParentTransformAndSetToOrigin(tempValidParents);

            List<Material> combineMaterials = new List<Material>();

            for(int i = 0; i < validsGameObjectsWithMesh.Length; i++)
            {
                for(int j = 0; j < validsGameObjectsWithMesh[i].meshRenderer.sharedMaterials.Length; j++)
                {
                    var mat = validsGameObjectsWithMesh[i].meshRenderer.sharedMaterials[j];
                    if(mat != null && !combineMaterials.Contains(mat))
                    {
                        combineMaterials.Add(mat);
                    }
                }
            }

            var materialMappings = DeduplicateMaterials(combineMaterials.ToArray());

            Dictionary<Material, List<SubMeshToCombine>> subMeshesPerMaterial = new Dictionary<Material, List<SubMeshToCombine>>();
            List<Material> materialOrder = new List<Material>();

            // Maps each validated entry to its position in _validGameObjects. The returned array
            // holds the same entries in the same order, so gIndex equals gameObjectIndex for every
            // entry.
            Dictionary<GameObjectWithMesh, int> goToIndexMap = new Dictionary<GameObjectWithMesh, int>();
            for(int i = 0; i < _validGameObjects.Count; i++)
            {
                goToIndexMap[_validGameObjects[i]] = i;
            }

            for(int gameObjectIndex = 0; gameObjectIndex < validsGameObjectsWithMesh.Length; gameObjectIndex++)
            {
                var gameObjectWithMesh = validsGameObjectsWithMesh[gameObjectIndex];

                // Every validated entry is in the map, so this skip only guards against the list
                // and the array disagreeing.
                if(!goToIndexMap.TryGetValue(gameObjectWithMesh, out int gIndex))
                    continue;

                for(int subMeshIndex = 0; subMeshIndex < gameObjectWithMesh.meshFilter.sharedMesh.subMeshCount; subMeshIndex++)
                {
                    Material mat = gameObjectWithMesh.meshRenderer.sharedMaterials[subMeshIndex];
                    Material targetMat = mat;

                    if(mat != null && materialMappings != null && materialMappings.TryGetValue(mat, out Material mappedMat))
                    {
                        targetMat = mappedMat;
                    }

                    if(targetMat == null) continue;

                    if(!subMeshesPerMaterial.TryGetValue(targetMat, out var subMeshList))
                    {
                        subMeshList = new List<SubMeshToCombine>();
                        subMeshesPerMaterial[targetMat] = subMeshList;
                        materialOrder.Add(targetMat);
                    }

                    subMeshList.Add(new SubMeshToCombine(gIndex, gameObjectWithMesh.gameObject.transform, gameObjectWithMesh.meshFilter, gameObjectWithMesh.meshRenderer, subMeshIndex));
                }
            }

            // With no grouped submesh there is nothing to write, so the combine reports failure.
            if(materialOrder.Count == 0)
            {
                onComplete?.Invoke(false);
                yield break;
            }

            GameObject newObj = new GameObject("CombinedDesign_" + _targetDesignID);
            Transform combinedTransform = newObj.transform;
            _combinerRoot = combinedTransform;

            var holderMeshFilter = _combinerRoot.gameObject.GetComponent<MeshFilter>();
            if(holderMeshFilter == null) holderMeshFilter = _combinerRoot.gameObject.AddComponent<MeshFilter>();

            var holderMeshRenderer = _combinerRoot.GetComponent<MeshRenderer>();
            if(holderMeshRenderer == null) holderMeshRenderer = _combinerRoot.gameObject.AddComponent<MeshRenderer>();

            // One slot per valid object, indexed by goIndex; Persistent allocation is used because
            // the arrays live across scheduling and Complete and are disposed by hand on every
            // exit.
            int validGOCount = _validGameObjects.Count;
            NativeArray<int> vertexStarts = new NativeArray<int>(validGOCount, Allocator.Persistent);
            NativeArray<float4x4> objectToWorldNative = new NativeArray<float4x4>(validGOCount, Allocator.Persistent);

            int totalVertexCount = 0;

            for(int i = 0; i < validGOCount; i++)
            {
                var gameObjectWithMesh = _validGameObjects[i];
                var meshFilter = gameObjectWithMesh.meshFilter;
                var mesh = meshFilter.sharedMesh;

                int vertexCount = mesh != null ? mesh.vertexCount : 0;

                // An exclusive prefix sum of vertex counts. Example: meshes of 4, 6 and 3 vertices
                // get starts 0, 4 and 10, for a total of 13.
                vertexStarts[i] = totalVertexCount;
                objectToWorldNative[i] = gameObjectWithMesh.gameObject.transform.localToWorldMatrix;

                totalVertexCount += vertexCount;
            }

            // The early exits release the native arrays, put the roots back, destroy the unused
            // holder and clear _combinerRoot before reporting failure.
            if(totalVertexCount == 0)
            {
                vertexStarts.Dispose();
                objectToWorldNative.Dispose();

                ResetCachedParentTransforms(tempValidParents, cachedTransforms.Item1, cachedTransforms.Item2, cachedTransforms.Item3, cachedTransforms.Item4);
                Destroy(newObj);
                _combinerRoot = null;

                onComplete?.Invoke(false);
                yield break;
            }

            List<SubmeshCopyDesc> submeshDescs = new List<SubmeshCopyDesc>();
            int[] submeshStartIndices = new int[materialOrder.Count];
            int[] submeshIndexCounts = new int[materialOrder.Count];

            int totalDestIndexCount = 0;

            // Index ranges are laid out material by material, so each material's submesh becomes
            // one contiguous block of the destination index buffer.
            for(int m = 0; m < materialOrder.Count; m++)
            {
                submeshStartIndices[m] = totalDestIndexCount;

                foreach(var subMesh in subMeshesPerMaterial[materialOrder[m]])
                {
                    // Read the actual declared indexCount from the SubMeshDescriptor - do not compute it from
                    // the index buffer byte length (which depends on whether the source is :16 or :32).
                    SubMeshDescriptor desc = subMesh.meshFilter.sharedMesh.GetSubMesh(subMesh.subMeshIndex);
                    // Example: material A with source submeshes of 36 and 12 indices gives
                    // descriptors starting at 0 and 36 and the range [0, 48); material B with 6
                    // indices then starts at 48.
                    int indexCount = desc.indexCount;

                    SubmeshCopyDesc copyDesc = new SubmeshCopyDesc();
                    copyDesc.goIndex = subMesh.goIndex;
                    copyDesc.subMeshIndex = subMesh.subMeshIndex;
                    copyDesc.dstIndexStart = totalDestIndexCount;

                    submeshDescs.Add(copyDesc);
                    totalDestIndexCount += indexCount;
                }

                // The block length per material; together with submeshStartIndices it describes
                // the final submesh m.
                submeshIndexCounts[m] = totalDestIndexCount - submeshStartIndices[m];
            }

            // Objects can have vertices but only empty submeshes, so an empty index buffer is
            // treated as failure with the same cleanup.
            if(totalDestIndexCount == 0)
            {
                vertexStarts.Dispose();
                objectToWorldNative.Dispose();

                ResetCachedParentTransforms(tempValidParents, cachedTransforms.Item1, cachedTransforms.Item2, cachedTransforms.Item3, cachedTransforms.Item4);
                Destroy(newObj);
                _combinerRoot = null;

                onComplete?.Invoke(false);
                yield break;
            }

            // The jobs cannot read a managed List, so the descriptors are copied into a
            // NativeArray in the same order.
            NativeArray<SubmeshCopyDesc> submeshDescsNative = new NativeArray<SubmeshCopyDesc>(submeshDescs.Count, Allocator.Persistent);
            for(int i = 0; i < submeshDescs.Count; i++)
            {
                submeshDescsNative[i] = submeshDescs[i];
            }

            List<Mesh> meshesList = new List<Mesh>(validGOCount);
            for(int i = 0; i < validGOCount; i++)
            {
                meshesList.Add(_validGameObjects[i].meshFilter.sharedMesh);
            }

            // Entries follow _validGameObjects order, so goIndex and vertexStarts index the same
            // mesh. The array must be disposed after the jobs complete.
            Mesh.MeshDataArray srcMeshDataArray = Mesh.AcquireReadOnlyMeshData(meshesList);
            // One writable mesh receives all vertices and indices; ApplyAndDisposeWritableMeshData
            // releases it later.
            Mesh.MeshDataArray dstMeshDataArray = Mesh.AllocateWritableMeshData(1);
            var dstMeshData = dstMeshDataArray[0];

            // Output layout is always 32-bit positions (12 stride) and 32-bit indices.
            // The vertex format must match what TransformVerticesJob writes.
            dstMeshData.SetVertexBufferParams(totalVertexCount, new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3));
            // Positions are always one Float32 × 3 stream, matching the Vector3 view
            // TransformVerticesJob takes, and indices are always 32-bit, matching the int view
            // CopySubmeshIndicesJob writes.
            dstMeshData.SetIndexBufferParams(totalDestIndexCount, IndexFormat.UInt32);
            // One iteration per batch means each mesh or submesh copy can go to a different
            // worker.
            const int batchCount = 1;

            var transformJob = new TransformVerticesJob
            {
                sourceMeshData      = srcMeshDataArray,
                destMeshData        = dstMeshData,
                vertexStarts        = vertexStarts,
                objectToWorld       = objectToWorldNative
            };

            // The default dependency means the vertex job waits on nothing.
            var vertexJobHandle = transformJob.Schedule(validGOCount, batchCount, default);

            var copyIndicesJob = new CopySubmeshIndicesJob
            {
                sourceMeshData      = srcMeshDataArray,
                destMeshData        = dstMeshData,
                vertexStarts        = vertexStarts,
                submeshDescs        = submeshDescsNative
            };

            // Scheduled after the vertex job handle so the two jobs, which share the destination
            // mesh data with safety checks disabled, do not run at the same time.
            var indicesJobHandle = copyIndicesJob.Schedule(submeshDescsNative.Length, batchCount, vertexJobHandle);

            // Blocks the main thread until both jobs finish, because the submesh layout and
            // disposal below touch the same mesh data.
            indicesJobHandle.Complete();

            // Index validation and bounds are skipped during the apply; bounds are rebuilt by the
            // explicit RecalculateBounds afterwards.
            const MeshUpdateFlags meshUpdateFlags = MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds;

            // Each submesh gets the contiguous index block computed earlier, in materialOrder
            // order, so it matches the materials assigned to the renderer.
            dstMeshData.subMeshCount = materialOrder.Count;
            for(int m = 0; m < materialOrder.Count; m++)
            {
                SubMeshDescriptor subMeshDesc = new SubMeshDescriptor(submeshStartIndices[m], submeshIndexCounts[m]);
                subMeshDesc.topology = MeshTopology.Triangles;
                dstMeshData.SetSubMesh(m, subMeshDesc, meshUpdateFlags);
            }

            // The source data and the job inputs are released only after Complete.
            srcMeshDataArray.Dispose();
            vertexStarts.Dispose();
            objectToWorldNative.Dispose();
            submeshDescsNative.Dispose();

            Mesh finalMesh = new Mesh { name = gameObject.name + "_TempMerge_Jobs_" + _targetDesignID };
            // Copies the buffers and submesh layout into finalMesh and releases the writable data.
            Mesh.ApplyAndDisposeWritableMeshData(dstMeshDataArray, finalMesh, meshUpdateFlags);

            // Normals are rebuilt from the merged positions, which is the only attribute the jobs
            // wrote.
            finalMesh.RecalculateBounds();
            finalMesh.RecalculateNormals();

            if(!_isRemoveFinalMeshTangents)
            {
                finalMesh.RecalculateTangents();
            }

            if(_isRemoveFinalMeshTangents) finalMesh.tangents = null;
            if(_isRemoveFinalMeshColor) finalMesh.colors = null;
            if(_isRemoveFinalMeshUV)
            {
                finalMesh.uv = null;
                finalMesh.uv2 = null;
                finalMesh.uv3 = null;
                finalMesh.uv4 = null;
            }

            if(_isEnableSimplifyBeforeCombine)
            {
                _simplifycancellationTokenSource = new CancellationTokenSource();
                yield return InitRuntimeProgressMeshAsync(finalMesh, _simplifycancellationTokenSource.Token).ToCoroutine();
            }

            // The mesh stays in root-relative space until the origin shift below.
            holderMeshFilter.sharedMesh = finalMesh;
            holderMeshFilter.sharedMesh.name = finalMesh.name;

            holderMeshRenderer.sharedMaterials = materialOrder.ToArray();

            // Shift the origin to the geometry origin unless the settings disable it.
            if(_localSettings == null || !_localSettings.disableOriginShift)
            {
                DesignDisplayFSMHelper.ShiftOriginToGeometryOrigin(holderMeshFilter.sharedMesh);
            }

            // The new object is unparented, so these world values take the captured pose of the
            // design root's parent.
            combinedTransform.position = tempRootPosition;
            combinedTransform.rotation = tempRootRotation;
            combinedTransform.localScale = tempRootScale;

            // Restores the roots only after the combined mesh is finished, because the world
            // matrices captured earlier assumed the zeroed pose.
            ResetCachedParentTransforms(tempValidParents, cachedTransforms.Item1, cachedTransforms.Item2, cachedTransforms.Item3, cachedTransforms.Item4);

            onComplete?.Invoke(true);
        }
        /// <summary>
        /// Detaches each root and puts it at the world origin with identity rotation and unit
        /// scale, so child world matrices become root-relative. It returns parent, world position,
        /// world rotation and the unparented local scale, each keyed by instance ID.
        /// </summary>
        protected (Dictionary<int, Transform>, Dictionary<int, Vector3>, Dictionary<int, Quaternion>, Dictionary<int, Vector3>) GetCachedParentTransformAndSetToOrigin(HashSet<Transform> targetParents)
        {
            Dictionary<int, Transform>  cachedOriginalParents   = new Dictionary<int, Transform>();

            Dictionary<int, Vector3>    cachedPosition          = new Dictionary<int, Vector3>();
            Dictionary<int, Quaternion> cachedRotation          = new Dictionary<int, Quaternion>();
            Dictionary<int, Vector3>    cachedScale             = new Dictionary<int, Vector3>();

            foreach(var t in targetParents)
            {
                int currentInstanceID = t.GetInstanceID();
                // The parent is cached and cleared first, so the position, rotation and scale read
                // below are world values.
                cachedOriginalParents.Add(currentInstanceID, t.parent);
                t.parent = null;

                // Dictionary.Add throws on a repeated key; the HashSet input guarantees each root
                // appears once.
                cachedPosition.Add(currentInstanceID, t.position);
                t.position = Vector3.zero;

                cachedRotation.Add(currentInstanceID, t.rotation);
                t.rotation = Quaternion.identity;

                cachedScale.Add(currentInstanceID, t.localScale);
                t.localScale = Vector3.one;
            }

            return (cachedOriginalParents, cachedPosition, cachedRotation, cachedScale);
        }

        /// <summary>
        /// Restores pose while the root is still unparented, then re-parents. The parent setter
        /// keeps world pose, so the root returns to its original world placement with its local
        /// values recomputed under the parent.
        /// </summary>
        protected void ResetCachedParentTransforms(HashSet<Transform> targetParents, in Dictionary<int, Transform> parentOfParents, in Dictionary<int, Vector3> parentPositions, in Dictionary<int, Quaternion> parentRotations, in Dictionary<int, Vector3> parentScales)
        {
            foreach(var t in targetParents)
            {
                int currentInstanceID = t.GetInstanceID();

                if(parentPositions.ContainsKey(currentInstanceID))
                {
                    t.position = parentPositions[currentInstanceID];
                }

                if(parentRotations.ContainsKey(currentInstanceID))
                {
                    t.rotation = parentRotations[currentInstanceID];
                }

                if(parentScales.ContainsKey(currentInstanceID))
                {
                    t.localScale = parentScales[currentInstanceID];
                }

                // Re-parenting comes last, because applying the cached world values after
                // re-parenting would be read in the wrong space for scale.
                if(parentOfParents.ContainsKey(currentInstanceID))
                {
                    t.parent = parentOfParents[currentInstanceID];
                }
            }
        }

        /// <summary>
        /// Maps every non-null material either to itself or to the first earlier material with the
        /// same key, so equivalent materials share one submesh in the combined mesh.
        /// </summary>
        protected Dictionary<Material, Material> DeduplicateMaterials(Material[] materials)
        {
            Dictionary<Material, Material> materialMappings = new Dictionary<Material, Material>();

            Dictionary<string, Material> uniqueMaterials = new Dictionary<string, Material>();

            foreach(var mat in materials)
            {
                if(mat == null) continue;

                // Create a unique key based on shader, texture, color, and custom properties (like _MatCap)
                string texName = mat.mainTexture != null ? mat.mainTexture.name : "NULL";
                string matCapName = (mat.HasProperty("_MatCap") && mat.GetTexture("_MatCap") != null) ? mat.GetTexture("_MatCap").name : "NULL";
                string colorStr = mat.HasProperty("_Color") ? mat.color.ToString() : "NO_COLOR";

                // The key joins shader name, main texture name, matcap texture name, colour text
                // and material name, so only materials whose names also match can merge.
                string uniqueKey    = mat.shader.name + "_" + texName + "_" + matCapName + "_" + colorStr + "_" + mat.name;

                // The first material seen with a key becomes the representative, and later matches
                // map to it, so the input order decides which instance survives.
                if(uniqueMaterials.TryGetValue(uniqueKey, out Material existingMat))
                {
                    // We found a duplicate! Map the current material to the existing unique one
                    materialMappings[mat] = existingMat;
                }
                else
                {
                    // It is completely unique (so far). Add it to our unique list and map it to itself
                    uniqueMaterials[uniqueKey] = mat;
                    materialMappings[mat]      = mat;
                }
            }

            return materialMappings;
        }

        /// <summary>
        /// Used when regeneration is off: it creates an empty result root matching the pose of the
        /// design's parent and publishes it without combining any mesh.
        /// </summary>
        protected void CreateDummyResultRoot()
        {
            // Combine final Game Objects generated to a new roots.
            GameObject newObj           = new GameObject("CombinedDesign_" + _targetDesignID);
            _combinerRoot               = newObj.transform;
            // Parenting happens first and the pose is then set in world space, so the root lands
            // exactly on the parent's world pose.
            _combinerRoot.parent        = _designRoot.parent;
            
            Transform combinedRoot      = _designRoot.parent;
            _combinerRoot.position      = combinedRoot.position;
            _combinerRoot.rotation      = combinedRoot.rotation;
            _combinerRoot.localScale    = combinedRoot.localScale;

            _localDataBlackBoard.TryAddData("DesignDisplayFSM_CombinerRoot", _combinerRoot);
        }

        /// <summary>
        /// Virtual hooks for derived states; unless overridden, both throw NotImplementedException
        /// as soon as they are first iterated.
        /// </summary>
        protected virtual IEnumerator CombineMeshesJobsCoroutineCustom(List<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren, Action<bool> onComplete)
        {
            throw new NotImplementedException("[DesignDisplayState_EasyMeshCombiner]: please create child class and implement this method based on use case...");
        }

        protected virtual IEnumerator CombineMeshesIEumCustom(List<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren, Action<bool> onComplete)
        {
            throw new NotImplementedException("[DesignDisplayState_EasyMeshCombiner]: please create child class and implement this method based on use case...");
        }

        #endregion
    }
}
