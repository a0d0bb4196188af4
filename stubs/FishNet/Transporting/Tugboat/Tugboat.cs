// Stand-in for FishNet.Transporting.Tugboat.Tugboat (FishNet, asset store): FishNet's UDP transport; here the
// loopback of Transport (servers and clients of this process in memory, and of other processes on this machine over
// loopback sockets, at this machine's address).
namespace FishNet.Transporting.Tugboat
{
    public class Tugboat : Transport
    {
    }
}
