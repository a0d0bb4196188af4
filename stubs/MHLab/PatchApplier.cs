// Stand-in for MHLab.PATCH.PatchApplier (MHLab PATCH): applying a binary patch archive is not part of the stand-in; NewPerformUpdate reports that no update was applied.
namespace MHLab.PATCH
{
    public class PatchApplier
    {
        public bool NewPerformUpdate(string fromVersion, string toVersion, string patchHash)
        {
            Debugger.Log("Patch " + fromVersion + " -> " + toVersion + " (" + patchHash + ") not applied: patch archives are not supported");
            return false;
        }
    }
}
