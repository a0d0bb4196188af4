/*
 * Sends a design's edits to the server when the current user created that design. On entering, it
 * reads the LOD object, subscribes to external events, and compares the user id from the external
 * blackboard with the design's creator. A non-creator finishes the state at once with success,
 * while the creator triggers the PlanetDesignObject's own submit. A local event carrying the
 * edited values is forwarded as an add-or-update request with the planet id inserted. The server
 * reply whose id equals the design UID decides whether the state completes with success or
 * failure.
 */
using static CyneRa.Common.SocialEvents.SocialQueryConstants;
using Custom.Editor;
using System.Collections.Generic;
using UnityEngine;
using CyneRa.FishNetModule.Common;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_SubmitChangeToServer : PlanetDesignObject_Base
    {
        public const string StateName = nameof(PlanetDesignObject_SubmitChangeToServer);

        public override string GetStateName => StateName;

        [Header("Runtime"), InspectorReadOnly, SerializeField]
        protected GameObject _lodObject;

        public override void Enter(object dataObj)
        {
            Debug.Log("[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_SubmitChangeToServer</color>");

            base.Enter(dataObj);

            ParseExternalComponents();

            // Subscribing before the submit starts puts the handler in place for any reply that
            // follows.
            InitExternalComponents(isAdd: true);

            UpdateInfoToServer();
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            InitExternalComponents(isAdd: false);
        }

        public override void Dispose()
        {
            base.Dispose();
            InitExternalComponents(isAdd: false);
            _planetDesignInfo = null;
            _externalEventNotifier = null;
            _externalDataBlackboard = null;
        }

        protected override void ParseExternalComponents()
        {
            base.ParseExternalComponents();
            if (!_localDataBlackBoard.TryGetData("DataKey_LODObject", out object lodObj))
            {
                Debug.LogError("[PlanetDesignObject_SubmitChangeToServer]: unable to parse external data blackboard...");
                return;
            }
            _lodObject = lodObj as GameObject;
        }

        /// <summary>
        /// The handler is removed before it is added, so repeated Enter calls never register it
        /// twice; Exit and Dispose pass false, which only unsubscribes.
        /// </summary>
        private void InitExternalComponents(bool isAdd)
        {
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;
            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }

        private void OnExternalEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) { return; }
            switch (eventName)
            {
                case nameof(SocialQueryEvent_OnQueryReplied):
                    HandleSocialQueryReply(eventData);
                    break;
            }
        }

        //Callback
        protected override void OnEventNotified(string eventName, object eventData)
        {
            // Base handling runs first; this state adds only the local submit event, whose payload
            // is passed unchanged to HandleTrySubmitDataChangesToServer.
            base.OnEventNotified(eventName, eventData);
            if (string.IsNullOrEmpty(eventName)) { return; }
            switch (eventName)
            {
                case "Event_TrySubmitPlanetObjectDataChangesToServer":
                    HandleTrySubmitDataChangesToServer(eventData);
                    break;
            }
        }

        private void UpdateInfoToServer()
        {
            var planetDesignObject = _lodObject.GetComponentInParent<PlanetDesignObject>();
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out object designUserUIDData))
            {
                Debug.LogError("[PlanetDesignObject_SubmitChangeToServer]: current user id not found...");
                return;
            }
            string creatorUID = _planetDesignInfo.createdByUserID;

            // The blackboard id is unboxed as an int and compared as text with createdByUserID, so
            // 42 matches "42"; a boxed value of any other type throws InvalidCastException.
            if (((int)designUserUIDData).ToString() == creatorUID)
            {
                planetDesignObject.SubmitChangesToServer();
            }
            else
            {
                // A non-creator skips the server round trip and ends the state as successful.
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }

        }

        private void HandleSocialQueryReply(object eventData)
        {
            var replyData = eventData as (string, Dictionary<string, object>)?;
            if (replyData == null) { return; }
            // Replies are matched to this design by UID, and all others are ignored.
            if (replyData.Value.Item1 != _planetDesignInfo.planetDesignUID) { return; }
            HandleUserUpdateDesignActionReply(replyData.Value.Item1, replyData.Value.Item2);
        }

        private void HandleUserUpdateDesignActionReply(string requestId, Dictionary<string, object> replyDatas)
        {
            // Success notifies other clients through a custom RPC before publishing the update
            // result and completing. Failure publishes false and completes with false, sending no
            // RPC.
            if (PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
            {
                var rpcRequest = new PlanetRPC_ContentPayload { targetMethod = "PlanetCollab_RPC_OnPlayerUpdateDesign" };
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_SendCustomRPC", (rpcRequest.ToSerializedValue(), RPCTargetType.All_ExcludeSender));
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_OnServerUpdateDesignComplete", (requestId, true));
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
            else
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_OnServerUpdateDesignComplete", (requestId, false));
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
            }
        }

        private void HandleTrySubmitDataChangesToServer(object eventData)
        {
            // The payload must be boxed as exactly this six-item tuple; otherwise the cast gives
            // null and the request is dropped with an error log.
            var submitRequest = eventData as (string, int, string, Vector3, Quaternion, Vector3)?;
            if (submitRequest == null)
            {
                Debug.LogError("[PlanetDesignObject_SubmitChangeToServer]: invalid inputs, skipped...");
                return;
            }
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetSummaryInfo", out object planetSummaryInfo))
            {
                Debug.LogError("[PlanetDesignObject_SubmitChangeToServer]: current planet summary info not found...");
                return;
            }
            var planetInfo = planetSummaryInfo as CyneRa.Common.DataModels.PlanetSummaryInfo;
            // The planet id is inserted as the second item, so the request carries the first
            // payload item, then the planet id, then the remaining five items in their original
            // order.
            _externalEventNotifier.NotifyEvent("PlanetCollab_Request_AddOrUpdatePlanetDesign", (submitRequest.Value.Item1, planetInfo.id, submitRequest.Value.Item2, submitRequest.Value.Item3, submitRequest.Value.Item4, submitRequest.Value.Item5, submitRequest.Value.Item6));
        }
    }
}
