// Stand-in for FishNet.Object.Synchronizing.SyncDictionaryOperation (FishNet, asset store): a change of a
// SyncDictionary; Complete follows the changes that arrived together.
namespace FishNet.Object.Synchronizing
{
    public enum SyncDictionaryOperation : byte
    {
        Add,
        Clear,
        Remove,
        Set,
        Complete
    }
}
