using Custom;
using Custom.Tool;
using CyneRa.Common;
using CyneRa.Common.InputSystem;
using Obvious.Soap;
using Sketch.Components;
using UnityEngine;

namespace Sketch.Core.Cam
{
    /// <summary>
    /// Orbit camera for the stereo (3D) view. Rotation lives in OrbitAngles, and the camera sits
    /// TargetDistance behind _lateTargetPosition along the look direction.
    /// </summary>
    public class SketchStereoOrbitCameraState : CustomOrbitState
    {
        /// <summary>
        /// Euler angles that a reset or background double-tap restores. They are read from the
        /// camera manager on the first stereo frame.
        /// </summary>
        public Vector3 ResetRotation { get; protected set; }

        /// <summary>
        /// False until the first Execute in a stereo state. While false, the target position, reset
        /// rotation and default orbit angles have not been captured yet.
        /// </summary>
        protected bool _initializePreviousTransform = false;

        protected Vector2 _previousRotateDragPos;
        protected Vector2 _previousPanDragPos;

        // Orbit blocking: set on touch drag start if a 3D scene object is under
        // the finger or the transform gizmo is in use. Cleared when the drag
        // ends (OnDraggingEnd). While true, OnDragging ignores orbit rotation
        // and still updates _previousRotateDragPos so the camera doesn't jump
        // when the drag resumes on empty space.
        private bool _isOrbitBlocked = false;

        // Trackpad two-finger scroll → pan. The scroll delta is converted to a
        // HandlePanAction call so the regular pan logic is reused.
        protected const float TrackpadPanPixelsPerScrollUnit = 40f;

        public override void Enter(object dataObj)
        {
            // Any profile type other than CustomOrbitSettingProfile gives null here, and the
            // obitTarget access below then throws.
            SettingProfile = dataObj as CustomOrbitSettingProfile;

            if (SettingProfile.obitTarget != null)
            {
                _lateTargetPosition = SettingProfile.obitTarget.position;
            }

            // Re-arms the one-time capture in Execute, so every Enter picks up the manager's
            // current default rotations.
            _initializePreviousTransform = false;

            // Removing first, then adding, inside AddOrRemoveListeners keeps a repeated Enter from
            // subscribing the handlers twice.
            AddOrRemoveListeners(true);
        }

        public override void Execute(object dataObj)
        {
            // The camera only updates while choosing a plane or in a stereo sketch state. In any
            // other state it stays frozen and ignores scroll and pinch input.
            if (DrawingManager.CurrentSketchState == SketchStateType.WaitForPlaneSelection || SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState))
            {
                if (!_initializePreviousTransform)
                {
                    _initializePreviousTransform = true;
                    _lateTargetPosition = SettingProfile.targetCameraRoot.position;

                    ResetRotation = SketchCameraManager.Instance.ResetStereoCamRot.eulerAngles;
                    OrbitAngles = SketchCameraManager.Instance.DefaultStereoCamRot.eulerAngles;
                }

                ValidateSettings();

                // Trackpad pinch-zoom, ignored while the pointer is over UI.
                float pinch = UICanvasHelper.IsPointerOnUI("UI") ? 0f : TrackpadGestureInput.ZoomAxis;
                // Distance and pan are applied before HandlePositionAndRotation, so the camera
                // placed this frame already uses this frame's zoom and pan.
                HandleSlerpAnimation();
                HandleTargetDistance(pinch);
                HandleTrackpadScrollPan();
                HandlePositionAndRotation();
            }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            // Destroys the FocusTarget object, so a later Enter of this same instance no longer
            // has a pan target.
            CleanUpDummyTarget();

            AddOrRemoveListeners(false);
        }

        /// <summary>
        /// On sketch state stereo changed from vector, reset camera position
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // A reset through Dispose always lands at distance 20, clamped to the profile's
            // Min/MaxTargetDistance.
            float zoomToLevel = 20;

