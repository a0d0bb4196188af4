/*
 * Two plain data holders for HTTP request state, filled and read through their public fields;
 * neither type sends a request itself. The first tracks an id, URL, payloads, progress, a done
 * flag, a downloaded byte count and an optional texture, and can summarise itself as one line of
 * text. The second keeps the same progress fields plus an HttpResponseMessage that it owns and
 * releases in Dispose.
 */
using UnityEngine;
using System.Net.Http;

namespace CyneRa.Legacy
{
    public class NativeWebRequest
    {
        public int id;
        public string url;
        public string error;
        public byte[] postData;
        public byte[] bytes;
        public float uploadProgress, downloadProgress;
        public bool isDone;
        public uint downloadedBytes;
        public Texture2D texture;

        public void Dispose()
        {
        }

        /// <summary>
        /// url must be set, because its Length is read. A URL longer than 80 characters is cut to
        /// its first 80 plus "...", and a post body shows as its length with no space before
        /// "bytes" (for example "12bytes"), or as "NULL" when absent.
        /// </summary>
        public override string ToString()
        {
            return "[" +
                   id +
                   "]: " +
                   (url.Length <= 80 ? url : url.Substring(0, 80) + "...") +
                   ", POST data: " +
                   (postData == null ? "NULL" : postData.Length + "bytes") +
                   " status " +
                   isDone +
                   " error: " +
                   error +
                   " progress: " +
                   downloadProgress +
                   "/" +
                   uploadProgress +
                   " bytes down " +
                   downloadedBytes;
        }
    } // class NativeWebRequest

    public class UnifiedHttpRequest
    {
        public string url;
        public string error;
        public byte[] postData;
        public byte[] bytes;
        public float uploadProgress, downloadProgress;
        public bool isDone;
        public HttpResponseMessage responsedMessage;

        public void Dispose()
        {
            // The field is cleared after disposing, so a second call does nothing.
            if (responsedMessage != null)
            {
                responsedMessage.Dispose();
                responsedMessage = null;
            }
        } // Dispose()
    } // class UnifiedHttpRequest
}
