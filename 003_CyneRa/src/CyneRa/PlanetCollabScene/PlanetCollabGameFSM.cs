/*
 * Runs a planet collaboration game as a queue-based state machine whose states are looked up by
 * name, such as Init, Play, AddDesign, AddComment, AddReaction, DesignInspect, DesignTour and
 * Exiting. The FSM enters Init when the PlanetCollab_OnInit service event arrives. It relays
 * external change-state events to its local notifier as OnTryChangeState or OnChangePreviousState.
 * Each state listens to its external notifier from its base Enter until its Exit, and asks for a
 * switch by notifying PlanetCollab_OnChangeGameState with the target state name. Every frame the
 * FSM also reads the login and connection flags from the global blackboard and raises a disconnect
 * popup once.
 */
using UnityEngine;
using System;
using NodeCanvas.Framework;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// Keeps inspector copies of the current and previous PlanetGameState, refreshed after each
    /// ChangeState and ChangePreviousState call.
    /// </summary>
    public class PlanetCollabGameFSM : Custom.Tool.CustomStateQueueGeneric
    {
        /// <summary>
        /// Receives only the disconnect popup request; state transitions go through the local
        /// notifier instead.
        /// </summary>
        [Header("PlanetCollab - Components")]
        [SerializeField]
        private EventNotifier _uiEventNotifier;

        /// <summary>
        /// The current state's name is sent with OnChangePreviousState, so this field must stay in
        /// step with CurrentState, which the two overrides below keep.
        /// </summary>
        [Header("PlanetCollab - Runtime")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private PlanetGameState _currentGameState;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private PlanetGameState _previousGameState;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private GlobalBlackboard _globalBlackboard;

        /// <summary>
        /// Set to true on the first failed check and never reset in this class, so the popup is
        /// raised at most once per FSM lifetime.
        /// </summary>
        private bool _hasDisconnected;

        private void Start()
        {
            // On failure the method returns before listeners are attached and before the
            // blackboard lookup, so no init event reaches the FSM.
            if (!InitStates())
            {
                Debug.Log("<color=blue>[PlanetCollabGameFSM]</color> <color=red>InitStates: Fail</color>");
                return;
            }
            Debug.Log("<color=blue>[PlanetCollabGameFSM]</color> <color=green>InitStates: Success</color>");

            InitListeners(true);

            // Looked up after listeners are attached; ValidateStatus reads it from the first
            // Update on.
            _globalBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        protected override void Update()
        {
            base.Update();

            ValidateStatus();
        }

        private void OnDestroy()
        {
            // Detaches the static service listener added in Start so the service keeps no handler
            // for this destroyed object.
            InitListeners(false);

            CleanUpBlackBoard();
        }

        protected override void InitListeners(bool isAdd)
        {
            base.InitListeners(isAdd);

            // Removing first and re-adding only when isAdd is true keeps a single registration
            // even if called twice with true; false simply unsubscribes.
            PlanetCollabEventService.RemoveListener("PlanetCollab_OnInit", OnInitPlanetCollabFSM);

            if (isAdd)
            {
                PlanetCollabEventService.AddListener("PlanetCollab_OnInit", OnInitPlanetCollabFSM, 0);
            }
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            // The payload is passed on unchanged, e.g. the CustomEventData with CustomStringData
            // "PlanetGameState_Play" that the states below send.
            if (eventName == "PlanetCollab_OnChangeGameState")
            {
                _localEventNotifier.NotifyEvent("OnTryChangeState", eventData);

                return;
            }
            
            // Packs the current state's name into CustomStringData and the original payload into
            // GenericData for the local OnChangePreviousState handler.
            if (eventName == "PlanetCollab_OnChangePreviousGameState")
            {
                _localEventNotifier.NotifyEvent("OnChangePreviousState", new CustomEventData()
                {
                    CustomStringData = _currentGameState.GetStateName,
                    GenericData = eventData
                });
                
                return;
            }
        }

        private void OnInitPlanetCollabFSM(CustomEventData eventData)
        {
            // A null payload is ignored; otherwise Init is entered with no exit data and the
            // payload's GenericData as enter data. The dictionary indexer throws if no state is
            // registered under that key.
            if (eventData == default)
            {
                return;
            }

            ChangeState(_runtimeStateDictionary["PlanetGameState_Init"], default, eventData.GenericData);
        }

        private void ValidateStatus()
        {
            if (_hasDisconnected)
            {
                return;
            }
            
            // Either flag false, e.g. logged in but offline, sets the latch and shows the popup
            // named PlanetCollab_DisconnectedPopup.
            var isLoggedIn = _globalBlackboard.GetVariableValue<bool>("ME_IsLoggedIn");
            var isConnectedToInternet = _globalBlackboard.GetVariableValue<bool>("ME_IsConnectedToInternet");
            
            if (!isLoggedIn || !isConnectedToInternet)
            {
                _hasDisconnected = true;
                
                _uiEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData()
                {
                    CustomStringData = "PlanetCollab_DisconnectedPopup"
                });
            }
        }

        /// <summary>
        /// Reads CurrentState after the base switch. With isParentNotChange the previous copy is
        /// taken from newState's parent, otherwise from the new current state's parent. The as
        /// casts leave a copy null when the state is not a PlanetGameState.
        /// </summary>
        public override void ChangeState(Custom.Tool.CustomEventStateGeneric newState, object exitData, object enterData, bool isParentNotChange = false)
        {
            base.ChangeState(newState, exitData, enterData, isParentNotChange);

            if (isParentNotChange)
            {
                _previousGameState = newState.ParentState as PlanetGameState;
            }
            else
            {
                _previousGameState = CurrentState.ParentState as PlanetGameState;
            }
            _currentGameState = CurrentState as PlanetGameState;
        }

        /// <summary>
        /// Same refresh after returning to the previous state, always taking the restored current
        /// state's parent.
        /// </summary>
        protected override void ChangePreviousState(object exitData)
        {
            base.ChangePreviousState(exitData);

            _previousGameState = CurrentState.ParentState as PlanetGameState;
            _currentGameState = CurrentState as PlanetGameState;
        }
    }

    /// <summary>
    /// Base for every game state here: binds the external notifier subscription to Enter and Exit
    /// and gives subclasses one hook, OnExternalEventNotified, which does nothing by default.
    /// </summary>
    public class PlanetGameState : Custom.Tool.CustomEventStateGeneric
    {
        public const string StateName = "PlanetGameState";

        [Header("Base Components")]
        [Tooltip("Use PlanetCollabEventNotifier in general unless there are othere specific need.")]
        [SerializeField]
        protected EventNotifier _externalEventNotifier;

        /// <summary>
        /// Subclasses hide StateName with new const and override this property, so even a base
        /// reference reports the subclass's own name.
        /// </summary>
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            InitExternalEventListener(true);
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            InitExternalEventListener(false);
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps at most one handler from this method, even if
        /// Enter runs twice without Exit.
        /// </summary>
        protected void InitExternalEventListener(bool isAdd)
        {
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;

            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }

        protected virtual void OnExternalEventNotified(string eventName, object eventData)
        {
        }
    }

    /// <summary>
    /// Entered with the PlanetDesignObject being commented on. It feeds the comment view and
    /// returns to Play if that design leaves the scene.
    /// </summary>
    public class PlanetGameState_AddComment : PlanetGameState
    {
        public new const string StateName = "PlanetGameState_AddComment";

        [SerializeField]
        private DataBlackboard _externalDataBlackBoard;

        private ActionDrivenObject.PlanetDesignObject _tempPlanetDesignObject;

        public override string GetStateName => StateName;

        /// <summary>
        /// Only a null payload fails. A non-null payload of another type passes but leaves
        /// _tempPlanetDesignObject null, and the removal handler then treats any removed design as
        /// a match.
        /// </summary>
        private bool CollectionInfo(object dataObj)
        {
            if (dataObj == default)
            {
                Debug.LogError("<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get enter data object reference: Fail</color>");

                return false;
            }

            _tempPlanetDesignObject = dataObj as ActionDrivenObject.PlanetDesignObject;

            return true;
        }

        public override void Enter(object dataObj)
        {
            // On failure the base Enter is skipped, so the external listener is never attached
            // during this visit.
            if (!CollectionInfo(dataObj))
            {
                return;
            }

            base.Enter(dataObj);

            _externalEventNotifier.NotifyEvent("UpdateAddCommentViewController", new CustomEventData()
            {
                GenericData = _tempPlanetDesignObject
            });

            // The view controller gets the design before the show message is sent.
            Doozy.Engine.GameEventMessage.SendEvent("ShowAddCommentView");
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            if (eventName == "PlanetCollab_OnPlanetDesignSceneObjectRemoved")
            {
                // Only a (string, Vector3) tuple payload is considered; any other payload is
                // ignored.
                if (eventData is not (string targetUid, Vector3 atPos))
                {
                    return;
                }

                // Returns to Play when the removed uid equals the held design's planetDesignUID,
                // e.g. removing "abc" while commenting on "abc"; a null held object also leads to
                // Play.
                if (_tempPlanetDesignObject == default || _tempPlanetDesignObject.PlanetDesignInfo.planetDesignUID == targetUid)
                {
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData()
                    {
                        CustomStringData = "PlanetGameState_Play"
                    });
                }
            }
        }
    }

    /// <summary>
    /// Waits for a design choice from the gallery, then requests a spawn at the last stored mouse
    /// hit point and asks to return to Play.
    /// </summary>
    public class PlanetGameState_AddDesign : PlanetGameState
    {
        public new const string StateName = "PlanetGameState_AddDesign";

        [Header("Runtime Datas")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private string _designInfoUid;
        [SerializeField]
        private DataBlackboard _externalDataBlackboard;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private MeshRenderer _meshRendererInfo;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private PlanetPlayerControlSystem.PlanetPlayerController _playerReference;

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            // Needs the local player controller from the local blackboard; without it the camera
            // and gallery view are left unchanged.
            if (!CollectionInfo())
            {
                return;
            }

            base.Enter(dataObj);

            // Switches to a fixed orbit camera with the rotation limit locked before the gallery
            // view is shown.
            _externalEventNotifier.NotifyEvent("CameraFSMEvent_ChangeCameraExternal", new CameraSystem.CameraFSMSetting()
            {
                cameraType = CameraSystem.CameraFSMSetting.CameraChooseType.Orbit,
                isLockRotateLimit = true,
                orbitCameraSetting = new CameraSystem.OrbitCameraType(CameraSystem.OrbitCameraType.OrbitCameraChooseType.Fixed)
            });

            Doozy.Engine.GameEventMessage.SendEvent("ShowAddDesignGalleryView");
        }

        private bool CollectionInfo()
        {
            // _localDataBlackBoard comes from the base state class. The as cast means a stored
            // object of another type still succeeds but leaves _playerReference null.
            if (_localDataBlackBoard.TryGetData("PlanetCollab_LocalPlayerController", out var player))
            {
                _playerReference = player as PlanetPlayerControlSystem.PlanetPlayerController;
            }
            else
            {
                Debug.LogError("<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get player reference: Fail</color>");

                return false;
            }

            return true;
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            // The chosen uid arrives in CustomStringData. The payload is cast directly, so a
            // payload of another type throws rather than being skipped.
            if (eventName == "PlanetCollab_OnAddDesignInfoData")
            {
                var tempEventData = (CustomEventData)eventData;
                
                _designInfoUid = tempEventData.CustomStringData;

                // With no stored last mouse position nothing is spawned and the state stays in
                // AddDesign, though _designInfoUid is already set.
                if (!_externalDataBlackboard.TryGetData("PlanetCollab_AddLastMousePosition", out var atPos))
                {
                    return;
                }

                var rayHitPosition = (Vector3)atPos;

                var requestUid = System.Guid.NewGuid().ToString();
                // Copies the hit position component by component; the request uses it as is.
                var spawnWorldPos = new Vector3(rayHitPosition.x, rayHitPosition.y, rayHitPosition.z);
                
                // Fixed spawn pose: rotated 90 degrees about X and scaled to one tenth on each
                // axis.
                var spawnWorldRot = Quaternion.Euler(90f, 0f, 0f);
                var spawnWorldScale = new Vector3(0.1f, 0.1f, 0.1f);

                // planetDesignId is the string "-1" and requestId is a fresh GUID string for each
                // call.
                var spawnRequestInfo = new PlanetDesignDisplayRequest()
                {
                    initState = "PlanetDesignObject_RequestAdd",
                    requestId = requestUid,
                    planetDesignId = (-1).ToString(),
                    designInfoId = _designInfoUid,
                    targetWorldPos = spawnWorldPos,
                    targetWorldRot = spawnWorldRot,
                    targetScale = spawnWorldScale
                };
                
                // prepare and send create planet design interactable request...
                _externalEventNotifier.NotifyEvent("PlanetCollab_TrySpawnPlanetDesignObject", spawnRequestInfo);
                // Sent after the spawn request and before the change back to Play, with the raw
                // hit position as payload.
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerAddDesign", rayHitPosition);
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData()
                {
                    CustomStringData = "PlanetGameState_Play"
                });
            }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            // Clears the chosen uid so a later entry starts without the old value.
            _designInfoUid = string.Empty;
        }
    }

    /// <summary>
    /// Works like AddComment, but updates and shows the reaction view instead.
    /// </summary>
    public class PlanetGameState_AddReaction : PlanetGameState
    {
        public new const string StateName = "PlanetGameState_AddReaction";

        [SerializeField]
        private DataBlackboard _externalDataBlackBoard;

        private ActionDrivenObject.PlanetDesignObject _tempPlanetDesignObject;

        public override string GetStateName => StateName;

        private bool CollectionInfo(object dataObj)
        {
            if (dataObj == default)
            {
                Debug.LogError("<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get enter data object reference: Fail</color>");

                return false;
            }

            // An as cast: a non-null payload of another type passes with a null design object.
            _tempPlanetDesignObject = dataObj as ActionDrivenObject.PlanetDesignObject;

            return true;
        }

        public override void Enter(object dataObj)
        {
            if (!CollectionInfo(dataObj))
            {
                return;
            }

            base.Enter(dataObj);

            _externalEventNotifier.NotifyEvent("UpdateAddReactionViewController", new CustomEventData()
            {
                GenericData = _tempPlanetDesignObject
            });

            Doozy.Engine.GameEventMessage.SendEvent("ShowAddReactionView");
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            if (eventName == "PlanetCollab_OnPlanetDesignSceneObjectRemoved")
            {
                if (eventData is not (string targetUid, Vector3 atPos))
                {
                    return;
                }

                // Same rule as AddComment: a matching uid or a null held object sends the state
                // back to Play.
                if (_tempPlanetDesignObject == default || _tempPlanetDesignObject.PlanetDesignInfo.planetDesignUID == targetUid)
                {
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData()
                    {
                        CustomStringData = "PlanetGameState_Play"
                    });
                }
            }
        }
    }

    /// <summary>
    /// Loads scale and focus settings from the external blackboard on entry and sends layer-mask
    /// tuples around camera transitions.
    /// </summary>
    public class PlanetGameState_DesignInspect : PlanetGameState
    {
        public new const string StateName = "PlanetGameState_DesignInspect";

        [Header("Runtime Datas")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private ActionDrivenObject.PlanetDesignObject _tempPlanetDesignObject;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private SkinnedMeshRenderer _referenceObjectRenderer;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private float _designNormalizeScale;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private float _designMinScale;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private float _designMaxScale;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private float _standardScale;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private float _designFocusDistance;
        
        [SerializeField]
        private DataBlackboard _externalDataBlackBoard;

        public override string GetStateName => StateName;

        /// <summary>
        /// All six entries must exist and are checked in order. The first missing one logs and
        /// fails before any field is written, so earlier values stay in place. The casts run only
        /// after every lookup succeeds and throw unless the values are boxed floats and a
        /// SkinnedMeshRenderer.
        /// </summary>
        private bool CollectionInfo(object dataObj)
        {
            if (dataObj == default)
            {
                Debug.LogError("<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get enter data object reference: Fail</color>");

                return false;
            }

            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignNormalizeScale", out var normalizeScale))
            {
                Debug.LogError("[PlanetGameState_DesignInspect]: unable to get the design normalize scale value...");
                return false;
            }

            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignMinScale", out var minScale))
            {
                Debug.LogError("[PlanetGameState_DesignInspect]: unable to get the design min scale value...");
                return false;
            }

            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignMaxScale", out var maxScale))
            {
                Debug.LogError("[PlanetGameState_DesignInspect]: unable to get the design max scale value...");
                return false;
            }

            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignStandardScale", out var standardScale))
            {
                Debug.LogError("[PlanetGameState_DesignInspect]: unable to get the design standard scale value...");
                return false;
            }

            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_DesignFocusDistance", out var focusDistance))
            {
                Debug.LogError("[PlanetGameState_DesignInspect]: unable to get the design focus distance value...");
                return false;
            }

            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_ScaleReferenceObjectRenderer", out var scaleReferenceObjectRenderer))
            {
                Debug.LogError("[PlanetGameState_DesignInspect]: unable to get the scale reference object renderer value...");
                return false;
            }
            
            _designNormalizeScale = (float)normalizeScale;
            _designMinScale = (float)minScale;
            _designMaxScale = (float)maxScale;
            _standardScale = (float)standardScale;
            _designFocusDistance = (float)focusDistance;
            _referenceObjectRenderer = (SkinnedMeshRenderer)scaleReferenceObjectRenderer;
            // An as cast: a non-design payload passes with a null object, which makes the removal
            // handler match any uid.
            _tempPlanetDesignObject = dataObj as ActionDrivenObject.PlanetDesignObject;

            return true;
        }

        public override void Enter(object dataObj)
        {
            // A failed lookup skips the base Enter, so neither the listener nor the inspection
            // view is set up.
            if (!CollectionInfo(dataObj))
            {
                return;
            }

            base.Enter(dataObj);

            Doozy.Engine.GameEventMessage.SendEvent("ShowDesignInspectionView");
        }

        public override void Exit(object dataObj)
        {
            // Sends the (default LayerMask, false) tuple before the base Exit removes the external
            // listener.
            _externalEventNotifier.NotifyEvent("CameraFSMEvent_SetLayerMask", (default(LayerMask), false));

            base.Exit(dataObj);
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            if (eventName == "PlanetCollab_OnPlanetDesignSceneObjectRemoved")
            {
                if (eventData is not (string targetUid, Vector3 atPos))
                {
                    return;
                }

                // A matching uid or a null held object sends the state back to Play, as in the
                // comment and reaction states.
                if (_tempPlanetDesignObject == default || _tempPlanetDesignObject.PlanetDesignInfo.planetDesignUID == targetUid)
                {
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData()
                    {
                        CustomStringData = "PlanetGameState_Play"
                    });
                }
            }
            else if (eventName == "CameraFSMEvent_OnCameraTransitionFinish")
            {
                // Each finished camera transition during inspection sends the same tuple with
                // true; Exit later sends it with false.
                _externalEventNotifier.NotifyEvent("CameraFSMEvent_SetLayerMask", (default(LayerMask), true));

                return;
            }
        }
    }

    /// <summary>
    /// Sets a fixed orbit camera without the rotation-limit lock used in AddDesign, and maps keys
    /// to tour navigation.
    /// </summary>
    public class PlanetGameState_DesignTour : PlanetGameState
    {
        public new const string StateName = "PlanetGameState_DesignTour";

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            _externalEventNotifier.NotifyEvent("CameraFSMEvent_ChangeCameraExternal", new CameraSystem.CameraFSMSetting()
            {
                cameraType = CameraSystem.CameraFSMSetting.CameraChooseType.Orbit,
                orbitCameraSetting = new CameraSystem.OrbitCameraType(CameraSystem.OrbitCameraType.OrbitCameraChooseType.Fixed)
            });

            // Message broadcast all elements of the page system to update their data
            Doozy.Engine.GameEventMessage.SendEvent("ShowTourModeView");
        }

        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            // GetKeyDown fires once per press. Both checks run, so pressing A and D in the same
            // frame sends both navigation events.
            if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_LeftNavigation", null);
            }

            if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_Planet_TourMode_RightNavigation", null);
            }
        }
    }

    /// <summary>
    /// Tears down the collaboration module on entry by clearing shared data and asking the
    /// submodule service to dispose its loader.
    /// </summary>
    public class PlanetGameState_Exiting : PlanetGameState
    {
        public new const string StateName = "PlanetGameState_Exiting";

        [Header("External Components")]
        [Tooltip("Refer to the PlanetCollabDataBlackBoard")]
        [SerializeField]
        protected DataBlackboard _externalDataBlackBoard;

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            // The blackboard and notifier are cleared first; the dispose request naming
            // PlanetCollabModuleLoader with a null second argument is triggered afterwards.
            _externalDataBlackBoard.RemoveAll();
            _externalEventNotifier.CleanUpEvents();
            
            var module = new Common.SubModuleConfigs("PlanetCollabModuleLoader", null);
            Utilities.ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(module));
        }
    }
}
