/*
 * Shared base for the FishNet client states of an event-driven state machine. Enter reads the
 * transport and ClientManager from the shared blackboard. Only if both are present does it
 * subscribe to the RPC notifier and to the transport's connection and data callbacks. A missing
 * component stores error code 99 and completes the state with false. Exit unsubscribes and clears
 * runtime data, subclasses override the virtual hooks, and DelayThenChangeState is meant to be
 * called once per Execute frame to move on after a wait.
 */
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using FishNet.Managing.Client;
using FishNet.Serializing;
using FishNet.Transporting;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    public class FN_ClientState_Base : CustomEventStateGeneric, FN_IClientTransporterCallbacks
    {
        public const string StateName = nameof(FN_ClientState_Base);

        [Header("Components")]
        [SerializeField] protected EventNotifier _rpcEventNotifier;

        [Header("Runtime")]
        [InspectorReadOnly]
        [SerializeField] protected ClientManager _localClientManager;
        [InspectorReadOnly]
        [SerializeField] protected Transport _localTransporter;

        protected float _delayTimer = 0f;

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            // On failure the state has already been completed with false, so no listeners are
            // added.
            if (!GetEssentialComponents()) return;

            InitRPCEventListener(true);
            InitTransporterListeners(true);
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            
            // Unsubscribing must come before DisposeRuntimeDatas, which nulls _localTransporter;
            // in the other order the transport handlers would stay attached.
            InitRPCEventListener(false);
            InitTransporterListeners(false);
            DisposeRuntimeDatas();
        }

        protected virtual void DisposeRuntimeDatas()
        {
            _delayTimer = 0f;
            _localTransporter = null;
        }

        /// <summary>
        /// Reads both entries in order and casts them with as, so an entry of the wrong type yields
        /// null instead of failing. A missing entry stops at that point, logs, stores error code 99
        /// and signals completion with false.
        /// </summary>
        protected bool GetEssentialComponents()
        {
            if (!_localDataBlackBoard.TryGetData(FN_ClientConstants.FN_ClientKey_Transporter, out object transportObject))
            {
                Debug.LogError($"[{GetStateName}]: unable to get current FishNet transporter.");
                _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, 99);
                _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
                return false;
            }
            _localTransporter = transportObject as Transport;

            if (!_localDataBlackBoard.TryGetData(FN_ClientConstants.FN_ClientKey_ClientManager, out object clientObject))
            {
                Debug.LogError($"[{GetStateName}]: unable to get current FishNet ClientManager.");
                _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, 99);
                _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
                return false;
            }
            _localClientManager = clientObject as ClientManager;

            return true;
        }

        #region EVENT LISTENER
        protected void InitRPCEventListener(bool isAdd)
        {
            // Removing first keeps the handler from being attached twice when Enter runs again;
            // removing one that is not attached does nothing.
            _rpcEventNotifier.OnEventNotified -= OnRPCEventNotified;
            if (isAdd)
            {
                _rpcEventNotifier.OnEventNotified += OnRPCEventNotified;
            }
        }

        protected virtual void OnRPCEventNotified(string eventName, object eventData) { }
        #endregion

        #region GENERAL
        /// <summary>
        /// Adds each frame's delta time and fires once the total reaches maxWaittingTime: with the
        /// default 1.0 at 60 frames per second, about the 60th call sends OnTryChangeState.
        /// </summary>
        protected void DelayThenChangeState(string nextStateName, float maxWaittingTime = 1.0f)
        {
            _delayTimer += Time.deltaTime;
            if (_delayTimer < maxWaittingTime) return;

            if (_delayTimer < 0) return;
            // Dropping to -1 makes the following frames count up from below zero again, so the
            // change request is not sent on every frame after the first.
            _delayTimer = -1;

            _localEventNotifier.NotifyEvent(EventConstants.OnTryChangeState, nextStateName);
        }
        #endregion

        #region FISHNET_TRANSPORTER_CALLBACKS
        private void InitTransporterListeners(bool isAdd)
        {
            // Null when Enter could not find the transport, so an Exit after a failed Enter skips
            // this.
            if (_localTransporter == null) return;
            
            _localTransporter.OnClientConnectionState -= OnLocalClientConnectionState;
            _localTransporter.OnClientReceivedData -= OnClientReceivedData;
            if (isAdd)
            {
                _localTransporter.OnClientConnectionState += OnLocalClientConnectionState;
                _localTransporter.OnClientReceivedData += OnClientReceivedData;
            }
        }

        public virtual void OnLocalClientConnectionState(ClientConnectionStateArgs args)
        {
            if (_isDebugMode)
            {
                Debug.Log($"<color=blue>[{GetStateName}]: </color> <color=green>OnLocalClientConnectionState - {args.ConnectionState}</color>");
            }
        }

        public virtual void OnClientReceivedData(ClientReceivedDataArgs args)
        {
            if (_isDebugMode)
            {
                Debug.Log($"<color=blue>[{GetStateName}]: </color> <color=green>OnClientReceivedData - size {(args.Data == null? 0 : args.Data.Count)}</color>");
            }
        }
        #endregion
    }
}
