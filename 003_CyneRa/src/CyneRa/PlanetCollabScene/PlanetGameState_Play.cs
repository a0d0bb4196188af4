/*
 * Main interactive state of the planet game FSM. Enter reads the player controller, scene camera
 * and down-scaled texture from blackboards and stops early if any is missing; otherwise it
 * subscribes to context wheel events, checks the network entry, orbits the camera around the
 * player, turns on selection features unless in ghost mode, and shows the play view. Execute turns
 * each tap into a raycast in render-texture pixel space and either toggles a hit design, ignores a
 * hit player, or spawns a surface marker with a context wheel. Exit undoes the Enter flags and
 * listener, and external events update mode, player control, connection and emote state.
 */
using Doozy.Engine;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using Custom.Editor;
using Custom.PriorityEventService;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.CameraSystem;
using Newtonsoft.Json;
using CyneRa.PlanetCollabScene.UI;
using UnityEngine;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using CyneRa.PlanetCollabScene.InputSystem;

namespace CyneRa.PlanetCollabScene
{
    [System.Serializable]
    public class PlanetGameState_Play : PlanetGameState
    {
        /// <summary>
        /// Other states send this name in PlanetCollab_OnChangeGameState to return here.
        /// </summary>
        public const string StateName = "PlanetGameState_Play";
        public override string GetStateName => StateName;

        [Header("Runtime Datas")]
        [InspectorReadOnly][SerializeField] private PlanetPlayerController _playerReference;
        /// <summary>
        /// Set only by the PlanetCollab_CurrentPlayMode event; ghost mode skips turning on select,
        /// highlight and auto-disable in Enter.
        /// </summary>
        [InspectorReadOnly][SerializeField] private PlanetPlayStateGameMode _currentGameMode;
        
        [InspectorReadOnly][SerializeField] private Camera _planetSceneCam;
        
        /// <summary>
        /// Longest ray, in world units, that a tap can hit.
        /// </summary>
        [SerializeField] private float _maxDistance = 25f;
        
        /// <summary>
        /// Latest marker clone; each floor tap creates a new instance and replaces this reference.
        /// </summary>
        [InspectorReadOnly][SerializeField] private GameObject _currentPlanetSurfaceBuildMarkObject;
        
        /// <summary>
        /// Tap positions are scaled into this texture's pixel size before the ray is built.
        /// </summary>
        [InspectorReadOnly][SerializeField] private RenderTexture _downScaleRenderTexture;
        
        [SerializeField] private EventNotifier _uiEventNotifier;
        [SerializeField] private DataBlackboard _externalDataBlackboard;
        [SerializeField] private Custom.ContextWheel.GenericContextWeelData _contextWheelData;
        
        /// <summary>
        /// Prefab that SetPlanetSurfaceBuildMarkObject clones for each floor tap.
        /// </summary>
        [SerializeField] private GameObject planetSurfaceBuildMarkObject;

        /// <summary>
        /// Only colliders on these layers can be hit by the tap ray.
        /// </summary>
        [SerializeField] private LayerMask _detectionLayerMask;
        [SerializeField] protected EventNotifier _contextWheelEventNotifier;

        /// <summary>
        /// True while this user has no saved first-tap key; cleared in memory after the first floor
        /// tap.
        /// </summary>
        private bool _isFirstLoad;
        /// <summary>
        /// Whether the emote view is open; T flips it and the emote visibility event overwrites it.
        /// </summary>
        private bool _keyboardTState;

