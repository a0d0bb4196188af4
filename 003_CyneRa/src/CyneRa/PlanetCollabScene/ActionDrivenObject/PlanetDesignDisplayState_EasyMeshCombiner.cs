/*
 * Builds a single combined mesh for a design's GameObject hierarchy when the display state machine
 * enters this state, or skips the work when cached LOD meshes already exist for the design. Enter
 * reads the device memory class and then starts one of two coroutines: a Unity Jobs path that
 * writes only vertex positions, or a CPU path built on Mesh.CombineMeshes. Both paths move the
 * target parents to the origin and group submeshes by deduplicated material, so each material
 * becomes one submesh of the result. They then put the result on a newly created combiner root,
 * place that root at the pose captured from the design root's parent, and restore the parents. The
 * outcome reaches the caller as true or false through the onComplete callback, and low-memory
 * devices skip the optional simplification step.
 */
namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using Cysharp.Threading.Tasks;
    using CyneRa.Common;
    using CyneRa.PlanetCollabScene.DataCaching;
    using Unity.Collections;
    using Unity.Jobs;
    using Unity.Mathematics;
    using UnityEngine;
    using UnityEngine.Rendering;
    using Color = UnityEngine.Color;

    /// <summary>
    /// Design display state that combines the meshes of the design GameObject hierarchy into a single mesh.
    /// </summary>
    public class PlanetDesignDisplayState_EasyMeshCombiner : DesignDisplayState_EasyMeshCombiner
    {
        /// <summary>
        /// Scriptable table mapping memory sizes to scores; GetDeviceMemoryTable passes its
        /// dictionary and its debug flag to the caching helper to classify the device.
        /// </summary>
        [SerializeField]
        private MemorySizeToIntSerializableDictionaryScriptable _deviceMemorySizeTable;

        /// <summary>
        /// Read-only in the inspector and set on each Enter; when true, both combine paths skip
        /// runtime simplification even if it is enabled.
        /// </summary>
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private bool _isDeviceLowMemory = false;

        /// <summary>
        /// Registers event listeners, then either finishes at once from cached LOD data or starts a
        /// combine coroutine whose bool result goes to OnDesignMeshCombinedListener.
        /// </summary>
        public override void Enter(object dataObj)
        {
            InitEventListeners(true);

            Debug.Log("[<color=blue>DesignDisplayFSM</color>]: <color=green>entering state - easy mesh combiner</color>");

            // Short-circuit order matters: the memory table is read only after the essential
            // runtime data was found. If either call fails the state returns here, and no
            // completion event is raised from Enter.
            if (!GetEssentialRuntimeDatas() || !GetDeviceMemoryTable()) { return; }

            // The cache shortcut needs local settings present and not forcing regeneration, plus
            // LOD meshes found for this design at level 0; with null settings the design is always
            // combined again.
            if (_localSettings != null && !_localSettings.forceRegenerate && PlanetCollabDataCachingHelper.HasFoundLODMeshes(this._targetDesignID, 0))
            {
                // this step will create a dummy combinerRoot
                CreateDummyResultRoot();

                // Raised synchronously with success true, before any combine work would have
                // started.
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
                return;
            }

            // The jobs path writes a vertex buffer holding positions only, so it is chosen only
            // when the settings already drop both UVs and colors; every other combination of the
            // two flags takes the CPU path.
            if (_isRemoveFinalMeshUV && _isRemoveFinalMeshColor)
            {
                // note: jobs-handling UV/color removal doesn't work yet
                _meshCombineCoroutine = StartCoroutine(CombineMeshesJobsCoroutineCustom(
                    new List<Transform>() { _designRoot },
                    true,
                    false,
                    OnDesignMeshCombinedListener
                ));
            }
            else
            {
                ResetMeshCombineCoroutine();
                _meshCombineCoroutine = StartCoroutine(CombineMeshesIEumCustom(
                    new List<Transform>() { _designRoot },
                    true,
                    false,
                    OnDesignMeshCombinedListener
                ));
            }

        }

        /// <summary>
        /// Adds nothing beyond the base exit behaviour.
        /// </summary>
        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
        }

        /// <summary>
        /// Classifies device memory through the caching helper and sets _isDeviceLowMemory; in the
        /// code shown it always returns true, so it never stops Enter.
        /// </summary>
        private bool GetDeviceMemoryTable()
        {
            var memoryType = PlanetCollabDataCachingHelper.GetDeviceMemoryScore(in _deviceMemorySizeTable.MemorySizeToIntSerializableDictionary, _deviceMemorySizeTable.isDebugMode);
            switch (memoryType)
            {
                // The 1 GB, 2 GB and 4 GB classes count as low memory; Above_16GB and any other
                // value fall through to the default and count as not low.
                case DeviceMemorySizeType.BelowOrEqual_1GB:
                    _isDeviceLowMemory = true;  
                break;

                case DeviceMemorySizeType.BelowOrEqual_2GB:
                    _isDeviceLowMemory = true;
                break;

                case DeviceMemorySizeType.BelowOrEqual_4GB:
                    _isDeviceLowMemory = true;
                    break;

                case DeviceMemorySizeType.Above_16GB:
                default:
                    _isDeviceLowMemory = false;
                break;
            }
            
            return true;
        }

        /// <summary>
        /// DIRECTLY EXTRACTED FROM ORIGINAL PARENT CLASS -- (EasyMeshCombiner)
        /// 
        /// Note:
        /// Custom tweak --> check inline comments for differences
        /// 
        /// CombineMeshesJobsCoroutine + ApplyOriginShift + cached & reset parent transforms
        /// 
        /// Jobs path — main thread does zero per-vertex work.
        /// Memory: reads source meshes as read-only views, writes only to the pre-allocated result buffer.
        /// </summary>
        protected override IEnumerator CombineMeshesJobsCoroutineCustom(List<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren, Action<bool> onComplete)
        {
            // first -- detect existing source mesh components - this applies to the meshes created by jobs coroutine
            if (gameObject.GetComponent<MeshFilter>() != null || gameObject.GetComponent<MeshRenderer>() != null)
            {
                // Each failure exit reports false through onComplete and ends the coroutine; exits
                // before the parents are moved need no transform restore.
                Debug.LogError("[DesignDisplayFSM]: found existing mesh components, aborted.");
                onComplete?.Invoke(false);
                yield break;
            }

            // check validity for the collected parents
            if (targetParents == null || targetParents.Count == 0)
            {
                // A null or empty parent list fails without logging.
                onComplete?.Invoke(false);
                yield break;
            }

            // iterate the parents to collect their children; NOT the mesh data since it's not yet ready
            var tempValidParents = new HashSet<Transform>();
            // Collecting into a HashSet drops duplicate parents, so each parent is moved to the
            // origin and restored only once.
            foreach (var parent in targetParents)
            {
                tempValidParents.Add(parent);
            }

            // get mesh filter & renderer for further transform ops
            var validsGameObjectsWithMesh = GetValidatedTargetGameObjects(tempValidParents, includeNestedChildren, includeInactiveChildren);

            // An empty result fails before any transform is touched.
            if (validsGameObjectsWithMesh.Length == 0)
            {
                Debug.LogError("[DesignDisplayFSM]: No valid, meshed GameObjects were found in the target GameObjects list, aborted.");
                onComplete?.Invoke(false);
                yield break;
            }

            // wait for a frame
            yield return null;

            // -------------------------------------------------------------------------
            // origin shift

            // note:
            // the origin shift code in the framework will check the parent transform
            // of the avaliable mesh filter, wihthout a valid parent it will throw error
            var tempRootTransform = _designRoot.transform.parent;
            // The parent's pose is read here, before GetCachedParentTransformAndSetToOrigin runs,
            // and is applied to the combiner root at the end.
            var tempRootPosition = tempRootTransform.position;
            var tempRootRotation = tempRootTransform.rotation;
            var tempRootScale = tempRootTransform.localScale;

            // Parents are moved to the origin for the combine and must be restored by
            // ResetCachedParentTransforms; the early exits after this point restore them as well.
            var tempCachedParentTransformDetails = GetCachedParentTransformAndSetToOrigin(tempValidParents);
            // Item1 to Item4 hold the moved transforms and their saved position, rotation and
            // scale, and are always passed back to ResetCachedParentTransforms together as one
            // set.
            var originalTransformsBackup = tempCachedParentTransformDetails.Item1;
            var originalPositionsBackup = tempCachedParentTransformDetails.Item2;
            var originalRotationsBackup = tempCachedParentTransformDetails.Item3;
            var originalScalesBackup = tempCachedParentTransformDetails.Item4;

            // -------------------------------------------------------------------------
            // gather all unique materials first (prevents per-vertex data duplication)
            var uniqueMaterials = new List<Material>();
            // Collects each non-null shared material once by reference across all meshed objects,
            // keeping first-seen order.
            for (var i = 0; i < validsGameObjectsWithMesh.Length; i++)
            {
                foreach (var material in validsGameObjectsWithMesh[i].meshRenderer.sharedMaterials)
                {
                    if (material != null && !uniqueMaterials.Contains(material))
                    {
                        uniqueMaterials.Add(material);
                    }
                }
            }

            // The returned map sends a material to its deduplicated equivalent; a null map or a
            // missing key leaves the material unchanged.
            var tempMaterialRemapDic = DeduplicateMaterials(uniqueMaterials.ToArray());

            // -------------------------------------------------------------------------
            // Group submeshes by material while preserving material assignment
            var subMeshesPerMaterial = new Dictionary<Material, List<SubMeshToCombine>>();
            var materialOrder = new List<Material>(); // Preserve order to match submeshes to materials
            var goIndexByRef = new Dictionary<GameObjectWithMesh, int>(); // Fast lookup of go index

            // Maps each entry of _validGameObjects to its position, the same index used below for
            // per-object vertex starts, matrices and source mesh data, so submesh descriptors and
            // jobs name an object the same way.
            for (var i = 0; i < _validGameObjects.Count; i++)
            {
                goIndexByRef[_validGameObjects[i]] = i;
            }

            for (var goIndex = 0; goIndex < validsGameObjectsWithMesh.Length; goIndex++)
            {
                // Objects not found in _validGameObjects are skipped entirely, so none of their
                // submeshes enter a material group.
                var go = validsGameObjectsWithMesh[goIndex];

                // NOT idempotent, only use existing valid go, do not create new entry
                if (!goIndexByRef.TryGetValue(go, out var goIndexInMainList)) continue;

                // Submesh i takes the renderer's material at index i; a submesh whose material is
                // null after remapping is dropped from the result.
                for (var subMeshIndex = 0; subMeshIndex < go.meshFilter.sharedMesh.subMeshCount; subMeshIndex++)
                {
                    var material = go.meshRenderer.sharedMaterials[subMeshIndex];
                    var targetMaterial = material;

                    // remap to deduplicated material
                    if (material != null && tempMaterialRemapDic != null && tempMaterialRemapDic.TryGetValue(material, out var mappedMaterial))
                        targetMaterial = mappedMaterial;

                    if (targetMaterial == null) continue;

                    // The first submesh seen for a material creates its group and fixes its slot
                    // in materialOrder, which later becomes both the submesh order of the result
                    // and the renderer's material array. Example: submeshes with materials A, B, A
                    // give groups A with the first and third, B with the second, and order A, B.
                    if (!subMeshesPerMaterial.TryGetValue(targetMaterial, out var submeshList))
                    {
                        submeshList = new List<SubMeshToCombine>();
                        subMeshesPerMaterial[targetMaterial] = submeshList;
                        materialOrder.Add(targetMaterial);
                    }

                    submeshList.Add(new SubMeshToCombine(
                        goIndexInMainList,
                        go.gameObject.transform,
                        go.meshFilter,
                        go.meshRenderer,
                        subMeshIndex
                    ));
                }
            }

            // With no material group there is nothing to draw, so the parents are restored and the
            // combine fails before any GameObject is created.
            if (materialOrder.Count == 0)
            {
                ResetCachedParentTransforms(tempValidParents, in originalTransformsBackup, in originalPositionsBackup, in originalRotationsBackup, in originalScalesBackup);
                onComplete?.Invoke(false);
                yield break;
            }

            // A new root GameObject named after the design ID is created on each pass that gets
            // this far.
            var combinerRootCached = new GameObject("CombinedDesign_" + _targetDesignID);
            _combinerRoot = combinerRootCached.transform;

            // A freshly created GameObject has only a Transform, so these lookups fall through to
            // AddComponent.
            var holderMeshFilter = this._combinerRoot.gameObject.GetComponent<MeshFilter>();
            if (holderMeshFilter == null) holderMeshFilter = this._combinerRoot.gameObject.AddComponent<MeshFilter>();
            var holderMeshRenderer = this._combinerRoot.GetComponent<MeshRenderer>();
            if (holderMeshRenderer == null) holderMeshRenderer = this._combinerRoot.gameObject.AddComponent<MeshRenderer>();

            // build per-GameObject input arrays
            var goCount = _validGameObjects.Count;
            // TempJob allocations must be released soon after use; every exit after this point
            // disposes them.
            var jobVertexStarts = new NativeArray<int>(goCount, Allocator.TempJob);
            var jobObjectToWorld = new NativeArray<float4x4>(goCount, Allocator.TempJob);
            var runningVertexStart = 0;
            // A running prefix sum gives each object the offset of its first vertex in the
            // combined buffer. Example: vertex counts 100, 0 (no mesh) and 50 give starts 0, 100
            // and 100 and a total of 150.
            for (var i = 0; i < goCount; i++)
            {
                var go = _validGameObjects[i];
                var sharedMesh = go.meshFilter.sharedMesh;
                var vertCount = sharedMesh != null ? sharedMesh.vertexCount : 0;
                jobVertexStarts[i] = runningVertexStart;
                // Matrices are read while the parents sit at the origin, so vertices are baked
                // relative to that pose rather than the scene pose.
                jobObjectToWorld[i] = go.gameObject.transform.localToWorldMatrix;
                runningVertexStart += vertCount;
            }

            var totalCombinedVertices = runningVertexStart;
            // A zero total releases the native arrays and the new root, restores the parents and
            // fails.
            if (totalCombinedVertices == 0)
            {
                jobVertexStarts.Dispose();
                jobObjectToWorld.Dispose();
                Destroy(combinerRootCached);
                ResetCachedParentTransforms(tempValidParents, in originalTransformsBackup, in originalPositionsBackup, in originalRotationsBackup, in originalScalesBackup);
                onComplete?.Invoke(false);
                yield break;
            }

            // compute materialMeshIndexStart/Count per material group and flatten submeshes
            // into a flat NativeArray<SubmeshCopyDesc> for the train job.
            var submeshDescList = new List<SubmeshCopyDesc>();
            var materialMeshIndexStart = new int[materialOrder.Count];
            var materialMeshIndexCount = new int[materialOrder.Count];
            var totalCombinedIndices = 0;

            // Lays index ranges out material by material, with each group's submeshes back to
            // back. Example: material A with submeshes of 36 and 12 indices and material B with 6
            // gives descriptors starting at 0, 36 and 48, group starts 0 and 48, counts 48 and 6,
            // and a total of 54.
            for (var matIdx = 0; matIdx < materialOrder.Count; matIdx++)
            {
                materialMeshIndexStart[matIdx] = totalCombinedIndices;
                var subList = subMeshesPerMaterial[materialOrder[matIdx]];
                foreach (var combineData in subList)
                {
                    var subMesh = combineData.meshFilter.sharedMesh.GetSubMesh(combineData.subMeshIndex);
                    // The index count comes from the source submesh descriptor and is narrowed to
                    // int.
                    var count = (int)subMesh.indexCount;
                    var desc = new SubmeshCopyDesc
                    {
                        goIndex = combineData.goIndex,
                        subMeshIndex = combineData.subMeshIndex,
                        dstIndexStart = totalCombinedIndices
                    };
                    submeshDescList.Add(desc);
                    totalCombinedIndices += count;
                }
                materialMeshIndexCount[matIdx] = totalCombinedIndices - materialMeshIndexStart[matIdx];
            }

            var totalIndices = totalCombinedIndices;
            // No indices means no triangles, handled like the zero-vertex case.
            if (totalIndices == 0)
            {
                jobVertexStarts.Dispose();
                jobObjectToWorld.Dispose();
                Destroy(combinerRootCached);
                ResetCachedParentTransforms(tempValidParents, in originalTransformsBackup, in originalPositionsBackup, in originalRotationsBackup, in originalScalesBackup);
                onComplete?.Invoke(false);
                yield break;
            }

            // build NativeArray from list
            var jobSubmeshDescs = new NativeArray<SubmeshCopyDesc>(submeshDescList.Count, Allocator.TempJob);
            for (var i = 0; i < submeshDescList.Count; i++)
            {
                jobSubmeshDescs[i] = submeshDescList[i];
            }

            // collect source meshes
            var meshes = new List<Mesh>(goCount);
            // Built in _validGameObjects order, so element i of the read-only mesh data lines up
            // with vertex start i and matrix i.
            for (var i = 0; i < goCount; i++)
            {
                meshes.Add(_validGameObjects[i].meshFilter.sharedMesh);
            }

            // Read-only views of the source meshes plus one writable mesh buffer for the result.
            var sourceMeshDataArray = Mesh.AcquireReadOnlyMeshData(meshes);
            var destMeshDataArray = Mesh.AllocateWritableMeshData(1);
            var destMeshData = destMeshDataArray[0];

            // The result's vertex layout holds only a float3 position in stream 0, so source UVs,
            // colors and normals are not carried over; normals are recalculated later.
            destMeshData.SetVertexBufferParams(totalCombinedVertices, new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0));
            // This path always uses 32-bit indices, whatever the vertex total.
            destMeshData.SetIndexBufferParams(totalIndices, IndexFormat.UInt32);

            // -------------------------------------------------------------------------
            // Job 1: transform all vertices in parallel across all source meshes
            var transformJob = new TransformVerticesJob
            {
                sourceMeshData = sourceMeshDataArray,
                destMeshData = destMeshData,
                vertexStarts = jobVertexStarts,
                objectToWorld = jobObjectToWorld
            };

            const int batchCount = 1;
            // One job iteration per source object, in batches of one.
            var transformHandle = transformJob.Schedule(goCount, batchCount);

            // Job 2: copy submesh indices in parallel — depends on vertex positions being final
            // Combined train job: all submeshes in one job
            var selectedSubmeshCount = jobSubmeshDescs.Length;
            var trainJob = new CopySubmeshIndicesJob
            {
                sourceMeshData = sourceMeshDataArray,
                destMeshData = destMeshData,
                vertexStarts = jobVertexStarts,
                submeshDescs = jobSubmeshDescs,
            };
            // Index copying runs once per descriptor and is scheduled after the vertex transform.
            // Complete blocks this frame until both jobs finish, before any result is read.
            var buildJobHandle = trainJob.Schedule(selectedSubmeshCount, batchCount, transformHandle);
            buildJobHandle.Complete();

            // Submesh i of the result spans material i's index range, matching the renderer
            // material order set later. The flags skip validation and bounds work, since bounds
            // are recalculated once after the mesh is applied.
            destMeshData.subMeshCount = materialOrder.Count;
            for (var matIdx = 0; matIdx < materialOrder.Count; matIdx++)
            {
                var descriptor = new SubMeshDescriptor(materialMeshIndexStart[matIdx], materialMeshIndexCount[matIdx])
                {
                    topology = MeshTopology.Triangles,
                };
                destMeshData.SetSubMesh(matIdx, descriptor, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontRecalculateBounds);
            }

            // Cleanup (NOT in idempotent stage)
            // 
            // Source mesh must be released before destroying the source GameObjects.
            sourceMeshDataArray.Dispose();
            // Native inputs are released only after Complete, since the jobs read them until then.
            jobVertexStarts.Dispose();
            jobObjectToWorld.Dispose();
            jobSubmeshDescs.Dispose();
            // Do NOT use `using` here — ApplyAndDisposeWritableMeshData takes ownership of the
            // NativeArrays and will invalidate destMeshDataArray before Mesh.Dispose runs.

            var finalMesh = new Mesh { name = gameObject.name + "_TempMerge_Jobs_" + _targetDesignID };
            // Moves the written buffer into the new mesh; destMeshData is not usable after this
            // call.
            Mesh.ApplyAndDisposeWritableMeshData(destMeshDataArray, finalMesh, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontRecalculateBounds);

            
            // Bounds and normals are rebuilt from the positions; tangents are rebuilt only when
            // kept and cleared otherwise.
            finalMesh.RecalculateBounds();
            finalMesh.RecalculateNormals();

            if (!_isRemoveFinalMeshTangents)
                finalMesh.RecalculateTangents();

            if (_isRemoveFinalMeshTangents) finalMesh.tangents = null;
            if (_isRemoveFinalMeshColor) finalMesh.colors = null;
            if (_isRemoveFinalMeshUV)
            {
                finalMesh.uv = null;
                finalMesh.uv2 = null;
                finalMesh.uv3 = null;
                finalMesh.uv4 = null;
            }

            // Simplification runs only if enabled and the device is not low memory. The coroutine
            // waits for the async task, and a new cancellation source is stored each time it
            // starts.
            if (_isEnableSimplifyBeforeCombine && !_isDeviceLowMemory)
            {
                _simplifycancellationTokenSource = new CancellationTokenSource();
                yield return InitRuntimeProgressMeshAsync(finalMesh, _simplifycancellationTokenSource.Token).ToCoroutine();
            }

            // Mesh and materials are assigned together; materialOrder lines up with the submesh
            // order set above.
            holderMeshFilter.sharedMesh = finalMesh;
            holderMeshFilter.sharedMesh.name = finalMesh.name;
            holderMeshRenderer.sharedMaterials = materialOrder.ToArray();

            // Origin shift runs unless local settings exist and disable it; null settings keep it
            // on.
            if (_localSettings == null || !_localSettings.disableOriginShift) DesignDisplayFSMHelper.ShiftOriginToGeometryOrigin(holderMeshFilter.sharedMesh);

            // set to original
            _combinerRoot.position = tempRootPosition;
            _combinerRoot.rotation = tempRootRotation;
            _combinerRoot.localScale = tempRootScale;

            // restore original parent
            ResetCachedParentTransforms
            (
                tempValidParents,
                in originalTransformsBackup,
                in originalPositionsBackup,
                in originalRotationsBackup,
                in originalScalesBackup
             );

            // Success is reported only after the parents are back at their saved transforms.
            onComplete?.Invoke(true);
        }

        // fallback CPU path using Mesh.CombineMeshes
        protected override IEnumerator CombineMeshesIEumCustom(List<Transform> targetParents, bool includeNestedChildren, bool includeInactiveChildren, Action<bool> onComplete)
        {
            // first -- detect existing source mesh components - this applies to the meshes created by jobs coroutine
            if (gameObject.GetComponent<MeshFilter>() != null || gameObject.GetComponent<MeshRenderer>() != null)
            {
                // Same guard as the jobs path; below, null and empty parent lists are checked
                // separately and both fail without a log.
                Debug.LogError("[DesignDisplayFSM]: found existing mesh components, aborted.");
                onComplete?.Invoke(false);
                yield break;
            }

            // check validity for the collected parents
            if (targetParents == null)
            {
                onComplete?.Invoke(false);
                yield break;
            }

            if (targetParents.Count == 0)
            {
                onComplete?.Invoke(false);
                yield break;
            }

            // iterate the parents to collect their children; NOT the mesh data since it's not yet ready
            var tempValidParents = new HashSet<Transform>();
            // Duplicate parents collapse here as in the jobs path.
            foreach (var parent in targetParents)
            {
                tempValidParents.Add(parent);
            }

            // get mesh filter & renderer for further transform ops
            var validsGameObjectsWithMesh = GetValidatedTargetGameObjects(tempValidParents, includeNestedChildren, includeInactiveChildren);

            if (validsGameObjectsWithMesh.Length == 0)
            {
                Debug.LogError("[DesignDisplayFSM]: No valid, meshed GameObjects were found in the target GameObjects list, aborted.");
                onComplete?.Invoke(false);
                yield break;
            }

            // wait for a frame
            yield return null;

            // -------------------------------------------------------------------------
            // origin shift

            // note:
            // the origin shift code in the framework will check the parent transform
            // of the avaliable mesh filter, wihthout a valid parent it will throw error
            var tempRootTransform = _designRoot.transform.parent;
            var tempRootPosition = tempRootTransform.position;
            var tempRootRotation = tempRootTransform.rotation;
            var tempRootScale = tempRootTransform.localScale;

            // Parents go to the origin here; no early return follows, so the restore at the end
            // always runs on this path.
            var tempCachedParentTransformDetails = GetCachedParentTransformAndSetToOrigin(tempValidParents);
            var originalTransformsBackup = tempCachedParentTransformDetails.Item1;
            var originalPositionsBackup = tempCachedParentTransformDetails.Item2;
            var originalRotationsBackup = tempCachedParentTransformDetails.Item3;
            var originalScalesBackup = tempCachedParentTransformDetails.Item4;

            // -------------------------------------------------------------------------
            // gather all unique materials first (prevents per-vertex data duplication)
            var uniqueMaterials = new List<Material>();
            for (var i = 0; i < validsGameObjectsWithMesh.Length; i++)
            {
                foreach (var material in validsGameObjectsWithMesh[i].meshRenderer.sharedMaterials)
                {
                    if (material != null && !uniqueMaterials.Contains(material))
                    {
                        uniqueMaterials.Add(material);
                    }
                }
            }

            var tempMaterialRemapDic = DeduplicateMaterials(uniqueMaterials.ToArray());

            // -------------------------------------------------------------------------
            // Group submeshes by material while preserving material assignment
            var subMeshesPerMaterial = new Dictionary<Material, List<SubMeshToCombine>>();
            var materialOrder = new List<Material>(); // Preserve order to match submeshes to materials

            // Unlike the jobs path, every meshed object is used, and goIndex is its position in
            // validsGameObjectsWithMesh; the combine below reads the stored transform and mesh,
            // not this index.
            for (var goIndex = 0; goIndex < validsGameObjectsWithMesh.Length; goIndex++)
            {
                var go = validsGameObjectsWithMesh[goIndex];

                for (var subMeshIndex = 0; subMeshIndex < go.meshFilter.sharedMesh.subMeshCount; subMeshIndex++)
                {
                    var material = go.meshRenderer.sharedMaterials[subMeshIndex];
                    var targetMaterial = material;

                    if (material != null && tempMaterialRemapDic != null && tempMaterialRemapDic.TryGetValue(material, out var mappedMaterial))
                        targetMaterial = mappedMaterial;

                    if (targetMaterial == null) continue;

                    if (!subMeshesPerMaterial.TryGetValue(targetMaterial, out var submeshList))
                    {
                        submeshList = new List<SubMeshToCombine>();
                        subMeshesPerMaterial[targetMaterial] = submeshList;
                        materialOrder.Add(targetMaterial);
                    }

                    submeshList.Add(new SubMeshToCombine(
                        goIndex,
                        go.gameObject.transform,
                        go.meshFilter,
                        go.meshRenderer,
                        subMeshIndex
                    ));
                }
            }

            var combinerRootCached = new GameObject("CombinedDesign_" + _targetDesignID);
            _combinerRoot = combinerRootCached.transform;

            var holderMeshFilter = this._combinerRoot.gameObject.GetComponent<MeshFilter>();
            if (holderMeshFilter == null) holderMeshFilter = this._combinerRoot.gameObject.AddComponent<MeshFilter>();
            var holderMeshRenderer = this._combinerRoot.GetComponent<MeshRenderer>();
            if (holderMeshRenderer == null) holderMeshRenderer = this._combinerRoot.gameObject.AddComponent<MeshRenderer>();

            // --------------------------------------------------------------------------------
            // MAIN STEP: combine submesh group BY MATERIAL - NOT GameObject
            //
            // idempotent step

            var vertexCountInValidsGameObjects = 0;
            // Summed over all meshed objects, including any whose submeshes were dropped, this
            // total picks one index format for every intermediate mesh and for the final mesh.
            foreach (var validGameObjectWithMesh in validsGameObjectsWithMesh)
            {
                vertexCountInValidsGameObjects += validGameObjectWithMesh.meshFilter.sharedMesh.vertexCount;
            }

            var combinedSubmehesPerMaterial = new List<Mesh>(materialOrder.Count);
            // First pass: one mesh per material, merging its submeshes into a single submesh and
            // baking each source's local-to-world matrix taken at the origin pose.
            foreach (var material in materialOrder)
            {
                var materialSubmeshes = subMeshesPerMaterial[material];

                var combineInstances = new List<CombineInstance>(materialSubmeshes.Count);

                for (var i = 0; i < materialSubmeshes.Count; i++)
                {
                    var submeshData = materialSubmeshes[i];

                    var tempCombineInstance = new CombineInstance
                    {
                        mesh = submeshData.meshFilter.sharedMesh,
                        subMeshIndex = submeshData.subMeshIndex,
                        transform = submeshData.transform.localToWorldMatrix
                    };

                    combineInstances.Add(tempCombineInstance);
                }

                var combinedMesh = new Mesh();
                combinedMesh.name = "Combined_SubMesh_" + (material?.name ?? "null");
                // 16-bit indices when the total vertex count is at most
                // MAX_VERTICES_FOR_16BITS_MESH, otherwise 32-bit.
                if (vertexCountInValidsGameObjects <= MAX_VERTICES_FOR_16BITS_MESH)
                {
                    combinedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt16;
                }
                else
                {
                    combinedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                }

                combinedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
                combinedSubmehesPerMaterial.Add(combinedMesh);

                yield return null; // Yield after each material to spread work
            }

            // Second pass: each per-material mesh becomes one instance with an identity transform,
            // since its vertices are already baked.
            var materialCombineInstances = new List<CombineInstance>(combinedSubmehesPerMaterial.Count);
            foreach (var material in combinedSubmehesPerMaterial)
            {
                var tempCombineInstance = new CombineInstance
                {
                    mesh = material,
                    subMeshIndex = 0,
                    transform = Matrix4x4.identity
                };
                materialCombineInstances.Add(tempCombineInstance);
            }

            var finalMesh = new Mesh();
            finalMesh.name = gameObject.name + "_TempMerge";

            if (vertexCountInValidsGameObjects <= MAX_VERTICES_FOR_16BITS_MESH)
            {
                finalMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt16;
            }
            else
            {
                finalMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }

            // mergeSubMeshes false keeps one submesh per instance, so submesh i of the result uses
            // material i of materialOrder; useMatrices false ignores the identity transforms.
            finalMesh.CombineMeshes(materialCombineInstances.ToArray(), false, false);
            finalMesh.RecalculateBounds();
            finalMesh.RecalculateNormals();

            // As in the jobs path, tangents are rebuilt only when kept and cleared otherwise.
            if (!_isRemoveFinalMeshTangents)
                finalMesh.RecalculateTangents();

            if (_isRemoveFinalMeshTangents) finalMesh.tangents = null;
            if (_isRemoveFinalMeshColor) finalMesh.colors = null;
            if (_isRemoveFinalMeshUV)
            {
                finalMesh.uv = null;
                finalMesh.uv2 = null;
                finalMesh.uv3 = null;
                finalMesh.uv4 = null;
            }

            // Same simplification gate as the jobs path: enabled and not low memory.
            if (_isEnableSimplifyBeforeCombine && !_isDeviceLowMemory)
            {
                _simplifycancellationTokenSource = new CancellationTokenSource();
                yield return InitRuntimeProgressMeshAsync(finalMesh, _simplifycancellationTokenSource.Token).ToCoroutine();
            }

            holderMeshFilter.sharedMesh = finalMesh;
            holderMeshRenderer.sharedMaterials = materialOrder.ToArray();

            // Per-material intermediate meshes are destroyed only after the final mesh holds their
            // data.
            foreach (var combinedSubmesh in combinedSubmehesPerMaterial)
            {
                if (combinedSubmesh != null)
                {
                    Destroy(combinedSubmesh);
                }
            }

            // Origin shift runs unless local settings exist and disable it.
            if (_localSettings == null || !_localSettings.disableOriginShift) DesignDisplayFSMHelper.ShiftOriginToGeometryOrigin(holderMeshFilter.sharedMesh);

            // set to original
            _combinerRoot.position = tempRootPosition;
            _combinerRoot.rotation = tempRootRotation;
            _combinerRoot.localScale = tempRootScale;

            // restore original parent
            ResetCachedParentTransforms
            (
                tempValidParents,
                in originalTransformsBackup,
                in originalPositionsBackup,
                in originalRotationsBackup,
                in originalScalesBackup
            );

            // Success is reported after the parents are restored.
            onComplete?.Invoke(true);
        }
    }
}
