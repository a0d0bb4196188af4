namespace Sketch.Core
{
    /// <summary>
    /// How the advanced module is loaded: shown, only to take a snapshot, or in the background.
    /// </summary>
    public enum AdvanceModuleMode
    {
        None,
        Default,
        SnapshotMode,
        LoadInBackground
    }
}
