/*
 * Keeps the in-app notification banner and the message list in step with notifications from the
 * server. FetchNotificationCoroutine polls SocialManager on a countdown, and HandleReplies feeds
 * each returned item to AddInAppNotification. That method either runs a control action at once
 * (pause, membership, print slot, log request and others) or builds an InAppNotification and adds
 * it to inAppNotifications, or to queuedNotifications while the editor is open. Update rotates the
 * banner through that list and hides or shows it as IsInValidPlaceForNotification allows. Clicks
 * go through OnInAppNotificationClicked, and CloseNotification removes the item, records its id so
 * later polls skip it, and moves the banner on. The Parse methods turn server dictionaries into
 * group and message-detail entries for the message scroller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using SmartLocalization;
using DarkTonic.MasterAudio;
using ArabicSupport;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Runs as a scene singleton and also receives server replies through
    /// IMessageReplyHandler.HandleReplies. Several methods here (RevealNextNotification,
    /// NotificationTweenComplete, OpenChallenge, ThisUserLovesTheApp, WriteAReview,
    /// OutOfDateResponse) are called by name from tween and popup callbacks, so renaming any of
    /// them silently breaks those callbacks.
    /// </summary>
    public class NotificationsManager : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Assigned in Awake; other components reach this manager through it, so only one instance
        /// should exist in a scene.
        /// </summary>
        public static NotificationsManager Instance;

        /// <summary>
        /// The notifications the banner cycles through, in the order they were added.
        /// SetNextInAppNotification walks this list by index and wraps back to the start.
        /// </summary>
        public List<InAppNotification> inAppNotifications = new List<InAppNotification>();
        /// <summary>
        /// Set at the start of every banner click and read by OpenTargetDesign to decide whether
        /// comments should be fetched for the opened design.
        /// </summary>
        public string lastNotificationTypeClicked = "";
        /// <summary>
        /// Notifications that arrived while the shape editor was open. AddQueuedNotifications moves
        /// them into inAppNotifications. AddInAppNotification checks this list too, so a queued id
        /// is never added twice.
        /// </summary>
        public List<InAppNotification> queuedNotifications = new List<InAppNotification>();
        public bool tokenSent = false;
        public bool cameThroughNotification = false;
        public List<InAppNotification> cachedNotifications = new List<InAppNotification>();
        /// <summary>
        /// Ids the user or the code has already dealt with. HandleReplies skips any polled item
        /// whose id is in this list, so a closed notification does not return on the next poll.
        /// Only ClearInAppNotifications empties it.
        /// </summary>
        public List<int> notificationIdsClosed = new List<int>();
        /// <summary>
        /// Notification type info for a simple GUI display on the server.
        /// </summary>
        public NotificationType[] notificationTypes;
        /// <summary>
        /// Message group info for a simple GUI display on the server.
        /// </summary>
        public NotificationGroupMetaInfo[] notificationGroupMetaInfos;
        /// <summary>
        /// Message list view. MessagesOpenOnGroupNotification and several
        /// ParseSelectedNotificationInfo cases read its selected group notification.
        /// </summary>
        public InfiniteScrollMessages messageScroller;
        /// <summary>
        /// The notification currently being displayed at the top of the screen.
        /// </summary>
        public InAppNotification currentlyDisplayedInAppNotification;
        /// <summary>
        /// Set on every banner click to whether the clicked notification is named "EffortReward".
        /// </summary>
        public bool lastNotificationClickWasEffortReward = false;
        /// <summary>
        /// How long next notification is displayed for.
        /// </summary>
        public float notificationScrollTime = 7.0f;
        /// <summary>
        /// Time of last notification scroll.
        /// </summary>
        private float _lastNotificationScroll;
        /// <summary>
        /// Whether to override automatic notifications scrolling.
        /// </summary>
        [HideInInspector]
        public bool scrollLocked = false;
        /// <summary>
        /// The polling interval for notifications fetching.
        /// </summary>
        private int _secondsBetweenPolls = 60;
        /// <summary>
        /// How long until next poll for notifications.
        /// </summary>
        public int secondsBeforeNextPoll = 60;
        /// <summary>
        /// Downloaded custom icons keyed by notification id. This manager owns the textures and
        /// destroys them in CloseNotification and ClearInAppNotifications.
        /// </summary>
        private Dictionary<int, Texture2D> inAppNotificationIcons = new Dictionary<int, Texture2D>();
        /// <summary>
        /// Colliders that make the banner clickable. They are switched off while the banner shrinks
        /// and switched back on once it has grown again, so a click cannot land on content that is
        /// about to change.
        /// </summary>
        public BoxCollider[] notificationColliders;
        /// <summary>
        /// The scale tweener for the notification box.
        /// </summary>
        public GameObject inAppNotificationObject;
        /// <summary>
        /// The main background to the icon's sprite.
        /// </summary>
        public UISprite inAppNotificationIconBackground;
        /// <summary>
        /// The notification icon when it isn't a custom URI icon.
        /// </summary>
        public UISprite inAppNotificationIcon;
        /// <summary>
        /// The notification text when the notification panel is visible inside the app.
        /// </summary>
        public UILabel inAppNotificationLabel;
        /// <summary>
        /// The notification icon when it's a custom URI icon.
        /// </summary>
        public UITexture inAppNotificationTexture;
        /// <summary>
        /// Whether to call FillChatbotResponse from UserSettings.
        /// </summary>
        [HideInInspector]
        public bool readyToFillResponse;
        /// <summary>
        /// DateTime field left at its default value unless other code sets it.
        /// </summary>
        public DateTime lastSetPasswordNotification;
        /// <summary>
        /// Set on every banner click to whether the clicked notification is a chatbot response.
        /// </summary>
        public bool lastNotificationClickedWasChatbot = false;
        /// <summary>
        /// Whether we're running notifications or not.
        /// </summary>
        private bool _displayingInAppNotifications = false;
        /// <summary>
        /// TweenScale on the banner object, cached in Awake. ShowInAppNotifications restarts it to
        /// play the opening scale.
        /// </summary>
        private TweenScale _inAppNotificationTweener;
        /// <summary>
        /// Loop flag for FetchNotificationCoroutine. Setting it false ends the loop at its next
        /// check.
        /// </summary>
        public bool _fetchingNotifications = false;
        /// <summary>
        /// Reference to background coroutine so it can be stopped on signing out.
        /// </summary>
        private IEnumerator _nextPollCoroutine;
        /// <summary>
        /// Private fields that nothing in this class reads or writes.
        /// </summary>
        private bool _gettingChallenge;
        private Challenge _challenge;
        /// <summary>
        /// Design uid of the last challenge notification clicked. OpenChallenge reads it when the
        /// user answers the popup.
        /// </summary>
        public string currentDesignUID;
        /// <summary>
        /// Unread count from the last CheckGroupNotifications reply. It also drives whether the
        /// unread badge is shown.
        /// </summary>
        public int unreadNotificationCount;
        /// <summary>
        /// Caches the instance and the banner tweener before any other component's Start can call
        /// in. inAppNotificationObject must already be assigned and carry a TweenScale.
        /// </summary>
        void Awake()
        {
            Instance = this;
            _inAppNotificationTweener = inAppNotificationObject.GetComponent<TweenScale>();
        }

        public void RegisterForNotifications()
        {
        }

        /// <summary>
        /// Runs every frame. It drops non-challenge notifications while offline, rotates the banner
        /// on a timer, and hides or shows the banner to follow IsInValidPlaceForNotification.
        /// </summary>
        private void Update()
        {
            // While offline, every notification except the three challenge types is dropped. The
            // loop runs backwards so that removing an entry does not shift entries not yet
            // checked, and the banner is moved on after each removal.
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                for (int i = inAppNotifications.Count - 1; i >= 0; i--)
                {
                    if (inAppNotifications[i].type != "challenge_pass" && inAppNotifications[i].type != "challenge_fail" && inAppNotifications[i].type != "challenge_feedback")
                    {
                        RemoveNotificationWithId(inAppNotifications[i].id);
                        SetNextInAppNotification(true);
                    }
                }
            }

            if (_displayingInAppNotifications)
            {
                // With the default 7 s, if the last scroll happened at t = 20 the next one is due
                // just after t = 27. The timestamp is reset even when there is nothing to scroll
                // to, so each check waits a full interval.
                if (Time.time > _lastNotificationScroll + notificationScrollTime)
                {
                    _lastNotificationScroll = Time.time;
                    // With a single notification there is nothing to rotate to. A locked scroll
                    // (set while a file-input panel is open) keeps the current banner in place.
                    if (inAppNotifications.Count > 1)
                    {
                        if (!scrollLocked)
                            SetNextInAppNotification(true);
                    }
                }

                // Checked every frame, so the banner hides as soon as a popup, the editor mode or
                // any other blocking state appears. The else branch brings it back once the state
                // clears.
                if (!IsInValidPlaceForNotification())
                {
                    HideInAppNotifications();
                }

            }
            else
            {
                if (inAppNotifications.Count > 0)
                {
                    if (IsInValidPlaceForNotification())
                    {
                        ShowInAppNotifications();
                    }
                }
            }
        }

        /// <summary>
        /// True only when the message list is visible and its selected group is this exact object;
        /// the comparison is by reference, not by id.
        /// </summary>
        public bool MessagesOpenOnGroupNotification(GroupNotification groupNotification)
        {
            return messageScroller.gameObject.activeInHierarchy && messageScroller._selectedGroupNotification != null && messageScroller._selectedGroupNotification == groupNotification;
        }

        /// <summary>
        /// Returns the array index of the group meta info with this name. That index is the group
        /// id, so the inspector order of notificationGroupMetaInfos matters. An unknown name is
        /// logged and gives -1.
        /// </summary>
        public int GetGroupIdFromName(string groupName)
        {
            for (int i = 0; i < notificationGroupMetaInfos.Length; i++)
            {
                if (groupName == notificationGroupMetaInfos[i].name)
                    return i;
            }
            Debug.LogFormat("Couldn't find notification group id with name {0}", groupName);
            return -1;
        }

        /// <summary>
        /// Maps a group number to a sprite markup string for the message list. Groups 0 to 7 have
        /// entries, with 2 and 4 sharing the heart sprite, and any other number, including -1,
        /// falls back to the heart sprite.
        /// </summary>
        public string GetIconNameForGroup(int groupNum)
        {
            if (groupNum == 0) return "<atlas color=#f3a109>notification_edit</>";
            if (groupNum == 1) return "<atlas color=#f3a109>notification_school</>";
            if (groupNum == 2) return "<atlas color=#f3a109>notification_heart</>";
            if (groupNum == 3) return "<atlas color=#f3a109>notification_chat</>";
            if (groupNum == 4) return "<atlas color=#f3a109>notification_heart</>";
            if (groupNum == 5) return "<atlas color=#f3a109>notification_mention</>";
            if (groupNum == 6) return "<atlas color=#f3a109>notification_invite</>";
            if (groupNum == 7) return "<atlas color=#f3a109>notification_dollar</>";
            return "<atlas color=#f3a109>notification_heart</>";
        }

        /// <summary>
        /// Builds an InAppNotification from one server record. Every field comes as a string. Apart
        /// from "question", each key read here must be present in the dictionary, although the
        /// argument keys and "creator_id" may hold null.
        /// </summary>
        public InAppNotification ParseNotification(Dictionary<string, object> notificationData)
        {
            InAppNotification notification = new InAppNotification();

            // int.Parse throws on a missing or non-numeric string, so a malformed id, tokens or
            // points_value ends the parse with an exception instead of a partly filled object.
            notification.id = int.Parse((string)notificationData["id"]);

            notification.type = (string)notificationData["type_of"];
            notification.target_uid = (string)notificationData["design_uid"];

            notification.tokens = int.Parse((string)notificationData["tokens"]);
            notification.name = (string)notificationData["name"];

            // A notification counts as a chatbot response only when its name is exactly "chatbot".
            // AddInAppNotification applies the same test.
            notification.chatbotResponse = notification.name == "chatbot";

            notification.question = notificationData.ContainsKey("question") ? ((string)notificationData["question"]) : string.Empty;
            // Boolean flags arrive as "t" for true; any other string, including "f", reads as
            // false.
            notification.isLocalized = (string)notificationData["is_localized"] == "t";

            notification.text = (string)notificationData["text"];

            notification.message = (string)notificationData["message"];

            notification.textArgument = notificationData["text_argument"] != null ? ((string)notificationData["text_argument"]) : null;

            notification.msgArgument = notificationData["message_argument"] != null ? ((string)notificationData["message_argument"]) : null;

            notification.msgArgument2 = notificationData["message_argument_2"] != null ? ((string)notificationData["message_argument_2"]) : null;

            notification.hasPoints = (string)notificationData["points"] == "t";
            notification.pointsValue = int.Parse((string)notificationData["points_value"]);

            notification.creatorId = notificationData["creator_id"] != null ? (int.Parse((string)notificationData["creator_id"])) : -1;
            notification.language = (string)notificationData["language"];

            // The server time is treated as UTC and converted to device-local time. If it cannot
            // be parsed, the current local time is used so the entry still sorts and displays.
            if (DateTime.TryParse((string)notificationData["created_at"], out notification.createdAt))
            {
                notification.createdAt = DateTime.SpecifyKind(notification.createdAt, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                notification.createdAt = DateTime.Now;
            }

            return notification;
        }

        /// <summary>
        /// Builds one grouped entry for the message list. "target_id" may be null and becomes "".
        /// "value" may be missing. "points", "tokens" and "read" must be present but may be null,
        /// in which case they become 0, 0 and false.
        /// </summary>
        public GroupNotification ParseGroupNotification(Dictionary<string, object> groupNotificationData)
        {
            var groupNotification = new GroupNotification();

            groupNotification.id = int.Parse((string)groupNotificationData["id"]);

            groupNotification.groupType = (string)groupNotificationData["type_of"];
            groupNotification.groupNum = int.Parse((string)groupNotificationData["group_num"]);
            groupNotification.targetId = (string)groupNotificationData["target_id"];
            if (groupNotification.targetId == null)
                groupNotification.targetId = "";
            groupNotification.param1 = (string)groupNotificationData["param1"];
            groupNotification.param2 = (string)groupNotificationData["param2"];
            groupNotification.count = int.Parse((string)groupNotificationData["count"]);
            groupNotification.value = groupNotificationData.ContainsKey("value") ? int.Parse((string)groupNotificationData["value"]) : 0;
            groupNotification.points = groupNotificationData["points"] != null ? int.Parse((string)groupNotificationData["points"]) : 0;
            groupNotification.tokens = groupNotificationData["tokens"] != null ? int.Parse((string)groupNotificationData["tokens"]) : 0;
            groupNotification.read = groupNotificationData["read"] != null ? ((string)groupNotificationData["read"] == "t") : false;
            // Same UTC-to-local conversion as in ParseNotification, with the current time as the
            // fallback.
            if (DateTime.TryParse((string)groupNotificationData["updated_at"], out groupNotification.updatedAt))
            {
                groupNotification.updatedAt = DateTime.SpecifyKind(groupNotification.updatedAt, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                groupNotification.updatedAt = DateTime.Now;
            }
            return groupNotification;
        }


        /// <summary>
        /// Builds the detail row for one entry inside an opened group. groupType picks which keys
        /// are read from info and which localized template is filled. The template placeholders
        /// &lt;arg&gt;, &lt;arg2&gt; and &lt;arg3&gt; are replaced in turn, usually with a user
        /// name, a design name and a relative time. indexZero marks the first row, which gets a
        /// summary footer in some cases. An unknown groupType leaves only createdAt set.
        /// </summary>
        public SelectedNotificationInfo ParseSelectedNotificationInfo(string groupType, Dictionary<string, object> info, bool indexZero)
        {
            SelectedNotificationInfo nInfo = new SelectedNotificationInfo();
            // The parsed time feeds the relative-time text of every case below, so it is converted
            // to local time before the switch.
            if (DateTime.TryParse((string)info["created_at"], out nInfo.createdAt))
            {
                nInfo.createdAt = DateTime.SpecifyKind(nInfo.createdAt, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                nInfo.createdAt = DateTime.Now;
            }

            LanguageManager LM = LanguageManager.Instance;
            switch (groupType)
            {
                case "design_like":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string author = (string)info["username"];
                        string picUrl = (string)info["picture_url"];
                        string designName = (string)info["display_name"];
                        // Designs without a display name get a localized fallback label. Real
                        // names containing Arabic are passed through ArabicFixer before display.
                        if (String.IsNullOrEmpty(designName))
                        {
                            designName = LM.GetTextValue("DetailsPanel31");
                        }
                        else
                        {
                            if (ArabicFixer.HasArabicCharacters(designName))
                            {
                                designName = ArabicFixer.Fix(designName);
                            }
                        }
                        nInfo.showAuthorPic = true;
                        nInfo.userId = int.Parse((string)info["user_id"]);
                        nInfo.pictureUrl = picUrl;
                        nInfo.text = LM.GetTextValue("MessageSelectedLike").Replace("<arg>", author).Replace("<arg2>", designName).Replace("<arg3>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));

                        // Only the first row carries the group total. A count of 1 takes the
                        // singular localized word and anything larger takes the plural, so a count
                        // of 3 reads as "3" followed by the lowercased plural label.
                        if (indexZero)
                        {
                            // Reads the group that is currently selected in the message scroller,
                            // so this case needs a group to be selected before it is called.
                            int length = messageScroller._selectedGroupNotification.count;
                            string likes = length > 1 ? LM.GetTextValue("SettingsLikes").ToLower() : LM.GetTextValue("DetailsPanel11").ToLower();
                            nInfo.text += "\n\n" + LM.GetTextValue("MessageSelectedLikeFooter").Replace("<arg>", length.ToString()).Replace("<arg2>", likes);
                            nInfo.underline = true;
                        }

                        break;
                    }
                case "design_comment":
                case "user_mention":
                case "comment_reply":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string author = (string)info["username"];
                        string picUrl = (string)info["picture_url"];
                        string commentText = (string)info["text"];
                        // Comment text is cut to its first 400 characters before Arabic reshaping,
                        // so long comments cannot overflow the row.
                        if (commentText.Length > 400)
                            commentText = commentText.Substring(0, 400);
                        if (ArabicFixer.HasArabicCharacters(commentText))
                            commentText = ArabicFixer.Fix(commentText);
                        // Comment rows take the design name from the selected group's param2, not
                        // from the row itself, so the scroller must have a group selected.
                        string designName = messageScroller._selectedGroupNotification.param2;
                        if (String.IsNullOrEmpty(designName))
                        {
                            designName = LM.GetTextValue("DetailsPanel31");
                        }
                        else
                        {
                            if (ArabicFixer.HasArabicCharacters(designName))
                            {
                                designName = ArabicFixer.Fix(designName);
                            }
                        }
                        nInfo.showAuthorPic = true;
                        nInfo.userId = int.Parse((string)info["user_id"]);
                        nInfo.pictureUrl = picUrl;

                        // A parent_id of 0 marks a top-level comment, which uses the template that
                        // names the design. Replies use a shorter template without it.
                        nInfo.rootComent = (int.Parse((string)info["parent_id"]) == 0);
                        if (nInfo.rootComent)
                            nInfo.text = LM.GetTextValue("MessageSelectedCommentRoot").Replace("<arg>", author).Replace("<arg2>", designName).Replace("<arg3>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        else
                            nInfo.text = LM.GetTextValue("MessageSelectedCommentReply").Replace("<arg>", author).Replace("<arg2>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        nInfo.text += "\n\n" + commentText;
                        // A null rate is stored as 0.
                        nInfo.myValue = (info["rate"] == null) ? 0 : int.Parse((string)info["rate"]);
                        break;
                    }
                case "user_message":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string picUrl = (string)info["picture_url"];
                        string commentText = (string)info["text"];
                        nInfo.showAuthorPic = true;
                        nInfo.userId = int.Parse((string)info["user_id"]);
                        nInfo.pictureUrl = picUrl;

                        string arabicFixedMessage = commentText;
                        if (ArabicFixer.HasArabicCharacters(commentText))
                        {
                            arabicFixedMessage = ArabicFixer.Fix(commentText);
                        }
                        nInfo.text = arabicFixedMessage;
                        break;
                    }
                // Both sale types share one template. For the footer, groupType.Substring(5)
                // strips the first five characters, so "sold_design" gives "design" and
                // "sold_shape" gives "shape".
                case "sold_design":
                case "sold_shape":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string author = (string)info["username"];
                        nInfo.showAuthorPic = true;
                        nInfo.pictureUrl = (string)info["picture_url"];
                        string designName = (string)info["display_name"];
                        if (String.IsNullOrEmpty(designName))
                        {
                            designName = LM.GetTextValue("DetailsPanel31");
                        }
                        else
                        {
                            if (ArabicFixer.HasArabicCharacters(designName))
                            {
                                designName = ArabicFixer.Fix(designName);
                            }
                        }

                        nInfo.text = LM.GetTextValue("MessageSelectedSale").Replace("<arg>", author).Replace("<arg2>", designName).Replace("<arg3>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        nInfo.userId = int.Parse((string)info["user_id"]);
                        if (indexZero)
                        {
                            // The token total comes from the selected group's value. More than 1
                            // takes the plural token label, so 1 token and 0 tokens both take the
                            // singular label.
                            int tokens = messageScroller._selectedGroupNotification.value;
                            string tokenLabel = tokens > 1 ? LM.GetTextValue("UserSettingsTokens") : LM.GetTextValue("UserSettingsToken");
                            nInfo.text += "\n\n" + LM.GetTextValue("MessageSelectedSaleRoot").Replace("<arg>", groupType.Substring(5)).Replace("<arg2>", tokens.ToString()).Replace("<arg3>", tokenLabel);
                            nInfo.underline = true;
                        }
                        break;
                    }
                case "new_followed_design":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string author = (string)info["username"];
                        string designName = (string)info["display_name"];
                        // Only this case records the design uid on the row, so the row can lead to
                        // that design.
                        nInfo.targetUid = (string)info["design_uid"];
                        if (String.IsNullOrEmpty(designName))
                            designName = LM.GetTextValue("DetailsPanel31");

                        nInfo.text = LM.GetTextValue("MessageSelectedFollowedDesign").Replace("<arg>", author).Replace("<arg2>", designName).Replace("<arg3>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        break;
                    }
                case "new_follower":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string author = (string)info["username"];
                        nInfo.showAuthorPic = true;
                        nInfo.pictureUrl = (string)info["picture_url"];
                        nInfo.text = LM.GetTextValue("MessageSelectedNewFollower").Replace("<arg>", author).Replace("<arg2>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        nInfo.showFollow = true;
                        nInfo.userId = int.Parse((string)info["user_id"]);
                        // myValue is 1 when the "is_following" key holds any non-null value and 0
                        // when it is null.
                        nInfo.myValue = (info["is_following"] == null) ? 0 : 1;
                        break;
                    }
                case "game_share":
                case "challenge_share":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string author = (string)info["username"];
                        nInfo.showAuthorPic = true;
                        nInfo.pictureUrl = (string)info["picture_url"];
                        nInfo.userId = int.Parse((string)info["user_id"]);
                        string challengeName = (string)info["challenge_name"];
                        nInfo.text = LM.GetTextValue("MessageSelectedShare").Replace("<arg>", author).Replace("<arg2>", challengeName).Replace("<arg3>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        // Only the first row of a share group gets the go button.
                        nInfo.showGoButton = indexZero;
                        break;
                    }
                case "teacher_given_tokens":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        // A null teacher name falls back to the fixed text "Your Teacher", which
                        // is not localized.
                        string author = info["teacher_name"] != null ? ((string)info["teacher_name"]) : "Your Teacher";
                        int tokens = int.Parse((string)info["tokens"]);
                        nInfo.text = LM.GetTextValue("MessageSelectedTeacherGivenTokens").Replace("<arg>", author).Replace("<arg2>", tokens.ToString()).Replace("<arg3>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        break;
                    }
                case "challenge_outcome":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string challengeName = (string)info["title"];
                        string comment = (string)info["comment"];
                        // myValue is 1 only when challenge_type parses to 3. Any other number
                        // gives 0.
                        nInfo.myValue = (int.Parse((string)info["challenge_type"]) == 3) ? 1 : 0;
                        nInfo.text = LM.GetTextValue("MessageSelectedChallengeOutcome").Replace("<arg>", challengeName).Replace("<arg2>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        nInfo.text += "\n\n\"" + comment + "\"";
                        break;
                    }
                case "challenge_feedback":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        // Feedback rows reuse the notification argument keys: the first is shown
                        // as the author and the second as the quoted feedback text.
                        string author = (string)info["message_argument"];
                        string feedback = (string)info["message_argument_2"];
                        nInfo.text = LM.GetTextValue("MessageSelectedChallengeFeedback").Replace("<arg>", author).Replace("<arg2>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        nInfo.text += "\n\n\"" + feedback + "\"";
                        break;
                    }
                case "news_item":
                    {
                        nInfo.id = int.Parse((string)info["id"]);

                        string newsMessage = (string)info["message"];
                        nInfo.text = newsMessage;
                        // News rows show the image at image_url, and stl_ready rows show
                        // thumbnail_url, instead of an author picture.
                        nInfo.pictureUrl = (string)info["image_url"];
                        nInfo.showImage = true;
                        break;
                    }
                case "beat_maze_time":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string author = (string)info["username"];
                        nInfo.showAuthorPic = true;
                        nInfo.pictureUrl = (string)info["picture_url"];
                        nInfo.userId = int.Parse((string)info["user_id"]);
                        string challengeName = (string)info["challenge_name"];
                        nInfo.text = LM.GetTextValue("MessageSelectedBeatTime").Replace("<arg>", author).Replace("<arg2>", challengeName).Replace("<arg3>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        break;
                    }
                case "design_hot_school":
                case "design_hot":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        string designName = (string)info["display_name"];
                        if (String.IsNullOrEmpty(designName))
                            designName = LM.GetTextValue("DetailsPanel31");
                        nInfo.text = LM.GetTextValue("MessageSelectedDesignHot").Replace("<arg>", designName).Replace("<arg2>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        break;
                    }
                case "stl_ready":
                    {
                        nInfo.id = int.Parse((string)info["id"]);
                        nInfo.pictureUrl = (string)info["thumbnail_url"];
                        // The design name for this template comes from the selected group's
                        // param1.
                        nInfo.text = LM.GetTextValue("MessageSelectedSTL").Replace("<arg>", messageScroller._selectedGroupNotification.param1).Replace("<arg2>", DesignManager.Instance.GetRelativeTimespan(nInfo.createdAt, false));
                        nInfo.showImage = true;
                        break;
                    }
            }
            return nInfo;
        }
        /// <summary>
        /// Schedules a restart of polling after the given delay. Any restart still pending is
        /// stopped first, so at most one delayed restart exists at a time.
        /// </summary>
        public void NextNotificationPollInSeconds(float seconds)
        {
            if (_nextPollCoroutine != null)
                StopCoroutine(_nextPollCoroutine);
            _nextPollCoroutine = _NextNotificationPollInSeconds(seconds);
            StartCoroutine(_nextPollCoroutine);
        }

        /// <summary>
        /// After the wait, polling restarts only if the user is still logged in. It clears the loop
        /// flag and waits one frame before calling SwitchPollingStatus, which then stops and
        /// restarts FetchNotificationCoroutine. The countdown is not reset here, so the next
        /// request is sent when secondsBeforeNextPoll next reaches zero.
        /// </summary>
        private IEnumerator _NextNotificationPollInSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (HandleSocialEvents.Instance.isLoggedIn)
            {
                _fetchingNotifications = false;
                yield return null;
                SwitchPollingStatus(true);
            }
        }
        /// <summary>
        /// Turns polling on or off. The coroutine is stopped by name on every call so that two poll
        /// loops never run at once. This only works because it is also started by name. fetchNow
        /// zeroes the countdown so the first loop pass sends a request at once.
        /// </summary>
        public void SwitchPollingStatus(bool pollState, bool fetchNow = false)
        {
            _fetchingNotifications = pollState;
            StopCoroutine("FetchNotificationCoroutine");
            if (_fetchingNotifications)
            {
                if (fetchNow)
                    secondsBeforeNextPoll = 0;
                StartCoroutine("FetchNotificationCoroutine");
            }
        }
        /// <summary>
        /// Counts secondsBeforeNextPoll down by one each second and sends a CheckGroupNotifications
        /// request when it reaches zero. After a request the count is reset to 60, then decremented
        /// to 59. The values 59 down to 1 each take one second, and the request goes out again on
        /// the pass that reads 0, so requests are 60 s apart.
        /// </summary>
        public IEnumerator FetchNotificationCoroutine()
        {
            while (_fetchingNotifications)
            {
                // Pause if we're in the login process and wait until we're finished
                while (LoginManager.Instance.inLoginProcess)
                    yield return null;

                if (secondsBeforeNextPoll <= 0)
                {
                    // Offline passes still reset the countdown, so the next attempt waits a full
                    // interval instead of retrying every second.
                    if (SocialManager.Instance.m_bIsConnectedToInternet)
                        SocialManager.Instance.CheckGroupNotifications(this.gameObject);
                    secondsBeforeNextPoll = _secondsBetweenPolls;
                }
                secondsBeforeNextPoll--;
                yield return new WaitForSeconds(1);
            }
        }
        /// <summary>
        /// Handles server replies for the two notification requests. Each returned item that is not
        /// already closed and whose type is known gets passed to AddInAppNotification. Chatbot
        /// answers are diverted to the question panel when it is open, and the banner is started if
        /// anything new was added.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            string request_type = (string)aData["request_type"];
            if (request_type == "GetUserNotifications")
            {
                if (aData.ContainsKey("Notifications"))
                {
                    bool notificationNotSeen = false;
                    List<InAppNotification> chatbotNotifications = new List<InAppNotification>();
                    // The reply stores its items as an array of dictionaries. This cast fails if
                    // the reply uses any other collection type.
                    foreach (Dictionary<string, object> item in (Dictionary<string, object>[])aData["Notifications"])
                    {
                        int id = int.Parse((string)item["id"]);
                        // Ids already closed locally are skipped, so a notification the server
                        // still returns does not reappear after the user closed it.
                        if (!notificationIdsClosed.Contains(id))
                        {
                            string type = (string)item["type_of"];
                            if (VersionContainsNotificationType(type))
                            {
                                string name = item.ContainsKey("name") ? ((string)item["name"]) : string.Empty;
                                string question = item.ContainsKey("question") ? ((string)item["question"]) : string.Empty;
                                // This request reads the target from "design_id", while the
                                // CheckGroupNotifications branch reads "design_uid". A missing or
                                // empty value becomes "". created_at is optional here.
                                InAppNotification addedNotification = AddInAppNotification(id, type, (string)item["image_url"], (string)item["text"], (string)item["text_argument"], item.ContainsKey("design_id") && !String.IsNullOrEmpty((string)item["design_id"]) ? (string)item["design_id"] : "", (string)item["message"], (string)item["message_argument"], (string)item["message_argument_2"], int.Parse((string)item["tokens"]), (string)item["is_localized"] == "t", "", name, question, false, item.ContainsKey("created_at") ? (string)item["created_at"] : "");
                                // Chatbot answers that arrive while the question panel is open are
                                // collected, not counted as unseen, and handed to
                                // AddChatbotResponses below. A null result means the item was a
                                // control action, a duplicate or was queued, and it also does not
                                // count as unseen.
                                if (addedNotification != null && addedNotification.chatbotResponse && UserSettings.Instance.questionSettings.activeInHierarchy)
                                {
                                    chatbotNotifications.Add(addedNotification);
                                    continue; // Prevents automatic display and passes off to UserSettings for delayed display.
                                }
                                else if (addedNotification != null)
                                    notificationNotSeen = true;
                            }
                            else
                            {
                                Debug.LogWarning("Ignored notification of type " + type);
                            }
                        }
                    }

                    // Chatbot answers are shown in the question panel only after the whole reply
                    // has been processed, so one coroutine handles them as one batch.
                    if (chatbotNotifications.Count > 0)
                        StartCoroutine(AddChatbotResponses(chatbotNotifications));

                    if (!_displayingInAppNotifications && notificationNotSeen)
                        ShowInAppNotifications();
                }

                // While the question panel is open, polling restarts after 10 s even when no new
                // item arrived.
                if (UserSettings.Instance.questionSettings.activeInHierarchy)
                {
                    // Poll regardless of whether we got a new notification
                    NextNotificationPollInSeconds(10);
                }
            }
            else if (request_type == "CheckGroupNotifications")
            {
                // The unread count is optional in the reply. When it is present it sets the badge,
                // which is shown for any count above 0.
                if (aData.ContainsKey("count") && aData["count"] != null)
                {
                    unreadNotificationCount = int.Parse((string)aData["count"]);
                    UserSettings.Instance.unreadNotificationsBadge.SetActive(unreadNotificationCount > 0);
                }
                if (aData.ContainsKey("Notifications"))
                {
                    bool notificationNotSeen = false;
                    // AddInAppNotification can add share targets to SocialManager.waitingMissions.
                    // The size is recorded before the loop so that a change can be detected
                    // afterwards.
                    int updateMissionCount = SocialManager.Instance.waitingMissions.Count;
                    List<InAppNotification> chatbotNotifications = new List<InAppNotification>();
                    foreach (Dictionary<string, object> item in (Dictionary<string, object>[])aData["Notifications"])
                    {
                        int id = int.Parse((string)item["id"]);
                        if (!notificationIdsClosed.Contains(id))
                        {
                            string type = (string)item["type_of"];
                            if (VersionContainsNotificationType(type))
                            {
                                string name = item.ContainsKey("name") ? ((string)item["name"]) : string.Empty;
                                string question = item.ContainsKey("question") ? ((string)item["question"]) : string.Empty;
                                // Same item handling as the GetUserNotifications branch, except
                                // that the target comes from "design_uid" and "created_at" must be
                                // present.
                                InAppNotification addedNotification = AddInAppNotification(id, type, (string)item["image_url"], (string)item["text"], (string)item["text_argument"], item.ContainsKey("design_uid") && !String.IsNullOrEmpty((string)item["design_uid"]) ? (string)item["design_uid"] : "", (string)item["message"], (string)item["message_argument"], (string)item["message_argument_2"], int.Parse((string)item["tokens"]), (string)item["is_localized"] == "t", "", name, question, false, (string)item["created_at"]);
                                if (addedNotification != null && addedNotification.chatbotResponse && UserSettings.Instance.questionSettings.activeInHierarchy)
                                {
                                    chatbotNotifications.Add(addedNotification);
                                    continue; // Prevents automatic display and passes off to UserSettings for delayed display.
                                }
                                else if (addedNotification != null)
                                    notificationNotSeen = true;
                            }
                        }
                    }

                    // Before starting new coroutine check if it's changed then add stuff that wasn't active in the current coroutine
                    if (SocialManager.Instance.waitingMissions.Count != updateMissionCount)
                        SocialManager.Instance.UpdateWaitingMissions();

                    // Chatbot answers are shown in one batch after the loop, as in the first
                    // branch.
                    if (chatbotNotifications.Count > 0)
                        StartCoroutine(AddChatbotResponses(chatbotNotifications));

                    if (!_displayingInAppNotifications && notificationNotSeen)
                        ShowInAppNotifications();
                }
                // "result" must be a boxed int. Stats are updated only for a non-zero result that
                // carries all three karma and effort values.
                if ((int)aData["result"] != 0 && aData.ContainsKey("designKarma") && aData.ContainsKey("commentKarma") && aData.ContainsKey("effort"))
                {
                    UserSettings.Instance.SetStats((int)aData["designKarma"], (int)aData["commentKarma"], (int)aData["effort"]);
                }
            }
        }

        /// <summary>
        /// Closes each given chatbot notification, then plays the talk animation and shows each
        /// question and answer in the question panel half a second apart. The messages become
        /// dictionary keys, so two notifications with identical message text in one batch make Add
        /// throw before anything is shown.
        /// </summary>
        IEnumerator AddChatbotResponses(List<InAppNotification> chatbotNotifications)
        {
            Dictionary<string, string> asks = new Dictionary<string, string>();
            foreach (InAppNotification notification in chatbotNotifications)
            {
                asks.Add(notification.message, notification.question);
                // Each one is closed before display, which records its id and tells the server.
                // Later polls therefore never show it as a banner.
                CloseNotification(notification.id);
            }

            UserSettings.Instance.chatbotAnim.Play("talk");
            foreach (KeyValuePair<string, string> pair in asks)
            {
                UserSettings.Instance.ShowChatbotResponse(pair.Key, pair.Value);
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Decides whether an incoming type is handled by this build. log_file_request,
        /// printslot_update and super_pause are always accepted. Every other type must appear in
        /// the inspector's notificationTypes list, or HandleReplies logs and ignores it.
        /// </summary>
        private bool VersionContainsNotificationType(string typeName)
        {
            if (typeName == "log_file_request" || typeName == "printslot_update" || typeName == "super_pause")
                return true;

            foreach (NotificationType type in notificationTypes)
            {
                if (type.typeName == typeName)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Linear search by id over the displayed list only. Queued notifications are checked
        /// separately by the caller.
        /// </summary>
        public bool InAppNotificationExists(int id)
        {

            foreach (InAppNotification notification in inAppNotifications)
            {
                if (notification.id == id)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// Central entry point for one incoming notification. Ids already shown or queued return
        /// null at once. Control types run their side effect and return null without being
        /// displayed. Other types are localized, have their arguments filled in and a link pulled
        /// out, and are then added to the banner list, or queued while the editor is open. A
        /// returned object means the item was added for display. null means it was not.
        /// </summary>
        public InAppNotification AddInAppNotification(int id, string type, string icon_url, string text, string text_argument = "", string target_design_uid = "", string message = "", string message_argument = "", string message_argument_2 = "", int tokens = 0, bool isLocalized = false, string location = "", string nName = "", string question = "", bool localAssessment = false, string createdAt = "")
        {
            if (InAppNotificationExists(id) || queuedNotifications.Exists(n => n.id == id))
                return null;
            // An app-version notice opens the out-of-date popup, which later calls
            // OutOfDateResponse by name. The id is closed both locally and on the server so that
            // the popup is not shown again on the next poll.
            if (nName == "NewAppVersion")
            {
                PopupManager.Instance.ShowOutOfDatePopup(this.gameObject, "OutOfDateResponse");
                notificationIdsClosed.Add(id);
                SocialManager.Instance.CloseInAppNotification(id);
                return null;
            }
            if (type == "news_item")
            {
                // Ignore for now
                return null;
            }
            // The zone is marked available when text is exactly "no". The building is updated only
            // when this changes the stored flag. The id is not recorded as closed, so a later poll
            // returning the same item runs this branch again.
            if (type == "game_zone_locked")
            {
                bool newBool = text == "no";
                if (SocialManager.Instance.gameZoneAvailableForUser != newBool)
                {
                    SocialManager.Instance.gameZoneAvailableForUser = newBool;
                    ChallengeManager.Instance.SetBuildingEnabled(DoorType.game, SocialManager.Instance.gameZoneAvailableForUser);
                }
                return null;
            }
            else if (type == "super_pause")
            {
                // text "start" begins a pause and "stop" ends it. The parse takes message as a
                // number of seconds measured from createdAt. A pause created 120 s ago with a
                // duration of 300 gives 180 s of listening. If 1 s or less remains, or createdAt
                // cannot be parsed, nothing starts.
                if (text.ToLower() == "start")
                {
                    var duration = int.Parse(message);
                    if (DateTime.TryParse(createdAt, out DateTime time))
                    {
                        var met = time.AddSeconds(duration) - DateTime.UtcNow;
                        if (met.TotalSeconds > 1)
                            PauseManager.Instance.StartListening((int)met.TotalSeconds);
                    }
                }
                else if (text.ToLower() == "stop")
                {
                    PauseManager.Instance.KillListener();
                }
                // The pause id is recorded as closed locally but not on the server, so later polls
                // skip it on this device.
                notificationIdsClosed.Add(id);
                return null;
            }
            else if (type == "pro_training_timer_off")
            {
                // The timer is marked on when text is exactly "no", and the flag is written only
                // if it changes.
                bool newBool = text == "no";
                if (SocialManager.Instance.proTrainingTimerOnForUser != newBool)
                {
                    SocialManager.Instance.proTrainingTimerOnForUser = newBool;
                }
                return null;
            }
            else if (type == "log_file_request")
            {
                // The log is emailed with a device description only when it is non-empty and the
                // device is online. The server copy is closed in every case, so the request is
                // answered at most once.
                string log = SocialManager.Instance.GetOutputLogData();
                if (!string.IsNullOrEmpty(log) && SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    string extra = "Device type: " + SystemInfo.deviceType.ToString() + " / name: " + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel.ToString() + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform.ToString();
                    SocialManager.Instance.EmailUserQuestion("LogFileRequest", extra, log, false, HandleSocialEvents.Instance.gameObject);
                }
                SocialManager.Instance.CloseInAppNotification(id);
                return null;
            }
            else if (type == "membership_update")
            {
                int memberLevel;
                // text_argument sets the member level only when it parses as an integer. Otherwise
                // the previous level stays, and that level still decides whether the members popup
                // is shown below.
                if (Int32.TryParse(text_argument, out memberLevel))
                {
                    SocialManager.Instance.localUserInfo.memberLevel = memberLevel;
                }

                UserSettings.Instance.SetMemberStatus(text);
                if (SocialManager.Instance.localUserInfo.memberLevel > 0)
                    PopupManager.Instance.ShowMembersOnlyPopup("membership_update", message_argument);
                DesignManager.Instance.ShowLoadingIndicator(false);
                SocialManager.Instance.GetParentPermissions(HandleSocialEvents.Instance.gameObject);
                SocialManager.Instance.CloseInAppNotification(id);
                notificationIdsClosed.Add(id);
                return null;
            }
            else if (type == "printslot_update")
            {
                // text holds the design uid and text_argument says "add" or "remove", in any
                // letter case. Any other value leaves the queue flag unchanged but still saves the
                // metadata and refreshes the views.
                DesignInfo updatedSlot = DesignManager.Instance.GetDesign(text);
                if (updatedSlot != null && !updatedSlot.isDeleted)
                {
                    if (text_argument.ToLower() == "remove")
                    {
                        updatedSlot.isInPrintQueue = false;
                    }
                    else if (text_argument.ToLower() == "add")
                    {
                        updatedSlot.isInPrintQueue = true;
                    }
                    updatedSlot.SaveMetadata(true);
                    BrowserItemClick browser = DesignManager.Instance.GetBrowserItemByDesignUid(ShapeManager.Instance.GetDesign().globalUID);
                    if (browser != null)
                        browser.RefreshDesignInfo(true);
                    if (DesignManager.Instance.selectedGalleryItemRoot.activeInHierarchy && DesignManager.Instance.selectedDesign.globalUID == updatedSlot.globalUID)
                    {
                        SelectedGalleryItem.Instance.UpdateInfo(false);
                    }

                    string name = !String.IsNullOrEmpty(updatedSlot.title) ? updatedSlot.title : LanguageManager.Instance.GetTextValue("DetailsPanel31");
                    // The teacher's message is shown in a popup unless it is empty or reads "no
                    // message" in any letter case.
                    if (!String.IsNullOrEmpty(message) && message.ToLower() != "no message")
                        PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupPrintslotUpdateHeader"), LanguageManager.Instance.GetTextValue("PopupPrintslotUpdateBody").Replace("<design_name>", name).Replace("<teacher_message>", message), "OK");
                }
                SocialManager.Instance.CloseInAppNotification(id);
                notificationIdsClosed.Add(id);
                return null;
            }
            else
            {
                InAppNotification notification = new InAppNotification();
                notification.id = id;
                notification.type = type;
                notification.target_uid = target_design_uid;
                notification.tokens = tokens;
                notification.location = location;
                notification.name = nName;
                notification.chatbotResponse = nName == "chatbot";
                notification.question = question;
                // Hardcode in no prompt to review so that we don't accidentally ask users
                if (notification.type.Contains("prompt_to_review"))
                {
                    return null;
                }
                // A newer mesh_ready replaces every shown mesh_uploaded entry, and a new
                // auto_update replaces every earlier auto_update. Hiding the banner after a
                // removal lets Update show it again from the remaining list.
                if (type == "mesh_ready" || type == "auto_update")
                {
                    // Remove any notification with 'mesh_uploaded'
                    string replacedType = type;
                    if (type == "mesh_ready") replacedType = "mesh_uploaded";
                    bool removedNotifications = false;
                    for (int i = inAppNotifications.Count - 1; i >= 0; i--)
                    {
                        if (inAppNotifications[i] != null && inAppNotifications[i].type == replacedType)
                        {
                            inAppNotifications.RemoveAt(i);
                            removedNotifications = true;
                        }
                    }
                    if (removedNotifications)
                        HideInAppNotifications();
                }

                // A ready file is downloaded straight away, as a zip when text_argument contains
                // "zip". The notification is closed on the server and never displayed.
                if (type == "stl_on_server")
                {
                    bool zip = text_argument.Contains("zip");
                    SocialManager.Instance.GetFile(target_design_uid, text, "", false, false, true, zip);
                    SocialManager.Instance.CloseInAppNotification(id);
                    return null;
                }
                // Localise and fix various arguments
                string fixedText;
                // For localized notifications, text and message are language keys and are looked
                // up. Otherwise the raw text is shown, reshaped by ArabicFixer when it contains
                // Arabic.
                if (isLocalized)
                {
                    fixedText = LanguageManager.Instance.GetTextValue(text);
                }
                else
                {
                    if (ArabicFixer.HasArabicCharacters(text))
                    {
                        fixedText = ArabicFixer.Fix(text);
                    }
                    else
                        fixedText = text;
                }

                // For challenge types, text_argument is the challenge id and must parse as an
                // integer. For every other type it fills the <arg> placeholder in the text.
                if (text_argument != null && text_argument != "")
                {
                    if (type == "prompt_to_review")
                    {
                        notification.ab_key = Int32.Parse(text_argument);
                    }
                    else if (type == "challenge_pass" || type == "challenge_fail" || type == "challenge_feedback")
                    {
                        notification.targetId = Int32.Parse(text_argument);
                    }
                    else
                        fixedText = fixedText.Replace("<arg>", text_argument);
                }

                string fixedMessage = isLocalized ? LanguageManager.Instance.GetTextValue(message) : message;

                // message_argument is a comment id for comment and user_mention. For share types
                // the message itself is parsed as the challenge id and the argument fills <arg2>
                // in the text. Otherwise the two message arguments fill <arg> and <arg2> in the
                // message, or become the popup title when the message has no matching placeholder.
                // The second argument wins the title when neither placeholder is present.
                if (message_argument != null && message_argument != "")
                {
                    if (type == "comment" || type == "user_mention")
                    {
                        notification.targetId = Int32.Parse(message_argument);
                    }
                    else if (type == "challenge_share" || type == "game_share")
                    {
                        notification.targetId = Int32.Parse(message);
                        fixedText = fixedText.Replace("<arg2>", message_argument);
                    }
                    else
                    {
                        if (fixedMessage.Contains("<arg>"))
                        {
                            fixedMessage = fixedMessage.Replace("<arg>", message_argument);
                        }
                        else
                            notification.messageTitle = message_argument;

                        if (message_argument_2 != null && message_argument_2 != "")
                        {
                            if (fixedMessage.Contains("<arg2>"))
                            {
                                fixedMessage = fixedMessage.Replace("<arg2>", message_argument_2);
                            }
                            else
                                notification.messageTitle = message_argument_2;
                        }
                    }
                }

                // Pulls one link out of the message into notification.url and marks its place with
                // colour tags. Searches run on a lowercased copy so the tags match in any letter
                // case, and the substrings are taken from the original so the link keeps its
                // letter case.
                if (fixedMessage != null && fixedMessage.Contains("http"))
                {
                    string messageCopy = fixedMessage.ToLower();
                    int anchor = messageCopy.IndexOf("<a href=" + (char)34);
                    if (anchor != -1) //check for html type url
                    {
                        // "<a href=" followed by a double quote is 9 characters long, so the link
                        // starts 9 characters after the anchor and runs to the next double quote.
                        // For "See <a href=\"…\">here</a> now" the url is the quoted part and the
                        // message becomes "See " plus "here" wrapped in colour tags, followed by "
                        // now".
                        int urlStart = anchor + 9;
                        int urlEnd = messageCopy.IndexOf("" + (char)34, urlStart);
                        notification.url = fixedMessage.Substring(urlStart, urlEnd - urlStart);
                        // repopulate message

                        int urlDisplayStart = messageCopy.IndexOf(">", urlStart);
                        int urlDisplayEnd = messageCopy.IndexOf("</a>", urlStart);
                        if ((urlDisplayStart != -1) && (urlDisplayEnd != -1))
                        {
                            urlDisplayStart = urlDisplayStart + 1;
                            string urlDisplay = fixedMessage.Substring(urlDisplayStart, urlDisplayEnd - urlDisplayStart);
                            fixedMessage = fixedMessage.Substring(0, anchor) + "[c][00ADA8]" + urlDisplay + "[-][/c]" + fixedMessage.Substring(urlDisplayEnd + 4);
                        }
                    }
                    else
                    {
                        // no html tag so manually find http and add link tags
                        int locToBePlacedStart = fixedMessage.IndexOf("http");
                        // Without an anchor tag, the link runs from the first "http" to the next
                        // space, or to the end of the message. The closing tag is inserted first,
                        // so the start index is still valid when the opening tag goes in.
                        int locToBePlacedEnd = fixedMessage.IndexOf(' ', locToBePlacedStart);
                        if (locToBePlacedEnd == -1)
                        {
                            locToBePlacedEnd = fixedMessage.Length;
                        }
                        notification.url = fixedMessage.Substring(locToBePlacedStart, locToBePlacedEnd - locToBePlacedStart);
                        fixedMessage = fixedMessage.Insert(locToBePlacedEnd, "[-][/c]"); // closing part
                        fixedMessage = fixedMessage.Insert(locToBePlacedStart, "[c][0066ff]"); // opening styles

                    }
                }
                notification.text = fixedText;
                notification.message = fixedMessage;

                // Construct icon since it's a URL
                if (type == "comment")
                {
                    // Fix broken icon URLs from the server
                    if (icon_url == null || icon_url == "")
                        icon_url = "atlas://mm_1";

                    if (icon_url.StartsWith("atlas://"))
                        notification.pictureName = icon_url.Substring(8);
                    else
                        notification.pictureName = icon_url;
                }
                else if (icon_url != null && icon_url.Contains("http"))
                {
                    notification.custom_icon = true;
                    StartCoroutine(LoadNotificationIcon(icon_url, id));
                }
                // Challenge results received from the server update the stored challenge state in
                // the background. localAssessment skips this for results produced on the device.
                if (!localAssessment && (type == "challenge_pass" || type == "challenge_fail"))
                {
                    StartCoroutine(PassOrFailChallenge(notification.targetId, notification.target_uid, type == "challenge_pass" ? "pass" : (type == "challenge_fail" ? "fail" : ""), notification.message));
                }
                // Each shared challenge id is added to the waiting missions once. HandleReplies
                // detects the change in size and refreshes them.
                if (type == "challenge_share" && !SocialManager.Instance.waitingMissions.Contains(notification.targetId))
                {
                    SocialManager.Instance.waitingMissions.Add(notification.targetId);
                }

                // While the shape editor is open, everything except mesh notifications waits in
                // the queue. null is returned, so the caller does not treat the item as shown.
                if ((ShapeManager.Instance && ShapeManager.Instance.isEditorEnabled && type != "mesh_ready" && type != "mesh_uploaded"))
                {
                    queuedNotifications.Add(notification);
                    return null;
                }
                inAppNotifications.Add(notification);
                return notification;
            }
        }

        /// <summary>
        /// Moves every queued notification into the banner list, keeping their order, and starts
        /// the banner if it is not already running. Does nothing when the queue is empty.
        /// </summary>
        public void AddQueuedNotifications()
        {
            if (queuedNotifications.Count > 0)
            {
                inAppNotifications.AddRange(queuedNotifications);
                queuedNotifications.Clear();
                if (!_displayingInAppNotifications)
                    ShowInAppNotifications();
            }
        }

        public void OutOfDateResponse(bool wantsNewVersion)
        {
            if (wantsNewVersion)
            {
                SocialManager.Instance.OpenCyneRaOnDeviceStore();
            }
        }

        /// <summary>
        /// Makes the given notification the next one shown. The current pointer is set to the entry
        /// before it, so the advance in ShowInAppNotifications lands on the target. For [A, B, C],
        /// B points the banner at A; A points it at C, which wraps round to A; a notification not
        /// in the list also points at C, so the first entry is shown. If the banner is already
        /// visible only the pointer moves, and the next scroll shows the target.
        /// </summary>
        public void ShowSpecificNotification(InAppNotification notification)
        {
            if (inAppNotifications.Count > 1)
            {
                int notificationIndex = 0;
                int notificationToLoadIndex = inAppNotifications.IndexOf(notification);
                if (notificationToLoadIndex > 0)
                {
                    notificationIndex = notificationToLoadIndex - 1;
                }
                else
                    notificationIndex = inAppNotifications.Count - 1;

                currentlyDisplayedInAppNotification = inAppNotifications[notificationIndex];
            }
            ShowInAppNotifications();
        }
        /// <summary>
        /// Advances currentlyDisplayedInAppNotification to the next entry, wrapping to 0. A null or
        /// no-longer-listed current gives index -1, so the first entry is chosen. With three
        /// entries and the current at index 2, the next index is 3, which wraps to 0. Returns false
        /// only when the list is empty.
        /// </summary>
        private bool SetNextInAppNotification(bool updateDisplayed)
        {
            if (inAppNotifications.Count == 0)
            {
                return false;
            }

            int index = currentlyDisplayedInAppNotification == null ? -1 : inAppNotifications.IndexOf(currentlyDisplayedInAppNotification);
            int displayedId = currentlyDisplayedInAppNotification == null ? -1 : currentlyDisplayedInAppNotification.id;

            int nextIndex = index + 1;
            if (nextIndex >= inAppNotifications.Count)
            {
                nextIndex = 0; // Restart our scroll through notifications
            }

            currentlyDisplayedInAppNotification = inAppNotifications[nextIndex];

            if (updateDisplayed)
            {
                // The banner is animated only when the shown item actually changes or the banner
                // is hidden. It shrinks to zero height over 0.75 s, then RevealNextNotification
                // fills in the new content and grows it back.
                if (displayedId != currentlyDisplayedInAppNotification.id || !inAppNotificationObject.activeSelf)
                {
                    iTween.ScaleTo(inAppNotificationObject, iTween.Hash(
                        "y", 0,
                        "time", 0.75f,
                        "easetype", iTween.EaseType.easeInQuad,
                        "oncomplete", "RevealNextNotification",
                        "oncompletetarget", gameObject
                    ));

                    foreach (var col in notificationColliders)
                        col.enabled = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tween completion callback, found by name through iTween's oncomplete.
        /// </summary>
        private void RevealNextNotification()
        {
            UpdateCurrentNotification();
        }

        /// <summary>
        /// Empties the banner list and the closed-id record, destroys every cached icon texture and
        /// clears the current pointer. The queue is left as it is.
        /// </summary>
        public void ClearInAppNotifications()
        {
            inAppNotifications.Clear();
            notificationIdsClosed.Clear();
            foreach (int key in inAppNotificationIcons.Keys)
            {
                Destroy(inAppNotificationIcons[key]);
            }
            inAppNotificationIcons.Clear();
            currentlyDisplayedInAppNotification = null;
        }

        /// <summary>
        /// Starts the banner if the place allows it and the banner is not already active. The shown
        /// item advances from the current pointer, and the opening tween and content update run
        /// only if the item changed or the banner was collapsed.
        /// </summary>
        public void ShowInAppNotifications()
        {
            if (!IsInValidPlaceForNotification())
                return;
            // We're already running notifications
            if (inAppNotificationObject.activeSelf)
                return;

            int displayedId = currentlyDisplayedInAppNotification == null ? -1 : currentlyDisplayedInAppNotification.id;

            if (!SetNextInAppNotification(false))
            {
                return;
            }
            // The scroll timer starts from the moment the banner appears, so the first rotation
            // comes a full notificationScrollTime later.
            _lastNotificationScroll = Time.time;
            _displayingInAppNotifications = true;
            inAppNotificationObject.SetActive(true);
            if (displayedId != currentlyDisplayedInAppNotification.id || inAppNotificationObject.transform.localScale.y == 0.0f)
            {
                _inAppNotificationTweener.ResetToBeginning();
                _inAppNotificationTweener.PlayForward();
                UpdateCurrentNotification();
            }
        }

        /// <summary>
        /// Stops the banner at once, without animation. The TweenScale is disabled and the height
        /// is set to zero, so the next ShowInAppNotifications sees a collapsed banner and plays the
        /// opening again.
        /// </summary>
        public void HideInAppNotifications()
        {
            if (inAppNotificationObject == null)
                return;

            _displayingInAppNotifications = false;
            inAppNotificationObject.GetComponent<TweenScale>().enabled = false;
            inAppNotificationObject.transform.localScale = new Vector3(1, 0, 1);
            inAppNotificationObject.SetActive(false);
        }

        /// <summary>
        /// Copies the current notification into the banner. A custom icon shows the downloaded
        /// texture, if it has arrived, instead of the atlas sprite and its background. If the
        /// banner is below full height it grows to full height over 0.33 s with a sound, and
        /// NotificationTweenComplete re-enables the clicks. Requires
        /// currentlyDisplayedInAppNotification to be non-null.
        /// </summary>
        private void UpdateCurrentNotification()
        {
            inAppNotificationLabel.text = currentlyDisplayedInAppNotification.text;
            inAppNotificationTexture.gameObject.SetActive(currentlyDisplayedInAppNotification.custom_icon);
            inAppNotificationIcon.gameObject.SetActive(!currentlyDisplayedInAppNotification.custom_icon);
            inAppNotificationIconBackground.gameObject.SetActive(!currentlyDisplayedInAppNotification.custom_icon);

            if (currentlyDisplayedInAppNotification.custom_icon)
            {
                // The icon may still be downloading. LoadNotificationIcon assigns it when it
                // arrives if this notification is still showing.
                if (inAppNotificationIcons.ContainsKey(currentlyDisplayedInAppNotification.id))
                {
                    inAppNotificationTexture.mainTexture = inAppNotificationIcons[currentlyDisplayedInAppNotification.id];
                }
            }
            else
            {
                inAppNotificationIcon.spriteName = GetIconNameForType(currentlyDisplayedInAppNotification.type);
                inAppNotificationIcon.MakePixelPerfect();
            }
            inAppNotificationIconBackground.color = GetIconColourForType(currentlyDisplayedInAppNotification.type);
            if (inAppNotificationObject.transform.localScale.y < 1.0f)
            {
                iTween.ScaleTo(inAppNotificationObject, iTween.Hash(
                    "y", 1,
                    "time", 0.33f,
                    "easetype", iTween.EaseType.easeOutQuad,
                    "oncomplete", "NotificationTweenComplete",
                    "oncompletetarget", gameObject
                ));

                MasterAudio.PlaySoundAndForget("NewNotification");
            }
            inAppNotificationIcon.MakePixelPerfect();
        }

        /// <summary>
        /// Tween completion callback, found by name, that turns the clicks back on once the banner
        /// is fully open.
        /// </summary>
        private void NotificationTweenComplete()
        {
            foreach (var col in notificationColliders)
                col.enabled = true;
        }

        /// <summary>
        /// Looks up the sprite for a type in the inspector list. An unlisted type gives "", and its
        /// background gets white from GetIconColourForType.
        /// </summary>
        private string GetIconNameForType(string type)
        {
            foreach (NotificationType notificationType in notificationTypes)
            {
                if (notificationType.typeName == type)
                    return notificationType.iconName;
            }

            return "";
        }

        private Color GetIconColourForType(string type)
        {
            foreach (NotificationType notificationType in notificationTypes)
            {
                if (notificationType.typeName == type)
                    return notificationType.iconColor;
            }

            return Color.white;
        }

        /// <summary>
        /// Downloads a notification icon through SocialManager and reads the result from its
        /// texture cache, keyed by address. A failed download is replaced by a blank 4x4 texture so
        /// the banner always has something to show. Only the first texture for an id is kept.
        /// </summary>
        private IEnumerator LoadNotificationIcon(string address, int notificationId)
        {
            yield return SocialManager.Instance.LoadTexturePerformQuery(address, "", 2, false);
            var good_texture = SocialManager.Instance.m_dRequestedTextures[address];

            if (good_texture == null)
            {
                good_texture = new Texture2D(4, 4);
            }
            good_texture.name = "Notification icon";
            if (!inAppNotificationIcons.ContainsKey(notificationId))
                inAppNotificationIcons.Add(notificationId, good_texture);

            if (currentlyDisplayedInAppNotification != null && currentlyDisplayedInAppNotification.id == notificationId)
            {
                inAppNotificationTexture.mainTexture = inAppNotificationIcons[notificationId];
            }
        }

        /// <summary>
        /// Called from the close button component closing a Notification from the list.
        /// </summary>
        public void CloseNotificationButtonPressed()
        {
            // Review prompts log their test key. Every other type logs its type name in the event.
            if (currentlyDisplayedInAppNotification.type == "prompt_to_review")
            {
                AnalyticsManager.Instance.LogEvent("Notifications:CloseReview", currentlyDisplayedInAppNotification.ab_key);
            }
            else
                AnalyticsManager.Instance.LogEvent("Notifications:Close:" + currentlyDisplayedInAppNotification.type);
            // fromButton lets CloseNotification show the follow-up chatbot answer for the closed
            // item.
            CloseNotification(-1, true);
        }

        /// <summary>
        /// A notification has been closed by the user.
        /// </summary>
        /// <param name="forcedId">The id of the closed notification.</param>
        public void CloseNotification(int forcedId = -1, bool fromButton = false, bool wasViewed = false)
        {
            // Any close releases the scroll lock set by the file-input clicks.
            scrollLocked = false;
            // If we've just unlocked all designs etc notification it has no id so just return
            if (forcedId == -1 && currentlyDisplayedInAppNotification == null)
                return;

            // -1 means the notification currently in the banner.
            int notificationId = forcedId == -1 ? currentlyDisplayedInAppNotification.id : forcedId;

            // Ids -99 and -97 are never recorded as closed. Every other id is, including other
            // negative ones.
            if (notificationId != -99 && notificationId != -97)
            {
                notificationIdsClosed.Add(notificationId);
            }

            // Non-negative ids are server notifications. They are removed by id and closed on the
            // server with wasViewed. Negative ids exist only on the device, so the current banner
            // object is removed directly and the server is not told.
            if (notificationId >= 0)
            {
                // Hook to allow display of next chatbot response (if applicable)
                if (fromButton)
                {
                    // When closed by the button, a notification that carries a question also
                    // places its question and answer in the question panel, and the panel's table
                    // is asked to re-lay itself out.
                    foreach (InAppNotification notification in inAppNotifications)
                    {
                        if (notification.id == notificationId && !string.IsNullOrEmpty(notification.question))
                        {
                            UserSettings.Instance.ShowChatbotResponse(notification.message, notification.question);
                            UserSettings.Instance.askAQuestionGridTransform.GetComponent<UITable>().repositionNow = true;
                        }
                    }
                }
                RemoveNotificationWithId(notificationId);
            }
            else
                inAppNotifications.Remove(currentlyDisplayedInAppNotification);

            if (inAppNotificationIcons.ContainsKey(notificationId))
            {
                Destroy(inAppNotificationIcons[notificationId]);
                inAppNotificationIcons.Remove(notificationId);
            }
            if (notificationId >= 0)
            {
                SocialManager.Instance.CloseInAppNotification(notificationId, wasViewed);
            }

            // With the pointer cleared, SetNextInAppNotification starts again from the first
            // remaining entry. If none remain the banner hides. Otherwise the content is swapped
            // without the shrink animation.
            currentlyDisplayedInAppNotification = null;
            if (!SetNextInAppNotification(false))
            {
                HideInAppNotifications();
                return;
            }
            UpdateCurrentNotification();
        }

        /// <summary>
        /// Removes the first entry with this id. The loop stops right after the removal, so the
        /// enumerator is never advanced over the changed list.
        /// </summary>
        private void RemoveNotificationWithId(int id)
        {
            foreach (InAppNotification notification in inAppNotifications)
            {
                if (notification.id == id)
                {
                    inAppNotifications.Remove(notification);
                    break;
                }
            }
        }


        /// <summary>
        /// Maps a filter name to a fixed group number from 0 to 8, with -1 for anything else. These
        /// numbers are separate from the indices returned by GetGroupIdFromName.
        /// </summary>
        private int GetGroupFromName(string groupName)
        {
            if (groupName == "CyneRa")
                return 0;
            else if (groupName == "Teacher")
                return 1;
            else if (groupName == "News")
                return 2;
            else if (groupName == "Likes")
                return 3;
            else if (groupName == "Comments")
                return 4;
            else if (groupName == "Mentions")
                return 5;
            else if (groupName == "Invites")
                return 6;
            else if (groupName == "Sales")
                return 7;
            else if (groupName == "Followers")
                return 8;
            return -1;
        }

        public void SelectGroupFilter(string groupName)
        {
            GetGroupFromName(groupName);
        }

        /// <summary>
        /// Dispatches a click on the banner by the current notification's type. The click fields
        /// are set first because handlers such as OpenTargetDesign read
        /// lastNotificationTypeClicked. Most cases close the notification as viewed. Competition,
        /// share, teacher_challenge and the file-ready types leave it in the list.
        /// </summary>
        public void OnInAppNotificationClicked()
        {
            lastNotificationTypeClicked = currentlyDisplayedInAppNotification.type;
            Competition.Instance.browsingCompetitionEntries = false;
            lastNotificationClickedWasChatbot = currentlyDisplayedInAppNotification.chatbotResponse;
            lastNotificationClickWasEffortReward = currentlyDisplayedInAppNotification.name == "EffortReward";
            // Direct messages are logged by name and every other type by type name. Review prompts
            // are logged separately in their own case.
            if (currentlyDisplayedInAppNotification.type == "direct_message")
            {
                AnalyticsManager.Instance.LogEvent("Notifications:Open:" + currentlyDisplayedInAppNotification.name);
            }
            else if (currentlyDisplayedInAppNotification.type != "prompt_to_review")
                AnalyticsManager.Instance.LogEvent("Notifications:Open:" + currentlyDisplayedInAppNotification.type);

            switch (currentlyDisplayedInAppNotification.type)
            {
                case "competition":
                    Competition.Instance.OnCompetitionNotificationClicked();
                    break;

                case "liked":
                case "comment":
                case "featured":
                case "user_mention":
                case "design_hot":
                case "design_hot_school":
                // OpenTargetDesign closes the notification itself, but only when the design is
                // already known on the device.
                case "new_followed_design":
                    // Only group notifications are open messages now
                    OpenTargetDesign();
                    break;
                case "liked_multiple":
                case "comment_multiple":
                case "mesh_uploaded":
                    CloseNotification(-1, false, true);
                    break;
                case "mesh_ready":
                    OpenImportedMesh();
                    break;
                // Chatbot answers open the question panel, EffortReward messages open the message
                // list, and anything else shows the message in a popup that also closes it.
                case "message":
                case "direct_message":
                    // Always new message type from server now.
                    if (currentlyDisplayedInAppNotification.chatbotResponse)
                    {
                        OpenChatbotResponse(currentlyDisplayedInAppNotification.message, currentlyDisplayedInAppNotification.question);
                    }
                    else if (currentlyDisplayedInAppNotification.name == "EffortReward")
                    {
                        OpenMessages("CyneRa");
                        CloseNotification(-1, false, true);
                    }
                    else
                    {
                        ShowMessage();
                    }

                    break;
                case "graphics_change":
                // Both types take the user to the settings on the profile tab unless the settings
                // are already open. From the editor, leaving the editor replaces opening the
                // settings.
                case "set_password":
                    if (!UserSettings.Instance.settingsSettings.activeInHierarchy)
                    {
                        if (ShapeManager.Instance.isEditorEnabled)
                            DesignManager.Instance.LeaveEditor(false, false, false, false, null, true, false, false);
                        else
                        {
                            UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
                            UserSettings.Instance.buttonSettings.OnClick();
                        }
                        if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                            LoginManager.Instance.OnBackButtonClicked();

                        ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
                        HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);
                    }
                    CloseNotification(-1, false, true);
                    break;
                case "tokens":
                    OpenMessages("Teacher");
                    CloseNotification(-1, false, true);
                    break;
                case "in_school_prompt":
                    PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.SchoolDetails, PopupType.enter_email);
                    CloseNotification(-1, false, true);
                    break;
                case "teacher_challenge":
                    break;
                // The three challenge result types share one flow. The target design uid is kept
                // for OpenChallenge, the answer is asked in a yes/no popup whose escaped "\n"
                // sequences become real line breaks, and the notification is closed.
                case "challenge_pass":
                    AnalyticsManager.Instance.LogEvent("Notifications:OpenChallengePass");
                    currentDesignUID = currentlyDisplayedInAppNotification.target_uid;
                    PopupManager.Instance.ShowYesNoPopup(currentlyDisplayedInAppNotification.text, currentlyDisplayedInAppNotification.message.Replace("\\n", "\n"), LanguageManager.Instance.GetTextValue("ButtonYes"), LanguageManager.Instance.GetTextValue("ButtonNo"), gameObject, "OpenChallenge", PopupType.message, 10);
                    CloseNotification(-1, false, true);
                    break;
                case "challenge_fail":
                    AnalyticsManager.Instance.LogEvent("Notifications:OpenChallengeFail");
                    currentDesignUID = currentlyDisplayedInAppNotification.target_uid;
                    PopupManager.Instance.ShowYesNoPopup(currentlyDisplayedInAppNotification.text, currentlyDisplayedInAppNotification.message.Replace("\\n", "\n"), LanguageManager.Instance.GetTextValue("ButtonYes"), LanguageManager.Instance.GetTextValue("ButtonNo"), gameObject, "OpenChallenge", PopupType.message, 10);
                    CloseNotification(-1, false, true);
                    break;
                case "challenge_feedback":
                    AnalyticsManager.Instance.LogEvent("Notifications:OpenChallengeFeedback");
                    currentDesignUID = currentlyDisplayedInAppNotification.target_uid;
                    PopupManager.Instance.ShowYesNoPopup(currentlyDisplayedInAppNotification.text, currentlyDisplayedInAppNotification.message.Replace("\\n", "\n"), LanguageManager.Instance.GetTextValue("ButtonYes"), LanguageManager.Instance.GetTextValue("ButtonNo"), gameObject, "OpenChallenge", PopupType.message, 10);
                    CloseNotification(-1, false, true);
                    break;
                case "challenge_share":
                case "game_share":
                    ChallengeManager.Instance.OpenChallengeById(currentlyDisplayedInAppNotification.targetId);
                    break;
                case "prompt_to_review":
                    AnalyticsManager.Instance.LogEvent("Notifications:OpenReview", currentlyDisplayedInAppNotification.ab_key);
                    PopupManager.Instance.ShowYesNoPopup("Question", currentlyDisplayedInAppNotification.message, LanguageManager.Instance.GetTextValue("ButtonYes"), LanguageManager.Instance.GetTextValue("ButtonNo"), gameObject, "ThisUserLovesTheApp", PopupType.message, 10, true);
                    CloseNotification(-1, false, true);
                    break;
                // The scroll lock keeps this banner in place while the file-input panel is open.
                // The next CloseNotification releases it.
                case "design_stl_ready":
                    scrollLocked = true;

                    StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Stl));
                    break;
                case "design_zip_ready":
                    scrollLocked = true;
                    StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Zip));
                    break;
                case "auto_update":
                    // The info popup appears only when the text contains "restart".
                    if (currentlyDisplayedInAppNotification.text.Contains("restart"))
                    {
                        PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitleUpdated"), LanguageManager.Instance.GetTextValue("PopupContentUpdated"), LanguageManager.Instance.GetTextValue("ButtonOk"));
                    }
                    CloseNotification(-1, false, true);
                    break;
                case "makers_promise":
                    PopupManager.Instance.ShowPromisePopup();
                    CloseNotification(-1, false, true);
                    break;
            }
        }

        /// <summary>
        /// Applies a pass or fail result to the stored challenge. It looks in the curriculum first,
        /// and otherwise fetches the custom challenge and reads it from ChallengeManager's cache.
        /// If the challenge is still unknown nothing changes. When the curriculum map is open on
        /// the challenge tab, it also reloads the list for designs whose challengeType is 1 or 16.
        /// </summary>
        public IEnumerator PassOrFailChallenge(int challengeId, string designUID, string status, string message)
        {
            var challenge = MakerAssets.Instance.GetCurriculumChallenge(challengeId);
            if (challenge == null)
            {
                yield return ChallengeManager.Instance.GetCustomChallenge(challengeId);
                challenge = null;
                if (ChallengeManager.Instance.customChallenges.ContainsKey(challengeId))
                    challenge = ChallengeManager.Instance.customChallenges[challengeId];
            }

            if (challenge != null)
            {
                var assessment = challenge.UserChallenge?.assessment;
                // If the user challenge has no assessment, one is built from the notification.
                // ResultIndex is 2 for "fail" and 0 for anything else.
                if (assessment == null)
                {
                    assessment = new DataModel.DataModelAssessment();
                    assessment.ChallengeId = challengeId;
                    assessment.Feedback = message;
                    assessment.ResultIndex = status == "fail" ? 2 : 0;
                }

                MakerAssets.Instance.UpdateUserChallenge(challenge, SocialManager.Instance.m_nUserID, designUID, status, assessment);

                //refresh top 5 challenges
                if (HomeMenu.Instance.challengeTab.isSelected && ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.curriculumChallenges && ChallengeManager.Instance.challengeMap.activeSelf)
                {
                    var design = DesignManager.Instance.GetDesign(designUID);
                    if (design != null)
                    {
                        if (design.challengeType == 1 || design.challengeType == 16)
                        {
                            ChallengeManager.Instance.ClearChallenges();
                            ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.curriculumChallenges;
                            if (ChallengeManager.Instance.locationsFetchedThisSession[(int)ChallengeManager.Instance.currentLocation] && designUID != "")
                                ChallengeManager.Instance.currentLoadedChallenges = ChallengeManager.Instance.currentLocation;
                            ChallengeManager.Instance.challenges = MakerAssets.Instance.GetChallenges(1, SocialManager.Instance.curriculum);
                            OpenChallengeList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false while any blocking state is active: a checkpoint, login, settings, any
        /// popup, mesh import or upload, the level-up stinger, masked makers, editor grouping,
        /// boolean or snapping modes, the shape panel editor, step completion, a tutorial, a game
        /// being played, local assessment panels or a video challenge. Update calls this every
        /// frame to both show and hide the banner.
        /// </summary>
        public bool IsInValidPlaceForNotification()
        {
            if (ChallengeManager.Instance && ChallengeManager.CheckpointActive)
                return false;
            // Prevent from appearing during login process
            if (LoginManager.Instance.inLoginProcess)
                return false;
            // Prevent from appearing while in settings
            if (UserSettings.Instance.settingsSettings.activeSelf)
                return false;
            // Don't popup notifications if a popup is in view as they are draggable
            if (PopupManager.Instance.CurrentPopup != null || PopupManager.Instance.currentTextPopup != null)
                return false;

            // Don't show notifications while the mesh import panel is open
            if (MeshImporter.Instance.panel.activeInHierarchy)
                return false;

            if (LevelUpStinger.Instance.IsVisible)
                return false;

            // Don't show notifications while masked maker panel is active
            if (MaskedMakers.Instance.AreVisible)
                return false;

            // Don't show notifications while grouping, boolean or snapping is active in the editor
            if (ShapeManager.Instance.groupingActive || ShapeManager.Instance.booleanMode != DataModel.ModifierType.Empty
                || ShapeManager.Instance.SnappingActive)
                return false;

            if (ShapePanelManager.Instance != null)
            {
                if (ShapePanelManager.Instance.panelEditor.activeSelf)
                    return false;
            }
            // Don't open them while in step completion panel
            if (CompleteStepsHandler.Instance.completeMasterPanel.activeSelf)
                return false;

            // Don't open them while uploading stl file
            if (MeshImporter.Instance != null)
            {
                if (MeshImporter.Instance.uploadProgressObject.activeSelf)
                    return false;
            }

            if (PopupTutorials.Instance != null)
            {
                if (PopupTutorials.Instance.PopupTutorialActive)
                    return false;
            }

            if (GameMaker.Instance.ActiveGame != null)
            {
                if (GameMaker.Instance.gameState == GameState.Playing)
                    return false;
            }

            if (LocalAssessmentManager.Instance.PasswordPanel.activeInHierarchy || LocalAssessmentManager.Instance.LocalAssessmentPanel.activeInHierarchy)
                return false;
            if (ChallengeManager.Instance != null && ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.video)
                return false;

            return true;
        }
        /// <summary>
        /// Callback from the review question, found by name. Yes asks whether the user will rate
        /// the app and leads to WriteAReview. No opens the feedback text popup.
        /// </summary>
        public void ThisUserLovesTheApp(bool lovesIt)
        {
            var LM = LanguageManager.Instance;
            if (lovesIt)
            {
                PopupManager.Instance.ShowYesNoPopup("Question", "That's great! Will you take a minute to rate CyneRa for us? Together we can create a whole world of Makers!", LM.GetTextValue("ButtonYes"), LM.GetTextValue("ButtonNo"), gameObject, "WriteAReview", PopupType.message, 10, true);

            }
            else PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.Feedback, PopupType.message);
        }

        public void WriteAReview(bool willWrite)
        {
            if (willWrite)
                SocialManager.Instance.OpenCyneRaOnDeviceStore();
        }

        /// <summary>
        /// Opens a design in the gallery view, by default the target of the current notification.
        /// From the editor it only leaves the editor. Own designs open under the my-designs tab and
        /// others under the gallery tab. If the design is known on the device, its cover is fetched
        /// when missing and, for comment clicks, newer comments are requested, then the
        /// notification closes. If it is unknown, a full-screen loader shows while the design is
        /// previewed from the server.
        /// </summary>
        public void OpenTargetDesign(DesignInfo designInfo = null, bool isFromChallengeTop5 = false)
        {
            if (designInfo == null)
                designInfo = DesignManager.Instance.GetDesign(currentlyDisplayedInAppNotification.target_uid);
            DesignManager.Instance.selectedDesign = designInfo;
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                DesignManager.Instance.LeaveEditor(true);
            }
            else
            {
                if (DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID)
                {
                    if (!HomeMenu.Instance.myDesignsTab.isSelected)
                    {
                        HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
                        HomeMenu.Instance.OpenTab(HomeMenu.Instance.myDesignsTab, true);
                        ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
                    }
                    DesignManager.Instance.selectedDesign = designInfo;
                    DesignManager.Instance.ShowSelectedGalleryItem(DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.hasReplayData);
                }
                else
                {
                    if (!HomeMenu.Instance.galleryTab.isSelected)
                    {
                        HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                        HomeMenu.Instance.OpenTab(HomeMenu.Instance.galleryTab, true);
                        ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
                    }
                    DesignManager.Instance.selectedDesign = designInfo;
                    EventManager.EnableHomeScreenCameras(true, false, false);
                    DesignManager.Instance.ShowSelectedGalleryItem(DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.hasReplayData);
                }
                if (DesignManager.Instance.selectedDesign != null)
                {
                    if (DesignManager.Instance.selectedDesign.GetThumbnailSnapshot() == null && DesignManager.Instance.selectedDesign.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
                        StartCoroutine(SocialManager.Instance.GetCoverPicture(DesignManager.Instance.selectedDesign, false, false, SelectedGalleryItem.Instance.gameObject));
                    if (lastNotificationTypeClicked == "comment" || lastNotificationTypeClicked == "user_mention")
                    {
                        // The comment ids already loaded are joined with commas and sent as
                        // exclusions, so only missing comments are fetched. The notification's
                        // targetId (the comment id) is passed along with them.
                        string[] commentListOnSelectedGalleryItem = new string[DesignManager.Instance.selectedDesign.commentList.Count];
                        for (int i = 0; i < DesignManager.Instance.selectedDesign.commentList.Count; i++)
                        {
                            commentListOnSelectedGalleryItem[i] = DesignManager.Instance.selectedDesign.commentList[i].id.ToString();
                        }
                        string commentExclusions = string.Join(",", commentListOnSelectedGalleryItem);
                        if(DesignManager.Instance.selectedDesign.globalUID != string.Empty)
                            SocialManager.Instance.GetComments(DesignManager.Instance.selectedDesign.globalUID, 10, commentExclusions, HandleSocialEvents.Instance.gameObject, currentlyDisplayedInAppNotification.targetId);
                    }
                    CloseNotification(-1, false, true);
                }
                else
                {
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
                    // The load reason is ViaChallengeWeb for the challenge top-five path,
                    // ViaMessage after a comment or mention click, and ViaNotification otherwise.
                    SelectedGalleryItem.Instance.loadReason = isFromChallengeTop5 ? SelectedGalleryItem.enuLoadReason.ViaChallengeWeb : ((lastNotificationTypeClicked == "comment" || lastNotificationTypeClicked == "user_mention") ? SelectedGalleryItem.enuLoadReason.ViaMessage : SelectedGalleryItem.enuLoadReason.ViaNotification);
                    StartCoroutine(SocialManager.Instance.PreviewDesign(designInfo == null ? currentlyDisplayedInAppNotification.target_uid : designInfo.globalUID, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));
                }
            }
            // Reset on every call, whichever path was taken.
            ChallengeManager.Instance.cameThroughChallenge = false;

        }
        /// <summary>
        /// Brings up the challenge screen. It closes the shape explorer and the competition zone
        /// first. When leaving the editor, the challenge screen itself is not shown here.
        /// </summary>
        public void OpenChallengeList(int challengeId = -1)
        {
            bool closeCompetition = true;
            if (ShapeExplorer.Instance.rootObject.activeInHierarchy)
                ShapeExplorer.Instance.Close();
            if (ShapeManager.Instance.isEditorEnabled)
            {
                DesignManager.Instance.LeaveEditor(true);
                closeCompetition = false;
            }
            else if (Competition.Instance.zonePanel.activeSelf)
            {
                Competition.Instance.DisplayCompetitionZone(false, false, true);
            }
            if (!HomeMenu.Instance.challengeTab.isSelected)
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
            if (closeCompetition)
                ChallengeManager.Instance.ShowChallengeScreen(false, challengeId);
        }

        /// <summary>
        /// Yes/no callback from the challenge result popup, found by name. The condition is opt, or
        /// else an open curriculum map. A remembered design with challengeType 1 reloads the
        /// curriculum list, any other known design opens that design, and no remembered uid reloads
        /// the list and centres on the last challenge.
        /// </summary>
        public void OpenChallenge(bool opt)
        {
            //specifically refresh top 5 challenges
            if (opt || ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.curriculumChallenges && ChallengeManager.Instance.challengeMap.activeSelf)
            {
                if (!string.IsNullOrEmpty(currentDesignUID))
                {
                    var design = DesignManager.Instance.GetDesign(currentDesignUID);
                    if (design != null && design.challengeType == 1)
                    {
                        ChallengeManager.Instance.ClearChallenges();
                        ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.curriculumChallenges;
                        if (ChallengeManager.Instance.locationsFetchedThisSession[(int)ChallengeManager.Instance.currentLocation] && currentDesignUID != "")
                            ChallengeManager.Instance.currentLoadedChallenges = ChallengeManager.Instance.currentLocation;
                        ChallengeManager.Instance.challenges = MakerAssets.Instance.GetChallenges(1, SocialManager.Instance.curriculum);
                        OpenChallengeList();
                    }
                    else if (design != null)
                    {
                        OpenTargetDesign(design);
                    }
                }
                else
                {
                    ChallengeManager.Instance.ClearChallenges();
                    ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.curriculumChallenges;
                    ChallengeManager.Instance.challenges = MakerAssets.Instance.GetChallenges(1, SocialManager.Instance.curriculum);
                    OpenChallengeList();
                    ChallengeManager.Instance.CenterOnLastChallenge();
                }
            }
        }
        /// <summary>
        /// The mesh URL is the asset root, then "mesh/", the first two characters of the uid as a
        /// folder, then the uid with ".msh". A uid starting "ab" is found under "mesh/ab/". The uid
        /// must have at least two characters.
        /// </summary>
        private void OpenImportedMesh()
        {
            MeshImporter.Instance.OpenMesh(currentlyDisplayedInAppNotification.id, currentlyDisplayedInAppNotification.target_uid, (SocialManager.Instance.m_sAssetRootUrl + "mesh/" + currentlyDisplayedInAppNotification.target_uid.Substring(0, 2) + "/" + currentlyDisplayedInAppNotification.target_uid + ".msh"));
        }

        /// <summary>
        /// Shows the message in an info popup with its link, titled by messageTitle or a localized
        /// default. The two teacher prompt names open a separate view popup instead. Either way the
        /// notification closes as viewed.
        /// </summary>
        private void ShowMessage()
        {
            LanguageManager LM = LanguageManager.Instance;
            string popupTitle = String.IsNullOrEmpty(currentlyDisplayedInAppNotification.messageTitle) ? LM.GetTextValue("PopupTitleMessage") : currentlyDisplayedInAppNotification.messageTitle;
            if (currentlyDisplayedInAppNotification.name == "IsTeacherPrompt2" || currentlyDisplayedInAppNotification.name == "IsTeacherPrompt1")
            {
                Custom.Tool.PopupGenerator.ShowViewPopup("TeacherTrialPopup", null);
            }
            else
                PopupManager.Instance.ShowInfoPopup(popupTitle, currentlyDisplayedInAppNotification.message, LM.GetTextValue("ButtonOk"), url: currentlyDisplayedInAppNotification.url);
            CloseNotification(-1, false, true);
        }

        /// <summary>
        /// Opens the message list on the given filter. From the editor it only leaves the editor
        /// and returns. Otherwise it opens the profile messages if needed and checks that the panel
        /// really opened before it selects the filter in both the scroller and the filter popup.
        /// </summary>
        private void OpenMessages(string filter = "CyneRa")
        {
            if (Competition.Instance.zonePanel.activeSelf)
            {
                Competition.Instance.DisplayCompetitionZone(false, false, true);
            }
            bool wasSuccessful = true;
            if (ShapeManager.Instance.isEditorEnabled)
            {
                DesignManager.Instance.LeaveEditor(true);
                return;
            }
            else if (!UserSettings.Instance.profileMasterPanel.activeInHierarchy)
            {
                HomeMenu.Instance.OpenTab(HomeMenu.Instance.meTab, false);
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);
                UserSettings.Instance.buttonMessages.OnClick();
                wasSuccessful = UserSettings.Instance.messagesPanel.activeSelf;
            }
            else if (!UserSettings.Instance.buttonMessages.isSelected)
            {
                UserSettings.Instance.buttonMessages.OnClick();
            }
            if (!wasSuccessful)
            {
                Debug.LogError("failed to open messages?");
                return;
            }
            messageScroller.SelectedFilter(filter);
            UserSettings.Instance.buttonMessagesPopup.SetSelectedByTitle(filter);
        }

        /// <summary>
        /// For when the Chatbot notification is clicked as it's separated from the message tab.
        /// </summary>
        private void OpenChatbotResponse(string message, string question)
        {

            if (Competition.Instance.zonePanel.activeSelf)
            {
                Competition.Instance.DisplayCompetitionZone(false, false, true);
            }
            bool wasSuccessful = true;
            if (ShapeManager.Instance.isEditorEnabled)
            {
                DesignManager.Instance.LeaveEditor(true);
                return;
            }
            else if (!UserSettings.Instance.profileMasterPanel.activeInHierarchy)
            {
                HomeMenu.Instance.OpenTab(HomeMenu.Instance.meTab, false);
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);
                wasSuccessful = UserSettings.Instance.profileMasterPanel.activeSelf;
            }
            if (!wasSuccessful)
            {
                readyToFillResponse = true;
                return;
            }
            FillChatbotResponse();
        }

        /// <summary>
        /// Hides the gallery item and fully turns off the home-screen UI camera (object, Camera and
        /// UICamera), then sends every chatbot notification in the list to AddChatbotResponses.
        /// Clearing readyToFillResponse first stops the deferred call from running twice.
        /// </summary>
        public void FillChatbotResponse()
        {
            readyToFillResponse = false;
            DesignManager.Instance.HideSelectedGalleryItem(false, false, true);
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(false);
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = false;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = false;
            List<InAppNotification> chatbotNotifications = new List<InAppNotification>();
            foreach (InAppNotification notification in inAppNotifications)
            {
                // Only chatbot notifications are handed over, and each is closed by
                // AddChatbotResponses.
                if (notification.chatbotResponse)
                    chatbotNotifications.Add(notification);
            }
            StartCoroutine(AddChatbotResponses(chatbotNotifications));
        }

        /// <summary>
        /// Shows a token award popup, there is an event set up to award the tokens and close the notification when the user presses the button.
        /// </summary>
        private void ShowTokenAward(bool teacherGiven)
        {
            // The panel's scale roots are zeroed and their running tweens stopped before scaling
            // up again, so a repeated award replays the animation from the start. The tokens are
            // credited right away and the notification is closed as viewed.
            LanguageManager LM = LanguageManager.Instance;
            ReferenceManagerStart.Instance.tokenPanelMessageLabel.text = currentlyDisplayedInAppNotification.message + " " + LM.GetTextValue("RewardTokensEarned").Replace("<arg>", currentlyDisplayedInAppNotification.tokens.ToString());
            ReferenceManagerStart.Instance.tokenAwardScaleRoot.transform.localScale = Vector3.zero;
            iTween.Stop(ReferenceManagerStart.Instance.tokenAwardScaleRoot);
            ReferenceManagerStart.Instance.tokenAwardIconRoot.transform.localScale = Vector3.zero;
            iTween.Stop(ReferenceManagerStart.Instance.tokenAwardIconRoot);
            ReferenceManagerStart.Instance.tokenAwardPanel.SetActive(true);
            iTween.ScaleTo(ReferenceManagerStart.Instance.tokenAwardScaleRoot, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", iTween.EaseType.easeOutBack));
            iTween.ScaleTo(ReferenceManagerStart.Instance.tokenAwardIconRoot, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", iTween.EaseType.easeOutBounce));
            SocialManager.Instance.GainedTokens(currentlyDisplayedInAppNotification.tokens, true, false, teacherGiven);
            CloseNotification(-1, false, true);
        }

        /// <summary>
        /// Hides the token award panel and opens the shape explorer.
        /// </summary>
        public void RewardShopButtonPressed(GameObject go = null)
        {
            ReferenceManagerStart.Instance.tokenAwardPanel.SetActive(false);
            ShapeExplorer.Instance.Open(false);
        }
    }
}
