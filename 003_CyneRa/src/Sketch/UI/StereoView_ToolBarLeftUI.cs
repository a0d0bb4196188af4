/*
 * Drives the left 3D-editing toolbar, where each tool button key names a SketchStateType. A click
 * asks DrawingManager to toggle that stereo-view tool mode, then shows the matching tool panel and
 * button highlight and slides the shared drawer open. _activeKey remembers the one tool currently
 * on, so a second click on the same key turns it off and closes the drawer. The toolbar also
 * closes itself when the 3D drawing state reports a finished tool, through a static event it
 * listens to while enabled. In preview mode every expandable root button is made non-interactive
 * on enable.
 */
using System.Collections.Generic;
using UnityEngine;
using Doozy.Engine.UI;
using SmartLocalization;
using Custom.ExpendableButton;
using CyneRa.Legacy;
using Sketch.Core.FSM;
using Sketch.Core;
using static Sketch.Core.DrawingManager;
using Sketch.UI.ContextWheel;

namespace Sketch.UI
{
    public class StereoView_ToolBarLeftUI : ToolBarUIBase
    {
        /// <summary>
        /// Key of the tool currently switched on, or empty when none is. Every close path resets it
        /// to empty, so the next click on any key counts as turning a tool on.
        /// </summary>
        private string _activeKey;

        private void OnEnable()
        {
            // Runs on every enable, so entering preview mode locks the root buttons the next time
            // this toolbar appears. Leaving preview mode does not unlock them here.
            ConfigureToolBarMode(IsInPreviewMode);

            // Removing before adding guards against a duplicate handler, since the event is static
            // and outlives this component; OnDisable removes it again.
            SketchDrawingState_3DBaseState.OnToolCompleted -= OnToolCompletedListener;
            SketchDrawingState_3DBaseState.OnToolCompleted += OnToolCompletedListener;
        }

        private void OnDisable()
        {
            _activeKey = string.Empty;
            // Instant close snaps the drawer shut, hides panels and resets every expandable button
            // without waiting for a tween.
            SequencedClose(true);

            SketchDrawingState_3DBaseState.OnToolCompleted -= OnToolCompletedListener;
        }

        /// <summary>
        /// Runs when the 3D state finishes a tool. The toolbar drops its active tool, clears
        /// highlights and animates the drawer closed, without toggling the tool mode off itself.
        /// </summary>
        private void OnToolCompletedListener()
        {
            _activeKey = string.Empty;

            ClearAllToolButtonHighlights();
            SequencedClose(false);
        }

        protected override void OnExpandableHideRequested()
        {
            // Hiding an expandable while a 3D drawing state is current clears the selection and
            // asks the state to finish the tool and move to its move state, instead of closing
            // panels. Outside such a state the base close runs.
            SketchDrawingState_3DBaseState tempBaseState = DrawingManager.SketchStateHandler?.CurrentState as SketchDrawingState_3DBaseState;

            if (tempBaseState != null)
            {
                //Clear gizmo and selected shapes;
                SketchInteractableElement.SetSelectedObjects(null);
                tempBaseState.CompleteToolToMoveState(null);
            }
            else
            {
                base.OnExpandableHideRequested();
            }
        }

        private void ConfigureToolBarMode(bool isPreviewMode)
        {
            if (!isPreviewMode)
            {
                return;
            }

            if (_expendableBtns == null)
            {
                return;
            }
            if (_expendableBtns.Count == 0)
            {
                return;
            }

            // Only the root buttons are locked; nested tool buttons keep their own interactable
            // setting.
            foreach (CustomExpendableButton tempButton in _expendableBtns)
            {
                tempButton.rootButton.interactable = false;
            }
        }

        /// <summary>
        /// Trace: with _activeKey empty, clicking "SketchStateType.Move3DShape" sets isActive true,
        /// turns Move on, shows its panel and highlight and opens the drawer. Clicking it again
        /// leaves _activeKey unchanged and isActive false, so the switch turns Move off and the
        /// toolbar closes.
        /// </summary>
        protected override void OnToolBtnClicked(string key)
        {
            // lastkey keeps the previous tool so its panel can be hidden when the user jumps
            // straight to another tool.
            string lastkey = _activeKey;
            bool isActive = false;

            if (_activeKey == key) isActive = false;
            else
            {
                _activeKey = key;
                isActive = true;
            }

            // Switching from tool A to tool B hides A's panel here; the switch below toggles B on
            // and makes no call that switches A off.
            if (isActive && !string.IsNullOrEmpty(lastkey) && lastkey != key)
            {
                if (_toolPanelsDictionary != null)
                {
                    if (_toolPanelsDictionary.ContainsKey(lastkey) && _toolPanelsDictionary[lastkey] != null)
                    {
                        _toolPanelsDictionary[lastkey].SetActive(false);
                    }
                }
            }

            // Switching on _activeKey works for both cases, because when turning off it still
            // holds the clicked key. Keys outside these cases toggle no mode but still get their
            // panel and highlight.
            switch (_activeKey)
            {
                case "SketchStateType.Move3DShape":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Move3DShape);
                        break;
                    }
                case "SketchStateType.Rotate3DShape":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Rotate3DShape);

