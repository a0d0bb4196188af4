/*
 * Runs the camera state machine. On Awake it builds its states, subscribes to events and asks for
 * the idle state. Every LateUpdate it runs the current state's Execute, and Update does no work.
 * External events (init, dispose, change camera, sensitivity, layer mask) become local
 * state-change requests or blackboard writes, so states read shared values such as sensitivity
 * from the blackboard rather than from this class. Each ChangeState caches the current state, and
 * the layer-mask handler edits that cached state's mask directly; a transition-finished event
 * raised locally by a state is sent on again through the external notifier.
 */
using Custom.PriorityEventService;
using Custom.Tool;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    public class CameraFSM : CustomStateQueueGeneric
    {
        /// <summary>
        /// Default look sensitivity, written to the blackboard on init; the sensitivity event later
        /// writes a new value with equal x and y under the same key.
        /// </summary>
        protected Vector2 _globalSensitivity = new Vector2(0.05f, 0.05f);
        [SerializeField] private Camera _mainCamera;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private CameraBaseState _currentCameraState;

        /// <summary>
        /// The mask the current state had before a zero-layer enable; the flag below keeps a second
        /// enable from saving the already-zeroed mask over it.
        /// </summary>
        protected LayerMask _savedLayerMask;
        protected bool _hasLayerMaskOverride = false;

        protected virtual void Awake()
        {
            // If the states cannot be built, no listeners are registered and no initial state is
            // requested.
            if (!InitStates())
            {
                Debug.LogError("InitCameraStates failed");
                return;
            }

            InitListeners(true);
            _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ONCHANGESTATE, CameraIdleState.StateName);
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribes before clearing the blackboard that the states share.
            InitListeners(false);
            CleanUpBlackBoard();
        }

        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            switch (eventName)
            {
                case CameraFSMHelper.FSM_EXTERNAL_EVENT_CHANGECAMERA:
                    OnChangeCamera((CameraFSMSetting)eventData);
                    break;

                case CameraFSMHelper.FSM_EXTERNAL_EVENT_INIT:
                    // Init always passes null, so OnInitCameraSystem builds a fresh event data
                    // object whose only payload is the idle state name.
                    OnInitCameraSystem(null);
                    break;

                case CameraFSMHelper.FSM_EXTERNAL_EVENT_DISPOSE:
                    OnDisposeCameraSystem();
                    break;

                case CameraFSMHelper.FSM_EXTERNAL_EVENT_SENSITIVITY:
                    // The payload must be a boxed float; the helper clamps it before it is stored.
                    ChangeCameraSensitivity(eventName, (float)eventData);
                    break;

                case CameraFSMHelper.CAMERA_EVENT_SETLAYERMASK:
                    if (eventData is not (LayerMask layer, bool enable))
                    {
                        Debug.LogError($"{CameraFSMHelper.CAMERA_EVENT_SETLAYERMASK} fail to receive data");
                        break;
                    }
                    // A zero layer acts as a switch: enabling saves the current mask once and sets
                    // it to 0, and disabling puts the saved mask back. Any other value adds or
                    // removes those bits, e.g. mask 0b0110 with layer 0b0100 and enable false
                    // gives 0b0010. Bits changed while the zero override is on are replaced when
                    // the saved mask is restored.
                    if (layer == 0)
                    {
                        if (enable)
                        {
                            if (!_hasLayerMaskOverride)
                            {
                                _savedLayerMask = _currentCameraState.Layermask;
                                _hasLayerMaskOverride = true;
                            }

                            _currentCameraState.Layermask = 0;
                        }
                        else
                        {
                            if (_hasLayerMaskOverride)
                            {
                                _currentCameraState.Layermask = _savedLayerMask;
                                _hasLayerMaskOverride = false;
                            }
                        }
                    }
                    else
                    {
                        if (enable)
                        {
                            _currentCameraState.Layermask |= layer;
                        }
                        else
                        {
                            _currentCameraState.Layermask &= ~layer;
                        }
                    }
                    break;

            }
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);

            if (eventName == CameraFSMHelper.FSM_EVENT_ON_CAMERA_TRANSITION_FINISH)
            {
                // Expects the (Transform, CameraChooseType) tuple that CameraTransitionState
                // raises when it hands off; anything else is logged and not forwarded.
                if (eventData is not System.ValueTuple<Transform, CameraFSMSetting.CameraChooseType> transitionData)
                {
                    Debug.LogError($"{CameraFSMHelper.FSM_EVENT_ON_CAMERA_TRANSITION_FINISH} has null data");
                    return;
                }

                _externalEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ON_CAMERA_TRANSITION_FINISH, (transitionData.Item1, transitionData.Item2));
            }
        }

        #region OnExternalEventNotified
        protected virtual void OnInitCameraSystem(CustomEventData eventData)
        {
            // Whatever object is passed, its string data is set to the idle state name, and
            // sensitivity is stored before the state change is requested.
            if (eventData == null) eventData = new CustomEventData();
            eventData.CustomStringData = CameraIdleState.StateName;

            _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_SENSITIVITY, _globalSensitivity);
            _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ONCHANGESTATE, eventData);
        }

        protected virtual void OnDisposeCameraSystem()
        {
            _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ONCHANGESTATE, CameraIdleState.StateName);
        }

        protected virtual void OnChangeCamera(CameraFSMSetting eventData)
        {
            // Null settings are ignored; otherwise the machine moves to the transition state, with
            // the settings carried as GenericData.
            if (eventData == null) return;

            _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ONCHANGESTATE,
                new CustomEventData() { CustomStringData = CameraTransitionState.StateName, GenericData = eventData });
        }
        protected virtual void ChangeCameraSensitivity(string eventName, float value)
        {
            value = CameraFSMHelper.AdjustCameraSensitivityRange(value);
            // The clamped value goes into both axes, so horizontal and vertical sensitivity stay
            // equal after this event.
            _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_SENSITIVITY, new Vector2(value, value));
        }
        #endregion

        public override void ChangeState(CustomEventStateGeneric nextState, object exitData, object enterData, bool isParentNotChange = false)
        {
            // The caller's isParentNotChange is not forwarded; the base always gets false. The
            // cached state is null when the new state is not a CameraBaseState, and LateUpdate
            // then skips it.
            base.ChangeState(nextState, exitData, enterData, false);
            _currentCameraState = CurrentState as CameraBaseState;
        }

        /// <summary>
        /// Left empty so the base per-frame logic does not run; states are driven from LateUpdate
        /// instead.
        /// </summary>
        protected override void Update()
        {
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the state places the camera after objects have
        /// moved that frame.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (_currentCameraState != null)
            {
                _currentCameraState.Execute(null);
            }
        }
    }
}
