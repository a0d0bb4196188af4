using System.Collections.Generic;
using Custom.PriorityEventService;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Client.Demo;
using CyneRa.FishNetModule.Common;
using CyneRa.FishNetModule.Server;
using FishNet.Component.Spawning;
using FishNet.Component.Transforming;
using FishNet.Managing;
using FishNet.Managing.Object;
using FishNet.Object;
using FishNet.Transporting.Tugboat;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The FishNet module's scenes. The lobby stand-in (stubs/FishNet/LobbyServer), which the Player starts beside the app:
    /// its NetworkManager listening on the lobby port, the game server template each room copies, and the servers' network
    /// prefabs. The module's client demo ("FN_ClientDemo"): a client (its NetworkManager, FN_ClientFSM with the state
    /// templates, notifiers and network prefabs) and the demo host with FN_AutoClientSpawner (lobby, room, spawn),
    /// FN_AutoClient (moves the spawned object about), FN_ClientDebug (the debug console of the last events) and
    /// FN_ClientDebug_Inputs; each spawned object gets the demo animator with FN_ClientDebug_Animator and _Despawn.
    /// Network prefabs are listed in the same order on every side: lobby player, room player, network object.
    /// </summary>
    public static class FishNetScenes
    {
        public const string DemoName = "FN_ClientDemo";
        /// <summary>The lobby's port (of the lobby the Player starts, and the one a second user's Player joins): 7770, or CYNERA_LOBBY_PORT.</summary>
        public static ushort LobbyPort = ushort.TryParse(System.Environment.GetEnvironmentVariable("CYNERA_LOBBY_PORT"), out ushort port) ? port : (ushort)7770;

        /// <summary>That lobby on this machine: where a client goes when it is given none.</summary>
        public static ServerInfo Lobby => new ServerInfo { serverName = "LobbyServer", serverAddress = FN_CommonConstantUtils.FN_ServerAddressKey_LocalHost, serverPort = LobbyPort };
        public const string DemoRoom = "FN_DemoRoom";

        /// <summary>A client's objects, as a test or the Player reaches them.</summary>
        public sealed class Client
        {
            public NetworkManager Network;
            public FN_ClientFSM Fsm;
            public EventNotifier Rpc, External, Custom;
            public DataBlackboard Board;
        }

        /// <summary>The demo scene's objects.</summary>
        public sealed class Demo
        {
            public Client Client;
            public FN_AutoClientSpawner Spawner;
            public FN_AutoClient Mover;
            public FN_ClientDebug Console;
        }

        /// <summary>The last built demo scene.</summary>
        public static Demo Last { get; private set; }

        /// <summary>The lobby server's objects, kept across the app's scene loads; it listens from the next frame.</summary>
        public static FN_LobbyServer StartLobby()
        {
            var lobby = Make("FN_LobbyServer", null, false);
            var prefabs = Make("Prefabs", lobby.transform, false).transform;
            var lobbyRpc = ScriptableObject.CreateInstance<EventNotifier>();
            var serverSide = ScriptableObject.CreateInstance<EventNotifier>();
            var list = NetworkPrefabs(prefabs, serverSide, serverSide, serverSide, null, lobbyRpc);

            var template = Make("GameServerTemplate", prefabs);
            template.AddComponent<NetworkManager>().SpawnablePrefabs = list;
            template.AddComponent<Tugboat>();
            template.AddComponent<PlayerSpawner>().SetPlayerPrefab(list.GetObject(true, 1));

            var manager = lobby.AddComponent<NetworkManager>();
            manager.SpawnablePrefabs = list;
            lobby.AddComponent<Tugboat>();
            lobby.AddComponent<PlayerSpawner>().SetPlayerPrefab(list.GetObject(true, 0));
            var server = lobby.AddComponent<FN_LobbyServer>();
            Set(server, "_lobbyNetworkManager", manager);
            Set(server, "_rpcEventNotifier", lobbyRpc);
            Set(server, "_gameServerTemplate", template);
            Set(server, "_roomDataPrefab", list.GetObject(true, 3));
            Set(server, "_lobbyPort", LobbyPort);
            Set(server, "_firstGameServerPort", (ushort)(LobbyPort + 7));
            Object.DontDestroyOnLoad(lobby);
            lobby.SetActive(true);
            return server;
        }

        public static void BuildDemo(Scene scene)
        {
            var prefabs = Make("Prefabs", null, false).transform;
            var demo = new Demo { Client = BuildClient("FN_Client", prefabs) };
            Last = demo;
            var client = demo.Client;

            var animator = Make("FN_DemoAnimator", prefabs);
            animator.AddComponent<Animator>();
            animator.AddComponent<FN_ClientDebug_Animator>();
            animator.AddComponent<FN_ClientDebug_Despawn>();

            var host = Make("FN_AutoClient", null, false);
            demo.Spawner = host.AddComponent<FN_AutoClientSpawner>();
            Set(demo.Spawner, "_localClient", client.Fsm);
            Set(demo.Spawner, "_externalEventNotifier", client.External);
            Set(demo.Spawner, "_targeLobbyInfo", Lobby);
            Set(demo.Spawner, "_defaultRoomName", DemoRoom);
            demo.Mover = host.AddComponent<FN_AutoClient>();
            Set(demo.Mover, "_externalEventNotifier", client.External);
            demo.Console = host.AddComponent<FN_ClientDebug>();
            Set(demo.Console, "_externalEventNotifier", client.External);
            Set(demo.Console, "_customContentEventNotifier", client.Custom);
            Set(demo.Console, "_animatorDemoPrefab", animator);
            Set(demo.Console, "_externalDataBlackBoard", client.Board);
            var inputs = host.AddComponent<FN_ClientDebug_Inputs>();
            Set(inputs, "_client", client.Fsm);
            Set(inputs, "_externalBlackBoard", client.Board);
            Set(inputs, "_serverPortText", LobbyPort.ToString()); // its port field holds the lobby's, as the address field this machine
            // Its custom call goes to the first player of the room's list (once two have sent their info).
            Set(inputs, "_rpcTargetType", RPCTargetType.TargetOnly_RunRemotely);
            host.SetActive(true);
        }

        /// <summary>A client: its NetworkManager with the network prefabs (under the inactive holder), and its FSM with the states.</summary>
        public static Client BuildClient(string name, Transform prefabs)
        {
            var client = new Client
            {
                Rpc = ScriptableObject.CreateInstance<EventNotifier>(),
                External = ScriptableObject.CreateInstance<EventNotifier>(),
                Custom = ScriptableObject.CreateInstance<EventNotifier>(),
                Board = ScriptableObject.CreateInstance<DataBlackboard>()
            };

            client.Network = Make(name + "NetworkManager").AddComponent<NetworkManager>();
            client.Network.SpawnablePrefabs = NetworkPrefabs(Make(name + "Prefabs", prefabs).transform, client.Rpc, client.Custom, client.External, client.Board);
            client.Network.gameObject.AddComponent<Tugboat>();

            var holder = Make(name + "StateTemplates", prefabs).transform;
            var states = new List<FN_ClientState_Base>
            {
                State<FN_ClientState_Idle>(holder, client.Rpc), State<FN_ClientState_ConnectToLobby>(holder, client.Rpc),
                State<FN_ClientState_ConnectToRoom>(holder, client.Rpc), State<FN_ClientState_Error>(holder, client.Rpc),
                State<FN_ClientState_Disconnect>(holder, client.Rpc), State<FN_ClientState_Dispose>(holder, client.Rpc)
            };

            var fsm = Make(name, null, false);
            client.Fsm = fsm.AddComponent<FN_ClientFSM>();
            Set(client.Fsm, "_networkManager", client.Network);
            Set(client.Fsm, "_rpcEventNotifier", client.Rpc);
            Set(client.Fsm, "_customContentEventNotifier", client.Custom);
            Set(client.Fsm, "_lobbyServerInfo", Lobby);
            Set(client.Fsm, "_externalEventNotifier", client.External);
            Set(client.Fsm, "_localEventNotifierTemplate", ScriptableObject.CreateInstance<EventNotifier>());
            Set(client.Fsm, "_localDataBlackBoardTemplate", ScriptableObject.CreateInstance<DataBlackboard>());
            Set(client.Fsm, "_useClonedBlackBoardTemplate", true);
            Set(client.Fsm, "_runtimeStateRoot", Make("RuntimeStates", fsm.transform).transform);
            Set(client.Fsm, "_stateTemplateDictionary", states);
            Set(client.Fsm, "_defaultStateTemplate", states[0]);
            Set(client.Fsm, "_errorStateTemplate", states[3]);
            fsm.SetActive(true);
            return client;
        }

        static T State<T>(Transform holder, EventNotifier rpc) where T : FN_ClientState_Base
        {
            var state = Make(typeof(T).Name, holder).AddComponent<T>();
            Set(state, "_rpcEventNotifier", rpc);
            return state;
        }

        /// <summary>One side's copies of the network prefabs (lobby player, room player, network object, room data), wired to its notifiers (a server's lobby player to the lobby's).</summary>
        static PrefabObjects NetworkPrefabs(Transform holder, EventNotifier rpc, EventNotifier custom, EventNotifier external, DataBlackboard board, EventNotifier lobbyRpc = null)
        {
            var lobbyPlayer = Make("LobbyPlayer", holder).AddComponent<NetworkObject>();
            Set(lobbyPlayer.gameObject.AddComponent<FN_ClientRequestRPC_ServerRoomHandler>(), "_rpcEventNotifier", lobbyRpc ?? rpc);

            var networkObject = Make("NetworkObject", holder).AddComponent<NetworkObject>();
            var networkTransform = networkObject.gameObject.AddComponent<NetworkTransform>();
            var animator = networkObject.gameObject.AddComponent<Animator>();
            var clientObject = networkObject.gameObject.AddComponent<FN_ClientNetworkObject>();
            Set(clientObject, "_localNetworkObject", networkObject);
            Set(clientObject, "_localNetworkTransform", networkTransform);
            Set(clientObject, "_externalEventNotifier", external);
            Set(clientObject, "_debugVisualObject", Make("DebugVisual", networkObject.transform, false));
            var networkAnimator = Set(networkObject.gameObject.AddComponent<FN_ClientNetworkAnimator>(), "_externalAnimator", animator);
            Set(networkAnimator, "_isDebugMode", true); // the demo's copies of others' objects log the changes they get

            var roomPlayer = Make("RoomPlayer", holder).AddComponent<NetworkObject>();
            var calls = roomPlayer.gameObject.AddComponent<FN_ClientRequestRPC_CustomCallHandler>();
            Set(calls, "_rpcEventNotifier", rpc);
            Set(calls, "_externalEventnotifier", custom);
            var objects = roomPlayer.gameObject.AddComponent<FN_ClientRequestRPC_NetworkObjectHandler>();
            Set(objects, "_rpcEventNotifier", rpc);
            Set(objects, "_clientNetworkObjectTemplatePrefab", networkObject.gameObject);

            var list = ScriptableObject.CreateInstance<PrefabObjects>();
            list.AddObject(lobbyPlayer);
            list.AddObject(roomPlayer);
            list.AddObject(networkObject);
            // The room's player list and shared data: one object for the whole room, which its server spawns as it starts.
            var roomData = Make("RoomData", holder).AddComponent<NetworkObject>();
            var data = roomData.gameObject.AddComponent<FN_ClientRequestRPC_GameRoomDataHandler>();
            Set(data, "_rpcEventNotifier", rpc);
            Set(data, "_externalEventnotifier", custom);
            Set(data, "_externalDataBlackboard", board);
            list.AddObject(roomData);
            return list;
        }
    }
}
