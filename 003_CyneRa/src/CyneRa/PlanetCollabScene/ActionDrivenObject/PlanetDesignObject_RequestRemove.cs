/*
 * Drives a design object through a remove request. On entering, it reads the LOD object from the
 * local blackboard and subscribes to the external notifier. It then issues the delete request
 * through a deferred call and starts a looping scale pulse on the LOD object. Server replies
 * arrive as external events, and only the one whose id equals this design's UID is acted on; it
 * ends the state through OnStateComplete with success or failure. Exit and Dispose unsubscribe,
 * and Exit also kills the pulse.
 */
using static CyneRa.Common.SocialEvents.SocialQueryConstants;
using Custom.Editor;
using CyneRa.FishNetModule.Common;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_RequestRemove : PlanetDesignObject_Base
    {
        public const string StateName = nameof(PlanetDesignObject_RequestRemove);

        public override string GetStateName => StateName;

        /// <summary>
        /// These values are targets for a uniform local scale tween; with the defaults the LOD
        /// object pulses between 0.7 and 1.
        /// </summary>
        [SerializeField, Header("Breathing Settings"), Tooltip("Breathing effect minimum scale")]
        private float _minScale = 0.7f;
        [SerializeField, Tooltip("Breathing effect maximum scale")]
        private float _maxScale = 1f;
        [SerializeField, Tooltip("Breathing effect duration")]
        private float _duration = 2f;
        [SerializeField, Tooltip("Breathing effect ease type")]
        private Ease _easeType = Ease.InOutSine;

        [Header("Runtime"), InspectorReadOnly, SerializeField]
        protected GameObject _lodObject;

        /// <summary>
        /// Kept so the pulse can be killed on Exit, or restarted without leaving a second looping
        /// sequence running.
        /// </summary>
        private Sequence _breathSequence;

        public override void Enter(object dataObj)
        {
            Debug.Log("[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_RequestRemove</color>");

            base.Enter(dataObj);

            ParseExternalComponents();

            // Subscription happens before the delete request is issued, so the handler is already
            // in place when a reply arrives.
            InitExternalComponents(isAdd: true);
            DelayInitProcess(InitRequestToRemoveDesign);

            PlayFX();
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            InitExternalComponents(isAdd: false);
            DisposeFX();
        }

        public override void Dispose()
        {
            base.Dispose();
            InitExternalComponents(isAdd: false);
            _externalEventNotifier = null;
            _externalDataBlackboard = null;
            _planetDesignInfo = null;
        }

        /// <summary>
        /// The handler is always removed first, so repeated Enter calls cannot register it twice;
        /// removing a handler that was never added is a no-op for C# events. With isAdd false the
        /// method only unsubscribes.
        /// </summary>
        private void InitExternalComponents(bool isAdd)
        {
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;
            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }

        protected override void ParseExternalComponents()
        {
            base.ParseExternalComponents();
            // The LOD object is the target of the breathing tween; if the key is missing,
            // _lodObject keeps whatever value it held before.
            if (!_localDataBlackBoard.TryGetData("DataKey_LODObject", out object lodObj))
            {
                Debug.LogError("[PlanetDesignObject_RequestRemove]: unable to parse external data blackboard...");
                return;
            }
            _lodObject = lodObj as GameObject;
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

        private void HandleSocialQueryReply(object eventData)
        {
            // The as-cast to a nullable tuple yields null unless the boxed payload is exactly a
            // (string, Dictionary<string, object>) tuple, so payloads of other shapes are ignored.
            var replyData = eventData as (string, Dictionary<string, object>)?;
            if (replyData == null) { return; }
            if (_planetDesignInfo == null) { return; }
            if (string.IsNullOrEmpty(_planetDesignInfo.planetDesignUID)) { return; }
            // Item1 is the request id; a reply is tied to this design by comparing that id with
            // the design UID, so replies for other designs are dropped.
            if (replyData.Value.Item1 != _planetDesignInfo.planetDesignUID) { return; }
            HandleRequestServerConfirmRemoveReply(replyData.Value.Item1, replyData.Value.Item2);
        }

        private void HandleRequestServerConfirmRemoveReply(string requestId, Dictionary<string, object> replyDatas)
        {
            // On success, other clients are told through a custom RPC, then the removal result is
            // published and the state finishes. On failure, only the false result and a false
            // completion are sent, with no RPC.
            if (PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
            {
                var rpcRequest = new PlanetRPC_ContentPayload { targetMethod = "PlanetCollab_RPC_OnPlayerUpdateDesign" };
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_SendCustomRPC", (rpcRequest.ToSerializedValue(), RPCTargetType.All_ExcludeSender));
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_OnServerRemoveDesignComplete", (requestId, true));
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
            else
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_OnServerRemoveDesignComplete", (requestId, false));
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
            }
        }

        private void InitRequestToRemoveDesign()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetSummaryInfo", out object planetSummaryInfo))
            {
                Debug.LogError("[PlanetDesignObject_RequestRemove]: current planet summary info not found...");
                return;
            }
            var planetInfo = planetSummaryInfo as CyneRa.Common.DataModels.PlanetSummaryInfo;
            // The payload order is design UID, planet id, numeric planetDesignId, then designId;
            // int.Parse throws FormatException if planetDesignId is not an integer string.
            _externalEventNotifier.NotifyEvent("PlanetCollab_Request_DeletePlanetDesign", (_planetDesignInfo.planetDesignUID, planetInfo.id, int.Parse(_planetDesignInfo.planetDesignId), _planetDesignInfo.designId));
        }

        [ContextMenu("PlayFX")]
        private void PlayFX()
        {
            StartBreathing();
        }

        [ContextMenu("DisposeFX")]
        private void DisposeFX()
        {
            StopBreathing();
        }

        [ContextMenu("StartBreathing")]
        private void StartBreathing()
        {
            _breathSequence?.Kill();

            _breathSequence = DOTween.Sequence();
            // Each half of the cycle takes _duration * 0.5, so the default of 2 seconds gives 1
            // second toward _maxScale and 1 second toward _minScale.
            _breathSequence.Append(_lodObject.transform.DOScale(_maxScale, _duration * 0.5f).SetEase(_easeType));
            _breathSequence.Append(_lodObject.transform.DOScale(_minScale, _duration * 0.5f).SetEase(_easeType));
            // A loop count of -1 repeats forever, and Yoyo reverses the sequence on alternate
            // loops, so the pulse runs until StopBreathing kills it.
            _breathSequence.SetLoops(-1, LoopType.Yoyo);

            _breathSequence.Play();
        }

        [ContextMenu("StopBreathing")]
        private void StopBreathing()
        {
            _breathSequence?.Kill();
        }
    }
}
