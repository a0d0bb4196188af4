/*
 * Turns one grouped notification into a list row: it builds a localized sentence from the group's
 * type, sender, count and second parameter, and styles the row's icon, date, selection and reward
 * badge. SetData is the entry point each time the row is bound to a new item, and it calls the
 * base SetData last. Clear empties the row and restores its loading state. Select hands the row to
 * the notifications scroller. RewardObjectPressed claims the reward, shows a particle effect, and
 * zeroes the local reward counts so a later rebind hides the badge.
 */
using CyneRa.Extensions;
using SmartLocalization;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy
{
    /// <summary>
    /// A list row for one GroupNotification. Rows are bound through SetData and unbound through
    /// Clear, so any field set in one branch of SetData must also be set in the other branches.
    /// </summary>
    public class NotificationDisplay : WrapObject
    {
        public UILabel textLabel;
        public UILabel dateLabel;
        public UISprite iconSprite;
        public UISprite iconBackground;
        public GameObject selected;
        public GameObject unreadIndicator;
        public GameObject rewardObject;
        /// <summary>
        /// Index 0 is the points badge and index 1 is the tokens badge, so this array needs at
        /// least two entries.
        /// </summary>
        public GameObject[] rewardTypeDisplay;
        public UILabel rewardLabel;
        public Transform particleParent;
        public GameObject particlePrefab;
        
        /// <summary>
        /// Holds the particle spawned when the reward is claimed, so Clear can destroy it when the
        /// row is unbound.
        /// </summary>
        private GameObject _particle;
        public GroupNotification groupNotification { get; private set; }

        /// <summary>
        /// The label pivots are recorded once, on the first SetData. A rebound row may already have
        /// its pivots flipped for Arabic, so each bind computes the pivot again from these original
        /// values rather than from the current ones.
        /// </summary>
        private bool pivotInit = false;
        private UIWidget.Pivot org_TextPivot;
        private UIWidget.Pivot org_datePivot;
        #region Override

        /// <summary>
        /// The argument is cast straight to GroupNotification, so only that type may be passed in.
        /// If groupType matches none of the cases, txt stays empty and the label is blank.
        /// </summary>
        public override void SetData(ISearchable iSearchable)
        {
            if (!pivotInit)
            {
                org_TextPivot = textLabel.pivot;
                org_datePivot = dateLabel.pivot;

                pivotInit = true;
            }

            string txt = "";
            
            loadingIndicator.SetActive(false);
            groupNotification = (GroupNotification)iSearchable;

            var gLM = LanguageManager.Instance;
            // param2 is reshaped for display when it holds Arabic characters. The sold and
            // followed-design cases still test the raw groupNotification.param2 for blankness, but
            // they display this reshaped copy.
            var param2 = groupNotification.param2;
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(param2))
            {
                param2 = ArabicSupport.ArabicFixer.Fix(param2);
            }

            string designName;

            switch (groupNotification.groupType)
            {
                case "design_like":
                    // Counts above one use a "first sender plus N others" template. For example,
                    // count 3 gives arg2 "2" and the plural LabelPeople, while count 2 gives "1"
                    // and LabelPerson.
                    if (groupNotification.count > 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupLikedMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1
                                ? gLM.GetTextValue("LabelPerson")
                                : gLM.GetTextValue("LabelPeople"))
                            .Replace("<arg4>", param2);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupLikedSingle").Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", param2);
                    }

                    break;
                case "design_comment":
                    // The single template is used only when count is exactly 1. Any other value,
                    // including 0, takes the multiple branch, so count 0 would print "-1".
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupCommentSingle")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", param2);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupCommentMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1 ? gLM.GetTextValue("LabelPerson") :
                                gLM.GetTextValue("LabelPeople"))
                            .Replace("<arg4>", param2);
                    }

                    break;
                case "comment_reply":
                    txt = gLM.GetTextValue("MessageGroupCommentReply")
                        .Replace("<arg>", groupNotification.param1)
                        .Replace("<arg2>", param2);
                    break;
                case "user_mention":
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupMentionSingle")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", param2);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupMentionMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1
                                ? gLM.GetTextValue("LabelOther")
                                : gLM.GetTextValue("LabelOthers"))
                            .Replace("<arg4>", param2);
                    }

                    break;
                case "user_message":
                    txt = gLM.GetTextValue("MessageGroupUserMessage").Replace("<arg>", groupNotification.param1);
                    break;
                case "design_hot":
                    txt = gLM.GetTextValue("MessageGroupDesignHot").Replace("<arg>", groupNotification.param1);
                    break;
                
                case "design_hot_school":
                    txt = gLM.GetTextValue("MessageGroupDesignHotSchool").Replace("<arg>", groupNotification.param1);
                    break;
                case "sold_design":
                    // A blank or whitespace-only design name is replaced by the DetailsPanel31
                    // text.
                    designName = string.IsNullOrEmpty(groupNotification.param2.Trim())
                        ? global::SmartLocalization.LanguageManager.Instance.GetTextValue("DetailsPanel31")
                        : param2;
                    
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupSoldDesignSingle")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", designName);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupSoldDesignMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1
                                ? gLM.GetTextValue("LabelOther")
                                : gLM.GetTextValue("LabelOthers"))
                            .Replace("<arg4>", designName);
                    }
                    break;
                
                case "sold_shape":
                    var shapeName = string.IsNullOrEmpty(groupNotification.param2.Trim())
                        ? global::SmartLocalization.LanguageManager.Instance.GetTextValue("DetailsPanel31")
                        : param2;
                    
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupSoldShapeSingle")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", shapeName);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupSoldShapeMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1
                                ? gLM.GetTextValue("LabelOther")
                                : gLM.GetTextValue("LabelOthers"))
                            .Replace("<arg4>", shapeName);
                    }
                    break;
                
                // News items show param1 as it is, with no localized template and no placeholder
                // substitution.
                case "news_item":
                    txt = groupNotification.param1;
                    break;
                case "challenge_outcome":
                    txt = gLM.GetTextValue("MessageGroupChallengeOutcome")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", param2);
                    break;
                
                case "challenge_feedback":
                    txt = gLM.GetTextValue("MessageGroupChallengeFeeback")
                        .Replace("<arg>", groupNotification.param1)
                        .Replace("<arg2>", param2);
                    break;
                
                case "teacher_given_tokens":
                    // When no sender name is present, the LabelYourTeacher text stands in for it.
                    var teacherName = string.IsNullOrEmpty(groupNotification.param1)
                        ? gLM.GetTextValue("LabelYourTeacher")
                        : groupNotification.param1;
                    
                    txt = gLM.GetTextValue("MessageGroupTeacherGivenTokens")
                            .Replace("<arg>", teacherName);
                    break;
                // Game shares and challenge shares both use the same share templates.
                case "game_share":
                case "challenge_share":
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupShareSingle")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", param2);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupShareMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1 ? gLM.GetTextValue("LabelOther") :
                                gLM.GetTextValue("LabelOthers"))
                            .Replace("<arg4>", param2);
                    }
                    break;
                case "new_followed_design":
                    designName = string.IsNullOrEmpty(groupNotification.param2.Trim()) ? gLM.GetTextValue("DetailsPanel31") : param2;
                    
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupFollowedDesignSingle")
                            .Replace("<arg>", groupNotification.param1).Replace("<arg2>", designName);
                    }
                    else
                    {
                        // The placeholders are in a different order from the other multiple
                        // templates. Here arg2 is the design name, arg3 is the number of others,
                        // and arg4 chooses between the one-design and several-designs labels.
                        txt = gLM.GetTextValue("MessageGroupFollowedDesignMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", designName)
                            .Replace("<arg3>", (groupNotification.count - 1).ToString())
                            .Replace("<arg4>", groupNotification.count - 1 == 1
                                ? gLM.GetTextValue("LoginStepGroupOneDesign")
                                : gLM.GetTextValue("LoginStepGroupDesigns"));
                    }
                    break;
                case "new_follower":
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupFollowerSingle").Replace("<arg>",
                            groupNotification.param1);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupFollowerMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1 ? gLM.GetTextValue("LabelOther") :
                                gLM.GetTextValue("LabelOthers"));
                    }
                    break;

                case "stl_ready":
                    txt = gLM.GetTextValue("MessageGroupSTL").Replace("<arg>",
                        groupNotification.param1);
                    break;

                case "beat_maze_time":
                    if (groupNotification.count == 1)
                    {
                        txt = gLM.GetTextValue("MessageGroupBeatTimeSingle").Replace("<arg>",
                            groupNotification.param1).Replace("<arg2>", param2);
                    }
                    else
                    {
                        txt = gLM.GetTextValue("MessageGroupBeatTimeMultiple")
                            .Replace("<arg>", groupNotification.param1)
                            .Replace("<arg2>", (groupNotification.count - 1).ToString())
                            .Replace("<arg3>", groupNotification.count - 1 == 1 ? gLM.GetTextValue("LabelOther") :
                                gLM.GetTextValue("LabelOthers"))
                            .Replace("<arg4>", param2);
                    }
                    break;
            }

            #region To Supporting Arabic
            // Arabic text is wrapped again after the full sentence is assembled, using the label's
            // width and font, so the line breaks fit the final string.
            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
            {
                txt = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(txt, textLabel.width, textLabel.bitmapFont, textLabel.ArabicFontSize);
            }
            #endregion

            textLabel.text = txt;

            // This may be overridden below: a pending reward hides the unread dot.
            unreadIndicator.SetActive(!groupNotification.read);

            dateLabel.text = DesignManager.Instance.GetRelativeTimespan(groupNotification.updatedAt);
            // The icon name, size and background colour all come from the metadata entry indexed
            // by groupNum, so groupNum must be a valid index into notificationGroupMetaInfos.
            iconSprite.spriteName = NotificationsManager.Instance.notificationGroupMetaInfos[groupNotification.groupNum].iconName;
            iconSprite.width =
                (int)NotificationsManager.Instance.notificationGroupMetaInfos[groupNotification.groupNum].iconSize.x;
            iconSprite.height =
                (int)NotificationsManager.Instance.notificationGroupMetaInfos[groupNotification.groupNum].iconSize.y;
            iconBackground.color =
                NotificationsManager.Instance.notificationGroupMetaInfos[groupNotification.groupNum].backgroundColour;

            // Selection is read back from the scroller on every bind. Otherwise a recycled row
            // could keep the highlight from the item it showed before.
            selected.SetActive(NotificationsManager.Instance.messageScroller.IsSelectedGroup(
                groupNotification.groupType, groupNotification.targetId));

            #region To Supporting Arabic
            // In Arabic, the mirrored pivot is derived from the pivot stored at the first bind. In
            // any other language, that original pivot is put back, which undoes a flip left over
            // from an earlier Arabic bind.
            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
            {
                textLabel.pivot = ArabicSupport.ArabicFixer.GetProperPivot(org_TextPivot);
                dateLabel.pivot = ArabicSupport.ArabicFixer.GetProperPivot(org_datePivot);
            }
            else
            {
                textLabel.pivot = org_TextPivot;
                dateLabel.pivot = org_datePivot;
            }
            #endregion

            // Points take precedence. Tokens are shown only when points is zero or negative, and
            // the badge is hidden when neither is positive.
            if (groupNotification.points > 0)
            {
                rewardLabel.text = groupNotification.points.ToString();
                rewardTypeDisplay[0].SetActive(true);
                rewardTypeDisplay[1].SetActive(false);
                unreadIndicator.SetActive(false);
                rewardObject.SetActive(true);
            }
            else if (groupNotification.tokens > 0)
            {
                rewardLabel.text = groupNotification.tokens.ToString();
                rewardTypeDisplay[0].SetActive(false);
                rewardTypeDisplay[1].SetActive(true);
                unreadIndicator.SetActive(false);
                rewardObject.SetActive(true);
            }
            else
            {
                rewardObject.SetActive(false);
            }
            
            // The base binding runs after all of the row's own fields are set.
            base.SetData(iSearchable);
        }

        public override void Clear()
        {
            groupNotification = null;

            textLabel.text = string.Empty;
            iconSprite.spriteName = string.Empty;

            // Shows the loading indicator again; SetData hides it when the row is next bound.
            loadingIndicator.SetActive(true);
            selected.SetActive(false);
            rewardObject.SetActive(false);

            if (_particle)
                Destroy(_particle);
        }

        #endregion

        #region Events

        /// <summary>
        /// Does nothing while the row is cleared, so an empty row cannot become selected.
        /// </summary>
        public void Select()
        {
            if (groupNotification != null)
            {
                selected.SetActive(true);
                // The row passes itself, so the scroller can later call Deselect on it.
                NotificationsManager.Instance.messageScroller.SelectGroupNotification(this, false, true);
            }
        }

        public void Deselect()
        {
            selected.SetActive(false);
        }

        /// <summary>
        /// The badge is hidden first so it cannot be tapped again while the claim is pending.
        /// </summary>
        public void RewardObjectPressed()
        {
            rewardObject.SetActive(false);
            SocialManager.Instance.ConsumeGroupNotificationReward(groupNotification.id,
                groupNotification.points > 0 ? 0 : 1, HandleSocialEvents.Instance.gameObject);
            _particle = NGUITools.AddChild(particleParent.gameObject, particlePrefab);

            // The token sound plays only when the reward was not points. This check must run
            // before the counts are zeroed below.
            if (groupNotification.points <= 0)
            {
                MasterAudio.PlaySoundAndForget("CollectTokens", 1f,
                    HelperExtension.GetRandomMusicalPitch(), 0f, null, null);
            }

            // Clearing the local counts means the reward badge stays hidden if SetData runs again
            // for this item.
            if (groupNotification.points > 0) groupNotification.points = 0;
            if (groupNotification.tokens > 0) groupNotification.tokens = 0;
        }

        #endregion
    }
}
