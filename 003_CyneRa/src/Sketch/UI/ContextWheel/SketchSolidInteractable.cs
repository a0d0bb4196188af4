/*
 * Turns pointer events on a solid shape into hover highlighting for its whole group, group-wide
 * selection and context wheel requests, with a touch pulse and a sound on long press. Input is
 * ignored while a popup shows, in preview mode or when interaction is off, and with mouse input
 * also while dragging. Pointer down places the pulse, a long touch shows it, and every pointer up
 * hides it again.
 */
using Custom.ContextWheel;
using DarkTonic.MasterAudio;
using HighlightPlus;
using JetBrains.Annotations;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;
using UnityEngine.EventSystems;
using Sketch.Components;
using Sketch.Components.UI;

namespace Sketch.UI.ContextWheel {
    public class SketchSolidInteractable : SketchInteractableElement {
        
        public SolidShape parentSolidShape;

        /// <summary>
        /// Shared by all solid interactables; while false, pointer enter and exit change no hover
        /// state.
        /// </summary>
        public static bool AllowHovering { get; set; } = true;
        private const string TouchSoundName = "CopyShape";

        protected override void OnEnable() {
            base.OnEnable();
        }

        protected override void OnDisable() {
            base.OnDisable();
        }

        [UsedImplicitly]
        public void OnLongTouch(Tap tap) {
            if (DrawingManager.CurrentSketchState != SketchStateType.Move3DShape) return;

            MasterAudio.PlaySoundAndForget(TouchSoundName);
            SketchDrawingResourceManager.TouchPulse.SetActive(true);
        }

        public override void OnPointerUp(PointerEventData eventData) {
            // Hidden before any guard, so the pulse never stays visible after release.
            SketchDrawingResourceManager.TouchPulse.SetActive(false);

            // Only mouse input ignores releases that end a drag.
            if (PlatformDetectionHelper.UseMouseInput && SketchInputManager.IsDragging) {
                return;
            }

            if (Custom.Tool.PopupGenerator.IsPopupDisplaying) return;
            if (!AllowInteractable) return;
            if (DrawingManager.IsInPreviewMode) return;

            // LongTouch is read and cleared only after the guards pass, so an ignored release
            // leaves it as it was.
            var wasLongTouch = LongTouch;
            LongTouch = false;

            // Idle and Move3DShape are the only states in which a long touch or a right click
            // opens the wheel.
            var allowsExtra = DrawingManager.CurrentSketchState == SketchStateType.Idle ||
                              DrawingManager.CurrentSketchState == SketchStateType.Move3DShape;
            
            if (eventData.button == PointerEventData.InputButton.Left) {
                if (allowsExtra && wasLongTouch) {
                    TriggerContextWheel(eventData);
                    return;
                }

                // A plain click on an already selected shape changes nothing; only with the
                // multi-select modifier held does it deselect the shape and its group.
                if (!parentSolidShape.IsSelected) {
                    // Click: select this object AND its group
                    parentSolidShape.ToggleSelected(true);
                    SketchGroupHelper.ExpandSelectionToGroup(parentSolidShape);
                }
                else if (IsMultiSelectModifierHeld) {
                    // Multi-select modifier + click: deselect this object AND its group
                    parentSolidShape.ToggleSelected(false);
                    SketchGroupHelper.CollapseGroupSelection(parentSolidShape);
                }
            }
            else if (eventData.button == PointerEventData.InputButton.Right && allowsExtra) {
                TriggerContextWheel(eventData);
            }
           
        }

        public override void OnPointerDown(PointerEventData eventData) {
            if (SketchInputManager.IsDragging) return;
            if (Custom.Tool.PopupGenerator.IsPopupDisplaying) return;
            if (!AllowInteractable) return;
            if (DrawingManager.IsInPreviewMode) return;

            SketchDrawingResourceManager.TouchPulse.transform.position = eventData.pointerPressRaycast.worldPosition;
            base.OnPointerDown(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            if (SketchInputManager.IsDragging) return;
            if (!AllowInteractable) return;
            if (!AllowHovering) return;

            MakeHovered();
        }

        public override void OnPointerExit(PointerEventData eventData) {
            if (SketchInputManager.IsDragging) return;
            if (!AllowInteractable) return;
            if (!AllowHovering) return;
            
            MakeNotHovered();
        }

        /// <summary>
        /// Hovering and every other non-selected state act on the whole group, while Selected
        /// outlines only this shape and keeps the highlight.
        /// </summary>
        protected override void SetSelectionMode(InteractableFocusStateType toType) {
            base.SetSelectionMode(toType);
            switch (toType) {
                case InteractableFocusStateType.Hovering:
                    ToggleGroupHighlight(true);
                    break;
                case InteractableFocusStateType.Selected:
                    parentSolidShape.ToggleOutline(true);
                    break;
                default:
                    ToggleGroupHighlight(false);
                    parentSolidShape.ToggleOutline(false);
                    break;
            }
        }

        // Debounce: the same group highlight toggle is applied at most once per frame.
        private static int _lastGroupToggleFrame = -1;
        /// <summary>
        /// Together with the frame number, this identifies the last applied group and direction;
        /// both are static, so every solid interactable shares them.
        /// </summary>
        private static string _lastGroupToggleKey = "";

        /// <summary>
        /// Example: shapes A and B in group "g" both get hover at frame 100. A stores "g|1" and
        /// highlights the group; B then finds the same frame and key and returns. A shape with no
        /// group id skips the check entirely.
        /// </summary>
        private void ToggleGroupHighlight(bool isHighlighted) {
            if (parentSolidShape == null) return;

            var groupUid = parentSolidShape.LocalSketchViewShape != null
                ? parentSolidShape.LocalSketchViewShape.dataModelShape.modelBase.groupUID
                : null;

            if (!string.IsNullOrEmpty(groupUid)) {
                var key = groupUid + "|" + (isHighlighted ? "1" : "0");
                if (_lastGroupToggleFrame == Time.frameCount && _lastGroupToggleKey == key) {
                    return; // Already toggled this group+direction this frame
                }
                _lastGroupToggleFrame = Time.frameCount;
                _lastGroupToggleKey = key;
            }

            foreach (var shape in SketchGroupHelper.GetShapesIncludingGroup(parentSolidShape)) {
                if (shape != null)
                    shape.ToggleHighlight(isHighlighted);
            }
        }

        /// <summary>
        /// Stores the hit point, normal and shape in SketchOnSurface before notifying, so handlers
        /// can read them, then passes the wheel data, hit point and shape as one tuple.
        /// </summary>
        private void TriggerContextWheel(PointerEventData eventData) {
            SketchOnSurface.LastClickHitPoint   = eventData.pointerPressRaycast.worldPosition;
            SketchOnSurface.LastClickHitNormal  = eventData.pointerPressRaycast.worldNormal;
            SketchOnSurface.LastClickedPolygon  = parentSolidShape.transform;
            Debug.Log($"[<color=blue>{nameof(SketchSolidInteractable)}</color>]: <color=green>clicked on interactable object | {gameObject.name} | at position | {eventData.pointerPressRaycast.worldPosition} |</color>");
            _localEventNotifier.NotifyEvent("ContextWheelEvent_OnSpawnContextWheel_Position", (contextWheelData, eventData.pointerPressRaycast.worldPosition, parentSolidShape));
        }

    }
}
