/*
 * Opens a context wheel for a visual constraint when it is clicked with any button in the
 * Move2DPoint state. The event payload is the wheel data, the current raycast hit position and the
 * constraint. Opening uses the click handler rather than pointer-up, whose override is left empty
 * so the inherited right-release path does nothing.
 */
using Custom.ContextWheel;
using Custom.Tool;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using ValueTuple = System.ValueTuple;

namespace Sketch.UI.ContextWheel
{
    public class SketchConstraintInteractable : SketchInteractableElement, IPointerClickHandler
    {
        public VisualConstraint parentVisualConstraint;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (DrawingManager.CurrentSketchState != SketchStateType.Move2DPoint)
            {
                return;
            }
            if (PopupGenerator.IsPopupDisplaying)
            {
                return;
            }
            if (!GenericContextWheelInteractable.AllowInteractable)
            {
                return;
            }

            // Checked last so that a click with no constraint sends nothing; the trigger method
            // reads the constraint's name for its log line.
            if (parentVisualConstraint == null)
            {
                return;
            }

            SendContextWheelTriggerEvent(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
        }

        private void SendContextWheelTriggerEvent(PointerEventData eventData)
        {
            Debug.Log(
                $"[<color=blue>{nameof(SketchConstraintInteractable)}</color>]: " +
                $"<color=green>clicked on interactable object | {parentVisualConstraint.name} |</color>"
            );

            _localEventNotifier.NotifyEvent("ContextWheelEvent_OnSpawnContextWheel_Position", (
                    contextWheelData, eventData.pointerCurrentRaycast.worldPosition, parentVisualConstraint
                )
            );
        }
    }
}