            ForceResetCam(zoomToLevel);
        }

        /// <summary>
        /// A zoom of 0 means "use the default distance 10". That default bypasses the min/max
        /// clamp, unlike any other value.
        /// </summary>
        public void ForceResetCam(float overrideZoomLevel = 0, bool resetViewAngle = true)
        {
            FocusTarget.transform.position = Vector3.zero;

            if (resetViewAngle)
            {
                OrbitAngles = ResetRotation;
            }

            if (overrideZoomLevel == 0)
            {
                SettingProfile.TargetDistance = 10;
            }
            else
            {
                SettingProfile.TargetDistance = Mathf.Clamp(overrideZoomLevel, SettingProfile.MinTargetDistance, SettingProfile.MaxTargetDistance);
            }
        }

        public void SetZoomDistance(float toValue)
        {
            SettingProfile.TargetDistance = Mathf.Clamp(toValue, SettingProfile.MinTargetDistance, SettingProfile.MaxTargetDistance);
        }

        public void RotateCamBy(Vector2 delta)
        {
            if (!SettingProfile.StayBehindTarget)
            {
                CalculateNextFrameCamRotation(delta);
            }
            // Stores the delta as the previous drag position. The next OnDragging delta is then
            // measured from this value, not from the last real pointer position.
            _previousRotateDragPos = delta;
        }

        #region Private Methods

        protected void CleanUpDummyTarget()
        {
            if (FocusTarget != null)
            {
                GameObject.Destroy(FocusTarget.gameObject);
            }
        }

        protected void AddOrRemoveListeners(bool isAdd)
        {
            // Every handler is removed unconditionally first. Removing a handler that was never
            // added is a no-op for C# events, so this cannot fail.
            IT_Gesture.onDraggingStartE -= OnDraggingStart;
            IT_Gesture.onDraggingEndE -= OnDraggingEnd;
            IT_Gesture.onDraggingE -= OnDragging;
            IT_Gesture.onPinchE -= OnPinch;
            IT_Gesture.onDoubleTapE -= OnDoubleTapped;
            IT_Gesture.onShortTapE -= OnShortTapped;
            IT_Gesture.onMFDraggingE -= OnDragging;
            IT_Gesture.onMFDraggingStartE -= OnDraggingStart;
            IT_Gesture.onMFDraggingEndE -= OnDraggingEnd;
            // onPinchE is removed twice because it was also added twice below. That keeps the
            // subscriptions balanced, so OnPinch runs twice per pinch event.
            IT_Gesture.onPinchE -= OnPinch;

            if (isAdd)
            {
                IT_Gesture.onDraggingStartE += OnDraggingStart;
                IT_Gesture.onDraggingEndE += OnDraggingEnd;
                IT_Gesture.onDraggingE += OnDragging;
                IT_Gesture.onPinchE += OnPinch;
                IT_Gesture.onDoubleTapE += OnDoubleTapped;
                IT_Gesture.onShortTapE += OnShortTapped;
                IT_Gesture.onMFDraggingE += OnDragging;
                IT_Gesture.onMFDraggingStartE += OnDraggingStart;
                IT_Gesture.onMFDraggingEndE += OnDraggingEnd;
                IT_Gesture.onPinchE += OnPinch;
            }
        }

        // Cached mask for the raycast in ShouldBlockOrbit. Scene objects
        // render on the dedicated "3DScene" layer.
        private static readonly int _sceneObjectLayerMask = LayerMask.GetMask("3DScene");

        // Returns true when the drag should not rotate the camera: the
        // transform gizmo is in use, or a sketch scene object lies under the
        // pointer (single Physics.Raycast from the stereo camera, masked to
        // the "3DScene" layer).
        private bool ShouldBlockOrbit(DragInfo dragInfo)
        {
            // Example: with the gizmo idle and a "3DScene" collider under the pointer, this
            // returns true and a three-finger orbit is ignored for the whole drag.
            return ShouldBlockOrbit(dragInfo.pos);
        }

        private bool ShouldBlockOrbit(Vector2 screenPos)
        {
            if (SketchCameraManager.TransformGizmo3D != null && SketchCameraManager.TransformGizmo3D.IsTransforming)
                return true;

            // Fall back: if the manager isn't up yet, don't block.
            var sketchCam = SketchCameraManager.Instance != null ? SketchCameraManager.Instance.StereoCamera : null;
            if (sketchCam == null)
                return false;

            // Only whether something is hit matters, so the hit info is discarded. The ray has
            // infinite length.
            if (Physics.Raycast(sketchCam.ScreenPointToRay(screenPos), out _, float.PositiveInfinity, _sceneObjectLayerMask))
                return true;

            return false;
        }

        // Converts the current frame's trackpad scroll delta into a
        // HandlePanAction call. Called from Execute each frame. No-op when
        // delta is zero.
        private void HandleTrackpadScrollPan()
        {
            Vector2 delta = CyneRa.Common.InputSystem.TrackpadGestureInput.PanScrollDelta;
            if (delta == Vector2.zero)
                return;

            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            // Block pan while a view cube drag is in progress.
            if (CustomViewCubeManager.IsInteracting)
                return;

            // Example: a scroll of (0.5, 0) with sensitivity 0.1 pans by 0.5*40*0.1 = 2 units to
            // the side.
            HandlePanAction(new Vector2(
                delta.x * TrackpadPanPixelsPerScrollUnit * SettingProfile.PanHorizontalSensitivity,
                delta.y * TrackpadPanPixelsPerScrollUnit * SettingProfile.PanVerticalSensitivity
            ));
        }

        protected void OnDraggingStart(DragInfo dragInfo)
        {
            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            // Suppress orbit while a view cube drag is in progress.
            if (CustomViewCubeManager.IsInteracting)
                return;

            // Double-tap-and-hold → rotate.
            // Checked first so the held second tap rotates instead of spawning.
            _isDoubleTapHoldRotate = dragInfo.isMouse
                && dragInfo.index == 0
                && (Time.time - _lastShortTapTime) <= DoubleTapHoldWindow
                && (dragInfo.pos - _lastShortTapPos).sqrMagnitude <= DoubleTapHoldPosThresholdPx * DoubleTapHoldPosThresholdPx;
            if (_isDoubleTapHoldRotate)
            {
                _previousRotateDragPos = dragInfo.pos;
                return;
            }

            // Mouse index 1 drag with Left Control held → pan. Must be checked
            // before the generic index==1 orbit branch so the modifier wins.
            if (dragInfo.isMouse && dragInfo.index == 1 && Input.GetKey(KeyCode.LeftControl))
            {
                _previousPanDragPos = dragInfo.pos;
                return;
            }

            // Mouse left-drag or 3-finger touch → orbit/rotate
            if (dragInfo.isMouse && dragInfo.index == 1 || !dragInfo.isMouse && dragInfo.fingerCount == OrbitTouchFingerCount)
            {
                // Only touch drags can be blocked. Mouse orbit always rotates, even over objects.
                _isOrbitBlocked = !dragInfo.isMouse && ShouldBlockOrbit(dragInfo);
                _previousRotateDragPos = dragInfo.pos;
                return;
            }

            // Mouse right-drag or 2-finger touch → pan
            if (dragInfo.isMouse && dragInfo.index == 2 || !dragInfo.isMouse && dragInfo.fingerCount == PanTouchFingerCount)
            {
                _previousPanDragPos = dragInfo.pos;
                return;
            }
        }

        protected void OnDraggingEnd(DragInfo dragInfo)
        {
            // Both drag modes end together. A new drag must qualify again in OnDraggingStart.
            _isOrbitBlocked = false;
            _isDoubleTapHoldRotate = false;
        }

        protected void OnDragging(DragInfo dragInfo)
        {
            DebugPrintDragInfo(dragInfo);

            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            // Suppress orbit while a view cube drag is in progress.
            if (CustomViewCubeManager.IsInteracting)
                return;

            // Double-tap-and-hold rotate
            if (_isDoubleTapHoldRotate && dragInfo.isMouse && dragInfo.index == 0)
            {
                // Vertical pointer motion changes pitch (x) and horizontal motion changes yaw (y).
                // Dragging up lowers x because of the minus sign.
                Vector2 rotateDelta = new Vector2(
                    -(dragInfo.pos.y - _previousRotateDragPos.y) * SettingProfile.HorizontalSensitivity,
                    (dragInfo.pos.x - _previousRotateDragPos.x) * SettingProfile.VerticalSensitivity);
                if (!SettingProfile.StayBehindTarget)
                    CalculateNextFrameCamRotation(rotateDelta);
                _previousRotateDragPos = dragInfo.pos;
                return;
            }

            // Mouse index 1 drag with Left Control held → pan.
            if (dragInfo.isMouse && dragInfo.index == 1 && Input.GetKey(KeyCode.LeftControl))
            {
                // No UI or block checks are repeated here. Those were already done in
                // OnDraggingStart and at the top of this method.
                Vector2 panDelta = new Vector2(
                    (dragInfo.pos.x - _previousPanDragPos.x) * SettingProfile.PanHorizontalSensitivity,
                    (dragInfo.pos.y - _previousPanDragPos.y) * SettingProfile.PanVerticalSensitivity
                );

                HandlePanAction(panDelta);
                _previousPanDragPos = dragInfo.pos;
                return;
            }

            // Mouse left-drag or 3-finger touch → orbit/rotate
            if (dragInfo.isMouse && dragInfo.index == 1 || !dragInfo.isMouse && dragInfo.fingerCount == OrbitTouchFingerCount)
            {
                // Orbit blocked this drag (finger started on an object). Still
                // update the previous-position cursor so when the drag resumes
                // on empty space we don't see a massive stale delta.
                if (_isOrbitBlocked)
                {
                    _previousRotateDragPos = dragInfo.pos;
                    return;
                }

                // X-aixs rotation moves in y-axis
                // Y-aixs rotation moves in x-axis
                Vector2 rotateDelta = new Vector2(
                    -(dragInfo.pos.y - _previousRotateDragPos.y) * SettingProfile.HorizontalSensitivity,
                    (dragInfo.pos.x - _previousRotateDragPos.x) * SettingProfile.VerticalSensitivity);

                if (!SettingProfile.StayBehindTarget)
                {
                    CalculateNextFrameCamRotation(rotateDelta);
                }

                _previousRotateDragPos = dragInfo.pos;

                return;
            }

            // Mouse right-drag or 2-finger touch → pan
            if (dragInfo.isMouse && dragInfo.index == 2 || !dragInfo.isMouse && dragInfo.fingerCount == PanTouchFingerCount)
            {
                Vector2 panDelta = new Vector2(
                    (dragInfo.pos.x - _previousPanDragPos.x) * SettingProfile.PanHorizontalSensitivity,
                    (dragInfo.pos.y - _previousPanDragPos.y) * SettingProfile.PanVerticalSensitivity
                    );

                HandlePanAction(panDelta);
                _previousPanDragPos = dragInfo.pos;
            }
        }

        protected void OnPinch(PinchInfo PI) 
        {
            Debug.Log("OnPinch... - magnitude: " + PI.magnitude);
            // The magnitude is negated so that spreading the fingers (positive) shrinks the
            // distance, i.e. zooms in.
            float pinch = -PI.magnitude;

            HandleSlerpAnimation();
            HandleTargetDistance(pinch);

        }

        protected override void HandlePositionAndRotation()
        {
            if (SettingProfile != null && SettingProfile.obitTarget != null)
            {
                CalculateNextFrameCamPosition();

                Quaternion frameRotation;

                if (!SettingProfile.StayBehindTarget)
                {
                    // Pitch is clamped and yaw is wrapped into [0,360). The wrap fixes a single
                    // step only, so a jump larger than 360 in one frame stays out of range.
                    OrbitAngles.x = Mathf.Clamp(OrbitAngles.x, SettingProfile.MinVerticalAngle, SettingProfile.MaxVerticalAngle);

                    if (OrbitAngles.y < 0f)
                    {
                        OrbitAngles.y += 360f;
                    }
                    else if (OrbitAngles.y >= 360f)
                    {
                        OrbitAngles.y -= 360f;
                    }

                    frameRotation = Quaternion.Euler(OrbitAngles);
                }
                else
                {
                    CalculateNextFrameOrbitBehind();
                    frameRotation = SettingProfile.targetCameraRoot.rotation;
                }

                var lookDirection = frameRotation * Vector3.forward;

                // Example: with the target at the origin, looking along +z at distance 10, the
                // camera is placed at (0,0,-10).
                var lookPosition = _lateTargetPosition - lookDirection * SettingProfile.TargetDistance;

                if (SettingProfile.CollideWithEnvironment)
                {
                    var cameraForwardOffset = lookDirection * SettingProfile.targetCamera.nearClipPlane;

                    var cameraCollisionPosition = lookPosition + cameraForwardOffset;

                    var targetToCameraPosition = cameraCollisionPosition - SettingProfile.obitTarget.position;
                    var targetToCameraDistance = targetToCameraPosition.magnitude;
                    // Divides by the distance. If the camera point sits exactly on the target this
                    // becomes NaN.
                    var targetToCameraDirection = targetToCameraPosition / targetToCameraDistance;

                    RaycastHit hitInfo;

                    if (Physics.BoxCast(
                        SettingProfile.obitTarget.position,
                        _cameraHalfExtends,
                        targetToCameraDirection,
                        out hitInfo,
                        frameRotation,
                        targetToCameraDistance,
                        SettingProfile.ObstructionMask))
                    {
                        // On a hit the camera is pulled in to the hit distance, clamped to the
                        // min/max range, and the near-clip offset is removed again.
                        lookPosition = SettingProfile.obitTarget.position
                            + targetToCameraDirection * Mathf.Clamp(hitInfo.distance, SettingProfile.MinTargetDistance, SettingProfile.MaxTargetDistance)
                            - cameraForwardOffset;
                    }
                }

                SettingProfile.targetCameraRoot.SetPositionAndRotation(lookPosition, frameRotation);
            }
        }

        protected override void HandlePanAction(Vector2 moveDelta)
        {
            // pan with focal target
            if (FocusTarget != null)
            {
                // Panning moves opposite to the pointer, along the camera's right and up axes, so
                // the scene appears to follow the drag.
                Vector3 panDelta = -SettingProfile.targetCameraRoot.right * moveDelta.x + -SettingProfile.targetCameraRoot.up * moveDelta.y;

                FocusTarget.transform.position += panDelta;
            }
        }

        // Capture tap position to determine whether the next drag is a double-tap (→ rotate instead of spawn)
        private float _lastShortTapTime = -10f;
        private Vector2 _lastShortTapPos = Vector2.zero;

        private bool _isDoubleTapHoldRotate = false;

        // Timing and position thresholds for detecting a double-tap-and-hold.
        private const float DoubleTapHoldWindow = 0.35f;   // seconds between short tap and drag start
        private const float DoubleTapHoldPosThresholdPx = 20f;

        // Capture tap position so OnDraggingStart can detect a double-tap-and-hold
        private void OnShortTapped(Vector2 pos)
        {
            _lastShortTapTime = Time.time;
            _lastShortTapPos = pos;
        }

        protected void OnDoubleTapped(Vector2 pos)
        {
            // The stereo check runs first. The 3D edit-state checks after it then only suppress
            // double-taps inside stereo mode.
            if (SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState) == false)
                return;

            // suppress double-tap focus/reset while a 3D editing mode is active
            if (DrawingManager.CurrentSketchState == SketchStateType.Group3DShape ||
                DrawingManager.CurrentSketchState == SketchStateType.Pattern3DShape ||
                DrawingManager.CurrentSketchState == SketchStateType.Boolean3DShape)
                return;

            // Don't react if tapping/double-tapping UI (ViewCube, buttons, rotary picker, side menu, etc)
            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            // Don't fire while ViewCube drag is active
            if (CustomViewCubeManager.IsInteracting)
                return;

            // Tap on object: zoom and center on that specific object
            // Tap on empty background: reset camera to default position
            if (TryFocusObjectUnderCursor())
                return;

            // An empty background gives a full reset to distance 20 with the default view angle.
            Dispose();
        }

        private void ZoomFit(Bounds bounds)
        {
            var camera = SketchCameraManager.Instance.StereoCamera;

            var size = bounds.size;
            // The largest box side is used as the radius, and distance = radius / sin(fov/2).
            // Example: a size of 2 at 60° fov gives 2/0.5 = 4, clamped by SetZoomDistance.
            var radius = Mathf.Max(size.x, Mathf.Max(size.y, size.z));

            var sinHalfFOV = Mathf.Sin(camera.fieldOfView * Mathf.Deg2Rad / 2f);
            var halfLength = radius / sinHalfFOV;

            SetZoomDistance(halfLength); 
        }

        private bool TryFocusObjectUnderCursor()
        {
            // Use a layer mask so UI rays don't hit sketch shapes
            var focusMask = LayerMask.GetMask("3DScene");
            var ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            var hits = Physics.RaycastAll(ray, Mathf.Infinity, focusMask);

            if (hits.Length <= 0) return false;

            // Prefer the closest drawable shape (shapes own the colliders); use groupUID for group targeting
            float closest = Mathf.Infinity;
            // hits[0] is only a placeholder. If no tagged collider is found, closest stays
            // infinite and the method returns false.
            RaycastHit bestHit = hits[0];
            foreach (var h in hits)
            {
                // Only spline polygon and solid colliders count. Other 3DScene hits are ignored,
                // even when they are nearer.
                if (h.collider.CompareTag("SplinePolygon") || h.collider.CompareTag("SplineSolid"))
                {
                    if (h.distance <= closest)
                    {
                        closest = h.distance;
                        bestHit = h;
                    }
                }
            }

            if (closest == Mathf.Infinity)
                return false;

            var shape = bestHit.collider.GetComponentInParent<SolidShape>();
            if (shape != null)
            {
                FocusOnShape(shape);
            }
            else
            {
                var b = bestHit.collider.bounds;
                SetFocusTargetDirect(b.center, Quaternion.identity);
                ZoomFit(b);
            }
            return true;
        }

        // Zoom to a selected shape (or its group) using its bounds. Group-aware when possible.
        public void FocusOnShape(SolidShape shape)
        {
            if (shape == null) return;

            // A shape in a group frames the whole group. Otherwise only this shape is framed.
            string gid = shape.LocalSketchViewShape?.dataModelShape?.modelBase?.groupUID;
            System.Collections.Generic.IEnumerable<SolidShape> shapes;
            if (!string.IsNullOrEmpty(gid))
                shapes = SketchGroupHelper.GetAllShapesInGroup(gid);
            else
                shapes = new System.Collections.Generic.List<SolidShape> { shape };

            Bounds combinedBounds = default;
            // Despite its name, this flag means "bounds seeded". It stops default bounds at the
            // origin from being encapsulated.
            bool first = false;

            foreach (var s in shapes)
            {
                if (s == null) continue;
                var col = s.GetComponentInChildren<Collider>();
                if (col == null) continue;

                if (!first)
                {
                    combinedBounds = col.bounds;
                    first = true;
                }
                else
                {
                    combinedBounds.Encapsulate(col.bounds);
                }
            }

            // No shape had a collider, so the focus and zoom stay unchanged.
            if (!first) return;

            SetFocusTargetDirect(combinedBounds.center, Quaternion.identity);
            ZoomFit(combinedBounds);
        }

        private void DebugPrintDragInfo(DragInfo dragInfo)
        {
        }        

        #endregion
    }
}
