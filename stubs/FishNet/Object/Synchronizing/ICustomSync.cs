// Stand-in for FishNet.Object.Synchronizing.ICustomSync (FishNet, asset store): a custom synchronized type names the
// type it serializes.
namespace FishNet.Object.Synchronizing
{
    public interface ICustomSync
    {
        object GetSerializedType();
    }
}
