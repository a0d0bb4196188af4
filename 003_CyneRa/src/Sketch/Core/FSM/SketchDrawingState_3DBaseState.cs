using System;
using System.Collections.Generic;
using CyneRa.Common;
using CyneRa.Legacy;
using Custom.Tool;
using RuntimeGizmos;
using Sketch.Components;
using Sketch.Helper;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using UnityEngine;

namespace Sketch.Core.FSM
{
    /// <summary>
    /// 3D base state contains common utilities used by all 3D operation states.
    /// </summary>
    public class SketchDrawingState_3DBaseState : SketchDrawingState
    {
        #region Events

        /// <summary>
        /// Fired when a 3D tool operation completes
        /// and transitions back to Move3DShape state.
        /// </summary>
        public static Action OnToolCompleted;

        #endregion

        #region Tutorial Support

        /// <summary>
        /// Override in derived states to specify which tutorial key to play on first use.
        /// Return null or empty to skip tutorial playback.
        /// </summary>
        public virtual string TutorialKey => string.Empty;

        #endregion

        public SketchDrawingState_3DBaseState(SketchStateType _nextState) : base(_nextState)
        {
        }

        #region Shared Utilities

        /// <summary>
        /// Ends a 3D tool operation and transitions to Move3DShape state with the resulting shapes selected.
        /// Selects the result shapes before switching states, then fires OnToolCompleted.
        /// </summary>
        public void CompleteToolToMoveState(IReadOnlyList<SolidShape> resultShapes, bool isSelect = false)
        {
            // Select the result shapes before state change
            if (resultShapes != null && resultShapes.Count > 0)
            {
                var interactables = new List<SketchInteractableElement>();
                foreach (var shape in resultShapes)
                {
                    if (shape != null && shape.AttachedSketchInteractable != null)
                    {
                        interactables.Add(shape.AttachedSketchInteractable);
                    }
                }

                if (interactables.Count > 0)
                {
                    SketchInteractableElement.SetSelectedObjects(interactables);
                }
            }

            // The selection is applied before the state changes so that Move3DShape starts with
            // the result shapes selected.
            DrawingManager.ChangeSketchState(SketchStateType.Move3DShape);

            // Notify listeners that the tool completed
            OnToolCompleted?.Invoke();

            // Visuals are set only after the state change, so whatever the new state does on entry
            // cannot overwrite them.
            if (isSelect)
            {
                if (resultShapes != null)
                {
                    foreach (var item in resultShapes)
                    {
                        if (item != null)
                        {
                            item.SetVisuals(false, true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if mouse was clicked on empty space and exits state if so.
        /// Returns true if state should exit, false otherwise.
        /// </summary>
        protected bool TryExitOnEmptySpaceClick()
        {
            if (UICanvasHelper.IsPointerOnUI("UI"))
                return false;

            // Acts only on the frame the primary button is released, not while it is held or
            // pressed.
            if (!Input.GetMouseButtonUp(0))
            {
                return false;
            }

            // Multi-finger gestures (pinch/pan/rotate) should never deselect.
            if (Input.touchCount > 1 || SketchInputManager.HasActiveOrRecentDragGesture)
            {
                return true;
            }

            // A hit on any 3DScene object counts as a click on content, so the state is kept.
            if (Physics.Raycast(
                    SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition),
                    out var raycastHitInfo,
                    Mathf.Infinity,
                    LayerMask.GetMask("3DScene")))
            {
                return false;
            }

            SketchInteractableElement.SetSelectedObjects(null);
            CompleteToolToMoveState(null);
            return true;
        }

        #endregion

        #region Tutorial Playback

        /// <summary>
        /// Plays the tutorial video if this is the user's first time entering a state.
        /// Uses PlayerPrefs to track first play. Override TutorialKey to specify which tutorial.
        /// </summary>
        protected void PlayFirstTimeTutorialVideo()
        {
            if (string.IsNullOrEmpty(TutorialKey))
                return;

            // The key includes the user ID so each account on the same device sees the tutorial
            // once.
            string prefsKey = $"{SocialManager.Instance.m_nUserID}_{TutorialKey}";

            // GetInt returns 0 for a key that was never set, so 0 means the tutorial has not been
            // shown yet.
            if (PlayerPrefs.GetInt(prefsKey) != 0)
                return; // Already played this tutorial

            if (!TutorialVideoLinkHelper.TutorialLinks.ContainsKey(TutorialKey))
                return;

            string urlToPlay = TutorialVideoLinkHelper.TutorialLinks[TutorialKey];

            // The tutorial is marked as shown only when a link exists, and before the popup is
            // queued. A key with no link will be checked again on later entries.
            PlayerPrefs.SetInt(prefsKey, 1);
            PlayerPrefs.Save();

            string title = SmartLocalization.LanguageManager.Instance.GetTextValue("LabelAdvancedModuleTutorials");
            string buttonLabel = SmartLocalization.LanguageManager.Instance.GetTextValue("EnterVideoRoom2");

            PopupGenerator.QueuePopupWithData("SketchUnityVideoPopup", (title, buttonLabel, urlToPlay));
        }

        #endregion
    }
}
