/*
 * Handles the advance module's exit button, whose listeners are replaced in Start and cleared in
 * OnDestroy. In preview mode a click asks, through the event service, for the advance module
 * loader submodule to be disposed. Otherwise it queues the sketch exit popup.
 */
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Common;
using CyneRa.Utilities;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class AdvanceModule_ExitButtonUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] Button _quitBtn;

        private void Start()
        {
            _quitBtn.onClick.RemoveAllListeners();
            _quitBtn.onClick.AddListener(OnSaveAndQuitBtnClicked);
        }

        private void OnDestroy()
        {
            _quitBtn.onClick.RemoveAllListeners();
        }

        private void OnSaveAndQuitBtnClicked()
        {
            if (DrawingManager.IsInPreviewMode)
            {
                AdvanceModuleConfig settings = new AdvanceModuleConfig();
                SubModuleConfigs subModuleConfigs = new SubModuleConfigs("AdvanceModuleLoader", settings);
                ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(subModuleConfigs));
                // Returning here keeps the exit popup from also being queued while the preview is
                // being disposed.
                return;
            }
            PopupGenerator.QueuePopupWithData("SketchExitPopup");
        }
    }
}
