using System;
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using CyneRa.FishNetModule.Server;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

namespace Tests.FishNet
{
    /// <summary>
    /// The module's network as one process holds it: the lobby server as the Player starts it (stand-in FN_LobbyServer on
    /// port 7770, with its game server template), and clients as the Player's FishNet builder makes them, each with its own
    /// NetworkManager, FN_ClientFSM and states, notifiers and copies of the network prefabs.
    /// </summary>
    sealed class FishNetWorld
    {
        public static ushort LobbyPort => Player.FishNetScenes.LobbyPort;

        public FN_LobbyServer Lobby;
        readonly Transform m_Prefabs;

        internal FishNetWorld()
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
            world.Lobby = Player.FishNetScenes.StartLobby();
            EngineLoop.Frames(2);
            return world;
        }

        public Client AddClient(string name)
        {
            var built = Player.FishNetScenes.BuildClient(name, m_Prefabs);
            var client = new Client { Network = built.Network, Fsm = built.Fsm, Rpc = built.Rpc, External = built.External, Custom = built.Custom, Board = built.Board };
            client.External.OnEventNotified += (e, d) => client.Events.Add((e, d));
            client.Custom.OnEventNotified += (e, d) => client.Events.Add((e, d));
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
