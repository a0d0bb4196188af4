// Stand-in for SuperScrollView.LoopGridViewItem (SuperScrollView): an item shown by a LoopGridView.
using UnityEngine;

namespace SuperScrollView
{
    public class LoopGridViewItem : MonoBehaviour
    {
        public bool IsInitHandlerCalled { get; set; }
        public int ItemIndex { get; set; } = -1;
        public int Row { get; set; } = -1;
        public int Column { get; set; } = -1;
        public string ItemPrefabName { get; set; }
        public LoopGridView ParentGridView { get; set; }
        public object UserObjectData { get; set; }
    }
}
