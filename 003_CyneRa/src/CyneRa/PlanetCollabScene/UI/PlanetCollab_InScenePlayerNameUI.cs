/*
 * Renders a camera-facing name plate with a player's name and level, for either the local player
 * or a remote networked player. SetData records the camera and decides the plate kind from
 * components on the request's target. Update then retries loading every frame until the active
 * player list on the blackboard yields an entry for the right client id. That entry's
 * comma-separated player info fills the name and level texts and their shadows. Awake applies
 * saved PlayerPrefs visibility and listens for setting-change events, re-laying out the plate so a
 * lone visible line sits at the origin. LateUpdate faces the camera only after the data has
 * loaded.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Custom.Editor;
using Custom.PriorityEventService;
using DataModel;
using FishNet.Object;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using TMPro;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_InScenePlayerNameUI : MonoBehaviour, PlanetCollab_ISceneUI
    {
        [Header("Components")]
        [SerializeField]
        private EventNotifier _externalEventNotifier;
        [SerializeField]
        private DataBlackboard _externalDataBlackboard;
        [SerializeField]
        private GameObject _levelParent;
        [SerializeField]
        private GameObject _nameParent;
        [SerializeField]
        private TextMeshPro _levelText;
        [SerializeField]
        private TextMeshPro _nameText;
        
        [SerializeField]
        private TextMeshPro _levelTextShadow;

        [SerializeField]
        private TextMeshPro _nameTextShadow;

        [InspectorReadOnly]
        [SerializeField]
        private Camera _trackingCamera;

        [SerializeField]
        private bool _autoFaceCamera = true;

        [SerializeField]
        private bool _horizontalRotateOnly = true;
        
        [Header("Settings")] 
        [SerializeField]
        private bool _enableLogs = false;
        
        //data caches
        [InspectorReadOnly]
        [SerializeField]
        private bool _isLoaded;
        /// <summary>
        /// Plate kind chosen by SetData. It stays None when setup failed, which keeps LoadUIData
        /// idle.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private InScenePlayerNamePlateType _type;
        [InspectorReadOnly]
        [SerializeField]
        private FN_ClientNetworkObject _remotePlayerObject;

        //player name
        private bool _playerNameShow;
        /// <summary>
        /// Local positions captured in Awake before any layout change. They restore both lines when
        /// both or neither are visible.
        /// </summary>
        private Vector3 _playerNameCachePosition;
        //player level
        private bool _playerLevelShow;
        private Vector3 _playerLevelCachePosition;
        
        public bool IsValid
        {
            get
            {
                // Unity's overloaded null check makes a destroyed plate report false.
                return this != null && this.gameObject != null;
            }
        }

        public bool IsSingleton => true;
        
        public string GetUIType => nameof(PlanetCollab_InScenePlayerNameUI);
        
        /// <summary>
        /// None is the default until SetData identifies the target.
        /// </summary>
        private enum InScenePlayerNamePlateType
        {
            None,
            LocalPlayer,
            RemotePlayer,
        }

        public GameObject TrackingParent => this.transform == null ? null : this.transform.parent == null ? null : this.transform.parent.gameObject;

        /// <summary>
        /// Polled every frame because the blackboard data may appear after the plate spawns.
        /// LoadUIData returns early once loaded.
        /// </summary>
        private void Update()
        {
            this.LoadUIData();
        }

        private void LateUpdate()
        {
            this.AutoFaceCamera();
        }

        public bool SetData(object data)
        {
            if (data == null)
            {
                return false;
            }
            
            // Only a two-item (InSceneUIRequest, Camera) tuple with a non-null target is accepted.
            if (data is not ITuple tuple || tuple.Length != 2 || tuple[0] is not InSceneUIRequest sceneUIRequest
                || tuple[1] is not Camera candidateCam)
            {
                return false;
            }
            
            if (sceneUIRequest.targetObject == null)
            {
                return false;
            }
            
            this._trackingCamera = candidateCam;

            //local player name
            var localController = sceneUIRequest.targetObject.GetComponent<PlanetPlayerController>();
            // The local controller is checked first, so a target with both components is treated
            // as the local player.
            if (localController != null)
            {
                this._type = InScenePlayerNamePlateType.LocalPlayer;
                return true;
            }

            //remote player name
            this._remotePlayerObject = sceneUIRequest.targetObject.GetComponent<FN_ClientNetworkObject>();
            if (this._remotePlayerObject != null)
            {
                this._type = InScenePlayerNamePlateType.RemotePlayer;
                return true;
            }
            
            // A target with neither component is rejected and the plate stays None.
            return false;
        }
        
        private void LoadUIData()
        {
            // Once loaded, the plate never re-reads the player list, so later changes to it do not
            // update the texts.
            if (this._isLoaded == true)
            {
                return;
            }

            if (this._type == InScenePlayerNamePlateType.None)
            {
                return;
            }

            // A failed setup leaves _isLoaded false, so the next Update tries again. This covers
            // the player list or client id not being on the blackboard yet.
            switch (this._type)
            {
                case InScenePlayerNamePlateType.LocalPlayer:
                    this._isLoaded = this.SetupLocalPlayerNamePlateUI();
                    break;
                case InScenePlayerNamePlateType.RemotePlayer:
                    this._isLoaded = this.SetupRemotePlayerNamePlateUI(this._remotePlayerObject);
                    break;
            }
        }

        private void AutoFaceCamera()
        {
            // Until data has loaded, the plate keeps its spawn rotation.
            if (this._isLoaded == false)
            {
                return;
            }
            
            if (this._autoFaceCamera == false)
            {
                return;
            }

            var dir = (this._trackingCamera.transform.position - this.transform.position).normalized;
            this.transform.rotation = Quaternion.LookRotation(dir);

            // Horizontal-only keeps just the yaw. Otherwise only roll is removed.
            if (this._horizontalRotateOnly)
            {
                this.transform.localEulerAngles = new Vector3(0,this.transform.localEulerAngles.y,0);
                return;
            }

            this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x,
                this.transform.localEulerAngles.y, 0);
        }

        private void SetFieldValues(in GameRoomPlayerInfo targetPlayerInfo)
        {
            // Fields are comma-separated: field 1 is the name and field 2 the level, so x,Name,7
            // sets name Name and level 7. Field 0 is not read.
            var splitResult = targetPlayerInfo.playerInfo.Split(",");

            if (splitResult == null)
            {
                return;
            }
            
            // With fewer than two fields nothing changes. With exactly two, the name is set and
            // the level texts keep their old values.
            if (splitResult.Length < 2)
            {
                return;
            }

            //preview name
            var nameResult = splitResult[1];
            this._nameText.text = nameResult;
            this._nameTextShadow.text = nameResult;
            
            
            if (splitResult.Length < 3)
            {
                return;
            }
            
            var levelResult = splitResult[2];
            this._levelText.text = levelResult;
            this._levelTextShadow.text = levelResult;
        }

        private bool SetupRemotePlayerNamePlateUI(FN_ClientNetworkObject remotePlayerObject)
        {
            // The active player list is keyed by client id. The remote object's owner id is used
            // as the key.
            bool dataFetched = this._externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out var activePlayerListDataObject);
            
            if (dataFetched == false)
            {
                if (this._enableLogs)
                {
                    Debug.Log($"<color=blue>[PlanetCollab_InScenePlayerNameUI]</color>: <color=orange>active player list data not found...</color>");
                }
                
                return false;
            }

            // A direct cast: a stored value of another type throws, while a stored null reaches
            // the check below.
            var activePlayerInfos = (Dictionary<int, GameRoomPlayerInfo>)activePlayerListDataObject;

            if (activePlayerInfos == null)
            {
                if (this._enableLogs)
                {
                    Debug.Log($"<color=blue>[PlanetCollab_InScenePlayerNameUI]</color>: <color=orange>active player list data not found...</color>");
                }
                
                return false;
            }
            
            // An owner id missing from the list fails setup, and the next frame retries.
            if (activePlayerInfos.ContainsKey(remotePlayerObject.OwnerId) == false)
            {
                if (this._enableLogs)
                {
                    Debug.Log($"<color=blue>[PlanetCollab_InScenePlayerNameUI]</color>: <color=orange>owner Id not found in the PlayerInfos...</color>");
                }
                
                return false;
            }

            var targetPlayerInfo = activePlayerInfos[remotePlayerObject.OwnerId];

            // Setup reports success even when the info string has too few fields to fill the
            // texts.
            this.SetFieldValues(in targetPlayerInfo);

            return true;
        }

        private bool SetupLocalPlayerNamePlateUI()
        {
            bool dataFetched = this._externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out var activePlayerListDataObject);

            if (dataFetched == false)
            {
                if (this._enableLogs)
                {
                    Debug.Log($"<color=blue>[PlanetCollab_InScenePlayerNameUI]</color>: <color=orange>active player list data not found...</color>");
                }      
                return false;
            }
            
            var activePlayerInfos = (Dictionary<int, GameRoomPlayerInfo>)activePlayerListDataObject;

            if (activePlayerInfos == null)
            {
                if (this._enableLogs)
                {
                    Debug.Log($"<color=blue>[PlanetCollab_InScenePlayerNameUI]</color>: <color=orange>active player list data not found...</color>");
                }
                
                return false;
            }
            
            // The local player's id comes from a separate blackboard entry and must be a boxed int
            // for the unboxing cast below.
            dataFetched = this._externalDataBlackboard.TryGetData("PlanetCollab_LocalFishNetClientId", out var localClientIdObject);

            if (dataFetched == false)
            {
                if (this._enableLogs)
                {
                    Debug.Log($"<color=blue>[PlanetCollab_InScenePlayerNameUI]</color>: <color=orange>local client id not found...</color>");
                }
                
                return false;
            }

            int localClientId = (int)localClientIdObject;
            
            // A local id missing from the list fails setup until a later frame finds it.
            if (activePlayerInfos.ContainsKey(localClientId) == false)
            {
                if (this._enableLogs)
                {
                    Debug.Log($"<color=blue>[PlanetCollab_InScenePlayerNameUI]</color>: <color=orange>owner Id not found in the PlayerInfos...</color>");
                }
                
                return false;
            }

            var targetPlayerInfo = activePlayerInfos[localClientId];
            
            this.SetFieldValues(in targetPlayerInfo);

            return true;
        }

        public void HideUI(bool instant)
        {
            // Hiding destroys the plate object, and OnDestroy then drops its event subscription.
            Destroy(this.gameObject);
        }

        private void Awake()
        {
            // Removing before adding keeps one subscription.
            this._externalEventNotifier.OnEventNotified -= this.OnExternalEventReceived;
            this._externalEventNotifier.OnEventNotified += this.OnExternalEventReceived;

            //local transform cache
            this._playerLevelCachePosition = this._levelParent.transform.localPosition;
            // Positions are cached before the visibility handlers run, because
            // HandleLevelNameDisplay may move a line to zero and later restores it from these
            // caches.
            this._playerNameCachePosition = this._nameParent.transform.localPosition;
            
            // A missing preference key shows the line. A stored 1 shows it, and any other stored
            // value hides it.
            this.HandlePlayerNameShowChange(PlayerPrefs.HasKey("PlanetCollab_PlayerPref_PlayerName") ? PlayerPrefs.GetInt("PlanetCollab_PlayerPref_PlayerName") == 1 ? true : false : true);
            this.HandlePlayerLevelShowChange(PlayerPrefs.HasKey("PlanetCollab_PlayerPref_PlayerLevel") ? PlayerPrefs.GetInt("PlanetCollab_PlayerPref_PlayerLevel") == 1 ? true : false : true);
        }

        private void OnDestroy()
        {
            // Unsubscribes so the notifier stops calling a destroyed plate.
            this._externalEventNotifier.OnEventNotified -= this.OnExternalEventReceived;
        }

        private void OnExternalEventReceived(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            if (eventName == "PlanetCollab_PlayerNameSettingChange")
            {
                // Event data must be a boxed bool for these casts.
                this.HandlePlayerNameShowChange((bool)eventData);
            }
            else if (eventName == "PlanetCollab_PlayerLevelSettingChange")
            {
                this.HandlePlayerLevelShowChange((bool)eventData);
            }
        }

        private void HandlePlayerNameShowChange(bool b)
        {
            this._playerNameShow = b;
            this._nameParent.SetActive(b);
            this.HandleLevelNameDisplay();
        }

        private void HandlePlayerLevelShowChange(bool b)
        {
            this._playerLevelShow = b;
            this._levelParent.SetActive(b);
            this.HandleLevelNameDisplay();
        }

        /// <summary>
        /// Name only puts the name at the origin, level only puts the level there, and both or
        /// neither restore the cached positions.
        /// </summary>
        private void HandleLevelNameDisplay()
        {
            //show namePlate
            if (this._playerNameShow && !this._playerLevelShow)
            {
                this._nameParent.transform.localPosition = Vector3.zero;
            }
            //show levelPlate
            else if (!this._playerNameShow && this._playerLevelShow)
            {
                this._levelParent.transform.localPosition = Vector3.zero;
            }
            //show both
            else
            {
                this._nameParent.transform.localPosition = this._playerNameCachePosition;
                this._levelParent.transform.localPosition = this._playerLevelCachePosition;
            }
        }
    }
}
