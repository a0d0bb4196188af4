/*
 * Awake builds the states, subscribes to the local, custom content and transport events, and fills
 * the local blackboard with the client manager, transport and lobby info. It then enters the
 * default state. Connection, room and disconnect requests become state changes that carry enter
 * data. Spawning, custom calls and shared data requests skip the states and go straight to the RPC
 * notifier. Two sources set the connection status: the transport's connection state and the
 * states' lobby and room events. A change is announced only when the value differs. OnDestroy
 * removes the same subscriptions and clears the blackboard.
 */
using System.Collections.Generic;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.FishNetModule.Common;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Transporting;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    /// <summary>
    /// The FishNet client. Runs the FN_ClientState_* states on the NetworkManager's ClientManager and transport, which it
    /// puts on the local blackboard for them; hands the room services' requests to the RPC handlers on the RPC notifier;
    /// tells the connection status and the states' client events on the external notifier, and passes the handlers'
    /// custom content events to OnCustomContentEventNotified.
    /// </summary>
    public class FN_ClientFSM : CustomStateQueueGeneric
    {
        [Header("FishNet Components")]
        [SerializeField] protected NetworkManager _networkManager;
        [Tooltip("Notifier the RPC handlers listen to and reply on.")]
        [SerializeField] protected EventNotifier _rpcEventNotifier;
        [Tooltip("Notifier the RPC handlers raise custom calls, player list and shared data changes on.")]
        [SerializeField] protected EventNotifier _customContentEventNotifier;

        [Header("Settings")]
        [Tooltip("The lobby connected to when none is given.")]
        [SerializeField] protected ServerInfo _lobbyServerInfo = new ServerInfo
        {
            serverName = "LobbyServer",
            serverAddress = FN_CommonConstantUtils.FN_ServerAddressKey_LocalHost,
            serverPort = 7770
        };
        /// <summary>
        /// Only SetTransporter writes this. The None value also starts a disconnect.
        /// </summary>
        [SerializeField] protected ClientTransportType _transportType = ClientTransportType.Tugboat;

        [Header("Runtime")]
        [InspectorReadOnly]
        [SerializeField] private ConnectionStatusType _connectionStatus = ConnectionStatusType.None;

        public ConnectionStatusType ConnectionStatus => _connectionStatus;

        public ClientManager LocalClientManager => _networkManager.ClientManager;

        #region Unity Methods
        protected virtual void Awake()
        {
            // When no states are set up, Awake returns before subscribing or filling the
            // blackboard, and no state is entered.
            if (!InitStates())
            {
                Debug.LogError("[FN_ClientFSM]: no client states to run.");
                return;
            }

            InitListeners(true);
            InitTransporterListener(true);

            // These entries are added before the first state change so that the default state can
            // read them when it is entered.
            _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_ClientManager, LocalClientManager);
            _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_Transporter, _networkManager.TransportManager.Transport);
            _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_LobbyInfo, _lobbyServerInfo);

            // The default state is entered with no enter data.
            ChangeToState(_defaultStateTemplate.GetStateName, null);
        }

        protected virtual void OnDestroy()
        {
            // When there is no local notifier, OnDestroy skips all cleanup, including the
            // transport subscription and the blackboard.
            if (_localEventNotifier == null) return;

            InitListeners(false);
            InitTransporterListener(false);
            CleanUpBlackBoard();
        }
        #endregion

        #region Client Requests
        public void SetLobbyAddress(string address, ushort port, IPAddressType addressType)
        {
            _lobbyServerInfo = new ServerInfo
            {
                serverName = _lobbyServerInfo == null ? null : _lobbyServerInfo.serverName,
                serverAddress = address,
                serverPort = port,
                addressType = addressType
            };

            // The blackboard is updated only when it exists. Otherwise the new info is used from
            // the field alone.
            if (_localDataBlackBoard != null)
                _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_LobbyInfo, _lobbyServerInfo);
        }

        /// <summary>
        /// Connects to the given lobby, or to the one set with SetLobbyAddress when none is given.
        /// </summary>
        public void ConnectToLobbyServer(ServerInfo serverInfo = null)
        {
            // With no argument, this connects to the stored lobby info.
            ChangeToState(FN_ClientState_ConnectToLobby.StateName, serverInfo ?? _lobbyServerInfo);
        }

        public void CreateOrJoinGameRoom(string roomName, int playerLimit, bool visibility, Dictionary<string, string> customProperties)
        {
            // The request is the enter data of the room state, which reads these four fields.
            ChangeToState(FN_ClientState_ConnectToRoom.StateName, new JoinOrCreateRoomRequest
            {
                roomName = roomName,
                playerLimit = playerLimit,
                visibility = visibility,
                customProperties = customProperties
            });
        }

        public void DisconnectFromServer()
        {
            ChangeToState(FN_ClientState_Disconnect.StateName, null);
        }

        public void SpawnObject(FN_ClientNetworkObjectData objectData)
        {
            // These requests bypass the states and do not change the connection status.
            _rpcEventNotifier.NotifyEvent(FN_RPCConstantUtils.FN_RPC_ClientEvent_RequestToSpawnObject, objectData);
        }

        public void DespawnObject(string uniqueId)
        {
            _rpcEventNotifier.NotifyEvent(FN_RPCConstantUtils.FN_RPC_ClientEvent_RequestToDespawnObject, uniqueId);
        }

        /// <summary>
        /// The target connection is used by the target-only types only.
        /// </summary>
        public void SendCustomCalls(string content, RPCTargetType targetType, NetworkConnection targetClient)
        {
            // The three values travel as one tuple in this order, and the listening handler must
            // unpack them in the same order.
            _rpcEventNotifier.NotifyEvent(FN_RPCConstantUtils.FN_RPC_ClientEvent_RequestCustomCall, (content, targetType, targetClient));
        }

        public void AddOrUpdatePlayerInfo(string playerInfo)
        {
            _rpcEventNotifier.NotifyEvent(FN_RPCConstantUtils.FN_RPC_ClientEvent_AddOrUpdatePlayerInfo, playerInfo);
        }

        public void AddOrUpdateCustomData(Dictionary<string, CustomDataContainer> customDatas)
        {
            _rpcEventNotifier.NotifyEvent(FN_RPCConstantUtils.FN_RPC_ClientEvent_AddOrUpdateBlackboardData, customDatas);
        }

        public void RemoveCustomDataEntry(string key)
        {
            _rpcEventNotifier.NotifyEvent(FN_RPCConstantUtils.FN_RPC_ClientEvent_RemoveBlackboardData, key);
        }

        /// <summary>
        /// None takes the client offline: its connection is stopped.
        /// </summary>
        public void SetTransporter(ClientTransportType transportType)
        {
            _transportType = transportType;

            // Any type other than None is only stored.
            if (transportType == ClientTransportType.None)
                DisconnectFromServer();
        }
        #endregion

        #region Events
        protected override void InitListeners(bool isAdd)
        {
            // The base subscriptions are made or removed first, whatever happens with the custom
            // content notifier.
            base.InitListeners(isAdd);

            if (_customContentEventNotifier == null) return;

            // Removing before adding keeps a second call with true from subscribing twice. A call
            // with false only removes.
            _customContentEventNotifier.OnEventNotified -= OnCustomContentEventNotified;
            if (isAdd)
                _customContentEventNotifier.OnEventNotified += OnCustomContentEventNotified;
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            // The base handles the event before the status is updated or the event is forwarded.
            base.OnEventNotified(eventName, eventData);
            if (string.IsNullOrEmpty(eventName)) return;

            switch (eventName)
            {
                // Only these two events move the status. Every other event leaves it as it is.
                case FN_ClientConstants.FN_ClientEvent_OnLobbyServerConnected:
                    SetConnectionStatus(ConnectionStatusType.Lobby);
                    break;
                case FN_ClientConstants.FN_ClientEvent_OnGameRoomJoined:
                    SetConnectionStatus(ConnectionStatusType.GameRoom);
                    break;
            }

            // The states' client events are told outside as they are.
            if (eventName.StartsWith("FN_ClientEvent_") && _externalEventNotifier != null)
                _externalEventNotifier.NotifyEvent(eventName, eventData);
        }

        /// <summary>
        /// Custom calls, player list and shared data changes, and the handlers' start and stop events.
        /// </summary>
        protected virtual void OnCustomContentEventNotified(string eventName, object eventData)
        {
        }

        private void InitTransporterListener(bool isAdd)
        {
            if (_networkManager == null) return;

            Transport transport = _networkManager.TransportManager.Transport;
            // The same remove-then-add rule as in InitListeners applies to the transport.
            transport.OnClientConnectionState -= OnClientConnectionState;
            if (isAdd)
                transport.OnClientConnectionState += OnClientConnectionState;
        }

        private void OnClientConnectionState(ClientConnectionStateArgs args)
        {
            // Started has no case here. After Starting, the status stays Connecting until a state
            // reports that the lobby is connected or the room is joined.
            switch (args.ConnectionState)
            {
                case LocalConnectionState.Starting:
                    SetConnectionStatus(ConnectionStatusType.Connecting);
                    break;
                case LocalConnectionState.Stopping:
                    SetConnectionStatus(ConnectionStatusType.Stopping);
                    break;
                case LocalConnectionState.Stopped:
                    SetConnectionStatus(ConnectionStatusType.None);
                    break;
            }
        }

        protected void SetConnectionStatus(ConnectionStatusType status)
        {
            // Repeating a status raises no event. For example, two Stopping reports give one
            // notification.
            if (_connectionStatus == status) return;

            _connectionStatus = status;
            if (_externalEventNotifier != null)
                _externalEventNotifier.NotifyEvent(FN_ClientConstants.FN_ClientEvent_OnConnectionStateChanged, status);
        }

        private void ChangeToState(string stateName, object enterData)
        {
            // An unknown state name is logged and the current state is kept.
            if (!_runtimeStateDictionary.ContainsKey(stateName))
            {
                Debug.LogError($"[FN_ClientFSM]: state {stateName} not found...");
                return;
            }

            // The found state is entered with null as the second argument and the given enter
            // data.
            ChangeState(_runtimeStateDictionary[stateName], null, enterData);
        }
        #endregion
    }
}
