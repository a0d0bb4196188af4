// Stand-in for Battlehub.RTCommon.RuntimeSelectionChanged (Battlehub Runtime Editor): the selection-changed handler.
namespace Battlehub.RTCommon
{
    public delegate void RuntimeSelectionChanged(UnityEngine.Object[] unselectedObjects);
}
