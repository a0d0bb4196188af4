// Stand-in for the FishNet lobby server (FN_LobbyServer, a server program outside the source): listens on the lobby
// port of this machine, answers the create-or-join room requests its lobby players' handlers pass on, and starts each
// game room as an in-process server on the next free port (from the game server template); the game servers' own
// scripts are the module's handlers on the room's player prefab and on the room's data object (its player list and
// shared data), which each room spawns once as it starts. It uses the module's own types, so it is compiled into
// the Player (Player.csproj), not the stand-ins' assembly; Player/Scenes/FishNetScenes.cs builds its objects.
using System;
using System.Collections.Generic;
using Custom.PriorityEventService;
using CyneRa.FishNetModule.Common;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace CyneRa.FishNetModule.Server
{
    public class FN_LobbyServer : MonoBehaviour
    {
        private const string LocalAddress = FN_CommonConstantUtils.FN_ServerAddressKey_LocalHost;

        [Header("Components")]
        [Tooltip("The lobby's NetworkManager; its PlayerSpawner spawns the player with the room request handler.")]
        [SerializeField] private NetworkManager _lobbyNetworkManager;
        [Tooltip("The notifier the lobby players' FN_ClientRequestRPC_ServerRoomHandler use on this server.")]
        [SerializeField] private EventNotifier _rpcEventNotifier;
        [Tooltip("A prefab (outside the running scene) with a NetworkManager, transport and PlayerSpawner, copied for each game room.")]
        [SerializeField] private GameObject _gameServerTemplate;
        [Tooltip("The room's data object (FN_ClientRequestRPC_GameRoomDataHandler), one for all of a room's players.")]
        [SerializeField] private NetworkObject _roomDataPrefab;

        [Header("Settings")]
        [SerializeField] private ushort _lobbyPort = 7770;
        [SerializeField] private ushort _firstGameServerPort = 7777;
        [SerializeField] private LobbyServerSettings _settings = new LobbyServerSettings();

        private readonly Dictionary<string, (GameServerOverview overview, NetworkManager server)> _gameServers =
            new Dictionary<string, (GameServerOverview, NetworkManager)>();
        private ushort _nextGameServerPort;

        private void Start()
        {
            _nextGameServerPort = _firstGameServerPort;
            _rpcEventNotifier.OnEventNotified += OnRPCEventNotified;
            _lobbyNetworkManager.ServerManager.StartConnection(_lobbyPort);
        }

        private void OnDestroy()
        {
            if (_rpcEventNotifier != null) _rpcEventNotifier.OnEventNotified -= OnRPCEventNotified;
        }

        /// <summary>The running game room of that name, if any.</summary>
        public NetworkManager GetGameServer(string roomName)
        {
            return _gameServers.TryGetValue(roomName, out var entry) ? entry.server : null;
        }

        private void OnRPCEventNotified(string eventName, object eventData)
        {
            if (eventName != FN_RPCConstantUtils.FN_RPC_LobbyEvent_OnClientCreateOrJoinRequest) return;

            var request = (GameServerRequest)eventData;
            request.errorCode = AssignGameServer(request);
            request.requestingServerStatus = request.errorCode == FN_ErrorCodes.ErrorCode_Default ? GameServerStatus.Running : GameServerStatus.Error;
            request.updateTime = DateTime.Now;
            _rpcEventNotifier.NotifyEvent(FN_RPCConstantUtils.FN_RPC_LobbyEvent_ReplyJoinRoom, request);
        }

        /// <summary>
        /// Joins the named room when it has room, or starts it; fills in the room's port and returns the error code.
        /// </summary>
        private int AssignGameServer(GameServerRequest request)
        {
            string roomName = request.gameServerInfo == null ? null : request.gameServerInfo.serverName;
            if (string.IsNullOrEmpty(roomName)) return FN_ErrorCodes.ErrorCode_InvalidName;

            if (!_gameServers.TryGetValue(roomName, out var entry) || entry.server == null)
            {
                if (_gameServers.Count >= _settings.maxNumGameServerLimit) return FN_ErrorCodes.ErrorCode_MaxNumGameServerReached;

                entry = StartGameServer(request);
                if (entry.server == null) return FN_ErrorCodes.ErrorCode_FailToInitializeGameServer;
                _gameServers[roomName] = entry;
            }

            if (entry.overview.IsFull) return FN_ErrorCodes.ErrorCode_MaxNumPlayerInRoomReached;

            // The client reaches the room at the lobby's address, on the room's port.
            request.gameServerInfo.serverAddress = string.Empty;
            request.gameServerInfo.serverPort = entry.overview.serverInfo.serverPort;
            return FN_ErrorCodes.ErrorCode_Default;
        }

        private (GameServerOverview, NetworkManager) StartGameServer(GameServerRequest request)
        {
            GameObject serverObject = Instantiate(_gameServerTemplate);
            serverObject.name = $"GameServer_{request.gameServerInfo.serverName}";
            DontDestroyOnLoad(serverObject); // a server of its own, not of the app's scenes
            serverObject.SetActive(true);
            NetworkManager server = serverObject.GetComponent<NetworkManager>();

            ushort port = _nextGameServerPort++;
            if (server == null || !server.ServerManager.StartConnection(port))
            {
                Destroy(serverObject);
                return (null, null);
            }
            server.ServerManager.Spawn(Instantiate(_roomDataPrefab));

            var overview = new GameServerOverview
            {
                serverInfo = new ServerInfo { serverName = request.gameServerInfo.serverName, serverPort = port },
                gameServerSettings = request.gameServerSettings,
                createAt = DateTime.Now,
                lastUpdateAt = DateTime.Now,
                serverStatus = GameServerStatus.Running
            };
            server.ServerManager.OnRemoteConnectionState += (NetworkConnection conn, RemoteConnectionStateArgs args) =>
            {
                if (args.ConnectionState == RemoteConnectionState.Started)
                    overview.playerInfos[conn.ClientId] = new PlayerInfo { playerId = conn.ClientId, address = LocalAddress, connectedAt = DateTime.Now };
                else
                    overview.playerInfos.Remove(conn.ClientId);
                overview.lastUpdateAt = DateTime.Now;
            };
            return (overview, server);
        }
    }
}
