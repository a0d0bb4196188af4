/*
 * Drives the detail screen for the design held in DesignManager.Instance.selectedDesign.
 * UpdateInfo and RefreshLocalizableTexts read that design to set labels, marks, buttons, the
 * author picture and the design image, and many other methods read it again instead of taking a
 * parameter, so it must be set before they run. Comments live in a list on the design: each add,
 * edit or delete changes that list first and is then sent through SocialManager, with
 * HandleSocialEvents as the reply target. Buttons lead to token purchases, opening the design in
 * an editor or sketch module, replays, and author or parent navigation. Back navigation picks its
 * destination from flags set by whatever opened the screen.
 */
using Custom.PriorityEventService;
using Custom.Tool;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System;
using SmartLocalization;
using UnityEngine.SceneManagement;
using ArabicSupport;
using DataModel;
using CyneRa.Common;
using CyneRa.Legacy.OldPlanet;
using CyneRa.Utilities;
using Object = UnityEngine.Object;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Acts as an IMessageReplyHandler through HandleReplies, which reacts only to
    /// competition-status replies.
    /// </summary>
    public class SelectedGalleryItem : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. It stays null when Awake returns early in the two
        /// editor scenes. OnParentTitleClicked writes loadReason through it.
        /// </summary>
        public static SelectedGalleryItem Instance;

        /// <summary>
        /// Records why a design is being loaded. OnParentTitleClicked sets Parent before it
        /// requests a preview, so code that handles the reply can read loadReason to tell the cases
        /// apart.
        /// </summary>
        public enum enuLoadReason
        {
            DesignLike,
            DesignComment,
            Parent,
            Link,
            ChallengeTop5,
            Notification,
            None,
            // Load reasons the notifications ask for, missing here.
            ViaNotification,
            ViaMessage,
            ViaChallengeWeb
        }

        public enuLoadReason loadReason;
        /// <summary>
        /// -1 means there is no reply target. ReplyToCommentPressed stores the parent comment's id
        /// here, and SubmitComment turns any value of 0 or less into parent 0, which makes a
        /// top-level comment. CancelComment and CloseExtendedAddComment both reset it.
        /// </summary>
        public int currentCommentParentId = -1;

        [HideInInspector] public bool lastSearchSucceed = true;

        [HideInInspector] public int loadedPhotosLimit = 6;
        /// <summary>
        /// Holds the global UID of a bought design whose owned copy YesButtonPressed could not find
        /// yet. Empty means nothing is pending, and ResetPurchaseState clears it.
        /// </summary>
        [HideInInspector] public string waitingToEditPurchasedParentUID = string.Empty;
        public ButtonClicker likeButtonClicker;
        public UITexture designImage;
        public UIPanel scrollPanel;

        public MEButtonPopout sendMEButtonPopout;
        public MEButtonPopout moreButtonPopout;

        public GameObject backToTopButton;
        /// <summary>
        /// Compared with scrollPanel.clipOffset.y after each drag. Below it the back-to-top button
        /// appears; at or above it the button hides.
        /// </summary>
        public float backToTopButtonThreshold;

        public UIInput commentInput;
        public CommentList commentList;
        public Transform associatedPanel;
        /// <summary>
        /// Added to the title's right edge when placing associatedPanel. maxAssociatedPanelRight
        /// caps the resulting x.
        /// </summary>
        public int associatedPanelGap;
        public Transform titleLayoutParent;
        public float maxAssociatedPanelRight;
        public GameObject privateMark;
        public GameObject commentsDisabledMark;
        public GameObject notForSaleMark;
        public GameObject editDetailsButton;
        public GameObject ownerCost;
        public UILabel ownerCostLabel;
        public Transform statsTr;
        public UIButton challengeSectionBackButton;
        public GameObject othersButton;
        public Transform attributionPoint;
        public GameObject backButton;
        public UILabel baseAuthorLabel;
        public UILabel immediateAuthorLabel;
        public GameObject authorPictureLoadingIndicator;
        public UITexture authorPicture;
        public UISprite authorPicShield;
        /// <summary>
        /// Shield tints chosen by UpdateAuthorShieldColour. Any non-Regular gallery type gets the
        /// avatar colour. Otherwise the order of priority is my-designs, then competition, then
        /// challenge, then regular.
        /// </summary>
        public Color authorPicShieldRegularColour;
        public Color authorPicShieldMyDesignsColour;
        public Color authorPicShieldAvatarColour;
        public Color authorPicShieldCompetitionColour;
        public Color authorPicShieldChallengeColour;
        public UILabel creationDateLabel;
        public GameObject[] heroPartShields;
        /// <summary>
        /// Toggled as a pair by UpdateInfo. Online they always show the loaded-data state; offline
        /// the enableWhenNoData set shows only when the design's data isn't loaded.
        /// </summary>
        public GameObject[] enableWhenNoData;
        public GameObject[] disableWhenNoData;
        /// <summary>
        /// Shown only while SocialManager reports no internet connection.
        /// </summary>
        public UISprite[] offlineShields;
        public GameObject challengeInfo;
        public UILabel challengeTitle;
        public GameObject competitionInfo;
        public UILabel competitionTitle;
        public GameObject tapMe;
        public UILabel descriptionLabel;
        public UILabel costLabel;
        public GameObject costButton;
        public UISprite costNotForSaleSprite;
        public GameObject costFreeObject;
        public GameObject setPricePanel;
        public UIInput setPriceInput;
        public GameObject setPriceNotForSale;
        public GameObject printSlotObject;
        public GameObject printSlotButton;
        public GameObject noteObject;

        public GameObject buyDesignPanel;
        public UILabel buyDesignLabel;
        public GameObject buyDesignYesButton;
        public GameObject buyDesignCloseButton;
        public GameObject buyDesignCross;
        public UILabel buyDesignCostLabel;
        public GameObject myDesignsHighlight;
        public UITexture myDesignsHighlightTexture;
        public UISprite editIconSprite;
        public GameObject yesNoPanel;
        public UILabel titleLabel;
        public UILabel viewsLabel;
        public UILabel likesLabel;
        public UISprite winnerRibbon;
        public GameObject deleteButton;
        public GameObject saveButton;
        public GameObject versionButton;
        public GameObject versionButtonShield;
        public GameObject replayButton;
        public GameObject replayButtonShield;
        public GameObject proTrainingButton;
        public UILabel commentsButtonLabel;
        public UIButtonSelectable likeButton;
        public UISprite likeButtonSprite;
        public GameObject moreButton;
        public UIButtonSelectable reportAbuseButton;
        /// <summary>
        /// ToggleItemsOnSelectedGalleryScreen toggles exactly one of these three groups. The
        /// competition set is used when the current module is Competition, the My Designs set when
        /// My Designs is the current gallery, and the plain set otherwise.
        /// </summary>
        public GameObject[] itemsToHideWhenViewingSelected;
        public GameObject[] itemsToHideWhenViewingSelectedMyDesigns;
        public GameObject[] itemsToHideWhenViewingCompetition;
        public LoadingIndicator fullScreenLoadingIndicator;
        /// <summary>
        /// Set by whatever opens this screen and read by BackButtonPressed to choose where to
        /// return. OnDisable clears fromChallengePolaroid; fromUserChallenge is cleared only in
        /// BackButtonPressed.
        /// </summary>
        public bool fromChallengePolaroid;
        public bool fromUserChallenge;
        LoadingIndicator loadingIndicator;
        /// <summary>
        /// x holds the close button's starting local x and y holds the yes button's, both captured
        /// in Awake. OpenBuyDesignPanel uses them to move the close button into the yes button's
        /// slot when buying isn't possible, and back again otherwise.
        /// </summary>
        Vector2 _buyDesignButtonLocalXs;

        /// <summary>
        /// The last heart effect spawned by RefreshSelectableButtons. Each call with
        /// showHeartParticle adds a new child and overwrites this reference.
        /// </summary>
        GameObject _heartParticle;


        // Comment Controlling Members
        public InfiniteScrollComments commentScroller;
        public GameObject commentCount;
        public GameObject commentsAvailablePanel;
        public GameObject commentsUnavailablePanel;
        public GameObject deleteCommentConfirmPanel;

        // private in edit mode
        Comment _editingComment;


        /// <summary>
        /// The GameObject passed to DeleteComment, held while the confirm panel is open.
        /// DeleteCommentConfirmed looks up the Comment on it or on its parents.
        /// </summary>
        GameObject _deletingComment;
        [HideInInspector] public bool areRemoveButtonsVisible;
        /// <summary>
        /// purchaseQuestionActive is set while the yes/no panel shows a purchase question from
        /// PurchaseDesignButtonPressed. editQuestionActive is the flag YesButtonPressed acts on.
        /// NoButtonPressed and ResetPurchaseState clear both.
        /// </summary>
        [HideInInspector] public bool purchaseQuestionActive;
        [HideInInspector] public bool editQuestionActive;

        public GameObject customiseButtonSmall;
        public GameObject editButton;

        /// <summary>
        /// Skips all setup in the Maker3DStart and Maker3DEditor scenes when no splash reference
        /// manager exists, which leaves Instance unset. Otherwise it registers this instance,
        /// captures the buy-panel button positions, connects the challenge back button to the login
        /// manager, and adds a handler to the comment scroll view's drag-finished callback.
        /// </summary>
        void Awake()
        {
            if (ReferenceManagerSplash.Instance == null &&
                (SceneManager.GetActiveScene().name == "Maker3DStart" ||
                 SceneManager.GetActiveScene().name == "Maker3DEditor"))
            {
                return;
            }

            Instance = this;
            _buyDesignButtonLocalXs = new Vector2(buyDesignCloseButton.transform.localPosition.x,
                buyDesignYesButton.transform.localPosition.x);
            challengeSectionBackButton.onClick.Add(new EventDelegate(LoginManager.Instance.OnBackButtonClicked));
            var scrollView = commentList.scrollView;
            // Delegate.Combine appends this handler, so any callback the scroll view already had
            // stays in place.
            scrollView.onDragFinished =
                (UIScrollView.OnDragNotification)Delegate.Combine(scrollView.onDragFinished,
                    new UIScrollView.OnDragNotification(ScrollViewDragFinished));
            // Captured once so RefreshLocalizableTexts can restore it after switching an Arabic
            // description to right alignment.
            _originalDescriptionAlignment = descriptionLabel.alignment;
        }

        /// <summary>
        /// Calls UpdateInfo once, then subscribes to language changes and applies the current
        /// language straight away, so the texts match before any change event fires.
        /// </summary>
        void Start()
        {
            // Makes both author labels clickable; each handler opens that author's designs.
            UIEventListener.Get(baseAuthorLabel.gameObject).onClick += OnBaseAuthorLabelClicked;
            UIEventListener.Get(immediateAuthorLabel.gameObject).onClick += OnImmediateAuthorLabelClicked;


            designImage.name = "GalleryItem DesignImage";
            UpdateInfo();
            var languageManager = LanguageManager.Instance;
            languageManager.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(languageManager);

            if (PerfManager.Instance.isSmallScreen)
            {
                // On small screens the whole screen is scaled to three quarters.
                transform.localScale = Vector3.one * 0.75f;
            }

            // This EventDelegate overload names the method as a string, so renaming
            // SelectedCommentInput breaks the binding without a compile error.
            commentInput.onSelect.Add(new EventDelegate(this, "SelectedCommentInput"));
        }

        /// <summary>
        /// HasInstance is checked first so unsubscribing doesn't require the language manager to
        /// still exist during teardown.
        /// </summary>
        void OnDestroy()
        {
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
            }

            Instance = null;
        }

        /// <summary>
        /// Does nothing while no design is selected. Otherwise it re-localises the title, author
        /// and like texts, and also the count label when a comment list exists.
        /// </summary>
        void OnChangeLanguage(LanguageManager thisLanguageManager)
        {
            var selectedDesign = DesignManager.Instance.selectedDesign;
            if (selectedDesign == null)
            {
                return;
            }

            var languageManager = LanguageManager.Instance;
            RefreshLocalizableTexts(selectedDesign);
            RefreshSelectableButtons();

            if (commentList != null)
                UpdateCountLabel();
        }

        void OnEnable()
        {
            if (ReferenceManagerSplash.Instance == null &&
                (SceneManager.GetActiveScene().name == "Maker3DStart" ||
                 SceneManager.GetActiveScene().name == "Maker3DEditor"))
            {
                return;
            }
        }

        /// <summary>
        /// Clears the challenge-polaroid flag whenever the screen is disabled. This is why
        /// BackButtonPressed copies the flag before hiding the screen.
        /// </summary>
        void OnDisable()
        {
            fromChallengePolaroid = false;
        }

        /// <summary>
        /// Runs when the comment input gains focus. If the user lacks full member privileges and
        /// membership is mandatory, focus is removed from both the input and the UI camera and the
        /// members-only popup is shown instead.
        /// </summary>
        void SelectedCommentInput()
        {
            if (!SocialManager.Instance.CurrentUserHasFullMemberPrivileges && SocialManager.Instance.MembershipMandatory)
            {
                UIInput.current = null;
                UICamera.selectedObject = null;
                PopupManager.Instance.ShowMembersOnlyPopup("comments", "");
            }
        }

        /// <summary>
        /// Builds comment data from a reply dictionary whose numeric fields arrive as strings. A
        /// missing key throws from the dictionary indexer, and a non-numeric value throws from
        /// int.Parse. Only rate may be null.
        /// </summary>
        public Comment.CommentData ParseComment(Dictionary<string, object> commentData)
        {
            Comment.CommentData tempData = new Comment.CommentData();
            tempData.id = int.Parse((string)commentData["id"]);
            tempData.userId = int.Parse((string)commentData["user_id"]);
            tempData.username = (string)commentData["username"];
            tempData.userPictureUrl = (string)commentData["picture_url"];
            tempData.text = (string)commentData["text"];
            tempData.likes = int.Parse((string)commentData["likes"]);
            tempData.parentId = int.Parse((string)commentData["parent_id"]);

            // created_at is parsed with the current culture, treated as UTC and converted to local
            // time.
            if (DateTime.TryParse((string)commentData["created_at"], out tempData.date))
            {
                tempData.date = DateTime.SpecifyKind(tempData.date, DateTimeKind.Utc);
                tempData.date = tempData.date.ToLocalTime();
            }
            else
            {
                // Default to current time if parsing fails
                tempData.date = DateTime.Now;
            }

            // A null rate is stored as 0. Any other value is parsed and narrowed to short.
            int rateValue = commentData["rate"] != null ? int.Parse((string)commentData["rate"]) : 0;
            tempData.myRate = (short)rateValue;
            return tempData;
        }

        /// <summary>
        /// Connected to the comment scroll view's drag-finished callback in Awake. It only changes
        /// the back-to-top button when its state needs to change.
        /// </summary>
        void ScrollViewDragFinished()
        {
            if (scrollPanel.clipOffset.y < backToTopButtonThreshold && !backToTopButton.activeSelf)
            {
                backToTopButton.SetActive(true);
            }
            else if (scrollPanel.clipOffset.y >= backToTopButtonThreshold && backToTopButton.activeSelf)
            {
                backToTopButton.SetActive(false);
            }
        }

        /// <summary>
        /// Passes the description edit to DesignManager once the input loses focus.
        /// </summary>
        void DeselectedDescriptionInput()
        {
            DesignManager.Instance.SubmitSelectedGalleryItemDescription();
        }

        /// <summary>
        /// Resets the comment composer: it clears and unfocuses the input and drops any reply or
        /// edit target. The empty-list label shows only when the design reports zero comments and
        /// the list has no child objects. SubmitComment always ends here, even when the text was
        /// empty.
        /// </summary>
        public void CancelComment()
        {
            commentInput.value = string.Empty;
            commentInput.isSelected = false;
            currentCommentParentId = -1;
            _editingComment = null;
           
            if (DesignManager.Instance.selectedDesign != null)
                commentList.noCommentsLabel.gameObject.SetActive(DesignManager.Instance.selectedDesign.comments == 0 && commentList.transform.childCount == 0);

            
            CloseExtendedAddComment();
        }

        /// <summary>
        /// Asks NGUI to reset the scroll view and reposition the comment container on their next
        /// update, then hides the button.
        /// </summary>
        public void BackToTop()
        {
            commentList.scrollView.resetPositionNow = true;
            commentList.container.repositionNow = true;
            backToTopButton.SetActive(false);
        }

        /// <summary>
        /// Marks this comment as the one being edited, so the next SubmitComment updates it instead
        /// of adding a new comment.
        /// </summary>
        public void EditExistingComment(Comment comment)
        {

            _editingComment = comment;
            
        }

        /// <summary>
        /// Drops the reply and edit targets without touching the input text.
        /// </summary>
        public void CloseExtendedAddComment()
        {
            
            currentCommentParentId = -1;
            _editingComment = null;
           
        }


        /// <summary>
        /// Replying needs full membership whatever MembershipMandatory says. SubmitComment reads
        /// the stored id to post the reply under that parent.
        /// </summary>
        public void ReplyToCommentPressed(int parentId)
        {
            if (!SocialManager.Instance.CurrentUserHasFullMemberPrivileges)
            {
                PopupManager.Instance.ShowMembersOnlyPopup("comments", "");
                return;
            }
            currentCommentParentId = parentId; // the id of the comment on which the reply button has been actioned.
            PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.CommentReply, PopupType.message);
        }
        

        /// <summary>
        /// Removes the comment whose object DeleteComment stored. The server request is sent only
        /// when online, but the local removal below runs either way.
        /// </summary>
        public void DeleteCommentConfirmed()
        {
            AnalyticsManager.Instance.LogEvent("SGI:Comment:DeleteConfirmed");

            var comment =_deletingComment.GetComponentInParent<Comment>();
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.DeleteComment(comment.commentData.id,
                    DesignManager.Instance.selectedDesign.globalUID, HandleSocialEvents.Instance.gameObject);
            }

            // A non-zero parentId marks a reply, which is also removed from its parent's
            // repliesCmntData.
            if (comment.commentData.parentId != 0)
            {
                var parentToModify =
                    DesignManager.Instance.selectedDesign.commentList
                        .Where(s => s.id == comment.commentData.parentId).SingleOrDefault();
                if (parentToModify != null && parentToModify.repliesCmntData != null && parentToModify.repliesCmntData.Count > 0 )
                {
                    foreach (var replyPost in parentToModify.repliesCmntData)
                    {
                        if (replyPost.id == comment.commentData.id)
                        {
                            parentToModify.repliesCmntData.Remove(replyPost);
                            // Breaking right after Remove stops the foreach from continuing over a
                            // list it has just changed, which would throw.
                            break;
                        }
                    }
                }
            }
            
            // List.Remove returns false and changes nothing if this data isn't in the top-level
            // list. The visible list is then rebuilt from scratch.
            DesignManager.Instance.selectedDesign.commentList.Remove(comment.commentData);
            commentList.Clear();
            commentList.UpdateComments();
            deleteCommentConfirmPanel.SetActive(false);
        }

        public void DeleteCommentCanceled()
        {
            deleteCommentConfirmPanel.SetActive(false);
        }
        /// <summary>
        /// Only stores the target and opens the confirm panel. Deletion happens in
        /// DeleteCommentConfirmed, while DeleteCommentCanceled just closes the panel.
        /// </summary>
        public void DeleteComment(GameObject commentObj)
        {
            AnalyticsManager.Instance.LogEvent("SGI:Comment:Delete");
            _deletingComment = commentObj;
            deleteCommentConfirmPanel.SetActive(true);
        }


        /// <summary>
        /// Posts the composer text either as an edit of _editingComment or as a new comment or
        /// reply. When offline, only the popup is shown and the composer keeps its state. A new
        /// comment is inserted locally and the list redrawn before the server call, so it appears
        /// straight away.
        /// </summary>
        public void SubmitComment(List<string> mentions)
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"),
                    LanguageManager.Instance.GetTextValue("ConnectionError"), "OK", null);
                return;
            }

            // The trimmed text decides whether anything is sent, so input made only of whitespace
            // sends nothing.
            var commentText = commentInput.value.Trim();
            
            var arabicFixedText = "";
            // For Arabic input the displayed value has been fixed for rendering. When the input
            // has an SL_NGUIInput, its textBeforeFixes holds the text as typed, and that text is
            // what gets stored and sent.
            if (ArabicFixer.HasArabicCharacters(commentText))
            {
                if (commentInput.GetComponent<SL_NGUIInput>())
                    arabicFixedText = commentInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
            }
            if (_editingComment != null)
            {
                if (commentText != "")
                {
                    // The local copy keeps the displayed text, while the server gets the as-typed
                    // Arabic text when there is one.
                    _editingComment.commentData.text = commentText;
                    // Mentions are joined with the separator [{}]. For example, the mentions a and
                    // b become a[{}]b, and null gives an empty string.
                    string mentionsDataToServer = mentions != null ? string.Join("[{}]", mentions.Select(x => x.ToString()).ToArray()) : "";
                    if (arabicFixedText != "")
                        SocialManager.Instance.UpdateComment(_editingComment.commentData.id, arabicFixedText,
                            HandleSocialEvents.Instance.gameObject, mentionsDataToServer);
                    else
                        SocialManager.Instance.UpdateComment(_editingComment.commentData.id, commentText,
                            HandleSocialEvents.Instance.gameObject, mentionsDataToServer);
                    // Redraws the list so the edited text shows without waiting for the server.
                    commentList.UpdateComments();
                    AnalyticsManager.Instance.LogEvent("SGI:Comment:Update");
                }
            }
            else
            {
                if (commentText != "")
                {
                    var selectedDesign = DesignManager.Instance.selectedDesign;

                    var utcTime = DateTime.UtcNow;
                    // The UTC send time is formatted with the invariant culture down to
                    // milliseconds, and this same string goes to the server.
                    var commentTimeString = utcTime.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);

                    // given an good parentId, this comment will be a reply comment.
                    int parentIdToUse = currentCommentParentId > 0 ? currentCommentParentId : 0;
                    var tempComment = new Comment.CommentData
                    {
                        userId = SocialManager.Instance.m_nUserID,
                        username = SocialManager.Instance.m_sUsername,
                        userPictureUrl = SocialManager.Instance.m_sUserPictureUrl
                    };

                    if (arabicFixedText != "")
                    {
                        tempComment.text = arabicFixedText;
                    }
                    else
                    {
                        tempComment.text = commentText;
                    }

                    // Parsing the string just built gives the send time truncated to milliseconds.
                    // It is marked UTC and converted to local time, the same treatment
                    // ParseComment gives server dates.
                    if (DateTime.TryParse(commentTimeString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out tempComment.date))
                    {
                        tempComment.date = DateTime.SpecifyKind(tempComment.date, DateTimeKind.Utc);
                        tempComment.date = tempComment.date.ToLocalTime();
                    }


                    // justAdded flags this locally inserted entry. parentId keeps its default
                    // unless a reply target above 0 was set.
                    tempComment.justAdded = true;
                    if (parentIdToUse > 0)
                    {
                        tempComment.parentId = parentIdToUse;
                    }
                    // Reads the id of the current head of the list before the new entry takes
                    // index 0, and sends it with the request. It is 0 when the list is empty.
                    var lastCommentId = selectedDesign.commentList.Count > 0 ? selectedDesign.commentList[0].id : 0;
                    selectedDesign.commentList.Insert(0, tempComment);
                    // The count and the list change locally before the request, so UpdateComments
                    // shows the new entry at once.
                    selectedDesign.comments++;
                    commentList.UpdateComments(-1, tempComment);

                    string mentionsDataToServer = mentions != null ? string.Join("[{}]", mentions.Select(x => x.ToString()).ToArray()) : "";
                    if (arabicFixedText != "")
                    {
                        SocialManager.Instance.AddComment(selectedDesign.globalUID, commentTimeString, arabicFixedText,
                            lastCommentId,
                            HandleSocialEvents.Instance.gameObject,
                            parentIdToUse, mentionsDataToServer);
                    }
                    else
                    {
                        SocialManager.Instance.AddComment(selectedDesign.globalUID, commentTimeString, commentText,
                            lastCommentId,
                            HandleSocialEvents.Instance.gameObject,
                            parentIdToUse, mentionsDataToServer);
                    }

                    // The second argument is 0 when commenting on one's own design and 1
                    // otherwise.
                    AnalyticsManager.Instance.LogEvent("SGI:Comment:Add",
                        selectedDesign.authorID == SocialManager.Instance.m_nUserID ? 0 : 1);
                    if (mentionsDataToServer != string.Empty)
                        AnalyticsManager.Instance.LogEvent("SGI:Comment:Mention");

                    // When membership isn't mandatory, non-members can still post but see the
                    // members-only popup afterwards. When it is mandatory, SelectedCommentInput
                    // has already stopped them typing.
                    if (!SocialManager.Instance.CurrentUserHasFullMemberPrivileges &&
                        !SocialManager.Instance.MembershipMandatory)
                        PopupManager.Instance.ShowMembersOnlyPopup("comment", "");

                    // Did X tasks
                    if (selectedDesign.authorID != SocialManager.Instance.m_nUserID)
                        TODOList.Instance.DidTask(TODOList.Objective.DesignComment, 1, selectedDesign.globalUID);
                }
            }
            CancelComment();
        }


        /// <summary>
        /// Leaves the screen, clears the selected design and returns to the first matching origin,
        /// checked in this order: a selected notification in the message scroller, an entry through
        /// a notification, the challenge polaroid, a user challenge, a search with no current
        /// gallery, and otherwise the current gallery.
        /// </summary>
        public void BackButtonPressed()
        {
            // Copied before hiding because OnDisable resets fromChallengePolaroid, and the branch
            // below needs the value.
            var actuallyDidComeFromChallengePolaroid = fromChallengePolaroid;
            DesignManager.Instance.HideSelectedGalleryItem(false);
            if (DesignManager.Instance.selectedDesign != null)
            {
                DesignManager.Instance.selectedDesign = null;
            }

            // For a selected message notification, the home cameras and the UI bar camera are
            // turned off and the messages button is clicked to go back there.
            if (NotificationsManager.Instance.messageScroller.selectedNotification)
            {
                EventManager.EnableHomeScreenCameras(false);
                UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
                ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = false;
                ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = false;
                ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(false);
                UserSettings.Instance.buttonMessages.OnClick();
            }
            else if (NotificationsManager.Instance.cameThroughNotification)
            {
                NotificationsManager.Instance.cameThroughNotification = false;
                EventManager.EnableHomeScreenCameras(false);
                UserSettings.Instance.HideMasterPanel(false);
            }
            else if (actuallyDidComeFromChallengePolaroid)
            {
                fromChallengePolaroid = false;
                ChallengeManager.Instance.ShowChallengeScreen(false);
            }
            else if (fromUserChallenge)
            {
                fromUserChallenge = false;
                // Returning to a user challenge quietly reselects the challenge tab and hides the
                // editor hero.
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
                ChallengeManager.Instance.ShowChallengeScreen(false);
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
            }
            else if (DesignManager.Instance.currentGallery == null)
            {
                // With no gallery to return to, the current search text is submitted again.
                GallerySearch.Instance.OnSubmit(GallerySearch.Instance.searchInput.value);
            }
            else
            {
                // Returning to My Designs also turns the UI bar camera and its UICamera back on,
                // undoing what the message branch above turns off.
                var returnToProfile = DesignManager.Instance.currentGallery == DesignManager.Instance.buttonMyDesigns;
                EventManager.EnableHomeScreenCameras(true, returnToProfile, true);
                if (returnToProfile)
                {
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = true;
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = true;
                    ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Shows the comments panel only when comments aren't banned and the device is online, then
        /// toggles one item group by context. The hero is toggled only in the My Designs case,
        /// shown when visible is true and dontShowHero is false. The back button hides while the
        /// shape editor holds a Hero design.
        /// </summary>
        public void ToggleItemsOnSelectedGalleryScreen(bool visible, bool dontShowHero = false)
        {
            if (!SocialManager.Instance.banComments && SocialManager.Instance.m_bIsConnectedToInternet)
            {
                commentsAvailablePanel.SetActive(true);
                commentsUnavailablePanel.SetActive(false);
            }
            else
            {
                commentsAvailablePanel.SetActive(false);
                commentsUnavailablePanel.SetActive(true);
            }


            if (DesignManager.Instance.currentModule == EnuDesignType.Competition)
            {
                foreach (var item in itemsToHideWhenViewingCompetition)
                {
                    item.SetActive(visible);
                }
            }
            else if (DesignManager.Instance.currentGallery != DesignManager.Instance.buttonMyDesigns)
            {
                foreach (var item in itemsToHideWhenViewingSelected)
                {
                    item.SetActive(visible);
                }
            }
            else
            {
                foreach (var item in itemsToHideWhenViewingSelectedMyDesigns)
                {
                    item.SetActive(visible);
                }

                if (ReferenceManagerSplash.Instance.editorHero != null)
                {
                    ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(visible && !dontShowHero);
                }
            }

            // GetDesign is checked for null before its type is read.
            bool heroEditing = ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null &&
                               ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero;
            backButton.SetActive(!heroEditing);
        }

        /// <summary>
        /// Sketches are snapshotted through the advance module behind a loading popup. Every other
        /// type is opened with the saveImage load reason, so the load that OpenDesign starts
        /// carries that reason.
        /// </summary>
        public void SaveShareButtonPressed()
        {
            if (DesignManager.Instance.selectedDesign == null)
                return;

            DesignInfo tempTargetDesign = DesignManager.Instance.selectedDesign;

            if (tempTargetDesign.designType == EnuDesignType.Sketch)
            {
                PopupGenerator.ShowViewPopup("LoadingIconPopup", null);

                // The module calls postProcessAction with the snapshot texture; it closes the
                // loading popup and goes on to the file dialog.
                var sketchModularEntryConfig = new AdvanceModuleConfig()
                {
                    isEnable = true,
                    targetDesign = tempTargetDesign,
                    moduleMode = Sketch.Core.AdvanceModuleMode.SnapshotMode,
                    postProcessAction = delegate (object tempData)
                    {
                        PopupGenerator.HidePopup("LoadingIconPopup", false);
                        GetSnapShot.Instance.snapShotTexture = tempData as Texture2D;
                        OnSketchDesignSnapShotLoaded(tempTargetDesign.title);

                    }
                };

                var moduleConfigs = new SubModuleConfigs("AdvanceModuleLoader", sketchModularEntryConfig);

                ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(moduleConfigs));
                return;
            }

            DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.saveImage;
            OpenDesign();
        }


        void OnSketchDesignSnapShotLoaded(string title)
        {
            StartCoroutine(ShowFileSavePathForSketchSnapShotThenReset(title));

        }

        /// <summary>
        /// An empty title becomes a 12-hour timestamp name with an AM/PM suffix; for example,
        /// 2:05:09 PM gives the time part 02-05-09-PM. After the file input coroutine finishes, the
        /// snapshot module is disposed using a config that only sets the snapshot mode.
        /// </summary>
        IEnumerator ShowFileSavePathForSketchSnapShotThenReset(string title)
        {
            if (string.IsNullOrEmpty(title))
                title = $"{DateTime.Now:yyyy-MM-dd_hh-mm-ss-tt}";
            GetSnapShot.Instance.snapShotTexture.name = title;
            yield return StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Screenshot, 0));

            var sketchModularEntryConfig = new AdvanceModuleConfig()
            {
                moduleMode = Sketch.Core.AdvanceModuleMode.SnapshotMode,
            };
            var moduleConfigs = new SubModuleConfigs("AdvanceModuleLoader", sketchModularEntryConfig);
            ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(moduleConfigs));

        }

       
        /// <summary>
        /// Sets the recordVideo load reason before OpenDesign, so the load it starts carries that
        /// reason.
        /// </summary>
        public void RecordVideoButtonPressed()
        {
            AnalyticsManager.Instance.LogEvent("SGI:Button:RecordVideo");
            DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.recordVideo;
            OpenDesign();
        }

     

        /// <summary>
        /// Returns the comment list to an empty, disabled state with no design bound. UpdateInfo
        /// calls it only when the selected design differs from the one the list holds.
        /// </summary>
        void ResetCommentsList()
        {
            if (commentList != null)
            {
                commentList.HideLoadingIndicator();
                commentList.Clear();
                if (commentList.container != null)
                {
                    commentList.container.Reposition();
                }

                commentList.SetDesignInfo(null);
                commentList.enabled = false;
            }
        }

        /// <summary>
        /// Refreshes the whole screen from the selected design and does nothing when none is
        /// selected. commentsBanned true skips comment loading entirely. Comment loading comes
        /// last: a fetch when the cached list is empty or stale, otherwise the cached list is
        /// drawn.
        /// </summary>
        public void UpdateInfo(bool commentsBanned = false)
        {
            var selectedDesign = DesignManager.Instance.selectedDesign;
            if (selectedDesign == null)
            {
                return;
            }
            deleteCommentConfirmPanel.SetActive(false);
            authorPicture.mainTexture = null;
            authorPictureLoadingIndicator.SetActive(true);

            // An unchanged design keeps the comments already on screen. A different design gets a
            // cleared list bound to it.
            if (commentList != null && selectedDesign != commentList.designInfo)
            {
                ResetCommentsList();

                commentList.SetDesignInfo(selectedDesign);
            }

            RefreshLocalizableTexts(selectedDesign);
            
            // The collider spans from the label's origin to its printed width, so only the drawn
            // text is clickable.
            var baseAuthorLabelBoxCollider = baseAuthorLabel.GetComponent<Collider>() as BoxCollider;
            baseAuthorLabelBoxCollider.center = new Vector3(baseAuthorLabel.printedSize.x * 0.5f, baseAuthorLabelBoxCollider.center.y, 0);
            baseAuthorLabelBoxCollider.size = new Vector3(baseAuthorLabel.printedSize.x, baseAuthorLabelBoxCollider.size.y, 0);

            // The second author line shows when the design has a base-parent author who isn't the
            // current user, and the design is either unlinked (linkedId -1) or linked with a
            // non-zero challengeType.
            immediateAuthorLabel.gameObject.SetActive((selectedDesign.baseParentAuthorID != 0 && selectedDesign.baseParentAuthorID != SocialManager.Instance.m_nUserID && (selectedDesign.linkedId == -1 || selectedDesign.challengeType != 0)));
            // The others button adds one more condition: the base parent and the direct parent
            // must differ. RefreshLocalizableTexts applies the same rule earlier.
            othersButton.SetActive(selectedDesign.baseParentAuthorID != 0 && selectedDesign.baseParentAuthorID != SocialManager.Instance.m_nUserID && (selectedDesign.baseParentUID != selectedDesign.parentUID && (selectedDesign.linkedId == -1 || selectedDesign.challengeType != 0)));

            // Imported content from anyone other than the current user and the base-parent author
            // also turns the others button on.
            if ((!othersButton.activeSelf) && (selectedDesign.designImportData != null && selectedDesign.designImportData.Count > 0))
            {
                foreach (var importData in selectedDesign.designImportData)
                {
                    if (importData.userId != SocialManager.Instance.m_nUserID && importData.userId != selectedDesign.baseParentAuthorID)
                    {
                        othersButton.SetActive(true);
                        break;
                    }
                }
            }

            foreach (var offlineShield in offlineShields)
                offlineShield.gameObject.SetActive(!SocialManager.Instance.m_bIsConnectedToInternet);

            // These comparisons depend on EnuDesignType's numeric order. Every type at or above
            // Hero, except HeroLook, counts as a hero part.
            foreach (var shield in heroPartShields)
                shield.SetActive(selectedDesign.designType >= EnuDesignType.Hero && selectedDesign.designType != EnuDesignType.HeroLook);
            // RefreshLocalizableTexts uses the same three-way rule for the titles. A design with a
            // parent and an empty linkedStatus shows neither box. linkedId above 0 shows the
            // competition box with challengeType -1, and the challenge box with challengeType 0 or
            // more.
            if (selectedDesign.parentUID != string.Empty &&
                selectedDesign.linkedStatus == string.Empty)
            {
                competitionInfo.SetActive(false);
                challengeInfo.SetActive(false);
            }
            else if (selectedDesign.linkedId > 0 && selectedDesign.challengeType == -1)
            {
                competitionInfo.SetActive(true);
                challengeInfo.SetActive(false);
            }
            else if (selectedDesign.linkedId > 0 && selectedDesign.challengeType >= 0)
            {
                challengeInfo.SetActive(true);
                competitionInfo.SetActive(false);
            }
            else
            {
                competitionInfo.SetActive(false);
                challengeInfo.SetActive(false);
            }

            var selectedItemIsMine = selectedDesign.authorID == SocialManager.Instance.m_nUserID;
            SetSelectedItemCostLabel(selectedDesign.cost);

            // A non-empty description keeps the alignment RefreshLocalizableTexts gave it. The
            // empty-description text is aligned by the UI language.
            if (string.IsNullOrEmpty(selectedDesign.description))
            {
                descriptionLabel.text = LanguageManager.Instance.GetTextValue("ShapeExplorerEmptyDescription");
                descriptionLabel.alignment = ArabicFixer.IsCurrentLanguageArabic
                    ? NGUIText.Alignment.Right
                    : NGUIText.Alignment.Left;
            }
            else
            {
                var description = selectedDesign.description;
                if (ArabicFixer.HasArabicCharacters(description))
                {
                    description = ArabicFixer.Fix(description, true);
                }
                descriptionLabel.text = description;
            }

            // Cost values: -1 means not for sale, 0 means free, and anything above 0 is a token
            // price. The buy button is hidden for one's own designs and for sketches.
            costButton.SetActive(!selectedItemIsMine && selectedDesign.designType != EnuDesignType.Sketch);
            privateMark.SetActive(!selectedDesign.isShared);
            viewsLabel.text = selectedDesign.isShared ? UserSettings.Instance.NumberToShortString(selectedDesign.views) : string.Empty;
            likesLabel.text = UserSettings.Instance.NumberToShortString(selectedDesign.likes);
            commentsDisabledMark.SetActive(false);
            commentsButtonLabel.text = UserSettings.Instance.NumberToShortString(selectedDesign.comments);
            commentCount.SetActive(selectedDesign.comments > 0);
            // Own designs move the stats row to y -70; other designs use -50.
            statsTr.localPosition = new Vector2(statsTr.localPosition.x, selectedItemIsMine ? -70f : -50f);

            notForSaleMark.SetActive(selectedDesign.cost == -1);
            ownerCostLabel.text = selectedDesign.cost >= 0 ? selectedDesign.cost.ToString() : string.Empty;
            ownerCost.SetActive(selectedItemIsMine);

            // The print slot sits at x 154 when the note object is shown and at 202 otherwise.
            printSlotObject.transform.localPosition = new Vector2(selectedDesign.isAnnotated ? 154 : 202, 147);
            printSlotObject.SetActive(selectedDesign.isInPrintQueue);
            printSlotButton.SetActive(selectedDesign.isInPrintQueue);
            noteObject.SetActive(selectedDesign.isAnnotated);
            editDetailsButton.SetActive(selectedItemIsMine);

            UpdateAuthorShieldColour();

            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                foreach (var obj in enableWhenNoData) obj.SetActive(false);
                foreach (var obj in disableWhenNoData) obj.SetActive(true);
            }
            else
            {
                // Offline, the no-data objects show only when the design's data hasn't been loaded
                // locally.
                var enable = !selectedDesign.isDataLoaded;
                foreach (var obj in enableWhenNoData) obj.SetActive(enable);
                foreach (var obj in disableWhenNoData) obj.SetActive(!enable);
            }




            // Own designs other than HeroLook get the edit pencil; everything else gets the search
            // icon.
            editIconSprite.spriteName = selectedItemIsMine && selectedDesign.designType != EnuDesignType.HeroLook ? "MAK_Gallery Icons_Edit pencil" : "64px_Search-New";
            // Editing is hidden for designs in the print queue. Otherwise it shows for types below
            // Hero, for sketches, and for HeroLook in the Regular gallery.
            editButton.SetActive(!selectedDesign.isInPrintQueue && (selectedDesign.designType < EnuDesignType.Hero || selectedDesign.designType == EnuDesignType.Sketch || (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular && selectedDesign.designType == EnuDesignType.HeroLook)));

            // authorID 0, the current user or the default user count as owned here. OpenDesign and
            // RefreshDesignImage use the same test.
            if (selectedDesign.authorID == 0 || selectedDesign.authorID == SocialManager.Instance.m_nUserID ||
                selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID)
            {
                deleteButton.SetActive(true);
                versionButton.SetActive(true);
                versionButtonShield.SetActive(selectedDesign.designType >= EnuDesignType.Hero);
                customiseButtonSmall.SetActive(false);
                moreButton.gameObject.SetActive(false);

                // OnSelectionLost only acts on low-memory devices, where it frees the design's
                // textures.
                OnSelectionLost(true);
            }
            else
            {
                versionButton.SetActive(false);
                deleteButton.SetActive(false);
                customiseButtonSmall.SetActive(selectedDesign.designType < EnuDesignType.Hero);
                moreButton.gameObject.SetActive(true);
            }

            RefreshSelectableButtons();

            // Texture
            RefreshDesignImage(selectedDesign != null && (selectedDesign.snapshotTexture != null ||
                                                      selectedDesign.GetThumbnailSnapshot() != null));

            // ribbons and trophies (goes on top of the design image)
            bool isCompetitionSubmission = selectedDesign.linkedStatus == "winner" ||
                                        selectedDesign.linkedStatus == "school winner" ||
                                        selectedDesign.linkedStatus == "runner up" ||
                                        selectedDesign.linkedStatus == "school runner up" ||
                                        selectedDesign.linkedStatus == "entry";
            // The ribbon shows for any of five submission statuses, and Competition supplies the
            // sprite for each status.
            winnerRibbon.gameObject.SetActive(isCompetitionSubmission);

            if (winnerRibbon.gameObject.activeSelf)
            {
                winnerRibbon.spriteName = Competition.Instance.GetSpriteNameFromSubmissionStatus(selectedDesign.linkedStatus);
            }

            if (!commentsBanned)
            {
                // TimeSpan.TotalMinutes is the whole elapsed span, so any list fetched more than a
                // minute ago refetches, however many hours or days have passed.
                if (selectedDesign.commentList.Count == 0 ||
                    (selectedDesign.lastGetCommentDate - DateTime.Now).TotalMinutes <= -1)
                {
                    // Without a connection or a global UID nothing is fetched, and the empty-list
                    // label stays hidden.
                    if (SocialManager.IsConnectedToInternet && selectedDesign.globalUID != string.Empty)
                    {
                        SocialManager.Instance.GetComments(selectedDesign.globalUID, 10, "",
                            HandleSocialEvents.Instance.gameObject);
                        commentList.noCommentsLabel.gameObject.SetActive(false);
                        commentList.ShowMainLoadingIndicator();
                    }
                    else
                    {
                        commentList.noCommentsLabel.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // A fresh cached list is drawn without a server call.
                    commentList.PopulateWithComments();
                    commentList.CheckForAIReview();
                }
            }


            //show/hide back to top button
            backToTopButton.SetActive(false);
        }

        /// <summary>
        /// Non-Regular gallery types always get the avatar colour. In the Regular gallery the My
        /// Designs tab takes priority over an open competition zone, which takes priority over the
        /// challenge tab.
        /// </summary>
        public void UpdateAuthorShieldColour()
        {
            if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular)
            {
                if (HomeMenu.Instance.myDesignsTab.isSelected)
                {
                    authorPicShield.color = authorPicShieldMyDesignsColour;
                }
                else if (Competition.Instance.zonePanel != null && Competition.Instance.zonePanel.activeSelf)
                {
                    authorPicShield.color = authorPicShieldCompetitionColour;
                }
                else if (HomeMenu.Instance.challengeTab.isSelected)
                {
                    authorPicShield.color = authorPicShieldChallengeColour;
                }
                else
                {
                    authorPicShield.color = authorPicShieldRegularColour;
                }
            }
            else
            {
                authorPicShield.color = authorPicShieldAvatarColour;
            }
        }

        /// <summary>
        /// Copies the selected design's comment count to the comments button, to its browser tile
        /// when one exists, and to the count badge, which hides at zero.
        /// </summary>
        public void UpdateCountLabel()
        {
            if (DesignManager.Instance.selectedDesign == null)
            {
                return;
            }

            commentsButtonLabel.text = UserSettings.Instance.NumberToShortString(DesignManager.Instance.selectedDesign.comments);
            var browserItem = DesignManager.Instance.GetBrowserItemByDesignUid(
                 DesignManager.Instance.selectedDesign.globalUID);

            if (browserItem)
            {
                browserItem.labelComments.text = DesignManager.Instance.selectedDesign.comments.ToString();
            }

            commentCount.SetActive(DesignManager.Instance.selectedDesign.comments > 0);
        }

      

        public void TokenPressed()
        {
            AnalyticsManager.Instance.LogEvent("SGI:Button:Token");
            OpenBuyDesignPanel();
        }

        /// <summary>
        /// Shows the disabled mark and blanks the count. The next UpdateInfo hides the mark again.
        /// </summary>
        public void MarkCommentsAsOff()
        {
            commentsDisabledMark.SetActive(true);
            commentsButtonLabel.text = "";
        }

        // Buy Design
        public void OpenBuyDesignPanel()
        {
            // Label        
            var formattedString = LanguageManager.Instance.GetTextValue(
                DesignManager.Instance.selectedDesign.cost > 0 &&
                SocialManager.Instance.tokens < DesignManager.Instance.selectedDesign.cost
                    ? "BuyDesignPanelNotEnoughTokens"
                    : DesignManager.Instance.selectedDesign.cost > 0
                        ? "BuyDesignPanelCost"
                        : DesignManager.Instance.selectedDesign.cost == 0
                            ? "BuyDesignPanelFree"
                            : "BuyDesignPanelNotForSale");
            // The text key is chosen in this order: price above balance, priced, free, then not
            // for sale. For example, cost 5 with 3 tokens selects BuyDesignPanelNotEnoughTokens,
            // and cost 5 with 10 tokens selects BuyDesignPanelCost. Any <arg> in the text is then
            // replaced by the cost.
            formattedString = formattedString.Replace("<arg>",
                DesignManager.Instance.selectedDesign.cost.ToString());
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                // Arabic text is wrapped to the label's width using the label's font before it is
                // shown.
                formattedString = ArabicFixer.GetCorrectMultiLineText(formattedString, buyDesignLabel.width, buyDesignLabel.bitmapFont,
                    buyDesignLabel.ArabicFontSize);
            }
            buyDesignLabel.text = formattedString;

            if (DesignManager.Instance.selectedDesign.cost == -1)
            {
                AnalyticsManager.Instance.LogEvent("SGI:PricePopup:NotForSale");
            }

            // True when the design can't be bought now: it isn't for sale (negative cost) or it
            // costs more than the balance. For example, cost 5 with 3 tokens gives true, which
            // hides the yes button and shows the cross. A free design gives false.
            var isTokenCostInRange = DesignManager.Instance.selectedDesign.cost < 0 ||
                                     SocialManager.Instance.tokens <
                                     DesignManager.Instance.selectedDesign.cost;
            buyDesignYesButton.SetActive(!isTokenCostInRange);
            buyDesignCross.SetActive(isTokenCostInRange);
            buyDesignCostLabel.gameObject.SetActive(!isTokenCostInRange);

            // Cost label
            if (buyDesignCostLabel.gameObject.activeSelf)
            {
                buyDesignCostLabel.text = DesignManager.Instance.selectedDesign.cost > 0
                    ? DesignManager.Instance.selectedDesign.cost.ToString()
                    : LanguageManager.Instance.GetTextValue("DesignCostFree");
            }

            // When buying isn't possible, the close button takes the yes button's stored x;
            // otherwise it goes back to its own.
            buyDesignCloseButton.transform.localPosition = new Vector2(
                isTokenCostInRange ? _buyDesignButtonLocalXs.y : _buyDesignButtonLocalXs.x,
                buyDesignCloseButton.transform.localPosition.y);
            buyDesignPanel.SetActive(true);
        }

        /// <summary>
        /// Runs once the purchase is confirmed. Tokens are deducted and the profile label updated
        /// locally before the server request, and the GUID made here goes with the request.
        /// </summary>
        public void PurchaseDesignFromGallery()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionStatusOffline"),
                    LanguageManager.Instance.GetTextValue("PopupContentOfflinePurchase"),
                    LanguageManager.Instance.GetTextValue("ButtonOk"));
                return;
            }

            AnalyticsManager.Instance.LogEvent("SGI:PricePopup:BoughtDesign");
            var aDesign = DesignManager.Instance.selectedDesign;
            SocialManager.Instance.tokens -= aDesign.cost;
            UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();

            var uIDMessage = SocialManager.Instance.GenerateGUID();
            MasterAudio.PlaySoundAndForget("BuyItem");
            // The new-designs badge is turned on only when the world is available to the user.
            if (SocialManager.Instance.worldAvailableForUser)
            {
                HomeMenu.Instance.newDesignsBadge.SetActive(true);
            }

            buyDesignPanel.SetActive(false);
            // The highlight uses the current design image texture for its animation.
            myDesignsHighlightTexture.mainTexture = designImage.mainTexture;
            myDesignsHighlight.SetActive(true);
            // Types below Hero and HeroLook animate toward the My Designs tab, which gets a
            // UIPanel at depth 51 added. All other hero types switch to the hero-only view and
            // play the to-hero animation. HeroLook is bought through HeroEditor; the rest go
            // through SocialManager.
            if (aDesign.designType < EnuDesignType.Hero)
            {
                HomeMenu.Instance.myDesignsTab.gameObject.AddComponent<UIPanel>().depth = 51;
                myDesignsHighlight.GetComponent<Animator>().Play("myDesignFrame_anim");
                SocialManager.Instance.PurchaseDesign(DesignManager.Instance.selectedDesign.globalUID, uIDMessage, false, HandleSocialEvents.Instance.gameObject);
            }
            else if(aDesign.designType == EnuDesignType.HeroLook)
            {
                HomeMenu.Instance.myDesignsTab.gameObject.AddComponent<UIPanel>().depth = 51;
                myDesignsHighlight.GetComponent<Animator>().Play("myDesignFrame_anim");
                HeroEditor.Instance.PurchaseHeroLook(DesignManager.Instance.selectedDesign.globalUID);
            }
            else
            {
                HomeMenu.Instance.ToggleHeroOnly(true);
                myDesignsHighlight.GetComponent<Animator>().Play("myDesignFrameToHero_anim");
                SocialManager.Instance.PurchaseDesign(DesignManager.Instance.selectedDesign.globalUID, uIDMessage, false, HandleSocialEvents.Instance.gameObject);
            }
        }

        public void EditDesignDetails()
        {
            if (DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID)
            {
                PopupManager.Instance.ShowEditDetailsPopup(DesignManager.Instance.selectedDesign);
            }
        }

        /// <summary>
        /// For example, -1 shows only the not-for-sale sprite and hides the price input's label. 0
        /// shows the free object, and 12 shows the label 12. The price input is filled for any cost
        /// of 0 or more.
        /// </summary>
        public void SetSelectedItemCostLabel(int cost)
        {
            if (cost == -1)
            {
                costLabel.gameObject.SetActive(false);
                costFreeObject.SetActive(false);
                costNotForSaleSprite.gameObject.SetActive(true);
                setPriceNotForSale.SetActive(true);
                setPriceInput.label.gameObject.SetActive(false);
            }
            else
            {
                costNotForSaleSprite.gameObject.SetActive(false);
                costFreeObject.SetActive(cost == 0);
                costLabel.gameObject.SetActive(cost > 0);
                costLabel.text = cost.ToString();
                setPriceNotForSale.SetActive(false);
                setPriceInput.label.gameObject.SetActive(true);
                setPriceInput.value = cost.ToString();
            }
        }

        public void ResetPurchaseState()
        {
            yesNoPanel.SetActive(false);
            editQuestionActive = false;
            purchaseQuestionActive = false;
            waitingToEditPurchasedParentUID = string.Empty;
        }

        /// <summary>
        /// Decides what the curator says, in this order: free, teacher, not for sale, affordable,
        /// too expensive. Because the teacher check comes before the -1 check, a teacher gets the
        /// free-for-teachers question even on a not-for-sale design. Only the free, teacher and
        /// affordable cases open the yes/no panel.
        /// </summary>
        public void PurchaseDesignButtonPressed()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                var languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17"),
                    languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"));
            }

            if (DesignManager.Instance.selectedDesign.cost == 0)
            {
                DesignManager.Instance.curatorSpeechBubble.SaySomething("FreeDesign");
                yesNoPanel.SetActive(true);
                purchaseQuestionActive = true;
            }
            else if (SocialManager.Instance.isTeacher)
            {
                DesignManager.Instance.curatorSpeechBubble.SaySomething("FreeForTeachers");
                yesNoPanel.SetActive(true);
                purchaseQuestionActive = true;
            }

            else if (DesignManager.Instance.selectedDesign.cost == -1)
            {
                DesignManager.Instance.curatorSpeechBubble.SaySomething("NotForSale");
            }
            else if (SocialManager.Instance.tokens >= DesignManager.Instance.selectedDesign.cost)
            {
                DesignManager.Instance.curatorSpeechBubble.SaySomething("PurchaseQuestion");
                yesNoPanel.SetActive(true);
                purchaseQuestionActive = true;
            }
            else
            {
                DesignManager.Instance.curatorSpeechBubble.SaySomething("NotEnoughTokens");
            }
        }

        /// <summary>
        /// The challenge id becomes a search code; for example, linkedId 42 gives _challenge42. It
        /// is submitted with the linked title as display text.
        /// </summary>
        public void ChallengeTitlePressed()
        {
            AnalyticsManager.Instance.LogEvent("SGI:Button:ChallengeTitle");
            var badgeId = DesignManager.Instance.selectedDesign.linkedId;
            var searchCode = "_challenge" + badgeId;
            DesignManager.Instance.HideSelectedGalleryItem(
                ReferenceManagerStart.Instance.challengeGallerySection.activeSelf, false);

            // If going back to an all-search page, change tabs
            if (!ReferenceManagerStart.Instance.isoGalleryScene.activeSelf &&
                !ReferenceManagerStart.Instance.challengeGallerySection.activeSelf)
            {
                // Only when neither the iso gallery nor the challenge section is showing does the
                // view switch to the regular gallery first.
                SwitchToRegularGallery();
            }

            GallerySearch.Instance.OnSubmit(searchCode, DesignManager.Instance.selectedDesign.linkedTitle);
        }

        /// <summary>
        /// Works like ChallengeTitlePressed but with a _cid prefix; for example, linkedId 7 gives
        /// _cid7. The challenge header label gets the linked title and the header sprite becomes
        /// MAK_Big Tropy.
        /// </summary>
        public void CompetitionTitlePressed()
        {
            AnalyticsManager.Instance.LogEvent("SGI:Button:CompetitionTitle");
            var searchCode = "_cid" + DesignManager.Instance.selectedDesign.linkedId.ToString();
            DesignManager.Instance.HideSelectedGalleryItem(false);
            ReferenceManagerStart.Instance.challengeGalleryLabel.text = DesignManager.Instance.selectedDesign.linkedTitle;
            ReferenceManagerStart.Instance.challengeSprite.spriteName = "MAK_Big Tropy";
            if (!ReferenceManagerStart.Instance.isoGalleryScene.activeSelf)
            {
                SwitchToRegularGallery();
            }
            GallerySearch.Instance.OnSubmit(searchCode, DesignManager.Instance.selectedDesign.linkedTitle);
        }

        /// <summary>
        /// Leaves My Designs or the competition zone for the regular gallery and resets the module
        /// to Shaper. From any other view it does nothing.
        /// </summary>
        void SwitchToRegularGallery()
        {
            if (ReferenceManagerStart.Instance.isoMyDesigns.activeSelf)
            {
                DesignManager.Instance.currentModule = EnuDesignType.Shaper;
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                DesignManager.Instance.currentGallery = DesignManager.Instance.buttonGallery;
                if (ReferenceManagerSplash.Instance.editorHero != null)
                {
                    ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
                }
                EventManager.EnableHomeScreenCameras(true, false, false, false);
            }
            else if (ReferenceManagerStart.Instance.zoneIsoPanel.activeSelf)
            {
                Competition.Instance.DisplayCompetitionZone(false, false, true, false);
                DesignManager.Instance.currentModule = EnuDesignType.Shaper;
                EventManager.EnableHomeScreenCameras(true, false, false, false);
            }
        }

        /// <summary>
        /// Only the edit question is handled here. It looks for an owned design whose parentUID
        /// equals the selected design's UID and opens that copy in the editor. If none is found
        /// yet, the UID stays in waitingToEditPurchasedParentUID and a loading indicator replaces
        /// the panel.
        /// </summary>
        public void YesButtonPressed()
        {
            if (editQuestionActive)
            {
                waitingToEditPurchasedParentUID = DesignManager.Instance.selectedDesign.globalUID;
                foreach (var otherDesign in DesignManager.Instance.ownedDesigns.Values)
                {
                    if (otherDesign.parentUID != string.Empty &&
                        otherDesign.parentUID == waitingToEditPurchasedParentUID)
                    {
                        DesignManager.Instance.selectedDesign = otherDesign;
                        Competition.Instance.editingEntryViaArena = false;
                        DesignManager.Instance.StartGoToEditor("Edit", editButton, false);
                        waitingToEditPurchasedParentUID = string.Empty;
                        editQuestionActive = false;
                        break;
                    }
                }

                if (waitingToEditPurchasedParentUID != string.Empty)
                {
                    yesNoPanel.SetActive(false);
                    DesignManager.Instance.ShowLoadingIndicator();
                }

                editQuestionActive = false;
            }
        }

        /// <summary>
        /// Clears both question flags after hiding the panel and the curator bubble.
        /// </summary>
        public void NoButtonPressed()
        {
            CancelYesNo();
            purchaseQuestionActive = false;
            editQuestionActive = false;
        }

        public void CancelYesNo()
        {
            yesNoPanel.SetActive(false);
            DesignManager.Instance.curatorSpeechBubble.Hide();
        }

        // Message Handling
        public void HandleReplies(Dictionary<string, object> aData)
        {
            // Only competition-status replies are handled. The (int) unboxing throws unless result
            // was stored as an int. The ribbon is only ever turned on here, and only for the
            // design that is still selected.
            if ((string)aData["request_type"] == "GetDesignCompetitionStatus")
            {
                if ((int)aData["result"] == 1 && aData.ContainsKey("status"))
                {
                    if (DesignManager.Instance.selectedDesign != null &&
                        DesignManager.Instance.selectedDesign.globalUID == (string)aData["design_id"] &&
                        (string)aData["status"] == "winner" && winnerRibbon != null)
                    {
                        winnerRibbon.gameObject.SetActive(true);
                    }
                }
                else
                {
                    Debug.LogError("Couldn't get competition status of a design. Might not exist.");
                }
            }
        }

        /// <summary>
        /// Captured in Awake. _descriptionAlignmentChanged records that an Arabic description
        /// switched the label to right alignment, so the original alignment can be restored later.
        /// </summary>
        NGUIText.Alignment _originalDescriptionAlignment;
        bool _descriptionAlignmentChanged;

        /// <summary>
        /// Fills in the title, author lines, others button, author picture, creation date, linked
        /// titles and, for own designs, the description. The defaults untitled and by are used when
        /// no language manager exists.
        /// </summary>
        void RefreshLocalizableTexts(DesignInfo selectedDesign)
        {
            var languageManager = LanguageManager.Instance;
            var myPanel8 = "untitled";
            var myPanel1 = "by";
            if (languageManager)
            {
                languageManager.GetTextValue("DetailsPanel6");
                myPanel1 = languageManager.GetTextValue("DetailsPanel1");
                languageManager.GetTextValue("DetailsPanel33");
                myPanel8 = languageManager.GetTextValue("DetailsPanel31");
                languageManager.GetTextValue("DetailsPanel4");
                languageManager.GetTextValue("ShapeExplorerEmptyDescription");
            }

            // A title that is empty after trimming shows the untitled text; Arabic titles are
            // fixed for display.
            var trimmedTitle = selectedDesign.title.Trim();
            if (trimmedTitle == string.Empty)
            {
                trimmedTitle = myPanel8;
            }
            else if (ArabicFixer.HasArabicCharacters(trimmedTitle))
            {
                trimmedTitle = ArabicFixer.Fix(trimmedTitle, true);
            }
            titleLabel.text = trimmedTitle;
            // A LabelScroller on the title, when present, is notified of the new text.
            var scroller = titleLabel.GetComponent<LabelScroller>();
            if (scroller)
            {
                scroller.OnLabelTextChanged();
            }

            // Position the associated panel labels
            var associatedPanelXOffset = Mathf.Min(titleLabel.GetSides(titleLayoutParent)[2].x + associatedPanelGap,
                maxAssociatedPanelRight);
            // x is the title's right edge (GetSides index 2) plus the gap, capped. For example,
            // right edge 300, gap 20 and cap 350 give 320; a right edge of 340 would give 360,
            // which is capped to 350.
            associatedPanel.transform.localPosition = new Vector2(associatedPanelXOffset,
                associatedPanel.transform.localPosition.y);
            var authorString = "";
            // The base line names the design's own author when there is no base parent, when the
            // base parent is the author, or when the design is linked with challengeType 0.
            // Otherwise it names the base-parent author. Each case uses its own colour tag.
            if (selectedDesign.baseParentAuthorID == 0 || selectedDesign.baseParentAuthorID == selectedDesign.authorID || (selectedDesign.linkedId != -1 && selectedDesign.challengeType == 0))
            {
                authorString += "[c][F27B7D]" + selectedDesign.authorName + "[-][/c]";
            }
            else
            {
                authorString = "[c][9E58A2]" + selectedDesign.baseParentAuthorName + "[-][/c]";
            }

            // For Arabic, the name and the word are swapped, and the connector comes after the
            // immediate author's name.
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                baseAuthorLabel.text = $"{authorString} {myPanel1}";
                immediateAuthorLabel.text = "[c][F27B7D]" + selectedDesign.authorName + "[-][/c] و ";
            }
            else
            {
                baseAuthorLabel.text = $"{myPanel1} {authorString}";
                immediateAuthorLabel.text = "and [c][F27B7D]" + selectedDesign.authorName + "[-][/c]";
            }

            // The same others-button rule as in UpdateInfo, including the import-data check below.
            othersButton.SetActive(selectedDesign.baseParentAuthorID != 0 && selectedDesign.baseParentAuthorID != SocialManager.Instance.m_nUserID && (selectedDesign.parentUID != selectedDesign.baseParentUID && (selectedDesign.linkedId == -1 || selectedDesign.challengeType != 0)));
            if (!othersButton.activeSelf && (selectedDesign.designImportData != null && selectedDesign.designImportData.Count > 0))
            {
                foreach (var importData in selectedDesign.designImportData)
                {
                    if (importData.userId != SocialManager.Instance.m_nUserID && importData.userId != selectedDesign.baseParentAuthorID)
                    {
                        othersButton.SetActive(true);
                        break;
                    }
                }
            }

            // Texture
            if (selectedDesign.authorID == SocialManager.Instance.m_nUserID)
            {
                // If is mine
                authorPictureLoadingIndicator.SetActive(false);
                // The current user's own designs reuse the profile hero texture.
                authorPicture.mainTexture = UserSettings.Instance.heroTexture.mainTexture;
            }
            else if (selectedDesign.authorPictureUrl == null || selectedDesign.authorPictureUrl == "" ||
                     selectedDesign.authorPictureUrl.Contains("atlas") ||
                     selectedDesign.authorPictureUrl.Length <= 40)
            {
                //# Is a default picture
                authorPictureLoadingIndicator.SetActive(false);
                // Empty URLs, URLs containing atlas, and URLs of 40 characters or fewer all get
                // the bundled default picture.
                authorPicture.mainTexture = Resources.Load("default_hero_pics/full") as Texture2D;
            }
            else
            {
                //# Other person
                var uid = SocialManager.Instance.GetUIDFromURL(selectedDesign.authorPictureUrl);
                // Cleared first so that FindUserPicture's first check, which returns
                // authorPicture's current texture, can't return the previous author's picture.
                authorPicture.mainTexture = null;
                // A UID taken from the URL lets FindUserPicture look for a cached image among
                // comments or on disk.
                if (uid != null)
                {
                    authorPicture.mainTexture = FindUserPicture((int)selectedDesign.authorID, uid);
                }

                // Downloads only when online and nothing cached was found. Otherwise the loading
                // indicator is hidden, which leaves the picture empty when offline with no cache.
                if (SocialManager.Instance.m_bIsConnectedToInternet && authorPicture.mainTexture == null)
                {
                    SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(
                    selectedDesign.authorPictureUrl, authorPicture));
                }
                else
                {
                    authorPictureLoadingIndicator.SetActive(false);
                }
            }

            creationDateLabel.text = DesignManager.Instance.GetRelativeTimespan(selectedDesign.creationDate);
            // parent labels
            if (selectedDesign.parentUID != "" && selectedDesign.linkedStatus == string.Empty)
            {
            }
            else if (selectedDesign.linkedId > 0 && selectedDesign.challengeType == -1)
            {
                competitionTitle.text = selectedDesign.linkedTitle;
            }
            else if (selectedDesign.linkedId > 0 && selectedDesign.challengeType >= 0)
            {
                // Competition titles are shown as they are, but challenge titles are fixed when
                // they contain Arabic.
                var linkedTitle = selectedDesign.linkedTitle;
                if (ArabicFixer.HasArabicCharacters(linkedTitle))
                {
                    linkedTitle = ArabicFixer.Fix(linkedTitle, true);
                }
                challengeTitle.text = linkedTitle;
            }

            // Only the owner's description is written here. It is right-aligned when Arabic, and a
            // later description without Arabic gets the original alignment back.
            if (selectedDesign.authorID == SocialManager.Instance.m_nUserID)
            {
                var selecteddesignDescription = selectedDesign.description;
                if (ArabicFixer.HasArabicCharacters(selecteddesignDescription))
                {
                    selecteddesignDescription = ArabicFixer.Fix(selecteddesignDescription, true);
                    descriptionLabel.alignment = NGUIText.Alignment.Right;
                    _descriptionAlignmentChanged = true;
                }
                else if (_descriptionAlignmentChanged)
                {
                    descriptionLabel.alignment = _originalDescriptionAlignment;
                    _descriptionAlignmentChanged = false;
                }
                descriptionLabel.text = selecteddesignDescription;
            }
        }

        /// <summary>
        /// Searches three sources in order: the author picture already on screen if it belongs to
        /// userId, any loaded comment by that user that has a picture, then a .png or .jpg named
        /// heroUid under MakerAssets.PATH_DESIGNS. An empty heroUid skips the disk lookup. Null is
        /// returned when nothing is found.
        /// </summary>
        public Texture2D FindUserPicture(int userId, string heroUid = "")
        {
            if (DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.authorID == userId &&
                authorPicture.mainTexture != null)
            {
                return authorPicture.mainTexture as Texture2D;
            }
            if (commentList != null)
            {
                foreach (var ownComment in commentList.commentList)
                {
                    if (ownComment.commentData.userId == userId && ownComment.userPicture.mainTexture != null)
                    {
                        return ownComment.userPicture.mainTexture as Texture2D;
                    }
                }
            }

            if (heroUid != string.Empty)
            {
                var path = MakerAssets.PATH_DESIGNS + heroUid + ".png";
                var snapshotFile = new FileInfo(path);
                if (!snapshotFile.Exists)
                    snapshotFile = new FileInfo(path.Replace(".png", ".jpg"));

                if (snapshotFile.Exists)
                {
                    // LoadImage resizes the texture to match the decoded image, so the starting
                    // 4x4 size doesn't limit it.
                    var sharePicture = new Texture2D(4, 4);
                    var stream = snapshotFile.OpenRead();
                    var buffer = new byte[snapshotFile.Length];
                    stream.Read(buffer, 0, (int)(snapshotFile.Length));
                    stream.Close();
                    sharePicture.LoadImage(buffer);
                    return sharePicture;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the indicator and drops the reference, so later checks see none.
        /// </summary>
        public void HideLoadingIndicator()
        {
            if (loadingIndicator)
            {
                loadingIndicator.DeleteMe();
                loadingIndicator = null;
            }
        }

        public void HideFullScreenLoadingIndicator()
        {
            if (fullScreenLoadingIndicator)
            {
                fullScreenLoadingIndicator.DeleteMe();
                fullScreenLoadingIndicator = null;
            }
        }

        /// <summary>
        /// Creates at most one full-screen indicator, and none while the camera fader is loading.
        /// The size keeps the height at 768 and scales the width by the screen's aspect ratio using
        /// integer arithmetic; for example, 1920x1080 gives 1920*768/1080 = 1365.
        /// </summary>
        public void ShowFullScreenLoadingIndicator()
        {
            if (!fullScreenLoadingIndicator)
            {
                if (!CameraFader.Instance.LoadingNow)
                {
                    fullScreenLoadingIndicator = PopupManager
                        .CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject, true)
                        .GetComponent<LoadingIndicator>();
                    fullScreenLoadingIndicator.SetSize(new Vector3(Screen.width * 768 / Screen.height, 768, 1));
                }
            }
        }

        /// <summary>
        /// bIsSet means a snapshot or thumbnail exists. Owned and default designs try the local
        /// full-resolution snapshot first, and a snapshot still missing is downloaded when a URL
        /// exists; meanwhile the thumbnail is shown. Without bIsSet the image is cleared, and a
        /// download starts when online.
        /// </summary>
        public void RefreshDesignImage(bool bIsSet)
        {
            var selectedDesign = DesignManager.Instance.selectedDesign;
            if (selectedDesign != null && bIsSet)
            {
                tapMe.SetActive(false);

                HideLoadingIndicator();

                if (selectedDesign.snapshotTexture == null)
                {
                    if (selectedDesign.authorID == 0 || selectedDesign.authorID == SocialManager.Instance.m_nUserID ||
                        selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID ||
                        DesignInfo.ListContains(MakerAssets.Instance.defaultDesigns, selectedDesign))
                    {
                        selectedDesign.GetFullResSnapshot();
                    }

                    if (selectedDesign.snapshotTexture == null && selectedDesign.snapshotUrl != "")
                    {
                        DesignManager.Instance.StartCoroutine(SocialManager.Instance.GetCoverPicture(selectedDesign, false,
                            true, gameObject));
                    }
                }

                var designphoto = selectedDesign.snapshotTexture != null
                    ? selectedDesign.snapshotTexture
                    : selectedDesign.GetThumbnailSnapshot();
                // width and height become the widget-to-texture ratios. A ratio above 1 means the
                // texture is smaller than the widget on that axis.
                var width = 1f;
                var height = 1f;
                if (designImage != null && designphoto != null)
                {
                    width = (float)designImage.width / designphoto.width;
                    height = (float)designImage.height / designphoto.height;
                }

                // The larger ratio is set to 1, the other is divided by it, and the UV rect is
                // centred. For example, a 400x300 widget and a 200x300 photo give 2 and 1, so
                // height becomes 0.5 and the rect is (0, 0.25, 1, 0.5), the middle half of the
                // photo's height. When both ratios are at most 1 they are used unchanged.
                if (width > 1f || height > 1f)
                {
                    if (width > height)
                    {
                        height = height / width;
                        width = 1f;
                    }
                    else
                    {
                        width = width / height;
                        height = 1f;
                    }
                }

                designImage.mainTexture = designphoto;
                designImage.name = "GalleryItem DesignImage " + selectedDesign.title + ":" + selectedDesign.globalUID;
                if (designImage.mainTexture != null)
                    designImage.name += " w: " + designImage.mainTexture.width + " h: " +
                                        designImage.mainTexture.height;
                designImage.uvRect = new Rect(0.5f * (1f - width), 0.5f * (1f - height), width, height);
            }
            else
            {
                designImage.mainTexture = null;
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetCoverPicture(selectedDesign, false,
                        true, gameObject));
                }
            }
        }

        /// <summary>
        /// Applies the same centred UV fit as RefreshDesignImage to a photo, preferring the
        /// high-resolution texture. The widget is disabled when there is nothing to show.
        /// </summary>
        public void RefreshPhotoImage(PhotoInfo info)
        {
            var selectedDesign = DesignManager.Instance.selectedDesign;
            if (selectedDesign != null && info != null && (info.photoHiRes != null || info.photoThumbnail != null))
            {
                designImage.mainTexture = info.photoHiRes != null ? info.photoHiRes : info.photoThumbnail;
                designImage.name = "GalleryItem DesignImage " + selectedDesign.title + ":" +
                                   selectedDesign.globalUID;
                if (designImage.mainTexture != null)
                    designImage.name += " w: " + designImage.mainTexture.width + " h: " +
                                        designImage.mainTexture.height;

                var width = (float)designImage.width / designImage.mainTexture.width;
                var height = (float)designImage.height / designImage.mainTexture.height;
                if (width > 1f || height > 1f)
                {
                    if (width > height)
                    {
                        height = height / width;
                        width = 1f;
                    }
                    else
                    {
                        width = width / height;
                        height = 1f;
                    }
                }

                designImage.uvRect = new Rect(0.5f * (1f - width), 0.5f * (1f - height), width, height);
            }
            else
            {
                designImage.mainTexture = null;
            }

            designImage.enabled = designImage.mainTexture != null;
        }

        /// <summary>
        /// Updates the like button's sound, enabled state, selection, count and sprite from the
        /// selected design. While a like request is running the button is disabled and nothing else
        /// changes. showHeartParticle spawns the heart effect as a child of the like sprite, on the
        /// sprite's layer.
        /// </summary>
        public void RefreshSelectableButtons(bool showHeartParticle = false)
        {
            var selectedDesign = DesignManager.Instance.selectedDesign;
            if (selectedDesign == null)
            {
                return;
            }

            var languageManager = LanguageManager.Instance;

            var buttonLabel = selectedDesign.isLikedByMe ? languageManager ? languageManager.GetTextValue("DetailsPanel12") : "Liked" : languageManager ? languageManager.GetTextValue("DetailsPanel11") : "Like";
            buttonLabel = buttonLabel.ToUpper();

            var buttonToolTip = selectedDesign.isLikedByMe ? languageManager ? languageManager.GetTextValue("DetailsPanel10") : "I Like This" : languageManager ? languageManager.GetTextValue("DetailsPanel9") : "Like This";
            buttonToolTip = buttonToolTip.ToUpper();

            switch (selectedDesign.isShared)
            {
                case false:
                    languageManager.GetTextValue("ButtonLabelHidden");
                    break;
                default:
                    languageManager.GetTextValue("ButtonLabelShowing");
                    break;
            }

            // The press sound matches the action about to happen: the unlike sound when the design
            // is already liked.
            if (selectedDesign.isLikedByMe)
            {
                likeButtonClicker.mouseDownSound = "HeartDownUnlike";
            }
            else
            {
                likeButtonClicker.mouseDownSound = "HeartDownLike";
            }

            var isAuthorValidCheck = selectedDesign.authorID == 0 || selectedDesign.authorID == SocialManager.Instance.m_nUserID ||
                                     selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID;
            if (selectedDesign.isLikedRequestRunning)
            {
                likeButton.isEnabled = false;
                if (likeButton)
                {
                    likeButton.isEnabled = false;
                }
            }
            else
            {
                likeButton.isEnabled = true;
                if (likeButton)
                {
                    likeButton.isEnabled = true;
                    likeButton.ChangeSelection(selectedDesign.isLikedByMe);
                }
                likesLabel.text = UserSettings.Instance.NumberToShortString(selectedDesign.likes);
                likeButtonSprite.spriteName = selectedDesign.isLikedByMe
                    ? "MAK_Gallery_Like - Solid"
                    : "MAK_Gallery_Like - Outline";
                if (showHeartParticle)
                {
                    _heartParticle = NGUITools.AddChild(likeButtonSprite.gameObject, DesignManager.Instance.heartParticlePrefab);
                    DesignManager.Instance.SetLayerRecursively(_heartParticle, likeButtonSprite.gameObject.layer);
                }
            }
        }

        /// <summary>
        /// Handles a submitted title. The displayed value is compared with the stored title, but
        /// the value stored is the SL_NGUIInput's text as typed, trimmed, with carriage returns,
        /// newlines and tabs removed.
        /// </summary>
        public void OnTitleTextboxSubmit()
        {
            var selectedDesign = DesignManager.Instance.selectedDesign;
            var submittedText = UIInput.current.gameObject.GetComponent<SL_NGUIInput>().textBeforeFixes;
            if (UIInput.current.value.Trim() != selectedDesign.title)
            {
                submittedText = submittedText.Trim();
                submittedText = submittedText.Replace("\r", "").Replace("\n", "").Replace("\t", "");
                selectedDesign.title = submittedText;
                selectedDesign.modificationDate = DateTime.Now;
                AnalyticsManager.Instance.LogEvent("SGI:Design:TitleChanged");
                // The animation length in seconds is converted to frames at 30 per second; for
                // example, 2.5 s gives 75.
                var lengthInFrames = Mathf.RoundToInt(selectedDesign.GetAnimationLength() * 30f);
                HandleSocialEvents.Instance.SaveChanges(selectedDesign, false, lengthInFrames);
                // The matching mesh data, if there is any, is renamed and its metadata saved with
                // a new modification date.
                var meshData = MeshManager.Instance.GetMeshDataWithDesignUid(selectedDesign.globalUID);
                if (meshData != null)
                {
                    meshData.meshName = submittedText;
                    meshData.modificationDate = DateTime.Now;
                    meshData.SaveMetadata();
                }
            }

            // The title label shows the Arabic-fixed text only when the title contains Arabic. The
            // gallery tile below also gets the fixed text when the UI language is Arabic.
            titleLabel.text = ArabicFixer.HasArabicCharacters(submittedText) ? ArabicFixer.Fix(submittedText, true) : submittedText;

            if (ArabicFixer.IsCurrentLanguageArabic || ArabicFixer.HasArabicCharacters(submittedText))
            {
                submittedText = ArabicFixer.Fix(submittedText, true);
            }

            // Save the language code
            DesignManager.Instance.selectedDesign.languageCode =
                LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

            // Change the gallery item too
            foreach (Transform trans in DesignManager.Instance.wrapContent.transform)
            {
                // Only the first tile whose design has the same global UID is updated.
                var galleryItemScript = trans.GetComponent<BrowserItemClick>();
                if (galleryItemScript != null && galleryItemScript.designInfo != null &&
                    DesignManager.Instance.selectedDesign != null &&
                    galleryItemScript.designInfo.globalUID == DesignManager.Instance.selectedDesign.globalUID)
                {
                    galleryItemScript.labelTitle.text = submittedText;
                    break;
                }
            }
        }

        /// <summary>
        /// Frees the selected design's textures only on low-memory devices or in a low-memory
        /// state; on other devices nothing happens.
        /// </summary>
        public void OnSelectionLost(bool forced = false)
        {
            // If we're gonna be running on a low memory device make the dispose of the snapshot texture mandatory.
            if (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState())
            {
                if (DesignManager.Instance.selectedDesign != null)
                {
                    DesignManager.Instance.selectedDesign.DestroyTextures(true);
                }
            }
        }

        public void IsInPrintQueueButtonPressed()
        {
            PopupGenerator.QueuePopup("PrintCheckSlotLockedPopup", string.Empty, string.Empty);
        }

        /// <summary>
        /// Opens the selected design under the current load reason. Sketches go to the advance
        /// module, owned designs go to the editor as Customise, Resume or Edit, other users'
        /// customisable designs go to Customise, and anything else shows a popup. Offline, a design
        /// without loaded data stops at a popup.
        /// </summary>
        public void OpenDesign()
        {
            var designInfo = DesignManager.Instance.selectedDesign;
            // Hero designs never open from here. HeroLook opens only outside the Hero gallery; a sketch opens in the advance module.
            if (designInfo.designType >= EnuDesignType.Hero && designInfo.designType != EnuDesignType.Sketch &&
                (designInfo.designType != EnuDesignType.HeroLook ||
                 DesignManager.Instance.galleryType == DesignManager.GalleryType.Hero))
                return;

            // When the editor is already open, a Hero design in it opens the buy panel and any
            // other design leaves the editor first. In both cases the method carries on.
            if (ShapeManager.Instance.isEditorEnabled)
            {
                if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
                {
                    OpenBuyDesignPanel();
                }
                else
                {
                    DesignManager.Instance.LeaveEditor(false);
                }
            }

            DesignManager.Instance.selectedDesign = designInfo;
            // Designs opened from the Competition module are flagged as competition entries.
            Competition.Instance.browsingCompetitionEntries =
                DesignManager.Instance.currentModule == EnuDesignType.Competition;
            DesignManager.Instance.designFromGallery = true;
            if (designInfo.designType == EnuDesignType.Hero || designInfo.designType == EnuDesignType.HeroLook)
                DesignManager.Instance.currentModule = EnuDesignType.Hero;

            if (designInfo != null)
            {
                if (!SocialManager.Instance.m_bIsConnectedToInternet && !designInfo.isDataLoaded)
                {
                    PopupManager.Instance.ShowInfoPopup("No connection",
                        "You'll need to go online if you want to edit this design.", "OK");
                    return;
                }

                var isDesignOwner = designInfo.authorID == 0 || designInfo.authorID == SocialManager.Instance.m_nUserID ||
                                    designInfo.authorID == SocialManager.Instance.m_nDefaultUserID;

                if (designInfo.designType == EnuDesignType.Sketch)
                {
                    var sketchModularEntryConfig = new AdvanceModuleConfig()
                    {
                        isEnable = true,
                        entryType = Sketch.Core.SketchModularEntryType.FromExistingDesign,
                        targetDesign = designInfo
                    };

                    var moduleConfigs = new SubModuleConfigs("AdvanceModuleLoader", sketchModularEntryConfig);
                    ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(moduleConfigs));
                }
                else if (isDesignOwner)
                {
                    // Hide the Master panel if we're not gonna be using it.
                    UserSettings.Instance.HideMasterPanel(true, false);
                    // These challengeType values choose the game to edit in: 10, 14 and 19 use the
                    // editor game, and 17 uses the planet maker. Other values leave the current
                    // game unchanged.
                    if (designInfo.challengeType == 10 || designInfo.challengeType == 14|| designInfo.challengeType == 19)
                    {
                        GameMaker.Instance.SetGame(GameMaker.Instance.games[(int)GameMaker.EnuGameSanctuary.Editor], GameState.Editing);
                    }
                    else if(designInfo.challengeType == 17)
                    {
                        GameMaker.Instance.SetGame(PlanetManager.Instance.planetMaker, GameState.Editing);
                    }

                    Competition.Instance.editingEntryViaArena = false;
                    // Locked designs and marked challenges open as Customise. Otherwise the last
                    // edited design opens as Resume and any other design as Edit.
                    if (designInfo.locked || ChallengeManager.Instance.IsMarkedChallenge(designInfo))
                    {
                        DesignManager.Instance.StartGoToEditor("Customise", customiseButtonSmall, false);
                    }
                    else
                    {
                        if (ShapeManager.Instance.lastEditedDesignId == designInfo.globalUID)
                        {
                            DesignManager.Instance.StartGoToEditor("Resume", editButton, false);
                        }
                        else
                        {
                            DesignManager.Instance.StartGoToEditor("Edit", editButton, false);
                        }
                    }
                }
                else if (designInfo.isCustomisable)
                {
                    // Home cameras and any open shape or voxel panel are turned off before
                    // customising another user's design.
                    EventManager.EnableHomeScreenCameras(false, false);
                    if (ReferenceManagerStart.Instance.shapePanelManager.gameObject.activeSelf)
                        ReferenceManagerStart.Instance.shapePanelManager.gameObject.SetActive(false);
                    if (ReferenceManagerStart.Instance.voxelPanelManager.gameObject.activeSelf)
                        ReferenceManagerStart.Instance.voxelPanelManager.gameObject.SetActive(false);
                    DesignManager.Instance.StartGoToEditor("Customise", customiseButtonSmall, false);
                }
                else
                {
                    var languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle58"),
                        languageManager.GetTextValue("PopupContent78"),
                        languageManager.GetTextValue("ButtonOk"));
                }
            }
        }

        public void DeleteButtonPressed()
        {
            DesignManager.Instance.DeleteDesignByUserRequest();
        }

        public void SaveSTLButtonPressed()
        {
            AnalyticsManager.Instance.LogEvent("SGI:Button:STL");
            EventManager.ShowExportPopup();
        }

        // Replay
        public void OnReplay()
        {
            // OnReplay and OnAdminReplay differ only in the adminMode they set before StartReplay.
            ReplayManager.Instance.adminMode = false;
            StartReplay();
        }

        public void OnAdminReplay()
        {
            ReplayManager.Instance.adminMode = true;
            StartReplay();
        }

        public void OnEditProTraining()
        {
            ReplayManager.Instance.adminMode = true;
            OnLearn();
        }

        /// <summary>
        /// Marks the design as coming from the gallery with the showReplay reason, prepares the
        /// replay for its UID, and opens the editor in Create mode for the design's type.
        /// </summary>
        void StartReplay()
        {
            var design = DesignManager.Instance.selectedDesign;

            DesignManager.Instance.designFromGallery = true;
            DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.showReplay;
            ReplayManager.Instance.SetupReplay(design.globalUID);

            DesignManager.Instance.StartGoToEditor("Create", null, false, design.designType);

            AnalyticsManager.Instance.LogEvent("SGI:Button:Replay");
        }

        /// <summary>
        /// Works like StartReplay but uses the matchReplay reason. A design whose undo list holds
        /// any spline action opens in Customise mode; any other opens in Create.
        /// </summary>
        public void OnLearn()
        {
            var design = DesignManager.Instance.selectedDesign;

            DesignManager.Instance.designFromGallery = true;
            DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.matchReplay;
            ReplayManager.Instance.SetupReplay(design.globalUID);

            var hasSplineBeenEdited = design.undoList.Exists(x => x.actionType == DataModel.UndoRedoType.Spline);
            if (hasSplineBeenEdited)
            {
                DesignManager.Instance.StartGoToEditor("Customise", null, false, design.designType);
            }
            else
            {
                DesignManager.Instance.StartGoToEditor("Create", null, false, design.designType);

            }
            AnalyticsManager.Instance.LogEvent("SGI:Button:Learn");
        }

        /// <summary>
        /// Places the attribution panel over attributionPoint. Its world position goes to screen
        /// space through the home page camera and back to world space through the popups camera,
        /// and then the panel is shown for the selected design.
        /// </summary>
        public void ShowAttribution()
        {
            var thisDesignInfo = DesignManager.Instance.selectedDesign;

            var buttonPosInScreenSpace = ReferenceManagerStart.Instance.homePageCamera.WorldToScreenPoint(attributionPoint.position);
            var buttonPosInWorldSpacePopupsCamera = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(buttonPosInScreenSpace);
            DesignManager.Instance.galleryAttributionPanel.transform.position = buttonPosInWorldSpacePopupsCamera;
            DesignManager.Instance.galleryAttributionPanel.Show(thisDesignInfo);
        }

        /// <summary>
        /// Opens the base-parent author's designs when there is a base parent and the design isn't
        /// linked with challengeType 0; otherwise opens the design's own author's designs.
        /// </summary>
        void OnBaseAuthorLabelClicked(GameObject go)
        {
            var thisDesignInfo = DesignManager.Instance.selectedDesign;
            if (thisDesignInfo != null)
            {
                if(thisDesignInfo.baseParentAuthorID != 0 && (thisDesignInfo.linkedId == -1 || thisDesignInfo.challengeType != 0))
                    ShowDesignsByAuthor((int)thisDesignInfo.baseParentAuthorID, thisDesignInfo.baseParentAuthorName);
                else
                {
                    ShowDesignsByAuthor((int)thisDesignInfo.authorID, thisDesignInfo.authorName);
                }
            }
        }

        void OnImmediateAuthorLabelClicked(GameObject go)
        {
            var thisDesignInfo = DesignManager.Instance.selectedDesign;
            if (thisDesignInfo != null)
            {
                ShowDesignsByAuthor((int)thisDesignInfo.authorID, thisDesignInfo.authorName);
            }
        }

        /// <summary>
        /// Works only when online. The current or default user goes to My Designs. Any other author
        /// gets a Regular gallery search by user id, with the name shown in the search field. If
        /// the shape editor was enabled when the tab was switched, a DesignManager coroutine runs
        /// the search instead and this method returns.
        /// </summary>
        public void ShowDesignsByAuthor(int authorUID, string authorName)
        {
            if (SocialManager.IsConnectedToInternet)
            {
                if (authorUID == SocialManager.Instance.m_nDefaultUserID || authorUID == SocialManager.Instance.m_nUserID)
                {
                    if (DesignManager.Instance.currentGallery != DesignManager.Instance.buttonMyDesigns)
                        DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true);

                    DesignManager.Instance.HideSelectedGalleryItem(true);
                }
                else
                {
                    if (DesignManager.Instance.galleryType != DesignManager.GalleryType.Regular)
                    {
                        DesignManager.Instance.SetGalleryType(DesignManager.GalleryType.Regular);
                        DesignManager.Instance.currentModule = EnuDesignType.Normal;
                    }

                    if (!HomeMenu.Instance.galleryTab.isSelected)
                    {
                        HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                        var shapeIsActive = ShapeManager.Instance.isEditorEnabled;
                        HomeMenu.Instance.GalleryTabSelected();
                        if (shapeIsActive)
                        {
                            // Normally this switch would go off on NEXT FRAME, but we need to use this variable, so we're invoking directly here.
                            DesignManager.Instance.StartCoroutine(DesignManager.Instance._SearchUserInGalleryWhenReady((int)authorUID, authorName));
                            return;
                        }
                    }

                    GalleryTabBrowser.AllowUsernameSearch();
                    DesignManager.Instance.HideSelectedGalleryItem();
                    if (UserSettings.Instance.profileMasterPanel.activeSelf)
                    {
                        //fixed the edge case where user's profile is opened in a friends design and then another design in their list is selected
                        UserSettings.Instance.HideMasterPanel(false, false);
                    }

                    if (authorName == "")
                    {
                        // An empty name falls back to a localized text with its first character
                        // upper-cased; for example, abc becomes Abc.
                        authorName = LanguageManager.Instance.GetTextValue("DetailsPanel33");
                        authorName = authorName[0].ToString().ToUpper() + authorName.Substring(1);
                    }

                    // The user id drives the search. The input value and the previous text are
                    // cleared, so only the label shows the name.
                    GallerySearch.Instance.authorToSearchFor = (int)authorUID;
                    GallerySearch.Instance.searchInput.value = "";
                    GallerySearch.Instance.searchInput.label.text = authorName;
                    GallerySearch.Instance.sPreviousInputText = "";
                    EventManager.EnableHomeScreenCameras(true);
                    DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonOtherUsersDesigns, false, false);
                }
            }
            else
            {
                var languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle61"),
                    languageManager.GetTextValue("ConnectionError"),
                    languageManager.GetTextValue("ButtonOk"));
            }
        }

        /// <summary>
        /// Opens the selected design's parent. A parent DesignManager already knows is shown
        /// directly; when it belongs to someone else and the gallery tab isn't selected, the
        /// gallery tab is selected first. Its cover is fetched if no thumbnail is cached. An
        /// unknown parent is requested from the server with loadReason Parent, under a full-screen
        /// loading indicator.
        /// </summary>
        public void OnParentTitleClicked(GameObject go)
        {
            var selectedDesign = DesignManager.Instance.selectedDesign;
            if (selectedDesign != null)
            {
                var parentDesignInfo = DesignManager.Instance.GetDesign(selectedDesign.parentUID);
                if (parentDesignInfo != null)
                {
                    AnalyticsManager.Instance.LogEvent("SGI:Button:ParentTitle");
                    if (parentDesignInfo.authorID != SocialManager.Instance.m_nUserID)
                    {
                        if (!HomeMenu.Instance.galleryTab.isSelected)
                        {
                            HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                            DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery, true);
                            EventManager.EnableHomeScreenCameras(true);
                        }
                    }
                    DesignManager.Instance.SetCurrentGalleryItem(null);
                    DesignManager.Instance.selectedDesign = parentDesignInfo;
                    DesignManager.Instance.ShowSelectedGalleryItem(parentDesignInfo.hasReplayData);
                    if (parentDesignInfo.GetThumbnailSnapshot() == null && parentDesignInfo.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
                    {
                        HandleSocialEvents.Instance.StartCoroutine(SocialManager.Instance.GetCoverPicture(parentDesignInfo, true,
                            true, gameObject));
                    }
                }
                else
                {
                    if (SocialManager.IsConnectedToInternet)
                    {
                        ShowFullScreenLoadingIndicator();
                        Instance.loadReason = enuLoadReason.Parent;
                        StartCoroutine(SocialManager.Instance.PreviewDesign(selectedDesign.parentUID, DateTime.MaxValue,
                            HandleSocialEvents.Instance.gameObject));
                    }
                    else
                    {
                        var languageManager = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle61"),
                            languageManager.GetTextValue("ConnectionError"),
                            languageManager.GetTextValue("ButtonOk"));
                    }
                }
            }
        }
    }
}
