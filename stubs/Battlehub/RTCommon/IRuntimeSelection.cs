// Stand-in for Battlehub.RTCommon.IRuntimeSelection (Battlehub Runtime Editor): the selected objects.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public interface IRuntimeSelection
    {
        event RuntimeSelectionChanged SelectionChanged;
        Object activeObject { get; set; }
        GameObject activeGameObject { get; set; }
        Object[] objects { get; set; }
        GameObject[] gameObjects { get; }
        bool IsSelected(Object obj);
    }
}
