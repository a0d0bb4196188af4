namespace CyneRa.Legacy
{
    /// <summary>
    /// The items a UGUI list shows (InfiniteScrollUGUI): how many, the row prefab's name, and the
    /// data of one item (null hides its slot).
    /// </summary>
    public interface IDataSource
    {
        int TotalItemCount { get; }
        string itemPrefabName { get; }
        MEItemData GetItemDataByIndex(int index);
    }
}