                        break;
                    }
                case "SketchStateType.Scale3DShape":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Scale3DShape);

                        break;
                    }
                case "SketchStateType.Extrude":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Extrude);
                        break;
                    }
                case "SketchStateType.Boolean3DShape":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Boolean3DShape);
                        break;
                    }
                case "SketchStateType.Bevel":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Bevel);
                        break;
                    }
                case "SketchStateType.AddText":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.AddText);
                        break;
                    }
                case "SketchStateType.AddPrimitiveSolid":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.AddPrimitiveSolid);
                        break;
                    }
                case "SketchStateType.Change3DShapeColor":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Change3DShapeColor);
                        break;
                    }
                case "SketchStateType.Group3DShape":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Group3DShape);
                        break;
                    }
                case "SketchStateType.Magnet3DShape":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Magnet3DShape);

                        break;
                    }
                case "SketchStateType.AlignmentTool":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.AlignmentTool);

                        break;
                    }
                case "SketchStateType.Pattern3DShape":
                    {
                        DrawingManager.Instance.ToggleStereoViewToolMode(isActive, SketchStateType.Pattern3DShape);
                        break;
                    }
            }

            // Turn-off path: the tool mode was already switched off above, so only UI state is
            // reset and the drawer animates closed.
            if (!isActive)
            {
                _activeKey = string.Empty;
                ClearAllToolButtonHighlights();
                SequencedClose(false);
                return;
            }

            // Exactly the clicked key's panel is shown and every other non-null panel is hidden,
            // so one tool panel is visible at a time.
            if (_toolPanelsDictionary != null)
            {
                if (_toolPanelsDictionary.Count > 0)
                {
                    foreach (KeyValuePair<string, GameObject> tempPanelPair in _toolPanelsDictionary)
                    {
                        if (tempPanelPair.Value == null)
                        {
                            continue;
                        }

                        if (tempPanelPair.Key == key && isActive != false)
                        {
                            tempPanelPair.Value.SetActive(true);
                        }
                        else
                        {
                            tempPanelPair.Value.SetActive(false);
                        }
                    }
                }
            }

            // Buttons without a CustomExpendableButtonItem or a highlight object are skipped
            // rather than failing.
            if (_toolBtnDictionary != null)
            {
                if (_toolBtnDictionary.Count > 0)
                {
                    foreach (KeyValuePair<string, GameObject> tempBtnPair in _toolBtnDictionary)
                    {
                        GameObject tempBtnObj = tempBtnPair.Value;
                        if (tempBtnObj == null)
                        {
                            continue;
                        }
                        CustomExpendableButtonItem tempBtn = tempBtnObj.GetComponent<CustomExpendableButtonItem>();
                        if (tempBtn == null)
                        {
                            continue;
                        }
                        if (tempBtn.highlight == null)
                        {
                            continue;
                        }
                        if (tempBtnPair.Key == key && isActive != false)
                        {
                            tempBtn.highlight.SetActive(true);
                        }
                        else
                        {
                            tempBtn.highlight.SetActive(false);
                        }
                    }
                }
            }

            // The drawer is opened with the custom slide, not the drawer component's own Open
            // call.
            SlideDrawer(true);
        }

        /// <summary>
        /// Hides every highlight without touching panels, the drawer or _activeKey; callers reset
        /// those themselves.
        /// </summary>
        private void ClearAllToolButtonHighlights()
        {
            if (_toolBtnDictionary == null)
            {
                return;
            }

            if (_toolBtnDictionary.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, GameObject> tempBtnPair in _toolBtnDictionary)
            {
                GameObject tempBtnObj = tempBtnPair.Value;
                if (tempBtnObj == null)
                {
                    continue;
                }
                CustomExpendableButtonItem tempBtn = tempBtnObj.GetComponent<CustomExpendableButtonItem>();
                if (tempBtn == null)
                {
                    continue;
                }
                if (tempBtn.highlight == null)
                {
                    continue;
                }

                tempBtn.highlight.SetActive(false);

            }
        }
    }
}
