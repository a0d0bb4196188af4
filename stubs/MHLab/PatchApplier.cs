// Stand-in for MHLab.PATCH.PatchApplier (MHLab PATCH): applies a version's patch archive, a zip of the files that changed
// from the version before (RemoteUrl + "<from>_<to>.zip", checked against the index's hash), over the new version's folder
// in the install's launcher folder, where the updater has copied the version before.
using System;
using System.IO;
using System.IO.Compression;

namespace MHLab.PATCH
{
    public class PatchApplier
    {
        /// <summary>Where the patch archives are served (the patcher's settings, which the launcher's scene gives).</summary>
        public static string RemoteUrl;

        public bool NewPerformUpdate(string fromVersion, string toVersion, string patchHash)
        {
            // The launcher's folder: the one that holds the running version's folder, as the updater takes it.
            string root = Directory.GetParent(UnityEngine.Application.dataPath).Parent.FullName;
            string archive = Path.Combine(root, fromVersion + "_" + toVersion + ".zip");
            try
            {
                FileManager.DownloadFile(RemoteUrl + fromVersion + "_" + toVersion + ".zip", archive);
                string hash = Utilities.Hashing.SHA1(archive);
                if (hash != patchHash)
                {
                    Debugger.Log("Patch " + fromVersion + " -> " + toVersion + " not applied: its archive's hash " + hash + " is not " + patchHash);
                    return false;
                }
                ZipFile.ExtractToDirectory(archive, Path.Combine(root, toVersion), true);
                Debugger.Log("Patch " + fromVersion + " -> " + toVersion + " applied");
                return true;
            }
            catch (Exception e)
            {
                Debugger.Log("Patch " + fromVersion + " -> " + toVersion + " not applied: " + e.Message);
                return false;
            }
            finally
            {
                FileManager.DeleteFile(archive);
            }
        }
    }
}
