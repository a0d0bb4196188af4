/*
 * Drives the free-design start panel. On each enable it shows the advanced modular button and sets
 * its state from a hardware compatibility flag. The two module buttons hide the panel, pick the
 * Shaper or Voxel module and open the editor in create mode. The advanced button does not load
 * anything itself; it raises an event that asks a loader to start the advanced module from the
 * modular page.
 */
using JetBrains.Annotations;
using CyneRa.Common;
using CyneRa.Common.ExternalLink;
using CyneRa.Utilities;
using Sketch.Core;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    public class FreeDesignPanel : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private HorizontalLayoutGroup modularBtnLayoutGroup;
        [SerializeField] private RectTransform modularBtnRectTransform;
        [SerializeField] private MeshRenderer backgroundMeshRenderer;
        [SerializeField] private MeshRenderer backgroundWallMeshRenderer;

        [Header("Advanced modular UI")]
        [SerializeField] private UIButton advancedModularUIBtn;
        [SerializeField] private UIPanel advancedModularBtnPanel;
        [SerializeField] private UILabel _requirementText;


        /// <summary>
        /// Runs on every enable, so the button state follows the compatibility flag's current value
        /// each time the panel is shown.
        /// </summary>
        private void OnEnable()
        {
            SetAdvancedModuleButtonClickable(DrawingManager.IsHardwareCompatibleToUseAdvanceModular);
        }
        
        
        [UsedImplicitly]
        public void ModuleButtonPressed(GameObject moduleButton)
        {
            ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
            // The module comes from the clicked button object's name. Any name containing "Shaper"
            // selects Shaper, and every other name falls back to Voxel.
            DesignManager.Instance.currentModule = moduleButton.name.Contains("Shaper") ? EnuDesignType.Shaper : EnuDesignType.Voxel;

            AnalyticsManager.Instance.LogEvent("FreeDesign:CreateNew", (int) DesignManager.Instance.currentModule);

            // Cleared before the editor opens so the Create path starts with no existing design
            // selected.
            DesignManager.Instance.selectedDesign = null;

            DesignManager.Instance.StartGoToEditor("Create", gameObject, false, EnuDesignType.NoModule, false);
        }

        [UsedImplicitly]
        public void OnAdvanceModularBtnClicked()
        {
            AdvanceModuleConfig advanceModuleConfig = new AdvanceModuleConfig()
            {
                isEnable = true,
                entryType = SketchModularEntryType.FromModularPage
            };

            SubModuleConfigs configData = new SubModuleConfigs("AdvanceModuleLoader", advanceModuleConfig);
            // The config is not applied here. It is wrapped with the loader name and handed to
            // whatever listens for this event name.
            ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new Custom.PriorityEventService.CustomEventData(configData));
        }

        private void SetAdvancedModuleButtonClickable(bool isProModeHardwareCompatible)
        {
            advancedModularUIBtn.gameObject.SetActive(true);
            // The layout values are set before the branch, so the button row sits in the same
            // place whether or not the advanced button is usable.
            modularBtnRectTransform.localPosition = new Vector3(-282f, 0f, 0f);
            modularBtnLayoutGroup.spacing = 180f;
            modularBtnLayoutGroup.enabled = true;

            // When the hardware is incompatible, the button stays visible but is disabled and
            // dimmed to half opacity, and the requirement text is shown.
            if (isProModeHardwareCompatible)
            {
                _requirementText.gameObject.SetActive(false);
                advancedModularUIBtn.isEnabled = true;
                advancedModularBtnPanel.alpha = 1f;
            }
            else
            {
                _requirementText.gameObject.SetActive(true);
                advancedModularUIBtn.isEnabled = false;
                advancedModularBtnPanel.alpha = .5f;
            }
        }
        
        [System.Obsolete("Advanced Module is accessible to all, so this link should be considered dead.")]
        private void OnMoreInfoBtnclicked()
        {
            ExternalLink.OpenAdvancedModuleInformationLink();
        }
    }
}
