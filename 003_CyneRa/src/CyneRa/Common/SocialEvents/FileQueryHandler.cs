/*
 * Forwards mesh-file requests to SocialQueryHelper, naming this GameObject as the reply target and
 * passing the configured timeout. Each reply is rebroadcast as a
 * "SocialQueryEvent_OnGetFileReplied" event carrying the request id and a success flag.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using TMPro;
using Custom.PriorityEventService;

namespace CyneRa.Common.SocialEvents
{
    public class FileQueryHandler : MonoBehaviour, IHandleReplies
    {
        [Header("Components")]
        [SerializeField] private SocialQueryHelper _socialQueryHelper;
        [SerializeField] private EventNotifier _externalEventNotifier;
        
        [Header("Settings")]
        [SerializeField] private float _defaultTimeOut = 120.0f;
        [SerializeField] private bool _isDebugMode;

        public void RequestToGetMeshFile(string requestID, string meshUid, string requestUrl)
        {
            _socialQueryHelper.RequestToGetMeshFile(requestID, meshUid, requestUrl, gameObject , _defaultTimeOut);
        }
        
        /// <summary>
        /// Accepts only a boxed (string, bool) tuple. Any other object makes the as-cast yield null
        /// and the reply is dropped, and so is a reply with an empty id.
        /// </summary>
        public void HandleReplies(object requestDataObject)
        {
            var requestData = requestDataObject as (string requestId, bool isSuccess)?;
            if (requestData.HasValue == false)
            {
                return;
            }

            var (requestId, isSuccess) = requestData.Value;

            if (string.IsNullOrEmpty(requestId))
            {
                return;
            }
            
            if (_isDebugMode)
            {
                Debug.Log("[<color=blue>FileQueryHandler</color>]: <color=green>request " + requestId + " " + (isSuccess ? "completed" : "failed") + "</color>");
            }

            _externalEventNotifier?.NotifyEvent("SocialQueryEvent_OnGetFileReplied", (requestId, isSuccess));
        }
        
    }
}
