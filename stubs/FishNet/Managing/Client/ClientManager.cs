// Stand-in for FishNet.Managing.Client.ClientManager (FishNet, asset store): the client side of a NetworkManager. It
// starts and stops the connection through the transport (at this machine, on the given port), keeps the connections of
// the clients the server told it of (its own is Connection), makes its copies of the server's network objects from its
// own prefabs, applies their synchronized changes, runs the [ObserversRpc]/[TargetRpc] calls it receives, and removes
// its copies when the connection stops.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Client
{
    public sealed class ClientManager : MonoBehaviour
    {
        [NonSerialized] readonly Dictionary<int, NetworkConnection> m_Clients = new Dictionary<int, NetworkConnection>();
        [NonSerialized] readonly Dictionary<int, NetworkObject> m_Spawned = new Dictionary<int, NetworkObject>();
        [NonSerialized] NetworkConnection m_Connection;
        [NonSerialized] bool m_Started;
        [NonSerialized] NetworkManager m_NetworkManager;

        NetworkManager Manager { get { return m_NetworkManager != null ? m_NetworkManager : (m_NetworkManager = GetComponent<NetworkManager>()); } }

        Transport Transport { get { return Manager.TransportManager.Transport; } }

        /// <summary>This client's connection; the connection of no client (id -1) while not connected.</summary>
        public NetworkConnection Connection { get { return m_Connection ?? NetworkConnection.Empty; } }

        /// <summary>The connections of the server's clients, this one's included, by client id.</summary>
        public Dictionary<int, NetworkConnection> Clients { get { return m_Clients; } }

        public bool Started { get { return m_Started; } }

        /// <summary>Connects to the server on the port; the address is replaced by this machine's (see Transport).</summary>
        public bool StartConnection(string address, ushort port)
        {
            Transport.SetClientAddress(address);
            Transport.SetPort(port);
            return Transport.StartConnection(false);
        }

        public bool StopConnection() { return Transport.StopConnection(false); }

        #region Stand-in plumbing
        internal void OnClientConnectionState(LocalConnectionState state, int clientId)
        {
            if (state == LocalConnectionState.Started)
            {
                m_Connection = new NetworkConnection(Manager, clientId, true);
                m_Clients.Clear();
                m_Clients[clientId] = m_Connection;
                m_Started = true;
            }
            else if (state == LocalConnectionState.Stopped)
            {
                m_Started = false;
                foreach (NetworkObject nob in m_Spawned.Values.ToList()) RemoveCopy(nob);
                m_Spawned.Clear();
                m_Clients.Clear();
                m_Connection = null;
            }
        }

        internal void HandlePacket(LoopbackPacket packet)
        {
            if (!m_Started) return;
            NetworkObject nob;
            switch (packet.Kind)
            {
                case LoopbackPacket.Kinds.ClientIds:
                case LoopbackPacket.Kinds.ClientIdAdded:
                    foreach (int id in packet.Ids) GetConnection(id);
                    break;
                case LoopbackPacket.Kinds.ClientIdRemoved:
                    foreach (int id in packet.Ids) m_Clients.Remove(id);
                    break;
                case LoopbackPacket.Kinds.Spawn:
                    SpawnCopy(packet);
                    break;
                case LoopbackPacket.Kinds.Despawn:
                    if (!m_Spawned.TryGetValue(packet.ObjectId, out nob)) break;
                    m_Spawned.Remove(packet.ObjectId);
                    RemoveCopy(nob);
                    break;
                case LoopbackPacket.Kinds.Rpc:
                    if (!m_Spawned.TryGetValue(packet.ObjectId, out nob) || nob == null) break;
                    NetworkBehaviour behaviour = nob.GetBehaviour(packet.Behaviour);
                    if (behaviour != null) RpcLinker.Receive(behaviour, packet.Key, packet.Payload, null, false);
                    break;
                case LoopbackPacket.Kinds.SyncType:
                    if (!m_Spawned.TryGetValue(packet.ObjectId, out nob) || nob == null) break;
                    nob.ReadSyncChanges(packet);
                    break;
            }
        }

        void SpawnCopy(LoopbackPacket packet)
        {
            NetworkObject prefab = Manager.SpawnablePrefabs == null ? null : Manager.SpawnablePrefabs.GetObject(false, packet.PrefabId);
            if (prefab == null)
            {
                Debug.LogError($"PrefabId {packet.PrefabId} could not be found; object {packet.ObjectId} will not spawn.");
                return;
            }
            NetworkObject nob = Instantiate(prefab, packet.Position, packet.Rotation);
            nob.transform.localScale = packet.Scale;
            nob.Initialize(Manager, packet.ObjectId, packet.OwnerId < 0 ? NetworkConnection.Empty : GetConnection(packet.OwnerId), false);
            nob.ReadSpawnState(packet);
            m_Spawned[packet.ObjectId] = nob;
            if (!nob.gameObject.activeSelf) nob.gameObject.SetActive(true);
            nob.StartCallbacks(false);
            nob.RaiseInitialSyncChanges();
        }

        void RemoveCopy(NetworkObject nob)
        {
            if (nob == null) return;
            nob.StopCallbacks(false);
            nob.Deinitialize(false);
            Destroy(nob.gameObject);
        }

        /// <summary>This side's connection object of a client id (made when first heard of).</summary>
        internal NetworkConnection GetConnection(int clientId)
        {
            if (clientId < 0) return null;
            if (!m_Clients.TryGetValue(clientId, out NetworkConnection conn))
                m_Clients[clientId] = conn = new NetworkConnection(Manager, clientId, false);
            return conn;
        }

        internal void Send(LoopbackPacket packet) { Transport.SendToServer(packet); }
        #endregion
    }
}
