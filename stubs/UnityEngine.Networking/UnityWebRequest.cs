// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): a real request over the networking stand-in's transport
// (loopback and files only; other hosts answer as offline). SendWebRequest starts it; the operation completes on a frame after the reply.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile WebTransport.Reply m_Reply;
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.ToString(); } }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// The certificate handler is kept but never consulted in this stub; Unity asks its
        /// ValidateCertificate about each HTTPS server certificate.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool useHttpContinue { get; set; }
        /// <summary>
        /// redirectLimit is stored but never applied here; Unity follows at most this many
        /// redirects for the request.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }

        public bool isDone { get { return m_Reply != null; } }
        /// <summary>
        /// This stub never gives DataProcessingError, which Unity gives when the download handler
        /// fails to process the reply.
        /// </summary>
        public Result result
        {
            get
            {
                if (m_Reply == null) return Result.InProgress;
                if (m_Reply.connectionError) return Result.ConnectionError;
                if (m_Reply.status >= 400) return Result.ProtocolError;
                return Result.Success;
            }
        }
        public string error { get { return m_Reply?.error; } }
        public long responseCode { get { return m_Reply?.status ?? 0; } }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        /// <summary>
        /// Progress here is only 0 before the reply and 1 after it; Unity reports the fraction
        /// transferred so far.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public ulong downloadedBytes { get { return (ulong)(m_Reply?.bytes?.Length ?? 0); } }
        public ulong uploadedBytes { get { return isDone ? (ulong)(uploadHandler?.data?.Length ?? 0) : 0; } }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }
        public string GetRequestHeader(string name) { return m_Headers.TryGetValue(name, out var v) ? v : null; }

        public string GetResponseHeader(string name)
        {
            return m_Reply != null && m_Reply.headers.TryGetValue(name.ToUpperInvariant(), out var v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders() { return m_Reply?.headers; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) return m_Operation;
            var headers = new Dictionary<string, string>(m_Headers);
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
            m_Operation = new UnityWebRequestAsyncOperation(this);
            WebTransport.Send(method, url, headers, uploadHandler?.data, timeout, m_Cancel.Token).ContinueWith(t =>
            {
                var reply = t.Result;
                try { downloadHandler?.Receive(reply.bytes); m_Reply = reply; }
                finally { System.Threading.Interlocked.Decrement(ref WebTransport.InFlight); }
            });
            return m_Operation;
        }

        public void Abort() { m_Cancel.Cancel(); }

        public void Dispose()
        {
            m_Cancel.Cancel();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.ToString()); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData?.data);
            if (formData != null) upload.contentType = formData.headers["Content-Type"];
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(Uri uri, WWWForm formData) { return Post(uri.ToString(), formData); }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(EscapeURL(postData ?? "")));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var upload = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? ""));
            upload.contentType = contentType;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var f in formFields) form.AddField(f.Key, f.Value);
            return Post(uri, form);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData ?? "")); }
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) { return Put(uri.ToString(), bodyData); }

        /// <summary>Escapes as Unity does: spaces become '+', other reserved characters %XX.</summary>
        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public static string UnEscapeURL(string s)
        {
            if (s == null) return null;
            return Uri.UnescapeDataString(s.Replace("+", " "));
        }
    }
}
