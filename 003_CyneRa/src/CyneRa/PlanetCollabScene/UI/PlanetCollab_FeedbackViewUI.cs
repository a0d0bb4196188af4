/*
 * Handles the visible side of the comment panel. In Start it sends its child LoopListView2 to the
 * controller over the local notifier. It forwards clicks on the add-comment button as
 * AddCommentButtonPressed. The loading tab is shown on every enable and stays until the controller
 * sends "PlanetCollab_UpdateUIView". That event hides the tab, shows the no-comment text when the
 * list is empty, then applies the comment strategy from the blackboard configuration.
 */
using Custom.PriorityEventService;
using CyneRa.Common.DataModels;
using SuperScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{   
    public class PlanetCollab_FeedbackViewUI : PlanetCollab_BaseViewUI
    {
        [SerializeField] private RectTransform contentParent;
        [SerializeField] private GameObject _loadingTab;
        [SerializeField] private Button _addCommentButton;
        [SerializeField] private LoopListView2 _tempLoopListViewReference;
        [SerializeField] private TextMeshProUGUI _noCommentShowText;
        [SerializeField] private DataBlackboard _externalDataBlackboard;
#region Initialize

        private void Awake()
        {
            // Replaces the serialized reference with the first LoopListView2 found among the
            // children.
            _tempLoopListViewReference = GetComponentInChildren<LoopListView2>();
        }

        private void Start()
        {
            // The controller subscribes to the local notifier in its Awake; sending the reference
            // here in Start depends on that subscription already existing.
            InitListeners(true);

            //bubble up loop list view reference
            _localEventNotifier.NotifyEvent("PlanetCollab_UpdateControllerInfomation",
                new CustomEventData() {
                    GenericData = _tempLoopListViewReference
                });
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        private void OnEnable()
        {
            _loadingTab.SetActive(true);
        }

        private void InitListeners(bool isAdd)
        {
            _localEventNotifier.OnEventNotified -= OnUIViewEventNotified;
            // RemoveAllListeners clears every onClick listener on the button, not only the one
            // added here.
            _addCommentButton.onClick.RemoveAllListeners();

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIViewEventNotified;
                _addCommentButton.onClick.AddListener(OnAddCommentButtonClicked);
            }
        }
#endregion

        private void OnUIViewEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;

            switch (eventName)
            {
                case "PlanetCollab_UpdateUIView":
                    // The payload is true when the controller's comment list is empty.
                    bool isCurrentCommentCountZero = (bool)eventData;
                    _loadingTab.SetActive(false); 
                    _noCommentShowText.gameObject.SetActive(isCurrentCommentCountZero);
                    // Runs after the no-comment text is set, so a disabling strategy can hide that
                    // text again.
                    SetButtonAndCommentBaseOnPlanetDesignStrategy();
                    break;
                default:
                    break;
            }
        }  

        private void OnAddCommentButtonClicked()
        {
            _localEventNotifier.NotifyEvent(PlanetCollab_FeedbackViewController.AddCommentButtonPressed);
        }

        private void SetButtonAndCommentBaseOnPlanetDesignStrategy()
        {
            // When no config is stored, nothing below runs and the button keeps its previous
            // state.
            if (_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out var configDataBoard))
            {
                var configData = configDataBoard as PlanetCollabConfigSettings;
                // The button is re-enabled on every update before the strategy can disable it.
                _addCommentButton.interactable = true;

                switch (configData.DesignSetting_CommentStrategy)
                {
                    case PlanetDesignCommentStrategy.AllPlayers:
                        break;
                    case PlanetDesignCommentStrategy.SchoolUsersOnly:
                        // Disables only when the flag is present and false; a missing flag leaves
                        // commenting enabled. The admin case below follows the same rule.
                        if (_externalDataBlackboard.TryGetData("PlanetCollab_ME_IsSchoolUser", out var isSchoolUser) && !(bool)isSchoolUser)
                        {
                            DisableFeedbackButtonAndComment();
                        }
                        break;
                    case PlanetDesignCommentStrategy.AdminOnly:
                        if (_externalDataBlackboard.TryGetData("PlanetCollab_ME_IsAdmin", out var isAdmin) && !(bool)isAdmin)
                        {
                            DisableFeedbackButtonAndComment();
                        }
                        break;
                    case PlanetDesignCommentStrategy.NoOne:
                        DisableFeedbackButtonAndComment();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Besides blocking the button, this empties the list view and hides the no-comment text,
        /// so neither comments nor the empty-list placeholder are shown.
        /// </summary>
        private void DisableFeedbackButtonAndComment()
        {
            _addCommentButton.interactable = false;
            _tempLoopListViewReference.SetListItemCount(0);
            _noCommentShowText.gameObject.SetActive(false);
        }
    }
}
