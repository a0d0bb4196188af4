/*
 * Install outcome: failed, not needed, or success. FAILED is the zero default.
 */
namespace MHLab.PATCH.Install
{
    public enum InstallationState
    {
        FAILED,
        NOT_NEEDED,
        SUCCESS
    }
}
