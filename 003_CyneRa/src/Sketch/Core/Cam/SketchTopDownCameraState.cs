/*
 * Runs the orthographic top-down camera for sketch mode on top of CustomTopDownState. Enter
 * subscribes the gesture handlers and Exit removes them. Execute only runs the base update while
 * the sketch is not in a stereo state. Drags and trackpad scroll pan through PanControl, and pinch
 * zooms around the point under the mouse. A double-tap either focuses a polygon shape under the
 * cursor or, on empty space, calls Dispose to switch between the two double-click zoom sizes.
 */
using Custom;
using Custom.Tool;
using CyneRa.Common;
using CyneRa.Common.InputSystem;
using Sketch.Components;
using System;
using UnityEngine;

namespace Sketch.Core.Cam
{
    public class SketchTopDownCameraState : CustomTopDownState
    {
        /// <summary>
        /// Set in OnDraggingStart and refreshed after each OnDragging, so every drag event pans by
        /// the movement since the previous event.
        /// </summary>
        protected Vector2 _previousPointerPos;

        // Match the orbit mode's trackpad pan factor

        const float TrackpadPanPixelsPerScrollUnit = 40f;

        #region Protected Methods

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            AddOrRemoveListeners(true);
        }

        public override void Execute(object dataObj)
        {
            if (!SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, true))
            {
                base.Execute(dataObj);
            }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            AddOrRemoveListeners(false);
        }

        /// <summary>
        /// Switches to whichever of DCZoomTargetIn and DCZoomTargetOut is farther from the current
        /// size. For example, with In 5, Out 20 and size 6, the differences are 1 and 14, so it
        /// zooms to 20. It also aims the focus at ResetPosition.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            var camCurrentZoom = SettingProfile.targetCamera.orthographicSize;

            var zoomInDifference = Mathf.Abs(SettingProfile.DCZoomTargetIn - camCurrentZoom);
            var zoomOutDifference = Mathf.Abs(SettingProfile.DCZoomTargetOut - camCurrentZoom);

            if (zoomInDifference < zoomOutDifference)
            {
                ZoomFocusSize = SettingProfile.DCZoomTargetOut;
            }
            else
            {
                ZoomFocusSize = SettingProfile.DCZoomTargetIn;
            }

            IsZoomMoving = true;
            IsZoomFocusing = true;
            ZoomFocusPosition = ResetPosition;
        }

        /// <summary>
        /// Writes orthographicSize directly, clamped to [minZoom, maxZoom]. Unlike OnPinch, it does
        /// not raise OnZoomChange.
        /// </summary>
        public void SetZoomDistance(float toValue)
        {
            var zoomValue = Mathf.Clamp(toValue, SettingProfile.minZoom, SettingProfile.maxZoom);
            SettingProfile.targetCamera.orthographicSize = zoomValue;
        }

        public int GetZoomLevelForDynamicMeshColliders(int numLevels)
        {
            // Convert the linear min/max/current zoom into a 0..N-1 bucket index.
            var min = SettingProfile.minZoom;
            var max = SettingProfile.maxZoom;
            var current = SettingProfile.targetCamera.orthographicSize;
            // Example: min 2, max 12, size 7 and 5 levels gives (5/10)*4 = 2. Sizes outside the
            // range are clamped to 0 or numLevels-1.
            return Mathf.Clamp(Mathf.RoundToInt((current - min) / (max - min) * (numLevels - 1)), 0, numLevels - 1);
        }

        public float GetLinearZoomValue(float minValue, float maxValue)
        {
            float zoomMin = SettingProfile.minZoom;
            float zoomMax = SettingProfile.maxZoom;
            // Clamping the size first keeps t in 0..1, so the result stays between minValue and
            // maxValue. For example, min 2, max 12 and size 7 give t = 0.5.
            float currentZoom = Mathf.Clamp(SettingProfile.targetCamera.orthographicSize, zoomMin, zoomMax);
            float t = (currentZoom - zoomMin) / (zoomMax - zoomMin);
            return Mathf.Lerp(minValue, maxValue, t);
        }

        /// <summary>
        /// Removes every handler first and re-adds them only when isAdd is true. Single-finger and
        /// multi-finger drags share the same handlers.
        /// </summary>
        private void AddOrRemoveListeners(bool isAdd)
        {
            IT_Gesture.onDraggingStartE -= OnDraggingStart;
            IT_Gesture.onDraggingEndE -= OnDraggingEnd;
            IT_Gesture.onDraggingE -= OnDragging;
            IT_Gesture.onPinchE -= OnPinch;
            IT_Gesture.onDoubleTapE -= OnDoubleTapped;
            IT_Gesture.onMFDraggingE -= OnDragging;
            IT_Gesture.onMFDraggingStartE -= OnDraggingStart;
            IT_Gesture.onMFDraggingEndE -= OnDraggingEnd;
            IT_Gesture.onPinchE -= OnPinch;

            if (isAdd)
            {
                IT_Gesture.onDraggingStartE += OnDraggingStart;
                IT_Gesture.onDraggingEndE += OnDraggingEnd;
                IT_Gesture.onDraggingE += OnDragging;
                IT_Gesture.onPinchE += OnPinch;
                IT_Gesture.onDoubleTapE += OnDoubleTapped;
                IT_Gesture.onMFDraggingE += OnDragging;
                IT_Gesture.onMFDraggingStartE += OnDraggingStart;
                IT_Gesture.onMFDraggingEndE += OnDraggingEnd;
                IT_Gesture.onPinchE += OnPinch;
            }
        }

        /// <summary>
        /// Storing the start position makes the first OnDragging delta relative to where the drag
        /// began.
        /// </summary>
        protected void OnDraggingStart(DragInfo dragInfo)
        {
            _previousPointerPos = dragInfo.pos;
        }

        protected void OnDraggingEnd(DragInfo dragInfo)
        {
        }

        protected void OnDragging(DragInfo dragInfo)
        {
            // skip iPad index 0 drag — it's the shape drag for shape creation

            if (dragInfo.isMouse && dragInfo.index == 0 || !dragInfo.isMouse && dragInfo.fingerCount != PanTouchFingerCount)
                return;

            // Only mouse buttons other than index 0, and touches with exactly PanTouchFingerCount
            // fingers, get this far.
            Vector2 delta = new Vector2(dragInfo.pos.x - _previousPointerPos.x, dragInfo.pos.y - _previousPointerPos.y);

            if (SettingProfile.dragEnabled)
            {
                PanControl(delta);
            }

            // Updated even when dragEnabled is false, so turning drag back on does not pan by one
            // large stale delta.
            _previousPointerPos = dragInfo.pos;
        }

        protected void OnPinch(PinchInfo PI)
        {
            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            HandleSlerpAnimation();

            // Zooms around the world point under the mouse. Example: magnitude 2, zoomStepSize 0.5
            // and pinchSpeed 1 pass -1 as the zoom amount.
            ZoomOrthoCamera(SettingProfile.targetCamera.ScreenToWorldPoint(Input.mousePosition), -PI.magnitude * SettingProfile.zoomStepSize * SettingProfile.pinchSpeed);

            OnZoomChange?.Invoke(SettingProfile.targetCamera.orthographicSize);
        }

        private bool TryFocusObjectUnderCursor()
        {
            // Use a layer mask so we never hit UI (e.g. UICanvas) behind shapes
            LayerMask focusMask = LayerMask.GetMask("3DScene");
            // Uses SketchCamera, not StereoCamera, because this state drives the top-down view.
            var ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);
            var hits = Physics.RaycastAll(ray, Mathf.Infinity, focusMask);

            // Takes the first SplinePolygon hit in array order. Other tags on the 3DScene layer
            // are ignored.
            foreach (var h in hits)
            {
                // Only polygon shapes are focus targets here
                if (h.collider.CompareTag("SplinePolygon"))
                {
                    var b = h.collider.bounds;
                    // Keeps the camera root's current height, so the focus only moves in x and z.
                    ZoomFocusPosition = new Vector3(b.center.x, SettingProfile.targetCameraRoot.position.y, b.center.z);
                    // The larger horizontal half-size plus 1. For example, extents of 3 and 4 give
                    // a zoom size of 5.
                    ZoomFocusSize = Mathf.Max(b.extents.x, b.extents.z) + 1f;
                    IsZoomFocusing = true;
                    IsZoomMoving = true;
                    return true;
                }
            }

            return false;
        }

        protected void OnDoubleTapped(Vector2 pos)
        {
            // Don't react if tapping/double-tapping UI (ViewCube, rotary picker, side menu, etc)
            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            var state = DrawingManager.CurrentSketchState;

            // Don't treat a touch as a camera double-click while a shape is being sketched or dragged out
            if (state == SketchStateType.SketchingShape
                    || state == SketchStateType.DragRectangleShape
                    || state == SketchStateType.DragCircleShape
                    || state == SketchStateType.DragPolygonShape)
                return;

            // Double-click an object to focus on it instead of resetting the camera
            if (TryFocusObjectUnderCursor())
                return;

            // On empty background, Dispose toggles between the two zoom sizes.
            Dispose();
        }

        private void HandleTrackpadScrollPan()
        {
            if (!SettingProfile.dragEnabled)
                return;

            // The scroll delta is multiplied by 40 with no pan sensitivity applied. For example,
            // (0.5, 0) pans by (20, 0).
            Vector2 delta = TrackpadGestureInput.PanScrollDelta;
            if (delta == Vector2.zero)
                return;

            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            // The top-down camera pans with the scroll delta.
            PanControl(delta * TrackpadPanPixelsPerScrollUnit);
        }

        /// <summary>
        /// Runs in this order each frame: trackpad pan, edge scroll, zoom, then snap or follow,
        /// double-click zoom targeting, clamping, and finally the dolly rail.
        /// </summary>
        protected override void HandleCameraMovePosition()
        {
            HandleTrackpadScrollPan();

            if (SettingProfile.enableEdgeMove && SettingProfile.edgeBoundary > 0)
            {
                EdgeScroll();
            }

            if (SettingProfile.zoomEnabled)
            {
                ZoomControl();
            }

            // A snap target takes priority, so followTarget is ignored while one is set.
            if (snapTarget != null)
            {
                ConformToSnapTarget();
            }
            else if (SettingProfile.followTarget != null)
            {
                // Moves the fraction lerpSpeed of the remaining gap each frame. With 0.1, the root
                // covers 10% of the distance to followTarget plus offset.
                SettingProfile.targetCameraRoot.position = Vector3.Lerp(SettingProfile.targetCameraRoot.position, SettingProfile.followTarget.transform.position + SettingProfile.offset, SettingProfile.lerpSpeed);
            }

            if (SettingProfile.DCTranslate || SettingProfile.DCZoom)
            {
                ZoomTarget();
            }

            if (SettingProfile.clampCamera)
            {
                CameraClamp();
            }

            if (SettingProfile.dollyRail != null)
            {
                StickToDollyRail();
            }
        }

        #endregion
    }
}
