// Stand-in for FishNet.Transporting.ServerConnectionStateArgs (FishNet, asset store): a change of the local server's state.
namespace FishNet.Transporting
{
    public struct ServerConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public int TransportIndex;

        public ServerConnectionStateArgs(LocalConnectionState connectionState, int transportIndex)
        {
            ConnectionState = connectionState;
            TransportIndex = transportIndex;
        }
    }
}
