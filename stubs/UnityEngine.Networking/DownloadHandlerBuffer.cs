// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer (Unity engine): the reply kept in memory.
namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler?.text; }
    }
}
