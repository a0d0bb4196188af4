// Stand-in for Battlehub.RTCommon.RuntimeObjects (Battlehub Runtime Editor): raises the events ExposeToEditor reports.
namespace Battlehub.RTCommon
{
    public class RuntimeObjects : IRuntimeObjects
    {
        public event ExposeToEditorChangeEvent Enabled;
        public event ExposeToEditorChangeEvent Disabled;

        internal void RaiseEnabled(ExposeToEditor obj) => Enabled?.Invoke(obj);
        internal void RaiseDisabled(ExposeToEditor obj) => Disabled?.Invoke(obj);
    }
}
