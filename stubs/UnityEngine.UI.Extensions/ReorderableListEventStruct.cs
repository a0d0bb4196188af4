// Stand-in for UnityEngine.UI.Extensions.ReorderableList.ReorderableListEventStruct (Unity UI Extensions): what a list reorder reports.
namespace UnityEngine.UI.Extensions.ReorderableList
{
    public struct ReorderableListEventStruct
    {
        public GameObject DroppedObject;
        public int FromIndex;
        public int ToIndex;
    }
}