        public override void Enter(object dataObj)
        {
            // CollectionInfo runs before base.Enter, so a missing entry leaves the base enter and
            // all the steps below unrun.
            if (!CollectionInfo())
            {
                return;
            }
            
            base.Enter(dataObj);

            CachedEnterData = null;
            // Listener added here is removed in Exit through the same method.
            InitContextWheelEventListener(true);
            // A missing connection entry shows the disconnect popup, but Enter still goes on.
            ValidateFishNetConnectionState();
            
            // invoke on planet camera system to change camera to orbit state
            _externalEventNotifier.NotifyEvent("CameraFSMEvent_ChangeCameraExternal", new CameraFSMSetting()
            {
                cameraType = CameraFSMSetting.CameraChooseType.orbit,
                targetTransform = _playerReference.transform,
                orbitCameraSetting = new OrbitCameraType(OrbitCameraType.OrbitCameraChooseType.default_cam, default, default, default, default, default, default),
                
                isKeepPreviousAngle = dataObj is null
            }) ;

            // The orbit camera above keeps its previous angle only when Enter got null data. In
            // ghost mode the three selection flags are left as they were.
            if(_currentGameMode != PlanetPlayStateGameMode.ghost)
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_SetSelectOnClick", true) ;
                _externalEventNotifier.NotifyEvent("PlanetCollab_SetEnableHighlight", true);
                _externalEventNotifier.NotifyEvent("PlanetCollab_SetAutoDisable", true) ; // invoke on line renderer system to enable auto disable
            }

