/*
 * Moves the camera from its current pose toward the pose the next camera mode starts from, then
 * hands off. Enter reads the CameraFSMSetting, puts its target on the blackboard and picks the
 * next state, goal offset and goal rotation. Execute closes part of the remaining gap each frame
 * until the camera is close enough or 1.5 seconds have passed. SetValueToNextState then stores the
 * final pose and zoom distance for the next state, requests the change with the same setting and
 * raises the finish event, which CameraFSM forwards outside.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    public class CameraTransitionState : CameraBaseState
    {
        public const string StateName = "CameraTransitionState";
        public override string GetStateName { get { return StateName; } }

        private Vector3 _targetCameraPositionOffset = Vector3.zero;
        private Quaternion _targetCameraRotate = Quaternion.identity;
        private CameraFSMSetting _nextStateSetting;
        private string _nextStateName;
        private float _transitionTimer;
        /// <summary>
        /// The finish thresholds are 0.01 units and 1 degree; _maxTransitionTime ends the
        /// transition after 1.5 seconds even if they are not met.
        /// </summary>
        private float _distanceLimit = 0.01f;
        private float _angleLimit = 1f;
        private float _maxTransitionTime = 1.5f;
        private float _transitionTimeScale = 1.5f;

        #region Method
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            _transitionTimer = 0f;
            // Anything that is not a CameraFSMSetting gives null here.
            _nextStateSetting = dataObj as CameraFSMSetting;

            if (_nextStateSetting == null)
            {
                Debug.LogError("Invalid CameraFSMSetting passed to CameraTransitionState.");
                return;
            }
            Transform target = _nextStateSetting.targetTransform;

            // The next state reads the target from this key; CameraTopDownState.Enter does.
            _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_TARGET, target);

            switch (_nextStateSetting.cameraType)
            {
                default:
                    // Another camera (the external one of a design being modified) takes over: this
                    // machine idles.
                    _nextStateName = CameraIdleState.StateName;
                    break;
                case CameraFSMSetting.CameraChooseType.OrbitalFollow:

                    // Of followDistance, y is used as height above the target and z as the
                    // distance back along the goal rotation's forward.
                    _targetCameraPositionOffset = _nextStateSetting.orbitCameraSetting.orbitCameraChooseSetting.followDistance;
                    if (_nextStateSetting.isKeepPreviousAngle)
                    {
                        // Identity also acts as a marker: SetValueToNextState stores the camera's
                        // actual rotation instead when the goal rotation is identity.
                        _targetCameraRotate = _mainCamera.transform.localRotation;
                    }
                    else
                    {
                        _targetCameraRotate = Quaternion.identity;
                    }
                    _nextStateName = CameraOrbitFollowState.StateName;
                    _distanceLimit = 0.01f;
                    _angleLimit = 1f;
                    break;

                case CameraFSMSetting.CameraChooseType.TopDown:
                    _nextStateName = CameraTopDownState.StateName;
                    // The goal comes from the offset and rotation CameraTopDownState.Start put on
                    // the blackboard.
                    if (_localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERAFSM_TOPDOWN_ROTATE, out object topDownRotateObj))
                    {
                        // Keeping the angle skips the animation: the pose is stored, the change is
                        // requested and the finish event is raised from inside Enter.
                        if (_nextStateSetting.isKeepPreviousAngle)
                        {
                            _targetCameraRotate = _mainCamera.transform.localRotation;
                            SetValueToNextState();
                            _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ON_CAMERA_TRANSITION_FINISH, (target, _nextStateSetting.cameraType));
                            break;
                        }
                        _targetCameraRotate = (Quaternion)topDownRotateObj;

                        if (_localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERAFSM_TOPDOWN_POSITIONOFFSET, out object offSetObj))
                        {
                            _targetCameraPositionOffset = (Vector3)offSetObj;
                        }
                    }
                    break;
            }
        }

        public override void Execute(object dataObj)
        {
            _transitionTimer += Time.deltaTime;

            Transform target = _nextStateSetting.targetTransform;
            // A missing target ends the transition at once, with a null target in the finish
            // event.
            if (target == null)
            {
                SetValueToNextState();
                _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ON_CAMERA_TRANSITION_FINISH, (target, _nextStateSetting.cameraType));
                return;
            }

            Vector3 worldUp = Vector3.up;
            Vector3 cameraForward = _targetCameraRotate * Vector3.forward;

            // With the top-down offset (0, 15, 0) the horizontal part is zero and its normalized
            // direction is zero, so the goal is the target plus 15 up. With an orbital offset of
            // (0, 2, 5) and identity rotation, the goal is the target plus (0, 2, −5) before
            // obstacle adjustment.
            Vector3 offsetVerticalOffset = _targetCameraPositionOffset.y * worldUp;
            Vector3 offsetHorizontalOffset = -cameraForward * _targetCameraPositionOffset.z;

            Vector3 cameraOverallOffset = target.position + offsetVerticalOffset;
            Vector3 overallOffsetDir = offsetHorizontalOffset.normalized;
            // The helper returns a distance along the back direction, possibly shorter than the
            // offset so that the goal stays clear of obstacles.
            float overallOffsetDistance = CameraFSMHelper.GetObstacleAdjustedPosition(cameraOverallOffset, overallOffsetDir, offsetHorizontalOffset.magnitude, _minDistanceFromObstacles, _collisionRadius, _mask, target);
            Vector3 pos = cameraOverallOffset + overallOffsetDir * overallOffsetDistance;

            // Each frame closes a fraction deltaTime × speed × 1.5 of the remaining gap; e.g. a
            // speed of 2 at 60 fps closes 5% per frame, so the approach slows as it nears the
            // goal.
            _mainCamera.transform.localPosition = Vector3.Lerp(_mainCamera.transform.localPosition, pos, Time.deltaTime * _cameraTransitionSpeed * _transitionTimeScale);
            _mainCamera.transform.localRotation = Quaternion.Slerp(_mainCamera.transform.localRotation, _targetCameraRotate, Time.deltaTime * _cameraTransitionSpeed * _transitionTimeScale);

            float distanceToTarget = Vector3.Distance(_mainCamera.transform.localPosition, pos);
            float angleDiff = Quaternion.Angle(_mainCamera.transform.localRotation, _targetCameraRotate);

            if ((distanceToTarget < _distanceLimit && angleDiff < _angleLimit) || _transitionTimer >= _maxTransitionTime)
            {
                SetValueToNextState();
                _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ON_CAMERA_TRANSITION_FINISH, (target, _nextStateSetting.cameraType));
            }
        }

        private void SetValueToNextState()
        {
            _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_FINALPOSITION, _mainCamera.transform.localPosition);
            // An identity goal rotation is stored as the camera's actual rotation, so the next
            // state gets the angle the camera really has.
            _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_FINALROTATION, _targetCameraRotate == Quaternion.identity ? _mainCamera.transform.localRotation : _targetCameraRotate);

            if (_nextStateSetting.targetTransform != null)
            {
                Vector3 pivot = _nextStateSetting.targetTransform.position;

                if (_nextStateSetting.cameraType == CameraFSMSetting.CameraChooseType.OrbitalFollow)
                {
                    // For orbital follow the zoom is measured from the pivot raised by
                    // followDistance.y; for top-down it is measured from the target position
                    // itself.
                    float verticalOffset = _nextStateSetting.orbitCameraSetting.orbitCameraChooseSetting.followDistance.y;
                    Vector3 pivotWorld = pivot + Vector3.up * verticalOffset;
                    float currentDistance = Vector3.Distance(_mainCamera.transform.localPosition, pivotWorld);
                    _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_ZOOMDISTANCE, currentDistance);
                }
                else if (_nextStateSetting.cameraType == CameraFSMSetting.CameraChooseType.TopDown)
                {
                    Vector3 pivotWorld = pivot;
                    float currentDistance = Vector3.Distance(_mainCamera.transform.localPosition, pivotWorld);
                    _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_ZOOMDISTANCE, currentDistance);
                }
            }

            // The same setting goes along with the request, since CameraTopDownState.Enter
            // requires a CameraFSMSetting.
            _localEventNotifier.NotifyEvent(CameraFSMHelper.FSM_EVENT_ONCHANGESTATE,
                new CustomEventData() { CustomStringData = _nextStateName, GenericData = _nextStateSetting });
        }


        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
        }

        #endregion
    }
}
