// Stand-in for UnityEngine.WWW (Unity engine, obsolete web requests): sends at once over the networking stand-in's transport;
// isDone, bytes, text and error fill in when the reply comes. Yielding a WWW waits until it is done.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile WebTransport.Reply m_Reply;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var method = postData != null ? "POST" : "GET";
            WebTransport.Send(method, url, headers, postData, 0, m_Cancel.Token).ContinueWith(t => { m_Reply = t.Result; System.Threading.Interlocked.Decrement(ref WebTransport.InFlight); });
        }

        public string url { get; }
        public bool isDone { get { return m_Reply != null; } }
        public override bool keepWaiting { get { return !isDone; } }
        /// <summary>
        /// Only 0 before the reply and 1 after it in this stub; Unity's WWW reports the fraction
        /// downloaded so far.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public string error { get { return m_Reply?.error; } }
        public byte[] bytes { get { return m_Reply?.bytes ?? new byte[0]; } }
        public int bytesDownloaded { get { return m_Reply?.bytes?.Length ?? 0; } }
        public string text { get { return m_Reply?.bytes == null ? "" : Encoding.UTF8.GetString(m_Reply.bytes); } }
        public Dictionary<string, string> responseHeaders { get { return m_Reply?.headers ?? new Dictionary<string, string>(); } }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                LoadImageIntoTexture(tex);
                return tex;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture) { if (isDone && m_Reply.bytes != null) texture.LoadImage(m_Reply.bytes); }

        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }

        public void Dispose() { m_Cancel.Cancel(); }
    }
}
