// Stand-in for SuperScrollView.LoopListViewItem2 (SuperScrollView): an item shown by a LoopListView2.
using UnityEngine;

namespace SuperScrollView
{
    public class LoopListViewItem2 : MonoBehaviour
    {
        public bool IsInitHandlerCalled { get; set; }
        public int ItemIndex { get; set; } = -1;
        public string ItemPrefabName { get; set; }
        public LoopListView2 ParentListView { get; set; }
        public object UserObjectData { get; set; }
    }
}
