/*
 * Base MonoBehaviour that builds progressively simplified LOD meshes from its child mesh, then on
 * a jittered timer either culls the target renderer or picks an LOD level, based on the object's
 * screen footprint or its distance to a camera. Generation runs through
 * CollectMeshesAndGenerateLODsAync: it gathers the source meshes, InitRuntimeProgressMeshAsync
 * builds one Lod_Mesh_Table per distinct mesh uuid inside a ProgressiveMesh, and the filters are
 * then linked back to those tables. Each Update first turns a pending respawn request into an
 * event, then UpdateLODStatus computes an evaluate value, applies culling from the last settings
 * entry and chooses a level by scanning the sorted settings. A level change goes through
 * TryUpdateVisualsInstant, which moves _status off Idle and hands the work to the derived class's
 * UpdateVisuals; LOD evaluation is skipped until _status is Idle again. Disposal marks the status,
 * cancels pending work and destroys the generated meshes, materials and collider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Custom.Editor;
using CyneRa;
using MantisLODEditor;
using UnityEngine;

namespace CyneRa.Common
{
    public class DesignDisplayLOD_Runtime : MonoBehaviour
    {
        /// <summary>
        /// When true, HandlesObjectsCulling never disables the target renderer, and it re-enables
        /// one that an earlier evaluation culled. ResetAllLocalParameters sets this back to true.
        /// </summary>
        [SerializeField] protected bool _neverCull = true;
        /// <summary>
        /// Base number of seconds between LOD evaluations. Each wait is randomly scaled to 75%–125%
        /// of this value. ResetAllLocalParameters restores it to 0.25.
        /// </summary>
        [SerializeField] protected float _updateInterval = 0.25f;
        /// <summary>
        /// One entry per LOD level, where the list index is the level number. Its count also sets
        /// how many simplified meshes are generated per source mesh. The last entry, after sorting,
        /// is the culling threshold.
        /// </summary>
        [SerializeField] protected List<LOD_Level_Settings> _lodLevelSettings = new();

        /// <summary>
        /// Subscribers receive this component as the sender.
        /// </summary>
        public Action<DesignDisplayLOD_Runtime> OnLODMeshLoaded;
        /// <summary>
        /// Raised by HandleLODLevels after _currentLODLevel changes, with the new level.
        /// </summary>
        public Action<DesignDisplayLOD_Runtime, int> OnLODSetupLevelUpdated;
        /// <summary>
        /// Raised at the end of DisposeRuntimeDatas, after all data has been freed, so listeners
        /// see the cleared state.
        /// </summary>
        public Action<DesignDisplayLOD_Runtime> OnDisposed;
        /// <summary>
        /// Raised once per request by CheckRespawnRequest when _status is RequestRespawn.
        /// </summary>
        public Action<DesignDisplayLOD_Runtime> OnRequestRespawn;

        [Header("Components")]
        [SerializeField] protected MeshFilter _localMeshFilter; // variables for runtime generation
        /// <summary>
        /// FreeVisualDatas destroys every shared material on this renderer and then assigns an
        /// empty array.
        /// </summary>
        [SerializeField] protected MeshRenderer _localMeshRenderer; // variables for runtime generation

        [Header("Settings")]
        public LODRuntimeDisplayState ForceDisplayState;
        /// <summary>
        /// Chooses whether triggerScreenRatio or triggerDistance drives sorting, level selection
        /// and culling, and what unit _nextEvaluateValue holds.
        /// </summary>
        [SerializeField] protected LODCullingType _cullingStrategy;
        [SerializeField] protected bool _showDebugLog;

        [Header("Runtime Datas")]
        [InspectorReadOnly, SerializeField] protected Status _status;
        [InspectorReadOnly, SerializeField] protected Camera _targetCamera;
        /// <summary>
        /// The renderer whose enabled flag is toggled for culling. While it is null,
        /// UpdateLODStatus does nothing.
        /// </summary>
        [InspectorReadOnly, SerializeField] protected Renderer _targetRenderer = new();
        /// <summary>
        /// Copy of the MeshFilters found during generation, used as containers for the LOD tables.
        /// </summary>
        [InspectorReadOnly, SerializeField] protected Component[] _targetMeshComponents;
        /// <summary>
        /// Runtime ProgressiveMesh whose triangles array is reused as the pair [LOD count, valid
        /// source mesh count], not as triangle data.
        /// </summary>
        [InspectorReadOnly, SerializeField] protected ProgressiveMesh _localProgressiveMesh;
        [InspectorReadOnly, SerializeField] protected Mantis_Mesh[] _localMantisMeshes;
        [InspectorReadOnly, SerializeField] protected MeshCollider _localMeshCollider;
        /// <summary>
        /// Created lazily by TryUpdateVisualsInstant and reused for every visual update.
        /// DisposeRuntimeDatas cancels and disposes it.
        /// </summary>
        [InspectorReadOnly, SerializeField] protected CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Used as world-space bounds by both measurement methods: the screen points come from
        /// WorldToScreenPoint, and the distance is taken from the camera's world position.
        /// </summary>
        [InspectorReadOnly, SerializeField] protected Bounds _originalBounds; // for storing
        /// <summary>
        /// -1 means no level has been applied yet, so the first evaluation always differs from it
        /// and triggers an update.
        /// </summary>
        [InspectorReadOnly, SerializeField, Tooltip("Indicates the current LOD level.")] protected int _currentLODLevel = -1;
        [SerializeField, Tooltip("Upload mesh data to GPU and free CPU copy after creating LOD meshes.")] protected bool _uploadMeshDataToGPU = true;
        /// <summary>
        /// Counts down by Time.deltaTime. It starts at 0, so the first Idle frame evaluates
        /// immediately.
        /// </summary>
        [InspectorReadOnly, SerializeField, Tooltip("Internal timer for LOD refreshing.")] protected float _currentTimeToInterval;
        /// <summary>
        /// Holds a screen ratio in the range 0–1 or a world distance, depending on
        /// _cullingStrategy.
        /// </summary>
        [InspectorReadOnly, SerializeField, Tooltip("Indicates the current evaluate value based on strategy.")] protected float _nextEvaluateValue;
        /// <summary>
        /// Tracks whether culling has disabled _targetRenderer, so the renderer's enabled flag is
        /// only written when the state changes.
        /// </summary>
        [InspectorReadOnly, SerializeField, Tooltip("Current culling status for all child renderers.")] protected bool _hasBeenCulled;

        /// <summary>
        /// Flat array of [min, max] level pairs, one pair per source mesh. Example: triangles {3,
        /// 2} gives [0, 2, 0, 2].
        /// </summary>
        protected int[] _minMaxLODLevel;




        /// <summary>
        /// Sorts the settings once so the index-order scans in GetNextLevelBy* and the last-entry
        /// cull check are valid.
        /// </summary>
        protected void Start()
        {
            RefreshLODSettingsSortingOrder();
        }

        protected void Update()
        {
            // Runs before the LOD update so a respawn request is reported even while LOD
            // evaluation is paused.
            CheckRespawnRequest();
            UpdateLODStatus();
        }

        protected virtual void OnDestroy()
        {
            DisposeRuntimeDatas();
        }

        /// <summary>
        /// Also available from the inspector's context menu. Ratio mode sorts descending so level 0
        /// has the largest on-screen size; distance mode sorts ascending so level 0 is the nearest.
        /// Both sorts are stable, so entries with equal triggers keep their relative order.
        /// </summary>
        [ContextMenu("RefreshLODSettingsSortingOrder")]
        protected void RefreshLODSettingsSortingOrder()
        {
            if (_lodLevelSettings == null)
            {
                return;
            }

            if (_lodLevelSettings.Count == 0)
                return;

            switch (_cullingStrategy)
            {
                case LODCullingType.UsingScreenRatio:
                    _lodLevelSettings = _lodLevelSettings.OrderByDescending(x => x.triggerScreenRatio).ToList();
                    break;
                case LODCullingType.UsingDistance:
                    _lodLevelSettings = _lodLevelSettings.OrderBy(x => x.triggerDistance).ToList();
                    break;
            }
        }

        protected void DisposeRuntimeDatas()
        {
            // Set first so UpdateLODStatus and TryUpdateVisualsInstant, which both require Idle,
            // stop acting during and after teardown.
            _status = Status.Disposed;

            if (_cancellationTokenSource != null)
            {
                // Cancelling before freeing lets pending async work observe the token instead of
                // running against destroyed meshes.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }

            FreeVisualDatas();
            ResetAllLocalParameters();

            OnDisposed?.Invoke(this);
        }

        /// <summary>
        /// Builds _minMaxLODLevel from the triangles header of _localProgressiveMesh. If that
        /// header is missing, it falls back to {4, 1}, meaning four levels and one mesh. Each mesh
        /// gets the range 0 to lodLevel−1. It reads _localProgressiveMesh directly, so it is only
        /// called after InitRuntimeProgressMeshAsync has created it.
        /// </summary>
        protected void CreateDefaultMeshLODRange()
        {
            if (_localProgressiveMesh.triangles == null || _localProgressiveMesh.triangles.Length == 0)
            {
                _localProgressiveMesh.triangles = new[] { 4, 1 };
            }

            int lodLevel = _localProgressiveMesh.triangles[0];
            int meshCount = _localProgressiveMesh.triangles[1];

            _minMaxLODLevel = new int[meshCount * 2];

            for (int i = 0; i < meshCount; i++)
            {
                _minMaxLODLevel[i * 2] = 0;
                _minMaxLODLevel[i * 2 + 1] = lodLevel - 1;
            }
        }

        /// <summary>
        /// Returns false, after logging, on empty input or on a bad simplifier result. Cancellation
        /// throws instead of returning false. On success, _localProgressiveMesh has one uuid per
        /// valid mesh and one table per distinct uuid.
        /// </summary>
        protected async UniTask<bool> InitRuntimeProgressMeshAsync(List<Mesh> runtimeMeshes, CancellationToken cancellationToken)
        {
            if (runtimeMeshes == null || runtimeMeshes.Count == 0)
            {
                Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: no runtime meshes passed to LOD generation...");
                return false;
            }

            // an LOD object whose MeshFilter has no sharedMesh contributes null entries.
            // Skip them so the remaining source meshes can still be simplified.
            List<Mesh> tempValidRuntimeMeshes = runtimeMeshes.Where(x => x != null).ToList();
            if (tempValidRuntimeMeshes.Count == 0)
            {
                Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: all collected meshes are null (LOD object has a MeshFilter with no sharedMesh)...");
                return false;
            }

            // At least one level. Example: 3 settings give 3 levels; a null or empty list gives 1.
            int tempLODCount = Mathf.Max(1, _lodLevelSettings != null ? _lodLevelSettings.Count : 1);

            _localProgressiveMesh = ScriptableObject.CreateInstance<ProgressiveMesh>();
            // Header consumed by CreateDefaultMeshLODRange: [level count, valid mesh count].
            _localProgressiveMesh.triangles = new[] { tempLODCount, tempValidRuntimeMeshes.Count };
            _localProgressiveMesh.uuids = new string[tempValidRuntimeMeshes.Count];
            _localProgressiveMesh.lod_meshes_dic = new Dictionary<string, Lod_Mesh_Table>();

            // for runtime simplification, index by the VALID meshes so uuids/tables stay aligned with the mesh that
            // will actually be simplified.
            int tempMeshIndex = 0;
            while (tempMeshIndex < tempValidRuntimeMeshes.Count)
            {
                // Checked once per source mesh, so cancellation stops between meshes as well as
                // inside the simplifier call.
                cancellationToken.ThrowIfCancellationRequested();

                Mesh tempRuntimeMesh = tempValidRuntimeMeshes[tempMeshIndex];
                string tempUUID = tempRuntimeMesh.get_uuid_from_mesh();

                _localProgressiveMesh.uuids[tempMeshIndex] = tempUUID;

                // Two filters sharing one mesh yield the same uuid. Both slots of uuids are
                // filled, but only one table is built and simplified.
                if (!_localProgressiveMesh.lod_meshes_dic.ContainsKey(tempUUID))
                {
                    Lod_Mesh_Table tempLODMeshTable = new Lod_Mesh_Table
                    {
                        origin_mesh = tempRuntimeMesh,
                        containers = new List<Component>(),
                        lod_meshes = new Lod_Mesh[tempLODCount]
                    };

                    // These level-0 settings supply the shared options. Each level's actual
                    // keep-ratio is taken from the tempQualities array built below.
                    MantisLODNativeRuntime.RuntimeSimplifySettings tempSettings = CreateRuntimeLODSimplifySettings(0, tempLODCount);

                    float[] tempQualities = new float[tempLODCount];
                    // Example with 3 levels: the qualities are 1, 0.667 and 0.333.
                    for (int qualityLevelIndex = 0; qualityLevelIndex < tempLODCount; qualityLevelIndex++)
                    {
                        tempQualities[qualityLevelIndex] = CreateRuntimeLODSimplifySettings(qualityLevelIndex, tempLODCount).quality;
                    }

                    // single simplifier call producing every LOD level.
                    Mesh[] tempSimplifiedMeshes = await MantisLODNativeRuntime.MantisLodRuntime.SimplifyMeshToLevelsAsync(
                        tempRuntimeMesh, tempSettings, tempQualities, cancellationToken);

                    // A level count that differs would leave gaps in lod_meshes, so this mesh's
                    // results are discarded. Tables already added for earlier meshes stay in
                    // lod_meshes_dic until DestroyGeneratedLODMeshes runs during disposal.
                    if (tempSimplifiedMeshes == null || tempSimplifiedMeshes.Length != tempLODCount)
                    {
                        Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: simplifier returned {(tempSimplifiedMeshes == null ? -1 : tempSimplifiedMeshes.Length)} LOD levels, expected {tempLODCount}...");
                        DestroySimplifiedMeshes(tempSimplifiedMeshes, tempRuntimeMesh);
                        return false;
                    }

                    for (int lodLevelIndex = 0; lodLevelIndex < tempLODCount; lodLevelIndex++)
                    {
                        Mesh tempLodMesh = tempSimplifiedMeshes[lodLevelIndex];
                        if (tempLodMesh == null)
                        {
                            Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: simplifier returned a NULL mesh at LOD level {lodLevelIndex} of {tempLODCount} for source '{tempRuntimeMesh.name}' (verts={tempRuntimeMesh.vertexCount})...");
                            DestroySimplifiedMeshes(tempSimplifiedMeshes, tempRuntimeMesh);
                            return false;
                        }

                        // readable, unique name per LOD level. simplifying the same source at several qualities
                        // would otherwise produce extra meshes that are all named identically.
                        if (!ReferenceEquals(tempLodMesh, tempRuntimeMesh))
                        {
                            tempLodMesh.name = $"{tempRuntimeMesh.name}_LOD{lodLevelIndex}";
                        }

                        // triangle_count stores the summed index count across all submeshes, which
                        // is three per triangle for triangle topology.
                        tempLODMeshTable.lod_meshes[lodLevelIndex] = new Lod_Mesh
                        {
                            mesh = tempLodMesh,
                            triangle_count = GetMeshIndexCount(tempLodMesh)
                        };
                    }

                    _localProgressiveMesh.lod_meshes_dic.Add(tempUUID, tempLODMeshTable);
                }

                tempMeshIndex++;
            }

            return true;
        }

        /// <summary>
        /// Destroys the simplifier's outputs after a failure, but never the source mesh, which
        /// still belongs to its MeshFilter. Unity's == treats destroyed objects as null, so
        /// already-destroyed entries are skipped.
        /// </summary>
        private void DestroySimplifiedMeshes(Mesh[] meshes, Mesh sourceMesh)
        {
            if (meshes == null)
                return;

            foreach (Mesh tempMesh in meshes)
            {
                if (tempMesh != null && tempMesh != sourceMesh)
                    Destroy(tempMesh);
            }
        }

        /// <summary>
        /// Flattens every table's LOD meshes in dictionary enumeration order, then by level. It
        /// returns null when nothing has been generated and an empty list when every table is
        /// empty. It also changes the meshes, recalculating normals where they are missing or do
        /// not match the vertex count.
        /// </summary>
        protected List<Mesh> GetGeneratedLODMeshes()
        {
            if (_localProgressiveMesh == null || _localProgressiveMesh.lod_meshes_dic == null)
            {
                return null;
            }

            List<Mesh> tempMeshes = new();
            foreach (Lod_Mesh_Table tempLODMeshTable in _localProgressiveMesh.lod_meshes_dic.Values)
            {
                if (tempLODMeshTable == null || tempLODMeshTable.lod_meshes == null)
                {
                    continue;
                }

                for (int lodLevelIndex = 0; lodLevelIndex < tempLODMeshTable.lod_meshes.Length; lodLevelIndex++)
                {
                    Lod_Mesh tempLODMesh = tempLODMeshTable.lod_meshes[lodLevelIndex];
                    if (tempLODMesh == null || tempLODMesh.mesh == null)
                        continue;

                    Mesh tempMesh = tempLODMesh.mesh;

                    // the simplified meshes may come back without normals.
                    if (tempMesh.normals == null || tempMesh.normals.Length != tempMesh.vertexCount)
                        tempMesh.RecalculateNormals();

                    tempMeshes.Add(tempMesh);
                }
            }

            return tempMeshes;
        }

        /// <summary>
        /// Maps a level to a keep-ratio of (lodCount − lodLevel) / lodCount. Example: lodCount 4
        /// gives 1, 0.75, 0.5 and 0.25. With 200 levels, level 199 would give 0.005, which is
        /// clamped up to 0.01.
        /// </summary>
        protected MantisLODNativeRuntime.RuntimeSimplifySettings CreateRuntimeLODSimplifySettings(int lodLevel, int lodCount)
        {
            MantisLODNativeRuntime.RuntimeSimplifySettings tempSettings = MantisLODNativeRuntime.RuntimeSimplifySettings.Default;

            // Progressive decimation pass: higher LOD index keeps fewer triangles. quality maps to the keep-ratio,
            // clamped to [0.01, 1].
            tempSettings.quality = Mathf.Clamp((float)(lodCount - lodLevel) / Mathf.Max(1, lodCount), 0.01f, 1.0f);

            // protect the design's symmetry, but do not protect normals.
            tempSettings.protectSymmetry = true;
            tempSettings.protectNormal = false;

            // Fixed tuning value passed straight to the simplifier.
            tempSettings.detailBoost = 30;

            return tempSettings;
        }

        /// <summary>
        /// Sums the indices of every submesh, casting GetIndexCount's uint result to int. A null
        /// mesh counts as 0.
        /// </summary>
        protected int GetMeshIndexCount(Mesh mesh)
        {
            if (mesh == null)
            {
                return 0;
            }

            int totalIndexCount = 0;
            for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
            {
                totalIndexCount += (int)mesh.GetIndexCount(subMeshIndex);
            }

            return totalIndexCount;
        }

        /// <summary>
        /// Uses every MeshFilter under this object as a source. More than one filter is logged as
        /// an error but still processed; only zero filters stops generation here. Null shared
        /// meshes are filtered out later by InitRuntimeProgressMeshAsync.
        /// </summary>
        protected async UniTask<bool> CollectMeshesAndGenerateLODsAync(CancellationToken cancellationToken)
        {
            MeshFilter[] tempMeshFilters = GetComponentsInChildren<MeshFilter>();
            if (tempMeshFilters.Length != 1)
            {
                Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: this object has invalid mesh filter numbers ({tempMeshFilters.Length})...");
            }

            if (tempMeshFilters.Length == 0)
            {
                return false;
            }

            Component[] tempMeshComponents = tempMeshFilters;
            List<Mesh> tempMeshes = new();

            tempMeshes.AddRange(tempMeshFilters.Select(x => x.sharedMesh).ToList());

            _targetMeshComponents = new Component[tempMeshComponents.Length];
            Array.Copy(tempMeshComponents, 0, _targetMeshComponents, 0, tempMeshComponents.Length);

            bool tempProgressiveMeshSucceeded = await InitRuntimeProgressMeshAsync(tempMeshes, cancellationToken);
            if (!tempProgressiveMeshSucceeded)
            {
                Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: InitRuntimeProgressMeshAsync returned false (the exact reason is logged just above)...");
                return false;
            }

            // Keeps a range that is already set, and derives the default only when none exists.
            if (_minMaxLODLevel == null || _minMaxLODLevel.Length == 0)
            {
                CreateDefaultMeshLODRange();
            }

            // Must run after generation: containers are matched to tables by recomputing the same
            // uuid from each filter's shared mesh.
            AttachRuntimeLODContainers(_localProgressiveMesh, _targetMeshComponents);

            int tempLODTableCount = _localProgressiveMesh != null && _localProgressiveMesh.lod_meshes_dic != null
                ? _localProgressiveMesh.lod_meshes_dic.Count
                : -1;
            // Final guard so a caller only sees true when at least one LOD table exists.
            if (tempLODTableCount <= 0)
            {
                Debug.LogError($"[{nameof(DesignDisplayLOD_Runtime)}]: no LOD tables after generation (progressiveMesh null? {_localProgressiveMesh == null}, lodTableCount={tempLODTableCount})...");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds each container to the table whose uuid matches its shared mesh. Containers without
        /// a mesh or without a matching table are skipped. The Contains check keeps repeated calls
        /// from adding duplicates.
        /// </summary>
        protected void AttachRuntimeLODContainers(ProgressiveMesh progressiveMesh, Component[] containers)
        {
            if (progressiveMesh == null || progressiveMesh.lod_meshes_dic == null)
            {
                return;
            }

            if (containers == null || containers.Length == 0)
            {
                return;
            }

            for (int containerIndex = 0; containerIndex < containers.Length; containerIndex++)
            {
                Component tempContainer = containers[containerIndex];
                Mesh tempMesh = GetSharedMeshFromContainer(tempContainer);
                if (tempMesh == null)
                {
                    continue;
                }

                string tempUUID = tempMesh.get_uuid_from_mesh();
                if (!progressiveMesh.lod_meshes_dic.TryGetValue(tempUUID, out Lod_Mesh_Table tempLODMeshTable))
                {
                    continue;
                }

                if (tempLODMeshTable.containers == null)
                {
                    tempLODMeshTable.containers = new List<Component>();
                }

                if (!tempLODMeshTable.containers.Contains(tempContainer))
                {
                    tempLODMeshTable.containers.Add(tempContainer);
                }
            }
        }

        /// <summary>
        /// Only MeshFilter and SkinnedMeshRenderer are recognised. Any other component yields null,
        /// and callers skip it.
        /// </summary>
        protected Mesh GetSharedMeshFromContainer(Component container)
        {
            if (container is MeshFilter tempMeshFilter)
            {
                return tempMeshFilter.sharedMesh;
            }

            if (container is SkinnedMeshRenderer tempSkinnedMeshRenderer)
            {
                return tempSkinnedMeshRenderer.sharedMesh;
            }

            return null;
        }

        /// <summary>
        /// The generated LOD meshes are destroyed while the ProgressiveMesh and its dictionary are
        /// still reachable, before FinishRuntimeLOD runs and before the asset itself is destroyed.
        /// The local filter's mesh and the renderer's materials are destroyed too, as meshes and
        /// materials owned by this component.
        /// </summary>
        protected void FreeVisualDatas()
        {
            ProgressiveMesh tempProgressiveMesh = _localProgressiveMesh;
            DestroyGeneratedLODMeshes(tempProgressiveMesh);
            MantisLODEditorUtility.FinishRuntimeLOD(tempProgressiveMesh);
            if (tempProgressiveMesh != null)
            {
                Destroy(tempProgressiveMesh);
            }

            if (_localMeshFilter != null && _localMeshFilter.sharedMesh != null)
            {
                Destroy(_localMeshFilter.sharedMesh);
                _localMeshFilter.sharedMesh = null;
            }

            if (_localMeshRenderer != null && _localMeshRenderer.sharedMaterials != null && _localMeshRenderer.sharedMaterials.Length > 0)
            {
                foreach (Material tempMaterial in _localMeshRenderer.sharedMaterials)
                {
                    if (tempMaterial != null)
                        Destroy(tempMaterial);
                }

                _localMeshRenderer.sharedMaterials = new Material[] { };
            }

            _localMantisMeshes = null;
            _localProgressiveMesh = null;
        }

        /// <summary>
        /// Destroys every generated level mesh and nulls its slot, so a second call finds nothing
        /// left to destroy. Entries equal to the table's origin_mesh are skipped because that mesh
        /// belongs to the scene's MeshFilter.
        /// </summary>
        protected void DestroyGeneratedLODMeshes(ProgressiveMesh progressiveMesh)
        {
            if (progressiveMesh == null || progressiveMesh.lod_meshes_dic == null)
            {
                return;
            }

            foreach (Lod_Mesh_Table tempLODMeshTable in progressiveMesh.lod_meshes_dic.Values)
            {
                if (tempLODMeshTable == null || tempLODMeshTable.lod_meshes == null)
                {
                    continue;
                }

                for (int lodLevelIndex = 0; lodLevelIndex < tempLODMeshTable.lod_meshes.Length; lodLevelIndex++)
                {
                    Lod_Mesh tempLODMesh = tempLODMeshTable.lod_meshes[lodLevelIndex];
                    if (tempLODMesh == null || tempLODMesh.mesh == null)
                        continue;

                    if (tempLODMesh.mesh == tempLODMeshTable.origin_mesh)
                        continue;

                    Destroy(tempLODMesh.mesh);
                    tempLODMesh.mesh = null;
                }
            }
        }

        /// <summary>
        /// Clears the references used by evaluation. With _targetRenderer null, UpdateLODStatus
        /// returns early. It also restores _neverCull and _updateInterval to their defaults,
        /// overwriting any inspector values.
        /// </summary>
        protected void ResetAllLocalParameters()
        {
            _targetCamera = null;
            _targetRenderer = null;
            _targetMeshComponents = null;
            _minMaxLODLevel = null;
            _neverCull = true;
            _updateInterval = 0.25f;

            if (_localMeshCollider != null)
            {
                // The collider's mesh is destroyed along with the collider, as one this component
                // created.
                Destroy(_localMeshCollider.sharedMesh);
                Destroy(_localMeshCollider);
                _localMeshCollider = null;
            }

            if (_localMeshFilter != null)
            {
                _localMeshFilter.sharedMesh = null;
            }
        }




        /// <summary>
        /// Runs every frame but only does work while Idle, with a renderer and with settings
        /// present. The order matters: the evaluate value is refreshed first, then culling, then
        /// level selection, so both of the later steps see the same value.
        /// </summary>
        protected void UpdateLODStatus()
        {
            if (_status != Status.Idle)
                return;

            if (_targetRenderer == null)
                return;

            if (_lodLevelSettings == null)
                return;

            if (_lodLevelSettings.Count == 0)
                return;

            // ------------------------------------------------------------------
            // SERVICE TIMER
            // ------------------------------------------------------------------
            _currentTimeToInterval -= Time.deltaTime;

            if (_currentTimeToInterval > 0f)
                return;

            // Add randomness to prevent synchronized spikes
            _currentTimeToInterval = _updateInterval * (0.75f + UnityEngine.Random.value * 0.5f);

            // ------------------------------------------------------------------
            // BASIC SERVICE CHECKTING
            // ------------------------------------------------------------------
            bool tempShouldEvalutate = false;

            // Once culled, the renderer is disabled by this component itself. Evaluation must
            // continue in that state so the renderer can be re-enabled; otherwise an inactive or
            // disabled renderer skips this round.
            if (!_hasBeenCulled)
            {
                if (!_targetRenderer.gameObject.activeInHierarchy)
                    tempShouldEvalutate = false;
                else if (!_targetRenderer.enabled)
                    tempShouldEvalutate = false;
                else
                    tempShouldEvalutate = true;
            }

            if (!_hasBeenCulled && !tempShouldEvalutate)
                return;

            // Unity's null check also catches a destroyed camera.
            if (_targetCamera == null)
                return;

            if (_targetCamera.gameObject == null)
                return;

            if (!_targetCamera.gameObject.activeInHierarchy)
                return;

            HandleExternalRequestDisplayStateChange();

            HandlesObjectsCulling(_nextEvaluateValue);

            HandleLODLevels(_nextEvaluateValue);
        }

        /// <summary>
        /// Writes _nextEvaluateValue. Ratio mode forces 1 for display and 0 for culled; distance
        /// mode forces 0 and float.MaxValue. These are the extremes that the threshold comparisons
        /// resolve to level 0 or to culled.
        /// </summary>
        protected virtual void HandleExternalRequestDisplayStateChange()
        {
            switch (_cullingStrategy)
            {
                case LODCullingType.UsingScreenRatio:
                    {
                        if (ForceDisplayState == LODRuntimeDisplayState.ForceToDisplay)
                        {
                            _nextEvaluateValue = 1f;
                        }
                        else if (ForceDisplayState == LODRuntimeDisplayState.ForceToBeCulled)
                        {
                            _nextEvaluateValue = 0f;
                        }
                        else
                        {
                            _nextEvaluateValue = GetTargetRenderersRatioOfScreenToCamera();
                        }
                        break;
                    }

                case LODCullingType.UsingDistance:
                    {
                        if (ForceDisplayState == LODRuntimeDisplayState.ForceToDisplay)
                        {
                            _nextEvaluateValue = 0f;
                        }
                        else if (ForceDisplayState == LODRuntimeDisplayState.ForceToBeCulled)
                        {
                            _nextEvaluateValue = float.MaxValue;
                        }
                        else
                        {
                            _nextEvaluateValue = GetTargetRenderersToCameraDistance();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Uses the last sorted entry as the cull threshold. Example in ratio mode with thresholds
        /// [0.5, 0.2, 0.05]: a measured 0.03 is culled and 0.06 is not. In distance mode with [10,
        /// 30, 60], 75 is culled.
        /// </summary>
        protected virtual void HandlesObjectsCulling(float evaluateValue)
        {
            bool tempShouldBeCulled = false;

            LOD_Level_Settings tempLODLevelSettings = _lodLevelSettings[_lodLevelSettings.Count - 1];

            switch (_cullingStrategy)
            {
                case LODCullingType.UsingScreenRatio:
                    {
                        if (tempLODLevelSettings.triggerScreenRatio > evaluateValue)
                        {
                            tempShouldBeCulled = true;
                        }

                        break;
                    }

                case LODCullingType.UsingDistance:
                    {
                        if (tempLODLevelSettings.triggerDistance < evaluateValue)
                        {
                            tempShouldBeCulled = true;
                        }
                        break;
                    }
            }

            if (!_neverCull)
            {
                // Writes the renderer only on a state change, so Unity's enabled flag is not
                // touched on every evaluation.
                if (_hasBeenCulled != tempShouldBeCulled)
                {
                    _targetRenderer.enabled = !tempShouldBeCulled;

                    _hasBeenCulled = tempShouldBeCulled;
                }
            }
            else
            {
                if (_hasBeenCulled)
                {
                    _targetRenderer.enabled = true;
                    _hasBeenCulled = false;

                    // Re-applies the current level's visuals after un-culling. This may move
                    // _status off Idle, which HandleLODLevels then respects in the same
                    // evaluation.
                    TryUpdateVisualsInstant(_currentLODLevel);
                }
            }
        }

        /// <summary>
        /// Skipped while culled. Otherwise it picks a level, clamps it to 0..Count−1 and, only if
        /// the level changed and the status is still Idle, stores it, starts the visual update and
        /// raises OnLODSetupLevelUpdated.
        /// </summary>
        protected void HandleLODLevels(float evaluateValue)
        {
            if (_hasBeenCulled)
                return;

            int tempLODCount = _lodLevelSettings.Count;
            int expectLevel = 0;

            switch (_cullingStrategy)
            {
                case LODCullingType.UsingScreenRatio:
                    {
                        expectLevel = GetNextLevelByScreenRatio(evaluateValue);
                        break;
                    }

                case LODCullingType.UsingDistance:
                    {
                        expectLevel = GetNextLevelByDistance(evaluateValue);
                        break;
                    }
            }

            expectLevel = Mathf.Clamp(expectLevel, 0, tempLODCount - 1);

            // DETAILED LOD STATUS LOGIC
            if (expectLevel == _currentLODLevel)
                return;

            // A visual update already started this evaluation; the new level is picked up next time.
            if (_status != Status.Idle)
                return;

            // UPDATE THE DISPLAY STATUS
            _currentLODLevel = expectLevel;
            TryUpdateVisualsInstant(_currentLODLevel);

            if (_showDebugLog)
            {
                Debug.Log($"[<color=blue>{nameof(DesignDisplayLOD_Runtime)}</color>]: <color=green>level of detail - {expectLevel}</color>");
            }

            OnLODSetupLevelUpdated?.Invoke(this, _currentLODLevel);
        }

        /// <summary>
        /// Returns the first level whose triggerDistance is at least the value, relying on the
        /// ascending sort. Example with [10, 30, 60]: 25 gives level 1, and 100 falls through to
        /// level 2.
        /// </summary>
        protected int GetNextLevelByDistance(float distanceValue)
        {
            if (_lodLevelSettings == null)
            {
                return 0;
            }

            if (_lodLevelSettings.Count == 0)
                return 0;

            for (int lodLevel = 0; lodLevel < _lodLevelSettings.Count; lodLevel++)
            {
                LOD_Level_Settings tempLODLevelSettings = _lodLevelSettings[lodLevel];
                if (distanceValue <= tempLODLevelSettings.triggerDistance)
                {
                    return lodLevel;
                }
            }

            return _lodLevelSettings.Count - 1;
        }

        /// <summary>
        /// Returns the first level whose triggerScreenRatio the value reaches, relying on the
        /// descending sort. Example with [0.5, 0.2, 0.05]: 0.3 gives level 1, and 0.01 falls
        /// through to level 2.
        /// </summary>
        protected int GetNextLevelByScreenRatio(float screenRatioValue)
        {
            if (_lodLevelSettings == null)
            {
                return 0;
            }

            if (_lodLevelSettings.Count == 0)
                return 0;

            for (int lodLevel = 0; lodLevel < _lodLevelSettings.Count; lodLevel++)
            {
                LOD_Level_Settings tempLODLevelSettings = _lodLevelSettings[lodLevel];
                if (screenRatioValue >= tempLODLevelSettings.triggerScreenRatio)
                {
                    return lodLevel;
                }
            }

            return _lodLevelSettings.Count - 1;
        }

        /// <summary>
        /// Treats the extents' length as a radius and places six points at that distance along the
        /// world axes from the bounds center. It projects them, keeps the larger of the width and
        /// height fractions in pixels, and caps the result at 1. Example: a 200 px span on a 1920
        /// px width (0.104) against 300 px on a 1080 px height (0.278) returns 0.278.
        /// </summary>
        protected virtual float GetTargetRenderersRatioOfScreenToCamera()
        {
            Vector3 tempMinScreenCornerValue = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 tempMaxScreenCornerValue = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            Vector3 center = _originalBounds.center;
            float extentMagnitude = _originalBounds.extents.magnitude;

            // Define the 6 axis extreme points around the bounds center, projected onto the camera screen
            Vector3[] dirtyObjectsList = new Vector3[]
            {
                _targetCamera.WorldToScreenPoint(new Vector3(center.x - extentMagnitude , center.y, center.z)), // -X
                _targetCamera.WorldToScreenPoint(new Vector3(center.x + extentMagnitude, center.y, center.z)), // +X
                _targetCamera.WorldToScreenPoint(new Vector3(center.x, center.y - extentMagnitude, center.z)), // -Y
                _targetCamera.WorldToScreenPoint(new Vector3(center.x, center.y + extentMagnitude, center.z)), // +Y
                _targetCamera.WorldToScreenPoint(new Vector3(center.x , center.y, center.z - extentMagnitude)), // -Z
                _targetCamera.WorldToScreenPoint(new Vector3(center.x, center.y, center.z + extentMagnitude)), // +Z
            };

            // Find the absolute edges of the object on the screen
            foreach (Vector3 dirtyObject in dirtyObjectsList)
            {
                if (dirtyObject.x < tempMinScreenCornerValue.x) tempMinScreenCornerValue.x = dirtyObject.x;
                if (dirtyObject.y < tempMinScreenCornerValue.y) tempMinScreenCornerValue.y = dirtyObject.y;

                if (dirtyObject.x > tempMaxScreenCornerValue.x) tempMaxScreenCornerValue.x = dirtyObject.x;
                if (dirtyObject.y > tempMaxScreenCornerValue.y) tempMaxScreenCornerValue.y = dirtyObject.y;
            }

            // Calculate normalized width and height based on actual screen pixels
            float ratioOfScreen = (tempMaxScreenCornerValue.x - tempMinScreenCornerValue.x) / _targetCamera.pixelWidth;
            float ratioOfHeight = (tempMaxScreenCornerValue.y - tempMinScreenCornerValue.y) / _targetCamera.pixelHeight;

            // Take the maximum screen footprint (if taller than wide, the threshold triggers correctly)
            float tempMeasuredRatio = ratioOfScreen > ratioOfHeight ? ratioOfScreen : ratioOfHeight;

            // Clamp to 1 in case the object is larger than the screen
            if (tempMeasuredRatio > 1f) tempMeasuredRatio = 1f;

            return tempMeasuredRatio;
        }

        /// <summary>
        /// The six points are symmetric about the bounds center, so the computed midpoint equals
        /// that center. The result is the camera-to-center distance in world units.
        /// </summary>
        protected virtual float GetTargetRenderersToCameraDistance()
        {
            Vector3 tempMinScreenCornerValue = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 tempMaxScreenCornerValue = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            Vector3 center = _originalBounds.center;
            float extentMagnitude = _originalBounds.extents.magnitude;

            // Define the 6 axis extreme points around the bounds center
            Vector3[] dirtyObjectsList = new Vector3[]
            {
                new Vector3(center.x - extentMagnitude , center.y, center.z), // -X
                new Vector3(center.x + extentMagnitude, center.y, center.z), // +X
                new Vector3(center.x, center.y - extentMagnitude, center.z), // -Y
                new Vector3(center.x, center.y + extentMagnitude, center.z), // +Y
                new Vector3(center.x , center.y, center.z - extentMagnitude), // -Z
                new Vector3(center.x, center.y, center.z + extentMagnitude), // +Z
            };

            // Find the absolute edges of the object in world space
            foreach (Vector3 dirtyObject in dirtyObjectsList)
            {
                if (dirtyObject.x < tempMinScreenCornerValue.x) tempMinScreenCornerValue.x = dirtyObject.x;
                if (dirtyObject.y < tempMinScreenCornerValue.y) tempMinScreenCornerValue.y = dirtyObject.y;
                if (dirtyObject.z < tempMinScreenCornerValue.z) tempMinScreenCornerValue.z = dirtyObject.z;

                if (dirtyObject.x > tempMaxScreenCornerValue.x) tempMaxScreenCornerValue.x = dirtyObject.x;
                if (dirtyObject.y > tempMaxScreenCornerValue.y) tempMaxScreenCornerValue.y = dirtyObject.y;
                if (dirtyObject.z > tempMaxScreenCornerValue.z) tempMaxScreenCornerValue.z = dirtyObject.z;
            }

            Vector3 tempMidPoint = (tempMinScreenCornerValue + tempMaxScreenCornerValue) * 0.5f;
            float tempDistanceValue = Vector3.Distance(_targetCamera.transform.position, tempMidPoint);

            return tempDistanceValue;
        }




        /// <summary>
        /// Moves the status to RequestToUpdateLOD before starting the work, so a second call in the
        /// same frame returns early. UpdateVisuals is started without being awaited. LOD evaluation
        /// stays paused until _status becomes Idle again.
        /// </summary>
        protected void TryUpdateVisualsInstant(int targetLevel)
        {
            if (_status != Status.Idle)
                return;

            _status = Status.RequestToUpdateLOD;

            if (_cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }

            UpdateVisuals(targetLevel, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Moves the status to RespawnRequested before raising the event, so a single
        /// RequestRespawn produces exactly one OnRequestRespawn.
        /// </summary>
        protected void CheckRespawnRequest()
        {
            if (_status != Status.RequestRespawn)
                return;

            _status = Status.RespawnRequested;

            OnRequestRespawn?.Invoke(this);
        }




        /// <summary>
        /// The base version throws; a derived class supplies the behaviour, and likewise for the
        /// three virtual methods below.
        /// </summary>
        public virtual bool SetRuntimeDatas(object targetData, Camera targetCam, Mesh targetMesh, Material[] targetMats, bool enableCollision, bool isSimpleDesign, bool forceRegenerate)
        {
            throw new NotImplementedException($"[{nameof(DesignDisplayLOD_Runtime)}]: please create child class and implement this method based on use case...");
        }

        protected virtual async UniTask InitLODGenerationProcessAsync(CancellationToken cancellationToken)
        {
            throw new NotImplementedException($"[{nameof(DesignDisplayLOD_Runtime)}]: please create child class and implement this method based on use case...");
        }

        protected virtual async UniTask<bool> UpdateVisuals(int expectLevel, CancellationToken cancellationToken)
        {
            throw new NotImplementedException($"[{nameof(DesignDisplayLOD_Runtime)}]: please create child class and implement this method based on use case...");
        }

        protected virtual void RemoveAllLocalDiskCaches(string designId)
        {
            throw new NotImplementedException($"[{nameof(DesignDisplayLOD_Runtime)}]: please create child class and implement this method based on use case...");
        }


        /// <summary>
        /// Transitions in this class: Idle is required for evaluation, TryUpdateVisualsInstant
        /// moves to RequestToUpdateLOD, CheckRespawnRequest moves RequestRespawn to
        /// RespawnRequested, and DisposeRuntimeDatas moves to Disposed.
        /// </summary>
        public enum Status
        {
            None,
            Initializing,
            Idle,
            RequestToUpdateLOD,
            LoadingLOD,
            RequestRespawn,
            RespawnRequested,
            Disposed
        }
    }
}
