/*
 * Drives the panel shown while one planet design is inspected: it fills the header and counters
 * from "PlanetCollab_UpdateUIView" events and turns button clicks into game-state, unselect or
 * popup events. The inspected design, the user's id and flags, and the planet settings are read
 * from the external data blackboard under "PlanetCollab_*" keys, so they must be stored before the
 * panel is enabled or clicked. On each enable it raises a local update notification, hides the
 * action buttons, then reveals them by ownership and the planet's modify, delete and reaction
 * settings. Counter changes animate step by step in per-counter coroutines, which are stopped on
 * disable.
 */
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using System.Collections; 
using System.Collections.Generic;
using CyneRa.Common.DataModels;
using static UnityEngine.EventSystems.EventTrigger; 

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_DesignInspectionViewUI : PlanetCollab_BaseViewUI
    {
        [SerializeField]
        private TextMeshProUGUI _designName = null;
        [SerializeField]
        private PlanetCollab_TextMarquee _designNameMarquee = null;
        [SerializeField]
        private TextMeshProUGUI _designAuthorName = null;
        [SerializeField]
        private TextMeshProUGUI _commentCount = null;
        [SerializeField]
        private TextMeshProUGUI _smileyCount = null;
        [SerializeField]
        private TextMeshProUGUI _HeartCount = null;
        [SerializeField]
        private TextMeshProUGUI _sparklesCount = null;
        [SerializeField]
        private TextMeshProUGUI _lightbulbCount = null;
        [SerializeField]
        private TextMeshProUGUI _fireCount = null;
        [SerializeField]
        private TextMeshProUGUI _hmmCount = null;
        /// <summary>
        /// Holds the reaction counters; Start sweeps it back and forth horizontally forever.
        /// </summary>
        [SerializeField]
        private ScrollRect _countScrollRect;

        [Header("Interactable Buttons")]
        [SerializeField]
        private Button _planetFeedbackButton = null;
        [SerializeField]
        private Button _planetReactionButton = null;
        [SerializeField]
        private Button _planetViewButton = null;
        [SerializeField]
        private Button _planetEditDesignButton = null;
        [SerializeField]
        private Button _planetDeleteDesignButton = null;
        [SerializeField]
        private Button _backButton;

        /// <summary>
        /// Handles of running count animations, one per counter, so a new value for one counter
        /// cancels only that counter's animation.
        /// </summary>
        private Coroutine _cacheCommentAnimation;
        private Coroutine _cacheSmilerAnimation;
        private Coroutine _cacheHeartAnimation;
        private Coroutine _cacheSparklesAnimation;
        private Coroutine _cacheLightbulbAnimation;
        private Coroutine _cacheFireAnimation;
        private Coroutine _cacheHmmmAnimation;

        [Header("Interactable Button Label")]
        [SerializeField]
        private TextMeshProUGUI _planetFeedbackButtonText = null;
        [SerializeField]
        private TextMeshProUGUI _planetReactionButtonText = null;
        [SerializeField]
        private TextMeshProUGUI _planetViewButtonText = null;
        [SerializeField]
        private TextMeshProUGUI _planetEditButtonText = null;
        [SerializeField]
        private TextMeshProUGUI _planetDeleteButtonText = null;
        /// <summary>
        /// Fitter on the counters' container, relaid out after every animation step so the row
        /// width follows the changing digit counts.
        /// </summary>
        [SerializeField]
        private ContentSizeFitter _reactionScrollFitter = null;

        [Header("External Event Notifier")]
        [SerializeField]
        private DataBlackboard _externalDataBlackboard;
        /// <summary>
        /// Receives only the delete-confirmation popup request; every other outgoing event goes
        /// through the external notifier.
        /// </summary>
        [SerializeField]
        private EventNotifier _popupEventNotifier;

        [Header("Misc Settings")]
        [SerializeField]
        private Color _nonInteractiveColor;

        /// <summary>
        /// Listeners are added once per instance here and removed in OnDestroy, so they stay
        /// attached while the panel is disabled and count updates still arrive then.
        /// </summary>
        private void Awake()
        {
            InitButtonListeners(true);
            InitListeners(true);
        }
        private void Start()
        {
            // Tweens the scroll position from wherever it is to the right end over 5 s and back,
            // looping forever (-1 with Yoyo); this component never kills it.
            _countScrollRect.DOHorizontalNormalizedPos(1f, 5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }
        private void OnEnable()
        {
            // The button rebuild below reads the blackboard right away, so the inspected design
            // must already be stored under its key.
            _localEventNotifier.NotifyEvent("PlanetCollab_UpdateControllerInfomation");
            // Start from all five action buttons hidden, then switch on only those the rules
            // allow; the back button is left untouched.
            SetButtonsNonInteractive();
            SetButtonBaseOnPlanetDesignStrategy();
            // Feedback is shown in both branches; the view button is offered only to users who did
            // not create the design, while edit, delete and reaction were decided by the strategy
            // call above.
            if (IsDesignOwner())
            {
                SetButtonInteractive(_planetFeedbackButton);
            }
            else
            {
                SetButtonInteractive(_planetFeedbackButton);
                SetButtonInteractive(_planetViewButton);
            }
        }
        private void OnDisable()
        {
            // Deactivating the GameObject stops its coroutines but disabling only this component
            // does not, so stopping them here covers both and clears the handles.
            StopAnimations();
        }
        private void StopAnimations()
        {
            if (_cacheCommentAnimation != null)
                StopCoroutine(_cacheCommentAnimation);
            _cacheCommentAnimation = null;
            if (_cacheSmilerAnimation != null)
                StopCoroutine(_cacheSmilerAnimation);
            _cacheSmilerAnimation = null;
            if (_cacheHeartAnimation != null)
                StopCoroutine(_cacheHeartAnimation);
            _cacheHeartAnimation = null;
            if (_cacheSparklesAnimation != null)
                StopCoroutine(_cacheSparklesAnimation);
            _cacheSparklesAnimation = null;
            if (_cacheLightbulbAnimation != null)
                StopCoroutine(_cacheLightbulbAnimation);
            _cacheLightbulbAnimation = null;
            if (_cacheFireAnimation != null)
                StopCoroutine(_cacheFireAnimation);
            _cacheFireAnimation = null;
            if (_cacheHmmmAnimation != null)
                StopCoroutine(_cacheHmmmAnimation);
            _cacheHmmmAnimation = null;
        }
        private void OnDestroy()
        {
            // Passing false only removes, undoing what Awake added.
            InitButtonListeners(false);
            InitListeners(false);
        }

        private void InitListeners(bool isAdd)
        {
            // Always unsubscribe first so calling with true twice never leaves a duplicate
            // subscription; with false this line is the whole effect.
            _localEventNotifier.OnEventNotified -= OnUIViewEventNotified;
            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIViewEventNotified;
            }
        }
        private void InitButtonListeners(bool isAdd)
        {
            // RemoveAllListeners clears only listeners added from code, not ones set in the
            // inspector, so a rebuild replaces exactly what the block below adds.
            _planetFeedbackButton.onClick.RemoveAllListeners();
            _planetReactionButton.onClick.RemoveAllListeners();
            _planetViewButton.onClick.RemoveAllListeners();
            _planetEditDesignButton.onClick.RemoveAllListeners();
            _planetDeleteDesignButton.onClick.RemoveAllListeners();
            _backButton.onClick.RemoveAllListeners();

            if (isAdd)
            {
                // Each button maps to one handler; all except Back first check the inspected
                // design.
                _planetFeedbackButton.onClick.AddListener(ShowFeedbackView);
                _planetReactionButton.onClick.AddListener(ShowAddReactionView);
                _planetViewButton.onClick.AddListener(ShowViewDesignView);
                _planetEditDesignButton.onClick.AddListener(ShowEditDesign);
                _planetDeleteDesignButton.onClick.AddListener(ShowDeleteDesign);
                _backButton.onClick.AddListener(BackButtonListener);
            }
        }
        private void OnUIViewEventNotified(string eventName, object eventData)
        {
            // Only the update-view event is handled; null, empty and every other name are ignored.
            if (string.IsNullOrEmpty(eventName))
                return;
            if (eventName== "PlanetCollab_UpdateUIView")
            {
                // An explicit cast: a null payload passes through, but a payload of another type
                // throws InvalidCastException.
                UpdateUIView((CustomEventData)eventData);
            }
        }
        /// <summary>
        /// Two payload shapes share this event: one with GenericData carries the design for the
        /// header, the other carries a counter name in CustomStringData and its new total in
        /// CustomIntData.
        /// </summary>
        private void UpdateUIView(CustomEventData eventData)
        {
            if(eventData != null && eventData.GenericData != null)
            {
                // This cast throws if GenericData is not a PlanetDesignObject.
                var _designObject = (PlanetDesignObject)eventData.GenericData;
                // A null or empty title shows the placeholder; whitespace-only titles are kept as
                // they are.
                _designName.text = _designObject.DesignInfo.title == null || _designObject.DesignInfo.title == "" ? "Untitled Design" : _designObject.DesignInfo.title;
                // Must follow the text assignment, since the marquee compares and times itself by
                // the label's current text.
                _designNameMarquee.StartTextMarquee();
                _designAuthorName.text = _designObject.DesignInfo.authorName;
            }
            else
            {
                if (eventData == null) return;
                if (eventData.CustomStringData == null) return;
                // The initial value is discarded: TryParse overwrites it, with the default on
                // failure, and the switch only runs on success.
                PlanetReactionInfo result = PlanetReactionInfo.heart;
                // Case-sensitive name match, so "heart" matches but "Heart" does not; numeric
                // strings also parse, and a number with no matching case changes nothing.
                if (System.Enum.TryParse(eventData.CustomStringData, out result))
                {
                    var _newCountValue = eventData.CustomIntData;
                    // Enum names map onto labels: tick drives the lightbulb counter and thinking
                    // the hmm counter. Each case restarts that counter's animation from the
                    // label's current value, so a quick second update continues from wherever the
                    // first one left the text.
                    switch (result)
                    {
                        case PlanetReactionInfo.heart:
                            {
                                // StartCoroutine cannot run on an inactive object, so while hidden
                                // the label jumps straight to the new total.
                                if(this.gameObject.activeInHierarchy)
                                {
                                    //Stop Animation
                                    if (_cacheHeartAnimation != null)
                                    {
                                        StopCoroutine(_cacheHeartAnimation);
                                        _cacheHeartAnimation = null;
                                    }
                                    // Started only after the old one is stopped, so at most one
                                    // animation writes this label.
                                    _cacheHeartAnimation = StartCoroutine(SmoothReactionCountChange(_HeartCount, _newCountValue));
                                }
                                else
                                {
                                    _HeartCount.text = _newCountValue.ToString();
                                }
                            }
                            break;
                        case PlanetReactionInfo.smile:
                            {
                                if (this.gameObject.activeInHierarchy)
                                {
                                    if (_cacheSmilerAnimation != null)
                                    {
                                        StopCoroutine(_cacheSmilerAnimation);
                                        _cacheSmilerAnimation = null;
                                    }
                                    _cacheSmilerAnimation = StartCoroutine(SmoothReactionCountChange(_smileyCount, _newCountValue));
                                }
                                else
                                {
                                    _smileyCount.text = _newCountValue.ToString();
                                }
                            }
                            break;
                        case PlanetReactionInfo.thinking:
                            {
                                if (this.gameObject.activeInHierarchy)
                                {
                                    if (_cacheHmmmAnimation != null)
                                    {
                                        StopCoroutine(_cacheHmmmAnimation);
                                        _cacheHmmmAnimation = null;
                                    }
                                    _cacheHmmmAnimation = StartCoroutine(SmoothReactionCountChange(_hmmCount, _newCountValue));
                                }
                                else
                                {
                                    _hmmCount.text = _newCountValue.ToString();
                                }
                            }
                            break;
                        case PlanetReactionInfo.fire:
                            {
                                if (this.gameObject.activeInHierarchy)
                                {
                                    if (_cacheFireAnimation != null)
                                    {
                                        StopCoroutine(_cacheFireAnimation);
                                        _cacheFireAnimation = null;
                                    }
                                    _cacheFireAnimation = StartCoroutine(SmoothReactionCountChange(_fireCount, _newCountValue));
                                }
                                else
                                {
                                    _fireCount.text = _newCountValue.ToString();
                                }
                            }
                            break;
                        case PlanetReactionInfo.tick:
                            {
                                if (this.gameObject.activeInHierarchy)
                                {
                                    if (_cacheLightbulbAnimation != null)
                                    {
                                        StopCoroutine(_cacheLightbulbAnimation);
                                        _cacheLightbulbAnimation = null;
                                    }
                                    _cacheLightbulbAnimation = StartCoroutine(SmoothReactionCountChange(_lightbulbCount, _newCountValue));
                                }
                                else
                                {
                                    _lightbulbCount.text = _newCountValue.ToString();
                                }
                            }
                            break;
                        case PlanetReactionInfo.sparkle:
                            {
                                if (this.gameObject.activeInHierarchy)
                                {
                                    if (_cacheSparklesAnimation != null)
                                    {
                                        StopCoroutine(_cacheSparklesAnimation);
                                        _cacheSparklesAnimation = null;
                                    }
                                    _cacheSparklesAnimation = StartCoroutine(SmoothReactionCountChange(_sparklesCount, _newCountValue));
                                }
                                else
                                {
                                    _sparklesCount.text = _newCountValue.ToString();
                                }
                            }
                            break;
                    }
                }
                // Checked separately from the reaction parse; drives the comment counter with the
                // same animate-or-set rule.
                if (eventData.CustomStringData == "PlanetCollab_UpdateAddComment")
                {
                    if (this.gameObject.activeInHierarchy)
                    {
                        if (_cacheCommentAnimation != null)
                        {
                            StopCoroutine(_cacheCommentAnimation);
                            _cacheCommentAnimation = null;
                        }
                        _cacheCommentAnimation = StartCoroutine(SmoothReactionCountChange(_commentCount, eventData.CustomIntData));
                    }
                    else
                    {
                        _commentCount.text = eventData.CustomIntData.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Forwards whatever object is stored under the inspected-design key, uncast, as
        /// GenericData with the requested state name; if the key is absent no event is raised.
        /// </summary>
        private void ChangeGameStateWithDesignInfoData(string stateName)
        {
            if (_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData()
                {
                    CustomStringData = stateName,
                    GenericData = _designObject
                });
            }
        }
        /// <summary>
        /// Guard chain shared by the action handlers: a stored, non-null design in its display
        /// state; any failing check makes the click do nothing.
        /// </summary>
        private void ShowAddReactionView()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                return;
            }
            if (_designObject == null)
            {
                return;
            }

            // This explicit cast throws if the stored object is some other type.
            var _planetDesignObject = (PlanetDesignObject)_designObject;
            if (_planetDesignObject == null)
            {
                return;
            }
            // Clicks while the design is in any other state are ignored.
            if (_planetDesignObject.CurrentState.GetStateName != "PlanetDesignObject_Display")
            {
                return;
            }
            ChangeGameStateWithDesignInfoData("PlanetGameState_AddReaction");
        }
        /// <summary>
        /// Same guards as the reaction handler, then requests the view-design state.
        /// </summary>
        private void ShowViewDesignView()
        {
            if(!_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                return;
            }
            if(_designObject == null)
            {
                return;
            }
            var _planetDesignObject = (PlanetDesignObject)_designObject;
            if(_planetDesignObject == null)
            {
                return;
            }
            if (_planetDesignObject.CurrentState.GetStateName != "PlanetDesignObject_Display")
            {
                return;
            }
            ChangeGameStateWithDesignInfoData("PlanetGameState_ViewDesign");
        }
        /// <summary>
        /// Same guards, then requests the user-feedback state.
        /// </summary>
        private void ShowFeedbackView()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                return;
            }
            if (_designObject == null)
            {
                return;
            }

            var _planetDesignObject = (PlanetDesignObject)_designObject;
            if (_planetDesignObject == null)
            {
                return;
            }
            if (_planetDesignObject.CurrentState.GetStateName != "PlanetDesignObject_Display")
            {
                return;
            }
            ChangeGameStateWithDesignInfoData("PlanetGameState_UserFeedback");
        }
        /// <summary>
        /// Unlike the other handlers, sends the design's GameObject rather than the component as
        /// GenericData, building the event here instead of through
        /// ChangeGameStateWithDesignInfoData.
        /// </summary>
        private void ShowEditDesign()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                return;
            }
            if (_designObject == null)
            {
                return;
            }

            var _planetDesignObject = (PlanetDesignObject)_designObject;
            if (_planetDesignObject == null)
            {
                return;
            }
            if (_planetDesignObject.CurrentState.GetStateName != "PlanetDesignObject_Display")
            {
                return;
            }
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData()
            {
                CustomStringData = "PlanetGameState_ModifyDesign",
                GenericData = _planetDesignObject.gameObject
            });
        }
        /// <summary>
        /// Deletes nothing itself: it asks the popup notifier to show the delete-confirmation
        /// popup, passing the design's GameObject.
        /// </summary>
        private void ShowDeleteDesign()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                return;
            }
            if (_designObject == null)
            {
                return;
            }
            var _planetDesignObject = (PlanetDesignObject)_designObject;
            if (_planetDesignObject == null)
            {
                return;
            }
            if (_planetDesignObject.CurrentState.GetStateName != "PlanetDesignObject_Display")
            {
                return;
            }
            _popupEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData()
            {
                CustomStringData = "PlanetCollab_DeleteDesignPopup",
                GenericData = _planetDesignObject.gameObject
            });
        }
        /// <summary>
        /// Returns to the previous game state even when no design is stored; unselection, with the
        /// design's transform, is announced first only when one is found.
        /// </summary>
        private void BackButtonListener()
        {
            //Unselect Design Object
            if (_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                if (_designObject != null)
                {
                    // as yields null for a wrong type instead of throwing, so a foreign object
                    // just skips the unselect.
                    var _designGameObject = _designObject as PlanetDesignObject;
                    if (_designGameObject != null && _designGameObject.gameObject != null)
                    {
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnUnselectObject", _designGameObject.gameObject.transform);
                    }
                }
            }
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangePreviousGameState");
        }
        /// <summary>
        /// True only when both the design and the user id are stored and the design's creator id
        /// equals the stored id's string form; any missing key gives false.
        /// </summary>
        private bool IsDesignOwner()
        {
            if (_externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out object _designObject))
            {
                var _designGameObject = (PlanetDesignObject)_designObject;
                if (_designGameObject != null)
                {
                    if (_externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out object _ME_UserId))
                    {
                        // ToString lets the stored id be any type, e.g. a stored number 42 matches
                        // creator id "42".
                        if (_designGameObject.PlanetDesignInfo.createdByUserID == _ME_UserId.ToString())
                            return true;
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The flag must be stored as a bool: unboxing another type or a stored null throws, and a
        /// missing key means false.
        /// </summary>
        private bool IsAdmin()
        {
            if(_externalDataBlackboard.TryGetData("PlanetCollab_ME_IsAdmin",out object _isAdmin))
            {
                return (bool)_isAdmin;
            }
            return false;
        }
        /// <summary>
        /// Same rule as IsAdmin, for the school-user flag.
        /// </summary>
        private bool IsSchoolUser()
        {
            if (_externalDataBlackboard.TryGetData("PlanetCollab_ME_IsSchoolUser", out object _isAdmin))
            {
                return (bool)_isAdmin;
            }
            return false;
        }
        /// <summary>
        /// Applies one colour to all five action-button labels at once.
        /// </summary>
        private void SetButtonTextColor(Color color)
        {
            _planetFeedbackButtonText.color = color;
            _planetReactionButtonText.color = color;
            _planetViewButtonText.color = color;
            _planetEditButtonText.color = color;
            _planetDeleteButtonText.color = color;
        }
        /// <summary>
        /// Hides the five action buttons by deactivating their GameObjects rather than changing
        /// Button.interactable; SetButtonInteractive reverses this per button.
        /// </summary>
        private void SetButtonsNonInteractive()
        {
            _planetFeedbackButton.gameObject.SetActive(false);
            _planetReactionButton.gameObject.SetActive(false);
            _planetViewButton.gameObject.SetActive(false);
            _planetEditDesignButton.gameObject.SetActive(false);
            _planetDeleteDesignButton.gameObject.SetActive(false);
        }
        private void SetButtonInteractive(Button b)
        {
            b.gameObject.SetActive(true);
        }
        /// <summary>
        /// Counts the label up or down by one every 0.1 s until it shows newValue, e.g. 3 to 6
        /// shows 4, 5, 6 over about 0.3 s; if it already matches, nothing happens.
        /// </summary>
        private IEnumerator SmoothReactionCountChange(TextMeshProUGUI target,int newValue)
        {
            // The label needs its own ContentSizeFitter; it is relaid out each step so the label
            // widens or narrows with its digit count.
            ContentSizeFitter textFitter = target.gameObject.GetComponent<ContentSizeFitter>();
            // The label must hold a plain integer; anything else makes int.Parse throw
            // FormatException before any step.
            int parsedValue = int.Parse(target.text);
            int increment = parsedValue < newValue ? 1 : -1;
            // Stepping by one from the parsed start toward newValue reaches it exactly, which ends
            // the loop.
            while (int.Parse(target.text) != newValue)
            {
                parsedValue += increment;

                target.text = parsedValue.ToString();
                textFitter.SetLayoutHorizontal();
                _reactionScrollFitter.SetLayoutHorizontal();
                yield return new WaitForSeconds(0.1f);
            }
        }
        /// <summary>
        /// Decides the edit, delete and reaction buttons from the planet config settings; if the
        /// settings are missing or not PlanetCollabConfigSettings, all three stay hidden from the
        /// earlier reset.
        /// </summary>
        private void SetButtonBaseOnPlanetDesignStrategy()
        {
            if (_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out object _settings))
            {
                //Planet Design Modify Strategy
                var _planetSettings = _settings as PlanetCollabConfigSettings;
                if (_planetSettings != null)
                {
                    // Edit button: owner or admin, everyone, admin, school users, or nobody; a
                    // strategy value with no case here leaves it hidden.
                    switch (_planetSettings.DesignSetting_ModifyingStrategy)
                    {
                        case PlanetDesignModifyStrategy.OwnerOrAdminOnly:
                            {
                                if (IsDesignOwner() || IsAdmin())
                                {
                                    SetButtonInteractive(_planetEditDesignButton);
                                }
                            }
                            break;
                        case PlanetDesignModifyStrategy.AllPlayers:
                            {
                                SetButtonInteractive(_planetEditDesignButton);
                            }
                            break;
                        case PlanetDesignModifyStrategy.AdminOnly:
                            {
                                if (IsAdmin())
                                {
                                    SetButtonInteractive(_planetEditDesignButton);
                                }
                            }
                            break;
                        case PlanetDesignModifyStrategy.SchoolUsersOnly:
                            {
                                if (IsSchoolUser())
                                {
                                    SetButtonInteractive(_planetEditDesignButton);
                                }
                            }
                            break;
                        case PlanetDesignModifyStrategy.NoOne:
                            {
                            }
                            break;

                    }
                    // Delete button follows the same pattern under its own strategy; a value other
                    // than the four cases below keeps it hidden.
                    switch (_planetSettings.DesignSetting_DeleteStrategy)
                    {
                        case PlanetDesignDeleteStrategy.OwnerOrAdminOnly:
                            {
                                if (IsDesignOwner() || IsAdmin())
                                {
                                    SetButtonInteractive(_planetDeleteDesignButton);
                                }
                            }
                            break;
                        case PlanetDesignDeleteStrategy.AllPlayers:
                            {
                                SetButtonInteractive(_planetDeleteDesignButton);
                            }
                            break;
                        case PlanetDesignDeleteStrategy.AdminOnly:
                            {
                                if (IsAdmin())
                                {
                                    SetButtonInteractive(_planetDeleteDesignButton);
                                }
                            }
                            break;
                        case PlanetDesignDeleteStrategy.NoOne:
                            {
                            }
                            break;
                    }
                    //Can Design Be Reacted
                    if (!_planetSettings.DesignSetting_ReactionDisabled)
                    {
                        SetButtonInteractive(_planetReactionButton);
                    }
                }
            }
        }
    }
}
