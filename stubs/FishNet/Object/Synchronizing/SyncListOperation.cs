// Stand-in for FishNet.Object.Synchronizing.SyncListOperation (FishNet, asset store): a change of a SyncList;
// Complete follows the changes that arrived together.
namespace FishNet.Object.Synchronizing
{
    public enum SyncListOperation : byte
    {
        Add,
        Insert,
        Set,
        RemoveAt,
        Clear,
        Complete
    }
}
