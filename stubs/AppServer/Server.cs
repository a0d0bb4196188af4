// Stand-in for the app's servers (its PHP gateway, the dashboard's planet API, the update and storage file roots), which
// can't be had: one HTTP server on a loopback port that LocalServer points every server address at. Requests that
// carry a "method" (posted form or query) are gateway calls (Gateway.cs); the /go/v1/ paths are the planet API
// (Planets.cs); other GETs read the files under the roots and PUTs keep a file there. All of it works on the in-memory
// store (Store.cs) seeded from AppServer.json. A method or path it does not know gets an error reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AppServer
{
    public sealed partial class Server : IDisposable
    {
        /// <summary>One request as it came: its path, query and fields (form and query together).</summary>
        public sealed class Request
        {
            public string Verb, Path, Query;
            /// <summary>The address the request came from (a school's network is known by it).</summary>
            public string Remote = "";
            public Dictionary<string, string> Form = new Dictionary<string, string>();
            public byte[] Body;
            public string Method => Form.TryGetValue("method", out var m) ? m : null;
            public string this[string field] => Form.TryGetValue(field, out var v) ? v : "";
            public int Int(string field) { return int.TryParse(this[field], out var i) ? i : -1; }
        }

        readonly HttpListener _listener = new HttpListener();
        readonly List<Request> _log = new List<Request>();

        public Store Store { get; }
        public string Address { get; }
        /// <summary>The requests served so far, in order (the server's access log).</summary>
        public IReadOnlyList<Request> Requests { get { lock (_log) return _log.ToList(); } }

        /// <summary>
        /// Starts on the port (0: a free one) with the store from the data file (null: AppServer.json beside this assembly). The
        /// environment variable CYNERA_SERVER_DATA names a file the store is kept in between starts: read when it exists, written
        /// after each call.
        /// </summary>
        public static Server Start(int port = 0, string dataFile = null)
        {
            string kept = Environment.GetEnvironmentVariable("CYNERA_SERVER_DATA");
            var store = Store.Load(dataFile ?? (!string.IsNullOrEmpty(kept) && File.Exists(kept) ? kept : null));
            store.SavePath = string.IsNullOrEmpty(kept) ? null : kept;
            return new Server(port, store);
        }

        Server(int port, Store store)
        {
            Store = store;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(Serve);
        }

        public IEnumerable<Request> Calls(string method) { return Requests.Where(r => r.Method == method); }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = Read(context.Request);
            lock (_log) _log.Add(request);
            int status = 200;
            byte[] body;
            string type = "application/json";
            try
            {
                lock (Store)
                {
                    JsonObject reply = null;
                    if (request.Path.StartsWith("/go/v1/")) reply = Planet(request);
                    else if (request.Method != null || request.Path.EndsWith("/gateway.php")) reply = Gateway(request);
                    else if (request.Verb == "PUT") { Store.files[request.Path.TrimStart('/')] = request.Body; reply = Result(1); }
                    if (reply != null) Store.Save();
                    if (reply != null) body = Encoding.UTF8.GetBytes(reply.ToJsonString(JsonOptions));
                    else if (Store.files.TryGetValue(Uri.UnescapeDataString(request.Path.TrimStart('/')), out body)) type = "application/octet-stream";
                    else { status = 404; body = Encoding.UTF8.GetBytes(Error("Not found: " + request.Path).ToJsonString()); }
                }
            }
            catch (Exception e)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(Error("Server error: " + e.Message).ToJsonString());
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.KeepAlive = false; // HttpListener resets a kept connection after 15 s idle, which a client's pool may still reuse
                context.Response.ContentType = type;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception) { } // the client went away
        }

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>The request's fields: the query's, then the url-encoded or multipart form's.</summary>
        static Request Read(HttpListenerRequest http)
        {
            var request = new Request { Verb = http.HttpMethod, Path = http.Url.AbsolutePath, Query = http.Url.Query, Remote = http.RemoteEndPoint?.Address.ToString() ?? "" };
            foreach (var pair in http.Url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) AddPair(request.Form, pair);
            if (!http.HasEntityBody) return request;
            using (var memory = new MemoryStream()) { http.InputStream.CopyTo(memory); request.Body = memory.ToArray(); }
            string contentType = http.ContentType ?? "";
            int boundary = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (boundary >= 0) ReadMultipart(request, contentType.Substring(boundary + 9).Trim('"'));
            else if (request.Verb != "PUT")
                foreach (var pair in Encoding.UTF8.GetString(request.Body).Split('&', StringSplitOptions.RemoveEmptyEntries)) AddPair(request.Form, pair);
            return request;
        }

        static void AddPair(Dictionary<string, string> form, string pair)
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) form[Uri.UnescapeDataString(pair.Substring(0, eq).Replace('+', ' '))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
        }

        static void ReadMultipart(Request request, string boundary)
        {
            // Parts are read as text (Latin-1 keeps each byte) and a binary part's value is kept base64.
            string text = Encoding.Latin1.GetString(request.Body);
            foreach (var part in text.Split("--" + boundary))
            {
                int headEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headEnd < 0) continue;
                string head = part.Substring(0, headEnd);
                int nameAt = head.IndexOf("name=\"", StringComparison.Ordinal);
                if (nameAt < 0) continue;
                string name = head.Substring(nameAt + 6, head.IndexOf('"', nameAt + 6) - nameAt - 6);
                string value = part.Substring(headEnd + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                var bytes = Encoding.Latin1.GetBytes(value);
                request.Form[name] = head.Contains("filename=") ? Convert.ToBase64String(bytes) : Encoding.UTF8.GetString(bytes);
            }
        }

        static JsonObject Result(int result) { return new JsonObject { ["result"] = result }; }

        static JsonObject Error(string message) { return new JsonObject { ["result"] = 0, ["msg"] = message }; }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
