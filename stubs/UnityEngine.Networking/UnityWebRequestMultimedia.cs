// Stand-in for UnityEngine.Networking.UnityWebRequestMultimedia (Unity engine): a GET whose reply becomes an AudioClip.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }

        public static UnityWebRequest GetAudioClip(System.Uri uri, AudioType audioType) { return GetAudioClip(uri.ToString(), audioType); }
    }
}
