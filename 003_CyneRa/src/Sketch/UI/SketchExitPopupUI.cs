/*
 * Runs the exit dialog of the sketch module: three buttons, matched by their position in a list,
 * choose between staying, leaving without saving, and saving then leaving. An input field edits
 * the loaded design's title. The edited title is written straight into DrawingManager's loaded
 * design, and the original title is recorded at Start so that staying or leaving unsaved can
 * restore it. Leaving unsaved first goes through a queued yes/no SketchMessagePopup, whose
 * callbacks lead back to ExitWithoutSaving or DontExit. Both exit paths raise
 * ME_OnDisposingSubmodule with an AdvanceModuleConfig whose post-process callback calls
 * PostExitAction to refresh the gallery entry.
 */
using System;
using System.Collections.Generic;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.Utilities;
using Sketch.Core;
using Sketch.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchExitPopupUI : CyneRa.Legacy.UIPopupExtension
    {
        /// <summary>
        /// Values match positions in _optionBtns: button 0 is DontExit, 1 is NoSaveExit and 2 is
        /// SaveExit, so reordering the list in the inspector changes what each button does.
        /// </summary>
        private enum SketchExitButton
        {
            DontExit,
            NoSaveExit,
            SaveExit,
        }
        
        [SerializeField] private TextMeshProUGUI _headerText = default;
        [SerializeField] private TextMeshProUGUI _messageText = default;
        [SerializeField] private TMP_InputField _inputField = default;
        [SerializeField] private List<Button> _optionBtns = default;
        [SerializeField] private string _confirmTitleLocaliseKey = string.Empty;
        [SerializeField] private string _reallyQuitLocaliseKey = string.Empty;

        /// <summary>
        /// Set only when a non-blank title is accepted; SaveDesignAndExit uses it to decide whether
        /// the gallery entry must pick up the new name.
        /// </summary>
        private bool _hasModifiedDesignName;
        /// <summary>
        /// The loaded design's title as captured in InitComponents; ResetDesignTitle writes it back
        /// when the user stays or leaves without saving.
        /// </summary>
        private string _originalDesignTitle = string.Empty;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
            InitButtons();
            InitComponents();
        }

        private void InitButtons()
        {
            for (int i = 0; i < _optionBtns.Count; i++)
            {
                //May be tricky. Make sure to cache index first! always use index with btnCurrent value
                int btnIndex = i; 
                // The lambda captures the per-iteration copy. Capturing i directly would give
                // every listener the final value, _optionBtns.Count, which the switch would send
                // to DontExit.
                _optionBtns[i].onClick.AddListener(() =>
                {
                    OnBtnClicked(btnIndex);
                });
            }
            
            _inputField.onEndEdit.AddListener(OnNameInputFieldEntered);
        }

        private void InitComponents()
        {
            // The field and the original title are filled only while the advanced module is
            // active; otherwise both keep their previous values.
            if (DrawingManager.Instance != null && DrawingManager.IsAdvanceModuleActive)
            {
                _inputField.text = DrawingManager.SketchDesignDataHandler.LoadedDesign.title;
                
                _originalDesignTitle = DrawingManager.SketchDesignDataHandler.LoadedDesign.title;
            }
        }

        private void OnNameInputFieldEntered(string text)
        {
            string validString = string.Empty;
            // Invalid input, or input made only of spaces such as "   " (which becomes "" once
            // spaces are removed), resets the field to the loaded design's current title instead
            // of changing it.
            if (InputHelper.TryGetValidString(text, out validString))
            {
                if (!string.IsNullOrEmpty(validString.Replace(" ", "")))
                {
                    // The title changes on the loaded design at once, before any save; DontExit
                    // and ExitWithoutSaving undo it through ResetDesignTitle.
                    DrawingManager.SketchDesignDataHandler.LoadedDesign.title = validString;
                    _hasModifiedDesignName = true;
                }
                    
                else
                    _inputField.text = DrawingManager.SketchDesignDataHandler.LoadedDesign.title;
                
            }
            else
            {
                _inputField.text = DrawingManager.SketchDesignDataHandler.LoadedDesign.title;
            }
        }

        private void OnBtnClicked(int btnIndex)
        {
            // The index is cast straight to the enum, so an index outside 0..2 falls to default
            // and behaves like DontExit.
            switch ( (SketchExitButton) btnIndex)
            {
                case SketchExitButton.SaveExit:
                    SaveDesignAndExit();
                    break;

                case SketchExitButton.NoSaveExit:
                    ShowConfirmExitWithoutSavingPopup();
                    break;

                case SketchExitButton.DontExit:
                    DontExit();
                    break;
                
                default:
                    DontExit();
                    break;
            }
        }

        private void ShowConfirmExitWithoutSavingPopup()
        {
            // Auto-saving is paused while the confirmation is open. DontExit registers it again if
            // the user backs out, and ExitWithoutSaving leaves it off.
            DrawingManager.SketchAutoSaveHandler.DeregisterAutoSavingSchedule();
            
            Hide(false);

            // Mode 1 gives the message popup Yes and No buttons, wired here to ExitWithoutSaving
            // and DontExit.
            var sketchMessageData = new SketchMessageInfoContainer
            {
                Mode = 1,
                TitleTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue(
                    _confirmTitleLocaliseKey),
                BodyTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue(
                    _reallyQuitLocaliseKey),
                
                OnYesAction = ExitWithoutSaving,
                OnNoAction = DontExit,
            };
            
            Custom.Tool.PopupGenerator.QueuePopupWithData("SketchMessagePopup", sketchMessageData);
        }

        private void SaveDesignAndExit()
        {
            Hide(false);
            
            // Evaluated now and captured by value in the callback, so it reflects the state before
            // the module is disposed. It is true only if the title was edited and the design
            // selected in DesignManager is the one being edited.
            bool needToSyncNameChange =
                _hasModifiedDesignName 
                && DesignManager.Instance.selectedDesign != null
                && DesignManager.Instance.selectedDesign.globalUID == DrawingManager.SketchDesignDataHandler.LoadedDesign.globalUID;
            
            // allowSave true, together with didSave true in the callback, marks this as the saving
            // exit; the config is wrapped in SubModuleConfigs and sent with
            // ME_OnDisposingSubmodule.
            AdvanceModuleConfig config = new AdvanceModuleConfig
            {
                allowSave = true,
                moduleMode = AdvanceModuleMode.Default,
                postProcessAction = (tempData) =>
                {
                    PostExitAction(needToSyncNameChange, true);
                }
            };
            SubModuleConfigs subModuleConfig = new SubModuleConfigs("AdvanceModuleLoader", config);
            ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(subModuleConfig));
        }

        private void ExitWithoutSaving()
        {
            Hide(false);
            
            // The title is restored before the exit is dispatched, so any unsaved name edit is
            // dropped.
            ResetDesignTitle();
            
            // Unlike the saving path, this ignores _hasModifiedDesignName: it is true whenever the
            // selected design matches the loaded one, so PostExitAction still refreshes that
            // design's gallery entry.
            bool needToSyncNameChange = 
                DesignManager.Instance.selectedDesign != null
                && DesignManager.Instance.selectedDesign.globalUID == DrawingManager.SketchDesignDataHandler.LoadedDesign.globalUID;
            
            AdvanceModuleConfig config = new AdvanceModuleConfig
            {
                allowSave = false,
                moduleMode = AdvanceModuleMode.Default,
                postProcessAction = (tempData) =>
                {
                    PostExitAction(needToSyncNameChange, false);
                }
            };
            SubModuleConfigs subModuleConfig = new SubModuleConfigs("AdvanceModuleLoader", config);
            ME_EventService.TriggerEvent("ME_OnDisposingSubmodule",
                new CustomEventData(subModuleConfig));
        }

        private void DontExit()
        {
            Hide(false);

            // Auto-saving resumes only in an active, non-preview advanced module, matching the
            // deregistration in ShowConfirmExitWithoutSavingPopup.
            if (DrawingManager.IsAdvanceModuleActive && !DrawingManager.IsInPreviewMode)
            {
                DrawingManager.SketchAutoSaveHandler.RegisterAutoSavingSchedule();
            }

            ResetDesignTitle();
        }

        /// <summary>
        /// Static, so it depends only on its arguments and DesignManager, not on this popup after
        /// it is hidden. Example: a save without a rename, (false, true), still refreshes, while an
        /// unsaved exit with a different selected design, (false, false), returns at once.
        /// </summary>
        private static void PostExitAction(bool needToSyncNameChange, bool didSave)
        {
            if (!needToSyncNameChange && !didSave) return;

            if (DesignManager.Instance.selectedDesign == null) return;
            
            SelectedGalleryItem.Instance.UpdateInfo(false);
            BrowserItemClick matchBrowserItem =
                DesignManager.Instance.GetBrowserItemByDesignUid(DesignManager.Instance
                    .selectedDesign.globalUID);

            if (matchBrowserItem != null)
            {
                // Receives the negation of didSave, so an unsaved exit passes true and a save
                // passes false.
                matchBrowserItem.RefreshDesignInfo(!didSave);
            }
        }

        private void ResetDesignTitle()
        {
            DrawingManager.SketchDesignDataHandler.LoadedDesign.title = _originalDesignTitle;
        }
    }
}
