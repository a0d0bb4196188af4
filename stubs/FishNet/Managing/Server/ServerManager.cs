// Stand-in for FishNet.Managing.Server.ServerManager (FishNet, asset store): the server side of a NetworkManager. It
// starts and stops listening through the transport, keeps a connection per client, tells every client the ids of the
// others, spawns and despawns network objects for all its clients (each client observes every object), sends the
// changes of their synchronized types, runs the [ServerRpc] calls clients send, and despawns a leaving client's objects.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Server
{
    public sealed class ServerManager : MonoBehaviour
    {
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        /// <summary>Stand-in hook for PlayerSpawner: a client is connected and has been sent the spawned objects.</summary>
        internal event Action<NetworkConnection> ClientReady;

        [NonSerialized] readonly Dictionary<int, NetworkConnection> m_Clients = new Dictionary<int, NetworkConnection>();
        [NonSerialized] readonly Dictionary<int, NetworkObject> m_Spawned = new Dictionary<int, NetworkObject>();
        [NonSerialized] int m_NextObjectId;
        [NonSerialized] bool m_Started;
        [NonSerialized] NetworkManager m_NetworkManager;

        NetworkManager Manager { get { return m_NetworkManager != null ? m_NetworkManager : (m_NetworkManager = GetComponent<NetworkManager>()); } }

        Transport Transport { get { return Manager.TransportManager.Transport; } }

        public Dictionary<int, NetworkConnection> Clients { get { return m_Clients; } }

        public bool Started { get { return m_Started; } }

        public bool StartConnection(ushort port)
        {
            Transport.SetPort(port);
            return Transport.StartConnection(true);
        }

        /// <summary>
        /// The sendDisconnectMessage argument is ignored here, unlike FishNet, where true first
        /// sends every client a disconnect message.
        /// </summary>
        public bool StopConnection(bool sendDisconnectMessage) { return Transport.StopConnection(true); }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            NetworkObject nob = go == null ? null : go.GetComponent<NetworkObject>();
            if (nob == null)
            {
                Debug.LogError($"Object {(go == null ? "null" : go.name)} cannot be spawned because it does not have a NetworkObject.");
                return;
            }
            Spawn(nob, ownerConnection);
        }

        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null)
        {
            // Unlike FishNet, an owner whose connection belongs to another NetworkManager makes
            // that manager's server do the spawn, not this one.
            NetworkManager ownerManager = ownerConnection == null ? null : ownerConnection.NetworkManager;
            if (ownerManager != null && ownerManager != Manager)
            {
                ownerManager.ServerManager.Spawn(nob, ownerConnection);
                return;
            }
            if (!m_Started)
            {
                Debug.LogWarning("Cannot spawn object because server is not active.");
                return;
            }
            if (nob.IsServerInitialized)
            {
                Debug.LogWarning($"{nob.name} is already spawned.");
                return;
            }

            int objectId = m_NextObjectId++;
            // The server's copy is the server's, not the app's: a scene the app unloads in this process keeps it.
            if (nob.transform.parent == null) DontDestroyOnLoad(nob.gameObject);
            nob.Initialize(Manager, objectId, ownerConnection ?? NetworkConnection.Empty, true);
            m_Spawned[objectId] = nob;
            if (!nob.gameObject.activeSelf) nob.gameObject.SetActive(true);
            nob.StartCallbacks(true);
            // The spawn message carries the full state, so changes made by the start callbacks are not sent again.
            nob.ResetSyncChanges();
            LoopbackPacket packet = nob.SpawnPacket();
            // Every client gets the spawn here; FishNet sends it only to the object's observers,
            // as its observer conditions choose them.
            foreach (NetworkConnection conn in m_Clients.Values.ToList()) Send(conn, packet);
        }

        public void Despawn(NetworkObject networkObject, DespawnType? despawnType = null)
        {
            if (networkObject == null || !networkObject.IsServerInitialized) return;
            NetworkManager objectManager = networkObject.NetworkManager;
            if (objectManager != null && objectManager != Manager)
            {
                objectManager.ServerManager.Despawn(networkObject, despawnType);
                return;
            }

            var packet = new LoopbackPacket { Kind = LoopbackPacket.Kinds.Despawn, ObjectId = networkObject.ObjectId };
            foreach (NetworkConnection conn in m_Clients.Values.ToList()) Send(conn, packet);
            m_Spawned.Remove(networkObject.ObjectId);
            networkObject.StopCallbacks(true);
            networkObject.Deinitialize(true);
            if (despawnType == DespawnType.Pool) networkObject.gameObject.SetActive(false);
            else Destroy(networkObject.gameObject);
        }

        #region Stand-in plumbing
        internal void OnServerConnectionState_Internal(LocalConnectionState state)
        {
            if (state == LocalConnectionState.Started) m_Started = true;
            if (state == LocalConnectionState.Stopped)
            {
                m_Started = false;
                foreach (NetworkObject nob in m_Spawned.Values.ToList())
                    if (nob != null) Despawn(nob);
                m_Spawned.Clear();
                m_Clients.Clear();
            }
        }

        internal void OnRemoteConnectionState_Internal(RemoteConnectionState state, int clientId)
        {
            var args = new RemoteConnectionStateArgs(state, clientId, 0);
            if (state == RemoteConnectionState.Started)
            {
                // Changes made so far go to the clients that have the objects; the new one gets their full state.
                LoopbackNetwork.FlushDirty();
                var conn = new NetworkConnection(Manager, clientId, false);
                foreach (NetworkConnection other in m_Clients.Values.ToList())
                    Send(other, new LoopbackPacket { Kind = LoopbackPacket.Kinds.ClientIdAdded, Ids = new[] { clientId } });
                m_Clients[clientId] = conn;
                Send(conn, new LoopbackPacket { Kind = LoopbackPacket.Kinds.ClientIds, Ids = m_Clients.Keys.ToArray() });
                foreach (NetworkObject nob in m_Spawned.Values.ToList())
                    if (nob != null) Send(conn, nob.SpawnPacket());
                RaiseRemote(conn, args);
                if (ClientReady != null) LoopbackNetwork.Raise(ClientReady, conn);
                return;
            }

            if (!m_Clients.TryGetValue(clientId, out NetworkConnection leaving)) return;
            m_Clients.Remove(clientId);
            RaiseRemote(leaving, args);
            foreach (NetworkObject nob in m_Spawned.Values.ToList())
                if (nob != null && ReferenceEquals(nob.Owner, leaving)) Despawn(nob);
            foreach (NetworkConnection other in m_Clients.Values.ToList())
                Send(other, new LoopbackPacket { Kind = LoopbackPacket.Kinds.ClientIdRemoved, Ids = new[] { clientId } });
        }

        void RaiseRemote(NetworkConnection conn, RemoteConnectionStateArgs args)
        {
            if (OnRemoteConnectionState == null) return;
            foreach (Action<NetworkConnection, RemoteConnectionStateArgs> handler in OnRemoteConnectionState.GetInvocationList())
                LoopbackNetwork.Guard(() => handler(conn, args));
        }

        internal void HandlePacket(int clientId, LoopbackPacket packet)
        {
            if (packet.Kind != LoopbackPacket.Kinds.Rpc) return;
            if (!m_Clients.TryGetValue(clientId, out NetworkConnection conn)) return;
            if (!m_Spawned.TryGetValue(packet.ObjectId, out NetworkObject nob) || nob == null) return;
            NetworkBehaviour behaviour = nob.GetBehaviour(packet.Behaviour);
            if (behaviour != null) RpcLinker.Receive(behaviour, packet.Key, packet.Payload, conn, true);
        }

        internal void Send(NetworkConnection conn, LoopbackPacket packet)
        {
            if (conn == null || !m_Clients.ContainsKey(conn.ClientId)) return;
            Transport.SendToClient(conn.ClientId, packet);
        }

        internal void SendToObservers(NetworkObject nob, LoopbackPacket packet, NetworkConnection exclude = null)
        {
            // The nob argument is ignored and every client but the excluded one gets the packet,
            // unlike FishNet, which sends only to that object's observers.
            foreach (NetworkConnection conn in m_Clients.Values.ToList())
                if (!ReferenceEquals(conn, exclude)) Send(conn, packet);
        }

        internal NetworkConnection GetConnection(int clientId)
        {
            return m_Clients.TryGetValue(clientId, out NetworkConnection conn) ? conn : null;
        }
        #endregion
    }
}
