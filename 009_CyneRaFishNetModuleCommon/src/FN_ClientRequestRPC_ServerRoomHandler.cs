/*
 * Bridges room requests between local events and the network for one player-owned network object.
 * On network start it records whether the local client owns it and subscribes to an event
 * notifier, and on stop it unsubscribes. A client-side "request room" event makes the owner send a
 * server RPC. The server repackages that RPC as a game server request that carries the caller's
 * connection, and publishes it for lobby code. A lobby "reply" event on the server goes back
 * through a target RPC to the matching client, which publishes a success or failure event locally.
 */
using UnityEngine;
using Custom.PriorityEventService;
using System;
using Custom.Editor;

namespace CyneRa.FishNetModule.Common
{
    /// <summary>
    /// This class is mainly used for handling custom rooms event related RPCs.
    /// </summary>
    public class FN_ClientRequestRPC_ServerRoomHandler : FishNet.Object.NetworkBehaviour
    {
        [Header("Components")]
        [Tooltip("The rpc event notifier for handling the rpc events from different systems.")]
        [SerializeField] private EventNotifier _rpcEventNotifier;

        [Header("Runtime Datas")]
        [Tooltip("Indicates if this handler belongs to the local owner.")]
        [InspectorReadOnly]
        [SerializeField] private bool _isMine = false;

        public override void OnStartNetwork()
        {
            base.OnStartNetwork();

            // Only set here at network start, so it reflects ownership at that moment.
            this._isMine = base.Owner.IsLocalClient;
            InitRPCEventListener(true);
        }

        public override void OnStopNetwork()
        {
            base.OnStopNetwork();
            InitRPCEventListener(false);
        }

        /// <summary>
        /// Add/remove rpc event listener 
        /// </summary>
        /// <param name="isAdd"></param>
        private void InitRPCEventListener(bool isAdd)
        {
            // Removing first means a repeated add never leaves two subscriptions. Removing a
            // handler that was never added is a no-op for C# events.
            this._rpcEventNotifier.OnEventNotified -= OnRPCEventNotified;

            if (!isAdd)
            {
                return;
            }

            this._rpcEventNotifier.OnEventNotified += OnRPCEventNotified;
        }

        /// <summary>
        /// Called after the certain rpc event notified
        /// </summary>
        /// <param name="eventName">name of the event</param>
        /// <param name="eventData">associated event data</param>
        private void OnRPCEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            // Only these two names are handled, and any other event on the notifier falls to
            // default and is ignored. The direct casts throw InvalidCastException if the data has
            // another type.
            switch (eventName)
            {
                case "FN_RPC_ClientEvent_RequestRoom":
                    this.RequestServerToCreateOrJoinRoom((JoinOrCreateRoomRequest)eventData);
                    break;
                case "FN_RPC_LobbyEvent_ReplyJoinRoom":
                    this.ReplyClientToJoinRoom((GameServerRequest)eventData);
                    break;
                default:
                    break;
            }
        }

        // Send roomInfo to server, creat or join specific room.
        [FishNet.Object.ServerRpc]
        private void RequestServerToCreateOrJoinRoom_RPC(JoinOrCreateRoomRequest request, FishNet.Connection.NetworkConnection conn = null)
        {
            // Any instance where the server side isn't initialized returns here without
            // publishing.
            if (!base.IsServerInitialized)
            {
                return;
            }

            // The room name becomes the server name, the address is left empty and the port is
            // fixed at 7777 here.
            ServerInfo roomInfo = new ServerInfo
            {
                serverName = request.roomName,
                serverAddress = string.Empty,
                serverPort = 7777
            };

            GameServerSettings gameServerSettings = new GameServerSettings
            {
                maxPlayerLimit = request.playerLimit,
                visibility = request.visibility,
                customProperties = request.customProperties
            };

            // conn is the sender's connection, which FishNet fills in for a ServerRpc's trailing
            // NetworkConnection parameter. Storing it lets the reply find the requesting client.
            GameServerRequest serverRequest = new GameServerRequest
            {
                clientConn = conn,
                gameServerInfo = roomInfo,
                gameServerSettings = gameServerSettings,
            };

            this._rpcEventNotifier.NotifyEvent("FN_RPC_LobbyEvent_OnClientCreateOrJoinRequest", serverRequest);
        }

        private void RequestServerToCreateOrJoinRoom(JoinOrCreateRoomRequest request)
        {
            // Handlers on objects this client doesn't own ignore the event, so only the owner's
            // handler sends the request.
            if (!base.IsOwner)
            {
                return;
            }

            this.RequestServerToCreateOrJoinRoom_RPC(request);
        }

        // Tell client that create or join game room success or failed.
        [FishNet.Object.TargetRpc]
        private void ReplyClientToJoinRoom_RPC(FishNet.Connection.NetworkConnection targetClientConn, bool result, string targetRoomName, string gameServerAddress, int gameServerPort,int ErrorCode)
        {
            // Drops the call unless the target connection is this object's owner.
            if (targetClientConn.ClientId != base.OwnerId)
            {
                return;
            }

            if (result)
            {
                GameServerRequest replyRequest = new GameServerRequest
                {
                    clientConn = targetClientConn,
                    gameServerInfo = new ServerInfo
                    {
                        serverName = targetRoomName,
                        serverAddress = gameServerAddress,
                        serverPort = (ushort)gameServerPort
                    }
                };

                this._rpcEventNotifier.NotifyEvent("FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequest", replyRequest);
                return;
            }

            // On failure, only the error code is published.
            this._rpcEventNotifier.NotifyEvent("FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequestFailed", ErrorCode);
        }

        private void ReplyClientToJoinRoom(GameServerRequest request)
        {
            // When several handlers on the server hear the same event, only the one owned by the
            // requesting connection passes this check, so the reply is sent once.
            if (base.OwnerId != request.clientConn.ClientId)
            {
                return;
            }

            // Replies are only sent from an initialized server.
            if (!base.IsServerInitialized)
            {
                return;
            }

            // Success is derived from errorCode. A value of 0 gives result true, and the client
            // publishes the room name, address and port. Any other value, for example 5, gives
            // false, and the client publishes 5 as the failure.
            this.ReplyClientToJoinRoom_RPC
                (
                    request.clientConn,
                    request.errorCode == 0,
                    request.gameServerInfo.serverName,
                    request.gameServerInfo.serverAddress,
                    request.gameServerInfo.serverPort,
                    request.errorCode
                );
        }

        
    }
}
