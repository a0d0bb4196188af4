// Stand-in for UnityEngine.Networking.UploadHandlerRaw (Unity engine): a body given as bytes.
namespace UnityEngine.Networking
{
    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
