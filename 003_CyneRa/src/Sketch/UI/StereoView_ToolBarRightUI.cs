/*
 * Drives the stereo view's right toolbar, which mixes one-shot actions with toggleable tool
 * panels. Undo, redo, zoom, delete, info, challenge info and visibility run an action at once and
 * leave the active tool untouched. Any other key toggles its panel the same way the left toolbar
 * does, tracked by _activeKey. Some keys also queue a tutorial video popup the first time a given
 * user presses them, remembered per user in PlayerPrefs. On enable, the toolbar shows the
 * challenge-info button only for challenge-path entries and expands the first expandable button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CyneRa.Common.InputSystem;
using Custom.ExpendableButton;
using Custom.Tool;
using SmartLocalization;
using CyneRa.Legacy;
using Sketch.Core;
using Sketch.Core.FSM;

using static Sketch.Core.SketchCameraManager;
using static Sketch.Core.DrawingManager;
using Sketch.Helper;

namespace Sketch.UI
{
    public class StereoView_ToolBarRightUI : ToolBarUIBase
    {
        // These types and DrawingManager's properties (using static) share names; the properties are meant.
        private static Sketch.Core.SketchDesignDataHandler SketchDesignDataHandler => DrawingManager.SketchDesignDataHandler;
        private static Sketch.Core.SketchModularEntryType SketchModularEntryType => DrawingManager.SketchModularEntryType;
        private static Sketch.Core.SceneObjectDisplayMode SceneObjectDisplayMode => DrawingManager.SceneObjectDisplayMode;

        /// <summary>
        /// Icons for the visibility button indexed by display mode: 0 default, 1 highlighted
        /// polygons, 2 solid shapes only. It needs at least three entries.
        /// </summary>
        [SerializeField] private List<Sprite> _visibilityIcons = new List<Sprite>();
        [Header("Components - ToolBarRightUI")]
        [SerializeField] private GameObject _challengeInfoBtn;

        /// <summary>
        /// Holds only toggleable tool keys; instant-action keys never set it.
        /// </summary>
        private string _activeKey;

        private void OnEnable()
        {
            ConfigureToolBarMode(IsInPreviewMode);

            bool isFromModularChallenge = (SketchModularEntryType == SketchModularEntryType.FromChallengePath && !string.IsNullOrEmpty(SketchModularEntryMessage));
            _challengeInfoBtn.gameObject.SetActive(isFromModularChallenge);

            // Expands the first expandable button, if there is one, each time the toolbar is
            // enabled.
            _expendableBtns.FirstOrDefault()?.Expand(true);
        }

        private void OnDisable()
        {
            _activeKey = string.Empty;
            SequencedClose(true);
        }

        protected override void OnExpandableHideRequested()
        {
            // Animates the drawer closed and hides panels afterward; _activeKey is not changed
            // here.
            SequencedClose(false);
        }

        /// <summary>
        /// Same preview lock as the left toolbar: only the expandables' root buttons become
        /// non-interactive.
        /// </summary>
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

            foreach (CustomExpendableButton tempButton in _expendableBtns)
            {
                tempButton.rootButton.interactable = false;
            }
        }

        protected override void OnToolBtnClicked(string key)
        {
            bool isActive = false;
            bool isInstantAction = false;

            // This first pass classifies the key and plays any first-time tutorial; the second
            // switch performs the action. Visibility therefore queues its tutorial before cycling
            // the mode.
            switch (key)
            {
                case "info":
                case "challengeInfo":
                case "zoomin":
                case "zoomout":
                case "redo":
                case "undo":
                case "delete":
                {
                    isInstantAction = true;
                    break;
                }
                case "visibility":
                {
                    isInstantAction = true;
                    PlayFirstTimeTutorialVideo("MiscTool_Visibility");
                    break;
                }
                case "hierarchy":
                {
                    // In preview mode the hierarchy key is ignored entirely, so its panel never
                    // opens and no tutorial plays.
                    if (IsInPreviewMode)
                    {
                        return;
                    }

                    PlayFirstTimeTutorialVideo("MiscTool_Objects");
                    break;
                }
            }

            // Instant actions return before _activeKey is read, so pressing undo while a tool
            // panel is open leaves that panel and its highlight as they are.
            if (isInstantAction)
            {
                switch (key)
                {
                    case "info": { OnInfoBtnClicked(); break; }
                    case "challengeInfo": { OnChallengeDescriptionBtnClicked(); break; }
                    case "visibility": { OnVisibilityBtnClicked(); break; }
                    case "zoomin": { SketchCameraManager.Instance.StepZoom(true); break; }
                    case "zoomout": { SketchCameraManager.Instance.StepZoom(false); break; }
                    case "redo": { OnUndoRedoBtnClicked(false); break; }
                    case "undo": { OnUndoRedoBtnClicked(true); break; }
                    case "delete": { OnDeleteBtnclicked(); break; }
                }
                return;
            }

            // Same toggle rule as the left toolbar: a second click on the active key turns it off,
            // and a different key replaces it. The previous panel needs no separate hiding because
            // the loop below hides every panel but the clicked one.
            if (_activeKey == key) isActive = false;
            else
            {
                _activeKey = key;
                isActive = true;
            }

            if (!isActive)
            {
                _activeKey = string.Empty;
                ClearAllToolButtonHighlights();
                SequencedClose(false);
                return;
            }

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

            // Opens the drawer with the custom slide once the panel and highlight are set.
            SlideDrawer(true);
        }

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

        private void OnUndoRedoBtnClicked(bool isUndo)
        {
            // Ignored in preview mode. Otherwise it steps the stereo-mode history, then clears the
            // selection and the transform gizmo's targets so neither carries over the step.
            if (IsInPreviewMode)
            {
                return;
            }

            if (isUndo)
            {
                SketchDesignDataHandler.StereoModeUndo(true);

                //Clear gizmo and selected shapes;
                ContextWheel.SketchInteractableElement.SetSelectedObjects(null);
                if (SketchCameraManager.Instance != null)
                {
                    if (SketchCameraManager.TransformGizmo3D != null)
                    {
                        SketchCameraManager.TransformGizmo3D.ClearTargets(true);
                    }
                }
            }
            else
            {
                SketchDesignDataHandler.StereoModeRedo(true);

                //Clear gizmo and selected shapes;
                ContextWheel.SketchInteractableElement.SetSelectedObjects(null);
                if (SketchCameraManager.Instance != null)
                {
                    if (SketchCameraManager.TransformGizmo3D != null)
                    {
                        SketchCameraManager.TransformGizmo3D.ClearTargets(true);
                    }
                }
            }

            // Resets the current state's working variables after either step. The null-conditional
            // covers a missing current state, but SketchStateHandler itself must exist.
            DrawingManager.SketchStateHandler.CurrentState?.ResetStateVariables();
        }

        private void OnVisibilityBtnClicked()
        {
            // Cycles to the next display mode by integer value, wrapping to the first. With three
            // names, value 2 becomes (2 + 1) % 3 = 0. This relies on the enum values running from
            // 0 to count - 1.
            int typeCount = System.Enum.GetNames(typeof(SceneObjectDisplayMode)).Length;
            SwitchSceneObjectsVisibility((SceneObjectDisplayMode)(((int)SceneObjectDisplayMode + 1) % typeCount));

            // The icon update needs a visibility entry whose object has a child named Image
            // carrying an Image component.
            if (!_toolBtnDictionary.ContainsKey("visibility")) return;

            Image btnImage = _toolBtnDictionary["visibility"].transform.Find("Image").GetComponent<Image>();
            // Reads the mode back after the switch, so the icon shows the mode now in effect;
            // modes outside these three keep the current sprite.
            switch (SceneObjectDisplayMode)
            {
                case SceneObjectDisplayMode.DefaultMode:
                    {
                        btnImage.sprite = _visibilityIcons[0];
                        break;
                    }
                case SceneObjectDisplayMode.HighlightPolygons:
                    {
                        btnImage.sprite = _visibilityIcons[1];
                        break;
                    }
                case SceneObjectDisplayMode.ShowSolidShapesOnly:
                    {
                        btnImage.sprite = _visibilityIcons[2];
                        break;
                    }
            }
        }

        private void OnInfoBtnClicked()
        {
            // Queues the tutorial popup in creative-mode demo with empty title and body texts.
            SketchTutorialInfoContainer tempContainer = new SketchTutorialInfoContainer
            {
                TitleTextLocalised = string.Empty,
                BodyTextLocalised = string.Empty,
                Mode = SketchDisplayMode.CreativeModeDemo
            };
            PopupGenerator.QueuePopupWithData("SketchTutorialPopup", tempContainer);
        }

        private void OnDeleteBtnclicked()
        {
            // Raises the keyboard-shortcut event with a delete payload rather than deleting
            // directly, so whatever listens for that event does the work.
            SketchEventService.TriggerEvent("SketchKeyboardShortcutEventTriggered", new Custom.PriorityEventService.CustomEventData("SketchEvent_Delete"));
        }

        private void OnChallengeDescriptionBtnClicked()
        {
            // Queues the video popup with a tuple of a localized folder label, the challenge entry
            // message and the entry URL.
            var tempFolderName = LanguageManager.Instance.GetTextValue("WorldLocationCurriculum", false);
            PopupGenerator.QueuePopupWithData("SketchUnityVideoPopup", (tempFolderName, SketchModularEntryMessage, SketchModularEntryURL));
        }

        private void PlayFirstTimeTutorialVideo(string targetVideoKey)
        {
            // Plays a tutorial at most once per user and key; a missing PlayerPrefs entry reads as
            // 0.
            if (string.IsNullOrEmpty(targetVideoKey))
            {
                return;
            }

            //player pref
            string tempPlayerPref = string.Format("{0}_{1}", SocialManager.Instance.m_nUserID, targetVideoKey);
            // For user ID 42 and "MiscTool_Objects" the preference key is "42_MiscTool_Objects";
            // any non-zero value means the video was already offered.
            int doneTutorial = PlayerPrefs.GetInt(tempPlayerPref);
            if (doneTutorial != 0)
            {
                return;
            }

            // Keys without a registered link return before the flag is written, so they stay
            // unmarked and are checked again next time.
            if (!Sketch.Helper.TutorialVideoLinkHelper.TutorialLinks.ContainsKey(targetVideoKey))
            {
                return;
            }

            string tempVideoURL = Sketch.Helper.TutorialVideoLinkHelper.TutorialLinks[targetVideoKey];
            
            // The flag is saved before the popup is queued, so the video counts as seen even if
            // the popup never plays.
            PlayerPrefs.SetInt(tempPlayerPref, 1);

            var tempFolderName = LanguageManager.Instance.GetTextValue("LabelAdvancedModuleTutorials", false);
            var tempInfoText = LanguageManager.Instance.GetTextValue("EnterVideoRoom2", false);

            Custom.Tool.PopupGenerator.QueuePopupWithData("SketchUnityVideoPopup", (tempFolderName, tempInfoText, tempVideoURL));
        }
    }
}