            // send play view view show event
            TriggerLocalPlayerBusyIndicatorEvent(1, false) ;
            // Just before this, the busy indicator with emote index 1 is hidden (isShow false);
            // Exit shows it again.
            GameEventMessage.SendEvent("ShowPlayView");
        }


        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);
            
            // Only a tap on pointer 0 is handled.
            if(PlanetInputProxy.GetTap(0))
            {
                // Taps on UI end here and never reach the world ray.
                if (PlanetInputProxy.IsPointerOverUI()) return;
                // Example: screen 1920x1080 and texture 960x540 give scales 0.5 and 0.5, so a tap
                // at (1000, 500) becomes (500, 250) before the ray is made.
                Vector2 hitPos = ConvertScreenToRTSpace(PlanetInputProxy.MousePosition, _downScaleRenderTexture);
                // Trigger colliders are ignored; a miss does nothing.
                if(Physics.Raycast(_planetSceneCam.ScreenPointToRay(hitPos), out RaycastHit hit, _maxDistance, _detectionLayerMask, QueryTriggerInteraction.Ignore))
                {
                    // A design is looked up on the collider or any parent, but a player only on
                    // the collider itself.
                    PlanetDesignDetectableObjectAction planetDesign_DOA = hit.collider.transform.GetComponentInParent<PlanetDesignDetectableObjectAction>();
                    PlanetPlayerDetectableAction playerDetectableAction =
                        hit.collider.transform.GetComponent<PlanetPlayerDetectableAction>();


                    // A design hit wins: it sends the hit and the design's transform and returns
                    // before any marker or wheel is made.
                    if (planetDesign_DOA)
                    {
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnToggleObject", (hit, planetDesign_DOA.gameObject.transform));
                        return;
                    }

                    // Hitting a player does nothing.
                    if (playerDetectableAction)
                    {
                        return;
                    }

                    // spawn context wheel if not clicking on planet design
                    SetPlanetSurfaceBuildMarkObject(hit);
                    // The wheel is spawned on the new marker; once it reports it has spawned,
                    // OnContextWheelEventNotified sets its visibility rules.
                    _contextWheelEventNotifier.NotifyEvent("ContextWheelEvent_OnSpawnContextWheel_Trasform", (_contextWheelData, _currentPlanetSurfaceBuildMarkObject.transform));

                    // The hit point of each floor tap is stored for others to read.
                    _externalDataBlackboard.TryAddData("PlanetCollab_AddLastMousePosition", hit.point);
                    // On the first floor tap the tutorial completion event fires once; only the
                    // field is reset here, no PlayerPrefs key is written.
                    if(_isFirstLoad)
                    {
                        _externalEventNotifier.NotifyEvent("PlanetCollab_PlayerTapFloorActionComplete", null);
                        _isFirstLoad = false;
                    }
                }
            }

            // The T key is read through Input directly, not PlanetInputProxy.
            if (Input.GetKeyDown(KeyCode.T))
            {
                _keyboardTState = !_keyboardTState;
                if(_keyboardTState)
                {
                    OpenEmoteView();
                }
                else
                {
                    ClostEmoteView();
                }
            }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            
            // Exit mirrors Enter: listener off, the three flags off, player control off, and the
            // busy indicator shown.
            InitContextWheelEventListener(false);
            
            // invoke on playMode system to disable select on click
            _externalEventNotifier.NotifyEvent("PlanetCollab_SetSelectOnClick", false);
            _externalEventNotifier.NotifyEvent("PlanetCollab_SetEnableHighlight", false);
            _externalEventNotifier.NotifyEvent("PlanetCollab_SetAutoDisable", false) ;
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", false) ;
            
            TriggerLocalPlayerBusyIndicatorEvent(1, true) ;
        }

        private void InitContextWheelEventListener(bool isAdd)
        {
            // Removing first means repeated calls with true never stack the handler, and a call
            // with false only removes it.
            _contextWheelEventNotifier.OnEventNotified -= OnContextWheelEventNotified;
            if (isAdd)
            {
                _contextWheelEventNotifier.OnEventNotified += OnContextWheelEventNotified;
            }
        }

        /// <summary>
        /// Reads the player from the local blackboard, then the camera and texture from the
        /// external one; the first missing entry returns false, and only the player failure is
        /// logged. Values are cast with as, so an entry of another type becomes null rather than a
        /// failure.
        /// </summary>
        private bool CollectionInfo() 
        {
            // get planet player controller
            if(!_localDataBlackBoard.TryGetData("PlanetCollab_LocalPlayerController", out object playerController_data)) 
            {
                Debug.LogError("<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get player reference: Fail</color>");
                return false;
            }

            // get planet scene cam
            if(!_externalDataBlackboard.TryGetData("PlanetCollab_SceneCamera", out object camera_data)) 
            {
                return false;
            }

            if(!_externalDataBlackboard.TryGetData("PlanetCollab_CameraDownScaleRenderTexture", out object downScaleRT_data)) 
            {
                return false;
            }
            
            _playerReference = playerController_data as PlanetPlayerController;
            _planetSceneCam = camera_data as Camera;
            _downScaleRenderTexture = downScaleRT_data as RenderTexture;
            
            // Tap tutorial state is read only once all three lookups have passed.
            TapIndicatorInit();

            return true;
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            switch(eventName)
            {
                case "PlanetCollab_CurrentPlayMode":
                    // Unboxing cast; data that is not this enum throws.
                    _currentGameMode = (PlanetPlayStateGameMode)eventData;
                    break;

                // case when changing from setting view or feedback view back to here
                case "CameraFSMEvent_OnCameraTransitionFinish":
                    // Each finished camera transition seen while this state listens turns player
                    // control back on.
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", true) ;
                    break;
                case "FN_ClientEvent_OnStopClient":
                    // When the client stops, the connection entry is checked again and the popup
                    // shows if it is gone.
                    ValidateFishNetConnectionState();
                    break;

                case "PlanetCollab_OnEmoteViewVisibilityChanged":
                    // Only a boxed true sets the flag; null or any other value clears it.
                    _keyboardTState = eventData is true;
                    break;
            }
        }

        private void OnContextWheelEventNotified(string eventName, object eventData)
        {
            if(eventName == "ContextWheelEvent_OnContextWheelSpawned")
            {
                // Direct cast; the event data must be a GenericContextWheel or this throws.
                Custom.ContextWheel.GenericContextWheel currentContextWheel = (Custom.ContextWheel.GenericContextWheel)eventData;
                // The wheel is visible only while within 20 units of the local player.
                currentContextWheel.SetVisibleCenterTarget(_playerReference.transform);
                currentContextWheel.visibleDistance = 20f;
                currentContextWheel.isVisiableWithinDistance = true;
            }
        }

        private Vector2 ConvertScreenToRTSpace(Vector2 screenPos, RenderTexture rt)
        {
            // Multiplying by 1f makes the division floating point; integer division would round
            // the scale down to 0 for any texture smaller than the screen.
            float scaleX = rt.width * 1f / Screen.width;
            float scaleY = rt.height * 1f / Screen.height;

            return new Vector2(screenPos.x * scaleX, screenPos.y * scaleY);
        }

        private void SetPlanetSurfaceBuildMarkObject(RaycastHit hit)
        {
            Vector3 co = hit.point;
            Vector3 normal = hit.normal;
            _currentPlanetSurfaceBuildMarkObject = Object.Instantiate(planetSurfaceBuildMarkObject);

            _currentPlanetSurfaceBuildMarkObject.transform.position = co;
            // FromToRotation turns the marker's current up onto the surface normal, and
            // multiplying it in front keeps the prefab's own rotation about that axis.
            _currentPlanetSurfaceBuildMarkObject.transform.rotation = Quaternion.FromToRotation(_currentPlanetSurfaceBuildMarkObject.transform.up, normal) * _currentPlanetSurfaceBuildMarkObject.transform.rotation;

            // invoke show mode
            _externalEventNotifier.NotifyEvent("PlanetCollab_AudioEvent_ContextWheelShow", _currentPlanetSurfaceBuildMarkObject.transform);
        }

        private void TriggerLocalPlayerBusyIndicatorEvent(int emoteIndex, bool isShow)
        {
            // Without a local client id the call logs and sends nothing.
            if(!_externalDataBlackboard.TryGetData("PlanetCollab_LocalFishNetClientId", out object localUserId_obj))
            {
                Debug.LogError("[PlanetGameState_Play]: local player user Id not found...");
                return ;
            }
         
            
            // Get local player(client) and openEmote
            InSceneBusyIndicatorInfo localPlayerBusyIndicatorInfo = new InSceneBusyIndicatorInfo()
            {
                networkId = (int)localUserId_obj,
                emoteIndex = emoteIndex,
                isAutoClose = 0,
                isShowOrHide = isShow ? 1 : 0,
            };
            // Sends a tuple of the shared-data key and a container holding the info as JSON;
            // isAutoClose is 0 and the show flag is sent as 1 or 0.
            _externalEventNotifier.NotifyEvent("PlanetCollab_TryUpdateLocalPlayerSharedData", ("PlanetCollab_LocalClientNetworkState", new CustomDataContainer()
            {
                jsonData = JsonConvert.SerializeObject(localPlayerBusyIndicatorInfo)
            }));
        }


        /// <summary>
        /// Check is fishnet connection still active, exit planet collab if ddisconnected
        /// </summary>
        private void ValidateFishNetConnectionState()
        {
            // Only the presence of the entry is checked; its value is discarded.
            if(_externalDataBlackboard.TryGetData("PlanetCollab_LocalClientNetworkConnection", out _)){
                return;
            }

            Debug.LogError("[PlanetGameState_Play]: unalble to find FishNet connection status, start to auto exit planet collab module...");
            // The popup is chosen by the string key in CustomStringData.
            _uiEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData(){CustomStringData = "PlanetCollab_DisconnectedPopup"});
        }

        private void OpenEmoteView()
        {
            GameEventMessage.SendEvent("ShowEmoteView");
        }
        
        private void ClostEmoteView()
        {
            // Closing emotes means showing the play view again.
            GameEventMessage.SendEvent("ShowPlayView");
        }
        private void TapIndicatorInit()
        {
            // Without a user id the flag keeps its earlier value.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out object me_userId_obj)) return;

            int me_userId = (int)me_userId_obj;
            // The key is made per user, so user 7 gives PlanetCollab_Tutorial_IsFirstTimeTap7, and
            // the flag is true only when that key is absent.
            string savedKey = $"PlanetCollab_Tutorial_IsFirstTimeTap{me_userId}";
            _isFirstLoad = PlayerPrefs.HasKey(savedKey) ? false : true;
        }
    }
}
