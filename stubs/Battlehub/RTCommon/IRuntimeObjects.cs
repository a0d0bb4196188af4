// Stand-in for Battlehub.RTCommon.IRuntimeObjects (Battlehub Runtime Editor): events of the objects exposed to the editor.
namespace Battlehub.RTCommon
{
    public interface IRuntimeObjects
    {
        event ExposeToEditorChangeEvent Enabled;
        event ExposeToEditorChangeEvent Disabled;
    }
}
