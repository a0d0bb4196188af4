/*
 * Orbit camera state that circles a follow target at a zoomable distance, shortened when geometry
 * is in the way. Enter reads the target and optional zoom distance from the shared blackboard and
 * the rest from the passed CameraFSMSetting, then seeds yaw and pitch from the camera's current
 * orientation. Each Execute refreshes sensitivity from the blackboard, applies touch or mouse
 * rotation and zoom while input is enabled and the rotate limit is unlocked, and then repositions
 * the camera. Events toggle camera input between frames, and Exit turns input off and clears the
 * lock.
 */
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.InputSystem;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    using UnityEngine;

    public class CameraOrbitFollowState : CameraBaseState
    {
        public const string StateName = "CameraOrbitFollowState";
        public const string Color = "_Color";

        [SerializeField] private CameraOrbitFollowStateSettingProfile _orbitSettingProfile;
        [SerializeField] private bool _invertLook = true;
        /// <summary>
        /// Passed to the obstacle helper together with the follow target.
        /// </summary>
        private readonly string[] _ignoredTags = { "Player" };
        /// <summary>
        /// Yaw in degrees, kept in -180..180 by AddControlYawInput.
        /// </summary>
        private float _currentXAngle;
        /// <summary>
        /// Pitch in degrees; positive tilts the camera to look down, matching Unity's Euler X.
        /// </summary>
        private float _currentYAngle;
        private CameraOrbitFollowStateSettingProfile _currentSettingProfile;

        /// <summary>
        /// Distance the player asked for through zoom, clamped to the profile's min and max.
        /// </summary>
        private float _desiredFollowDistanceZ;
        /// <summary>
        /// Smoothed distance actually used; it eases toward the collision-safe distance each frame.
        /// </summary>
        private float _collisionFollowDistanceZ;
        /// <summary>
        /// Bit mask cleared from _mask for the non-third-person collision queries.
        /// </summary>
        private readonly int _designLayer = 128;
        private bool _isLockLimit;
        private OrbitCameraType.OrbitCameraChooseType _cameraType;
        /// <summary>
        /// Set when Enter takes a zoom distance from the blackboard; it makes the next transform
        /// update skip re-aiming once.
        /// </summary>
        private bool _justEnteredFromTransition;
        public override string GetStateName => StateName;

        void Start()
        {
            // Publishes the profile's follow offset so other blackboard readers can find it.
            if (_localDataBlackBoard != null)
                _localDataBlackBoard.TryAddData("CameraFSM_OrbitFollowOffset", _orbitSettingProfile.followDistance);
        }

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            CameraFSMSetting cameraFSMSetting = dataObj as CameraFSMSetting;
            if (_localDataBlackBoard.TryGetData("CameraFSM_TargetTransform", out var targetTransform))
            {
                _followTarget = (Transform)targetTransform;
            }
            else
            {
                Debug.LogError("No receive follow target.");
            }

            _currentSettingProfile = cameraFSMSetting.orbitCameraSetting.orbitCameraChooseSetting;
            _cameraType = cameraFSMSetting.orbitCameraSetting.orbitCameraType;
            _isLockLimit = cameraFSMSetting.isLockRotateLimit;
            if (_localDataBlackBoard.TryGetData("CameraFSM_CameraZoomDistance", out var zoomDistance))
            {
                float distance = (float)zoomDistance;
                // A stored zoom outside the profile range is pulled in, e.g. 12 with limits 2..10
                // becomes 10.
                distance = Mathf.Clamp(distance, _currentSettingProfile.followMinDistance, _currentSettingProfile.followMaxDistance);
                _desiredFollowDistanceZ = distance;
                _collisionFollowDistanceZ = distance;
                _justEnteredFromTransition = true;
            }
            else
            {
                _desiredFollowDistanceZ = _currentSettingProfile.followDistance.z;
                _collisionFollowDistanceZ = _desiredFollowDistanceZ;
            }

            // Keep-previous derives yaw and pitch from the forward vector itself: a forward of (0,
            // -0.5, 0.866) gives yaw 0 and pitch 30, that is, looking 30° down. This pitch is not
            // clamped.
            if (cameraFSMSetting.isKeepPreviousAngle)
            {
                Vector3 camForward = _mainCamera.transform.forward;
                Vector3 camForwardFlat = new Vector3(camForward.x, 0f, camForward.z).normalized;
                _currentXAngle = Mathf.Atan2(camForwardFlat.x, camForwardFlat.z) * Mathf.Rad2Deg;
                _currentYAngle = -Mathf.Asin(camForward.y) * Mathf.Rad2Deg;
            }
            else
            {
                Vector3 camAngles = _mainCamera.transform.eulerAngles;
                // The camera's Euler Y is stored as the yaw and its signed Euler X as the pitch,
                // clamped to the profile's vertical limits.
                _currentXAngle = camAngles.y;
                // DeltaAngle maps Euler X from 0..360 to -180..180 so the clamp works, e.g. 350
                // becomes -10.
                _currentYAngle = Mathf.Clamp(Mathf.DeltaAngle(0f, camAngles.x),
                    -_currentSettingProfile.lowerVerticalLimit, _currentSettingProfile.upperVerticalLimit);
            }

            _enableCameraInput = true;
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            // Clearing the lock here means a later Enter reads it fresh from the setting.
            _enableCameraInput = false;
            _isLockLimit = false;
        }

        public override void Execute(object dataObj)
        {
            if (_followTarget == null) return;
            // Sensitivity is re-read every frame, so a blackboard change applies at once; without
            // the key the last value stays.
            GetSensitivity();
            // With input off or locked, the camera still follows the target and handles collisions
            // at its current angles.
            if (_enableCameraInput && !_isLockLimit)
            {
                HandleRotationInput();
                HandleZoomInput();
            }

            UpdateCameraTransform();
        }

        void GetSensitivity()
        {
            if (_localDataBlackBoard.TryGetData("CameraFSM_Sensitivity", out var sensitivitys))
            {
                _sensitivity = (Vector2)sensitivitys;
            }
        }

        private void HandleZoomInput()
        {
            if (_inputsReader.IsMobilePlatform())
            {
                if (_inputsReader.TryGetMultiTouchGesture(out int fingerCount, out float pinchDistance,
                        out Vector2 averageTouchDelta))
                {
                    if (fingerCount == 2)
                    {
                        // A positive pinch distance moves the camera out: pinch 10 with
                        // sensitivity y 1 gives zoomAmount -1, so a distance of 5 becomes 6.
                        float zoomAmount = -pinchDistance * _sensitivity.y * 0.1f;
                        _desiredFollowDistanceZ = Mathf.Clamp(_desiredFollowDistanceZ - zoomAmount,
                            _currentSettingProfile.followMinDistance, _currentSettingProfile.followMaxDistance);
                    }
                }
            }
            else if (_inputsReader.IsDesktopPlatform() || _inputsReader.IsChromebookPlatformHasMouse())
            {
                // Scrolling over UI is ignored so the wheel can scroll UI without zooming.
                if (PlanetInputProxy.IsPointerOverUI()) return;
                // Scroll y 0.1 with sensitivity y 1 gives 2, so a distance of 5 becomes 3;
                // scrolling up zooms in.
                float mouseZoom = _inputsReader.RawZoomAxis.y * _sensitivity.y * 20f;
                _desiredFollowDistanceZ = Mathf.Clamp(_desiredFollowDistanceZ - mouseZoom,
                    _currentSettingProfile.followMinDistance, _currentSettingProfile.followMaxDistance);
            }
        }

        private void HandleRotationInput()
        {
            if (_inputsReader.IsMobilePlatform())
            {
                if (_inputsReader.TryGetSingleFingerDrag(out Vector2 deltaPosition, out _))
                {
                    // Vector2 multiplication is per component, so x and y sensitivity scale yaw
                    // and pitch separately.
                    Vector2 touchDelta = deltaPosition * _sensitivity * 2f;

                    AddControlYawInput(touchDelta.x);
                    // Pitch stays between -lowerVerticalLimit and upperVerticalLimit; inverting
                    // flips the drag direction.
                    AddControlPitchInput(_invertLook ? -touchDelta.y : touchDelta.y,
                        -_currentSettingProfile.lowerVerticalLimit, _currentSettingProfile.upperVerticalLimit);
                }
            }
            else if (_inputsReader.IsDesktopPlatform() || _inputsReader.IsChromebookPlatformHasMouse())
            {
                // Right-drag takes priority; double-click-hold drag is used only when the right
                // button is up and the pointer is not over UI or a joystick.
                if (_inputsReader.RightMousePressed)
                {
                    Vector2 mouseDrag = _inputsReader.RotateDragDelta * _sensitivity * 20f;
                    AddControlYawInput(mouseDrag.x);
                    AddControlPitchInput(_invertLook ? -mouseDrag.y : mouseDrag.y,
                        -_currentSettingProfile.lowerVerticalLimit, _currentSettingProfile.upperVerticalLimit);
                }
                else if (_inputsReader.DoubleClickHoldActive && !_inputsReader.IsPointerOverUIOrJoystick())
                {
                    Vector2 doubleClickDrag = _inputsReader.RotateDragDelta * _sensitivity * 20f;
                    AddControlYawInput(doubleClickDrag.x);
                    AddControlPitchInput(_invertLook ? -doubleClickDrag.y : doubleClickDrag.y,
                        -_currentSettingProfile.lowerVerticalLimit, _currentSettingProfile.upperVerticalLimit);
                }
            }
        }

        private void AddControlYawInput(float value)
        {
            // Over the whole ±180 range ClampAngle wraps the yaw, so the camera can orbit a full turn.
            _currentXAngle = CameraFSMHelper.ClampAngle(_currentXAngle + value, -180f, 180f);
        }

        public virtual void AddControlPitchInput(float value, float minValue = -80f, float maxValue = 80f)
        {
            // Clamps the summed pitch to the given range, by default ±80°.
            _currentYAngle = CameraFSMHelper.ClampAngle(_currentYAngle + value, minValue, maxValue);
        }

        public override void UpdateCameraTransform()
        {
            if (!_followTarget)
                return;
            // The look point sits followDistance.y above the target's pivot.
            Vector3 lookTarget = _followTarget.position + Vector3.up * _currentSettingProfile.followDistance.y;
            Vector3 desiredWorldPosition = CalculateDesiredPosition(lookTarget);
            _mainCamera.transform.localPosition = desiredWorldPosition;
            Vector3 lookDir = lookTarget - _mainCamera.transform.localPosition;
            // The length check avoids LookRotation on a near-zero vector; the flag keeps the
            // orientation the camera had on entering, for one frame only.
            if (lookDir.sqrMagnitude > 0.001f && !_justEnteredFromTransition)
                _mainCamera.transform.localRotation = Quaternion.LookRotation(lookDir);
            _justEnteredFromTransition = false;
        }

        private Vector3 CalculateDesiredPosition(Vector3 lookTarget)
        {
            // Rotating Vector3.back places the camera behind the target: yaw 0 and pitch 0 give
            // (0,0,-1), and a positive pitch raises the camera so it looks down.
            Vector3 direction = (Quaternion.Euler(_currentYAngle, _currentXAngle, 0f) * Vector3.back).normalized;

            // get desired distance units.
            float desiredDistance = _desiredFollowDistanceZ;
            float minDistance = _currentSettingProfile.followMinDistance;

            // Check obstacles. If there is an obstacle it returns the nearest safe distance.
            float safeDistance;
            Vector3 actualLookTarget = lookTarget;
            if (_cameraType == OrbitCameraType.OrbitCameraChooseType.ThirdPersonFollow)
            {
                // Third-person mode lets CameraFSHelper keep _minDistanceFromObstacles of
                // clearance, ignoring the follow target and the tagged objects.
                safeDistance = CameraFSMHelper.GetObstacleAdjustedPosition(
                    actualLookTarget,
                    direction, desiredDistance, _minDistanceFromObstacles,
                    _collisionRadius,
                    _mask,
                    _followTarget,
                    _ignoredTags);
            }
            else
            {
                int designMask = (int)_mask & ~_designLayer;
                // If the look point is inside geometry, it is lifted onto the ground hit from a
                // ray that starts 5 units above and reaches 25 units down.
                if (Physics.CheckSphere(actualLookTarget, _collisionRadius, designMask,
                        QueryTriggerInteraction.Ignore))
                {
                    if (Physics.Raycast(lookTarget + (Vector3.up * 5f), Vector3.down, out RaycastHit groundHit,
                            25f, designMask, QueryTriggerInteraction.Ignore))
                    {
                        float groundSafeY = groundHit.point.y + _collisionRadius + 0.02f;
                        float liftY = Mathf.Max(0f, groundSafeY - actualLookTarget.y);

                        actualLookTarget.y = groundSafeY;
                        // Only an upward direction gives a push back, equal to liftY times
                        // direction.y: ground at 1 with radius 0.4 gives safe y 1.42, a look y of
                        // 1.0 lifts 0.42, and with direction.y 0.5 a distance of 5 becomes 4.79.
                        float pushBack = Mathf.Max(0f, Vector3.Dot(new Vector3(0f, liftY, 0f), direction));
                        desiredDistance = Mathf.Max(0f, desiredDistance - pushBack);
                    }
                }

                // This probe starts from the lifted look point and asks for no extra obstacle
                // clearance.
                safeDistance = CameraFSMHelper.GetObstacleAdjustedPosition(
                    actualLookTarget,
                    direction, desiredDistance, 0f,
                    _collisionRadius,
                    _mask & ~_designLayer,
                    _followTarget,
                    _ignoredTags);
            }

            float targetDistance = safeDistance;
            // The camera pulls in fast (30) when something blocks it and eases back out slowly
            // (8). For example, from 5 toward 3 with a delta of 0.016, t is 0.48, giving 4.04.
            float followSpeed = (targetDistance < _collisionFollowDistanceZ)
                ? 30f
                : 8f;
            _collisionFollowDistanceZ = Mathf.Lerp(
                _collisionFollowDistanceZ,
                targetDistance,
                Time.deltaTime * followSpeed
            );
            // The floor keeps the camera just past followMinDistance even when the safe distance
            // is smaller.
            _collisionFollowDistanceZ = Mathf.Max(
                _collisionFollowDistanceZ,
                minDistance + 0.05f
            );
            // The position is measured from the unlifted look point even when the probe used a
            // lifted one.
            return lookTarget + direction * _collisionFollowDistanceZ;
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);
            // These events toggle input without leaving the state; the next Enter enables it
            // again.
            if (eventName ==
                "CameraFSMEvent_OnEnableCameraInput")
            {
                _enableCameraInput = true;
            }
            else if (eventName ==
                     "CameraFSMEvent_OnDisableCameraInput")
            {
                _enableCameraInput = false;
            }
        }
    }
}
