// Stand-in for FishNet.Transporting.Transport (FishNet, asset store): the base of the transports. Here every transport
// is the loopback (LoopbackNetwork): a server listens on its port on this machine (for other processes too, on a socket,
// with ServeOtherProcesses; when another program holds the port, it says so and serves this process alone); a client
// connects to the port it is given, at this machine whatever address it is given (to another process's server with
// JoinOtherProcesses, when none of this process listens there); connection states and received data are raised as
// FishNet raises them to the client (Starting, then Started or, when nothing listens there, Stopping and Stopped); the
// server side is told to its ServerManager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
        /// <summary>Server side: the connected clients of other processes by id, and the socket they connect to.</summary>
        [NonSerialized] readonly Dictionary<int, SocketLink> m_Links = new Dictionary<int, SocketLink>();
        [NonSerialized] TcpListener m_Listener;
        /// <summary>Client side: the link to another process's server it is connected to.</summary>
        [NonSerialized] SocketLink m_Link;
        [NonSerialized] int m_NextClientId;
        [NonSerialized] NetworkManager m_NetworkManager;

        NetworkManager Manager { get { return m_NetworkManager != null ? m_NetworkManager : (m_NetworkManager = GetComponent<NetworkManager>()); } }

        public LocalConnectionState GetConnectionState(bool server) { return server ? m_ServerState : m_ClientState; }

        /// <summary>The address is not used: connections go to this machine (LoopbackNetwork.ServerAddress).</summary>
        public void SetClientAddress(string address) { m_ClientAddress = LoopbackNetwork.ServerAddress; }

        public void SetPort(ushort port) { _port = port; }

        /// <summary>
        /// In FishNet this method is abstract and each transport implements it. In this stub the
        /// base class does the work itself over the loopback: a server is Started at once, while a
        /// client stays Starting until the next network tick, when it is either accepted or
        /// refused.
        /// </summary>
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
                if (LoopbackNetwork.ServeOtherProcesses) Serve();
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
                if (server == null && LoopbackNetwork.JoinOtherProcesses && Join(port)) return;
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

        /// <summary>
        /// This method is also abstract in FishNet. In this stub, stopping a server drops its
        /// clients at once. A client only reaches Stopped at the next network tick.
        /// </summary>
        public bool StopConnection(bool server)
        {
            if (server)
            {
                if (m_ServerState == LocalConnectionState.Stopped || m_ServerState == LocalConnectionState.Stopping) return false;
                SetServerState(LocalConnectionState.Stopping);
                foreach (int id in m_Remotes.Keys.ToList()) Kick(id);
                foreach (int id in m_Links.Keys.ToList()) DropLink(id, m_Links[id]);
                m_Listener?.Stop();
                m_Listener = null;
                LoopbackNetwork.Unlisten(_port, this);
                SetServerState(LocalConnectionState.Stopped);
                return true;
            }

            if (m_ClientState == LocalConnectionState.Stopped || m_ClientState == LocalConnectionState.Stopping) return false;
            SetClientState(LocalConnectionState.Stopping);
            LoopbackNetwork.Post(() =>
            {
                if (this == null || m_ClientState != LocalConnectionState.Stopping) return;
                m_Link?.Close();
                m_Link = null;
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
            m_Link?.Close();
            m_Link = null;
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

        /// <summary>Listens on the port for the clients of other processes; a client that connects gets its id, then is told to the ServerManager.</summary>
        void Serve()
        {
            try
            {
                m_Listener = new TcpListener(IPAddress.Loopback, _port);
                m_Listener.Start();
            }
            catch (SocketException)
            {
                m_Listener = null;
                Debug.LogWarning($"Port {_port} of this machine is taken by another program: this server serves the clients of this process only.");
                return;
            }
            LoopbackNetwork.Hook();
            TcpListener listener = m_Listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        LoopbackNetwork.Arrive(() => AcceptLink(listener, client));
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
            }) { IsBackground = true, Name = "FishNet stand-in listener" }.Start();
        }

        void AcceptLink(TcpListener listener, TcpClient client)
        {
            if (this == null || !ReferenceEquals(m_Listener, listener))
            {
                client.Close();
                return;
            }
            int id = m_NextClientId++;
            SocketLink link = null;
            link = new SocketLink(client, packet =>
            {
                if (this != null && m_Links.TryGetValue(id, out SocketLink known) && ReferenceEquals(known, link)) Manager.ServerManager.HandlePacket(id, packet);
            }, () => { if (this != null) DropLink(id, link); });
            m_Links[id] = link;
            link.Send(new LoopbackPacket { Kind = LoopbackPacket.Kinds.Accepted, OwnerId = id });
            RaiseRemote(RemoteConnectionState.Started, id);
        }

        void DropLink(int id, SocketLink link)
        {
            if (!m_Links.TryGetValue(id, out SocketLink known) || !ReferenceEquals(known, link)) return;
            m_Links.Remove(id);
            link.Close();
            RaiseRemote(RemoteConnectionState.Stopped, id);
        }

        /// <summary>Connects to the server another process has listening on the port, if any; it is started when the server accepts it.</summary>
        bool Join(ushort port)
        {
            var client = new TcpClient();
            try { client.Connect(IPAddress.Loopback, port); }
            catch (SocketException)
            {
                client.Dispose();
                return false;
            }
            SocketLink link = null;
            link = new SocketLink(client, packet =>
            {
                if (this == null || !ReferenceEquals(m_Link, link)) return;
                if (packet.Kind == LoopbackPacket.Kinds.Accepted)
                {
                    m_ClientId = packet.OwnerId;
                    SetClientState(LocalConnectionState.Started);
                    return;
                }
                Manager.ClientManager.HandlePacket(packet);
                LoopbackNetwork.Raise(OnClientReceivedData, new ClientReceivedDataArgs(packet.Data, 0));
            }, () =>
            {
                if (this == null || !ReferenceEquals(m_Link, link)) return;
                m_Link = null;
                m_ClientId = -1;
                SetClientState(LocalConnectionState.Stopping);
                SetClientState(LocalConnectionState.Stopped);
            });
            m_Link = link;
            return true;
        }

        internal void SendToServer(LoopbackPacket packet)
        {
            if (m_Link != null)
            {
                if (m_ClientState == LocalConnectionState.Started) m_Link.Send(packet);
                return;
            }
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
            if (m_Links.TryGetValue(id, out SocketLink link))
            {
                link.Send(packet);
                return;
            }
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
