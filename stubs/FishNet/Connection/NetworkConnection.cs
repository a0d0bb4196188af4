// Stand-in for FishNet.Connection.NetworkConnection (FishNet, asset store): one client's connection as the server or a
// client knows it (one object per client id on each side).
using FishNet.Managing;

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        /// <summary>The connection of no client (id -1), as an object without an owner has.</summary>
        internal static readonly NetworkConnection Empty = new NetworkConnection(null, -1, false);

        public int ClientId { get; }

        /// <summary>Whether this is the connection of the client of this side's NetworkManager.</summary>
        public bool IsLocalClient { get; }

        public NetworkManager NetworkManager { get; }

        internal NetworkConnection(NetworkManager networkManager, int clientId, bool isLocalClient)
        {
            NetworkManager = networkManager;
            ClientId = clientId;
            IsLocalClient = isLocalClient;
        }

        public override string ToString() { return $"Id [{ClientId}]"; }
    }
}
