/*
 * Runs the loading step of an outfit loader state machine. On Enter it reads the design, the
 * random-outfit flags and the scene references from the shared blackboard. A coroutine then
 * requests any mesh records the mesh cache lacks and waits for the reply before loading. Each part
 * takes one of several paths: the costume becomes a texture on the avatar's skinned renderer,
 * bundle parts are requested by event from the asset bundle loader, design-based parts are built
 * through a DesignDisplayFSM, and environment or filtered parts are skipped. When random outfits
 * are on and the design has too few parts, a random part list is loaded instead. Finished parts
 * are reported to TryFinishLoading, which counts down from the part total and reports completion
 * on the local notifier when it reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using Custom.Editor;
using Custom.PriorityEventService;
using DataModel;
using CyneRa.Common.ColorPresets;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.Common.OutfitLoader
{
    /// <summary>
    /// One state of the outfit loader state machine. The blackboard and local notifier it reads and
    /// raises events on come from the base class, not from this file.
    /// </summary>
    public class OutfitLoaderState_Load : OutfitLoaderState_Base
    {
        public const string StateName = "OutfitLoaderState_Load";

        /// <summary>
        /// Used in both directions: load requests are sent on it, and the matching finish events
        /// come back through the subscription made in InitEventListeners.
        /// </summary>
        [SerializeField]
        private EventNotifier _assetBundleLoaderEventNotifier;

        /// <summary>
        /// Only carries the download request for a costume's extra texture when that texture is not
        /// cached yet.
        /// </summary>
        [SerializeField]
        private EventNotifier _externalEventNotifier;

        /// <summary>
        /// Filled by OutfitLoaderHelper during GetEssentialComponents. Here it only appears in the
        /// completion log and is cleared on Dispose.
        /// </summary>
        [Header("Runtime")]
        [InspectorReadOnly]
        [SerializeField]
        private string _targetOutfitID;

        /// <summary>
        /// Read from the blackboard with an as-cast, so a value of the wrong type leaves this null,
        /// and the coroutine then reports a failed load.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private DesignInfo _designToLoad;

        [InspectorReadOnly]
        [SerializeField]
        private Transform _avatarRootTransform;

        /// <summary>
        /// Maps part names to lists of slot transforms. Every lookup below uses only the first
        /// transform in a list.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private OutfitPartKeys_Scriptable _outfitPartKeys;

        /// <summary>
        /// A mesh type with no entry here is never loaded. LoadParts skips it, Randomise never
        /// picks it, and cleanup ignores its slot.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private MeshTypeToStringSerializableDictionary _meshTypeToStringDict;

        /// <summary>
        /// May be null. Both the filtered-type check and the design-based load path test for null
        /// before using it.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private OutfitLoaderFSMSettings _localSettings;

        /// <summary>
        /// Only its name is used: children of part slots whose names start with this name are the
        /// objects the cleanup methods destroy.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private GameObject _designDisplayFSMTemplate;

        /// <summary>
        /// Receives the costume material and texture, and is also the parent transform for costume
        /// and stage parts.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private SkinnedMeshRenderer _avatarRenderer;

        /// <summary>
        /// Holds the skin and hair colours set at the start of LoadParts. It tints the regular
        /// costume material and is passed to the hex-code parsing of every loaded part.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private AvatarColor _avatarColor = new();

        [InspectorReadOnly]
        [SerializeField]
        private bool _enableRandomOutfit;

        /// <summary>
        /// With random outfits enabled, a design whose part count is at or below this value gets a
        /// random outfit. For example, with 2 here, a 1-part design is randomised and a 3-part
        /// design loads as saved.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private int _minLoadPartCountToActiveRandomOutfit;

        /// <summary>
        /// At most one loading coroutine runs: InitLoadingProcess and Dispose stop the previous one
        /// first.
        /// </summary>
        private Coroutine _loadingCoroutine;

        /// <summary>
        /// One flag per slot, indexed by mesh type value minus 100, so 17 slots cover values 100 to
        /// 116. A 1 is written for the costume and for design-built parts. CleanUpAllPartTransform
        /// leaves flagged slots alone.
        /// </summary>
        private int[] _loadedParts = new int[17];

        /// <summary>
        /// IDs of the async requests this state has issued. Reply handlers drop any reply whose ID
        /// is not in the list, and they remove the ID once the reply is handled.
        /// </summary>
        private List<string> _saveRequestID = new List<string>();

        /// <summary>
        /// Set before the missing-mesh request is sent. The coroutine polls it every frame, and
        /// GetBasicMeshInfoReply clears it.
        /// </summary>
        private bool _isRequestingMissingMeshes;

        /// <summary>
        /// Countdown of parts still pending. It starts at the part count, and each TryFinishLoading
        /// call takes one off it.
        /// </summary>
        private int _loadedPartsCount;

        /// <summary>
        /// The pool that random parts are drawn from. InitRandomList fills it from the initial hero
        /// mesh IDs.
        /// </summary>
        private List<DataModelMesh> _avaliableHeroRandomOutfitPartMesh = new List<DataModelMesh>();

        /// <summary>
        /// A single shared Material. Each material switch clears its texture and sets its colour to
        /// the skin colour, so those changes apply wherever this Material object is used.
        /// </summary>
        [SerializeField]
        private Material _regularCostumeMat;

        [SerializeField]
        private Material _customCostumeMat;

        /// <summary>
        /// Both layer masks are overwritten from the local settings whenever a design-based part is
        /// loaded. _visibleLayer goes to the DesignDisplayFSM settings, and _loadingLayer is
        /// applied to the finished LOD object.
        /// </summary>
        [SerializeField]
        private LayerMask _visibleLayer;

        [SerializeField]
        private LayerMask _loadingLayer;


        public override string GetStateName => StateName;


        /// <summary>
        /// Subscribes this state's event handler to the asset bundle loader's notifier when isAdd
        /// is true, and only unsubscribes it when isAdd is false.
        /// </summary>
        protected override void InitEventListeners(bool isAdd)
        {
            base.InitEventListeners(isAdd);

            // The handler is removed before it is added, so repeated calls never leave it
            // subscribed twice and never double-handle a finish event.
            _assetBundleLoaderEventNotifier.OnEventNotified -= OnEventNotified;
            if (isAdd)
            {
                _assetBundleLoaderEventNotifier.OnEventNotified += OnEventNotified;
            }
        }


        /// <summary>
        /// Loading only starts when every required blackboard value and reference is found. On a
        /// miss, GetEssentialComponents has already raised OnStateComplete with false.
        /// </summary>
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            Debug.Log($"[{"OutfitLoaderFSM".SetColor("blue")}]: {"entering state - loading".SetColor("green")}");

            if (!GetEssentialComponents())
            {
                return;
            }

            InitLoadingProcess();
        }


        /// <summary>
        /// Routes the asset bundle loader's two finish events to their handlers. All other event
        /// names are ignored.
        /// </summary>
        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);

            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            switch (eventName)
            {
                case "InstantiateGameObjectAsyncFinish":
                    HandleInstantiateGameObjectAsyncFinish(eventData);
                    break;
                case "LoadTextureAsyncFinish":
                    HandleLoadTextureAsyncFinish(eventData);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Stops any running load coroutine before clearing the runtime references, so the
        /// coroutine never resumes on cleared fields.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            DisposeLocalCoroutine();

            DisposeRuntimeDatas();
        }


        /// <summary>
        /// Clearing the wait flag matters: without it, a later Enter with no missing meshes would
        /// wait forever in the coroutine's polling loop.
        /// </summary>
        private void DisposeRuntimeDatas()
        {
            _targetOutfitID = string.Empty;
            _avatarRootTransform = null;
            _outfitPartKeys = null;
            _isRequestingMissingMeshes = false;
        }


        private void DisposeLocalCoroutine()
        {
            if (_loadingCoroutine == null)
            {
                return;
            }
            StopCoroutine(_loadingCoroutine);
            _loadingCoroutine = null;
        }


        /// <summary>
        /// Reads three blackboard keys, then lets OutfitLoaderHelper fill the remaining references.
        /// Any missing key logs an error, raises OnStateComplete with false, and returns false.
        /// </summary>
        private bool GetEssentialComponents()
        {
            if (!_localDataBlackBoard.TryGetData("OutfitLoader_DesignInfo", out var designInfoData))
            {
                Debug.LogError("[OutfitLoaderFSM]: design info not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            if (!_localDataBlackBoard.TryGetData("OutfitLoader_EnableRandomOutfit", out var enableRandomOutfitData))
            {
                Debug.LogError("OutfitLoaderFSM: isEnableRandomOutfit data key  not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            if (!_localDataBlackBoard.TryGetData("OutfitLoader_MinLoadPartCountToActiveRandomOutfit", out var minLoadPartCountToActiveRandomOutfitData))
            {
                Debug.LogError("OutfitLoaderFSM: minLoadPartCountToActiveRandomiseOutfit data key not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            _designToLoad = designInfoData as DesignInfo;
            // These are unboxing casts, so a value of another type under these keys throws instead
            // of falling back to a default.
            _enableRandomOutfit = (bool)enableRandomOutfitData;
            _minLoadPartCountToActiveRandomOutfit = (int)minLoadPartCountToActiveRandomOutfitData;

            // The helper's own result decides success and fills the target ID, the avatar
            // transforms, the template, the part keys, the type map and the settings in one call.
            return OutfitLoaderHelper.GetDefaultRuntimeReferences(in _localDataBlackBoard, in _localEventNotifier, out _targetOutfitID, out _avatarRootTransform, out _avatarRenderer, out _designDisplayFSMTemplate, out _outfitPartKeys, out _meshTypeToStringDict, out _localSettings);
        }


        /// <summary>
        /// Restarting instead of stacking keeps a single load in flight when the state is entered
        /// again.
        /// </summary>
        private void InitLoadingProcess()
        {
            DisposeLocalCoroutine();

            _loadingCoroutine = StartCoroutine(InitLoadingProcessIEum());
        }


        /// <summary>
        /// Validates the design, requests missing mesh records, then chooses between the saved
        /// parts and a random outfit.
        /// </summary>
        private IEnumerator InitLoadingProcessIEum()
        {
            // Every check and request below begins one frame after Enter.
            yield return null;

            if (_designToLoad == null)
            {
                Debug.LogError("[OutfitLoaderFSM]: design info not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                yield break;
            }

            if (_designToLoad.heroData == null)
            {
                Debug.LogError("[OutfitLoaderFSM]: hero data not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                yield break;
            }

            // Collects the IDs of parts whose mesh record is absent or not fully loaded, and sends
            // them all in one request. The reply arrives through HandleReplies and
            // GetBasicMeshInfoReply.
            ValidateMissingPartMeshes(in _designToLoad.heroData.parts, out var missMeshes);
            if (missMeshes != null && missMeshes.Count > 0)
            {
                _isRequestingMissingMeshes = true;
                SocialManager.Instance.GetBasicMeshInfo(missMeshes, gameObject);
            }

            // Polls once per frame until GetBasicMeshInfoReply clears the flag. If no request was
            // sent, the loop ends at once.
            while (_isRequestingMissingMeshes)
            {
                yield return null;
            }

            // The countdown starts at the saved part count. A null list counts as 0, which sends
            // LoadParts straight to the default costume.
            if (_designToLoad.heroData.parts == null)
            {
                _loadedPartsCount = 0;
            }
            else
            {
                _loadedPartsCount = _designToLoad.heroData.parts.Count;
            }
 
            // InitRandomList appends without clearing, so the pool grows each time this runs.
            if(_enableRandomOutfit)
                InitRandomList();

            // Randomise sets its own countdown from the parts it generates, replacing the value
            // set above.
            if(_enableRandomOutfit && this._loadedPartsCount <= _minLoadPartCountToActiveRandomOutfit)
            {
                Randomise();
            }
            else
            {
                LoadParts(in _designToLoad.heroData.parts);
            }
        }


        /// <summary>
        /// Always returns a list, empty when the part list is null or empty. A mesh counts as
        /// missing when MeshManager has no record for it or its base data is not loaded.
        /// </summary>
        private void ValidateMissingPartMeshes(in List<DataHeroPartSetup> partDatas, out List<string> missingMeshIDs)
        {
            missingMeshIDs = new List<string>();

            if (partDatas == null)
            {
                return;
            }
            if (partDatas.Count == 0)
            {
                return;
            }

            for (int i = 0; i < partDatas.Count; i++)
            {
                DataHeroPartSetup partData = partDatas[i];
                string meshID = partData.meshUID;
                DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshID);
                if (meshData == null || !meshData.isBaseDataLoaded)
                {
                    missingMeshIDs.Add(meshID);
                }
            }
        }

        


        /// <summary>
        /// Applies the saved colours, then sends each part down its load path. Each path either
        /// calls TryFinishLoading now, or starts a request whose reply or callback calls it later.
        /// </summary>
        private void LoadParts(in List<DataHeroPartSetup> partDatas)
        {
            // A missing saved colour falls back to white skin and a fixed hair colour.
            _avatarColor.SetSkinColor(_designToLoad.heroData.skinColor != null ? (Color)DataModelShape.SerializableColorToColor32(_designToLoad.heroData.skinColor) : Color.white);
            _avatarColor.SetHairColor(_designToLoad.heroData.hairColor != null ? (Color)DataModelShape.SerializableColorToColor32(_designToLoad.heroData.hairColor) : new Color(0.60784316f, 0.37254903f, 0.05490196f));

            // An empty or null part list has no part to wait for: the default body is set in the
            // saved colours and the countdown, at zero, is taken below it so the finish events
            // fire at once.
            if (partDatas == null || partDatas.Count == 0)
            {
                LoadDefaultCostume(_avatarColor);
                TryFinishLoading();
                return;
            }

            foreach (DataHeroPartSetup partData in partDatas)
            {
                string meshUid = partData.meshUID;

                DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshUid);
                // This changes the mesh record held by MeshManager, so the RightHand type persists
                // for every later reader of that mesh.
                if (meshData != null && partData.mountPointOverride == MeshType.RightHand)
                {
                    meshData.meshType = MeshType.RightHand;
                }

                if (meshData == null || string.IsNullOrEmpty(meshData.uniqueID))
                {
                    Debug.LogError($"[OutfitLoaderFSM]: DataModelMesh - {meshUid} of part not found...");
                    // An unknown mesh is skipped and still counts as finished, so it does not
                    // hold back completion.
                    TryFinishLoading();
                    continue;
                }

                MeshType meshType = meshData.meshType;
                
                // Types listed in the settings' disabled list are counted as finished without
                // being loaded.
                if (_localSettings != null && _localSettings.disableSelectedMeshTypesLoad.Contains(meshType))
                {
                    TryFinishLoading();
                    Debug.Log($"[{"OutfitLoaderFSM".SetColor("blue")}]: {$"mesh type {meshType} choose not to load...".SetColor("red")}");
                    continue;
                }

                if (!_meshTypeToStringDict.ContainsKey(meshType))
                {
                    TryFinishLoading();
                    Debug.Log($"[{"OutfitLoaderFSM".SetColor("blue")}]: {$"mesh type {meshType} do not load".SetColor("red")}");
                    continue;
                }

                // Mesh type values start at 100, so a type with value 105 uses slot 5 of
                // _loadedParts.
                int index = (int)meshType - 100;

                string assetKey;
                // Both hands share the asset key "hand". Other keys drop the first four characters
                // of the enum name and lower-case the rest, so HeroCostume gives "costume".
                switch (meshType)
                {
                    case MeshType.LeftHand:
                    case MeshType.RightHand:
                        assetKey = "hand";
                        break;
                    default:
                        assetKey = meshType.ToString().Substring(4).ToLower();
                        break;
                }

                string designUid = meshData.designUid;
                
                // A "design:" prefix overrides the record's design ID with everything after the
                // first colon, so "design:ab:1" gives "ab:1".
                if (meshUid.StartsWith("design:"))
                {
                    designUid = meshUid.Split(new char[] { ':' }, 2)[1];
                }

                // The costume is flagged first, so the default costume check after the loop skips
                // it. LoadCostume then finishes it directly or through a texture reply.
                if (meshType == MeshType.HeroCostume)
                {
                    _loadedParts[index] = 1;
                    LoadCostume(_avatarColor, meshType, meshUid, meshData, partData);
                    continue;
                }

                if(meshType == MeshType.EnvironmentStage)
                {
                    TryFinishLoading();
                    continue;
                }

                if (meshType == MeshType.Environment)
                {
                    TryFinishLoading();
                    continue;
                }

                // With no design ID, the part comes from an asset bundle. The request ID is stored
                // so that HandleInstantiateGameObjectAsyncFinish accepts the reply and finishes
                // the part.
                if (string.IsNullOrEmpty(designUid))
                {
                    AssetBundleManager.SetSourceAssetBundleDirectoryBase();

                    var saveID = System.Guid.NewGuid().ToString();
                    _saveRequestID.Add(saveID);

                    _assetBundleLoaderEventNotifier.NotifyEvent("InstantiateGameObjectAsync", (saveID, assetKey, meshData.meshName, meshUid, meshType, index, gameObject));
                }
                else if (_localSettings != null)
                {
                    _visibleLayer = _localSettings._loadingVisibilityLayer;
                    _loadingLayer = _localSettings._avatarRenderLayer;                    

                    if (!_localSettings.disableCustomOutfit)
                    {
                        if (!_meshTypeToStringDict.ContainsKey(meshType))
                        {
                            Debug.LogError($"[{"OutfitLoaderFSM"}]: mesh type {meshType} string not found...");
                            continue;
                        }
                        string partName = _meshTypeToStringDict[meshType];
                        if (!_outfitPartKeys.partNamesToTransformDict.ContainsKey(partName))
                        {
                            Debug.LogError($"[OutfitLoaderFSM]: part name ({partName}) to transform  not found...");
                            continue;
                        }

                        // The DesignDisplayFSM found under the slot's first transform builds the
                        // part. Its LOD callback, not this loop, finishes the part.
                        DesignDisplayFSM standalone = _outfitPartKeys.partNamesToTransformDict[partName].FirstOrDefault().GetComponentInChildren<DesignDisplayFSM>();
                        float customMeshScale = 0.016666668f;
                        // Hands get a fixed local offset, a 90-degree turn about X, and a scale
                        // negated on X and Z. Negating both of those axes turns the part half a
                        // turn about Y rather than mirroring it.
                        if (meshType == MeshType.LeftHand || meshType == MeshType.RightHand)
                        {
                            standalone.transform.localPosition = new Vector3(0f, 0.6666667f, 0f);
                            standalone.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                            standalone.transform.localScale = new Vector3(-customMeshScale, customMeshScale, -customMeshScale);
                        }

                        // Removing the handler before adding it keeps one subscription even when
                        // several parts reuse the same DesignDisplayFSM.
                        standalone.OnStandaloneLODCreated -= OnStandaloneLODObjectCreated;
                        standalone.OnStandaloneLODCreated += OnStandaloneLODObjectCreated;
                        standalone.LoadDesign(Guid.NewGuid().ToString(), designUid, new DesignDisplayFSMSettings
                        {
                            standaloneLOD = true,
                            disableOriginShift = true,
                            layer = this._visibleLayer
                        });

                        _loadedParts[index] = 1;

                        continue;
                    }
                    else
                    {
                        // With custom outfits disabled, a random mesh of the same slot stands in
                        // for the design.
                        RandomiseSpecificPart(meshType, index, assetKey);
                    }

                }
            }

            // No costume part was flagged, so the avatar falls back to the plain skin-coloured
            // body. This adds nothing to the countdown.
            if(_loadedParts[(int)MeshType.HeroCostume - 100] == 0)
            {                
                LoadDefaultCostume(_avatarColor);
            }
        }


        /// <summary>
        /// Runs at completion. For each slot not flagged in _loadedParts that has a type mapping,
        /// it destroys the template-named children of that slot's first transform.
        /// </summary>
        private void CleanUpAllPartTransform()
        {
            for (int i = 0; i < _loadedParts.Length; i++)
            {
                if (_loadedParts[i] != 0)
                {
                    continue;
                }

                MeshType meshType = (MeshType)(100 + i);
                if (!_meshTypeToStringDict.ContainsKey(meshType))
                {
                    continue;
                }

                string partName = _meshTypeToStringDict[meshType];
                // The indexer requires every mapped part name to have an entry in
                // partNamesToTransformDict; a missing name throws here.
                var partParent = _outfitPartKeys.partNamesToTransformDict[partName].FirstOrDefault();

                CleanUpPartTransform(partParent);
            }
        }


        /// <summary>
        /// Only children whose names begin with the template's name are destroyed. Parts
        /// instantiated from bundles carry their own names, so they are not affected by that name
        /// test.
        /// </summary>
        private void CleanUpPartTransform(Transform partParent)
        {
            foreach (Transform child in partParent)
            {
                if (child.name.StartsWith(_designDisplayFSMTemplate.name))
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Sets the avatar renderer's material list to the shared regular material alone, renames
        /// the renderer object "Base", and makes sure it carries an AvatarPart.
        /// </summary>
        private void LoadDefaultCostume(AvatarColor avatarColor)
        {
            Material avatarMat = _avatarRenderer.material;
            avatarMat.mainTexture = null;

            SwitchToRegularCostumeMaterial(avatarColor, _avatarRenderer, avatarMat);

            SkinnedMeshRenderer avatarRenderer = _avatarRenderer;
            avatarRenderer.name = "Base";
            if (avatarRenderer.gameObject.GetComponent<AvatarPart>() == null)
            {
                avatarRenderer.gameObject.AddComponent<AvatarPart>();
            }
        }


        /// <summary>
        /// Textures the avatar's own renderer for the costume. It uses cached or downloadable extra
        /// textures on the two-material custom setup, and otherwise uses a bundle texture on the
        /// regular material.
        /// </summary>
        private void LoadCostume(AvatarColor avatarColor, MeshType meshType, string meshUid, DataModelMesh mesh, DataHeroPartSetup existingPart = null)
        {
            // Unlike LoadParts, only LeftHand maps to "hand" here. For the costume this gives
            // "costume".
            string assetKey = meshType == MeshType.LeftHand ? "hand" : meshType.ToString().Substring(4).ToLower();

            Material avatarMat = _avatarRenderer.material;
            // Without a record, only the mesh ID is stored on the AvatarPart and used as the
            // object name; no texture is requested.
            if (mesh == null)
            {
                AvatarPart avatarPart = _avatarRenderer.gameObject.GetComponent<AvatarPart>();
                if (avatarPart == null)
                {
                    avatarPart = _avatarRenderer.gameObject.AddComponent<AvatarPart>();
                }
                avatarPart.SetMeshUID(meshUid);
                _avatarRenderer.gameObject.name = meshUid;
            }
            else
            {
                Texture2D texture = mesh.GetExtraTexture();
                // An extra texture is used when one is cached or when a URL exists to fetch it.
                if (texture != null || !string.IsNullOrEmpty(mesh.extraTextureUrl))
                {
                    AvatarPart avatarPart = _avatarRenderer.gameObject.GetComponent<AvatarPart>();
                    if (avatarPart == null)
                    {
                        avatarPart = _avatarRenderer.gameObject.AddComponent<AvatarPart>();
                    }
                    avatarPart.SetMeshUID(meshUid);
                    SwitchToCustomCostumeMaterials(avatarColor, _avatarRenderer, avatarMat);
                    _avatarRenderer.gameObject.name = meshUid;

                    if (texture != null)
                    {
                        // On the custom setup, the renderer's first material is the custom one, so
                        // the texture lands there. The regular material in the second slot only
                        // carries the skin colour.
                        _avatarRenderer.material.mainTexture = texture;

                        TryFinishLoading();
                    }
                    else
                    {
                        // The download reply is expected back through HandleReplies(object), which
                        // matches this stored request ID.
                        var requestID = Guid.NewGuid().ToString();
                        _saveRequestID.Add(requestID);

                        _externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_LoadMeshTextureWWW", (requestID, mesh.extraTextureUrl, mesh.uniqueID, gameObject));
                    }
                }
                else
                {
                    // The bundle texture reply is handled by HandleLoadTextureAsyncFinish, which
                    // finishes the part even when no texture arrives.
                    SwitchToRegularCostumeMaterial(avatarColor, _avatarRenderer, avatarMat);

                    AssetBundleManager.SetSourceAssetBundleDirectoryBase();

                    var saveID = System.Guid.NewGuid().ToString();
                    _saveRequestID.Add(saveID);

                    _assetBundleLoaderEventNotifier.NotifyEvent("LoadTextureAsync", (saveID, assetKey, mesh.meshName, meshUid, _avatarRenderer, gameObject));
                }
            }

            // Clears template-named children under the avatar renderer. CleanUpAllPartTransform
            // skips the costume slot, because that slot is flagged before this call.
            CleanUpPartTransform(_avatarRenderer.transform);
        }


        /// <summary>
        /// Costume and stage parts hang under the avatar renderer. Every other type uses the first
        /// transform of its mapped part name and throws if the type is not in the map.
        /// </summary>
        private Transform GetPartParentTransform(MeshType meshType)
        {
            if (meshType == MeshType.HeroCostume)
            {
                return _avatarRenderer.transform;
            }

            if (meshType == MeshType.EnvironmentStage)
            {
                return _avatarRenderer.transform;
            }

            string partName = _meshTypeToStringDict[meshType];
            var partParent = _outfitPartKeys.partNamesToTransformDict[partName].FirstOrDefault();

            return partParent;
        }

        /// <summary>
        /// Puts the custom material first and the shared regular material second. The second one is
        /// retinted to the current skin colour, with its texture cleared.
        /// </summary>
        public void SwitchToCustomCostumeMaterials(AvatarColor avatarColor, Renderer avatarRenderer, Material avatarMat)
        {
            _regularCostumeMat.mainTexture = null;
            _regularCostumeMat.color = avatarColor.GetSkinColor();

            avatarRenderer.materials = new Material[] { _customCostumeMat, _regularCostumeMat };
            avatarMat = avatarRenderer.materials[1];
        }

        /// <summary>
        /// Leaves the shared regular material as the renderer's only material, retinted to the skin
        /// colour with its texture cleared.
        /// </summary>
        public void SwitchToRegularCostumeMaterial(AvatarColor avatarColor, Renderer avatarRenderer, Material avatarMat)
        {
            _regularCostumeMat.mainTexture = null;
            _regularCostumeMat.color = avatarColor.GetSkinColor();

            avatarRenderer.materials = new Material[] { _regularCostumeMat };
            avatarMat = avatarRenderer.material;
        }

        /// <summary>
        /// Callback from DesignDisplayFSM.LoadDesign. It moves the built LOD object into the
        /// caller's place, then removes the caller and finishes the part. A null caller or object
        /// returns without finishing.
        /// </summary>
        private void OnStandaloneLODObjectCreated(DesignDisplayFSM caller, GameObject standaloneLODObject)
        {
            if (caller == null)
            {
                return;
            }

            if (standaloneLODObject == null)
            {
                return;
            }

            // Copying the parent and local pose makes the LOD object take over exactly where the
            // display object was, including the hand offset set in LoadParts.
            standaloneLODObject.transform.parent = caller.transform.parent;
            standaloneLODObject.transform.localPosition = caller.transform.localPosition;
            standaloneLODObject.transform.localRotation = caller.transform.localRotation;
            standaloneLODObject.transform.localScale = caller.transform.localScale;

            TryDisableRendererShadows(standaloneLODObject);
            // The LOD object and all its children move to the layer in _loadingLayer.
            DesignDisplayFSMHelper.SetNestedLayer(standaloneLODObject, DesignDisplayFSMHelper.ToLayer(_loadingLayer.value));

            // The display object is unloaded and destroyed once its LOD copy exists, so only the
            // LOD object remains in the slot.
            caller.UnloadDesign();
            UnityEngine.Object.Destroy(caller.gameObject);

            TryFinishLoading();
        }


        /// <summary>
        /// Every call that leaves the count at or below zero runs the cleanup and raises both
        /// completion events. For example, with 3 parts the third call fires them, and with 0 parts
        /// the first call does.
        /// </summary>
        private void TryFinishLoading()
        {
            _loadedPartsCount -= 1;
            if (_loadedPartsCount <= 0)
            {
                Debug.Log($"[{"OutfitLoaderFSM".SetColor("blue")}]: {$"all parts loaded for outfit {_targetOutfitID}".SetColor("green")}");

                CleanUpAllPartTransform();

                _localEventNotifier.NotifyEvent("OutfitLoader_Event_OnOutfitLoadFinish", true);
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
        }


        /// <summary>
        /// Turns shadow casting and receiving on, and motion vectors, light probes and reflection
        /// probes off, for every renderer under the object. A null entry ends the loop, leaving
        /// later renderers unchanged.
        /// </summary>
        private void TryDisableRendererShadows(GameObject targetObject)
        {
            if(targetObject == null)
            {
                return;
            }

            var renderers = targetObject.GetComponentsInChildren<Renderer>();
            if (renderers == null)
            {
                return;
            }
            if(renderers.Length == 0)
            {
                return;
            }

            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];

                if (renderer == null)
                {
                    return;
                }

                renderer.receiveShadows = true;
                renderer.shadowCastingMode = ShadowCastingMode.On;
                renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                renderer.lightProbeUsage = LightProbeUsage.Off;
                renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            }
        }


        /// <summary>
        /// Adds the mesh record for each initial hero mesh ID to the random pool, in MeshManager's
        /// order.
        /// </summary>
        private void InitRandomList()
        {
            foreach (var item in MeshManager.Instance.initialHeroMeshUids)
            {
                _avaliableHeroRandomOutfitPartMesh.Add(MeshManager.Instance.GetMeshData(item));
            }
        }
        
        /// <summary>
        /// Builds a random part list and loads it through LoadParts. Each channel of the generated
        /// colours lies between 0.4 and 1.
        /// </summary>
        private void Randomise()
        {
            DataModelHero dataModelHero = new DataModelHero();

            //Generate Outfit
            Color skinColor = new Color((float)UnityEngine.Random.Range(0.4f, 1f)                                         , UnityEngine.Random.Range(0.4f, 1f), UnityEngine.Random.Range(0.4f, 1f));
            dataModelHero.skinColor = DataModelShape.Color32ToSerializableColor(skinColor);

            Color skinHair = new Color(UnityEngine.Random.Range(0.4f, 1f), UnityEngine.Random.Range(0.4f, 1f), UnityEngine.Random.Range(0.4f, 1f));
            dataModelHero.hairColor = DataModelShape.Color32ToSerializableColor(skinHair);

            dataModelHero.parts = new List<DataHeroPartSetup>();

            // Covers mesh type values 100 to 114. Types without a mapping are skipped.
            for (int i = 100; i < 115; i++)
            {
                var mType = (MeshType)i;

                if (_meshTypeToStringDict.ContainsKey(mType))
                {
                    // Random.Range(0, 100) returns an integer from 0 to 99. A 100 threshold
                    // therefore always passes, and an 80 threshold passes for 80 of the 100
                    // values.
                    float chanceToSpawn = (int)mType <= (int)MeshType.Feet ? 100f : 80f;

                    if (UnityEngine.Random.Range(0, 100) < chanceToSpawn)
                    {
                        // An empty result, such as for the Background slot or a slot with no
                        // pooled mesh, adds no part, so the countdown set below matches the parts
                        // actually added.
                        string randomMeshUid = GetRandomMeshUidInSlot(mType, _avaliableHeroRandomOutfitPartMesh);
                        if (!string.IsNullOrEmpty(randomMeshUid))
                        {
                            var newPart = new DataHeroPartSetup
                            {
                                meshUID = randomMeshUid,
                                meshUserId = -1
                            };
                            dataModelHero.parts.Add(newPart);
                        }

                    }

                }
            }

            //Update the number of part to load
            _loadedPartsCount = dataModelHero.parts.Count; 
            LoadParts(dataModelHero.parts);
        }

        /// <summary>
        /// Picks a random pooled mesh for the slot and requests it from the asset bundle loader.
        /// The request carries the given slot index and asset key.
        /// </summary>
        private void RandomiseSpecificPart(MeshType index, int partIndex, string assetKey)
        {
            // The smaller body part mesh is mostly obscured by other parts that covers it
            // so there is no need to give those pieces a high chance of spawning. 
            float chanceToSpawn = (int)index <= (int)MeshType.Feet ? 100f : 80f;
            // The same 100 and 80 chances as in Randomise apply: the roll always passes for types
            // up to Feet and passes 80 times in 100 for the rest.
            if (UnityEngine.Random.Range(0, 100) < chanceToSpawn)
            {
                var dataModelMesh = GetRandomMeshInSlot(index, _avaliableHeroRandomOutfitPartMesh);

                if (dataModelMesh != null && !string.IsNullOrEmpty(dataModelMesh.uniqueID))
                {
                    AssetBundleManager.SetSourceAssetBundleDirectoryBase();

                    var requestID = System.Guid.NewGuid().ToString();
                    this._saveRequestID.Add(requestID);

                    // The stored request ID lets HandleInstantiateGameObjectAsyncFinish accept the
                    // reply and finish the part.
                    this._assetBundleLoaderEventNotifier.NotifyEvent("InstantiateGameObjectAsync", (requestID, assetKey, dataModelMesh.meshName, dataModelMesh.uniqueID, index, partIndex, this.gameObject));
                    return;
                }
            }

            // The countdown drops whenever no part is loaded: when the part is not rolled, and
            // when a rolled part has no matching mesh.
            TryFinishLoading();
        }

        /// <summary>
        /// Returns a uniformly chosen pooled mesh whose type equals the slot, or null for
        /// Background or when none match.
        /// </summary>
        private DataModelMesh GetRandomMeshInSlot(MeshType slot, List<DataModelMesh> avaliableMeshList)
        {
            if (slot == MeshType.Background)
            {
                return null;
            }

            var slotMeshes = avaliableMeshList.Where(x => x.meshType == slot).ToList();
            if (slotMeshes.Count > 0)
            {
                var randomMesh = slotMeshes[UnityEngine.Random.Range(0, slotMeshes.Count)];
                return randomMesh;
            }

            return null;
        }

        /// <summary>
        /// Same choice as GetRandomMeshInSlot, but returns the unique ID, or an empty string where
        /// that method returns null.
        /// </summary>
        private string GetRandomMeshUidInSlot(MeshType slot, List<DataModelMesh> avaliableMeshList)
        {
            if(slot == MeshType.Background)
            {
                return string.Empty;
            }

            var slotMeshes = avaliableMeshList.Where(x => x.meshType == slot).ToList();
            if (slotMeshes.Count > 0)
            {
                var randomMesh = slotMeshes[UnityEngine.Random.Range(0, slotMeshes.Count)];
                return randomMesh.uniqueID;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reply to a LoadTextureAsync request. It applies the texture and hex codes to the costume
        /// renderer, then finishes the part.
        /// </summary>
        private void HandleLoadTextureAsyncFinish(object eventData)
        {
            if (eventData is not ValueTuple<string, string, string, SkinnedMeshRenderer, Texture, TextAsset> data)
            {
                Debug.LogError("[LoadTextureAsyncFinish]: fail to receive the data");
                return;
            }
            var saveRequestID = data.Item1;
            // Replies with IDs this state did not issue, or has already handled, are ignored and
            // do not touch the countdown.
            if (!_saveRequestID.Contains(saveRequestID))
            {
                return;
            }
            _saveRequestID.Remove(saveRequestID);

            var objName = data.Item2;
            var uid = data.Item3;
            var avatarRenderer = data.Item4;
            var texture = data.Item5;
            var hexCodeFile = data.Item6;

            if (texture != null && avatarRenderer != null)
            {
                AvatarPart avatarPart = avatarRenderer.gameObject.GetComponent<AvatarPart>();
                if (avatarPart == null)
                {
                    avatarPart = avatarRenderer.gameObject.AddComponent<AvatarPart>();
                }
                // The third tuple item is matched against mesh names of the HeroCostume type, so
                // the stored ID is that mesh's unique ID, or empty when no name matches.
                avatarPart.SetMeshUID(GetPartMeshUID(MeshType.HeroCostume, uid));
                avatarRenderer.material.mainTexture = texture;
                avatarRenderer.gameObject.name = objName;
                avatarPart.ParseHexCodes(hexCodeFile.text, avatarRenderer.gameObject, this._avatarColor);
            }
            // A load that found no texture still counts as finished, so it does not hold back
            // completion.
            TryFinishLoading();
        }


        /// <summary>
        /// Reply to an InstantiateGameObjectAsync request. It places a copy of the returned asset
        /// in the part's slot, tags it, and finishes the part.
        /// </summary>
        private void HandleInstantiateGameObjectAsyncFinish(object eventData)
        {
            if (eventData is not ValueTuple<string, string, MeshType, int, string, GameObject> data)
            {
                Debug.LogError("[LoadTextureAsyncFinish]: fail to receive the data");
                return;
            }
            var saveRequestID = data.Item1;
            if (!_saveRequestID.Contains(saveRequestID))
            {
                return;
            }
            _saveRequestID.Remove(saveRequestID);
            var objName = data.Item2;
            var meshType = data.Item3;
            var partIndex = data.Item4;
            var hexCodeFile = data.Item5;
            var instantiatedAssetObj = data.Item6;

            Transform parentTransform = GetPartParentTransform(meshType);

            // The returned object is not used directly: a copy is made and parented. It keeps the
            // asset's scale and rotation but sits at the slot's origin.
            GameObject instantiatedPartGameObj = UnityEngine.Object.Instantiate(instantiatedAssetObj);
            instantiatedPartGameObj.transform.parent = parentTransform;
            instantiatedPartGameObj.transform.localPosition = Vector3.zero;
            instantiatedPartGameObj.transform.localScale = instantiatedAssetObj.transform.localScale;
            instantiatedPartGameObj.transform.localRotation = instantiatedAssetObj.transform.localRotation;
            instantiatedPartGameObj.name = objName;
            
            AvatarPart avatarPart = instantiatedPartGameObj.gameObject.GetComponent<AvatarPart>();
            if(avatarPart == null)
            {
                avatarPart = instantiatedPartGameObj.gameObject.AddComponent<AvatarPart>();
            }
            avatarPart.SetMeshUID(objName);
            // Hex codes are only parsed when the tuple carries a non-empty code string.
            if (hexCodeFile != string.Empty)
            {
                avatarPart.ParseHexCodes(hexCodeFile, instantiatedPartGameObj, this._avatarColor);
            }

            // Only the slot index 11, where index plus 100 equals 111, gets its particles shrunk.
            if (data.Item4 + 100 == 111)
            {
                var particles = instantiatedPartGameObj.GetComponentsInChildren<ParticleSystem>();
                if (particles != null && particles.Length > 0)
                {
                    for (int i = 0; i < particles.Length; i++)
                    {
                        var particle = particles[i];

                        var main = particle.main;
                        var startSize = main.startSize;
                        // Start sizes are divided by 40, so a 2 to 4 range becomes 0.05 to 0.1.
                        // The curve is a value copy and must be written back into the module for
                        // the change to apply.
                        startSize.constantMin = startSize.constantMin / 40f;
                        startSize.constantMax = startSize.constantMax / 40f;
                        main.startSize = startSize;

                        var velocityOverLifetime = particle.velocityOverLifetime;
                        if (velocityOverLifetime.enabled)
                        {
                            velocityOverLifetime.speedModifierMultiplier = velocityOverLifetime.speedModifierMultiplier / 40f;
                        }

                    }
                }
            }

            // Resets every object under the slot to the slot's own layer, so the new part renders
            // on the same layer as its parent.
            OutfitLoaderHelper.SetLayerRecursive(parentTransform.gameObject, parentTransform.gameObject.layer);

            TryFinishLoading();
        }


        /// <summary>
        /// Returns the unique ID of the first mesh of the given type whose mesh name equals the
        /// given string, or an empty string when none does.
        /// </summary>
        private string GetPartMeshUID(MeshType meshType, string partName)
        {
            var meshIDs = MeshManager.Instance.GetMeshIdsByType(meshType);
            foreach (var item in meshIDs)
            {
                var meshData = MeshManager.Instance.GetMeshData(item);
                if (meshData.meshName == partName)
                {
                    return meshData.uniqueID;
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Entry point for dictionary replies. Only GetBasicMeshInfo replies are acted on; a reply
        /// with no request_type key is logged in full and dropped.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            if (!aData.ContainsKey("request_type"))
            {
                Debug.LogError("request_type not in aData - how did this happen? ");
                foreach (KeyValuePair<string, object> keyValuePair in aData)
                {
                    Debug.LogError(keyValuePair.Key + " : " + keyValuePair.Value);
                }
                return;
            }
            if ((string)aData["request_type"] == "GetBasicMeshInfo")
            {
                this.GetBasicMeshInfoReply(aData);
            }
        }


        /// <summary>
        /// Reply to the costume texture download. It stores the texture on the mesh record, and
        /// finishes the part only when it is still the costume shown on the avatar.
        /// </summary>
        private void HandleReplies(object data)
        {
            if (data == null)
            {
                return;
            }
            if (data is not ValueTuple<string, int, Texture2D, string, string> TextureData)
            {
                return;
            }
            if (!this._saveRequestID.Contains(TextureData.Item1))
            {
                return;
            }
            _saveRequestID.Remove(TextureData.Item1);

            if (TextureData.Item3 != null)
            {
                Debug.Log($"textureSize: {TextureData.Item3.texelSize}");
            }

            // A status of 3 means the server request failed. The part still counts as finished,
            // so it does not hold back completion.
            if (TextureData.Item2 == 3)
            {
                Debug.LogError("[OutfitLoaderState_Load]: outfit object get data from server failed...");
                TryFinishLoading();
                return;
            }
            if (TextureData.Item3 != null)
            {
                var url = TextureData.Item5;
                var uid = TextureData.Item4;
                var texture = TextureData.Item3;
                texture.name = url;

                // The fifth tuple item is used both as the texture's name and as the key for the
                // mesh record.
                DataModelMesh meshData = MeshManager.Instance.GetMeshData(url);
                if (meshData != null)
                {
                    // The texture is stored as the picture or as the extra texture, depending on
                    // which URL the fourth item equals.
                    meshData.SetTexture(texture, uid == meshData.pictureUrl, uid == meshData.extraTextureUrl, false);
                }

                if (meshData != null)
                {
                    if (uid == meshData.pictureUrl)
                    {
                        meshData.isTextureRequestRunning = false;
                    }
                }

                if (meshData != null)
                {

                    // The costume slot is the avatar renderer, so its AvatarPart holds the mesh ID
                    // that LoadCostume stored. A mismatch leaves the texture unapplied and the
                    // countdown unchanged.
                    AvatarPart avatarPart = GetPartParentTransform(MeshType.HeroCostume).GetComponent<AvatarPart>();
                    if (avatarPart != null && avatarPart.GetMeshUID() == meshData.uniqueID)
                    {
                        _avatarRenderer.material.mainTexture = texture;

                        TryFinishLoading();
                    }
                }
            }
        }


        /// <summary>
        /// Adds each returned mesh record to MeshManager, then clears the wait flag so the loading
        /// coroutine resumes.
        /// </summary>
        private void GetBasicMeshInfoReply(Dictionary<string, object> aData)
        {
            // A zero result only releases the wait. Parts whose meshes are still unknown are then
            // skipped in LoadParts and counted as finished.
            if ((int)aData["result"] == 0)
            {
                this._isRequestingMissingMeshes = false;
                return;
            }
            foreach (Dictionary<string, object> meshInfo in (Dictionary<string, object>[])aData["meshes"])
            {
                DataModelMesh dataModelMesh = HandleSocialEvents.Instance.ParseMesh(meshInfo);
                if (dataModelMesh != null)
                {
                    MeshManager.Instance.AddMeshData(dataModelMesh);
                    // For types whose enum name contains "Hero", the drawer ID is parsed from
                    // "hmd_id", or set to 0 when that key is missing or empty.
                    if (dataModelMesh.meshType.ToString().Contains("Hero"))
                    {
                        string drawerIdText = meshInfo.ContainsKey("hmd_id") ? (string)meshInfo["hmd_id"] : "";
                        if (drawerIdText != null && !(drawerIdText == ""))
                        {
                            dataModelMesh.drawerID = int.Parse((string)meshInfo["hmd_id"]);
                        }
                        else
                        {
                            dataModelMesh.drawerID = 0;
                        }
                    }
                }
            }
            // Cleared only after every record is added, so the coroutine never resumes with a
            // partly filled cache.
            this._isRequestingMissingMeshes = false;
        }
    }
}
