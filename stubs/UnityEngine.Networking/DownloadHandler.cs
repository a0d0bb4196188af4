// Stand-in for UnityEngine.Networking.DownloadHandler (Unity engine): keeps the bytes of the reply.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
        public bool isDone { get; private set; }
        public string error { get; protected set; }

        /// <summary>The transport hands the reply's bytes over.</summary>
        internal void Receive(byte[] bytes)
        {
            data = bytes;
            try { OnReceived(bytes); } catch (Exception e) { error = e.Message; }
            isDone = true;
        }

        protected virtual void OnReceived(byte[] bytes) { }

        public virtual void Dispose() { }
    }
}
