/*
 * Shows six reaction toggles, an add button, and loading and failure overlays for the add-reaction
 * controller, talking to it only through the local event notifier. Opening the view shows the
 * loading overlay and requests the design's reactions. Replies come back as
 * PlanetCollab_UpdateUIView carrying a slot number that switches one toggle on, or -1 to clear
 * them all; a failure arrives as its own event. Toggle changes are reported by reaction name with
 * the new state, and the add button asks the controller to submit them.
 */
using Custom.PriorityEventService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AddReactionViewUI : PlanetCollab_BaseViewUI
    {
        /// <summary>
        /// There is one toggle per PlanetReactionInfo member; the lightbulb toggle reports as tick.
        /// </summary>
        [SerializeField] private Toggle _heartToggle;
        [SerializeField] private Toggle _happyToggle;
        [SerializeField] private Toggle _sparkleToggle;
        [SerializeField] private Toggle _lightbulbToggle;
        [SerializeField] private Toggle _fireToggle;
        [SerializeField] private Toggle _thinkingToggle;
        [SerializeField] private Button _addReactionButton;
        [SerializeField] private GameObject _loadingOverlay;
        [SerializeField] private Button _exitButton;
        [SerializeField] private GameObject _failFetchingOverlay;
        #region Override Methods

        /// <summary>
        /// Listeners are added in Start and removed in OnDestroy, so they stay in place while the
        /// view is disabled.
        /// </summary>
        private void Start()
        {
            SetToggleListeners();
            InitButtonListeners(true);
            InitListeners(true);
        }

        private void OnDestroy()
        {
            InitButtonListeners(false);
            InitListeners(false);
        }

        /// <summary>
        /// Runs on every opening; the overlay stays up until an UpdateUIView or failure event
        /// arrives.
        /// </summary>
        private void OnEnable()
        {
            LoadingOverlayOn();
            _localEventNotifier.NotifyEvent(PlanetCollab_AddReactionViewController.GetPlanetDesignReactions, null);
        }

        private void OnDisable()
        {
            // SetIsOnWithoutNotify raises no value-changed event, so the controller's stored
            // toggle states are left as they were.
            _heartToggle.SetIsOnWithoutNotify(false);
            _happyToggle.SetIsOnWithoutNotify(false);
            _sparkleToggle.SetIsOnWithoutNotify(false);
            _lightbulbToggle.SetIsOnWithoutNotify(false);
            _fireToggle.SetIsOnWithoutNotify(false);
            _thinkingToggle.SetIsOnWithoutNotify(false);
            // Only the failure overlay is hidden here; OnEnable shows the loading overlay again on
            // the next opening.
            FailFetchingOverlayOff();
        }

        private void InitListeners(bool isAdd)
        {
            _localEventNotifier.OnEventNotified -= OnUIViewEventNotified;
            
            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIViewEventNotified;
            }
        }

        /// <summary>
        /// RemoveAllListeners first keeps repeated calls from adding AddReactionButtonClick twice.
        /// </summary>
        private void InitButtonListeners(bool isAdd)
        {
            _addReactionButton.onClick.RemoveAllListeners();
            if (isAdd)
            {
                _addReactionButton.onClick.AddListener(AddReactionButtonClick);
            }
        }

        /// <summary>
        /// Each toggle is cleared of code-added listeners and then given its own handler.
        /// </summary>
        private void SetToggleListeners()
        {
            _heartToggle.onValueChanged.RemoveAllListeners();
            _heartToggle.onValueChanged.AddListener(OnHeartToggleClick);
            _happyToggle.onValueChanged.RemoveAllListeners();
            _happyToggle.onValueChanged.AddListener(OnHappyToggleClick);
            _sparkleToggle.onValueChanged.RemoveAllListeners();
            _sparkleToggle.onValueChanged.AddListener(OnSparkleToggleClick);
            _lightbulbToggle.onValueChanged.RemoveAllListeners();
            _lightbulbToggle.onValueChanged.AddListener(OnTickToggleClick);
            _fireToggle.onValueChanged.RemoveAllListeners();
            _fireToggle.onValueChanged.AddListener(OnFireToggleClick);
            _thinkingToggle.onValueChanged.RemoveAllListeners();
            _thinkingToggle.onValueChanged.AddListener(OnThinkingToggleClick);
        }

        #endregion


        #region Event Notified

        private void OnUIViewEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            switch (eventName)
            {
                case NotifyEventName.PlanetCollab_UpdateUIView:
                    {
                        UpdateUIView((CustomEventData)eventData);
                        return;
                    }
                case NotifyEventName.PlanetCollab_FailFetchServerData:
                    {
                        FailFetchingOverlayOn();
                        return;
                    }
            }
        }

        #endregion
        /// <summary>
        /// Any non-null update hides the loading overlay first.
        /// </summary>
        private void UpdateUIView(CustomEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }

            LoadingOverlayOff();
            // The slot number is cast to PlanetReactionInfo, and the matching toggle is switched
            // on without notifying, so states loaded from the server do not reach the controller's
            // toggle map. No case here turns a toggle off.
            switch ((PlanetReactionInfo)eventData.CustomIntData)
            {
                case PlanetReactionInfo.heart:
                    _heartToggle.SetIsOnWithoutNotify(true);
                    break;
                case PlanetReactionInfo.smile:
                    _happyToggle.SetIsOnWithoutNotify(true);
                    break; ;
                case PlanetReactionInfo.sparkle:
                    _sparkleToggle.SetIsOnWithoutNotify(true);
                    break; ;
                case PlanetReactionInfo.tick:
                    _lightbulbToggle.SetIsOnWithoutNotify(true);
                    break; ;
                case PlanetReactionInfo.fire:
                    _fireToggle.SetIsOnWithoutNotify(true);
                    break; ;
                case PlanetReactionInfo.thinking:
                    _thinkingToggle.SetIsOnWithoutNotify(true);
                    break;
            }

            // -1 is the controller's signal that the fetch found no reactions.
            if (eventData.CustomIntData == -1)
            {
                _heartToggle.SetIsOnWithoutNotify(false);
                _happyToggle.SetIsOnWithoutNotify(false);
                _sparkleToggle.SetIsOnWithoutNotify(false);
                _lightbulbToggle.SetIsOnWithoutNotify(false);
                _fireToggle.SetIsOnWithoutNotify(false);
                _thinkingToggle.SetIsOnWithoutNotify(false);
            }
        }
        /// <summary>
        /// isClick is the toggle's new state, true when turned on; it becomes CustomBoolData for
        /// the controller's slot map.
        /// </summary>
        private void OnHeartToggleClick(bool isClick)
        {
            _localEventNotifier.NotifyEvent(PlanetReactionInfo.heart.ToString(), new CustomEventData()
            {
                CustomBoolData = isClick,
            });
        }

        private void OnHappyToggleClick(bool isClick)
        {
            _localEventNotifier.NotifyEvent(PlanetReactionInfo.smile.ToString(), new CustomEventData()
            {
                CustomBoolData = isClick,
            });
        }
        
        private void OnSparkleToggleClick(bool isClick)
        {
            _localEventNotifier.NotifyEvent(PlanetReactionInfo.sparkle.ToString(), new CustomEventData()
            {
                CustomBoolData = isClick,
            });
        }
        
        private void OnTickToggleClick(bool isClick)
        {
            _localEventNotifier.NotifyEvent(PlanetReactionInfo.tick.ToString(), new CustomEventData()
            {
                CustomBoolData = isClick,
            });
        }

        private void OnFireToggleClick(bool isClick)
        {
            _localEventNotifier.NotifyEvent(PlanetReactionInfo.fire.ToString(), new CustomEventData()
            {
                CustomBoolData = isClick,
            });
        }
        
        private void OnThinkingToggleClick(bool isClick)
        {
            _localEventNotifier.NotifyEvent(PlanetReactionInfo.thinking.ToString(), new CustomEventData()
            {
                CustomBoolData = isClick,
            });
        }

        /// <summary>
        /// Asks the controller to submit. The controller answers with UpdateUIView, which lifts
        /// this overlay, or with PlanetCollab_FailFetchServerData, which shows the failure overlay.
        /// </summary>
        private void AddReactionButtonClick()
        {
            LoadingOverlayOn();
            _localEventNotifier.NotifyEvent(NotifyEventName.PlanetCollab_UpdateControllerInfomation, null);
        }


        /// <summary>
        /// The loading overlay and the exit button are switched together: when one shows, the other
        /// hides.
        /// </summary>
        private void LoadingOverlayOn()
        {
            _loadingOverlay.SetActive(true);
            _exitButton.gameObject.SetActive(false);
        }

        private void LoadingOverlayOff()
        {
            _loadingOverlay.SetActive(false);
            _exitButton.gameObject.SetActive(true);
            _exitButton.interactable = true;
        }

        private void FailFetchingOverlayOff()
        {
            _failFetchingOverlay.SetActive(false);
        }
        
        /// <summary>
        /// Shows the failure overlay and the exit button but leaves the loading overlay as it is.
        /// </summary>
        private void FailFetchingOverlayOn()
        {
            _failFetchingOverlay.SetActive(true);
            _exitButton.gameObject.SetActive(true);
            _exitButton.interactable = true;
        }
    }
}
