// Stand-in for FishNet.Transporting.Tugboat.Tugboat (FishNet, asset store): FishNet's UDP transport; here the
// in-process loopback of Transport (no sockets: servers and clients of this process, at this machine's address).
namespace FishNet.Transporting.Tugboat
{
    public class Tugboat : Transport
    {
    }
}
