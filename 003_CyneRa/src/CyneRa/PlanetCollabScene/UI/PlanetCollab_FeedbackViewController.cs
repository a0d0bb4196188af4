/*
 * Loads the comments of one design and feeds them to a scrolling list. An external
 * UpdateFeedbackViewController event clears the old comments and sends a GetComments request
 * tagged with a fresh ID. A matching reply is turned into CommentPackage objects, sorted newest
 * first and shown through the LoopListView2 that the view hands over on the local
 * "PlanetCollab_UpdateControllerInfomation" event. A timeout starts each time the UIView finishes
 * showing, and only a reply to the current request stops it. Either path tells the view, through
 * "PlanetCollab_UpdateUIView", whether the list is empty.
 */
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using SuperScrollView;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_FeedbackViewController : PlanetCollab_BaseViewUIController
    {
        /// <summary>
        /// Handled by the external event handler below, except AddCommentButtonPressed, which the
        /// view raises on the local notifier.
        /// </summary>
        public const string UpdateFeedbackViewController = "UpdateFeedbackViewController";
        public const string JumpToDesignInspectView = "JumpToDesignInspectView";
        public const string UpdateCommentPackage = "UpdateCommentPackage";
        public const string AddCommentButtonPressed = "AddCommentButtonPressed";

        /// <summary>
        /// Supplies the design object under inspection when the add-comment button is pressed.
        /// </summary>
        [SerializeField] private DataBlackboard _externalDataBlackboard;

        private LoopListView2 _LoopListView;
        /// <summary>
        /// The GameObjects behind these packages are created in OnQueryReplied and destroyed here
        /// on disable or when a new design is requested.
        /// </summary>
        private List<CommentPackage> commentsData = new List<CommentPackage>();
        /// <summary>
        /// Counts DisplayFeedback calls since the view was last told to update; see DisplayFeedback
        /// for how it resets.
        /// </summary>
        private int _currentCommentCount = 0;
        private PlanetDesignObject _tempDesignObject;
        /// <summary>
        /// ID of the latest GetComments request; replies carrying any other ID are ignored.
        /// </summary>
        private string _tempRequestID;

        private Coroutine _fetchTimeoutCoroutine;
        /// <summary>
        /// Seconds to wait for a comment reply before the view is updated anyway.
        /// </summary>
        private const float COMMENT_FETCH_TIMEOUT = 10f;

        private void Awake()
        {
            InitListeners(true);
        }

        /// <summary>
        /// Destroys all comment objects and resets the counter, so the list is empty when the view
        /// is shown again; the list view is emptied only once it has been received.
        /// </summary>
        private void OnDisable()
        {
            foreach (var comment in commentsData)
            {
                if (comment != null) Destroy(comment.gameObject);
            }
            commentsData.Clear();

            _currentCommentCount = 0;

            if (_LoopListView != null)
            {
                _LoopListView.SetListItemCount(commentsData.Count, true);
            }
        }

        private void OnDestroy()

        {
            InitListeners(false);
        }

        /// <summary>
        /// Each handler is removed before it is added so that repeated calls never subscribe twice;
        /// with false the notifier handlers are only removed.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            //ListView event subscription
            _localEventNotifier.OnEventNotified -= OnUIControllerEventNotified;
            _externalEventNotifier.OnEventNotified -= OnUIControllerEventNotifiedExternal;

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIControllerEventNotified;
                _externalEventNotifier.OnEventNotified += OnUIControllerEventNotifiedExternal;
            }

            //UIView show event notification
            var tempUIView = this.GetComponent<Doozy.Engine.UI.UIView>();
            tempUIView.ShowBehavior.OnFinished.Event.RemoveListener(StartCount);
            tempUIView.ShowBehavior.OnFinished.Event.AddListener(StartCount);
        }

        private void OnUIControllerEventNotifiedExternal(string eventName, object objData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            switch (eventName)
            {
                case UpdateFeedbackViewController:
                    // objData must be a CustomEventData; if GenericData is not a
                    // PlanetDesignObject, the designId read below throws.
                    CustomEventData tempData = (CustomEventData)objData;
                    _tempDesignObject = tempData.GenericData as PlanetDesignObject;

                    // Old packages are destroyed and dropped from the list here.
                    foreach (var comment in commentsData)
                    {
                        if (comment != null) Destroy(comment.gameObject);
                    }
                    commentsData.Clear();
                    // A new ID makes replies to any earlier request fail the ID check in
                    // OnQueryReplied.
                    _tempRequestID = Guid.NewGuid().ToString();
                    // The first item of the payload tuple is the request ID that the reply must
                    // echo back.
                    _externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_GetComments",
                        (_tempRequestID, _tempDesignObject.PlanetDesignInfo.designId, 20, String.Empty, -1));

                    break;
                case "SocialQueryEvent_OnQueryReplied":
                    {
                        // Any payload other than this tuple becomes null and the reply is skipped.
                        var data = objData as (string, Dictionary<string, object>)?;
                        if (data == null) break;
                        OnQueryReplied(data.Value.Item1, data.Value.Item2);
                        // Only a reply for the current request stops the timeout.
                        if (data.Value.Item1 == _tempRequestID && _fetchTimeoutCoroutine != null)
                        {
                            StopCoroutine(_fetchTimeoutCoroutine);
                            _fetchTimeoutCoroutine = null;
                        }
                    }
                    break;

                case JumpToDesignInspectView:

                    // Passes on the design object kept from the last UpdateFeedbackViewController
                    // event.
                    _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState",
                        new CustomEventData() { CustomStringData = "PlanetGameState_DesignInspect", CustomBoolData = true, GenericData = _tempDesignObject });
                    break;
                case UpdateCommentPackage:
                    DisplayFeedback();
                    break;
                default:
                    break;
            }
        }

        private void OnUIControllerEventNotified(string eventName, object objData)
        {
            if (string.IsNullOrEmpty(eventName)) return;

            switch (eventName)
            {
                case "PlanetCollab_UpdateControllerInfomation":
                    UpdateUIController((CustomEventData)objData);
                    break;
                case AddCommentButtonPressed:
                    {
                        // The design currently inspected is read from the blackboard and passed as
                        // GenericData to the add-comment state.
                        _externalDataBlackboard.TryGetData("PlanetCollab_InspectingDesignObject", out var tempObj);
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState",
                            new CustomEventData() { CustomStringData = "PlanetGameState_AddComment", GenericData = tempObj });
                    }
                    break;
                default:
                    break;
            }
        }

        private void UpdateUIController(CustomEventData eventData)
        {
            if (eventData != null && eventData.GenericData != null)
            {
                // The payload must be a LoopListView2; this has to happen before any
                // DisplayFeedback call, which uses the list without a null check.
                _LoopListView = (LoopListView2)eventData.GenericData;
                InitUIController();
            }
        }

        private void InitUIController()
        {
            // Starts with the current comment count and uses OnGetItemByIndex to build each
            // visible row.
            _LoopListView.InitListView(commentsData.Count, OnGetItemByIndex);
        }

        /// <summary>
        /// Expects an int under "result" and, when it is not 0, an array of dictionaries under
        /// "comments" with UserName, Text, PictureUrl and Date strings; other types make the casts
        /// throw.
        /// </summary>
        private void OnQueryReplied(string requestID, Dictionary<string, object> aData)
        {
            if (requestID != _tempRequestID) return;

            if ((int)aData["result"] != 0)
            {
                foreach (var aComment in (Dictionary<string, object>[])aData["comments"])
                {
                    // Each comment gets its own new GameObject, which is also sent in the picture
                    // request below.
                    GameObject tempCommentObj = new GameObject();
                    CommentPackage tempCommentPackage = tempCommentObj.AddComponent<CommentPackage>();
                    tempCommentPackage.username = (string)aComment["UserName"];
                    tempCommentPackage.text = (string)aComment["Text"];
                    tempCommentPackage.externalEventNotifier = _externalEventNotifier;

                    string tempPictureUrl = (string)aComment["PictureUrl"];
                    DateTime tempDate = DateTime.Now;
                    // The parsed date is treated as UTC and turned into local time; a date that
                    // fails to parse falls back to the current time, so that comment sorts as the
                    // newest.
                    if (DateTime.TryParse((string)aComment["Date"], out var tempParsedDate))
                    {
                        tempDate = DateTime.SpecifyKind(tempParsedDate, DateTimeKind.Utc).ToLocalTime();
                    }
                    else
                    {
                        tempDate = DateTime.Now;
                    }

                    tempCommentPackage.datetime = tempDate;

                    commentsData.Add(tempCommentPackage);

                    // Every picture request gets its own ID, separate from _tempRequestID.
                    string tempRequestID7 = Guid.NewGuid().ToString();
                    _externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_GetUserPicture",
                        (tempRequestID7, tempPictureUrl, tempCommentObj, true, string.Empty));
                }

                // Compares t2 with t1 to sort in descending order, so the newest comment comes
                // first.
                commentsData.Sort((t1, t2) => t2.datetime.CompareTo(t1.datetime));
            }

            // Runs even when result is 0, so the list and the counter are updated either way.
            DisplayFeedback();
        }

        private void DisplayFeedback()
        {
            _LoopListView.SetListItemCount(commentsData.Count, true);
            _LoopListView.RefreshAllShownItem();

            // Moving back to the first shown item and its offset keeps the scroll position after
            // the count changes.
            var tempIndexAndOffset = _LoopListView.GetFirstShownItemIndexAndOffset();
            _LoopListView.MovePanelToItemIndex(tempIndexAndOffset.mItemIndex, tempIndexAndOffset.mItemOffset);

            // Example with 3 comments: calls with the counter at 0 and 1 only increment it, and
            // the call at 2 (2 >= 3 - 1) notifies the view and resets it. With 0 comments, 0 >= -1
            // notifies on the first call.
            if(_currentCommentCount >= commentsData.Count - 1)
            {
                _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", commentsData.Count == 0);
                _currentCommentCount = 0;
            }
            else
            {
                _currentCommentCount++;
            }
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Returns null for an index out of range or for a package whose object has been
            // destroyed; Unity's null check treats a destroyed object as null.
            if (index < 0 || index >= commentsData.Count) return null;
            
            CommentPackage commentData = commentsData[index];
            if (commentData == null) return null;
            
            // Rows come from the list view's "PlanetCollab_FeedbackObject" prefab, which must
            // carry a PlanetCollab_FeedbackObject component.
            LoopListViewItem2 item = listView.NewListViewItem("PlanetCollab_FeedbackObject");
            PlanetCollab_FeedbackObject itemScript = item.GetComponent<PlanetCollab_FeedbackObject>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
            }

            itemScript.SetData(commentData.username, commentData.text, commentData.picture);
            return item;
        }

        /// <summary>
        /// Public and hooked to the UIView show event; it stops any running timeout first, so only
        /// one timeout is ever pending.
        /// </summary>
        public void StartCount()
        {
            if (_fetchTimeoutCoroutine != null)
                StopCoroutine(_fetchTimeoutCoroutine);
            _fetchTimeoutCoroutine = StartCoroutine(CommentFetchTimeout(COMMENT_FETCH_TIMEOUT));
        }

        /// <summary>
        /// If no matching reply arrives within the delay, the view still gets the same update as on
        /// success, so its loading tab is hidden.
        /// </summary>
        private IEnumerator CommentFetchTimeout(float delay)
        {
            yield return new WaitForSeconds(delay);
            Debug.Log("<color=red>[PlanetCollab_FeedbackViewController]</color>" +
                ": <color=orange>fail to fetch data from server...</color>");
            _fetchTimeoutCoroutine = null;
            _localEventNotifier.NotifyEvent("PlanetCollab_UpdateUIView", commentsData.Count == 0);
        }
    }
}
