// Stand-in for UnityEngine.Networking.UploadHandler (Unity engine): the body of a request and its content type.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress { get; internal set; }

        public virtual void Dispose() { }
    }
}
