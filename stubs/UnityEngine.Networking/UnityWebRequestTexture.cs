// Stand-in for UnityEngine.Networking.UnityWebRequestTexture (Unity engine): a GET whose reply becomes a texture.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
        public static UnityWebRequest GetTexture(System.Uri uri) { return GetTexture(uri.ToString(), false); }
    }
}
