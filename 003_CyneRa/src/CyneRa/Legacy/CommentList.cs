/*
 * Builds and maintains the comment table for one design, with designInfo.commentList as the source
 * data. Each top-level comment becomes a row followed by rows for its replies, then a divider
 * carrying a CommentSummary. PopulateWithComments adds rows only for comments not already in the
 * table, except that adding a reply clears and rebuilds everything. The scroll end triggers a
 * paged server request, guarded by bIsRequestRunning until UpdateComments receives the result.
 * Replies typed locally get negative temporary ids, which UpdateCommentId later swaps for server
 * ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CyneRa.Legacy;
using Custom.PriorityEventService;
using CyneRa.Utilities;

namespace CyneRa.Legacy {
    public class CommentList : MonoBehaviour
    {
        /// <summary>
        /// Instantiated once for every comment row, both top-level and reply.
        /// </summary>
        public GameObject commentPrefab;
        public GameObject discussionDividerPrefab;
        public UITable container;
        public UIScrollView scrollView;
        public Transform scrollParent;
        public GameObject loadingIndicator;
        public UILabel noCommentsLabel;

        [HideInInspector]
        public DesignInfo designInfo;

        [HideInInspector]
        public List<Comment> commentList = new List<Comment>();

        /// <summary>
        /// Decremented before each use, so the first local reply gets -4, then -5, and so on. These
        /// ids stay negative and never repeat within this list.
        /// </summary>
        int fakeID = -3;

        [HideInInspector]
        public CommentSummary currentCommentSummary;

        /// <summary>
        /// Blocks further paging requests from the moment one is sent until UpdateComments releases
        /// it, two seconds later or at once if the list is inactive.
        /// </summary>
        bool bIsRequestRunning = false;

        public UIScrollView draggablePanel;
        public Transform endLoadingIndicatorAnchor;

        private void Awake()
        {
            if (draggablePanel != null)
            {
                // Paging is wired only when a draggable panel is assigned.
                draggablePanel.onEndReached += OnGalleryEndReached;
            }
        }

        public void OnGalleryEndReached()
        {
            // Skips paging when offline or when the design has an empty global id.
            if (SocialManager.IsConnectedToInternet == false || designInfo.globalUID == string.Empty)
                return;

            if (bIsRequestRunning == false)
            {
                // Requests more only while the server count exceeds the rows built and some
                // comments are already loaded. For example, 25 comments with 10 rows built sends a
                // request.
                if (designInfo.comments > commentList.Count && designInfo.commentList.Count > 0)
                {
                    Bounds itemBounds = draggablePanel.bounds;
                    Vector4 region = draggablePanel.panel.finalClipRegion;
                    // Places the end indicator at half the clip height minus the content height.
                    // For example, an 800 clip height and 1200 content height give y = 400 - 1200
                    // = -800.
                    Vector3 loadingIndicatorPosition = new Vector3(0, (region.w / 2) - (itemBounds.size.y), 0);
                    endLoadingIndicatorAnchor.parent = draggablePanel.transform;
                    endLoadingIndicatorAnchor.localPosition = loadingIndicatorPosition;
                    endLoadingIndicatorAnchor.gameObject.SetActive(true);
                    bIsRequestRunning = true;

                    string[] id = new string[designInfo.commentList.Count];

                    for (int i = 0; i < designInfo.commentList.Count; i++)
                    {
                        id[i] = designInfo.commentList[i].id.ToString();
                    }

                    // Every loaded comment id is sent as one comma-joined list, for example
                    // "12,15,18", with a page size of 10.
                    string commentId = string.Join(",", id);

                    SocialManager.Instance.GetComments(designInfo.globalUID, 10, commentId, HandleSocialEvents.Instance.gameObject);
                }
            }
        }

        public void SetDesignInfo(DesignInfo design)
        {
            designInfo = design;
            UpdateCountLabel();
        }

        public void Clear()
        {
            foreach (Comment item in commentList)
            {
                // Moving the row out of the container first matters because Destroy only takes
                // effect at the end of the frame. Without it, the loop below would destroy the row
                // again and same-frame scans of the container would still find it.
                item.transform.parent = item.transform.parent.parent;
                Destroy(item.gameObject);
            }

            commentList.Clear();

            // Destroys whatever remains in the container, such as dividers, walking backwards
            // because each child is removed by index.
            for (int i = container.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(container.transform.GetChild(i).gameObject);
            }

            // Resets the scroll position and the table layout for the now empty container.
            scrollView.resetPositionNow = true;
            container.repositionNow = true;
            HideLoadingIndicator();
        }

        public void RemoveCommentFromList(int commentId)
        {
            // Removes only the first match, either a row whose data has the id or a reply entry
            // inside a row's replies. It returns at once, so the list is not changed
            // mid-iteration. The row's GameObject is not destroyed here.
            foreach (Comment item in commentList)
            {
                if (item.commentData.id == commentId)
                {
                    commentList.Remove(item);
                    return;
                }
                else
                {
                    if (item.commentData.repliesCmntData != null)
                    {
                        // SingleOrDefault expects at most one reply with this id and throws if
                        // there are two.
                        var replyComment = item.commentData.repliesCmntData.Where(s => s.id == commentId).SingleOrDefault();
                        if (replyComment != null)
                        {
                            item.commentData.repliesCmntData.Remove(replyComment);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records a local reply from the current user with no likes and a hidden like count, under
        /// the next temporary id. Because its parentId is non-zero, PopulateWithComments rebuilds
        /// the whole table. The returned temporary id is later passed to UpdateCommentId.
        /// </summary>
        public int AddCommentReply(string text, int parentID)
        {
            fakeID--;
            Comment.CommentData newComment = new Comment.CommentData(fakeID, text, SocialManager.Instance.m_nUserID, SocialManager.Instance.m_sUsername, SocialManager.Instance.m_sUserPictureUrl, DateTime.Now, 0, 0, 0, SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode, true);
            newComment.parentId = parentID;
            designInfo.commentList.Add(newComment);
            PopulateWithComments(-1, newComment);
            return fakeID;
        }

        public void UpdateCommentId(int fakeID, int newID)
        {
            // Rows are built from the same objects held in designInfo.commentList, so this
            // assignment usually updates the row's data as well.
            var newInfoComments = designInfo.commentList.Where(s => s.id == fakeID).FirstOrDefault();

            if (newInfoComments != null)
                newInfoComments.id = newID;

            var newCommentList = GetExistingReplies();

            // Checks only reply rows, meaning rows with a non-zero parentId, and stops at the
            // first match.
            foreach (var item in newCommentList)
            {
                if (item.id == fakeID)
                {
                    item.id = newID;
                    return;
                }
            }
        }

        /// <summary>
        /// Dividers have no Comment component and are skipped, so only comment rows are collected.
        /// </summary>
        List<Comment.CommentData> GetExistingParentComments()
        {
            var existingComments = new List<Comment.CommentData>();

            foreach (Transform child in container.transform)
            {
                var itemComment = child.GetComponent<Comment>();

                if (itemComment && itemComment.commentData.parentId == 0)
                {
                    existingComments.Add(itemComment.commentData);
                }
            }
            return existingComments;
        }

        List<Comment.CommentData> GetExistingReplies()
        {
            var existingReplies = new List<Comment.CommentData>();

            foreach (Transform child in container.transform)
            {
                var itemComment = child.GetComponent<Comment>();

                if (itemComment && itemComment.commentData.parentId != 0)
                {
                    existingReplies.Add(itemComment.commentData);
                }
            }
            return existingReplies;
        }

        /// <summary>
        /// Creates rows only for comments whose data objects are not already in the table.
        /// focusCommentId, or an added comment's id, decides which thread is built first and which
        /// row is highlighted once the table is repositioned.
        /// </summary>
        public void PopulateWithComments(int focusCommentId = -1, Comment.CommentData addedComment = null)
        {
            List<Comment.CommentData> existingParentComments = GetExistingParentComments();
            List<Comment.CommentData> existingReplies = GetExistingReplies();

            if (addedComment != null)
            {
                if (addedComment.parentId == 0)
                    existingParentComments.Remove(addedComment);

                // A new reply must sit under its parent, which may already have a row, so the
                // table is cleared and every thread is rebuilt in order.
                if (addedComment.parentId != 0)
                {
                    Clear();
                    existingParentComments.Clear();
                    existingReplies.Clear();
                }

                focusCommentId = addedComment.id;
            }

            // Contains compares references here, because CommentData in this code does not
            // override Equals.
            List<Comment.CommentData> commentList = designInfo.commentList.Where(s => s.parentId == 0 && !existingParentComments.Contains(s)).ToList();
            List<Comment.CommentData> repliesCommentList = designInfo.commentList.Where(s => s.parentId != 0 && !existingReplies.Contains(s)).ToList();

            if (focusCommentId != -1)
            {
                bool countainsID = false;

                // Moves the focused top-level comment to the front of the build order. For
                // example, [A, B, C] with C focused becomes [C, A, B].
                for (int i = 0; i < commentList.Count; i++)
                {
                    if (commentList[i].id == focusCommentId)
                    {
                        countainsID = true;

                        if (i > 0)
                        {
                            Comment.CommentData focusedComment = commentList[i];
                            commentList.RemoveAt(i);
                            commentList.Insert(0, focusedComment);
                        }
                        break;
                    }
                }

                // If the focus is a reply, its parent thread is moved to the front instead, when
                // that parent is among the comments still to build.
                if (!countainsID)
                {
                    for (int i = 0; i < repliesCommentList.Count; i++)
                    {
                        if (repliesCommentList[i].id == focusCommentId)
                        {
                            Comment.CommentData parentComment = null;
                            if (commentList.Exists(x => x.id == repliesCommentList[i].parentId))
                            {
                                parentComment = commentList.Where(x => x.id == repliesCommentList[i].parentId).ElementAt(0);
                                var index = commentList.IndexOf(parentComment);
                                var focusedComment = commentList[index];
                                commentList.RemoveAt(index);
                                commentList.Insert(0, focusedComment);
                                break;
                            }
                        }
                    }
                }
            }
            noCommentsLabel.gameObject.SetActive(false);

            // Attaches each new reply to its parent's reply list, skipping any already there, so
            // the row loop below can place reply rows under their parent.
            if (repliesCommentList != null && repliesCommentList.Count > 0)
            {
                foreach (var r in repliesCommentList)
                {
                    int parentId = r.parentId;
                    var parentComment = designInfo.commentList.Where(s => s.id == parentId).SingleOrDefault();
                    // A reply whose parent is not in the design's list is deleted on the server,
                    // removed locally and dropped from the count. Removing it here is fine because
                    // the loop walks a separate copy.
                    if (parentComment == null)
                    {
                        SocialManager.Instance.DeleteComment(r.id, DesignManager.Instance.selectedDesign.globalUID, HandleSocialEvents.Instance.gameObject);
                        SelectedGalleryItem.Instance.commentList.RemoveCommentFromList(r.id);
                        designInfo.commentList.Remove(r);
                        UpdateCountLabel();
                        continue;
                    }

                    if (parentComment.repliesCmntData == null)
                    {
                        parentComment.repliesCmntData = new List<Comment.CommentData>();
                    }

                    if (!parentComment.repliesCmntData.Contains(r))
                    {
                        parentComment.repliesCmntData.Add(r);
                    }

                }
            }

            foreach (Comment.CommentData item in commentList)
            {
                GameObject go = Instantiate(commentPrefab) as GameObject;
                go.name = item.id.ToString();
                PopupManager.SetLayer(go, gameObject.layer);
                Comment comment = go.GetComponent<Comment>();
                comment.SetCommentData(item);

                go.transform.parent = container.transform;
                // The flag is cleared as soon as it is read, so a later rebuild places the comment
                // in normal order.
                var wasJustAdded = item.justAdded;
                item.justAdded = false;
                // Reset for every thread, so a just-added row goes to sibling index 0 and its
                // divider to index 1. Each later just-added thread pushes the earlier ones down.
                int additionalIndex = 0;
                if (wasJustAdded)
                {
                    go.transform.SetSiblingIndex(additionalIndex);
                    additionalIndex++;
                }
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                // Reply rows are created right after their parent row, so they follow it in the
                // table's sibling order.
                if (item.repliesCmntData != null && item.repliesCmntData.Count > 0)
                {
                    for (int i = 0; i < item.repliesCmntData.Count; i++)
                    {
                        GameObject goReply = Instantiate(commentPrefab) as GameObject;
                        goReply.name = item.repliesCmntData[i].id.ToString();
                        PopupManager.SetLayer(goReply, gameObject.layer);
                        Comment replyComment = goReply.GetComponent<Comment>();
                        replyComment.SetCommentData(item.repliesCmntData[i]);

                        goReply.transform.parent = container.transform;
                        goReply.transform.localPosition = Vector3.zero;
                        goReply.transform.localScale = Vector3.one;
                        this.commentList.Add(replyComment);
                        replyComment.GetUserImage();
                    }
                }

                this.commentList.Add(comment);
                comment.GetUserImage();

                GameObject dividerGo = Instantiate(discussionDividerPrefab) as GameObject;
                dividerGo.transform.parent = container.transform;
                if (wasJustAdded)
                {
                    dividerGo.transform.SetSiblingIndex(additionalIndex);
                }
                dividerGo.transform.localPosition = Vector3.zero;
                dividerGo.transform.localScale = Vector3.one;

                // Each divider's summary is bound to the top-level row it follows.
                CommentSummary cs = dividerGo.GetComponent<CommentSummary>();
                cs.parentComment = comment;
                cs.UpdateSummary();
            }

            // StartCoroutine cannot run on an inactive object, so the layout pass is skipped while
            // hidden.
            if (gameObject.activeInHierarchy)
                StartCoroutine(ResetTable(focusCommentId));
        }

        public void UpdateCommentSummary(int parentCommentId)
        {
            // Refreshes every summary in the table, not only the one for the given parent.
            CommentSummary[] summarys = container.transform.GetComponentsInChildren<CommentSummary>();

            foreach (CommentSummary item in summarys)
            {
                item.UpdateSummary();
            }
        }

        public void CheckForAIReview()
        {
            if (designInfo != null)
            {
                // Passes the review body and time as a tuple in a named event.
                if (designInfo.HasAIReview)
                {
                    CustomEventData eventData = new CustomEventData();
                    eventData.GenericData = new ValueTuple<string, string>(designInfo.AIReviewBody, designInfo.AIReviewTime);
                    ME_EventService.TriggerEvent("ME_TriggerAIREviewButton", eventData);
                }
            }
        }

        IEnumerator ResetTable(int focusCommentId)
        {
            // Waits one frame so rows created or destroyed this frame have settled before the
            // table lays them out.
            yield return null;
            container.Reposition();

            if (focusCommentId != -1)
            {
                foreach (Transform child in container.transform)
                {
                    var itemComment = child.GetComponent<Comment>();

                    if (itemComment && itemComment.commentData.id == focusCommentId)
                    {
                        // Plays the author tween on the focused row and gives its author
                        // background a fixed highlight colour.
                        itemComment.authorTween.PlayForward();
                        itemComment.authorTween.enabled = true;
                        itemComment.authorBackground.color = new Color(0.99215686f, 0.74509805f, 0.21960784f);
                        yield break;
                    }
                }
            }

            if(endLoadingIndicatorAnchor != null && endLoadingIndicatorAnchor.gameObject.activeSelf)
                endLoadingIndicatorAnchor.gameObject.SetActive(false);
        }

        public void UpdateCountLabel()
        {
            if (designInfo == null) return;

            // The comments button shows a shortened number, the matching browser item shows the
            // full count, and the count badge is hidden at zero.
            SelectedGalleryItem.Instance.commentsButtonLabel.text = UserSettings.Instance.NumberToShortString(designInfo.comments);

            BrowserItemClick browserItem = DesignManager.Instance.GetBrowserItemByDesignUid(designInfo.globalUID);
            if (browserItem)
            {
                browserItem.labelComments.text = designInfo.comments.ToString();
            }

            SelectedGalleryItem.Instance.commentCount.SetActive(designInfo.comments > 0);
        }

        /// <summary>
        /// Called when comment data arrives. It updates the labels, builds the new rows, hides the
        /// main indicator and then releases the paging guard.
        /// </summary>
        public void UpdateComments(int centerOnId = -1, Comment.CommentData addedComment = null)
        {
            if (designInfo != null)
            {
                UpdateCountLabel();
                PopulateWithComments(centerOnId, addedComment);
                HideLoadingIndicator();

                if (gameObject.activeInHierarchy)
                    StartCoroutine(RequestFinished());
                else
                {
                    bIsRequestRunning = false;
                }
            }
        }

        private IEnumerator RequestFinished()
        {
            // Keeps end-reached events from sending another page request for two seconds after the
            // rows are built.
            yield return new WaitForSeconds(2f);
            //hardcoded this wait time for 10 comments per request
            bIsRequestRunning = false;
        }

        public void HideLoadingIndicator()
        {
            loadingIndicator.SetActive(false);
        }

        public void ShowMainLoadingIndicator()
        {
            loadingIndicator.SetActive(true);
        }
    }
}
