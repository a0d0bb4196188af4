// Stand-in for SuperScrollView.ItemPosStruct (SuperScrollView): an item index and its offset in the viewport.
namespace SuperScrollView
{
    public struct ItemPosStruct
    {
        public int mItemIndex;
        public float mItemOffset;
    }
}
