/*
 * Turns pointer events on a polygon into hover, selection and context wheel requests. It blocks
 * them while dragging, while a popup shows, in preview mode or while the 2D transform gizmo is in
 * use. Visual changes reach parentPolygon through SetSelectionMode.
 */
using Custom.ContextWheel;
using Custom.Tool;
using RuntimeGizmos;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sketch.UI.ContextWheel {
    public class SketchPolygonInteractable : SketchInteractableElement {
        public PolygonShape parentPolygon;

        /// <summary>
        /// Removing before adding keeps a single subscription however often the object is enabled.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();
            TransformGizmo2D.OnTransformingChanged -= OnGizmo2DTransformingChanged;
            TransformGizmo2D.OnTransformingChanged += OnGizmo2DTransformingChanged;
        }

        protected override void OnDisable() {
            base.OnDisable();
            TransformGizmo2D.OnTransformingChanged -= OnGizmo2DTransformingChanged;
        }

        /// <summary>
        /// A gizmo drag that starts under the pointer would otherwise leave the polygon
        /// highlighted.
        /// </summary>
        private void OnGizmo2DTransformingChanged(bool isTransforming) {
            if (isTransforming && CurrentState == InteractableFocusStateType.Hovering) {
                MakeNotHovered();
            }
        }

        /// <summary>
        /// LongTouch is cleared on every path, so a long press never carries over to the next
        /// release. In Move2DPoint only a right click or a long touch opens the wheel. In other
        /// states a left click toggles selection, and the wheel opens only for a right click in
        /// Move3DShape.
        /// </summary>
        public override void OnPointerUp(PointerEventData eventData) {
            if (!IsInteractable()) {
                LongTouch = false;
                return;
            }

            if (SketchCameraManager.TransformGizmo2D != null && SketchCameraManager.TransformGizmo2D.IsTransforming) {
                LongTouch = false;
                return;
            }

            SketchStateType currentSketchState = DrawingManager.CurrentSketchState;
            bool wasLongTouch = LongTouch;
            LongTouch = false;

            if (currentSketchState == SketchStateType.Move2DPoint) {
                if (eventData.button != PointerEventData.InputButton.Right && !wasLongTouch) {
                    return;
                }
            }
            else if (eventData.button == PointerEventData.InputButton.Left) {
                parentPolygon.ToggleSelected(!parentPolygon.IsSelected);
                return;
            }
            else if (currentSketchState != SketchStateType.Move3DShape || eventData.button != PointerEventData.InputButton.Right) {
                return;
            }

            // The hit point and polygon are stored before notifying, so handlers of the event can
            // read them.
            SketchOnSurface.LastClickHitPoint  = eventData.pointerPressRaycast.worldPosition;
            SketchOnSurface.LastClickedPolygon = parentPolygon.transform;
            _localEventNotifier.NotifyEvent("ContextWheelEvent_OnSpawnContextWheel_Position", (contextWheelData, eventData.pointerPressRaycast.worldPosition, parentPolygon));
        }

        public override void OnPointerDown(PointerEventData eventData) {
            // Presses are ignored whenever the gizmo object is active, not only while it is
            // transforming.
            if (SketchCameraManager.TransformGizmo2D.gameObject.activeSelf) {
                return;
            }

            if (!IsInteractable()) {
                return;
            }

            base.OnPointerDown(eventData);
        }

        /// <summary>
        /// Enter checks the gizmo's transforming flag but exit does not, so an exit during a gizmo
        /// drag still clears hover.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData) {
            if (SketchInputManager.IsDragging) return;
            if (SketchCameraManager.TransformGizmo2D != null && SketchCameraManager.TransformGizmo2D.IsTransforming) return;
            if (!AllowInteractable) return;
            MakeHovered();
        }

        public override void OnPointerExit(PointerEventData eventData) {
            if (SketchInputManager.IsDragging) return;
            if (!AllowInteractable) return;
            MakeNotHovered();
        }

        private bool IsInteractable() {
            return AllowInteractable && !SketchInputManager.IsDragging && !PopupGenerator.IsPopupDisplaying && !DrawingManager.IsInPreviewMode;
        }

        /// <summary>
        /// Hovering highlights and Selected outlines without clearing the other effect. Displaying
        /// clears both and shows the inactive material, and every other state clears both and
        /// restores the default material.
        /// </summary>
        protected override void SetSelectionMode(InteractableFocusStateType toType) {
            base.SetSelectionMode(toType);
            switch (toType) {
                case InteractableFocusStateType.Hovering:
                    parentPolygon.ToggleHighlight(true);
                    break;
                case InteractableFocusStateType.Selected:
                    parentPolygon.ToggleOutline(true);
                    break;
                case InteractableFocusStateType.Displaying:
                    parentPolygon.ToggleHighlight(false);
                    parentPolygon.ToggleOutline(false);
                    parentPolygon.ToggleInActiveVisual(false);
                    break;
                default:
                    parentPolygon.ToggleHighlight(false);
                    parentPolygon.ToggleOutline(false);
                    parentPolygon.ToggleInActiveVisual(true);
                    break;
            }
        }
    }
}
