// Stand-in for FishNet.Transporting.ClientConnectionStateArgs (FishNet, asset store): a change of the local client's connection state.
namespace FishNet.Transporting
{
    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public int TransportIndex;

        public ClientConnectionStateArgs(LocalConnectionState connectionState, int transportIndex)
        {
            ConnectionState = connectionState;
            TransportIndex = transportIndex;
        }
    }
}
