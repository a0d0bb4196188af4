/*
 * Relays custom-content requests over FishNet. When the owning client's RPC notifier raises
 * FN_RPC_ClientEvent_RequestCustomCall with a (content, target type, target connection) tuple,
 * that request goes to the server through a ServerRpc. The server dispatches by RPCTargetType to
 * an ObserversRpc or TargetRpc, and each receiving client raises
 * FN_RPC_ClientEvent_OnCustomContentCalled on the external notifier with (content, target type,
 * sender connection). The ServerOnly case raises that event on the RPC notifier instead. Lifecycle
 * callbacks report start and stop on the external notifier only where _isMine, set in
 * OnStartNetwork, is true.
 */
using Custom.Editor;
using Custom.PriorityEventService;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

namespace CyneRa.FishNetModule.Common
{
    // Client event notifications.
    // FN_RPC_ClientEvent_RequestCustomCall
    // FN_RPC_ClientEvent_OnCustomContentCalled
    
    // External event notifications.
    // FN_ClientEvent_OnStartNetwork
    // FN_ClientEvent_OnStopNetwork
    // FN_ClientEvent_OnStartClient
    // FN_ClientEvent_OnStopClient
    public class FN_ClientRequestRPC_CustomCallHandler : NetworkBehaviour
    {
        /// <summary>
        /// Source of the incoming request events on the owner, and also where the server raises
        /// ServerOnly results.
        /// </summary>
        [Header("Components")] 
        [Tooltip("Refer to RPCEventNotifier")] 
        [SerializeField] protected EventNotifier _rpcEventNotifier;
        
        /// <summary>
        /// Receives the lifecycle events and every OnCustomContentCalled result delivered to a
        /// client.
        /// </summary>
        [Tooltip("Refer to CustomContentRPCEventNotifier")]
        [SerializeField] protected EventNotifier _externalEventnotifier;

        /// <summary>
        /// _isMine is copied from the owner check once in OnStartNetwork and stays false on
        /// machines that do not own this object.
        /// </summary>
        [Header("Runtime Datas")] 
        [Tooltip("Client-Side: indicates the handler is local or remote.")]
        [InspectorReadOnly] [SerializeField] private bool _isMine;
        
        public override void OnStartNetwork()
        {
            base.OnStartNetwork();
            InitRPCEventListener(true);
            _isMine = base.Owner.IsLocalClient;
            if (_isMine)
            {
                _externalEventnotifier.NotifyEvent("FN_ClientEvent_OnStartNetwork", LocalConnection);
            }
        }

        public override void OnStopNetwork()
        {
            base.OnStopNetwork();
            // Unsubscribe so that a stopped object no longer reacts to request events.
            InitRPCEventListener(false);
            if(_isMine) 
            {
                _externalEventnotifier.NotifyEvent("FN_ClientEvent_OnStopNetwork", LocalConnection);
            }
        }


        public override void OnStartClient() 
        {
            base.OnStartClient();
            // Depends on _isMine having been set in OnStartNetwork; if that had not run, the flag
            // would still be false and nothing would be reported.
            if(_isMine) 
            {
                _externalEventnotifier.NotifyEvent("FN_ClientEvent_OnStartClient", LocalConnection);
            }
        }


        public override void OnStopClient() 
        {
            base.OnStopClient();
            if(_isMine) 
            {
                _externalEventnotifier.NotifyEvent("FN_ClientEvent_OnStopClient", LocalConnection);
            }
        }


        /// <summary>
        /// The handler is always removed first, so calling this with true twice still leaves a
        /// single subscription, and calling it with false when nothing is subscribed does no harm,
        /// since removing an absent delegate does nothing.
        /// </summary>
        void InitRPCEventListener(bool isAdd)
        {
            _rpcEventNotifier.OnEventNotified -= OnRPCEventNotified;
            if (isAdd)
            {
                _rpcEventNotifier.OnEventNotified += OnRPCEventNotified;
            }
        }
        private void OnRPCEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            
            // Every other name is ignored, including the OnCustomContentCalled event raised on
            // this notifier by the ServerOnly case.
            if (eventName == "FN_RPC_ClientEvent_RequestCustomCall")
            {
                RequestServerToSendCustomContent(eventData);
            }
        }
        
        
        private void RequestServerToSendCustomContent(object eventData)
        {
            // Non-owners return here, so only the owner sends a request for each raised event.
            if (!IsOwner)
            {
                return;
            }
            
            // `as` yields null when eventData is not a boxed (string, RPCTargetType,
            // NetworkConnection), for example a plain string or a (string, int) tuple, so payloads
            // of any other shape are dropped.
            var data = eventData as (string, RPCTargetType, NetworkConnection)?;

            if (data == null)
            {
                return;
            }

            // (string contentName, RPCTargetType rpcTargetType, NetworkConnection targetClient)
            if (data == null)
            {
                return;
            }

            // Check the custom content.
           
            if (string.IsNullOrEmpty(data.Value.Item1))
            {
                return;
            }
            
           
            
            // callerConn is left out here; on the server it holds the requesting client's
            // connection.
            RequestServerToSendCustomContent_RPC(data.Value.Item1, data.Value.Item2, data.Value.Item3);
        }

