/*
 * Shows a player's outfit design as a level-of-detail mesh whose levels are cached on disk per
 * design id and swapped as the camera view changes. SetRuntimeDatas is the entry point: it binds
 * the player's skinned renderer, the camera, mesh and materials, decides whether to keep one or
 * all LOD levels, and then either builds the cache (InitLODGenerationProcessAsync or
 * InitNoLODProcessAsync) or loads it directly. UpdateVisuals reads a cached level back into the
 * local mesh filter, collider and renderer. Culling and LOD choice are measured from the player's
 * skinned renderer bounds rather than from the displayed mesh. Load failures clear the design's
 * cache and set Status.RequestRespawn.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Custom.Editor;
using CyneRa.Common;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.DataCaching;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetOutfitDesignDisplayLODRuntime : DesignDisplayLOD_Runtime
    {
        /// <summary>
        /// Debug-only switches: with auto-fail mode on, UpdateVisuals draws one random value in [0,
        /// 1]. It fails at once when the value is at or below _autoFailRate. Otherwise, when the
        /// value is at or below _autoTimeOutRate, it waits _autoTimeOutTime milliseconds and then
        /// fails.
        /// </summary>
        [HeaderAttribute("Planet Settings")]
        [SerializeField]
        private bool _enableAutoFailDebugMode = false;

        [SerializeField]
        private float _autoFailRate = 0.5f;

        [SerializeField]
        private float _autoTimeOutRate = 0.5f;

        [SerializeField]
        private int _autoTimeOutTime = 40000;

        /// <summary>
        /// Memory-size table handed to GetDeviceMemoryScore; the resulting class sets
        /// _isDeviceLowMemory.
        /// </summary>
        [SerializeField]
        private MemorySizeToIntSerializableDictionaryScriptable _deviceMemorySizeTable;

        [HeaderAttribute("Runtime Datas")]
        [InspectorReadOnly]
        [SerializeField]
        private string _designId;

        /// <summary>
        /// True for the 1, 2 and 4 GB memory classes; it forces the single-level path in
        /// SetRuntimeDatas.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private bool _isDeviceLowMemory;

        /// <summary>
        /// Skinned renderer of the player wearing the design; its bounds, not the displayed mesh,
        /// drive both culling measures.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private Renderer _targetPlayerRenderer;

        /// <summary>
        /// Returns false only when targetData is not a (string designId, FN_ClientNetworkObject)
        /// tuple. Otherwise it returns true at once while caching and loading continue
        /// asynchronously, so true does not mean the mesh is shown yet; the outcome arrives through
        /// _status and OnLODMeshLoaded.
        /// </summary>
        public override bool SetRuntimeDatas(object targetData, Camera targetCam, Mesh targetMesh, Material[] targetMats,
            bool enableCollision, bool isSimpleDesign, bool forceRegenerate)
        {
            // Reset before the type check so a rejected call leaves no earlier status behind.
            _status = Status.None;
            (string designId, FN_ClientNetworkObject predictedClientObject)? tempData =
                targetData as (string designId, FN_ClientNetworkObject predictedClientObject)?;
            if (tempData == null)
            {
                return false;
            }

            // For the owning client the skinned renderer is looked up under the network object's
            // parent; for other clients, under the network object itself.
            if (tempData.Value.predictedClientObject.IsOwner)
            {
                _targetPlayerRenderer = tempData.Value.predictedClientObject.gameObject.transform.parent
                    .GetComponentInChildren<SkinnedMeshRenderer>();
            }
            else
            {
                _targetPlayerRenderer =
                    tempData.Value.predictedClientObject.GetComponentInChildren<SkinnedMeshRenderer>();
            }

            _designId = tempData.Value.designId;
            _targetCamera = targetCam;
            // A null camera falls back to Camera.main, which the screen-ratio and distance
            // measures project against.
            if (_targetCamera == null)
            {
                _targetCamera = Camera.main;
            }

            // A null mesh or null materials leave the template's current ones in place;
            // InitNoLODProcessAsync later saves whatever mesh the filter holds.
            if (targetMesh != null)
            {
                _localMeshFilter.sharedMesh = targetMesh;
            }

            if (targetMats != null)
            {
                _localMeshRenderer.sharedMaterials = targetMats;
            }

            // The first Renderer under this object is the one whose sharedMaterials get saved to
            // disk and whose enabled flag culling toggles.
            _targetRenderer = GetComponentInChildren<Renderer>();
            // Must run before the branches below, which read _isDeviceLowMemory.
            GetDeviceMemoryTable();
            // The collider is added on demand or destroyed so that it matches enableCollision;
            // UpdateVisuals only fills a collider that exists.
            if (enableCollision)
            {
                if (_localMeshCollider == null)
                {
                    _localMeshCollider = _localMeshFilter.gameObject.AddComponent<MeshCollider>();
                }
            }
            else
            {
                if (_localMeshCollider != null)
                {
                    Destroy(_localMeshCollider);
                    _localMeshCollider = null;
                }
            }

            // Simple designs and low-memory devices keep just the last entry of _lodLevelSettings,
            // e.g. three levels [near, mid, far] become [far]. That one entry then sets the
            // culling thresholds and the collider search range, while the mesh is saved and loaded
            // as level 0. The list must not be empty here.
            if (isSimpleDesign || _isDeviceLowMemory)
            {
                LOD_Level_Settings tempLastLevelSettings = _lodLevelSettings[_lodLevelSettings.Count - 1];
                _lodLevelSettings.Clear();
                _lodLevelSettings.Add(tempLastLevelSettings);
            }

            //Check Cache
            if (!PlanetCollabDataCachingHelper.HasFoundLODMeshes(_designId, 0) || forceRegenerate)
            {
                // With no cached level 0, or when regeneration is forced, the cache is built
                // first: the single-level path saves the current mesh unchanged, the other path
                // generates the full LOD set.
                if (isSimpleDesign || _isDeviceLowMemory)
                {
                    _status = Status.Initializing;
                    // Created only when absent, so repeated calls share one source and one token.
                    _cancellationTokenSource ??= new CancellationTokenSource();
                    // The saved mesh is loaded back through UpdateVisuals as level 0; a failure in
                    // either step wipes the design's cache, so the next attempt rebuilds it, and
                    // requests a respawn.
                    InitNoLODProcessAsync().ContinueWith(async (result) =>
                    {
                        if (result)
                        {
                            result = await UpdateVisuals(0, _cancellationTokenSource.Token);
                        }

                        if (!result)
                        {
                            RemoveAllLocalDiskCaches(_designId);
                            _status = Status.RequestRespawn;
                        }
                    });
                }
                else
                {
                    _status = Status.Initializing;
                    _cancellationTokenSource ??= new CancellationTokenSource();
                    // After generation, level 0 is applied through TryUpdateVisualsInstant;
                    // generation failures are reported inside InitLODGenerationProcessAsync by
                    // setting RequestRespawn.
                    InitLODGenerationProcessAsync(_cancellationTokenSource.Token).ContinueWith(() =>
                    {
                        TryUpdateVisualsInstant(0);
                    });
                }
            }
            else
            {
                // Cache hit: level 0 is loaded straight from disk, and a failed load removes the
                // cached files and requests a respawn.
                _status = Status.RequestToUpdateLOD;
                _cancellationTokenSource ??= new CancellationTokenSource();
                UpdateVisuals(0, _cancellationTokenSource.Token).ContinueWith((result) =>
                {
                    if (!result)
                    {
                        RemoveAllLocalDiskCaches(_designId);
                        _status = Status.RequestRespawn;
                    }
                });
            }

            return true;
        }

        /// <summary>
        /// Builds the multi-level cache: it generates LOD meshes, checks that exactly one mesh
        /// table came out, writes each material and each level to disk, and leaves the object Idle
        /// with no level applied. A failed check logs, sets RequestRespawn and returns before
        /// writing. Cancellation throws between files, so a partial set may already be on disk.
        /// </summary>
        protected override async UniTask InitLODGenerationProcessAsync(CancellationToken cancellationToken)
        {
            if (!await CollectMeshesAndGenerateLODsAync(cancellationToken))
            {
                Debug.LogError(
                    $"[{nameof(DesignDisplayLOD_Runtime)}]: design '{_designId}' failed to collect/generate LOD meshes (no usable source mesh)...");
                _status = Status.RequestRespawn;
                return;
            }

            if (_localProgressiveMesh == null || _localProgressiveMesh.lod_meshes_dic == null)
            {
                Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: design '{_designId}' has null progressive mesh...");
                _status = Status.RequestRespawn;
                return;
            }

            if (_localProgressiveMesh.lod_meshes_dic.Count != 1)
            {
                Debug.LogError(
                    $"[{nameof(DesignDisplayLOD_Runtime)}]: design '{_designId}' expected exactly 1 mesh table but got {_localProgressiveMesh.lod_meshes_dic.Count}...");
                _status = Status.RequestRespawn;
                return;
            }

            List<Mesh> tempLODMeshes = GetGeneratedLODMeshes();
            if (tempLODMeshes == null || tempLODMeshes.Count == 0)
            {
                Debug.LogError(
                    $"[{nameof(DesignDisplayLOD_Runtime)}]: design '{_designId}' has no generated LOD meshes...");
                _status = Status.RequestRespawn;
                return;
            }

            //Process and save materials first
            List<string> tempMatFileNames = new List<string>();
            // Materials are written once per design as '{designId}_{index}.mat' in the data root,
            // e.g. 'abc_0.mat' and 'abc_1.mat' for two slots. Every level file stores this same
            // name list, so UpdateVisuals can rebuild the renderer from any level.
            string tempDataRootPath = PlanetCollabDataCachingHelper.GetDataRootPath();
            for (int tempMatIndex = 0; tempMatIndex < _targetRenderer.sharedMaterials.Length; tempMatIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Material tempMat = _targetRenderer.sharedMaterials[tempMatIndex];
                string tempFileName = $"{_designId}_{tempMatIndex}.mat";
                tempMatFileNames.Add(tempFileName);
                string tempFilePath = Path.Combine(tempDataRootPath, tempFileName);
                await PlanetCollabDataCachingHelper.SaveMaterialAsync(new TCP2MaterialData(tempMat), tempFilePath);
            }

            //Process and save lods
            for (int tempMatIndex = 0; tempMatIndex < tempLODMeshes.Count; tempMatIndex++)
            {
                // The loop index is the LOD level: mesh i goes to the merged-mesh path for level
                // i, with one triangle array per submesh so the submesh-to-material mapping
                // survives the round trip.
                cancellationToken.ThrowIfCancellationRequested();
                Mesh tempLodMesh = tempLODMeshes[tempMatIndex];
                List<int[]> tempLodTriangles = new List<int[]>();
                for (int i = 0; i < tempLodMesh.subMeshCount; i++)
                {
                    tempLodTriangles.Add(tempLodMesh.GetTriangles(i));
                }

                string tempFilePath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, tempMatIndex);
                await PlanetCollabDataCachingHelper.SaveMeshAsync(
                    new PlanetMeshCachingData(tempLodMesh.vertices, tempLodTriangles, tempMatFileNames,
                        tempLodMesh.normals), tempFilePath);
            }

            // Drops the in-memory visual data now that it is on disk. A current level of -1
            // matches no level index, and the update timer starts at a random point in [0,
            // _updateInterval].
            FreeVisualDatas();
            _currentTimeToInterval = Random.value * _updateInterval;
            _currentLODLevel = -1;
            _status = Status.Idle;
        }

        /// <summary>
        /// Single-level cache builder: saves the materials and the filter's current mesh as level 0
        /// and generates no further levels. It returns false before writing anything if the mesh
        /// filter, its mesh, the target renderer or its materials are missing or empty. It takes no
        /// cancellation token.
        /// </summary>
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

            //Process and save materials first
            List<string> tempMatFileNames = new List<string>();
            string tempDataRootPath = PlanetCollabDataCachingHelper.GetDataRootPath();
            for (int tempMatIndex = 0; tempMatIndex < _targetRenderer.sharedMaterials.Length; tempMatIndex++)
            {
                Material tempMat = _targetRenderer.sharedMaterials[tempMatIndex];
                string tempFileName = $"{_designId}_{tempMatIndex}.mat";
                tempMatFileNames.Add(tempFileName);
                string tempFilePath = Path.Combine(tempDataRootPath, tempFileName);
                await PlanetCollabDataCachingHelper.SaveMaterialAsync(new TCP2MaterialData(tempMat), tempFilePath);
            }

            //Process and save mesh
            Mesh tempMainMesh = _localMeshFilter.sharedMesh;
            // Level 0 is the only level written, which is why callers load level 0 right
            // afterwards.
            string tempMeshFilePath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, 0);
            List<int[]> tempTriangles = new List<int[]>();
            for (int i = 0; i < tempMainMesh.subMeshCount; i++)
            {
                tempTriangles.Add(tempMainMesh.GetTriangles(i));
            }

            await PlanetCollabDataCachingHelper.SaveMeshAsync(
                new PlanetMeshCachingData(tempMainMesh.vertices, tempTriangles, tempMatFileNames, tempMainMesh.normals),
                tempMeshFilePath);
            // Same end state as the multi-level builder: Idle, no level applied and a random timer
            // start.
            FreeVisualDatas();
            _currentTimeToInterval = Random.value * _updateInterval;
            _currentLODLevel = -1;
            _status = Status.Idle;

            return true;
        }

        /// <summary>
        /// Loads one cached level and applies it, returning false on a missing file or a failed
        /// load. Status is LoadingLOD while it runs and becomes Idle only on success, so a false
        /// result leaves LoadingLOD in place for the caller to replace.
        /// </summary>
        protected override async UniTask<bool> UpdateVisuals(int expectLevel, CancellationToken cancellationToken)
        {
            _status = Status.LoadingLOD;
            string tempLODPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, expectLevel);
            // A missing level falls back to level 0; for example, asking for level 2 on a
            // single-level cache loads level 0. The load fails only when level 0 is missing too.
            if (!File.Exists(tempLODPath))
            {
                Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: expect level lod file not found, fall back to zero...");
                tempLODPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, 0);
                if (!File.Exists(tempLODPath))
                {
                    Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: no merged mesh LOD found...");
                    return false;
                }
            }

            (bool hasLoaded, Mesh tempMesh, PlanetMeshCachingData tempData) tempMeshDataPair =
                await PlanetCollabDataCachingHelper.LoadMeshAsync(tempLODPath, true);

            if (!tempMeshDataPair.hasLoaded)
            {
                return false;
            }

            // The previous mesh is destroyed before the swap so repeated level changes do not pile
            // up meshes; this applies to whatever the filter held, including a mesh assigned in
            // SetRuntimeDatas.
            if (_localMeshFilter != null && _localMeshFilter.sharedMesh != null)
            {
                Destroy(_localMeshFilter.sharedMesh);
            }

            _localMeshFilter.sharedMesh = tempMeshDataPair.tempMesh;

            // The collider is enabled here and gets a mesh only while it has none, so after the
            // first load it keeps that mesh across level changes.
            if (_localMeshCollider != null)
            {
                if (!_localMeshCollider.enabled)
                {
                    _localMeshCollider.enabled = true;
                }

                if (_localMeshCollider.sharedMesh == null)
                {
                    //We prevent it load a higher detailed mesh
                    for (int iTempColliderPriority = _lodLevelSettings.Count - 1;
                         iTempColliderPriority >= 0;
                         iTempColliderPriority--)
                    {
                        // Searches from the highest level index down; with three levels it tries
                        // 2, then 1, then 0, and uses the first file that loads.
                        string tempColliderCachingFilePath =
                            PlanetCollabDataCachingHelper.GetMergedMeshLODPath(_designId, iTempColliderPriority);
                        if (File.Exists(tempColliderCachingFilePath))
                        {
                            (bool hasLoaded, Mesh tempMesh, PlanetMeshCachingData tempData) tempColliderMeshDataPair =
                                await PlanetCollabDataCachingHelper.LoadMeshAsync(tempColliderCachingFilePath, false);
                            if (tempColliderMeshDataPair.hasLoaded)
                            {
                                _localMeshCollider.sharedMesh = tempColliderMeshDataPair.tempMesh;
                                // Passing true makes the mesh no longer readable from script,
                                // releasing its CPU-side copy.
                                _localMeshCollider.sharedMesh.UploadMeshData(true);
                                break;
                            }
                        }
                    }
                }
            }

            // Materials are loaded from disk only when the renderer has none or a single empty
            // slot, so materials given to SetRuntimeDatas are kept. The file names come from the
            // level file just loaded.
            if (_localMeshRenderer.sharedMaterials == null || _localMeshRenderer.sharedMaterials.Length == 0 ||
                (_localMeshRenderer.sharedMaterials.Length == 1 &&
                 _localMeshRenderer.sharedMaterials[0] == null))
            {
                List<string> tempMatFileNames = tempMeshDataPair.tempData.matFileNames;
                if (tempMatFileNames != null && tempMatFileNames.Count > 0)
                {
                    Material[] tempMats = new Material[tempMatFileNames.Count];
                    //Process loading materials
                    string tempMaterialsRootPath = PlanetCollabDataCachingHelper.GetDataRootPath();
                    for (int tempMatIndex = 0; tempMatIndex < tempMatFileNames.Count; tempMatIndex++)
                    {
                        string tempMatName = tempMatFileNames[tempMatIndex];
                        string tempMatPath = Path.Combine(tempMaterialsRootPath, tempMatName);
                        (bool hasLoaded, TCP2MaterialData tempMatData) tempMatPair =
                            await PlanetCollabDataCachingHelper.LoadMaterialAsync(tempMatPath);

                        // A single missing material makes the whole call return false, after the
                        // mesh has already been swapped.
                        if (!tempMatPair.hasLoaded)
                        {
                            return false;
                        }

                        tempMats[tempMatIndex] = tempMatPair.tempMatData.ToMaterial();
                    }

                    _localMeshRenderer.sharedMaterials = tempMats;
                }
            }

            // With the default rates of 0.5 for both, a draw at or below 0.5 fails immediately and
            // the timeout branch is not reached. The timeout only fires when _autoTimeOutRate
            // exceeds _autoFailRate, for draws between the two rates.
            if (_enableAutoFailDebugMode)
            {
                float tempAutoFailedRate = Random.Range(0, 1f);
                if (tempAutoFailedRate <= _autoFailRate)
                {
                    Debug.LogError("[PlanetDesignDisplayLOD_Runtime]: triggering auto fail...");
                    return false;
                }

                if (tempAutoFailedRate <= _autoTimeOutRate)
                {
                    Debug.LogError("[PlanetDesignDisplayLOD_Runtime]: triggering auto timeout...");
                    // Waits _autoTimeOutTime milliseconds (40000 by default, i.e. 40 s) on the
                    // Update loop; cancelling the token cuts the wait short.
                    await UniTask.Delay(_autoTimeOutTime, false, PlayerLoopTiming.Update, cancellationToken, true);
                    return false;
                }
            }

            _status = Status.Idle;
            // Listeners hear only about successful loads.
            OnLODMeshLoaded?.Invoke(this);
            return true;
        }

        /// <summary>
        /// A null or empty id returns early, so no cache clear runs without a design id.
        /// </summary>
        protected override void RemoveAllLocalDiskCaches(string designId)
        {
            if (string.IsNullOrEmpty(designId))
            {
                return;
            }

            //Remove exist mesh lod and data
            PlanetCollabDataCachingHelper.ClearTargetCaches(designId);
        }

        /// <summary>
        /// Culls against the last LOD level's thresholds. In screen-ratio mode the renderer hides
        /// when the ratio is below triggerScreenRatio (trigger 0.05 with ratio 0.03 culls). In
        /// distance mode it hides when the distance exceeds triggerDistance (trigger 50 at distance
        /// 60 culls). Any other culling type never culls.
        /// </summary>
        protected override void HandlesObjectsCulling(float evaluateValue)
        {
            bool isShouldBeCulled = false;
            LOD_Level_Settings tempLastLevel = _lodLevelSettings[_lodLevelSettings.Count - 1];
            LODCullingType tempCullingType = _cullingStrategy;
            if (tempCullingType == LODCullingType.UsingScreenRatio)
            {
                if (tempLastLevel.triggerScreenRatio > evaluateValue)
                {
                    isShouldBeCulled = true;
                }
            }
            else if (tempCullingType == LODCullingType.UsingDistance)
            {
                if (tempLastLevel.triggerDistance < evaluateValue)
                {
                    isShouldBeCulled = true;
                }
            }

            if (!_neverCull)
            {
                // The renderer is touched only when the culled state changes.
                if (_hasBeenCulled != isShouldBeCulled)
                {
                    _targetRenderer.enabled = !isShouldBeCulled;
                    _hasBeenCulled = isShouldBeCulled;
                }
            }
            else
            {
                // With _neverCull set, a renderer left hidden from earlier is shown again and the
                // current level is reapplied.
                if (_hasBeenCulled)
                {
                    _targetRenderer.enabled = true;
                    _hasBeenCulled = false;
                    TryUpdateVisualsInstant(_currentLODLevel);
                }
            }
        }

        /// <summary>
        /// Approximates the player's on-screen size: six points along each world axis around the
        /// bounds center are projected, and the larger of the width and height fractions is
        /// returned, capped at 1. A 200 px span on a 1920 px view gives 0.104, 300 px of 1080 gives
        /// 0.278, so 0.278 is returned. Without a player renderer it returns 0.
        /// </summary>
        protected override float GetTargetRenderersRatioOfScreenToCamera()
        {
            Vector3 tempMinPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 tempMaxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            if (_targetPlayerRenderer == null)
            {
                return 0;
            }

            Vector3 tempRendererCenter = _targetPlayerRenderer.bounds.center;
            // The extents magnitude is half the bounds diagonal, so the six points reach past the
            // box in every axis direction.
            float tempExtentsMagnitude = _targetPlayerRenderer.bounds.extents.magnitude;
            Vector3[] points = new Vector3[6];
            points[0] = _targetCamera.WorldToScreenPoint(new Vector3(tempRendererCenter.x - tempExtentsMagnitude,
                tempRendererCenter.y, tempRendererCenter.z));
            points[1] = _targetCamera.WorldToScreenPoint(new Vector3(tempRendererCenter.x + tempExtentsMagnitude,
                tempRendererCenter.y, tempRendererCenter.z));
            points[2] = _targetCamera.WorldToScreenPoint(new Vector3(tempRendererCenter.x,
                tempRendererCenter.y - tempExtentsMagnitude, tempRendererCenter.z));
            points[3] = _targetCamera.WorldToScreenPoint(new Vector3(tempRendererCenter.x,
                tempRendererCenter.y + tempExtentsMagnitude, tempRendererCenter.z));
            points[4] = _targetCamera.WorldToScreenPoint(new Vector3(tempRendererCenter.x, tempRendererCenter.y,
                tempRendererCenter.z - tempExtentsMagnitude));
            points[5] = _targetCamera.WorldToScreenPoint(new Vector3(tempRendererCenter.x, tempRendererCenter.y,
                tempRendererCenter.z + tempExtentsMagnitude));

            foreach (Vector3 point in points)
            {
                if (point.x < tempMinPos.x)
                {
                    tempMinPos.x = point.x;
                }

                if (point.y < tempMinPos.y)
                {
                    tempMinPos.y = point.y;
                }

                if (point.x > tempMaxPos.x)
                {
                    tempMaxPos.x = point.x;
                }

                if (point.y > tempMaxPos.y)
                {
                    tempMaxPos.y = point.y;
                }
            }

            float tempWidthRatioOfScreen = (tempMaxPos.x - tempMinPos.x) / _targetCamera.pixelWidth;
            float tempHeightRatioOfScreen = (tempMaxPos.y - tempMinPos.y) / _targetCamera.pixelHeight;
            float tempFinalRatio = tempWidthRatioOfScreen > tempHeightRatioOfScreen
                ? tempWidthRatioOfScreen
                : tempHeightRatioOfScreen;
            if (tempFinalRatio > 1)
            {
                tempFinalRatio = 1;
            }

            return tempFinalRatio;
        }

        /// <summary>
        /// Distance from the camera to the center of six axis points; the points are symmetric
        /// around the bounds center, so this is in effect the camera-to-bounds-center distance.
        /// Without a player renderer it returns float.MaxValue, which culls in distance mode.
        /// </summary>
        protected override float GetTargetRenderersToCameraDistance()
        {
            Vector3 tempMinPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 tempMaxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            if (_targetPlayerRenderer == null)
            {
                return float.MaxValue;
            }

            Vector3 tempRendererCenter = _targetPlayerRenderer.bounds.center;
            float tempExtentsMagnitude = _targetPlayerRenderer.bounds.extents.magnitude;
            Vector3[] points = new Vector3[6];
            points[0] = new Vector3(tempRendererCenter.x - tempExtentsMagnitude,
                tempRendererCenter.y, tempRendererCenter.z);
            points[1] = new Vector3(tempRendererCenter.x + tempExtentsMagnitude,
                tempRendererCenter.y, tempRendererCenter.z);
            points[2] = new Vector3(tempRendererCenter.x,
                tempRendererCenter.y - tempExtentsMagnitude, tempRendererCenter.z);
            points[3] = new Vector3(tempRendererCenter.x,
                tempRendererCenter.y + tempExtentsMagnitude, tempRendererCenter.z);
            points[4] = new Vector3(tempRendererCenter.x, tempRendererCenter.y,
                tempRendererCenter.z - tempExtentsMagnitude);
            points[5] = new Vector3(tempRendererCenter.x, tempRendererCenter.y,
                tempRendererCenter.z + tempExtentsMagnitude);

            foreach (Vector3 point in points)
            {
                if (point.x < tempMinPos.x)
                {
                    tempMinPos.x = point.x;
                }

                if (point.y < tempMinPos.y)
                {
                    tempMinPos.y = point.y;
                }

                if (point.z < tempMinPos.z)
                {
                    tempMinPos.z = point.z;
                }

                if (point.x > tempMaxPos.x)
                {
                    tempMaxPos.x = point.x;
                }

                if (point.y > tempMaxPos.y)
                {
                    tempMaxPos.y = point.y;
                }

                if (point.z > tempMaxPos.z)
                {
                    tempMaxPos.z = point.z;
                }
            }

            Vector3 tempCenter = (tempMinPos + tempMaxPos) * 0.5f;
            return Vector3.Distance(_targetCamera.transform.position, tempCenter);
        }

        /// <summary>
        /// Maps the device memory class to _isDeviceLowMemory: the 1, 2 and 4 GB classes count as
        /// low, while Above_16GB and every other class do not.
        /// </summary>
        private void GetDeviceMemoryTable()
        {
            DeviceMemorySizeType tempMemoryScoreType =
                PlanetCollabDataCachingHelper.GetDeviceMemoryScore(
                    in _deviceMemorySizeTable.MemorySizeToIntSerializableDictionary,
                    _deviceMemorySizeTable.isDebugMode);
            switch (tempMemoryScoreType)
            {
                case DeviceMemorySizeType.BelowOrEqual_1GB:
                {
                    _isDeviceLowMemory = true;
                    break;
                }
                case DeviceMemorySizeType.BelowOrEqual_2GB:
                {
                    _isDeviceLowMemory = true;
                    break;
                }
                case DeviceMemorySizeType.BelowOrEqual_4GB:
                {
                    _isDeviceLowMemory = true;
                    break;
                }
                case DeviceMemorySizeType.Above_16GB:
                {
                    _isDeviceLowMemory = false;
                    break;
                }
                default:
                {
                    _isDeviceLowMemory = false;
                    break;
                }
            }
        }
    }
}
