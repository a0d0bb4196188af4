// Stand-in for Battlehub.RTCommon.ExposeToEditorChangeEvent (Battlehub Runtime Editor): an exposed object's enable/disable handler.
namespace Battlehub.RTCommon
{
    public delegate void ExposeToEditorChangeEvent(ExposeToEditor obj);
}
