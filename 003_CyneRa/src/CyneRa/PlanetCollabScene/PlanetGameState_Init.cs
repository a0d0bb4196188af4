/*
 * Runs the planet scene's startup as a polled state. Enter clears and then arms six status fields,
 * and each Execute call steps them forward through ValidateInitProgress. The stages run in a fixed
 * order: loading UI, then a chain of three server data requests, then the lobby and room
 * connection, then the environment build, then design preloading and the local player spawn.
 * Progress comes back through OnExternalEventNotified, which only moves status fields; the
 * validators act on the next Execute. Results go to the shared data blackboard for other systems,
 * and the start-game events fire once, after every stage is back to None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Custom.Editor;
using Custom.PriorityEventService;
using Doozy.Engine;
using Cysharp.Threading.Tasks;
using FishNet.Managing;
using FishNet.Serializing;
using FishNet.Transporting;
using CyneRa.Common.DataModels;
using CyneRa.FishNetModule.Client;
using CyneRa.Common;
using CyneRa.FishNetModule.Common;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.CameraSystem;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using NodeCanvas.Framework;
using UnityEngine;
using Unity.Collections;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// A PlanetGameState subclass. It sends and receives everything through the base class's
    /// _externalEventNotifier, and it takes replies through the OnExternalEventNotified override.
    /// Timers add Time.deltaTime, so Execute is expected to run once per frame.
    /// </summary>
    public class PlanetGameState_Init : PlanetGameState
    {
        /// <summary>
        /// Steps of the request chain. The Request* values mean a reply with _currentRequestId is
        /// awaited. The Complete* values tell ValidateDataRequestStatus which request to send next.
        /// The real order is summary, then allowed designs, then planet designs, which is not the
        /// declaration order.
        /// </summary>
        private enum LoadingStatus_RequestData
        {
            /// <summary>
            /// Terminal value: ValidateDataRequestStatus keeps returning false, so init stops here.
            /// </summary>
            Failed = -1,
            None = 0,
            ReadyToRequet,
            RequestPlanetSummaryInfo,
            CompletePlanetSummaryInfo,
            RequestPlanetDesigns,
            CompletePlanetDesigns,
            RequestPlanetAllowPlaceDesign,
            CompletePlanetAllowPlaceDesign,
            CompleteWithError,
        }

        /// <summary>
        /// A None value means the stage has passed. Any other value keeps ValidateUISetup returning
        /// false.
        /// </summary>
        private enum LoadingStatus_UI
        {
            None = 0,
            ReadyToInit,
            InitLoadingView,
            LoadingViewDisplayed,
        }

        /// <summary>
        /// Complete and Failed are set only from environment FSM events in OnExternalEventNotified.
        /// Initializing waits for one of them.
        /// </summary>
        private enum LoadingStatus_Environment
        {
            Failed = -1,
            None = 0,
            ReadyToInit,
            Initializing,
            Complete,
        }

        /// <summary>
        /// JoinedLobby and JoinedRoom come from connection-state events, and the two *Failed values
        /// come from failure events. ValidateFishNetNetworkSetup turns either failure into the
        /// terminal Failed.
        /// </summary>
        private enum LoadingStatus_Network
        {
            Failed = -1,
            None = 0,
            ReadyToConnect,           
            ConnectingLobby,        
            JoinLobbyFailed,
            JoinedLobby,
            ConnectingRoom,
            JoinRoomFailed,
            JoinedRoom,
        }
        
        /// <summary>
        /// PlayerSpawned is set by the spawn event handler. PlayerOutfitLoaded is reached only
        /// through the outfit branch, after outfits load or time out.
        /// </summary>
        private enum LoadingStatus_Player
        {
            None = 0,
            ReadyToRequest,
            RequestingNetworkObject,
            PlayerSpawned,
            PlayerOutfitLoaded,
        }

        /// <summary>
        /// Overtime is the timeout result after _designLoadingTimeOut seconds, and the player spawn
        /// proceeds after it just as after Complete.
        /// </summary>
        private enum LoadingStatus_DesignLoading
        {
            Failed = -1,
            None = 0,
            ReadyToRequest,
            Loading,
            Complete,
            Overtime,
        }

        #region fields
        /// <summary>
        /// GetStateName returns this value, and it prefixes the log lines.
        /// </summary>
        public const string StateName = "PlanetGameState_Init";

        /// <summary>
        /// Used only to show the popup for an app version that is too old.
        /// </summary>
        [Header("Components")] 
        [Tooltip("Refer to the PlanetCollabUIEventNotifier.")]
        [SerializeField] protected EventNotifier _uiEventNotifier;
        
        /// <summary>
        /// Shared key/value store that this state both reads and writes. Other systems fill some of
        /// the keys polled here, such as the active design objects and the local player controller.
        /// </summary>
        [Tooltip("Refer to the PlanetCollabDataBlackBoard")]
        [SerializeField] protected DataBlackboard _externalDataBlackBoard;

        /// <summary>
        /// Never changed directly: each summary reply takes a copy via GetTemplateSettingsCopy and
        /// merges the reply data into that copy.
        /// </summary>
        [Header("Settings")] [SerializeField] private PlanetCollabConfigScriptable _defaultConfigTemplate;

        /// <summary>
        /// Each pass condition is the status at which a stage counts as done and is reset to None.
        /// If the status equals the condition, the validator passes before its switch runs.
        /// </summary>
        [SerializeField] private LoadingStatus_Environment _environmentPassCondition = LoadingStatus_Environment.Complete;
        /// <summary>
        /// Setting this to JoinedLobby ends the network stage as soon as the lobby joins, so no
        /// room is ever requested. Any value other than JoinedRoom also marks the spawn request
        /// offline.
        /// </summary>
        [SerializeField] private LoadingStatus_Network _networkPassCondition = LoadingStatus_Network.JoinedRoom;
        /// <summary>
        /// With the default PlayerSpawned, the stage passes as soon as the spawn event arrives. The
        /// outfit-wait branch runs only if this is set to PlayerOutfitLoaded.
        /// </summary>
        [SerializeField] private LoadingStatus_Player _playerSpawnPassCondition = LoadingStatus_Player.PlayerSpawned;
        [SerializeField] private LoadingStatus_UI _UIPassCondition = LoadingStatus_UI.LoadingViewDisplayed;

        /// <summary>
        /// Published together with its width and height once the loading view counts as displayed.
        /// </summary>
        [SerializeField] private RenderTexture _downScaleRenderTexture;
        
        /// <summary>
        /// When non-empty, it replaces the planet code read from the global blackboard.
        /// </summary>
        [Tooltip("For testing purpose only, will re-direct any planet to this planet code targeting.")]
        [SerializeField] private string _overridePlanetCode = string.Empty;

        [Header("Runtime Datas")]
        [InspectorReadOnly][SerializeField] private GameObject _spawnedLocalPlayerObject;
        /// <summary>
        /// Per-stage progress; None means the stage has passed (or has not been armed yet).
        /// </summary>
        [InspectorReadOnly][SerializeField] private LoadingStatus_Environment _envLoadingStatus;
        [InspectorReadOnly][SerializeField] private LoadingStatus_Network _networkLoadingStatus;
        [InspectorReadOnly][SerializeField] private LoadingStatus_Player _playerLoadingStatus;
        [InspectorReadOnly][SerializeField] private LoadingStatus_UI _visualLoadingStatus;
        [InspectorReadOnly][SerializeField] private LoadingStatus_RequestData _requestDataStatus;
        [InspectorReadOnly][SerializeField] private LoadingStatus_DesignLoading _designLoadingStatus;
       
        /// <summary>
        /// Filled from the summary reply. Its lobby address and port decide which lobby the network
        /// stage connects to.
        /// </summary>
        [InspectorReadOnly][SerializeField] private PlanetSummaryInfo _loadedPlanetSummaryInfo;
        /// <summary>
        /// Template copy merged with the summary reply. It supplies the minimum app version and the
        /// player reset position.
        /// </summary>
        [InspectorReadOnly][SerializeField] private PlanetCollabConfigSettings _loadedConfigSettings;
        
        [InspectorReadOnly][SerializeField] private string _targetPlanetCode = string.Empty;
        /// <summary>
        /// The planet's environment name from the summary, or _fallbackEnvConfigKey when that name
        /// is empty. It is sent with the environment INIT event.
        /// </summary>
        [InspectorReadOnly][SerializeField] private string _targetEnvConfigKey;
        /// <summary>
        /// GUID of the single outstanding request. Each new request replaces it, so a late reply to
        /// an earlier request is dropped and cannot advance the current step.
        /// </summary>
        [InspectorReadOnly][SerializeField] private string _currentRequestId = string.Empty;
        /// <summary>
        /// Built from the summary reply and sent as-is when the lobby has joined.
        /// </summary>
        [InspectorReadOnly][SerializeField] private CreateOrJoinRoomRequest _targetRoomRequest;

        /// <summary>
        /// Filled once by CollectLocalOutfitFSMInfos, while the list is empty, and cleared by
        /// ResetRuntimeDatas.
        /// </summary>
        private List<PlanetCollabOutfitLoaderFSM> _cachedOutfitLoaders = new List<PlanetCollabOutfitLoaderFSM>();
    
        private const string _fallbackEnvConfigKey = "Placemaking";
        
        /// <summary>
        /// Shared by every InternalCallDelayer call: the one-second wait between lobby and room,
        /// and the wait before the spawn request.
        /// </summary>
        private float _internalTimer = 0;
        /// <summary>
        /// Counts toward the one-second pause before the loading view counts as displayed.
        /// </summary>
        private float _internalUIDelayTimer = 0f;
        /// <summary>
        /// Counts toward _designLoadingTimeOut. It grows only while designs are still loading.
        /// </summary>
        private float _internalDesignLoadingTimer = 0;
        /// <summary>
        /// Counts toward _playerOutfitTimeOut, only in the PlayerSpawned outfit branch.
        /// </summary>
        private float _internalPlayerOutfitTimer = 0;

        /// <summary>
        /// Both timeouts are in seconds. Running out does not fail init; the stage continues as if
        /// loading had finished.
        /// </summary>
        private const float _designLoadingTimeOut = 30f;
        private const float _playerOutfitTimeOut = 10f;
        
        /// <summary>
        /// The local user fields are copied from the global blackboard in CollectLocalUserDatas.
        /// The spawn handler later sends them as the local player info.
        /// </summary>
        private int _localUserID = 0;
        private string _localUserDisplayName;
        private int _localUserLevel = 0;
        private string _localUserOutFitID;
        private string _localAppVersion;
        private bool _isLocalUserAdmin = false;
        private bool _isLocalUserSchoolUser = false;

        /// <summary>
        /// Makes Execute's start-game events fire only once per Enter. ResetRuntimeDatas clears it.
        /// </summary>
        private bool _isFinishInit = false;
        #endregion

        public override string GetStateName => StateName;

        #region override base methods
        /// <summary>
        /// The order matters. ResetRuntimeDatas sets every status to None, which the validators
        /// read as passed. SetupLocalStatusTracking must come after it, or the first Execute would
        /// see everything done.
        /// </summary>
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + "entering " + GetStateName + "</color>");

            // refresh runtime datas
            ResetRuntimeDatas();
            
            // setup local status
            SetupLocalStatusTracking();
            
            // collect some of the local user datas and trigger info stored in black board to be copied into internal datas
            CollectLocalUserDatas();
        }

        /// <summary>
        /// Does nothing until ValidateInitProgress reports every stage passed. After that,
        /// _isFinishInit stops the events from firing again on later calls.
        /// </summary>
        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);
            
            // when all suppose requests and inits were done
            if (!ValidateInitProgress()) return;
            if (_isFinishInit) return;
            
            // lastly, start the game            
            _isFinishInit = true;
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", true);
            // The camera targets _spawnedLocalPlayerObject, which the spawn event handler set
            // before the player stage could pass.
            _externalEventNotifier.NotifyEvent("CameraFSMEvent_ChangeCameraExternal", new CameraFSMSetting()
            {
                cameraType = CameraFSMSetting.CameraChooseType.Orbit,
                targetTransform = _spawnedLocalPlayerObject.transform,
                orbitCameraSetting = new OrbitCameraType(OrbitCameraType.OrbitCameraChooseType.SimpleTarget)
            });
            
            // done last - end show up cutscene
            _externalEventNotifier.NotifyEvent("PlanetCollab_TriggerLoadingDoneCutscene");
        }

        /// <summary>
        /// Reports the result and then clears all runtime state, so re-entering starts from
        /// scratch.
        /// </summary>
        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            // True only when the environment, network and player stages had all passed (are None)
            // at exit. The UI and data stages are not part of this check.
            bool isInitAllSuccess = _envLoadingStatus == LoadingStatus_Environment.None &&
                                    _networkLoadingStatus == LoadingStatus_Network.None &&
                                    _playerLoadingStatus == LoadingStatus_Player.None;
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetInitComplete", isInitAllSuccess);
            ResetRuntimeDatas();
        }
        #endregion
    
        #region init state methods
        /// <summary>
        /// Reads the NodeCanvas global blackboard and copies the user values into fields, then
        /// republishes them under PlanetCollab_ keys on the scene blackboard. If the global
        /// blackboard is missing, it returns early: the fields keep their previous values and the
        /// planet code override is not applied.
        /// </summary>
        private void CollectLocalUserDatas()
        {
            Blackboard localuserBlackBoard = GlobalBlackboard.Find("CyneRaBlackBoard");
            if (localuserBlackBoard == null) 
            {
                Debug.LogError("[" + GetStateName + "]" + ": global blackboard not found...");
                return;
            }
        
            _localUserID = localuserBlackBoard.GetVariableValue<int>("ME_UserID");
            _localUserDisplayName = localuserBlackBoard.GetVariableValue<string>("ME_UserName");
            _localUserLevel = localuserBlackBoard.GetVariableValue<int>("ME_Legacy_UserLevel");
            _targetPlanetCode = localuserBlackBoard.GetVariableValue<string>("ME_TargetPlanetCode");
            _localAppVersion = localuserBlackBoard.GetVariableValue<string>("ME_AppVersion");
            _isLocalUserSchoolUser = localuserBlackBoard.GetVariableValue<bool>("ME_IsSchoolUser");
            _isLocalUserAdmin = localuserBlackBoard.GetVariableValue<bool>("ME_IsAdmin");

            // override planet code with debug value
            if (!String.IsNullOrEmpty(_overridePlanetCode))
            {
                _targetPlanetCode = _overridePlanetCode;
            }
            
            OrderedDict<string, DesignInfo> designInfoDictRef = localuserBlackBoard.GetVariableValue<OrderedDict<string, DesignInfo>>("ME_PlayerOwnedDesigns");
            _externalDataBlackBoard.TryAddData("PlanetCollab_ME_UserId", _localUserID);
            _externalDataBlackBoard.TryAddData("PlanetCollab_ME_UserDisplayName", _localUserDisplayName);
            _externalDataBlackBoard.TryAddData("PlanetCollab_ME_UserLevel", _localUserLevel);
            _externalDataBlackBoard.TryAddData("PlanetCollab_PlayerOwnedDesignOrderedDict", designInfoDictRef);
            _externalDataBlackBoard.TryAddData("PlanetCollab_ME_IsAdmin", _isLocalUserAdmin);
            _externalDataBlackBoard.TryAddData("PlanetCollab_ME_IsSchoolUser", _isLocalUserSchoolUser);
            
            // setup for external pre-load datas
            Variable preloadDatas = localuserBlackBoard.GetVariable("ME_PreloadMissionData", null);
            // The value is cast with as to a nullable (string, string). Any other type gives null,
            // and that null is what gets stored.
            if (preloadDatas != null)
            {
                (string, string)? preloadMissionData = preloadDatas.value as (string, string)?;
                _externalDataBlackBoard.TryAddData("PlanetCollab_Mission_ChallengeCourseDescription", preloadMissionData);
            }
        
            // local outfit info - for outfit loading
            GetLocalOutfitInfo();
        }
        
        /// <summary>
        /// Arms every stage at its first step. Only the validators and event handlers move the
        /// stages on from here.
        /// </summary>
        private void SetupLocalStatusTracking()
        {
            _envLoadingStatus = LoadingStatus_Environment.ReadyToInit;
            _networkLoadingStatus = LoadingStatus_Network.ReadyToConnect;
            _playerLoadingStatus = LoadingStatus_Player.ReadyToRequest;
            _visualLoadingStatus = LoadingStatus_UI.ReadyToInit;
            _requestDataStatus = LoadingStatus_RequestData.ReadyToRequet;
            _designLoadingStatus = LoadingStatus_DesignLoading.ReadyToRequest;
        }

        /// <summary>
        /// Sets every stage to None, which means passed, so it must be followed by
        /// SetupLocalStatusTracking before the next polling starts. The target planet code, the
        /// environment key, the room request, the spawned object and the user fields are not
        /// cleared here.
        /// </summary>
        private void ResetRuntimeDatas()
        {
            _envLoadingStatus = LoadingStatus_Environment.None;
            _networkLoadingStatus = LoadingStatus_Network.None;
            _playerLoadingStatus = LoadingStatus_Player.None;
            _visualLoadingStatus = LoadingStatus_UI.None;
            _requestDataStatus = LoadingStatus_RequestData.None;
            _designLoadingStatus = LoadingStatus_DesignLoading.None;
            _loadedConfigSettings = null;
            _loadedPlanetSummaryInfo = null;
            _cachedOutfitLoaders.Clear();
            _currentRequestId = string.Empty;
            _internalUIDelayTimer = 0;
            _internalDesignLoadingTimer = 0;
            _internalPlayerOutfitTimer = 0;
            _internalTimer = 0;
            _isFinishInit = false;
        }

        /// <summary>
        /// The stages are gated strictly in order. The data requests must finish before the lobby
        /// connection starts, because the lobby address comes from the summary reply, and the
        /// network stage must pass before the environment build starts. The UI and data checks
        /// return false even on the call where they pass, so the next stage begins one call later.
        /// </summary>
        private bool ValidateInitProgress()
        {
            // do not continue if init still not complete
            if (!ValidateUISetup()) return false;
            if (!ValidateDataRequestStatus()) return false;
            
            // validate if at lobby
            ValidateFishNetNetworkSetup();
            if (_networkLoadingStatus != LoadingStatus_Network.None) return false;
            
            // validate if all required data is parsed
            ValidateEnvironmentSetup();
            if (_envLoadingStatus != LoadingStatus_Environment.None) return false;
            
            // spawn player
            ValidatePlayerSpawnSetup();
            if (_playerLoadingStatus != LoadingStatus_Player.None) return false;

            return true;
        }
        
        /// <summary>
        /// ReadyToInit shows the loading view. InitLoadingView waits one second and then publishes
        /// the render texture. Reaching _UIPassCondition sets None and sends UIPass. Every branch
        /// except None returns false, so each transition costs at least one call.
        /// </summary>
        private bool ValidateUISetup()
        {
            if (_visualLoadingStatus == LoadingStatus_UI.None) return true;
            if (_visualLoadingStatus == _UIPassCondition)
            {
                _visualLoadingStatus = LoadingStatus_UI.None;
                _externalEventNotifier.NotifyEvent("PlanetCollab_UIPass", true);
                return false;
            }
            
            switch (_visualLoadingStatus)
            {
                case LoadingStatus_UI.ReadyToInit:
                    _visualLoadingStatus = LoadingStatus_UI.InitLoadingView;
                    UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + GetStateName + " - initializaing loading view" + "</color>");
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", 2);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Initialising planet UI~");
                    GameEventMessage.SendEvent("ShowLoadingView");
                    break;
                case LoadingStatus_UI.InitLoadingView:
                    _internalUIDelayTimer += Time.deltaTime;
                    // Accumulates frame time until one second has passed; at 60 fps that is about
                    // 60 calls.
                    if (_internalUIDelayTimer < 1f) return false;
                    
                    _visualLoadingStatus = LoadingStatus_UI.LoadingViewDisplayed;
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Planet UI Loaded~");
                    _externalDataBlackBoard.TryAddData(
                        "PlanetCollab_CameraDownScaleRenderTexture",
                        _downScaleRenderTexture);

                    // Published as a (width, height) tuple taken from the render texture, for
                    // example (1280, 720).
                    _externalDataBlackBoard.TryAddData(
                        "PlanetCollab_DefaultScreenResolution", 
                        (_downScaleRenderTexture.width, _downScaleRenderTexture.height));
                    break;
            }
            
            return false;
        }
        
        /// <summary>
        /// Sends the next request when the previous one completes. While a Request* value is
        /// waiting for its reply, it reaches the default case and returns false. After the designs
        /// complete it sets None but still returns false, so later stages start on the next call.
        /// </summary>
        private bool ValidateDataRequestStatus()
        {
            switch (_requestDataStatus)
            {
                case LoadingStatus_RequestData.ReadyToRequet:
                    
                    // sending out request for getting planet summary info
                    RequestPlanetSummary();
                    // do not continue if still requesting
                    break;
                
                case LoadingStatus_RequestData.CompletePlanetSummaryInfo:
                    
                    // sending out request for getting player allow design
                    RequestPlanetAllowPlaceDesign();
                    // do not continue if still requesting
                    break;
                
                case LoadingStatus_RequestData.CompletePlanetAllowPlaceDesign:
                    
                    // sending out request for getting planet design infos
                    RequestPlanetDesigns();
                    // do not continue if still requesting
                    break;
                
                case LoadingStatus_RequestData.CompletePlanetDesigns:
                    
                    // successfully loaded all info 
                    _requestDataStatus = LoadingStatus_RequestData.None;
                    break;
                
                // The error is reported once, as a failed network pass. Failed then blocks the
                // chain on every later call without repeating the notice.
                case LoadingStatus_RequestData.CompleteWithError:
                    _requestDataStatus = LoadingStatus_RequestData.Failed;
                    _externalEventNotifier.NotifyEvent("PlanetCollab_NetworkPass", false);
                    break;
                
                case LoadingStatus_RequestData.Failed:
                    return false;
                
                case LoadingStatus_RequestData.None: 
                    return true;
                
                default: return false;
            }
            
            return false;
        }

        /// <summary>
        /// ReadyToInit moves to Initializing and sends the build request with the environment key
        /// and minimum app version. Initializing then waits for an environment event to set
        /// Complete or Failed. Failed is left in place, so init stays blocked.
        /// </summary>
        private void ValidateEnvironmentSetup()
        {
            if (_envLoadingStatus == LoadingStatus_Environment.None) return;

            if (_envLoadingStatus == LoadingStatus_Environment.Failed)
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_EnvironmentPass", false);

                return;
            }
            
            // if successfully built the environment
            if (_envLoadingStatus == _environmentPassCondition)
            {
                // change into empty state
                _envLoadingStatus = LoadingStatus_Environment.None;
                
                // notify outer event system to change game state
                _externalEventNotifier.NotifyEvent("PlanetCollab_EnvironmentPass", true);
                
                return;
            }

            // initialize planet builder fsm
            if (_envLoadingStatus == LoadingStatus_Environment.ReadyToInit)
            {
                _envLoadingStatus = LoadingStatus_Environment.Initializing;
                UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + GetStateName + " - initializaing planet environment" + "</color>");
                
                // The settings are written by the summary reply handler. If they are absent, the
                // status stays Initializing and no INIT event is sent.
                if (!_externalDataBlackBoard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings",
                        out var settingsObject)) return;
                
                PlanetCollabConfigSettings configSettings = settingsObject as PlanetCollabConfigSettings;
                
                _externalEventNotifier.NotifyEvent("PlanetEnvironmentFSM_INIT", new CustomEventData()
                {
                    CustomStringData = _targetEnvConfigKey,
                    GenericData = configSettings.System_MinimumAppVersion
                });
                return;
            }
        }
        
           /// <summary>
           /// ReadyToConnect requests a lobby connection. ConnectingLobby and ConnectingRoom wait
           /// for events; ConnectingRoom simply has no case. JoinedLobby requests the room after a
           /// delay. Both failure values become Failed and report a failed network pass once.
           /// </summary>
           private void ValidateFishNetNetworkSetup()
        {
            if (_networkLoadingStatus == LoadingStatus_Network.None) return;
            
            // do not continue if still connecting or some internal error
            if (_networkLoadingStatus == LoadingStatus_Network.Failed) return;
            
            if (_networkLoadingStatus == _networkPassCondition)
            {
                _networkLoadingStatus = LoadingStatus_Network.None;
                _externalEventNotifier.NotifyEvent("PlanetCollab_NetworkPass", true);
                return;
            }

            switch (_networkLoadingStatus)
            {
                case LoadingStatus_Network.ReadyToConnect:
                    // at first time entering this state we try connect to fishnet client
                    _networkLoadingStatus = LoadingStatus_Network.ConnectingLobby;
                    UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + GetStateName + " - connecting FishNet lobby" + "</color>");
                    // A lobby address from the summary is used only when it is non-empty.
                    // Otherwise null server info is sent, and the message names the default lobby.
                    if (_loadedPlanetSummaryInfo != null && !String.IsNullOrEmpty(_loadedPlanetSummaryInfo.planetLobbyServerAddress))
                    {
                        var retrivedServerInfo = new ServerInfo
                        {
                            serverName = "LobbyServer",
                            serverAddress = _loadedPlanetSummaryInfo.planetLobbyServerAddress,
                            serverPort = _loadedPlanetSummaryInfo.planetLobbyServerPort,
                            addressType = IPAddressType.IPv4,
                        };

                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", 4);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Connecting to Target Lobby~");
                        _externalEventNotifier.NotifyEvent("PlanetCollab_TryConnectToFishNetLobby", retrivedServerInfo);
                    }
                    else
                    {
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", 4);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Connecting to Default Lobby~");
                        _externalEventNotifier.NotifyEvent("PlanetCollab_TryConnectToFishNetLobby", null);
                    }

                    break;
                
                case LoadingStatus_Network.ConnectingLobby:
                    break;
                
                case LoadingStatus_Network.JoinedLobby:
                    // when successfully joined lobby, try joining target game room
                    _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Joined Lobby~");
                    
                    // Until the shared timer passes one second, this case runs again on every call
                    // and resends the Joined Lobby message each time.
                    if (InternalCallDelayer(1f))
                    {
                        UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + GetStateName + " - connecting FishNet room" +
                                              "</color>");
                        
                        
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Finding the right classroom!~");
                        _externalEventNotifier.NotifyEvent("PlanetCollab_TryCreateOrJoinGameRoom", _targetRoomRequest);
                        // Set only after the room request has gone out, so later calls fall
                        // through the switch until a connection-state event reports the room.
                        _networkLoadingStatus = LoadingStatus_Network.ConnectingRoom;
                    }
                   
                    
                    break;
                
                    // report error
                case LoadingStatus_Network.JoinLobbyFailed:
                case LoadingStatus_Network.JoinRoomFailed:
                    _networkLoadingStatus = LoadingStatus_Network.Failed;
                    
                    UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=red>" + "failed to connect to server, please try again later..." + "</color>");
                    
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", 1);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Connecting failed, try again later...~");
                    _externalEventNotifier.NotifyEvent("PlanetCollab_NetworkPass", false);
                    break;
            }
           
        }
        
        /// <summary>
        /// The pass condition is checked first. After that, nothing runs until the data, network
        /// and environment stages have all passed. Then designs are preloaded, and the player spawn
        /// request is sent only after design loading is Complete or Overtime. The one exception is
        /// the call that triggers the preload, which falls through once. On pass, unused assets are
        /// unloaded and a collection is forced before the result is reported.
        /// </summary>
        private void ValidatePlayerSpawnSetup()
        {
            if (_playerLoadingStatus == LoadingStatus_Player.None) return;
            
            if (_playerLoadingStatus == _playerSpawnPassCondition)
            {
                Resources.UnloadUnusedAssets();
                GC.Collect();
                
                _playerLoadingStatus = LoadingStatus_Player.None;
                _externalEventNotifier.NotifyEvent("PlanetCollab_PlayerSpawnPass", true);
                return;
            }

            // wait for previous state
            if (_requestDataStatus != LoadingStatus_RequestData.None) return;
            if (_networkLoadingStatus != LoadingStatus_Network.None) return;
            if (_envLoadingStatus != LoadingStatus_Environment.None) return;
            
            // load de signs first
            switch (_designLoadingStatus)
            {
                // Requests the preload, then sets the progress step count to the design count plus
                // one; for example, 5 planet designs give 6. If the design dictionary is not on
                // the blackboard yet, it returns with the status already at Loading.
                case LoadingStatus_DesignLoading.ReadyToRequest:
                    // preload all the designs
                    _designLoadingStatus = LoadingStatus_DesignLoading.Loading;
                    
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", 4);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Loading all user designs on the Planet~");
                    
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnPreloadPlanetDesigns", true);
                    if (!_externalDataBlackBoard.TryGetData("PlanetCollab_CurrentPlanetDesigns",
                            out var planetDesigns)) return;
                    
                    // prep for tracking design loading progress
                    Dictionary<string, PlanetDesignInfo> designInfos = planetDesigns as Dictionary<string, PlanetDesignInfo>;
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", designInfos.Count + 1);
                    break;
               
                // Returns while designs are loading and the timer is under 30 seconds, which keeps
                // the spawn switch below from running. Complete also returns on this call;
                // Overtime falls through to the spawn step immediately.
                case LoadingStatus_DesignLoading.Loading:
                    if (ValidateIfAllPlanetDesignLoaded())
                    {
                        _designLoadingStatus = LoadingStatus_DesignLoading.Complete;
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~All user designs loaded");
                        UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + "all design loaded..." + "</color>");
                        return;
                    }
                    else
                    {
                        // handle exception
                        _internalDesignLoadingTimer += Time.deltaTime;
                        if (_internalDesignLoadingTimer < _designLoadingTimeOut) return;
                
                        _designLoadingStatus = LoadingStatus_DesignLoading.Overtime;
                        UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=orange>" + "design loading over-time, continue..." + "</color>");
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~User Design load timed out, continuing...");
                    }
                    
                    break;
            }

            // then progress and spawn player
            switch (_playerLoadingStatus)
            {
                // The shared delay timer must reach one second before the spawn request is sent.
                // The status changes only when it fires, so this case repeats until then.
                case LoadingStatus_Player.ReadyToRequest:
                    
                    if (!InternalCallDelayer(1f)) return;
                    
                    // spawn player
                    _playerLoadingStatus = LoadingStatus_Player.RequestingNetworkObject;
                    UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + GetStateName + " - requesting player spawn" + "</color>");
                    
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", 4);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Loading in the Player~");
                    
                    PlanetCollabPlayerSpawnRequest spawnRequest =
                        new PlanetCollabPlayerSpawnRequest() {
                            isOffline = _networkPassCondition != LoadingStatus_Network.JoinedRoom,
                            position = _loadedConfigSettings.PlayerControl_ResetPosition.ToVec3()
                        };
                    
                    _externalEventNotifier.NotifyEvent("PlanetCollab_TrySpawnLocalPlayer", spawnRequest);
                    // Stored as an int, as the runtime editor stores it: the camera FSM unboxes it with (int).
                    _externalDataBlackBoard.TryAddData("PlanetCollab_CurrentInputSystem", (int)InputSystemType.Desktop);
                    break;

                // Reached only when the pass condition is not PlayerSpawned. Outfit loaders are
                // collected once, and the stage moves to PlayerOutfitLoaded when every loader
                // reports an outfit, or after _playerOutfitTimeOut seconds.
                case LoadingStatus_Player.PlayerSpawned:
                    
                    // collect outfit infos before loading
                    CollectLocalOutfitFSMInfos();
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Loading all user outfits~");
                    if (ValidateIfPlayerOutfitsLoaded())
                    {
                        _playerLoadingStatus = LoadingStatus_Player.PlayerOutfitLoaded;
                        UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=green>" + "all outfits loaded..." + "</color>");
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~All outfits loaded~");
                    }
                    else
                    {
                        // handle exception
                        _internalPlayerOutfitTimer += Time.deltaTime;
                        if (_internalPlayerOutfitTimer < _playerOutfitTimeOut) return;
                        
                        UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + "]: <color=orange>" + "outfit loading over-time, continue..." + "</color>");
                        _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Outfit loading timed out, continuing...~");
                        _playerLoadingStatus = LoadingStatus_Player.PlayerOutfitLoaded;
                    }
                    break;
               
                default: break;
            }
        }

        #endregion
    
        #region local states
        /// <summary>
        /// Counts as done when there are at least as many active design objects as design infos,
        /// and every object's current state is PlanetDesignObject_Display. For example, 3 infos
        /// with 2 objects gives false, and 3 objects with one still loading also gives false. A
        /// missing active-objects entry counts as done.
        /// </summary>
        private bool ValidateIfAllPlanetDesignLoaded()
        {
            // check if still any design missing
            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_CurrentPlanetDesigns",
                    out var planetDesigns))
            {
                UnityEngine.Debug.LogError("[PlanetGameState_Init]: planet design infos not found...");
                return false;
            }

            Dictionary<string, PlanetDesignInfo> designInfos = planetDesigns as Dictionary<string, PlanetDesignInfo>;
            if (designInfos == null) return false;

            // because it's possible there is no design on the planet, we just force return true
            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_ActivePlanetDesignObjects",
                    out var instantiateDesignObjs))
            {
                UnityEngine.Debug.Log("[" + "<color=blue>" + nameof(PlanetGameState_Init) + "</color>" + 
                                      "]: <color=orange>" + "no design found on the planet, continue..." + "</color>");
                
                return true;
            }
            
            Dictionary<string, PlanetDesignObject> localObjects =
                instantiateDesignObjs as Dictionary<string, PlanetDesignObject>; 
            if (localObjects == null) return false;
            
            // check if there is any missing instantiate objects
            if (localObjects.Count < designInfos.Count) return false;
            
            // check if all planet design objects had been instantiated
            foreach (var planetObj in localObjects)
            {
                if (!(planetObj.Value.CurrentState is PlanetDesignObject_Display))
                {
                    return false;
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// An empty list returns false, so with no loaders found the outfit branch waits for the
        /// full timeout. Null entries are skipped, and any loader with an empty LastLoadedOutfitID
        /// keeps the wait going.
        /// </summary>
        private bool ValidateIfPlayerOutfitsLoaded()
        {
            if (_cachedOutfitLoaders == null) return false;
            if (_cachedOutfitLoaders.Count == 0) return false;

            foreach (var loader in _cachedOutfitLoaders)
            {
                if (loader == null) continue;
                
                if (String.IsNullOrEmpty(loader.LastLoadedOutfitID)) return false;
            }

            return true;
        }
        
        /// <summary>
        /// Runs only while the cache is empty, so after the first successful collection, players
        /// who join later are not added. It stops early if the player-object dictionary is missing,
        /// which leaves just the local loader cached.
        /// </summary>
        private void CollectLocalOutfitFSMInfos()
        {
            // do not perform when is already cached
            if (_cachedOutfitLoaders.Count > 0) return;
            
            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_LocalPlayerController",
                    out var playerController))
            {
                Debug.LogError("[PlanetGameState_Init]: local player controller not found...");
                return;
            }

            PlanetPlayerController localController = playerController as PlanetPlayerController;
            
            // load local outfit
            if (localController != null)
            {
                PlanetCollabOutfitLoaderFSM outfitControllerFSM = localController.GetComponentInChildren<PlanetCollabOutfitLoaderFSM>();
                _cachedOutfitLoaders.Add(outfitControllerFSM);
            }

            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_GameRoom_ActivePlayerObjects",
                    out var playerObjs))
            {
                Debug.LogError("[PlanetGameState_Init]: player objects not found...");
                return;
            }
            
            // The dictionary must be exactly a Dictionary<int, FN_ClientNetworkObject>, or the
            // cast gives null and the method stops. Null entries, and entries without a loader
            // component, are skipped.
            Dictionary<int, FN_ClientNetworkObject> playerObjects = playerObjs as Dictionary<int, FN_ClientNetworkObject>;
            if (playerObjects == null) return;
            
            if (playerObjects.Count == 0) return;

            foreach (var planetObj in playerObjects)
            {
                if (planetObj.Value == null) continue;
             
                // fetch
                PlanetCollabOutfitLoaderFSM outfitControllerFSM = planetObj.Value.GetComponentInChildren<PlanetCollabOutfitLoaderFSM>();
                
                if (outfitControllerFSM == null) continue;
                
                _cachedOutfitLoaders.Add(outfitControllerFSM);
            }
        }
        
        #endregion
    
        #region local utility methods
        /// <summary>
        /// Adds frame time to the shared timer and fires once the total reaches maxTimeDelay, then
        /// resets it to 0. For example, with 0.4-second frames and a one-second delay, the totals
        /// are 0.4, 0.8 and then 1.2, which fires. The network and spawn waits cannot overlap,
        /// because the spawn waits until the network stage has passed.
        /// </summary>
        private bool InternalCallDelayer(float maxTimeDelay)
        {
            _internalTimer += Time.deltaTime;
            if (_internalTimer < maxTimeDelay) return false;
            
            _internalTimer = 0;
            return true;
        }
        #endregion
    
        #region internal events
        /// <summary>
        /// Only records status changes and forwards data. The validators react on the next Execute.
        /// Events are applied whatever the current step is.
        /// </summary>
        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);
            if (String.IsNullOrEmpty(eventName)) return;
            
            switch (eventName)
            {
                case "PlanetEnvironmentFSM_OnComplete":
                    _envLoadingStatus = LoadingStatus_Environment.Complete;
                    break;
                
                case "PlanetEnvironmentFSM_BuildingFailed":
                    _envLoadingStatus = LoadingStatus_Environment.Failed;
                    break;
                
                case "FN_ClientEvent_OnConnectionStateChanged":
                    HandleEvent_FN_ClientEvent_OnConnectionStateChanged(eventData);
                    break;
                
                case "FN_ClientEvent_OnConnectLobbyServerFailed":
                    _networkLoadingStatus = LoadingStatus_Network.JoinLobbyFailed;
                    break;
                
                case "FN_ClientEvent_OnJoinGameRoomFailed":
                    _networkLoadingStatus = LoadingStatus_Network.JoinRoomFailed;
                    break;

                // when local player spawned
                case "PlanetCollab_OnLocalPlayerSpawned":
                    HandleEvent_PlanetCollab_OnLocalPlayerSpawned(eventData);
                    break;
                
                case "SocialQueryEvent_OnQueryReplied":
                    HandleSocialQueryReply(eventData);
                    break;

                case "PlanetCollab_OnDisplayedPlanetObjectChanged":
                    (int designTotalCount, int designRemainCount)? customTupleDatas = eventData as (int, int)?;
                    if (customTupleDatas == null) return;
                    
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", $"~Loaded {customTupleDatas.Value.Item1 - customTupleDatas.Value.Item2} / {customTupleDatas.Value.Item1} designs~");
                    break;
            }
        }

        /// <summary>
        /// The config settings entry is used only as a precondition: it exists only after a summary
        /// reply has passed the version check. Without it, the chain ends with CompleteWithError.
        /// </summary>
        private void RequestPlanetAllowPlaceDesign()
        {
            // request for world ownership data
            if (_externalDataBlackBoard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out var configSettings))
            {
                _currentRequestId = Guid.NewGuid().ToString();
                _requestDataStatus = LoadingStatus_RequestData.RequestPlanetAllowPlaceDesign;
                _externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetPlanetAllowDesign", (_currentRequestId, _targetPlanetCode));
            }
            else
            {
                _requestDataStatus = LoadingStatus_RequestData.CompleteWithError;
            }
        }

        /// <summary>
        /// Only an invalid reply returns false. A missing "designs" key, or one that is not a
        /// string[], only logs a warning and yields an empty dictionary. Each UID is looked up in
        /// DesignManager; unknown UIDs are skipped, and a repeated UID overwrites the same key.
        /// </summary>
        private bool HandleRequestGetPlanetAllowPlaceDesign(in Dictionary<string, object> replyDatas, out Dictionary<string, DesignInfo> planetAllowPlaceDesigns)
        {
            planetAllowPlaceDesigns = new Dictionary<string, DesignInfo>();
            
            if (!PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
            {
                Debug.LogError("[" + GetStateName + "]" + ": failed to get planet designs data | invalid request reply |");
                return false;
            }
            
            // extract 'designs' as array
            if (!replyDatas.TryGetValue("designs", out var designGlobalUids))
            {
                Debug.LogWarning("[" + GetStateName + "]" + ": No valid 'designs' array found in reply data.");
            }
            else
            {
                if (designGlobalUids is string[] globalUidArray)
                {
                    // use DesignManager to find each design
                    foreach (string globalUid in globalUidArray)
                    {
                        DesignInfo design = DesignManager.Instance.GetDesign(globalUid);
                        if (design != null)
                        {
                            planetAllowPlaceDesigns[globalUid] = design;
                        }
                        else
                        {
                            Debug.LogWarning($"Design with UID '{globalUid}' not found in DesignManager.");
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("[" + GetStateName + "]" + ": No valid 'designs' array found in reply data.");
                }
            }
            
            return true;
        }
        
        private void HandleEvent_FN_ClientEvent_OnConnectionStateChanged(object eventData)
        {
            // A direct cast, so eventData must be a boxed ConnectionStatusType, or the cast
            // throws. Values other than the two connected states leave the network status
            // unchanged.
            ConnectionStatusType newStatus = (ConnectionStatusType)eventData;
           
            
            if (newStatus == ConnectionStatusType.ConnectedLobby)
            {
                _networkLoadingStatus = LoadingStatus_Network.JoinedLobby;
            }

            if (newStatus == ConnectionStatusType.ConnectedRoom)
            {
                _networkLoadingStatus = LoadingStatus_Network.JoinedRoom;
            }
        }

        /// <summary>
        /// The client id entry is checked only for presence; its value is not used. If it is
        /// missing, a failed spawn pass is reported and the player status stays at
        /// RequestingNetworkObject.
        /// </summary>
        private void HandleEvent_PlanetCollab_OnLocalPlayerSpawned(object eventData)
        {
            // there is no local fish net client id
            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_LocalFishNetClientId", out var clientId))
            {
                UnityEngine.Debug.LogError("[" + GetStateName + "]" + ": local FishNet client Id not found...");
                _externalEventNotifier.NotifyEvent("PlanetCollab_PlayerSpawnPass", false);
                return;
            }
            
            // initialize local player info to player states
            _externalEventNotifier.NotifyEvent("PlanetCollab_TryAddOrUpdateLocalPlayerInfo", $"{_localUserID},{_localUserDisplayName},{_localUserLevel},{_localUserOutFitID}");
            _externalEventNotifier.NotifyEvent("PlanetCollab_TryUpdateLocalPlayerSharedData", ("PlanetCollab_ME_UserId", new CustomDataContainer()
            {
                intData = _localUserID
            }));
            
            _playerLoadingStatus = LoadingStatus_Player.PlayerSpawned;
            // Converted with as, so any payload that is not a GameObject leaves this null.
            _spawnedLocalPlayerObject = eventData as GameObject;
        }

        // collects local outfit id from external black board
        private void GetLocalOutfitInfo()
        {
            // gathered local outfit info
            if (_externalDataBlackBoard.TryGetData("PlanetCollab_PlayerOwnedDesignOrderedDict", out var designs))
            {
                OrderedDict<string, DesignInfo> designDicts = designs as OrderedDict<string, DesignInfo>;
                // Takes the first design in dictionary order that is not deleted and is of type
                // Hero. If there is none, nothing is published and the outfit id keeps its
                // previous value.
                foreach (var designInfo in designDicts.Values)
                {
                    if (designInfo.isDeleted) continue;
                    if (designInfo.designType != EnuDesignType.Hero) continue;
                    
                    _localUserOutFitID = designInfo.globalUID;
                    _externalDataBlackBoard.TryAddData("PlanetCollab_ME_UserOutfitID", _localUserOutFitID);
                    break;
                }
            }
        }
        
        /// <summary>
        /// First request in the chain. Its new GUID replaces any earlier id, so replies to earlier
        /// requests are ignored.
        /// </summary>
        private void RequestPlanetSummary()
        {
            _currentRequestId = Guid.NewGuid().ToString();
            _requestDataStatus = LoadingStatus_RequestData.RequestPlanetSummaryInfo;
            _externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetPlanetSummaryInfo", (_currentRequestId, _targetPlanetCode));
        }

        /// <summary>
        /// Last request in the chain. Its reply sets CompletePlanetDesigns, which
        /// ValidateDataRequestStatus turns into None.
        /// </summary>
        private void RequestPlanetDesigns()
        {
            _currentRequestId = Guid.NewGuid().ToString();
            _requestDataStatus = LoadingStatus_RequestData.RequestPlanetDesigns;
            _externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetPlanetDesigns", (_currentRequestId, _targetPlanetCode));
        }
        
        /// <summary>
        /// On any failure the out value stays null, and the caller sets CompleteWithError.
        /// </summary>
        private bool HandleRequestPlanetSummaryReply(in Dictionary<string, object> replyDatas, 
            out PlanetSummaryInfo planetSummaryInfo)
        {
            planetSummaryInfo = null;
            if (!PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
            {
                Debug.LogError("[" + GetStateName + "]" + ": failed to get planet designs data | invalid request reply |");
                return false;
            }
            
            PlanetSummaryInfo parsedDatas = new PlanetSummaryInfo();
            if (!parsedDatas.TryParseObjectDatas(replyDatas))
            {
                Debug.LogError("[" + GetStateName + "]" + ": failed to get planet summary info | unable to parse data |");
                return false;
            }

            planetSummaryInfo = parsedDatas;
            return true;
        }
        
        /// <summary>
        /// The out dictionary is filled by PlanetDesignInfo.TryParseObjectDatas. It is stored on
        /// the blackboard only when this returns true.
        /// </summary>
        private bool HandleRequestPlanetDesignsReply(in Dictionary<string, object> replyDatas, 
            out Dictionary<string, PlanetDesignInfo> planetDesigns)
        {
            planetDesigns = null;
            if (!PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
            {
                Debug.LogError("[" + GetStateName + "]" + ": failed to get planet designs data | invalid request reply |");
                return false;
            }

            if (!PlanetDesignInfo.TryParseObjectDatas(replyDatas, out planetDesigns))
            {
                Debug.LogError("[" + GetStateName + "]" + ": failed to get planet designs data | unable to parse data |");
                return false;
            }

            return true;
        }
        #endregion

        #region social query methods
        /// <summary>
        /// Expects a (replyId, data) tuple. Replies whose id differs from _currentRequestId are
        /// dropped. Matching replies are handled according to the step in _requestDataStatus.
        /// </summary>
        private void HandleSocialQueryReply(object eventData)
        {
            (string replyId, Dictionary<string, object>)? eventCustomData = eventData as (string, Dictionary<string, object>)?;
            if (eventCustomData == null) return;
            
            if (!eventCustomData.HasValue)
            {
                Debug.LogError("[" + GetStateName + "]" + ": reply data not found...");
                return;
            }

            // do not proceed if the request id is not current
            if (_currentRequestId != eventCustomData.Value.replyId) return;

            switch (_requestDataStatus)
            {
                case LoadingStatus_RequestData.RequestPlanetSummaryInfo:
                    if (!HandleRequestPlanetSummaryReply(eventCustomData.Value.Item2, out _loadedPlanetSummaryInfo))
                    {
                        _requestDataStatus = LoadingStatus_RequestData.CompleteWithError;
                        break;
                    }
                    
                    // The room is named after the target planet code, so everyone targeting the
                    // same code is sent to the same room request.
                    _targetRoomRequest = new CreateOrJoinRoomRequest()
                    {
                        roomName = _targetPlanetCode,
                        playerLimit = 30,
                        visibility = true
                    };

                    _targetEnvConfigKey = String.IsNullOrEmpty(_loadedPlanetSummaryInfo.planetEnvironmentName) ? _fallbackEnvConfigKey : _loadedPlanetSummaryInfo.planetEnvironmentName;
                    
                    // compare app version from config first
                    _loadedConfigSettings = _defaultConfigTemplate.GetTemplateSettingsCopy();
                    _loadedConfigSettings.TryParseObjectDatas(eventCustomData.Value.Item2);

                    // Strips everything except digits and dots before parsing, so "v1.2.3-beta"
                    // becomes "1.2.3". Version.TryParse needs two to four numeric parts, so a bare
                    // "1" fails and ends the chain.
                    string cleanedMinAppVersion = Regex.Replace(_loadedConfigSettings.System_MinimumAppVersion, @"[^0-9.]", "");
                    string cleanedLocalAppVersion = Regex.Replace(_localAppVersion, @"[^0-9.]", "");
                    if (!Version.TryParse(cleanedMinAppVersion, out var minimumAppVersion))
                    {
                        _requestDataStatus = LoadingStatus_RequestData.CompleteWithError;
                        Debug.LogError("[" + GetStateName + "]" + ": failed to parse minimum app version...");
                        break;
                    }

                    if (!Version.TryParse(cleanedLocalAppVersion, out var localAppVersion))
                    {
                        _requestDataStatus = LoadingStatus_RequestData.CompleteWithError;
                        Debug.LogError("[" + GetStateName + "]" + ": failed to parse local app version...");
                        break;
                    }

                    // Version compares part by part, so 1.10.0 counts as newer than 1.9.5.
                    if (minimumAppVersion > localAppVersion)
                    {
                        _requestDataStatus = LoadingStatus_RequestData.CompleteWithError;
                        Debug.LogError("[" + GetStateName + "]" + ": local app version is older than required version, aborted...");
                        _uiEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData()
                        {
                            CustomStringData = "PlanetCollab_RequireNewerAppVersionPopup"
                        });
                        break;
                    }
                    
                    // Published only after the version check passes. Both
                    // RequestPlanetAllowPlaceDesign and the environment build read this entry.
                    _externalDataBlackBoard.TryAddData("PlanetCollab_CurrentPlanetConfigSettings", _loadedConfigSettings);
                    _externalDataBlackBoard.TryAddData("PlanetCollab_CurrentPlanetSummaryInfo", _loadedPlanetSummaryInfo);
                    
                    _requestDataStatus = LoadingStatus_RequestData.CompletePlanetSummaryInfo;
                    break;
                
                // The parsed designs go onto the blackboard, where the preload step and
                // ValidateIfAllPlanetDesignLoaded read them.
                case LoadingStatus_RequestData.RequestPlanetDesigns:
                    if (!HandleRequestPlanetDesignsReply(eventCustomData.Value.Item2, out var planetDesigns))
                    {
                        _requestDataStatus = LoadingStatus_RequestData.CompleteWithError;
                        break;
                    }
                    
                    _externalDataBlackBoard.TryAddData("PlanetCollab_CurrentPlanetDesigns", planetDesigns);
                    _requestDataStatus = LoadingStatus_RequestData.CompletePlanetDesigns;
                    break;
                
                // The allowed-design dictionary is stored even when it is empty, and the chain
                // then moves on to the planet designs request.
                case LoadingStatus_RequestData.RequestPlanetAllowPlaceDesign:
                    if (!HandleRequestGetPlanetAllowPlaceDesign(eventCustomData.Value.Item2, out var planetAllowPlaceDesigns))
                    {
                        _requestDataStatus = LoadingStatus_RequestData.CompleteWithError;
                        break;
                    }
                    
                    _externalDataBlackBoard.TryAddData("PlanetCollab_PlayerAllowPlaceDesignDict", planetAllowPlaceDesigns);
                    _requestDataStatus = LoadingStatus_RequestData.CompletePlanetAllowPlaceDesign;
                    break;
            }
        }

        #endregion
    }
}
