/*
 * Drives a top-down camera that orbits a pivot point at a given yaw, pitch and zoom distance.
 * Enter seeds the pivot, angles and zoom from the target's position and from the final pose and
 * zoom distance that the transition state left on the blackboard. Each Execute reads sensitivity
 * from the blackboard, then applies touch or mouse input to the yaw, pitch, zoom and pivot fields.
 * It also checks for a double-click focus and finally rebuilds the camera pose from those shared
 * fields. Pivot moves are stopped short of obstacles by sphere casts, and every pose update writes
 * the zoom distance back to the blackboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    /// <summary>
    /// Top-down camera with center-pivoted orbit behavior.
    /// Rotation pivots around the target position, while camera position rotates around the target.
    /// </summary>
    public class CameraTopDownState : CameraBaseState
    {
        public const string StateName = "CameraTopDownState";
        public override string GetStateName { get { return StateName; } }

        [SerializeField] private CameraTopDownStateSettingProfile _topDownSettingProfile;

        private float _yaw;
        /// <summary>
        /// 89.9 rather than 90 keeps the view vector just off vertical; at exactly 90 the camera
        /// sits straight above the pivot, and LookRotation with Vector3.up as its up direction has
        /// no defined heading.
        /// </summary>
        private float _pitch = 89.9f;
        private float _zoomDistance = 15f;
        private float _dragSpeed = 0.1f;

        /// <summary>
        /// Passed to the obstacle-adjusted position helper together with the follow target.
        /// </summary>
        private readonly string[] _ignoredTags = { "Player" };
        /// <summary>
        /// Multiplies trackpad pan and one-finger touch rotation input.
        /// </summary>
        private const float _trackpadPanScale = 4f; // trackpad sensitivity scale

        /// <summary>
        /// The orbit pivot. It is taken from the target only in Enter; after that only drag, pan
        /// and double-click focus move it, so it does not follow the target's motion.
        /// </summary>
        private Vector3 _lookAtPoint;
        private bool _isRotateLimit;
        private bool _isFreeze;

        //double click focus target
        private float _focusDuration = 0.5f;
        /// <summary>
        /// Kept so that a new double-click stops the focus that is still running before starting
        /// another.
        /// </summary>
        private Coroutine _focusCoroutine;

        /// <summary>
        /// When present, click positions are mapped into its space before raycasting, since the
        /// camera's picture is shown through it.
        /// </summary>
        private UnityEngine.RenderTexture _tempRenderTexture;

        #region Method

        /// <summary>
        /// Seeds the blackboard with the default top-down offset (0, 15, 0) and rotation
        /// Euler(89.9, 0, 0), which CameraTransitionState reads as its goal when moving into
        /// top-down.
        /// </summary>
        private void Start()
        {
            if (_localDataBlackBoard != null)
            {
                _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_TOPDOWN_POSITIONOFFSET, new Vector3(0, _zoomDistance, 0));
                _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_TOPDOWN_ROTATE, Quaternion.Euler(_pitch, _yaw, 0));
            }
        }
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            // The target is the one CameraTransitionState.Enter put on the blackboard; a missing
            // key keeps the previous target.
            if (_localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERAFSM_TARGET, out object targetObj))
            {
                _followTarget = (Transform)targetObj;
            }
            if (_followTarget == null) { Debug.LogError(" Follow target is null in TopDownState"); return; }
            // Enter needs the CameraFSMSetting that the transition state sends along with its
            // change request; without it the flags and pose are not set.
            if (dataObj is not CameraFSMSetting setting)
            {
                Debug.LogError("Invalid CameraFSMSetting passed to TopDownState.");
                return;
            }

            _isRotateLimit = setting.isLockRotateLimit;
            _isFreeze = setting.isFreeze;
            _lookAtPoint = _followTarget.position;

            // keep previous camera transform and continue orbit at that angle
            if (setting.isKeepPreviousAngle && _localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERAFSM_FINALPOSITION, out object posObj) && _localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERAFSM_FINALROTATION, out object rotObj))
            {
                // This branch runs only when the transition stored both a final position and a
                // final rotation; the camera then continues from exactly that pose.
                Vector3 camPos = (Vector3)posObj;
                Quaternion camRot = (Quaternion)rotObj;
                //zoom distance
                if (_localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERAFSM_ZOOMDISTANCE, out object distanceObj))
                {
                    // A stored distance is clamped into the profile's height range; e.g. with a
                    // range of 5 to 30, a stored 40 becomes 30.
                    _zoomDistance = Mathf.Clamp((float)distanceObj, _topDownSettingProfile.minHeight, _topDownSettingProfile.maxHeight);

                }
                else
                {
                    // With no stored distance, the straight-line camera-to-pivot distance is used
                    // without clamping.
                    _zoomDistance = (camPos - _lookAtPoint).magnitude;
                }

                //rotate pitch and yaw
                _pitch = camRot.eulerAngles.x;
                // eulerAngles gives values from 0 to 360, and they are taken as they are.
                _yaw = camRot.eulerAngles.y;

                // Placing the camera on the stored pose keeps it from jumping before the first
                // pose update.
                _mainCamera.transform.localPosition = camPos;
                _mainCamera.transform.localRotation = camRot;
            }
            else
            {
                // Without a kept angle the view returns to straight down at zoom 15 with no yaw;
                // the rotation lock stays as the setting asks.
                ResetDefaultParameter();
                _lookAtPoint = _followTarget.position;
                _isRotateLimit = setting.isLockRotateLimit;

            }

            // Input is switched on whenever Enter gets this far, even if the input-disable event
            // came earlier.
            _enableCameraInput = true;

            if (_localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERA_RENDERTEXTURE, out object renderTextureObj))
            {
                _tempRenderTexture = (UnityEngine.RenderTexture)renderTextureObj;
            }
        }
        /// <summary>
        /// Same values as the field initializers: pitch 89.9, yaw 0, zoom 15, rotation unlocked.
        /// </summary>
        private void ResetDefaultParameter()
        {
            _pitch = 89.9f;
            _yaw = 0;
            _zoomDistance = 15f;
            _isRotateLimit = false;
        }
        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            // Input stays off until the next Enter or an input-enable event.
            _enableCameraInput = false;
        }

        /// <summary>
        /// Camera rotate logic
        /// </summary>
        private void RotateCamera()
        {
            // Rotation needs the right mouse button or a double-click hold that is not over UI or
            // a joystick.
            bool twoPointersActive = _inputsReader.DoubleClickHoldActive && !_inputsReader.IsPointerOverUIOrJoystick();
            if (!_inputsReader.RightMousePressed && !twoPointersActive) return;

            // With the default sensitivity of 0.05 the factor is 0.05 × 20 = 1, so a drag of 10
            // turns the yaw by 10 degrees.
            Vector2 deltaPixel = _inputsReader.RotateDragDelta * _sensitivity * 20;
            if (deltaPixel == Vector2.zero) return;

            _yaw = CameraFSMHelper.ClampAngle(_yaw + deltaPixel.x, -180, 180f);
            // The y delta is negated, so dragging upward lowers the pitch; pitch stays within
            // ±89.9.
            _pitch = CameraFSMHelper.ClampAngle(_pitch + -deltaPixel.y, -89.9f, 89.9f);
        }
        /// <summary>
        /// Zoom In zoom out when change screen scale (-1,1)
        /// </summary>
        private void ZoomCamera()
        {
            // Negated so that a positive wheel value shortens the distance; values up to 0.01 are
            // ignored.
            float zoomScroll = -_inputsReader.RawZoomAxis.y; // wheel only
            if (Mathf.Abs(zoomScroll) > 0.01f)
            {
                // E.g. a scroll of 1 at sensitivity 0.05 changes the distance by 1 × stepSize ×
                // 0.05 × 60 = 3 × stepSize before clamping to the height range.
                _zoomDistance += zoomScroll * _topDownSettingProfile.stepSize * _sensitivity.y * 60;
                _zoomDistance = Mathf.Clamp(_zoomDistance, _topDownSettingProfile.minHeight, _topDownSettingProfile.maxHeight);
            }
        }

        /// <summary>
        /// Camera follow mouse near at screen edge
        /// </summary>
        private void CheckMouseAtScreenEdge()
        {
            // MouseDeltaRaw is treated here as a screen position and compared against bands at the
            // screen edges.
            Vector2 mousePos = _inputsReader.MouseDeltaRaw;
            Vector3 moveDir = Vector3.zero;
            float edgeTolerance = _topDownSettingProfile.edgeTolerance;

            Vector3 camForward = CameraFSMHelper.GetCameraForward(_mainCamera.transform);
            // Dropping y keeps edge scrolling level with the ground; normalizing afterwards
            // restores unit length.
            camForward.y = 0; camForward.Normalize();
            Vector3 camRight = CameraFSMHelper.GetCameraRight(_mainCamera.transform);
            camRight.y = 0; camRight.Normalize();

            // left / right
            if (mousePos.x < edgeTolerance * Screen.width) moveDir += -camRight;
            else if (mousePos.x > (1 - edgeTolerance) * Screen.width) moveDir += camRight;

            // forward / backward
            if (mousePos.y < edgeTolerance * Screen.height) moveDir += -camForward;
            else if (mousePos.y > (1 - edgeTolerance) * Screen.height) moveDir += camForward;

            if (moveDir != Vector3.zero)
            {
                // Normalizing makes a diagonal corner move at the same speed as a single edge:
                // sensitivity.x units per second.
                moveDir.Normalize();
                _lookAtPoint += moveDir * _sensitivity.x * Time.deltaTime;
            }

            UpdateCameraTransform();
        }

        /// <summary>
        /// Camera pan / drag + Trackpad two-finger scroll support
        /// </summary>
        private void DragCamera()
        {
            Vector2 rawDelta;
            //TopDownDragUsingDrag
            if (_inputsReader.MiddleMousePressed)
            {
                // Middle-mouse drag scales by sensitivity × 50, e.g. 2.5 at sensitivity 0.05;
                // trackpad pan gets a further × 4.
                rawDelta = _inputsReader.MouseDeltaRaw * _sensitivity * 50f;
            }
            else
            {
                Vector2 panDelta = _inputsReader.TrackpadPanDelta;
                // Trackpad pan is ignored while the pointer is over UI or a joystick.
                if (panDelta == Vector2.zero || _inputsReader.IsPointerOverUIOrJoystick()) return;
                rawDelta = panDelta * _sensitivity * 50f * _trackpadPanScale;
            }
            if (rawDelta == Vector2.zero) return;

            Vector3 camRight = _mainCamera.transform.right;
            Vector3 camUp = _mainCamera.transform.up;

            // The pivot moves opposite to the drag along the camera's right and up axes, scaled by
            // 0.1; e.g. a raw delta of (10, 0) moves it 1 unit toward the camera's left.
            Vector3 moveDir = (-camRight * rawDelta.x + -camUp * rawDelta.y) * _dragSpeed;
            _lookAtPoint = BlockLookAtMove(_lookAtPoint, moveDir);
            UpdateCameraTransform();
        }

        /// <summary>
        /// Sphere-casts along the move. If the first hit is the target or shares its hierarchy, all
        /// hits are sorted by distance and the first other hit is used; if every hit belongs to the
        /// target, the full move is made. A hit at 3 units with a minimum gap of 0.5 allows 2.5; a
        /// hit closer than the gap allows 0.
        /// </summary>
        private Vector3 BlockLookAtMove(Vector3 from, Vector3 delta)
        {
            float distance = delta.magnitude;
            // A zero move returns the start point, since dividing by a zero length below would
            // give NaN.
            if (distance <= 0f) return from;                       // avoid NaN
            Vector3 dir = delta / distance;

            if (Physics.SphereCast(from, _collisionRadius, dir, out RaycastHit hit, distance, _mask, QueryTriggerInteraction.Ignore))
            {
                bool selfHit = _followTarget != null &&
                              (hit.transform == _followTarget ||
                               hit.transform.IsChildOf(_followTarget) ||
                               _followTarget.IsChildOf(hit.transform));

                if (selfHit)
                {
                    var hits = Physics.SphereCastAll(from, _collisionRadius, dir, distance, _mask, QueryTriggerInteraction.Ignore)
                                      .OrderBy(h => h.distance);
                    foreach (var h in hits)
                    {
                        bool selfHit2 = _followTarget != null &&
                                       (h.transform == _followTarget ||
                                        h.transform.IsChildOf(_followTarget) ||
                                        _followTarget.IsChildOf(h.transform));
                        if (!selfHit2)
                        {
                            float safeDist2 = Mathf.Max(0f, h.distance - _minDistanceFromObstacles);
                            return from + dir * safeDist2;
                        }
                    }
                }
                else
                {
                    float safeDist = Mathf.Max(0f, hit.distance - _minDistanceFromObstacles);
                    return from + dir * safeDist;
                }
            }

            return from + dir * distance;
        }

        /// <summary>
        /// Camera position / rotation update
        /// </summary>
        public override void UpdateCameraTransform()
        {
            if (_mainCamera == null || _followTarget == null) return;

            // Published every update so that a later Enter or transition can read the current
            // zoom.
            _localDataBlackBoard.TryAddData(CameraFSMHelper.CAMERAFSM_ZOOMDISTANCE, _zoomDistance);

            // 1. Calculate camera orbit direction (offset direction)
            Quaternion orbitRotation = Quaternion.Euler(_pitch, _yaw, 0f);
            // Rotating Vector3.back by the pitch and yaw gives the direction from pivot to camera;
            // at pitch 89.9 it points almost straight up.
            Vector3 orbitBackOffset = orbitRotation * Vector3.back;
            Vector3 cameraOrbitDirection = orbitBackOffset.normalized;

            // 2. Ensure pivot above ground
            LayerMask overlapMask = _mask;
            // If the pivot sphere overlaps the mask, a ray cast from 5 units above the pivot and
            // 25 units long finds the surface. The pivot is raised to the surface plus the radius
            // plus 0.02, and the zoom shrinks by the raise projected onto the orbit direction.
            // E.g. a raise of 0.7 with a near-vertical orbit shortens the zoom by about 0.7, so
            // the camera height barely changes. The shortened zoom persists, but the value already
            // published this frame is the one from before the change.
            if (Physics.CheckSphere(_lookAtPoint, _collisionRadius, overlapMask, QueryTriggerInteraction.Ignore))
            {
                if (Physics.Raycast(_lookAtPoint + Vector3.up * 5f,
                                    Vector3.down,
                                    out RaycastHit groundHit,
                                    25f,
                                    overlapMask,
                                    QueryTriggerInteraction.Ignore))
                {
                    float groundY = groundHit.point.y + _collisionRadius + 0.02f;
                    float raiseDistance = Mathf.Max(0f, groundY - _lookAtPoint.y);

                    _lookAtPoint.y = groundY;
                    float shortenDist = Mathf.Max(0f, Vector3.Dot(new Vector3(0, raiseDistance, 0), cameraOrbitDirection));
                    _zoomDistance = Mathf.Max(0f, _zoomDistance - shortenDist);
                }
            }

            // 3. Calculate camera position
            Vector3 cameraPos = CameraFSMHelper.GetObstacleAdjustedPositionVector3(
                                            _lookAtPoint,
                                            cameraOrbitDirection,
                                            _zoomDistance,
                                            _minDistanceFromObstacles,
                                            _collisionRadius,
                                            _mask,
                                            _followTarget,
                                            _ignoredTags);

            // 4. Camera look at pivot
            Vector3 dirToPivot = _lookAtPoint - cameraPos;
            // If the camera lands on the pivot, for instance at zoom 0, the current forward is
            // used, or world forward if that is zero, so LookRotation gets a non-zero vector.
            if (dirToPivot.sqrMagnitude < 1e-6f)
            {
                dirToPivot = _mainCamera.transform.forward;
                if (dirToPivot == Vector3.zero) dirToPivot = Vector3.forward;
            }

            _mainCamera.transform.localPosition = cameraPos;
            _mainCamera.transform.localRotation = Quaternion.LookRotation(dirToPivot.normalized, Vector3.up);
        }

        #region UX

        /// <summary>
        /// Double-click / tap on follow target to smoothly focus camera view near it
        /// </summary>
        private void DetectDoubleClickAndFocus()
        {
            // Casts against every layer to 1000 units; the first hit in the array that belongs to
            // the target's hierarchy starts the focus. Unity does not sort RaycastAll results by
            // distance.
            if (_inputsReader.TryGetDoubleClickOrTap(out Vector2 clickPos))
            {
                if (_tempRenderTexture != null)
                {
                    clickPos = CameraFSMHelper.ConvertScreenToRTSpace(clickPos, _tempRenderTexture);
                }
                RaycastHit[] hits = Physics.RaycastAll(_mainCamera.ScreenPointToRay(clickPos), 1000f);
                foreach (RaycastHit hit in hits)
                {
                    if (hit.transform == _followTarget || hit.transform.IsChildOf(_followTarget) || _followTarget.IsChildOf(hit.transform))
                    {
                        if (_focusCoroutine != null) StopCoroutine(_focusCoroutine);
                        // The focus goes to the hit object's transform origin, not to the point
                        // that was clicked.
                        _focusCoroutine = StartCoroutine(SmoothFocusToTarget(hit.transform.position));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Smoothly focus camera view towards a specific point (e.g., double-click position cluster top)
        /// </summary>
        private IEnumerator SmoothFocusToTarget(Vector3 targetPoint)
        {
            // Eases the pivot and zoom over _focusDuration (0.5 s) with SmoothStep. At t = 0.5 the
            // eased value is 0.5, so the zoom is halfway, e.g. 12.5 when starting from 15. The
            // goal zoom of 10 is not clamped to the height range, and input changes during the
            // focus are replaced next frame, since both values are set from their start values
            // each step.
            float t = 0f;
            Vector3 startLookAt = _lookAtPoint;
            float startZoom = _zoomDistance;

            // Target look at point + set closer distance
            Vector3 newLookAt = targetPoint;
            float targetZoom = 10f;
            float duration = _focusDuration;

            while (t < 1f)
            {
                t += Time.deltaTime / duration;
                float smoothT = Mathf.SmoothStep(0f, 1f, t);

                _lookAtPoint = Vector3.Lerp(startLookAt, newLookAt, smoothT);
                _zoomDistance = Mathf.Lerp(startZoom, targetZoom, smoothT);

                yield return null;
            }

            _lookAtPoint = newLookAt;
            _zoomDistance = targetZoom;
            // Clearing the handle lets DetectDoubleClickAndFocus start a new focus without
            // stopping this finished one.
            _focusCoroutine = null;
        }
        #endregion

        #region Touch Device

        private void HandleTouchInput()
        {
            // One-finger drag → rotate camera (smooth)
            if (_inputsReader.TryGetSingleFingerDrag(out Vector2 drag, out Vector2 position) && drag != Vector2.zero)
            {
                // E.g. a drag of 10 at sensitivity 0.05 gives 10 × 0.05 × 4 = 2 degrees of yaw.
                float rotX = drag.x * _sensitivity.x * _trackpadPanScale;
                float rotY = drag.y * _sensitivity.y * _trackpadPanScale;

                _yaw = CameraFSMHelper.ClampAngle(_yaw + rotX, -180f, 180f);
                _pitch = CameraFSMHelper.ClampAngle(_pitch + -rotY, -89.9f, 89.9f);
            }
            // Two-finger pinch/pan → zoom / drag
            else if (_inputsReader.TryGetMultiTouchGesture(out int fingers, out float deltaDist, out Vector2 deltaPos))
            {
                // A one-finger gesture pans: factor 12 on the delta and a tenth of the drag speed,
                // so at sensitivity 0.05 a delta of 10 moves the pivot 10 × 0.6 × 0.01 = 0.06
                // units.
                if (fingers == 1)
                {
                    Vector2 rawDelta = deltaPos * _sensitivity * 12f;

                    // Separate horizontal and vertical movement using Vector3 directions
                    Vector3 camRight = _mainCamera.transform.right;
                    Vector3 camUp = _mainCamera.transform.up;

                    // Pan movement direction
                    Vector3 moveDir = (-camRight * rawDelta.x + -camUp * rawDelta.y) * _dragSpeed / 10;
                    _lookAtPoint = BlockLookAtMove(_lookAtPoint, moveDir);
                    UpdateCameraTransform();
                }
                else if (fingers == 2)
                {
                    // Pinch distance is divided by 100, so changes of 1 or less fall under the
                    // 0.01 dead zone; a positive delta lengthens the distance, e.g. 50 adds 0.5 ×
                    // stepSize × 0.05 × 8 = 0.2 × stepSize.
                    float zoomDelta = deltaDist / 100f;

                    if (Mathf.Abs(zoomDelta) > 0.01f)
                    {
                        _zoomDistance += zoomDelta * _topDownSettingProfile.stepSize * _sensitivity.y * 8f;
                        _zoomDistance = Mathf.Clamp(_zoomDistance, _topDownSettingProfile.minHeight, _topDownSettingProfile.maxHeight);
                    }
                }
            }
        }

        #endregion

        public override void Execute(object dataObj)
        {
            // A null target or a frozen setting skips everything, including the pose update, so
            // the camera stays where it is.
            if (_followTarget == null || _isFreeze) return;
            GetSensitivity();
            if (_enableCameraInput)
            {
                // Mobile input takes priority over desktop input. _isRotateLimit is checked only
                // on the desktop path; touch rotation does not consult it.
                if (_inputsReader.IsMobilePlatform())
                {
                    HandleTouchInput();
                }
                else if (_inputsReader.IsDesktopPlatform() || _inputsReader.IsChromebookPlatformHasMouse())
                {
                    DragCamera();
                    ZoomCamera();

                    if (!_isRotateLimit)
                        RotateCamera();
                }
            }

            // Focus detection and the pose update run even while input is disabled.
            DetectDoubleClickAndFocus();
            UpdateCameraTransform();
        }

        #endregion

        #region Event Notification

        /// <summary>
        /// If the key is missing, the previous _sensitivity stays; CameraFSM writes this key on
        /// init and on sensitivity events.
        /// </summary>
        private void GetSensitivity()
        {
            if (_localDataBlackBoard.TryGetData(CameraFSMHelper.CAMERAFSM_SENSITIVITY, out object value))
            {
                _sensitivity = (Vector2)value;
            }
        }

        /// <summary>
        /// These events turn input on or off while the state is active; Enter and Exit also set the
        /// flag.
        /// </summary>
        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);
            switch (eventName)
            {
                case CameraFSMHelper.FSM_EVENT_ON_ENABLE_CAMERA_INPUT:
                    _enableCameraInput = true;
                    break;

                case CameraFSMHelper.FSM_EVENT_ON_DISABLE_CAMERA_INPUT:
                    _enableCameraInput = false;
                    break;
            }
        }
        #endregion
    }
}
