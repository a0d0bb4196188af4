// Stand-in for UnityEngine.GUIUtility (Unity engine): the system clipboard is kept in memory for the process.
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
