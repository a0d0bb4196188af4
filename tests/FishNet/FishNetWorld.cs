using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using CyneRa.FishNetModule.Server;
using FishNet.Component.Spawning;
using FishNet.Component.Transforming;
using FishNet.Managing;
using FishNet.Managing.Object;
using FishNet.Object;
using FishNet.Transporting.Tugboat;
using UnityEngine;

namespace Tests.FishNet
{
    /// <summary>
    /// The module's network as one process holds it: the lobby server (stand-in FN_LobbyServer on port 7770) with a game
    /// server template, and clients, each with its own NetworkManager, FN_ClientFSM and states, notifiers and copies of
    /// the three network prefabs (lobby player with the room handler; room player with the data, custom call and object
    /// handlers; the network object with transform and animator), listed in the same order on every side.
    /// </summary>
    sealed class FishNetWorld
    {
        public const ushort LobbyPort = 7770;

        public FN_LobbyServer Lobby;
        readonly Transform m_Prefabs;

        FishNetWorld()
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            m_Prefabs = holder.transform;
        }

        /// <summary>A fresh engine with the lobby server listening.</summary>
        public static FishNetWorld Start()
        {
            EngineLoop.Reset();
            var world = new FishNetWorld();
            world.BuildServers();
            EngineLoop.Frames(2);
            return world;
        }

        void BuildServers()
        {
            var lobbyRpc = ScriptableObject.CreateInstance<EventNotifier>();
            var serverSide = ScriptableObject.CreateInstance<EventNotifier>();
            PrefabObjects prefabs = Prefabs("Server", serverSide, serverSide, serverSide, null, lobbyRpc);

            var template = Child("GameServerTemplate");
            template.AddComponent<NetworkManager>().SpawnablePrefabs = prefabs;
            template.AddComponent<Tugboat>();
            template.AddComponent<PlayerSpawner>().SetPlayerPrefab(prefabs.GetObject(true, 1));

            var lobby = new GameObject("LobbyServer");
            lobby.SetActive(false);
            var manager = lobby.AddComponent<NetworkManager>();
            manager.SpawnablePrefabs = prefabs;
            lobby.AddComponent<Tugboat>();
            lobby.AddComponent<PlayerSpawner>().SetPlayerPrefab(prefabs.GetObject(true, 0));
            Lobby = lobby.AddComponent<FN_LobbyServer>();
            Set(Lobby, "_lobbyNetworkManager", manager);
            Set(Lobby, "_rpcEventNotifier", lobbyRpc);
            Set(Lobby, "_gameServerTemplate", template);
            lobby.SetActive(true);
        }

        /// <summary>A client's (or the servers') copies of the network prefabs, wired to its notifiers.</summary>
        PrefabObjects Prefabs(string side, EventNotifier rpc, EventNotifier custom, EventNotifier external, DataBlackboard board, EventNotifier lobbyRpc = null)
        {
            var lobbyPlayer = Child(side + "LobbyPlayer").AddComponent<NetworkObject>();
            Set(lobbyPlayer.gameObject.AddComponent<FN_ClientRequestRPC_ServerRoomHandler>(), "_rpcEventNotifier", lobbyRpc ?? rpc);

            var networkObject = Child(side + "NetworkObject").AddComponent<NetworkObject>();
            var transform = networkObject.gameObject.AddComponent<NetworkTransform>();
            var animator = networkObject.gameObject.AddComponent<Animator>();
            var clientObject = networkObject.gameObject.AddComponent<FN_ClientNetworkObject>();
            Set(clientObject, "_localNetworkObject", networkObject);
            Set(clientObject, "_localNetworkTransform", transform);
            Set(clientObject, "_externalEventNotifier", external);
            Set(networkObject.gameObject.AddComponent<FN_ClientNetworkAnimator>(), "_externalAnimator", animator);

            var roomPlayer = Child(side + "RoomPlayer").AddComponent<NetworkObject>();
            var data = roomPlayer.gameObject.AddComponent<FN_ClientRequestRPC_GameRoomDataHandler>();
            Set(data, "_rpcEventNotifier", rpc);
            Set(data, "_externalEventnotifier", custom);
            Set(data, "_externalDataBlackboard", board);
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
            return list;
        }

