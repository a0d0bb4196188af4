/*
 * Patch updater GUI states: none, or a failed command line check.
 */
namespace CyneRa.Legacy.PatchUpdater
{
    public enum GUIState
    {
        NONE,
        COMMAND_LINE_CHECKING_FAILED
    }
}
