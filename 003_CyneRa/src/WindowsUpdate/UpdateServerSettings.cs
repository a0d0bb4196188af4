namespace WindowsUpdate
{
    /// <summary>
    /// Where the updater reads its indexes and builds from: a server on this machine by default
    /// (set these to another root, e.g. a file:// folder, to update from there).
    /// </summary>
    public static class UpdateServerSettings
    {
        /// <summary>Root of "index" and "version_info/...".</summary>
        public static string IndexRoot = "http://127.0.0.1:8080/versions/win/";

        /// <summary>Root of "index_&lt;version&gt;.bix" and the build files.</summary>
        public static string BuildsRoot = "http://127.0.0.1:8080/versions/win/builds/";
    }
}
