/*
 * Makes a sketch control point hoverable and selectable, and lets a right click open its context
 * wheel. Pointer input is gated by the global interactable flag, preview mode, open popups and the
 * current sketch state, and a release also records the point on SketchOnSurface. A static
 * display-mode flag reaches every enabled instance through a static event that each instance joins
 * on enable and leaves on disable; it switches idle points between visible and hidden. Every focus
 * change goes through SetSelectionMode, which turns None into Displaying while display mode is on
 * and then redraws the mesh and highlight.
 */
using System;
using System.Collections.Generic;
using Custom.ContextWheel;
using Custom.Tool;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.UI.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using ValueTuple = System.ValueTuple;

namespace Sketch.UI.ContextWheel
{
    public class SketchCPointInteractable : SketchInteractableElement
    {
        [Header("Components")]
        [SerializeField]
        public CPoint parentCPoint;

        [SerializeField]
        protected MeshRenderer _visualMeshRenderer;

        [SerializeField]
        protected HighlightPlus.HighlightEffect _visualHighlightEffect;

        /// <summary>
        /// Static event, so one IsInDisplayingMode change reaches every subscribed instance at
        /// once.
        /// </summary>
        private static Action<bool> OnDisplayModeStatusChanged;

        private static bool _isInDisplayingMode;

        /// <summary>
        /// Setting this, even to the same value, raises the event; unselected enabled points then
        /// move to Displaying for true or None for false.
        /// </summary>
        public static bool IsInDisplayingMode
        {
            get => _isInDisplayingMode;
            set
            {
                _isInDisplayingMode = value;
                OnDisplayModeStatusChanged?.Invoke(_isInDisplayingMode);
            }
        }

        /// <summary>
        /// True only in Move2DPoint, Scale2DShape or AddNodeConstraint; hover and unhover are
        /// ignored in any other state.
        /// </summary>
        private static bool IsInteractableSketchState
        {
            get
            {
                var notToBeInteractable =
                    DrawingManager.CurrentSketchState != SketchStateType.Move2DPoint &&
                    DrawingManager.CurrentSketchState != SketchStateType.Scale2DShape &&
                    DrawingManager.CurrentSketchState != SketchStateType.AddNodeConstraint;

                return !notToBeInteractable;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Removing before adding keeps a single subscription per instance, even if OnEnable
            // runs twice without OnDisable.
            OnDisplayModeStatusChanged -= OnDisplayModeChanged;
            OnDisplayModeStatusChanged += OnDisplayModeChanged;
            // Brings a freshly enabled point in line with a display-mode change it may have missed
            // while disabled.
            OnDisplayModeChanged(_isInDisplayingMode);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Unsubscribing stops a disabled point from reacting to display-mode changes and stops
            // the static event from holding a reference to it.
            OnDisplayModeStatusChanged -= OnDisplayModeChanged;
        }

        /// <summary>
        /// Runs its own gates and never calls the base pointer-up, so the inherited right-release
        /// handling is not used for points.
        /// </summary>
        public override void OnPointerUp(PointerEventData eventData)
        {
            if (!GenericContextWheelInteractable.AllowInteractable)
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

            if (DrawingManager.CurrentSketchState != SketchStateType.Move2DPoint &&
                DrawingManager.CurrentSketchState != SketchStateType.Scale2DShape &&
                DrawingManager.CurrentSketchState != SketchStateType.AddNodeConstraint)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left &&
                eventData.button != PointerEventData.InputButton.Right)
            {
                return;
            }

            // Recorded for every left or right release that passes the gates, before any wheel or
            // selection step.
            SketchOnSurface.LastClickedCPoint = parentCPoint;

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // AddNodeConstraint passes the gate above but never opens the wheel; the payload
                // tuple carries the wheel data, the press hit position and this point.
                if (DrawingManager.CurrentSketchState == SketchStateType.Move2DPoint ||
                    DrawingManager.CurrentSketchState == SketchStateType.Scale2DShape)
                {
                    // Fire event so as to open context window
                    _localEventNotifier.NotifyEvent("ContextWheelEvent_OnSpawnContextWheel_Position", (
                            contextWheelData, eventData.pointerPressRaycast.worldPosition, parentCPoint
                        )
                    );
                }
            }

