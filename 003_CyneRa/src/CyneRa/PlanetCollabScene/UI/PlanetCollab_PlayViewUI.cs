/*
 * Drives the in-play HUD: leave, emote, settings and tour buttons, the ghost-mode toggle, the
 * mobile emote button and a first-tap tutorial indicator. Clicks become string-named events on the
 * popup notifier, the external notifier or Doozy's GameEventMessage. The ghost toggle sends a
 * sequence of player, camera and selection events whose content depends on whether the current
 * planet config allows flying. The external DataBlackboard supplies that config and the local user
 * id, and per-user PlayerPrefs keys record which tutorials were already seen. Start registers
 * listeners and reads the tutorial state, OnEnable rereads the fly setting, and OnDestroy
 * unregisters.
 */
using System;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Doozy.Engine;
using CyneRa.Common.DataModels;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using static ECM2.Character;
using Custom.PriorityEventService;


namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_PlayViewUI : PlanetCollab_BaseViewUI
    {
        [Header("Slide-In Components")]
        [SerializeField] private PlanetCollab_AccordionHomeBase _accordionHomeBase;
        [SerializeField] private Button _leavePlanetButton;
        [SerializeField] private Button _emoteButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _tourModeButton;
        [SerializeField] private Toggle _ghostModeToggle;

        [Header("External Components")]
        [SerializeField] private EventNotifier _planetCollabUIEventNotifier;
        [SerializeField] private DataBlackboard _externalDataBlackboard;

        [Header("Mobile UI Components")]
        [SerializeField] private Button _jumpButtonMobile;
        [SerializeField] private Button _crouchButtonMobile;
        [SerializeField] private Button _emoteButtonMobile;
        [SerializeField] private PlanetTouchJoyStick _planetTouchJoyStick;
        [SerializeField] private GameObject _mobileButtonPanel;
        [SerializeField] private GameObject _tapIndicator;

        [Header("Settings")]
        [SerializeField] private LayerMask _ghostModeDisableLayerMask = (1 << 7);
        [SerializeField] private bool _isFlyModeEnable;

        /// <summary>
        /// Per-user key built by InitBuildOptionTurorial, e.g. user id 42 gives
        /// "PlanetCollab_Tutorial_IsFirstTimeTap42"; it stays null if the user id was not on the
        /// blackboard.
        /// </summary>
        private string _planetTutorial_BuildOptionKey;

        private void Start()
        {
            InitButtonListeners(true);
            InitListeners(true);
            InitBuildOptionTurorial();
        }

        /// <summary>
        /// Reads the fly setting on every enable so a view shown again picks up the current
        /// planet's config; on first activation this runs before Start.
        /// </summary>
        private void OnEnable()
        {
            ValidateSettingByConfig();
        }

        private void OnDestroy()
        {
            InitButtonListeners(false);
            InitListeners(false);
        }

        private void InitListeners(bool isAdd)
        {
            // Always unsubscribing first means repeated calls with true never register the handler
            // twice, and false leaves it detached.
            _localEventNotifier.OnEventNotified -= OnUIViewEventNotified;
            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIViewEventNotified;
            }
        }

        /// <summary>
        /// Base controls first, then this view's buttons and the ghost toggle; the mobile buttons
        /// are not affected here.
        /// </summary>
        public override void DisableAllbutton()
        {
            base.DisableAllbutton();
            _leavePlanetButton.enabled = false;
            _emoteButton.enabled = false;
            _settingsButton.enabled = false;
            _tourModeButton.enabled = false;
            _ghostModeToggle.enabled = false;
        }

        public override void EnableAllbutton()
        {
            base.EnableAllbutton();
            _leavePlanetButton.enabled = true;
            _emoteButton.enabled = true;
            _settingsButton.enabled = true;
            _tourModeButton.enabled = true;
            _ghostModeToggle.enabled = true;
        }

        private void InitButtonListeners(bool isAdd)
        {
            // RemoveAllListeners clears only script-added listeners, so clearing before adding
            // keeps each click from firing twice; the mobile jump and crouch buttons are not wired
            // in this method.
            _leavePlanetButton.onClick.RemoveAllListeners();
            _emoteButton.onClick.RemoveAllListeners();
            _settingsButton.onClick.RemoveAllListeners();
            _tourModeButton.onClick.RemoveAllListeners();
            _ghostModeToggle.onValueChanged.RemoveAllListeners();

            _emoteButtonMobile.onClick.RemoveAllListeners();

            if (isAdd)
            {
                _leavePlanetButton.onClick.AddListener(OnLeavePlanetButtonListener);
                _emoteButton.onClick.AddListener(OnEmoteButtonListener);
                _settingsButton.onClick.AddListener(OnSettingButtonListener);
                _tourModeButton.onClick.AddListener(OnTourModeButtonListener);
                _ghostModeToggle.onValueChanged.AddListener(OnToggleGhostModeListener);

                _emoteButtonMobile.onClick.AddListener(OnEmoteButtonListener);
            }
        }

        private void OnUIViewEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            // Hides the tap hint and writes the per-user key, after which InitBuildOptionTurorial
            // will keep the hint hidden for that user on later starts.
            if (eventName == "PlanetCollab_PlayerTapFloorActionComplete")
            {
                _tapIndicator.gameObject.SetActive(false);
                PlayerPrefs.SetInt(_planetTutorial_BuildOptionKey, 1);
            }
        }

        private void ValidateSettingByConfig()
        {
            // Without a config entry the fly flag keeps its previous value, the Inspector default
            // on the first enable.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings",
                    out object planetConfigSetting)) return;
            PlanetCollabConfigSettings planetCollabConfigSettings = planetConfigSetting as PlanetCollabConfigSettings;
            _isFlyModeEnable = planetCollabConfigSettings.PlayerControl_CanFly;
        }

        private void InitBuildOptionTurorial()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out object userIdData)) return;
            int userId = (int)userIdData;
            _planetTutorial_BuildOptionKey = "PlanetCollab_Tutorial_IsFirstTimeTap" + userId;
            // Only the key's presence matters: present maps to 0 and hides the hint, absent maps
            // to 1 and shows it.
            var isTapCompleted = PlayerPrefs.HasKey(_planetTutorial_BuildOptionKey) ? 0 : 1;
            _tapIndicator.gameObject.SetActive(Convert.ToBoolean(isTapCompleted));
        }

        private void TryDisplayGhostModeTutorialPopup(bool isEntering)
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out object userIdData))
                return;
            int userId = (int)userIdData;
            // Entry and exit are tracked separately because the bool is formatted into the key,
            // e.g. "PlanetCollab_Tutorial_HasReadGhostModePopup_True_42" for entering with user id
            // 42.
            string hasReadGhostModePopup =
                $"PlanetCollab_Tutorial_HasReadGhostModePopup_{isEntering}_{userId}";
            var hasReadGhostModePopUp = PlayerPrefs.HasKey(hasReadGhostModePopup) ? 0 : 1;
            if (!Convert.ToBoolean(hasReadGhostModePopUp)) return;
            // Player control is switched off while the popup shows and back on when it closes; the
            // read flag is written only on close, so a popup that never closes is shown again next
            // time.
            _planetCollabUIEventNotifier.NotifyEvent(
                "EventNotifiedPopupEvent_ShowPopup", new CustomEventData
                {
                    CustomStringData = "PlanetCollab_MessagePopup",
                    GenericData = new PlanetCollabMessagePopupRequest
                    {
                        title = LanguageManager.Instance.GetTextValue("PlanetCollab_MessagePopup_ModeChange"),
                        contentMsg = isEntering ? LanguageManager.Instance.GetTextValue("PlanetCollab_MessagePopup_EnterGhostMode")
                            : LanguageManager.Instance.GetTextValue("PlanetCollab_MessagePopup_QuitGhostMode"),
                        toDoWhenOnStartDisplay = () =>
                        {
                            _externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", false);
                        },
                        toDoWhenDisable = () =>
                        {
                            PlayerPrefs.SetInt(hasReadGhostModePopup, 1);
                            _externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", true);
                        }
                    }
                });
        }

        private void OnLeavePlanetButtonListener()
        {
            // Asks the popup system for the leave-planet popup by name, with an int argument of 1.
            _planetCollabUIEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup",
                new CustomEventData()
                {
                    CustomStringData = "PlanetCollab_LeavePlanetPopup",
                    CustomIntData = 1
                });
        }

        private void OnEmoteButtonListener()
        {
            // Shared by the desktop and mobile emote buttons.
            GameEventMessage.SendEvent("ShowEmoteView");
        }

        private void OnSettingButtonListener()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState",
                new CustomEventData()
                {
                    CustomStringData = "PlanetGameState_Setting"
                });
        }

        private void OnTourModeButtonListener()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState",
                new CustomEventData()
                {
                    CustomStringData = "PlanetGameState_DesignTour"
                });
        }

        private void OnToggleGhostModeListener(bool isOn)
        {
            // The new status is stored on the blackboard before any event goes out, so listeners
            // that read it see the updated value.
            _externalDataBlackboard.TryAddData("PlanetCollab_LocalPlayerGhostModeStatus", isOn);
            if (isOn) 
            {
                //Ghost Enabled
                if (_isFlyModeEnable)
                {
                    // With flying allowed, ghost mode is flight: Flying movement, mesh colliders
                    // ignored and play mode "fly". This branch changes no selection and shows no
                    // popup.
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_SetMovementMode",
                        new PlanetPlayerControllerSetting { movementMode = MovementMode.Flying });
                    _externalEventNotifier.NotifyEvent("Fly", true);
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_IgnoreMeshColliders", true);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_CurrentPlayMode", PlanetPlayStateGameMode.fly);
                }
                else
                {
                    //Non Fly Mode, Only Ghost Mode
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_SetLayerMask", (_ghostModeDisableLayerMask, false));
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_IgnoreBoxColliders", true);
                    // Without flying, ghost mode keeps normal movement but ignores box colliders,
                    // drops the masked layers and draws the player at 0.2 alpha; leaving restores
                    // alpha 1.0.
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_SetPlayerAlpha", 0.2f);
                    _externalEventNotifier.NotifyEvent("CameraFSMEvent_SetLayerMask", (_ghostModeDisableLayerMask, false));
                    // The remaining steps need the local player controller; when it is not on the
                    // blackboard the layer, collider and alpha events still go out, but selection,
                    // highlight, play mode and the tutorial popup are skipped.
                    if (_externalDataBlackboard.TryGetData("PlanetCollab_LocalPlayerController", out object localPlayerController))
                    {
                        PlanetPlayerController currentPlayerController = localPlayerController as PlanetPlayerController;
                        // Selects the player's own animator transform and turns off click
                        // selection and highlighting while in ghost mode.
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnSelectObject",
                            currentPlayerController.GetAnimator().gameObject.transform);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_SetSelectOnClick", false);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_SetEnableHighlight", false);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_CurrentPlayMode", PlanetPlayStateGameMode.ghost);
                        TryDisplayGhostModeTutorialPopup(true);
                    }
                }
                
            }
            else
            {
                //Ghost Disabled
                if (_isFlyModeEnable)
                {
                    // Leaving flight sets the movement mode to Falling, stops flight and restores
                    // mesh collisions, returning play mode to normal.
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_SetMovementMode",
                        new PlanetPlayerControllerSetting { movementMode = MovementMode.Falling });
                    _externalEventNotifier.NotifyEvent("Fly", false);
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_IgnoreMeshColliders", false);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_CurrentPlayMode", PlanetPlayStateGameMode.normal);
                }
                else
                {
                    //No Fly Mode, Only Ghost Mode
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_IgnoreBoxColliders", false);
                    // Mirrors the entry steps with opposite values; box colliders are restored
                    // before the layer mask is restored.
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_SetLayerMask", (_ghostModeDisableLayerMask, true));
                    _externalEventNotifier.NotifyEvent("PlanetPlayerController_SetPlayerAlpha", 1.0f);
                    _externalEventNotifier.NotifyEvent("CameraFSMEvent_SetLayerMask", (_ghostModeDisableLayerMask, true));
                    if (_externalDataBlackboard.TryGetData("PlanetCollab_LocalPlayerController", out object localPlayerController))
                    {
                        PlanetPlayerController currentPlayerController = localPlayerController as PlanetPlayerController;
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnUnselectObject",
                            currentPlayerController.GetAnimator().gameObject.transform);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_SetSelectOnClick", true);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_SetEnableHighlight", true);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_CurrentPlayMode", PlanetPlayStateGameMode.normal);
                        TryDisplayGhostModeTutorialPopup(false);
                    }
                }
                
            }
            // Sent in every branch, after which the accordion is forced closed; that does nothing
            // if it was already closed.
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerGhostModeChanged", isOn);
            _accordionHomeBase.ForceToggleItems(false);
        }
    }
}
