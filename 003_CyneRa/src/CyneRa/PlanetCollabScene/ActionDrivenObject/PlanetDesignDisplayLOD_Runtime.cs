using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Custom.Editor;
using Custom.PriorityEventService;
using Cysharp.Threading.Tasks;
using CyneRa.PlanetCollabScene.DataCaching;
using CyneRa.PlanetCollabScene.PlanetParticleSystem;
using UnityEngine;
using Color =UnityEngine.Color;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    /// <summary>
	/// A special implementation of the DesignDisplayLOD for Planet collaboration scene, which is project specific and not intended to be used as a general DesignDisplayLOD.
	/// </summary>
    public class PlanetDesignDisplayLOD_Runtime : Common.DesignDisplayLOD_Runtime
    {
        [Header("Planet Settings")]
        [SerializeField] private bool _enableAutoFailDebugMode;
        [SerializeField] private float _autoFailRate = 0.5f;
        [SerializeField] private float _autoTimeOutRate = 0.5f;
        [SerializeField] private int _autoTimeOutTime = 40000;
        
        [Header("Planet Components")] 
        [SerializeField] private EventNotifier _externalEventNotifier;
        [SerializeField] private MemorySizeToIntSerializableDictionaryScriptable _deviceMemorySizeTable;
        
        [Header("Runtime Datas")] 
        [InspectorReadOnly, SerializeField] private string _designId;
        [InspectorReadOnly, SerializeField] private bool _isDeviceLowMemory;

        /// <summary>
        /// Tracking the active culling / de-culling particle effects.
        /// </summary>
        private string _activeDeCullingParticleId;
        private string _activeCullingParticleId;

        /// <summary>
        /// Memory budget used to decide whether a design is too big to keep mesh colliders
        /// (low-memory path only). Approximated from the target mesh:
        /// vertexCount * (position + normal + 2 uvs = 32 bytes) + indices * 4 bytes.
        /// Anything at or above this gets a box collider instead of a mesh collider.
        /// </summary>
        private const float LowMemoryOversizedMeshBudgetMB = 20f;

        #region Unity Life Cycle

        protected override void OnDestroy()
        {
            base.OnDestroy();
            DisposeActiveDeCullingSFX();
            DisposeActiveCullingSFX();
        }

        #endregion

        #region Runtime Datas

        // Note : It is here to match the assignment sequence, because it needs to assign the planet design id before anything.
        public override bool SetRuntimeDatas(object targetData, Camera targetCam, Mesh targetMesh, Material[] targetMats, bool enableCollision, bool isSimpleDesign,bool forceRegenerate)
        {
            _status = Common.DesignDisplayLOD_Runtime.Status.None;
            
            _designId = (string) targetData;
            _targetCamera = targetCam;
            if (_targetCamera == null)
            {
                _targetCamera = Camera.main;
            }
           
            if (targetMesh != null)
            {
                _localMeshFilter.sharedMesh = targetMesh;
            }

            if (targetMats != null)
            {
                _localMeshRenderer.sharedMaterials = targetMats;
            }
            
            _targetRenderer = GetComponentInChildren<Renderer>();

            GetDeviceMemoryTable();

            // A mesh collider over a huge design is an oversized memory burden on low-memory
            // devices, so from this point on those use a box collider sized to the design
            // mesh's bounds instead.
            bool useBoxCollider = _isDeviceLowMemory && IsMeshOverMemoryBudget(targetMesh);

            if (enableCollision)
            {
                if (useBoxCollider)
                {
                    Debug.LogWarning($"[{nameof(PlanetDesignDisplayLOD_Runtime)}]: design '{_designId}' exceeds the low-memory mesh budget ({LowMemoryOversizedMeshBudgetMB}MB); using a box collider instead of a mesh collider.");
                    SetupOversizedMeshBoxCollider(targetMesh);
                }
                else
                {
                    // Make sure any previously baked box collider is gone before (re)using the mesh collider path.
                    RemoveOversizedBoxCollider();
                    if (_localMeshCollider == null)
                    {
                        _localMeshCollider = _localMeshFilter.gameObject.AddComponent<MeshCollider>();
                    }
                }
            }
            else
            {
                RemoveOversizedBoxCollider();
                if (_localMeshCollider != null)
                {
                    Destroy(_localMeshCollider);
                    _localMeshCollider = null;
                }
            }
            
            // Choose different processes for simple design or device with low memory....
            if (isSimpleDesign || _isDeviceLowMemory)
            {
                var tempHighestLevelSettings = _lodLevelSettings[^1];
                _lodLevelSettings.Clear();
                _lodLevelSettings.Add(tempHighestLevelSettings);
            }
            
            if (!PlanetCollabDataCachingHelper.HasFoundLODMeshes(_designId, 0) || forceRegenerate)
            {
                if (isSimpleDesign || _isDeviceLowMemory)  // No need to use LOD process....
                {
                    _status = Common.DesignDisplayLOD_Runtime.Status.Initializing;
                    _cancellationTokenSource ??= new CancellationTokenSource();
                    InitNoLODProcessAsync().ContinueWith(async result =>
                    {
                        if (result)
                        {
                            result = await UpdateVisuals(0, _cancellationTokenSource.Token);
                        }
                        
                        if (result)
                        {
                            return;
                        }

                        // Any error, clear all disk caching caches and setting the status back to none and waiting for the outer to dispose.
                        // Remove local disk caches... Must be called before the status been set to RequestRespawn because it implies that it has ended this task.
                        RemoveAllLocalDiskCaches(_designId);
                        _status = Common.DesignDisplayLOD_Runtime.Status.RequestRespawn;
                    });
                }
                else
                {
                    _status = Common.DesignDisplayLOD_Runtime.Status.Initializing;
                    _cancellationTokenSource ??= new CancellationTokenSource();
                    InitLODGenerationProcessAsync(_cancellationTokenSource.Token).ContinueWith(() =>
                    {
                        TryUpdateVisualsInstant(0);
                    });
                }
            }
            else
            {
                _status = Common.DesignDisplayLOD_Runtime.Status.RequestToUpdateLOD;
                _cancellationTokenSource ??= new CancellationTokenSource();
                UpdateVisuals(0, _cancellationTokenSource.Token).ContinueWith(result =>
                {
                    if (result)
                    {
                        return;
                    }
                    
                    // Any error, clear all disk caching caches and setting the status back to none and waiting for the outer to dispose.
                    // Remove local disk caches... Must be called before the status been set to RequestRespawn because it implies that it has ended this task.
                    RemoveAllLocalDiskCaches(_designId);
                    _status = Common.DesignDisplayLOD_Runtime.Status.RequestRespawn;
                });
            }

            // Inform the outer a request of design respawn anyway.
            return true;
        }

        /// <summary>
        /// Estimates whether a mesh would blow the low-memory budget so a mesh collider is skipped.
        /// 32 bytes/vertex = 3 float position + 3 float normal + 2 float uv, 4 bytes per triangle index.
        /// </summary>
        private bool IsMeshOverMemoryBudget(Mesh mesh)
        {
            if (mesh == null)
            {
                return false;
            }

            long vertexCount = mesh.vertexCount;
            long totalIndexCount = 0L;
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                totalIndexCount += mesh.GetIndexCount(i);
            }

            long estimatedBytes = (vertexCount * 32L) + (totalIndexCount * 4L);
            long budgetBytes = (long)(LowMemoryOversizedMeshBudgetMB * 1024 * 1024);
            return estimatedBytes >= budgetBytes;
        }

        /// <summary>
        /// Replaces the mesh collider with a plain box collider sized to the design mesh's
        /// bounds. It keeps the collision cheap regardless of the mesh complexity.
        /// </summary>
        private void SetupOversizedMeshBoxCollider(Mesh previewMesh)
        {
            // Drop any leftover mesh collider so the low-memory path never keeps a heavy collider.
            if (_localMeshCollider != null)
            {
                Destroy(_localMeshCollider);
                _localMeshCollider = null;
            }

            if (_localMeshFilter == null)
            {
                return;
            }

            BoxCollider boxCollider = _localMeshFilter.gameObject.GetComponent<BoxCollider>();
            if (boxCollider == null)
            {
                boxCollider = _localMeshFilter.gameObject.AddComponent<BoxCollider>();
            }

            // Prefer the authored mesh bounds; fall back to a unit cube so the collider is never empty.
            Bounds bounds = previewMesh != null ? previewMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            boxCollider.center = bounds.center;
            boxCollider.size = bounds.size;
        }

        private void RemoveOversizedBoxCollider()
        {
            if (_localMeshFilter == null)
            {
                return;
            }

            BoxCollider boxCollider = _localMeshFilter.gameObject.GetComponent<BoxCollider>();
            if (boxCollider != null)
            {
                Destroy(boxCollider);
            }
        }

        #endregion

        #region LOD Generation

        protected override async UniTask InitLODGenerationProcessAsync(CancellationToken cancellationToken)
        {
            if (await CollectMeshesAndGenerateLODsAync(cancellationToken) == false)
            {
	            Debug.LogError($"[DesignDisplayLOD_Runtime]: design '{_designId}' failed to collect/generate LOD meshes (no usable source mesh)... {DescribeSourceMeshState()}");
                _status = Common.DesignDisplayLOD_Runtime.Status.RequestRespawn;
                return;
            }

            if (_localProgressiveMesh == null || _localProgressiveMesh.lod_meshes_dic == null)
            {
                Debug.LogError("[DesignDisplayLOD_Runtime]: design '" + _designId + "' has null progressive mesh...");
                _status = Common.DesignDisplayLOD_Runtime.Status.RequestRespawn;
                return;
            }
            
            if(_localProgressiveMesh.lod_meshes_dic.Count != 1)
            {
	            Debug.LogError($"[{nameof(Common.DesignDisplayLOD_Runtime)}]: design '{_designId}' expected exactly 1 mesh table but got {_localProgressiveMesh.lod_meshes_dic.Count}...");
	            _status = Common.DesignDisplayLOD_Runtime.Status.RequestRespawn;
	            return;
            }
            
            var tempLODMeshes = GetGeneratedLODMeshes();
            if (tempLODMeshes == null || tempLODMeshes.Count == 0)
            {
                Debug.LogError("[DesignDisplayLOD_Runtime]: design '" + _designId + "' has no generated LOD meshes...");
                _status = Common.DesignDisplayLOD_Runtime.Status.RequestRespawn;
                return;
            }
            
            _originalBounds = _targetRenderer.bounds;
            
            // Save materials....
            var tempMatFileNames = new List<string>();
            var tempDataRootPath = PlanetCollabDataCachingHelper.GetDataRootPath();
            for (var tempMatIndex = 0; tempMatIndex < _targetRenderer.sharedMaterials.Length; tempMatIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                var tempTargetMaterial = _targetRenderer.sharedMaterials[tempMatIndex];
                var tempFileName = $"{_designId}_{tempMatIndex}.mat";
                tempMatFileNames.Add(tempFileName);
                var tempTargetPath = Path.Combine(tempDataRootPath,tempFileName);
                await PlanetCollabDataCachingHelper.SaveMaterialAsync(new TCP2MaterialData(tempTargetMaterial),tempTargetPath);
            }

            // Save generated mesh....
            for (var tempMatIndex = 0; tempMatIndex < tempLODMeshes.Count; tempMatIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                var tempTargetMesh = tempLODMeshes[tempMatIndex];
                var tempTriangles = new List<int[]>();
                for (var i = 0; i < tempTargetMesh.subMeshCount; i++)
                {
                    tempTriangles.Add(tempTargetMesh.GetTriangles(i));
                }
                
                var tempTargetPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, tempMatIndex); 
                await PlanetCollabDataCachingHelper.SaveMeshAsync(new PlanetMeshCachingData(tempTargetMesh.vertices,tempTriangles,tempMatFileNames,tempTargetMesh.normals),tempTargetPath);
            }
            
            FreeVisualDatas();
            
            _currentTimeToInterval = UnityEngine.Random.value * _updateInterval; // Randomize the time interval at loading for monitoring the RuntimeLOD
            _currentLODLevel = -1;                                       // Note : It must update the visuals at least 1 time.
            _status = Common.DesignDisplayLOD_Runtime.Status.Idle;
        }

        /// <summary>
        /// Diagnostic snapshot of every MeshFilter under this root at the time the LOD load fails.
        /// This pinpoints WHY the collection came up empty: nothing present at all vs. filters
        /// present but carrying a null shared mesh. Those two cases have different fixes.
        /// </summary>
        private string DescribeSourceMeshState()
        {
            var filtersActive = transform.GetComponentsInChildren<MeshFilter>(false);
            var filtersIncludingInactive = transform.GetComponentsInChildren<MeshFilter>(true);

            string summary = $"[diagnostic] activeMeshFilters={filtersActive.Length}, totalMeshFilters(incl. inactive)={filtersIncludingInactive.Length}";
            for (int i = 0; i < filtersIncludingInactive.Length; i++)
            {
                var filter = filtersIncludingInactive[i];
                var mesh = filter.sharedMesh;
                if (mesh == null)
                {
                    summary += $" | [{i}] '{filter.name}' active={filter.gameObject.activeInHierarchy} sharedMesh=NULL";
                }
                else
                {
                    int indexCount = 0;
                    for (int s = 0; s < mesh.subMeshCount; s++)
                    {
                        indexCount += (int)mesh.GetIndexCount(s);
                    }

                    summary += $" | [{i}] '{filter.name}' active={filter.gameObject.activeInHierarchy} mesh='{mesh.name}' verts={mesh.vertexCount} subMeshes={mesh.subMeshCount} tris={indexCount / 3}";
                }
            }

            return summary;
        }
        
        protected async UniTask<bool> InitNoLODProcessAsync()
        {
            if (_localMeshFilter == null)
            {
                return false;
            }
            
            if (_localMeshFilter.sharedMesh == null)
            {
                return false;
            }
            
            if (_targetRenderer == null)
            {
                return false;
            }

            if (_targetRenderer.sharedMaterials == null)
            {
                return false;
            }
            
            if (_targetRenderer.sharedMaterials.Length == 0)
            {
                return false;
            }
            
            _originalBounds = _targetRenderer.bounds;
            
            // Save materials....
            var tempMatFileNames = new List<string>();
            var tempDataRootPath = PlanetCollabDataCachingHelper.GetDataRootPath();
            for (var tempMatIndex = 0; tempMatIndex < _targetRenderer.sharedMaterials.Length; tempMatIndex++)
            {
                var tempTargetMaterial = _targetRenderer.sharedMaterials[tempMatIndex];
                var tempFileName = $"{_designId}_{tempMatIndex}.mat";
                tempMatFileNames.Add(tempFileName);
                var tempTargetPath = Path.Combine(tempDataRootPath,tempFileName);
                await PlanetCollabDataCachingHelper.SaveMaterialAsync(new TCP2MaterialData(tempTargetMaterial),tempTargetPath);
            }
            
            // Save the mesh, no need to separate sub meshes...
            var tempTargetMesh = _localMeshFilter.sharedMesh;
            var tempMeshPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, 0); 
            var triangles = new List<int[]>();
            for (var i = 0; i < tempTargetMesh.subMeshCount; i++)
            {
                triangles.Add(tempTargetMesh.GetTriangles(i));
            }
            await PlanetCollabDataCachingHelper.SaveMeshAsync(new PlanetMeshCachingData(tempTargetMesh.vertices,triangles,tempMatFileNames,tempTargetMesh.normals),tempMeshPath);
            
            FreeVisualDatas();
            
            _currentTimeToInterval = UnityEngine.Random.value * _updateInterval; // Randomize the time interval at loading for monitoring the RuntimeLOD
            _currentLODLevel = -1;
            _status = Common.DesignDisplayLOD_Runtime.Status.Idle;
            
            return true;
        }
        
        #endregion

        #region Visuals

        protected override async UniTask<bool> UpdateVisuals(int expectLevel, CancellationToken cancellationToken)
        {
            _status = Common.DesignDisplayLOD_Runtime.Status.LoadingLOD;
            
            // Note : Only the highest level which will be used as render visuals.... 
            var targetPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, expectLevel); 
            if (!File.Exists(targetPath))
            {
                // Fall back....
                Debug.LogError($"[DesignDisplayLOD_Runtime]: expect level lod file not found, fall back to zero...");
                targetPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, 0); 
                if (!File.Exists(targetPath))
                {
                    Debug.LogError($"[DesignDisplayLOD_Runtime]: no merged mesh LOD found...");
                    return false;
                }
            }
            
            // Update rendering meshes....
            var tempMeshDataPair =
                await PlanetCollabDataCachingHelper.LoadMeshAsync(targetPath,true);
            if (!tempMeshDataPair.Item1)
            {
                return false;
            }

            if (_localMeshFilter != null && _localMeshFilter.sharedMesh != null)
            {
                Destroy(_localMeshFilter.sharedMesh);
            }

            _localMeshFilter.sharedMesh = tempMeshDataPair.Item2;
                
            // Assign the lowest level as high precision collision....
            if (_localMeshCollider != null)
            {
                if (!_localMeshCollider.enabled)
                {
                    _localMeshCollider.enabled = true;
                }

                if (_localMeshCollider.sharedMesh == null)
                {
                    for (var i = 0; i < _lodLevelSettings.Count; i++)
                    {
                        var tempPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, i); 
                        if (!File.Exists(tempPath))
                        {
                            continue;
                        }
                        
                        var tempLoadPair = await PlanetCollabDataCachingHelper.LoadMeshAsync(tempPath, false);
                        if (!tempLoadPair.Item1)
                        {
                            continue;
                        }
                        
                        _localMeshCollider.sharedMesh = tempLoadPair.Item2;
                        _localMeshCollider.sharedMesh.UploadMeshData(true); // Free read/write mesh data .____.!..
                        break;
                    }
                }
            }
            
            // Update the materials....
            if (_localMeshRenderer.sharedMaterials == null || _localMeshRenderer.sharedMaterials.Length == 0 ||
                (_localMeshRenderer.sharedMaterials.Length == 1 && _localMeshRenderer.sharedMaterials[0] == null))
            {
                if (tempMeshDataPair.Item3.matFileNames != null && tempMeshDataPair.Item3.matFileNames.Count > 0)
                {
                    var tempMats = new Material[tempMeshDataPair.Item3.matFileNames.Count];
                    var tempSaveRootPath = PlanetCollabDataCachingHelper.GetDataRootPath();
                    for (var i = 0; i < tempMeshDataPair.Item3.matFileNames.Count; i++)
                    {
                        var tempMatFileName = tempMeshDataPair.Item3.matFileNames[i];
                        var tempMatPath = Path.Combine(tempSaveRootPath, tempMatFileName);
                        var tempMatLoadPair = await PlanetCollabDataCachingHelper.LoadMaterialAsync(tempMatPath);
                        if (!tempMatLoadPair.Item1)
                        {
                            return false;
                        }
                        
                        tempMats[i] = tempMatLoadPair.Item2.ToMaterial();
                    }
                    
                    _localMeshRenderer.sharedMaterials = tempMats;
                }
            }

            if (_enableAutoFailDebugMode)
            {
                var tempRandom = UnityEngine.Random.Range(0f, 1f);
                if (tempRandom <= _autoFailRate)
                {
                    Debug.LogError($"[{nameof(PlanetDesignDisplayLOD_Runtime)}]: triggering auto fail...");
                    return false;
                }
                else if (tempRandom <= _autoTimeOutRate)
                {
                    Debug.LogError($"[{nameof(PlanetDesignDisplayLOD_Runtime)}]: triggering auto timeout...");
                    await UniTask.Delay(_autoTimeOutTime, cancellationToken: cancellationToken, cancelImmediately: true); // Must tracking cancellation token
                    return false;
                }
            }
            
            _originalBounds = _targetRenderer.bounds;   // Note : It has been updated after the meshes been assigned....
            _status = Common.DesignDisplayLOD_Runtime.Status.Idle;
            OnLODMeshLoaded?.Invoke(this);
            return true;
        }
        
        protected override void RemoveAllLocalDiskCaches(string designId)
        {
            if (string.IsNullOrEmpty(designId))
            {
                return;
            }
            
            PlanetCollabDataCachingHelper.ClearTargetCaches(designId);
        }

        protected override void HandlesObjectsCulling(float evaluateValue)
        {
            bool tempToggleState = false;
            var tempLastLevelSettings = _lodLevelSettings[^1];
            switch (_cullingStrategy)
            {
                case Common.LODCullingType.UsingScreenRatio:
                    {
                        if (tempLastLevelSettings.triggerScreenRatio > evaluateValue)
                        {
                            tempToggleState = true;
                        }
                    }
                    break;
                case Common.LODCullingType.UsingDistance:
                    {
                        if (tempLastLevelSettings.triggerDistance < evaluateValue)
                        {
                            tempToggleState = true;
                        }
                    }
                    break;
            }

            bool previousCullState = _hasBeenCulled;

            // Manage visibility...
            if (!_neverCull)
            {
                if (_hasBeenCulled != tempToggleState)
                {
                    _targetRenderer.enabled = !tempToggleState;
                    _hasBeenCulled = tempToggleState;
                }
            }
            else
            {
                // Ensure the object is rendered if neverCull is enabled and it was previously culled
                if (_hasBeenCulled)
                {
                    _targetRenderer.enabled = true;
                    _hasBeenCulled = false;
                    TryUpdateVisualsInstant(_currentLODLevel);
                }
            }
            
            // Instantaneous switch must be handled after cull action...
            if (previousCullState != _hasBeenCulled)
            {
                var tempIsCulled = _hasBeenCulled;
                
                // Cancel any ongoing special effects...
                DisposeActiveDeCullingSFX();
                DisposeActiveCullingSFX();
                
                if (tempIsCulled)
                {
                    TriggerCullingSFX();
                }
                else
                {
                    TriggerDeCullingSFX();
                }
            }
        }

        private void TriggerCullingSFX()
        {
            if (!string.IsNullOrEmpty(_activeCullingParticleId))
            {
                return;
            }

            _activeCullingParticleId = Guid.NewGuid().ToString();
            _externalEventNotifier.NotifyEvent("RequestToSpawnParticle",new ParticleGenerateRequest()
            {
                requestId = _activeCullingParticleId,
                particleName = "ParticleName_DesignStartCulling", // Must match to the name defined in particle manager...
                position = new Vector3(transform.position.x,transform.position.y,transform.position.z),
                rotation = Quaternion.identity
            });
        }
        
        private void DisposeActiveCullingSFX()
        {
            if (string.IsNullOrEmpty(_activeCullingParticleId))
            {
                return;
            }
            
            _externalEventNotifier.NotifyEvent("DisposeParticleEffect",new CustomEventData(_activeCullingParticleId));
            _activeCullingParticleId = string.Empty;
        }
        
        private void TriggerDeCullingSFX()
        {
            if (!string.IsNullOrEmpty(_activeDeCullingParticleId))
            {
                return;
            }

            _activeDeCullingParticleId = Guid.NewGuid().ToString();
            _externalEventNotifier.NotifyEvent("RequestToSpawnParticle",new ParticleGenerateRequest()
            {
                requestId = _activeDeCullingParticleId,
                particleName = "ParticleName_DesignStartDeCulling", // Must match to the name defined in particle manager...
                position = new Vector3(transform.position.x,transform.position.y,transform.position.z),
                rotation = Quaternion.identity
            });
        }
        
        private void DisposeActiveDeCullingSFX()
        {
            if (string.IsNullOrEmpty(_activeDeCullingParticleId))
            {
                return;
            }
            
            _externalEventNotifier.NotifyEvent("DisposeParticleEffect",new CustomEventData(_activeDeCullingParticleId));
            _activeDeCullingParticleId = string.Empty;
        }

        #endregion

        /// <summary>
        /// 将设备内存值用于对比
        /// </summary>
        private void GetDeviceMemoryTable()
        {
            if (_deviceMemorySizeTable == null)
            {
                _isDeviceLowMemory = false;
                return;
            }

            var tempMemoryComparingType = PlanetCollabDataCachingHelper.GetDeviceMemoryScore(
                _deviceMemorySizeTable.MemorySizeToIntSerializableDictionary,_deviceMemorySizeTable.isDebugMode);
            switch (tempMemoryComparingType)
            {
                case Common.DeviceMemorySizeType.BelowOrEqual_1GB:
                    _isDeviceLowMemory = true;
                    break;
                case Common.DeviceMemorySizeType.BelowOrEqual_2GB:
                    _isDeviceLowMemory = true;
                    break;
                case Common.DeviceMemorySizeType.BelowOrEqual_4GB:
                    _isDeviceLowMemory = true;
                    break;
                case Common.DeviceMemorySizeType.Above_16GB: // > 4GB
                default:
                    _isDeviceLowMemory = false;
                    break;
            }
        }
    }
}
