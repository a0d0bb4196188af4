// Stand-in for FishNet.Transporting.RemoteConnectionStateArgs (FishNet, asset store): a remote client connected to or left the server.
namespace FishNet.Transporting
{
    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public int ConnectionId;
        public int TransportIndex;

        public RemoteConnectionStateArgs(RemoteConnectionState connectionState, int connectionId, int transportIndex)
        {
            ConnectionState = connectionState;
            ConnectionId = connectionId;
            TransportIndex = transportIndex;
        }
    }
}