        public Client AddClient(string name)
        {
            var client = new Client
            {
                Rpc = ScriptableObject.CreateInstance<EventNotifier>(),
                External = ScriptableObject.CreateInstance<EventNotifier>(),
                Custom = ScriptableObject.CreateInstance<EventNotifier>(),
                Board = ScriptableObject.CreateInstance<DataBlackboard>()
            };
            client.External.OnEventNotified += (e, d) => client.Events.Add((e, d));
            client.Custom.OnEventNotified += (e, d) => client.Events.Add((e, d));

            var network = new GameObject(name + "Network");
            client.Network = network.AddComponent<NetworkManager>();
            client.Network.SpawnablePrefabs = Prefabs(name, client.Rpc, client.Custom, client.External, client.Board);
            network.AddComponent<Tugboat>();

            var states = new List<CustomEventStateGeneric>
            {
                State<FN_ClientState_Idle>(name, client.Rpc), State<FN_ClientState_ConnectToLobby>(name, client.Rpc),
                State<FN_ClientState_ConnectToRoom>(name, client.Rpc), State<FN_ClientState_Error>(name, client.Rpc),
                State<FN_ClientState_Disconnect>(name, client.Rpc), State<FN_ClientState_Dispose>(name, client.Rpc)
            };
            var fsmObject = new GameObject(name + "FSM");
            fsmObject.SetActive(false);
            var runtimeStates = new GameObject("RuntimeStates").transform;
            runtimeStates.SetParent(fsmObject.transform, false);
            client.Fsm = fsmObject.AddComponent<FN_ClientFSM>();
            Set(client.Fsm, "_networkManager", client.Network);
            Set(client.Fsm, "_rpcEventNotifier", client.Rpc);
            Set(client.Fsm, "_customContentEventNotifier", client.Custom);
            Set(client.Fsm, "_externalEventNotifier", client.External);
            Set(client.Fsm, "_localEventNotifierTemplate", ScriptableObject.CreateInstance<EventNotifier>());
            Set(client.Fsm, "_localDataBlackBoardTemplate", ScriptableObject.CreateInstance<DataBlackboard>());
            Set(client.Fsm, "_useClonedBlackBoardTemplate", true);
            Set(client.Fsm, "_runtimeStateRoot", runtimeStates);
            Set(client.Fsm, "_stateTemplateDictionary", states);
            Set(client.Fsm, "_defaultStateTemplate", states[0]);
            Set(client.Fsm, "_errorStateTemplate", states[3]);
            fsmObject.SetActive(true);
            return client;
        }

        /// <summary>Connects to the lobby, waits as the demo does, and joins the room.</summary>
        public static void JoinRoom(Client client, string room, int playerLimit = 4)
        {
            client.Fsm.ConnectToLobbyServer();
            Assert(EngineLoop.RunUntil(() => client.Fsm.ConnectionStatus == ConnectionStatusType.Lobby, 120), "lobby");
            EngineLoop.RunFor(1f);
            client.Fsm.CreateOrJoinGameRoom(room, playerLimit, true, null);
            Assert(EngineLoop.RunUntil(() => client.Fsm.ConnectionStatus == ConnectionStatusType.GameRoom, 600), "room");
            EngineLoop.Frames(5);
        }

        static void Assert(bool condition, string what)
        {
            if (!condition) throw new InvalidOperationException("not reached: " + what);
        }

        T State<T>(string name, EventNotifier rpc) where T : FN_ClientState_Base
        {
            var state = Child(name + typeof(T).Name).AddComponent<T>();
            Set(state, "_rpcEventNotifier", rpc);
            return state;
        }

        GameObject Child(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(m_Prefabs, false);
            return go;
        }

        public static T Set<T>(T target, string field, object value) { return Player.SceneBuilder.Set(target, field, value); }

        public static object Get(object target, string field) { return Player.SceneBuilder.Get(target, field); }
    }

    sealed class Client
    {
        public NetworkManager Network;
        public FN_ClientFSM Fsm;
        public EventNotifier Rpc, External, Custom;
        public DataBlackboard Board;
        public readonly List<(string Name, object Data)> Events = new List<(string, object)>();

        public int Id => Fsm.LocalClientManager.Connection.ClientId;

        public IEnumerable<object> Data(string eventName) => Events.Where(e => e.Name == eventName).Select(e => e.Data);

        /// <summary>The custom calls received: (content, target type, sender's client id).</summary>
        public IEnumerable<(string, RPCTargetType, int)> Calls() => Data(FN_RPCConstantUtils.FN_RPC_ClientEvent_OnCustomContentCalled)
            .Select(d => ((string, RPCTargetType, global::FishNet.Connection.NetworkConnection))d)
            .Select(c => (c.Item1, c.Item2, c.Item3 == null ? -1 : c.Item3.ClientId));

        /// <summary>This client's copies of the objects of a type, with their NetworkObject on this client's manager.</summary>
        public List<T> Copies<T>() where T : NetworkBehaviour => UnityEngine.Object.FindObjectsOfType<T>()
            .Where(c => c.NetworkObject != null && c.NetworkObject.NetworkManager == Network && c.IsClientInitialized).ToList();
    }
}
