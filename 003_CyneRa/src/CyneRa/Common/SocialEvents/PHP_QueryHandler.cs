/*
 * Builds form-encoded comment queries for a design and sends them through SocialQueryHelper's
 * legacy query path, naming this GameObject as the reply target. GetComments fetches comments and
 * AddComment posts one. Both add login fields from the helper only when a user is logged in, and
 * add optional fields only when their arguments differ from the defaults. Replies come back to
 * HandleReplies as a request id with a dictionary and are rebroadcast as a
 * "SocialQueryEvent_OnQueryReplied" event.
 */
using Custom.PriorityEventService;
using Obvious.Soap;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Object = UnityEngine.Object;

namespace CyneRa.Common.SocialEvents
{
    public class PHP_QueryHandler : MonoBehaviour, IHandleReplies
    {
        [Header("Components")]
        [SerializeField] private bool _isDebugMode;
        [SerializeField] private SocialQueryHelper _socialQueryHelper;
        [SerializeField] private EventNotifier _externalEventNotifier;
        
        public void GetComments(string requestID, string sDesignID, int limit, string existingCommentIds, int lookingForId = -1)
        {
            var parameterObj = new WWWForm();
            // Logged-out requests send no credentials at all. The password field carries the
            // session token, not a password.
            if (_socialQueryHelper.IsLoggedIn)
            {
                var token = _socialQueryHelper.GetToken(false);
                var session = _socialQueryHelper.SessionToken;
                parameterObj.AddField("username", _socialQueryHelper.LocalUserDisplayName);
                parameterObj.AddField("password", session);
                parameterObj.AddField("token", token);
                parameterObj.AddField("user_id", _socialQueryHelper.LocalUserID);
            }
            
            parameterObj.AddField("DesignUID", sDesignID);
            parameterObj.AddField("Limit", limit);
            // An empty existingCommentIds or a lookingForId of -1 leaves that field out of the
            // form entirely.
            if (existingCommentIds != "")
            {
                parameterObj.AddField("existing_ids", existingCommentIds);
            }
            
            if (lookingForId != -1)
            {
                parameterObj.AddField("lookingForId", lookingForId);
            }
            
            parameterObj.AddField("method", "GetComments");
            // Passes the same 20f and 3 arguments as AddComment, but no query id.
            _socialQueryHelper.RequestLegacyQuery(requestID, _socialQueryHelper.LocalServiceUrl, parameterObj, "GetComments", gameObject, 20f, 3, null, null);
            
        }
        
        public void AddComment(string requestID, string sDesignID, string sDate, string sCommentText, int nLatestCommentID, int parentId = -1, string mentions = "", int replyToId = -1, int fakeId = 0)
        {
            var token = _socialQueryHelper.GetToken(false);
            var session = _socialQueryHelper.SessionToken;
            var parameterObj = new WWWForm();
            // Unlike GetComments, this sends the display name even when logged out. The other
            // credential fields are still sent only after a login.
            parameterObj.AddField("username", _socialQueryHelper.LocalUserDisplayName);
            if (_socialQueryHelper.IsLoggedIn)
            {
                parameterObj.AddField("user_id", _socialQueryHelper.LocalUserID);
                parameterObj.AddField("password", session);
                parameterObj.AddField("token", token);
            }

            parameterObj.AddField("DesignUID", sDesignID);
            parameterObj.AddField("Date", sDate);
            parameterObj.AddField("Text", sCommentText);
            parameterObj.AddField("LatestID", nLatestCommentID);
            // -1 and an empty string are the "not given" values for the optional reply fields, and
            // those fields are then left out.
            if (parentId != -1)
            {
                parameterObj.AddField("parent_id", parentId);
            }
            
            if (mentions != "")
            {
                parameterObj.AddField("mentions", mentions);
            }
            
            if (replyToId != -1)
            {
                parameterObj.AddField("replyToId", replyToId);
            }
            
            parameterObj.AddField("method", "AddComment");
            // The query id tags replies. It stays null for a top-level comment, becomes "reply"
            // when replyToId is set, and has fakeId appended when that is non-zero, so replyToId
            // 42 with fakeId 7 gives "reply:7".
            string queryID = null;
            if (replyToId != -1)
            {
                queryID = "reply";
                if (fakeId != 0)
                {
                    queryID = queryID + ":" + fakeId;
                }
            }

            _socialQueryHelper.RequestLegacyQuery(requestID, _socialQueryHelper.LocalServiceUrl, parameterObj, "AddComment", gameObject, 20f, 3, queryID, null);
        }
        
        /// <summary>
        /// Accepts only a boxed (string, Dictionary&lt;string, object&gt;) tuple. A reply with a
        /// null or empty dictionary, or an empty request id, is dropped before any logging or
        /// notification.
        /// </summary>
        public void HandleReplies(object requestDataObject)
        {
            var requestData = requestDataObject as (string requestId, Dictionary<string, object> receivedDataDictionary)?;
            if (requestData.HasValue == false)
            {
                return;
            }

            var (requestId, receivedDataDictionary) = requestData.Value;

            if (receivedDataDictionary == null)
            {
                return;
            }

            if (receivedDataDictionary.Count == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(requestId))
            {
                return;
            }

            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>{nameof(PHP_QueryHandler)}</color>]: <color=green>request {requestId} received {receivedDataDictionary.Count} data</color>");
            }
            
            _externalEventNotifier?.NotifyEvent("SocialQueryEvent_OnQueryReplied", (requestId, receivedDataDictionary));
        }
    }
}
