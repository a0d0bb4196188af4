/*
 * Base for sketch elements that share one selection held by SketchInteractableSelection.Instance.
 * The static SetSelectedObjects and DeselectObjects change that selection, set each affected
 * element's focus state through the virtual SetSelectionMode, drop null entries and raise
 * OnSelectChanged or OnDeselectChanged. MakeHovered and MakeNotHovered keep a single static
 * hovered element. Tap callbacks set and clear a static LongTouch flag for subclasses to read.
 * Left presses select in Move2DPoint or Scale2DShape, and right releases there are forwarded to
 * the generic handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.ContextWheel;
using JetBrains.Annotations;
using Sketch.Core;
using Sketch.UI.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using IEnumerableExtension = Custom.Tool.IEnumerableExtension;

namespace Sketch.UI.ContextWheel
{
    public class SketchInteractableElement : GenericContextWheelInteractable, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Sketch Interactable Components")]
        public Collider attachedMeshCollider;

        #region Static Variables

        public static Action<IEnumerable<SketchInteractableElement>> OnSelectChanged;
        public static Action<IEnumerable<SketchInteractableElement>> OnDeselectChanged;

        #endregion

        #region Static Properties

        /// <summary>
        /// Read live from the keyboard on each call; either Ctrl key makes a click add to the
        /// selection instead of replacing it.
        /// </summary>
        public static bool IsMultiSelectModifierHeld => Input.GetKey(KeyCode.LeftControl) ||
                                                        Input.GetKey(KeyCode.RightControl);

        /// <summary>
        /// Static, so a long touch registered on one element is seen by whichever element handles
        /// the release.
        /// </summary>
        protected static bool LongTouch { get; set; }

        /// <summary>
        /// Starts as Displaying; subclasses override SetSelectionMode to redraw when it changes.
        /// </summary>
        protected InteractableFocusStateType CurrentState { get; set; } = InteractableFocusStateType.Displaying;

        /// <summary>
        /// The one element currently shown as hovered across all instances, or null.
        /// </summary>
        private static SketchInteractableElement HoveringObject { get; set; }

        #endregion
        

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (DrawingManager.CurrentSketchState != SketchStateType.Move2DPoint &&
                DrawingManager.CurrentSketchState != SketchStateType.Scale2DShape)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            var keepExistingSelection = IsMultiSelectModifierHeld;
            // Selection happens on press, before the generic base handler runs.
            SetSelectedObjects(new List<SketchInteractableElement> { this }, keepExistingSelection);
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (Custom.Tool.PopupGenerator.IsPopupDisplaying)
            {
                return;
            }

            if (DrawingManager.CurrentSketchState != SketchStateType.Move2DPoint &&
                DrawingManager.CurrentSketchState != SketchStateType.Scale2DShape)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Right)
            {
                return;
            }

            base.OnPointerUp(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        protected void MakeHovered()
        {
            if (HoveringObject == this)
            {
                return;
            }

            // The previous hover target goes back to None unless it is selected, so only one
            // element shows as hovered while selected ones keep their look.
            if (HoveringObject != null && HoveringObject.CurrentState < InteractableFocusStateType.Selected)
            {
                HoveringObject.SetSelectionMode(InteractableFocusStateType.None);
            }

            HoveringObject = this;
            SetSelectionMode(InteractableFocusStateType.Hovering);
        }

        protected void MakeNotHovered()
        {
            // An element still in the selection returns to Selected when hover ends; otherwise it
            // gets None, which a subclass may turn into Displaying.
            SetSelectionMode(
                SketchInteractableSelection.Instance.HasObject(this)
                    ? InteractableFocusStateType.Selected
                    : InteractableFocusStateType.None
            );
            if (HoveringObject == this)
            {
                HoveringObject = null;
            }
        }

        protected virtual void SetSelectionMode(InteractableFocusStateType toType)
        {
            CurrentState = toType;
        }

        [UsedImplicitly]
        private void LongTouchRegistered(Tap tap)
        {
            LongTouch = true;
        }

        [UsedImplicitly]
        private void LongTouchFinished(Touch touch)
        {
            LongTouch = false;
        }

        public static void SetSelectedObjects(
            List<SketchInteractableElement> objectsToBeSelected,
            bool addToExisting = false
        )
        {
            // A null list deselects everything without raising OnDeselectChanged, but
            // OnSelectChanged still fires with the emptied selection.
            if (objectsToBeSelected == null)
            {
                // Deselect all as nothing is to be selected
                DeselectObjects(null, true);
            }
            else
            {
                // Deselect existing if addToExisting is false
                if (addToExisting == false)
                {
                    // The silent deselect first resets the old elements to Displaying, so that
                    // only the new list ends up Selected.
                    DeselectObjects(null, true);
                    SketchInteractableSelection.Instance.ClearSelection();
                }

                SketchInteractableSelection.Instance.AddToSelection(objectsToBeSelected);

                if (SketchInteractableSelection.Instance.HasSelection)
                {
                    // Every selected element, old and new, is set to Selected again; for example,
                    // with Ctrl held the earlier points are reapplied and the new one joins them.
                    foreach (var selectedObject in SketchInteractableSelection.Instance.SelectedObjects)
                    {
                        if (selectedObject != null)
                        {
                            selectedObject.SetSelectionMode(InteractableFocusStateType.Selected);
                        }
                    }
                }
            }

            SketchInteractableSelection.Instance.RemoveNulls();
            OnSelectChanged?.Invoke(SketchInteractableSelection.Instance.SelectedObjects);
        }

        public static void DeselectObjects(List<SketchInteractableElement> objectsToDeselect,
            bool changeWithoutNotify = false)
        {
            // Collects the elements reported to OnDeselectChanged; as a set it drops duplicates in
            // the passed list.
            var deselectedObject = new HashSet<SketchInteractableElement>();
            if (objectsToDeselect == null)
            {
                if (SketchInteractableSelection.Instance.HasSelection)
                {
                    foreach (var selectedObject in SketchInteractableSelection.Instance.SelectedObjects)
                    {
                        if (selectedObject != null)
                        {
                            // Deselected elements go to Displaying, not None; in the control
                            // point's switch that shows the mesh without any highlight.
                            selectedObject.SetSelectionMode(InteractableFocusStateType.Displaying);
                        }
                    }
                }

                // Copied before ClearSelection so the event can still report what was removed.
                deselectedObject = new HashSet<SketchInteractableElement>(
                    SketchInteractableSelection.Instance.SelectedObjects
                );
                SketchInteractableSelection.Instance.ClearSelection();
            }
            else
            {
                deselectedObject.UnionWith(objectsToDeselect);
                SketchInteractableSelection.Instance.DeselectRange(objectsToDeselect);

                foreach (var toBeDeselected in objectsToDeselect)
                {
                    if (toBeDeselected != null)
                    {
                        toBeDeselected.SetSelectionMode(InteractableFocusStateType.Displaying);
                    }
                }
            }

            SketchInteractableSelection.Instance.RemoveNulls();

            // Listeners receive a list copied from the set, not the live selection.
            if (changeWithoutNotify == false)
            {
                OnDeselectChanged?.Invoke(IEnumerableExtension.ToList(deselectedObject));
            }
        }

        public static void RefreshSelectedObjects()
        {
            SketchInteractableSelection.Instance.RemoveNulls();
        }
    }
}
