// Stand-in for FishNet.Transporting.RemoteConnectionState (FishNet, asset store): a remote client's state as the server sees it.
namespace FishNet.Transporting
{
    public enum RemoteConnectionState
    {
        Stopped = 0,
        Started = 2
    }
}