            // In Scale2DShape, releasing on a point that is already selected keeps the current
            // selection, so a group being scaled does not shrink to this one point.
            if (DrawingManager.CurrentSketchState == SketchStateType.Scale2DShape &&
                SketchInteractableSelection.Instance.HasObject(this))
            {
                return;
            }

            // Right releases also reach here and select the point, unless the Scale2DShape case
            // above returned first.
            var keepExistingSelection = IsMultiSelectModifierHeld;
            SetSelectedObjects(new List<SketchInteractableElement> { this }, keepExistingSelection);
        }

        /// <summary>
        /// Marquee selection always adds to the existing selection, whether or not Ctrl is held.
        /// </summary>
        public void OnMarqueSelect()
        {
            SetSelectedObjects(new List<SketchInteractableElement> { this }, true);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!GenericContextWheelInteractable.AllowInteractable)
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

            // The base press handler selects on a left press in Move2DPoint or Scale2DShape and
            // then forwards to the generic handler.
            base.OnPointerDown(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (!GenericContextWheelInteractable.AllowInteractable)
            {
                return;
            }

            if (PopupGenerator.IsPopupDisplaying)
            {
                return;
            }

            if (IsInteractableSketchState)
            {
                MakeHovered();
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!GenericContextWheelInteractable.AllowInteractable)
            {
                return;
            }

            if (PopupGenerator.IsPopupDisplaying)
            {
                return;
            }

            // States that compare at or above Selected ignore pointer exit, so leaving a selected
            // point keeps its Selected look.
            if (CurrentState >= InteractableFocusStateType.Selected)
            {
                return;
            }

            if (IsInteractableSketchState)
            {
                MakeNotHovered();
            }
        }

        /// <summary>
        /// Unchanged states are skipped, so nothing is redrawn. None becomes Displaying while
        /// display mode is on; for example, unhovering an unselected point leaves it visible
        /// instead of hiding it.
        /// </summary>
        protected override void SetSelectionMode(InteractableFocusStateType toType)
        {
            if (CurrentState != toType)
            {
                if (IsInDisplayingMode && toType == InteractableFocusStateType.None)
                {
                    toType = InteractableFocusStateType.Displaying;
                }

                CurrentState = toType;
                UpdateVisualDisplay();
            }
        }

        private void UpdateVisualDisplay()
        {
            // Both effects are reset first so that a Hovering glow or a Selected overlay does not
            // carry over into the new state.
            _visualHighlightEffect.overlay = 0;
            _visualHighlightEffect.innerGlow = 0;
            switch (CurrentState)
            {
                case InteractableFocusStateType.Displaying:
                    _visualMeshRenderer.enabled = true;
                    _visualHighlightEffect.highlighted = false;
                    break;
                case InteractableFocusStateType.Hovering:
                    _visualMeshRenderer.enabled = true;
                    _visualHighlightEffect.innerGlow = 5;
                    _visualHighlightEffect.highlighted = true;
                    break;
                case InteractableFocusStateType.Selected:
                    _visualMeshRenderer.enabled = true;
                    _visualHighlightEffect.overlay = 1;
                    _visualHighlightEffect.highlighted = true;
                    break;
                case InteractableFocusStateType.None:
                default:
                    _visualMeshRenderer.enabled = false;
                    _visualHighlightEffect.highlighted = false;
                    break;
            }
        }

        private void OnDisplayModeChanged(bool to)
        {
            // Selected points keep their look while they stay in the selection.
            if (CurrentState == InteractableFocusStateType.Selected)
            {
                return;
            }

            // With display mode on this asks for Displaying; with it off it asks for None, which
            // hides the mesh, including on a point that is only hovered.
            SetSelectionMode(to ? InteractableFocusStateType.Displaying : InteractableFocusStateType.None);
        }
    }
}
