/*
 * Runs the emote panel, where a dictionary pairs tab buttons with content objects. Clicking a tab
 * hides every content object, shows the shield child on the other tabs and shows the chosen
 * content. Enabling the panel announces that it is visible, switches off the highlight manager and
 * opens the default tab. It also applies the planet config to allow or block animations and emote
 * dialogs. Disabling sends the opposite value for both announcements.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Custom.PriorityEventService;
using Custom.SerializableDictionary;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using CyneRa.Common;
using CyneRa.Common.DataModels;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_EmoteViewUI : PlanetCollab_BaseViewUI
    {
        // ===== Reference variables
        [Header("Components")]
        [SerializeField] private UIButtonToGameobjectSerializableDictionary _tabToContentDict = new UIButtonToGameobjectSerializableDictionary();
        [SerializeField] private PlanetCollab_EmoteContentUI _emoteContentUI = null;
        [SerializeField] private PlanetCollab_AnimationContentUI _animationContentUI = null;
        [SerializeField] private Button _jumpButtonMobile = null;
        [SerializeField] private Button _crouchButtonMobile = null;
        [SerializeField] private PlanetTouchJoyStick _planetTouchJoyStick = null;
        [SerializeField] private DataBlackboard _externalDataBlackboard = null;
        [SerializeField] private GameObject _mobileButtonPanel = null;

        // ===== Settings variables
        [Header("Settings")]
        [SerializeField] private Button _defaultDisplayTab = null;

        // ===== Const strings
        private const string ChildShieldObjectName = "Shield";

        // ===== Unity functions =====

        /// Awake
        private void Awake()
        {
            // Tab listeners are bound once per object lifetime, so OnEnable can reopen the panel
            // many times without rebinding.
            InitializeTabs();
        }

        /// OnDisable
        private void OnDisable()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnEmoteViewVisibilityChanged", false);
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnToggleHighlightManager", true);
        }

        /// Called on enable
        private void OnEnable()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnEmoteViewVisibilityChanged", true);
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnToggleHighlightManager", false);
            // The default tab must be a key of the dictionary, or the indexer throws
            // KeyNotFoundException.
            ToggleTargetTab(_defaultDisplayTab, _tabToContentDict[_defaultDisplayTab]);
            // Config is reapplied on every enable, so a change in blackboard settings takes effect
            // the next time the panel opens.
            ValidateVisualsByConfig();
        }

        // ===== Tab functions =====

        /// Initialize button listeners
        private void InitializeTabs()
        {
            // A null or empty dictionary leaves every tab button unbound.
            if(_tabToContentDict == null)
            {
                return;
            }
            if(_tabToContentDict.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<Button, GameObject> tempTabKeypair in _tabToContentDict)
            {
                if (tempTabKeypair.Key == null 
                    || tempTabKeypair.Value == null)
                {
                    // Pairs with a missing button or missing content are skipped and get no
                    // listener.
                    continue;
                }

                Button tempBtn = tempTabKeypair.Key;
                // Clearing first keeps a second handler from being stacked onto a button that
                // already had one.
                tempBtn.onClick.RemoveAllListeners();
                // The lambda captures this iteration's button and content, so each tab opens its
                // own content.
                tempBtn.onClick.AddListener(() => 
                        ToggleTargetTab(tempBtn, tempTabKeypair.Value));
            }
        }

        /// Hide all tabs and their contents
        private void DisableTabsAndContents()
        {
            if (_tabToContentDict == null)
            {
                return;
            }
            if (_tabToContentDict.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<Button, GameObject> tabKeypair in _tabToContentDict)
            {
                if (tabKeypair.Key == null 
                    || tabKeypair.Value == null)
                {
                    continue;
                }
                // Every valid tab returns to its unhighlighted state first; ToggleTargetTab then
                // highlights just one.
                HideTab(tabKeypair.Key);
                tabKeypair.Value.SetActive(false);
            }
        }

        /// Switch tab to not highlighted (shield shown)
        private void HideTab(Button targetBtn)
        {
            // The shield is looked up as a direct child named "Shield"; a tab without one is left
            // unchanged.
            Transform tempShieldTrans = targetBtn.transform.Find(ChildShieldObjectName);
            if (tempShieldTrans == null)
            {
                return;
            }
            tempShieldTrans.gameObject.SetActive(true);
        }

        /// <summary>
        /// Switch current tab to highlighted(map icon has full opacity value
        /// </summary>
        private void HighlighTab(Button targetBtn)
        {
            Transform tempShieldTrans = targetBtn.transform.Find(ChildShieldObjectName);
            if (tempShieldTrans == null)
            {
                return;
            }
            tempShieldTrans.gameObject.SetActive(false);
        }

        /// Switch current tab
        private void ToggleTargetTab(Button targetBtn, GameObject targetContent)
        {
            // Hiding everything before highlighting leaves exactly one tab highlighted and one
            // content shown. For example, clicking the second of three tabs shields the first and
            // third.
            DisableTabsAndContents();
            HighlighTab(targetBtn);
            targetContent.SetActive(true);
        }

        private void ValidateVisualsByConfig()
        {
            // Without a config in the blackboard, both shields keep whatever state they already
            // had.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out object aConfigSettings))
            {
                return;
            }

            // ===== Try cast
            PlanetCollabConfigSettings tempConfigSettings = aConfigSettings as PlanetCollabConfigSettings;

            // Each flag controls one panel: false turns that panel's shield on, and true turns it
            // off.
            _animationContentUI.SetInteractable(tempConfigSettings.PlayerComm_AllowCharAnim);
            _emoteContentUI.SetInteractable(tempConfigSettings.PlayerComm_AllowEmoteDialog);
        }
    }
}
