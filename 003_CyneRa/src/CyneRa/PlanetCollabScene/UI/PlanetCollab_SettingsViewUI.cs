/*
 * Drives a tabbed settings panel for the PlanetCollab scene. Awake subscribes to the inherited
 * local event notifier, wires the five tab buttons, loads saved preferences into the controls and
 * then hooks each control so that later user changes are re-broadcast as named events. Values that
 * the panel shows but does not own, such as the planet name, planet code and player list, are read
 * from a shared data blackboard. Two incoming events drive updates after startup: one reloads the
 * saved values and one rebuilds the player list. Tab switching works by hiding every tab and then
 * revealing one.
 */
using Custom.PriorityEventService;
using CyneRa.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_SettingsViewUI : PlanetCollab_BaseViewUI
    {
        /// <summary>
        /// Shared key/value store read by this view for the planet name, the planet code and the
        /// player list; this class only reads from it.
        /// </summary>
        [SerializeField]
        private DataBlackboard _localDataBlackboard;

        #region GeneralTab

        /// <summary>
        /// Each tab group follows the same pattern: a button that selects it, an overlay shown
        /// while the tab is not selected, and a content root shown only while it is.
        /// </summary>
        [Header("General Settings")]
        [Space(4)] 
        [SerializeField] 
        private Button _generalTabButton;
        [SerializeField]
        private GameObject _generalTabInactiveOverlay;

        [SerializeField]
        private GameObject _generalTabContent;
        [SerializeField] 
        private PlanetCollab_SettingSelector _playerNameSelector;
        [SerializeField]
        private PlanetCollab_SettingSelector _playerLevelSelector;
        [SerializeField]
        private Slider _cameraSensitivitySlider;
        [SerializeField] 
        private PlanetCollab_SettingSelector _graphicsSelector;
        
        /// <summary>
        /// Its value is an option index; the saved default of 3 assumes the dropdown has at least
        /// four options.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown _languageSelectorDropdown;
        #endregion

        #region AudioTab

        [Header("Audio Settings")]
        [Space(4)] 
        [SerializeField] 
        private Button _audioTabButton;
        [SerializeField]
        private GameObject _audioTabInactiveOverlay;
        
        [SerializeField]
        private GameObject _audioTabContent;
        [SerializeField]
        private Slider _masterVolumeSlider;
        [SerializeField]
        private Slider _backgroundVolumeSlider;
        [SerializeField]
        private Slider _sfxVolumeSlider;
        #endregion

        #region ControlsTab

        [Header("Controls Settings")]
        [Space(4)] 
        [SerializeField] 
        private Button _controlsTabButton;
        [SerializeField]
        private GameObject _controlsTabInactiveOverlay;

        [SerializeField]
        private GameObject _controlsTabContent;
        /// <summary>
        /// Only one of these two roots is switched on by ControlsContentSetup; the other keeps
        /// whatever active state it has in the scene.
        /// </summary>
        [SerializeField]
        private GameObject _pcControls;
        [SerializeField]
        private GameObject _mobileControls;
        #endregion

        #region PlayerListTab

        [Header("Player List Settings")]
        [Space(4)] 
        [SerializeField] 
        private Button _playerListTabButton;
        [SerializeField]
        private GameObject _playerListInactiveOverlay;
        
        
        [SerializeField]
        private GameObject _playerListTabContent;
        /// <summary>
        /// Container whose children are all destroyed and re-created on each player list rebuild.
        /// </summary>
        [SerializeField]
        private RectTransform _playerListParent;
        /// <summary>
        /// Instantiated once per player entry under _playerListParent.
        /// </summary>
        [SerializeField]
        private PlanetCollab_PlayerListCard _playerSlotPrefab;
        #endregion

        #region MoreTab

        [Header("More Settings")]
        [Space(4)] 
        [SerializeField] 
        private Button _moreTabButton;
        [SerializeField]
        private GameObject _moreTabInactiveOverlay;
        
        [SerializeField]
        private GameObject _moreTabContent;
        /// <summary>
        /// Filled through its localisation component with Application.version each time the More
        /// tab opens.
        /// </summary>
        [SerializeField]
        private TMP_Text _versionText;
        [SerializeField]
        private TMP_Text _planetNameText;
        [SerializeField]
        private TMP_Text _planetCodeText;
        #endregion


        #region GenericUnityStuff

        private void Awake()
        {
            // Removing before adding keeps exactly one subscription if Awake's setup runs again on
            // the same notifier.
            _localEventNotifier.OnEventNotified -= OnLocalEventReceived;
            _localEventNotifier.OnEventNotified += OnLocalEventReceived;
            
            // Clearing listeners first drops anything bound in the Inspector, so each button ends
            // up calling only its tab method.
            _generalTabButton.onClick.RemoveAllListeners();
            _audioTabButton.onClick.RemoveAllListeners();
            _controlsTabButton.onClick.RemoveAllListeners();
            _playerListTabButton.onClick.RemoveAllListeners();
            _moreTabButton.onClick.RemoveAllListeners();
            
            _generalTabButton.onClick.AddListener(GeneralTabActive);
            _audioTabButton.onClick.AddListener(AudioTabActive);
            _controlsTabButton.onClick.AddListener(ControlsTabActive);
            _playerListTabButton.onClick.AddListener(PlayerListTabActive);
            _moreTabButton.onClick.AddListener(MoreTabActive);

            // Runs before the ContentSetup methods attach their listeners, so setting slider and
            // dropdown values here does not fire the change handlers; the slider handlers are
            // called explicitly instead.
            InitialiseSavedValues();

            GeneralContentSetup();
            AudioContentSetup();
            ControlsContentSetup();
            PlayerListContentSetup();
            MoreContentSetup();
        }

        private void InitialiseSavedValues()
        {
            // Each setting falls back to a fixed default when its PlayerPrefs key is absent, e.g.
            // camera sensitivity 50 and graphics index 2.
            var playerNameOption = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_PlayerName") ? PlayerPrefs.GetInt("PlanetCollab_PlayerPref_PlayerName") : 1;
            _playerNameSelector.InitSelector(playerNameOption);
            
            var playerLevelOption = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_PlayerLevel") ? PlayerPrefs.GetInt("PlanetCollab_PlayerPref_PlayerLevel") : 1;
            _playerLevelSelector.InitSelector(playerLevelOption);

            var cameraSensitivity = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_CameraSensitivity") ? PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_CameraSensitivity") : 50;
            _cameraSensitivitySlider.value = cameraSensitivity;
            // The explicit call broadcasts the loaded value even when no slider listener is
            // attached yet or the value did not change.
            HandleCameraSensSliderChange(cameraSensitivity);
            
            var graphicsOption = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_QualityLevel") ? PlayerPrefs.GetInt("PlanetCollab_PlayerPref_QualityLevel") : 2;
            _graphicsSelector.InitSelector(graphicsOption);
            
            var languageOption = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_Language") ? PlayerPrefs.GetInt("PlanetCollab_PlayerPref_Language") : 3;
            // No handler call follows, so on the first load the language value is shown but not
            // broadcast.
            _languageSelectorDropdown.value = languageOption;
            
            var masterVolume = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_MasterVolume") ? PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_MasterVolume") : 50;
            _masterVolumeSlider.value = masterVolume;
            HandleMasterVolumeChange(masterVolume);
            
            var backgroundVolume = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_BackgroundVolume") ? PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_BackgroundVolume") : 50;
            _backgroundVolumeSlider.value = backgroundVolume;
            HandleBackgroundVolumeChange(backgroundVolume);
            
            var sfxVolume = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_SFXVolume") ? PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_SFXVolume") : 50;
            _sfxVolumeSlider.value = sfxVolume;
            HandleSFXVolumeChange(sfxVolume);
        }
        
        /// <summary>
        /// Reacts only to the two event names below; every other event on the notifier is ignored.
        /// </summary>
        private void OnLocalEventReceived(string eventName, object eventData)
        {
            switch (eventName)
            {
                case "PlanetCollab_Settings_Init":
                    // Reapplies saved values; when reached after Awake the slider listeners are
                    // attached, so a changed slider value also notifies through onValueChanged.
                    InitialiseSavedValues();
                    break;
                case "PlanetCollab_Settings_InitPlayerList":
                    // Does nothing unless the player list tab is currently open.
                    HandlePlayerListUpdate();
                    break;
            }
        }

        private void GeneralContentSetup()
        {
            // Same remove-then-add pattern as Awake, guarding against double subscription.
            _playerNameSelector._displayChangeCallback -= HandlePlayerNameChange;
            _playerLevelSelector._displayChangeCallback -= HandlePlayerLevelChange;
            _cameraSensitivitySlider.onValueChanged.RemoveListener(HandleCameraSensSliderChange);
            _graphicsSelector._displayChangeCallback -= HandleGraphicsChange;
            _languageSelectorDropdown.onValueChanged.RemoveListener(HandleLanguageChange);
            
            _playerNameSelector._displayChangeCallback += HandlePlayerNameChange;
            _playerLevelSelector._displayChangeCallback += HandlePlayerLevelChange;
            _cameraSensitivitySlider.onValueChanged.AddListener(HandleCameraSensSliderChange);
            _graphicsSelector._displayChangeCallback += HandleGraphicsChange;
            _languageSelectorDropdown.onValueChanged.AddListener(HandleLanguageChange);
        }
        
        private void AudioContentSetup()
        {
            _masterVolumeSlider.onValueChanged.RemoveListener(HandleMasterVolumeChange);
            _backgroundVolumeSlider.onValueChanged.RemoveListener(HandleBackgroundVolumeChange);
            _sfxVolumeSlider.onValueChanged.RemoveListener(HandleSFXVolumeChange);

            _masterVolumeSlider.onValueChanged.AddListener(HandleMasterVolumeChange);
            _backgroundVolumeSlider.onValueChanged.AddListener(HandleBackgroundVolumeChange);
            _sfxVolumeSlider.onValueChanged.AddListener(HandleSFXVolumeChange);
        }

        private void ControlsContentSetup()
        {
            // 0 means desktop-style controls, 1 means touch controls; see IdentifyPlatform.
            switch (IdentifyPlatform())
            {
                case 0:
                    _pcControls.SetActive(true);
                    break;
                case 1:
                    _mobileControls.SetActive(true);
                    break;
            }
        }

        private void PlayerListContentSetup()
        {
            
        }

        private void MoreContentSetup()
        {
            // Both reads use TryGetData without checking its result; the as-casts give null when a
            // key is missing or holds a non-string.
            _localDataBlackboard.TryGetData("PlanetCollab_Settings_PlanetName", out var planetName);
            var planetNameString = planetName as string;
            _localDataBlackboard.TryGetData("PlanetCollab_Settings_PlanetCode", out var planetCode);
            var planetCodeString = planetCode as string;
            
            // The text is only updated when a LocalizedTextExtension is attached; otherwise the
            // label keeps its authored text.
            var planetNameTextLocal = _planetNameText.GetComponent<LocalizedTextExtension>();
            if (planetNameTextLocal)
            {
                // Resetting to initialKey before setting format arguments makes the label format
                // from its base key every time, not from an earlier result.
                planetNameTextLocal.LocalisedKey = planetNameTextLocal.initialKey;
                planetNameTextLocal.SetFormatArgs(new string[] { planetNameString });
                planetNameTextLocal.GetCacheData();
                planetNameTextLocal.LocaliseAndFormatToCurrentLanguage();
            }
            
            var planetCodeTextLocal = _planetCodeText.GetComponent<LocalizedTextExtension>();
            if (planetCodeTextLocal)
            {
                planetCodeTextLocal.LocalisedKey = planetCodeTextLocal.initialKey;
                planetCodeTextLocal.SetFormatArgs(new string[] { planetCodeString });
                planetCodeTextLocal.GetCacheData();
                planetCodeTextLocal.LocaliseAndFormatToCurrentLanguage();
            }
        }
        #endregion
        
        #region GenericBaseViewUI

        /// <summary>
        /// Puts all tabs in the unselected state; every tab method calls this first and then
        /// enables just its own content and hides its own overlay.
        /// </summary>
        private void VisualReset()
        {
            _generalTabContent.SetActive(false);
            _audioTabContent.SetActive(false);
            _controlsTabContent.SetActive(false);
            _playerListTabContent.SetActive(false);
            _moreTabContent.SetActive(false);
            
            _generalTabInactiveOverlay.SetActive(true);
            _audioTabInactiveOverlay.SetActive(true);
            _controlsTabInactiveOverlay.SetActive(true);
            _playerListInactiveOverlay.SetActive(true);
            _moreTabInactiveOverlay.SetActive(true);
        }

        #endregion
        
        #region GenericTabSystem

        public void GeneralTabActive()
        {
            VisualReset();
            _generalTabContent.SetActive(true);
            
            _generalTabInactiveOverlay.SetActive(false);
        }
        
        public void AudioTabActive()
        {
            VisualReset();
            _audioTabContent.SetActive(true);
            
            _audioTabInactiveOverlay.SetActive(false);
        }
        
        public void ControlsTabActive()
        {
            VisualReset();
            _controlsTabContent.SetActive(true);
            
            _controlsTabInactiveOverlay.SetActive(false);
        }
        
        public void PlayerListTabActive()
        {
            VisualReset();
            _playerListTabContent.SetActive(true);
            
            _playerListInactiveOverlay.SetActive(false);
            
            // Asks listeners for the player list; the rebuild happens when the InitPlayerList
            // event comes back, and it passes the active check because the tab content was just
            // enabled above.
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_RequestPlayerList", null);
        }
        
        public void MoreTabActive()
        {
            VisualReset();
            // The version text is refreshed on every visit, unlike the planet texts, which are set
            // once in Awake.
            UpdateVersionText();
            _moreTabContent.SetActive(true);
            
            _moreTabInactiveOverlay.SetActive(false);
        }
        #endregion

            #region PlayerListTab

        private void HandlePlayerListUpdate()
        {
            // activeSelf checks only this object's own flag, not whether its parents are active.
            if (_playerListTabContent.activeSelf == false)
            {
                return;
            }

            // Destroy is deferred until the end of the frame, so childCount stays stable while
            // this loop walks the children by index.
            for (var i = 0; i < _playerListParent.childCount; i++)
            {
                Destroy(_playerListParent.GetChild(i).gameObject);
            }
            
            var isData = _localDataBlackboard.TryGetData("PlanetCollab_Settings_PlayerList", out var listOfPlayersRaw);
            
            // With no list on the blackboard the old cards are still removed, leaving the tab
            // empty.
            if (isData == false) return;

            // Entries are (player name, user id) pairs, passed to each card in that order.
            var listOfPlayerData = listOfPlayersRaw as System.Collections.Generic.List<(string, string)>;
                
            foreach (var (playerName, userID) in listOfPlayerData!)
            {
                var card = Instantiate(_playerSlotPrefab, _playerListParent);
                card.Init(playerName, userID);
            }
        }
        #endregion

            #region GeneralTab

        private void HandlePlayerNameChange(string s)
        {
            // The selector reports a label key; the event carries true only when it equals the ON
            // label key, and false for any other label.
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_PlayerName", s == "PlanetCollab_SettingView_Label_ON");
        }
        
        private void HandlePlayerLevelChange(string s)
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_PlayerLevel", s == "PlanetCollab_SettingView_Label_ON");
        }

        private void HandleCameraSensSliderChange(float f)
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_CameraSensitivity", f);
        }

        private void HandleGraphicsChange(string s)
        {
            // Maps the option label to a quality index from 0 (Potato) to 4 (Ultra); e.g. the
            // Medium label gives 2. Any unrecognised label keeps -1, which is still broadcast.
            var graphicsQualityIndex = -1;
            switch (s)
            {
                case "PlanetCollab_SettingView_GraphicsOption_Ultra":
                    graphicsQualityIndex = 4;
                    break;
                case "PlanetCollab_SettingView_GraphicsOption_High":
                    graphicsQualityIndex = 3;
                    break;
                case "PlanetCollab_SettingView_GraphicsOption_Medium":
                    graphicsQualityIndex = 2;
                    break;
                case "PlanetCollab_SettingView_GraphicsOption_Low":
                    graphicsQualityIndex = 1;
                    break;
                case "PlanetCollab_SettingView_GraphicsOption_Potato":
                    graphicsQualityIndex = 0;
                    break;
            }

            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_Graphics", graphicsQualityIndex);

        }
        
        private void HandleLanguageChange(int i)
        {
            // Sends the dropdown's option index, the same number saved under the Language
            // preference key.
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_LanguageChange", i);
        }
        #endregion
        
            #region AudioTab

        private void HandleMasterVolumeChange(float f)
        {
            // Forwards the raw slider value; the saved default of 50 fits a slider whose range
            // includes 50.
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_MasterVolume", f);
        }
        
        /// <summary>
        /// Not bound to any control in this class; only sends the float it receives under the
        /// render scale event name.
        /// </summary>
        private void HandleDownScaleRenderChange(float f)
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_RenderScalePercentage", f);
        }
        
        private void HandleBackgroundVolumeChange(float f)
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_BackgroundVolume", f);
        }

        private void HandleSFXVolumeChange(float f)
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_SFXVolume", f);
        }

        /// <summary>
        /// Not bound to any control in this class; only sends the float it receives under the
        /// narrative volume event name.
        /// </summary>
        private void HandleNarrativeVolumeChange(float f)
        {
            _localEventNotifier.NotifyEvent("PlanetCollab_Settings_NarrativeVolume", f);
        }
        #endregion

        #region MoreTab

        private void UpdateVersionText()
        {
            // Uses the same reset, format, cache and localise sequence as the planet labels, with
            // Application.version as the single format argument.
            var localText = _versionText.GetComponent<LocalizedTextExtension>();
            if (localText)
            {
                localText.LocalisedKey = localText.initialKey;
                localText.SetFormatArgs(new string[] { Application.version });
                localText.GetCacheData();
                localText.LocaliseAndFormatToCurrentLanguage();
            }

        }
        #endregion
        
        #region ControlsTab
        /// <summary>
        /// Returns 0 for any non-mobile platform and for iPhone or Android when a mouse is
        /// detected, and 1 for iPhone or Android without a mouse.
        /// </summary>
        private int IdentifyPlatform() 
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                return Input.mousePresent ? 0 : 1;
                
            return 0;
        }
        #endregion
    }
}
