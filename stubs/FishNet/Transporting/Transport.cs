// Stand-in for FishNet.Transporting.Transport (FishNet, asset store): the base of the transports. Here every transport
// is the in-process loopback (LoopbackNetwork): a server listens on its port on this machine; a client connects to the
// port it is given, at this machine whatever address it is given; connection states and received data are raised as
// FishNet raises them to the client (Starting, then Started or, when nothing listens there, Stopping and Stopped); the
// server side is told to its ServerManager.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Managing;
using UnityEngine;

namespace FishNet.Transporting
{
    public abstract class Transport : MonoBehaviour
    {
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;
        public event Action<ClientReceivedDataArgs> OnClientReceivedData;

        [SerializeField] protected ushort _port = 7770;

        [NonSerialized] string m_ClientAddress = LoopbackNetwork.ServerAddress;
        [NonSerialized] LocalConnectionState m_ClientState;
        [NonSerialized] LocalConnectionState m_ServerState;
        /// <summary>Client side: the server transport it is connected to, and its id there.</summary>
        [NonSerialized] internal Transport m_Server;
        [NonSerialized] internal int m_ClientId = -1;
        /// <summary>Server side: the connected client transports by id.</summary>
        [NonSerialized] readonly Dictionary<int, Transport> m_Remotes = new Dictionary<int, Transport>();
        [NonSerialized] int m_NextClientId;
        [NonSerialized] NetworkManager m_NetworkManager;

        NetworkManager Manager { get { return m_NetworkManager != null ? m_NetworkManager : (m_NetworkManager = GetComponent<NetworkManager>()); } }

        public LocalConnectionState GetConnectionState(bool server) { return server ? m_ServerState : m_ClientState; }

        /// <summary>The address is not used: connections go to this machine (LoopbackNetwork.ServerAddress).</summary>
        public void SetClientAddress(string address) { m_ClientAddress = LoopbackNetwork.ServerAddress; }

        public void SetPort(ushort port) { _port = port; }

        public bool StartConnection(bool server)
        {
            if (server)
            {
                if (m_ServerState != LocalConnectionState.Stopped) return false;
                SetServerState(LocalConnectionState.Starting);
                if (!LoopbackNetwork.Listen(_port, this))
                {
                    Debug.LogError($"Server failed to start: port {_port} is already in use on this machine.");
                    SetServerState(LocalConnectionState.Stopping);
                    SetServerState(LocalConnectionState.Stopped);
                    return false;
                }
                SetServerState(LocalConnectionState.Started);
                return true;
            }

            if (m_ClientState != LocalConnectionState.Stopped) return false;
            SetClientState(LocalConnectionState.Starting);
            ushort port = _port;
            LoopbackNetwork.Post(() =>
            {
                if (this == null || m_ClientState != LocalConnectionState.Starting) return;
                Transport server = LoopbackNetwork.Find(port);
                if (server == null || server.m_ServerState != LocalConnectionState.Started)
                {
                    Debug.LogWarning($"Connection to {m_ClientAddress}:{port} was refused: no server listens on that port on this machine.");
                    SetClientState(LocalConnectionState.Stopping);
                    SetClientState(LocalConnectionState.Stopped);
                    return;
                }
                server.Accept(this);
            });
            return true;
        }

        public bool StopConnection(bool server)
        {
            if (server)
            {
                if (m_ServerState == LocalConnectionState.Stopped || m_ServerState == LocalConnectionState.Stopping) return false;
                SetServerState(LocalConnectionState.Stopping);
                foreach (int id in m_Remotes.Keys.ToList()) Kick(id);
                LoopbackNetwork.Unlisten(_port, this);
                SetServerState(LocalConnectionState.Stopped);
                return true;
            }

            if (m_ClientState == LocalConnectionState.Stopped || m_ClientState == LocalConnectionState.Stopping) return false;
            SetClientState(LocalConnectionState.Stopping);
            LoopbackNetwork.Post(() =>
            {
                if (this == null || m_ClientState != LocalConnectionState.Stopping) return;
                Transport server = m_Server;
                int id = m_ClientId;
                m_Server = null;
                m_ClientId = -1;
                if (server != null) server.Drop(id, this);
                SetClientState(LocalConnectionState.Stopped);
            });
            return true;
        }

        protected virtual void OnDestroy()
        {
            if (m_ServerState != LocalConnectionState.Stopped) StopConnection(true);
            Transport server = m_Server;
            int id = m_ClientId;
            m_Server = null;
            m_ClientId = -1;
            if (server != null) LoopbackNetwork.Post(() => { if (server != null) server.Drop(id, this); });
            if (m_ClientState != LocalConnectionState.Stopped) SetClientState(LocalConnectionState.Stopped);
        }

        #region Stand-in plumbing
        void Accept(Transport client)
        {
            int id = m_NextClientId++;
            m_Remotes[id] = client;
            client.m_Server = this;
            client.m_ClientId = id;
            RaiseRemote(RemoteConnectionState.Started, id);
            client.SetClientState(LocalConnectionState.Started);
        }

        void Drop(int id, Transport client)
        {
            if (!m_Remotes.TryGetValue(id, out Transport known) || !ReferenceEquals(known, client)) return;
            m_Remotes.Remove(id);
            RaiseRemote(RemoteConnectionState.Stopped, id);
        }

        /// <summary>The server ends a client's connection; the client hears it at the next tick.</summary>
        void Kick(int id)
        {
            Transport client = m_Remotes[id];
            m_Remotes.Remove(id);
            RaiseRemote(RemoteConnectionState.Stopped, id);
            LoopbackNetwork.Post(() =>
            {
                if (client == null || !ReferenceEquals(client.m_Server, this) || client.m_ClientId != id) return;
                client.m_Server = null;
                client.m_ClientId = -1;
                client.SetClientState(LocalConnectionState.Stopping);
                client.SetClientState(LocalConnectionState.Stopped);
            });
        }

        internal void SendToServer(LoopbackPacket packet)
        {
            Transport server = m_Server;
            int id = m_ClientId;
            if (server == null || m_ClientState != LocalConnectionState.Started) return;
            LoopbackNetwork.Post(() =>
            {
                if (server == null || !server.m_Remotes.TryGetValue(id, out Transport known) || !ReferenceEquals(known, this)) return;
                server.Manager.ServerManager.HandlePacket(id, packet);
            });
        }

        internal void SendToClient(int id, LoopbackPacket packet)
        {
            if (!m_Remotes.TryGetValue(id, out Transport client)) return;
            LoopbackNetwork.Post(() =>
            {
                if (client == null || !ReferenceEquals(client.m_Server, this) || client.m_ClientId != id) return;
                client.Manager.ClientManager.HandlePacket(packet);
                LoopbackNetwork.Raise(client.OnClientReceivedData, new ClientReceivedDataArgs(packet.Data, 0));
            });
        }

        void SetClientState(LocalConnectionState state)
        {
            m_ClientState = state;
            if (Manager != null) LoopbackNetwork.Guard(() => Manager.ClientManager.OnClientConnectionState(state, m_ClientId));
            LoopbackNetwork.Raise(OnClientConnectionState, new ClientConnectionStateArgs(state, 0));
        }

        void SetServerState(LocalConnectionState state)
        {
            m_ServerState = state;
            if (Manager != null) LoopbackNetwork.Guard(() => Manager.ServerManager.OnServerConnectionState_Internal(state));
        }

        void RaiseRemote(RemoteConnectionState state, int id)
        {
            if (Manager != null) LoopbackNetwork.Guard(() => Manager.ServerManager.OnRemoteConnectionState_Internal(state, id));
        }
        #endregion
    }
}
