// Stand-in for FishNet.Object.DespawnType (FishNet, asset store): what a despawn does with the object.
namespace FishNet.Object
{
    public enum DespawnType : byte
    {
        Destroy = 0,
        Pool = 1
    }
}
