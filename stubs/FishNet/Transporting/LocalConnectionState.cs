// Stand-in for FishNet.Transporting.LocalConnectionState (FishNet, asset store): the state of this side's client or server.
namespace FishNet.Transporting
{
    public enum LocalConnectionState
    {
        Stopped = 0,
        Starting = 1,
        Started = 2,
        Stopping = 3
    }
}
