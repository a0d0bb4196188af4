// Stand-in for FishNet.InstanceFinder (FishNet, asset store): finds the NetworkManager of the process (the first one
// running a server, else the first one). With several stand-in servers in one process, ServerManager.Spawn and Despawn
// act on the server of the owner or of the object, whichever manager they are called on.
using FishNet.Managing;
using FishNet.Managing.Server;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager
        {
            get
            {
                NetworkManager first = null;
                foreach (var manager in NetworkManager.Instances)
                {
                    if (manager == null) continue;
                    if (first == null) first = manager;
                    ServerManager server = manager.GetComponent<ServerManager>();
                    if (server != null && server.Started) return manager;
                }
                return first;
            }
        }

        public static ServerManager ServerManager
        {
            get
            {
                NetworkManager manager = NetworkManager;
                return manager == null ? null : manager.ServerManager;
            }
        }
    }
}
