/*
 * Collects spawned player objects reported through external events and, once the shared blackboard
 * holds the local client id and the active player list, matches each object to its room player
 * entry and starts loading that player's outfit. Each frame, Update drains the pending list.
 * Objects whose player entry cannot be found yet go into a retry list and return to the pending
 * list for the next frame. The _isOutfitStartLoad flag keeps to one outfit load at a time: it is
 * set when a load is scheduled, cleared in the OnOutfitCreated listener, and Update does nothing
 * while it is set. Start first applies the planet config, which sets the outfit flags and removes
 * disabled mesh types before any load begins.
 */
using CyneRa.Common;
using CyneRa.Common.DataModels;
using CyneRa.Common.OutfitLoader;
using Custom.PriorityEventService;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using CyneRa.FishNetModule.Common;
using UnityEngine;
using Custom.Editor;
using CyneRa.PlanetCollabScene.ActionDrivenObject;     
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using UnityEngine.Rendering.PostProcessing;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCollabOutfitLoaderFSM : OutfitLoaderFSM
    {
        [Header("Planet Components")]
        [SerializeField] private DataBlackboard _externalDataBlackboard;
        /// <summary>
        /// Overwritten from the planet config in Start when a config is present, then passed into
        /// every load's settings.
        /// </summary>
        [SerializeField] private bool _disableCustomOutfit;
        /// <summary>
        /// Mesh types excluded from loading, passed unchanged into the load settings; by default
        /// the Base mesh is skipped.
        /// </summary>
        public List<DataModel.MeshType> disableSelectedMeshTypesLoad = new List<DataModel.MeshType>() { DataModel.MeshType.Base };
        /// <summary>
        /// Set to the target id reported by OnOutfitCreated, so it stays empty until the first
        /// outfit has been created.
        /// </summary>
        public string LastLoadedOutfitID { get; private set; } = string.Empty;

        #region RuntimeDatas
        [Header("Runtime Datas")]
        [Tooltip("Used for tracking player")]
        [InspectorReadOnly][SerializeField] private List<object> _outfitLoaderTrackingTargets = new();
        [Tooltip("Used for tracking player, if no match player info, add to this list.")]
        [InspectorReadOnly][SerializeField] private List<object> _retryOutfitLoadTrackingTargets = new();
        #endregion

        /// <summary>
        /// Set when a load is scheduled and cleared when the outfit is created; while set, Update
        /// returns early and ParsePlayerInfo ignores further candidates.
        /// </summary>
        private bool _isOutfitStartLoad = false;

        /// <summary>
        /// Removing the listener before adding it keeps a single subscription to OnOutfitCreated.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            OnOutfitCreated -= OnOutfitCreatedlistener;
            OnOutfitCreated += OnOutfitCreatedlistener;
        }

        private void Start()
        {
            ValidateSettingByConfig();
        }

        private void OnDestroy()
        {
            InitListeners(false);
            CleanUpBlackBoard();
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            if (string.IsNullOrEmpty(eventName))
                return;

            // Local and remote spawns take the same path; the event data is later cast to
            // GameObject, so it must be the spawned player object.
            switch (eventName)
            {
                case "PlanetCollab_OnLocalPlayerSpawned":
                    RegisterNewCandidate(eventData);
                    break;
                case "PlanetCollab_OnOtherPlayerSpawned":
                    RegisterNewCandidate(eventData);
                    break;
            }
        }

        protected override void Update()
        {
           // Nothing is processed until both blackboard entries exist and no outfit load is
           // pending, so candidates registered earlier simply wait in the list.
           if (!ValidateAllEssentialComponents() || _isOutfitStartLoad)
                return;

            ProcessOutfitCandidates();
        }

        #region FSM Process
        private bool ValidateAllEssentialComponents()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_LocalFishNetClientId", out object localClientId))
                return false;

            if (!_externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out object activePlayerListObj))
                return false;

            // A direct cast throws if the stored value has another type; a stored null passes the
            // cast and is caught by the check below.
            var infos = (Dictionary<int, GameRoomPlayerInfo>)activePlayerListObj;

            if (infos == null)
            {
                Debug.Log("[PlanetCollab_NamePlateHandler]: active player list data not found...");
                return false;
            }
            
            return true;
        }

        private void RegisterNewCandidate(object eventData)
        {
            if (eventData == null)
                return;

            // Registering the same object twice is ignored, so an object is never queued twice in
            // one pass.
            if (_outfitLoaderTrackingTargets.Contains(eventData))
                return;
            
            _outfitLoaderTrackingTargets.Add(eventData);
        }
        
        private void ProcessOutfitCandidates()
        {
            // if null skip
            if (_outfitLoaderTrackingTargets == null)
                return;

            if (_outfitLoaderTrackingTargets.Count == 0)
                return;

            // The retry list, not the list being enumerated, receives failures, so the loop never
            // modifies the collection it walks. For example, with three candidates where one
            // player's entry is missing, after this method the pending list holds only that one
            // for the next frame.
            foreach (var trackingObject in _outfitLoaderTrackingTargets)
                HandlePlayerOutfitLoad(trackingObject);

            _outfitLoaderTrackingTargets.Clear();

            foreach (var trackingObject in _retryOutfitLoadTrackingTargets)
                _outfitLoaderTrackingTargets.Add(trackingObject);

            _retryOutfitLoadTrackingTargets.Clear();
        }

        private void HandlePlayerOutfitLoad(object candidateTrackingObject)
        {
            var isPlayerOutfitInfoValid = true;
            // Direct cast, so event data that is not a GameObject throws here.
            GameObject playerObject = (GameObject)candidateTrackingObject;
            var localPlayerObject = playerObject.GetComponentInChildren<PlanetPlayerController>();
            var otherPlayerObject = playerObject.GetComponentInChildren<FN_ClientNetworkObject>();

            // The local controller is checked first. An object with neither component keeps the
            // flag true and is dropped without any load.
            if (localPlayerObject != null)
                isPlayerOutfitInfoValid = GetLocalPlayerOutfitInfo(localPlayerObject);
            else if (otherPlayerObject)
                isPlayerOutfitInfoValid = GetOtherPlayerOutfitInfo(otherPlayerObject);

            if (!isPlayerOutfitInfoValid)
            {
                _retryOutfitLoadTrackingTargets.Add(candidateTrackingObject);
                return;
            }
        }

        private bool GetLocalPlayerOutfitInfo(PlanetPlayerController localPlayerObject)
        {
            if (localPlayerObject == null)
                return false;
            
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out object activePlayerListObj))
            {
                Debug.Log("[PlanetCollab_NamePlateHandler]: active player list data not found...");
                return false;
            }


            var infos = (Dictionary<int, GameRoomPlayerInfo>)activePlayerListObj;

            if (infos == null)
            {
                Debug.Log("[PlanetCollab_NamePlateHandler]: active player list data not found...");
                return false;
            }

            if (!_externalDataBlackboard.TryGetData("PlanetCollab_LocalFishNetClientId", out object localClientId))
            {
                Debug.LogError("[PlanetCollab_NamePlateHandler]: local client id not found...");
                return false;
            }

            // Unboxing cast: the blackboard value must be a boxed int.
            var clientID = (int)localClientId;

            // The local player's entry is keyed by its FishNet client id.
            if (!infos.ContainsKey(clientID))
            {
                Debug.Log("[PlanetCollab_NamePlateHandler]: onwer id not found in the PlayerInfos...");
                return false;
            }

            var info = infos[clientID];
            ParsePlayerInfo(info);

            return true;
        }

        private bool GetOtherPlayerOutfitInfo(FN_ClientNetworkObject remotePlayerObject)
        {
            if (remotePlayerObject == null)
                return false;

            if (!_externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out object activePlayerListObj))
            {
                Debug.Log("[PlanetCollab_NamePlateHandler]: active player list data not found...");
                return false;
            }

            var infos = (Dictionary<int, GameRoomPlayerInfo>)activePlayerListObj;

            if (infos == null)
            {
                Debug.Log("[PlanetCollab_NamePlateHandler]: active player list data not found...");
                return false;
            }

            // Remote players are looked up by the owner id of their network object.
            if (!infos.ContainsKey(remotePlayerObject.OwnerId))
            {
                Debug.Log("[PlanetCollab_OutfitFSM]: owner id not found in the PlayerInfos...");
                return false;
            }

            var info = infos[remotePlayerObject.OwnerId];
            ParsePlayerInfo(info);
            return true;
        }

        private void ParsePlayerInfo(GameRoomPlayerInfo info)
        {
            // Returns without loading while a load is pending, yet both callers still report
            // success, so such a candidate is not queued for retry.
            if (_isOutfitStartLoad)
                return;

            // playerInfo is comma separated and the outfit id is the fourth field. For example,
            // "a,b,c,X" loads outfit "X". With fewer than four fields nothing loads and the gate
            // stays open.
            var splitString = info.playerInfo.Split(",");

            if (splitString == null)
                return;

            if (splitString.Length < 4)
                return;

            var playerOutfitID = splitString[3];
            // The flag is set before the coroutine starts, so Update stays idle during the
            // one-second delay as well as during the load.
            _isOutfitStartLoad = true;
            StartCoroutine(DelayLoadOutfit(playerOutfitID));
        }

        private IEnumerator DelayLoadOutfit(string playerOutfitID)
        {
            yield return new WaitForSeconds(1.0f);
            // The loading visibility uses the Default layer mask, and the render layer is turned
            // into a bitmask by shifting 1 by the index of the "3DScene" layer.
            LoadOutfit(playerOutfitID, new OutfitLoaderFSMSettings
            {
                disableSelectedMeshTypesLoad = disableSelectedMeshTypesLoad,
                _loadingVisibilityLayer = LayerMask.GetMask("Default"),     // Currently temporaty there is no 'loading' layer in Game Room or Planet Room Project.
                _avatarRenderLayer = 1 << LayerMask.NameToLayer("3DScene"),
                disableCustomOutfit = _disableCustomOutfit,
                
            });
        }

        private void OnOutfitCreatedlistener(OutfitLoaderFSM outfitLoaderFSM, string targetID)
        {
            // Tints the base body mesh with a mid grey (0.529 on each channel) through the _HColor
            // property. Reading renderer.materials gives this renderer its own material instances,
            // so shared materials are left unchanged.
            if(_localDataBlackBoard.TryGetData("OutfitLoader_BaseSkinnedMeshRenderer", out object baseSkinnedMeshRendererObject))
            {
                var baseSkinnedMeshRenderer = baseSkinnedMeshRendererObject as SkinnedMeshRenderer;
                if(baseSkinnedMeshRenderer != null)
                {
                    foreach (var mat in baseSkinnedMeshRenderer.materials)
                        mat.SetColor("_HColor", new Color(0.529f, 0.529f, 0.529f));
                }
            }
           
            // Hides the loader object, records the created id and reopens the gate so Update
            // resumes processing candidates.
            outfitLoaderFSM.gameObject.SetActive(false);
            LastLoadedOutfitID = targetID;
            _isOutfitStartLoad = false;
        }

        #endregion

        /// <summary>
        /// Without a config on the blackboard the inspector values are kept and every mesh type
        /// stays in the dictionary.
        /// </summary>
        private void ValidateSettingByConfig()
        {
             // The reason for listening for the Config, due to this outfit process happen after game room sync.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out object configFileData))
                return;

            var planetConfig = configFileData as PlanetCollabConfigSettings;

            // The custom-outfit flag is stored inverted because the config enables custom outfits
            // while this field disables them.
            _enableRandomOutfit = planetConfig.PlayerOutfit_AllowRandomizeOutfit;
            _disableCustomOutfit = !planetConfig.PlayerOutfit_EnableCustomOutfit;

            // remove legacy outfit mesh types that are not exist in 4.46 version
            if (!planetConfig.PlayerOutfit_EnableLegacyHead && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Head))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Head);

            if (!planetConfig.PlayerOutfit_EnableLegacyBack && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Back))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Back);

            if (!planetConfig.PlayerOutfit_EnableLegacyRightHand && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.RightHand))
                _meshTypeToStringDict.Remove(DataModel.MeshType.RightHand);

            // The left-hand flag removes the LeftHandSign key.
            if (!planetConfig.PlayerOutfit_EnableLegacyLeftHand && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.LeftHandSign))
                _meshTypeToStringDict.Remove(DataModel.MeshType.LeftHandSign);

            // remove meshtypes is still not exist in 4.46 version (not included in new cosmetics)
            if (!planetConfig.PlayerOutfit_EnableLegacyHair && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Hair))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Hair);

            if (!planetConfig.PlayerOutfit_EnableLegacyEye && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Eye))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Eye);

            if (!planetConfig.PlayerOutfit_EnableLegacyNose && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Nose))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Nose);

            if (!planetConfig.PlayerOutfit_EnableLegacyMouth && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Mouth))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Mouth);

            if (!planetConfig.PlayerOutfit_EnableLegacyEar && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Ear))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Ear);

            if (!planetConfig.PlayerOutfit_EnableLegacyBeard && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Beard))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Beard);

            // Removing Base here is independent of disableSelectedMeshTypesLoad, which also lists
            // Base by default.
            if (!planetConfig.PlayerOutfit_EnableLegacyBase && _meshTypeToStringDict.ContainsKey(DataModel.MeshType.Base))
                _meshTypeToStringDict.Remove(DataModel.MeshType.Base);
        }
    }
}
