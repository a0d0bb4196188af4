// Stand-in for Crosstales.FB.FileBrowser (Crosstales File Browser): no native dialog exists here; a dialog answers with the path the Player or a test put in NextSelectedPath (empty = the user cancelled).
namespace Crosstales.FB
{
    public class FileBrowser
    {
        static FileBrowser s_Instance;
        public static FileBrowser Instance => s_Instance ?? (s_Instance = new FileBrowser());

        /// <summary>Stand-in only: what the next open/save dialog answers (taken once).</summary>
        public static string NextSelectedPath { get; set; } = "";

        static string Take() { var p = NextSelectedPath ?? ""; NextSelectedPath = ""; return p; }

        public string SaveFile(string title, string directory, string defaultName, params string[] extensions) { return Take(); }
        public string OpenSingleFile(string title, string directory, string defaultName, params string[] extensions) { return Take(); }
        public void SaveFileAsync(System.Action<string> cb, string title, string directory, string defaultName, params string[] extensions) { cb?.Invoke(Take()); }
        public void OpenFoldersAsync(System.Action<string[]> cb, string title, string directory, bool multiSelect) { var p = Take(); cb?.Invoke(p.Length == 0 ? new string[0] : new[] { p }); }
    }
}
