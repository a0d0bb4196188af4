/*
 * Gives a scene edge hover feedback and opens its context wheel on a mouse right click or after a
 * long touch. A press places the shared touch pulse at the hit point; for a mouse right press it
 * also plays a sound and shows the pulse, and OnLongTouch does the same for touch. A release
 * always hides the pulse and clears the shared LongTouch flag. It fires the wheel event only when
 * the edge's InteractableStates contain the current sketch state and every other gate passes.
 */
using Custom.ContextWheel;
using Custom.Tool;
using DarkTonic.MasterAudio;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;
using UnityEngine.EventSystems;
using ValueTuple = System.ValueTuple;

namespace Sketch.UI.ContextWheel
{
    public class SketchEdgeInteractable : SketchInteractableElement
    {
        /// <summary>
        /// Static switches shared by every edge, so hovering or the context wheel can be turned off
        /// for all edges at once.
        /// </summary>
        public static bool AllowHovering { get; set; } = true;
        public static bool AllowContextMenu { get; set; } = true;

        public SketchSceneEdge parentEdge;

        public override void OnPointerUp(PointerEventData eventData)
        {
            SketchDrawingResourceManager.TouchPulse.SetActive(false);

            if (!parentEdge.InteractableStates.Contains(DrawingManager.CurrentSketchState))
            {
                LongTouch = false;
                return;
            }

            if (!GenericContextWheelInteractable.AllowInteractable || !AllowContextMenu)
            {
                LongTouch = false;
                return;
            }

            if (PlatformDetectionHelper.UseMouseInput)
            {
                // The drag check on release applies only to mouse input; touch releases skip it.
                if (SketchInputManager.IsDragging)
                {
                    LongTouch = false;
                    return;
                }
            }

            if (DrawingManager.IsInPreviewMode || PopupGenerator.IsPopupDisplaying)
            {
                LongTouch = false;
                return;
            }

            // Copied before clearing so the flag is reset for the next gesture; a left release
            // opens the wheel only when a long touch was registered first.
            bool isTouchClick = LongTouch;
            LongTouch = false;
            if (eventData.button != PointerEventData.InputButton.Right &&
                !isTouchClick)
            {
                return;
            }

            // Fire event so as to open context window
            SketchOnSurface.LastClickHitPoint = eventData.pointerPressRaycast.worldPosition;
            _localEventNotifier.NotifyEvent("ContextWheelEvent_OnSpawnContextWheel_Position", (
                    contextWheelData, eventData.pointerPressRaycast.worldPosition, parentEdge
                )
            );
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!GenericContextWheelInteractable.AllowInteractable)
            {
                return;
            }

            if (SketchInputManager.IsDragging)
            {
                return;
            }

            if (DrawingManager.IsInPreviewMode)
            {
                return;
            }

            if (PopupGenerator.IsPopupDisplaying)
            {
                return;
            }

            // The pulse is moved on every accepted press, but it is shown only for mouse right
            // presses here or by OnLongTouch.
            SketchDrawingResourceManager.TouchPulse.transform.position =
                eventData.pointerPressRaycast.worldPosition;

            if (eventData.button != PointerEventData.InputButton.Right)
            {
                return;
            }

            if (PlatformDetectionHelper.UseMouseInput)
            {
                MasterAudio.PlaySoundAndForget("CopyShape");
                SketchDrawingResourceManager.TouchPulse.SetActive(true);
            }

            // Reached only for right presses, so the base handler returns before selecting or
            // forwarding, because it acts only on left presses.
            base.OnPointerDown(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (!IsHoverableNow())
            {
                return;
            }

            parentEdge.ToggleHovering(true);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!IsHoverableNow())
            {
                return;
            }

            parentEdge.ToggleHovering(false);
        }

        public void OnLongTouch(Tap tap)
        {
            MasterAudio.PlaySoundAndForget("CopyShape");
            SketchDrawingResourceManager.TouchPulse.SetActive(true);
        }

        private bool IsHoverableNow()
        {
            return
                GenericContextWheelInteractable.AllowInteractable && AllowHovering &&
                !SketchInputManager.IsDragging &&
                !DrawingManager.IsInPreviewMode && !PopupGenerator.IsPopupDisplaying;
        }
    }
}
