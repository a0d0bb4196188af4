/*
 * Remembers which planet design object the add-comment popup belongs to, as delivered by an
 * external event. When the view UI submits a comment, it shows a success popup and sends an
 * add-comment request for that design. If the remembered object is missing or has left its display
 * state, it asks the game to return to the play state instead.
 */
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AddCommentViewController : PlanetCollab_BaseViewUIController
    {
        /// <summary>
        /// Name of the external event that supplies the design object to comment on.
        /// </summary>
        public const string UpdateAddCommentViewController = "UpdateAddCommentViewController";

        #region Inspector
        [SerializeField] private EventNotifier _popupEventNotifier;
        #endregion

        #region Runtime
        private PlanetDesignObject _tempPlanetDesignObject;
        #endregion

        private void Awake()
        {
            InitListeners(true);
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        /// <summary>
        /// Both subscriptions are removed before being re-added, so each handler is attached only
        /// once; Awake adds them and OnDestroy removes them.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            _localEventNotifier.OnEventNotified -= OnUIControllerEventNotified;
            _externalEventNotifier.OnEventNotified -= OnUIControllerEventNotifiedExternal;

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnUIControllerEventNotified;
                _externalEventNotifier.OnEventNotified += OnUIControllerEventNotifiedExternal;
            }
        }

        private void OnUIControllerEventNotifiedExternal(string eventName, object objData)
        {
            if (eventName == null)
                return;

            switch (eventName)
            {
                case UpdateAddCommentViewController:
                    var eventData = (CustomEventData)objData;
                    // The as cast yields null for any other payload, which UpdateAddComment then
                    // handles like a destroyed object.
                    _tempPlanetDesignObject = eventData.GenericData as PlanetDesignObject;
                    break;
            }
        }

        private void OnUIControllerEventNotified(string eventName, object objData)
        {
            if (eventName == null)
                return;

            switch (eventName)
            {
                case "PlanetCollab_UpdateControllerInfomation":
                    UpdateAddComment((CustomEventData)objData);
                    break;
            }
        }

        private void UpdateAddComment(CustomEventData eventData)
        {
            //This reason for exit this pop up because the object has already been destroyed.
            if(_tempPlanetDesignObject == null || _tempPlanetDesignObject.CurrentState.GetStateName != "PlanetDesignObject_Display")
            {
                // No popup is shown and no request is sent on this path.
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData() { CustomStringData = "PlanetGameState_Play" });
                return;
            }

            // The text comes from the view UI's confirm button and is trimmed before it is sent.
            var comment = (string)eventData.GenericData;
            comment = comment.Trim();

            // The success popup is shown before the request is sent and receives the design object
            // as its data.
            _popupEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData() { CustomStringData = "PlanetCollab_FeedbackAddSuccessPopup", GenericData = _tempPlanetDesignObject });

            // The request is a named tuple carrying a new GUID as transaction id and the local
            // time as a string. commentIdLimit is the id of the first entry in the design's
            // comment list, or 0 when that list is empty.
            _externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_AddComment", 
                (
                    transactionID: Guid.NewGuid().ToString(),
                    designID: _tempPlanetDesignObject.PlanetDesignInfo.designId,
                    commentDatetime: DateTime.Now.ToString(),
                    comment: comment,
                    commentIdLimit: _tempPlanetDesignObject.DesignInfo.commentList.Count > 0 ? _tempPlanetDesignObject.DesignInfo.commentList[0].id : 0,
                    parentCommentID: -1,
                    imageUrl: "",
                    imageDimensions: (imageWidth: -1, imageHeight: 0)
                ));
        }

        /// <summary>
        /// Reads the result code from the reply dictionary; the "result" key must exist and hold a
        /// boxed int.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            int errCode = (int)aData["result"];
        }
    }
}
