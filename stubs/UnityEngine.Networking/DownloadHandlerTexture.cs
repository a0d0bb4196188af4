// Stand-in for UnityEngine.Networking.DownloadHandlerTexture (Unity engine): the reply loaded into a Texture2D.
namespace UnityEngine.Networking
{
    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        public DownloadHandlerTexture() { }
        /// <summary>
        /// Ignores readable; in Unity it sets whether pixels stay script-readable.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture { get { return m_Texture; } }

        protected override void OnReceived(byte[] bytes)
        {
            if (bytes == null) return;
            var tex = new Texture2D(2, 2);
            if (tex.LoadImage(bytes)) m_Texture = tex;
            else error = "Failed to decode texture";
        }

        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }
    }
}
