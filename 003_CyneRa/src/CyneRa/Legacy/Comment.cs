/*
 * Shows one comment as a UI row: text with Arabic reshaping, author name, relative time, avatar
 * and a delete button for permitted users. While enabled, the row listens to its CommentData's
 * change event, and SetCommentData moves that subscription from the old data to the new.
 * GetUserImage chooses an avatar source in this order: a default image, the current user's hero
 * texture, an already loaded picture, or a download coroutine. The nested CommentData holds the
 * comment's fields and raises the change event. Date turns an elapsed time into a phrase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;
using UnityEngine;
using SmartLocalization;
using CyneRa.Legacy;

namespace CyneRa.Legacy {
    public class Comment : MonoBehaviour
    {
        public GameObject heroPicLoadingIndicator;
        public UISprite authorBackground;
        public TweenScale authorTween;
        public UITexture userPicture;
        public UILabel authorLabel;
        public UILabel timespanLabel;
        public UILabel commentLabel;
        public GameObject deleteButton;

        [HideInInspector]
        public CommentData commentData;

        /// <summary>
        /// Pairs with OnDisable, so a disabled row ignores data changes. OnEnable subscribes only
        /// if data was assigned before the row became enabled; otherwise SetCommentData does it.
        /// </summary>
        private void OnEnable()
        {
            if (commentData != null)
                commentData.onCommentDataChangedE += OnCommentDataChanged;
        }

        private void OnDisable()
        {
            if (commentData != null)
                commentData.onCommentDataChangedE -= OnCommentDataChanged;
        }
        public void SetCommentData(CommentData newData)
        {
            // Unsubscribes from the previous data first, so the row stops reacting to a comment it
            // no longer shows.
            if (commentData != null)
                commentData.onCommentDataChangedE -= OnCommentDataChanged;
            commentData = newData;

            // Text containing Arabic characters is reshaped for display; any other text is shown
            // unchanged.
            if (ArabicFixer.HasArabicCharacters(newData.text))
            {
                commentLabel.text = ArabicFixer.Fix(newData.text, true);
            }
            else
            {
                commentLabel.text = newData.text;
            }

            authorLabel.text = newData.username;
            // The relative time comes from DesignManager, not from the nested Date helper.
            timespanLabel.text = DesignManager.Instance.GetRelativeTimespan(newData.date);
            // Run once directly so the delete button matches the new data at once, without waiting
            // for a change event.
            OnCommentDataChanged();
            // Subscribes here only while enabled; otherwise OnEnable subscribes when the row is
            // enabled.
            if (isActiveAndEnabled)
                commentData.onCommentDataChangedE += OnCommentDataChanged;
        }

        public void GetUserImage()
        {
            // A null URL, or one containing "atlas", falls to the default thumbnail loaded from
            // Resources.
            if (commentData.userPictureUrl != null && !commentData.userPictureUrl.Contains("atlas"))
            {
                // The current user's own comments reuse the hero texture already held in
                // UserSettings instead of loading a picture.
                if (commentData.userId == SocialManager.Instance.m_nUserID)
                {
                    heroPicLoadingIndicator.SetActive(false);
                    userPicture.mainTexture = UserSettings.Instance.heroTexture.mainTexture;
                    // Forces the enclosing NGUI panel to rebuild so the swapped texture is drawn.
                    userPicture.GetComponentInParent<UIPanel>().Refresh();
                }
                else
                {
                    userPicture.mainTexture = SelectedGalleryItem.Instance.FindUserPicture(commentData.userId);

                    if (userPicture.mainTexture == null)
                    {
                        if (heroPicLoadingIndicator)
                            heroPicLoadingIndicator.SetActive(true);
                        // The coroutine runs on SocialManager rather than on this row, so
                        // deactivating the row does not stop the download. It receives the target
                        // texture and the indicator to update.
                        SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(commentData.userPictureUrl, userPicture, true, heroPicLoadingIndicator));
                    }
                    else
                    {
                        heroPicLoadingIndicator.SetActive(false);
                        userPicture.GetComponentInParent<UIPanel>().Refresh();
                    }
                }
            }
            else
            {
                heroPicLoadingIndicator.SetActive(false);
                userPicture.mainTexture = Resources.Load("default_hero_pics/thumb") as Texture2D;
                userPicture.GetComponentInParent<UIPanel>().Refresh();
            }
        }

        public void OnCommentDataChanged()
        {
            // Does nothing until both the data and a selected design exist.
            if (commentData == null || DesignManager.Instance.selectedDesign == null)
                return;

            RefreshSelectableButtons();

            // Deleting is offered to the author of the design and to the author of the comment.
            if (DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID || commentData.userId == SocialManager.Instance.m_nUserID)
            {
                deleteButton.SetActive(true);
                // Removes any earlier delete handler first, so repeated calls keep only one on
                // the same button.
                UIEventListener.Get(deleteButton).onClick -= SelectedGalleryItem.Instance.DeleteComment;
                UIEventListener.Get(deleteButton).onClick += SelectedGalleryItem.Instance.DeleteComment;
            }
            else
            {
                deleteButton.SetActive(false);
            }
        }

        public void EditCommentPressed()
        {
            // Edit is skipped for id 0, the default left by the parameterless constructor.
            if (commentData.id != 0)
            {
                SelectedGalleryItem.Instance.EditExistingComment(this);
            }
        }

        public void DeleteCommentPressed()
        {
            // Passes this row's GameObject, the same argument the delete button's click listener
            // receives.
            SelectedGalleryItem.Instance.DeleteComment(gameObject);
        }

        public void RefreshSelectableButtons()
        {
        }

        public void OnButtonReplyClicked()
        {
        }

        /// <summary>
        /// The data model for one comment. Top-level comments have parentId 0, as CommentList
        /// treats them; replies carry their parent's id and are collected into the parent's
        /// repliesCmntData. GetId returns the id as text and GetValue returns the object itself for
        /// ISearchable.
        /// </summary>
        public class CommentData : ISearchable
        {
            public int id;
            public string text;
            public int userId;
            public string username;
            public string userPictureUrl;
            public DateTime date;
            public int likes;
            public int dislikes;
            public short myRate;
            public string languageCode;
            public bool hideLikeCount;
            public int parentId;
            /// <summary>
            /// CommentList reads and then resets this flag while building rows, so a fresh comment
            /// is placed first only once.
            /// </summary>
            public bool justAdded;
            public List<CommentData> repliesCmntData;

            public string GetId()
            {
                return id.ToString();
            }
            
            public object GetValue()
            {
                return this;
            }

            public bool isRateRequestRunning = false;
            public delegate void CommentDataChangeHandler();
            public event CommentDataChangeHandler onCommentDataChangedE;

            public CommentData()
            {
            }

            /// <summary>
            /// Leaves parentId at 0 and repliesCmntData null; the overload below also sets
            /// parentId.
            /// </summary>
            public CommentData(int nID, string sText, int nUserId, string sUserName, string sUserPictureUrl, DateTime oDate, int nLikes, int nDislikes, short nMyRate, string sLanguageCode, bool bHideLikeCount)
            {
                id = nID;
                text = sText;
                userId = nUserId;
                username = sUserName;
                userPictureUrl = sUserPictureUrl;
                date = oDate;
                likes = nLikes;
                dislikes = nDislikes;
                myRate = nMyRate;
                languageCode = sLanguageCode;
                hideLikeCount = bHideLikeCount;
            }

            public CommentData(int nID, string sText, int nUserId, string sUserName, string sUserPictureUrl, DateTime oDate, int nLikes, int nDislikes, short nMyRate, string sLanguageCode, bool bHideLikeCount, int _parentId)
            {
                id = nID;
                text = sText;
                userId = nUserId;
                username = sUserName;
                userPictureUrl = sUserPictureUrl;
                date = oDate;
                likes = nLikes;
                dislikes = nDislikes;
                myRate = nMyRate;
                languageCode = sLanguageCode;
                hideLikeCount = bHideLikeCount;
                parentId = _parentId;
            }

            /// <summary>
            /// Raises the change event; with no subscribers it does nothing.
            /// </summary>
            public void OnCommentDataChanged()
            {
                if (onCommentDataChangedE != null)
                {
                    onCommentDataChangedE();
                }
            }
        }

        public static class Date
        {
            /// <summary>
            /// Compares against DateTime.UtcNow, so datetime is expected in UTC. Whole days pick
            /// the largest unit: 365 per year, 30 per month, 7 per week. For example, 45 days gives
            /// monthsAgo 1, so "A month ago", and 10 days gives "A week ago". Under one day it uses
            /// the Hours and Minutes components; Hours is always 0 to 23, so the upper bound on
            /// hours always holds.
            /// </summary>
            public static string GetElapsedTime(DateTime datetime)
            {
                TimeSpan timeWithin = DateTime.UtcNow.Subtract(datetime);
                int yearsAgo = timeWithin.Days / 365;
                int monthsAgo = timeWithin.Days / 30;
                int weeksAgo = timeWithin.Days / 7;

                if (yearsAgo == 1)
                    return "A year ago";
                else if (yearsAgo > 1)
                {
                    // An exact multiple of 365 days drops "About". For example, 730 days gives "2
                    // years ago", while 800 days gives 800 % 365 = 70, so "About 2 years ago".
                    if (timeWithin.Days % 365 == 0)
                        return ((int)(timeWithin.TotalDays / 365)).ToString() + " years ago";
                    else
                        return "About " + ((int)(timeWithin.TotalDays / 365)).ToString() + " years ago";
                }
                else if (monthsAgo == 1)
                    return "A month ago";
                else if (monthsAgo > 1)
                    return (monthsAgo).ToString() + " months ago";
                else if (weeksAgo == 1)
                    return "A week ago";
                else if (weeksAgo > 1)
                    return (weeksAgo).ToString() + " weeks ago";
                else if (timeWithin.Days == 1)
                    return "Yesterday";
                else if (timeWithin.Days > 1)
                    return (timeWithin.Days).ToString() + " days ago";
                else if (timeWithin.Hours == 1)
                    return "An hour ago";
                else if (timeWithin.Hours > 1 && timeWithin.Hours <= 24)
                    return (timeWithin.Hours).ToString() + " hours ago";
                else if (timeWithin.Minutes == 1)
                    return "About a minute ago";
                else if (timeWithin.Minutes == 0)
                    return "Less than a minute ago";
                else
                    return timeWithin.Minutes.ToString() + " minutes ago";
            }
        }
    }
}
