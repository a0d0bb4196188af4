// Stand-in for FishNet.Transporting.IPAddressType (FishNet, asset store): the kind of address a transport is given.
namespace FishNet.Transporting
{
    public enum IPAddressType
    {
        IPv4 = 0,
        IPv6 = 1
    }
}
