using CyneRa.Legacy;

namespace WindowsUpdate
{
    /// <summary>
    /// Where the updater reads its indexes and builds from: the update root on the one server address
    /// (<see cref="LocalServer"/>) unless set to another root (e.g. a file:// folder, to update from there).
    /// </summary>
    public static class UpdateServerSettings
    {
        static string s_IndexRoot;
        static string s_BuildsRoot;

        /// <summary>Root of "index" and "version_info/...".</summary>
        public static string IndexRoot
        {
            get { return s_IndexRoot ?? LocalServer.Redirect("https://updates.example/versions/win/"); }
            set { s_IndexRoot = value; }
        }

        /// <summary>Root of "index_&lt;version&gt;.bix" and the build files.</summary>
        public static string BuildsRoot
        {
            get { return s_BuildsRoot ?? LocalServer.Redirect("https://updatecdn.example/versions/win/builds/"); }
            set { s_BuildsRoot = value; }
        }
    }
}