        /// <summary>
        /// ExcludeOwner = false runs this on every observing client including the owner, which is
        /// the requester because only the owner sends requests.
        /// </summary>
        [ObserversRpc(ExcludeOwner = false)]
        private void RequestServerToSendCustomContent_All_IncludeSender_RPC(string content, NetworkConnection senderConn)
        {
            // Notify everyone including SENDER(with custom config).

            #region OnCustomContentCalled

            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            if (_externalEventnotifier == null)
            {
                return;
            }
            _externalEventnotifier.NotifyEvent("FN_RPC_ClientEvent_OnCustomContentCalled", (content, RPCTargetType.All_IncludeSender, senderConn));

            #endregion
        }
        
        
        
        /// <summary>
        /// ExcludeOwner = true skips the owner's client, so the requester does not receive its own
        /// content back.
        /// </summary>
        [ObserversRpc(ExcludeOwner = true)]
        private void RequestServerToSendCustomContent_All_ExcludeSender_RPC(string content, NetworkConnection senderConn)
        {
            // Notify everyone but NOT SENDER(with custom config).

            #region OnCustomContentCalled

            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            if (_externalEventnotifier == null)
            {
                return;
            }
            _externalEventnotifier.NotifyEvent("FN_RPC_ClientEvent_OnCustomContentCalled", (content, RPCTargetType.All_ExcludeSender, senderConn));

            #endregion

        }
        
        /// <summary>
        /// RunLocally = true also runs the body on the server that invokes it. The ClientId
        /// comparison then lets only the machine whose local connection matches the target raise
        /// the event.
        /// </summary>
        [TargetRpc(RunLocally = true)]
        private void RequestServerToSendCustomContent_TargetOnly_RunLocally_RPC(NetworkConnection targetClientConn, string content, NetworkConnection senderConn)
        {
            // Notify target client with custom config.

            #region OnCustomContentCalled

            if (targetClientConn.ClientId != LocalConnection.ClientId)
            {
                return;
            }

            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            if (_externalEventnotifier == null)
            {
                return;
            }
            _externalEventnotifier.NotifyEvent("FN_RPC_ClientEvent_OnCustomContentCalled", (content, RPCTargetType.TargetOnly_RunLocally, senderConn));

            #endregion
        }
        
        /// <summary>
        /// Same checks as the local variant, but the body runs only on the receiving side.
        /// </summary>
        [TargetRpc(RunLocally = false)]
        private void RequestServerToSendCustomContent_TargetOnly_RunRemotely_RPC(NetworkConnection targetClientConn, string content, NetworkConnection senderConn)
        {
            // Notify target client with custom config.

            #region OnCustomContentCalled

            if (targetClientConn.ClientId != LocalConnection.ClientId)
            {
                return;
            }

            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            if (_externalEventnotifier == null)
            {
                return;
            }
            _externalEventnotifier.NotifyEvent("FN_RPC_ClientEvent_OnCustomContentCalled", (content, RPCTargetType.TargetOnly_RunRemotely, senderConn));

            #endregion
        }

        /// <summary>
        /// Runs on the server. FishNet fills callerConn with the sender's connection because it is
        /// the trailing NetworkConnection parameter with a null default. toTargetConn is used only
        /// by the two TargetOnly cases.
        /// </summary>
        [ServerRpc]
        private void RequestServerToSendCustomContent_RPC(string content, RPCTargetType type, NetworkConnection toTargetConn, NetworkConnection callerConn = null)// NetworkConnection targetClient
        {
                #region OnRequestContent

                switch (type)
                {
                    case RPCTargetType.All_IncludeSender: // Remote procedure call from server to all clients including caller.
                        RequestServerToSendCustomContent_All_IncludeSender_RPC(content, callerConn);
                        break;
                    case RPCTargetType.All_ExcludeSender: // Remote procedure call from server to all clients excluding caller.
                        RequestServerToSendCustomContent_All_ExcludeSender_RPC(content, callerConn);
                        break;
                    case RPCTargetType.TargetOnly_RunLocally: // Remote procedure call from server to target client.
                        RequestServerToSendCustomContent_TargetOnly_RunLocally_RPC(toTargetConn, content, callerConn);
                        break;
                    case RPCTargetType.TargetOnly_RunRemotely: // Remote procedure call from server to target client.
                        RequestServerToSendCustomContent_TargetOnly_RunRemotely_RPC(toTargetConn, content, callerConn);
                        break;
                    case RPCTargetType.ServerOnly: // Remote procedure call from server-side (internally).
                        // Raised on the server's RPC notifier rather than sent to clients.
                        // OnRPCEventNotified ignores this name, so only other listeners of that
                        // notifier react.
                        _rpcEventNotifier.NotifyEvent("FN_RPC_ClientEvent_OnCustomContentCalled", (content, RPCTargetType.ServerOnly, callerConn));
                        break;
                    default:
                        // Any value outside the five handled cases is logged and dropped without
                        // notifying anyone.
                        Debug.LogError($"[FN_ClientRequestRPC_CustomCallHandler]: RPC target {type} is not supported...");
                        break;
                }

                #endregion
        }

        
    }
}
