using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Planet
{
    /// <summary>
    /// The app's servers as far as the planet asks them, on this machine: each dashboard path answers the JSON the test
    /// gives it, and the gateway's posted "method" is answered by <see cref="Gateway"/> (unknown: 404). LocalServer points
    /// the app at it while it runs; Dispose points it back.
    /// </summary>
    sealed class PlanetTestServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string> _replies = new Dictionary<string, string>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        /// <summary>The forms posted to the dashboard paths: (path, fields).</summary>
        public readonly ConcurrentQueue<(string Path, Dictionary<string, string> Form)> Posts = new ConcurrentQueue<(string, Dictionary<string, string>)>();
        public readonly string Address;
        /// <summary>The gateway's answer to a posted form (its "method" field), or null for none.</summary>
        public Func<Dictionary<string, string>, string> Gateway = form => null;

        /// <summary>The gateway's PreviewDesign answer for a design: its data (base64) and details, as the server lists them.</summary>
        public static string PreviewReply(CyneRa.Legacy.DesignInfo design, byte[] data)
        {
            return "{\"result\":1,\"Data\":\"" + Convert.ToBase64String(data) + "\",\"DesignUID\":\"" + design.globalUID + "\",\"Type\":\"" + (int)design.designType + "\"," +
                   "\"OtherData\":\"\",\"ParentUID\":\"\",\"DisplayName\":\"" + design.title + "\",\"language_code\":\"en\",\"PictureUrl\":\"\",\"ThumbnailUrl\":\"\"," +
                   "\"bg_color\":\"70C1BE\",\"OwnerUID\":\"42\",\"OwnerName\":\"maker42\",\"OwnerPictureUrl\":\"\",\"Likes\":\"0\",\"ViewCount\":\"0\",\"Comments\":\"0\"," +
                   "\"Description\":\"\",\"CreationDate\":\"2024-03-01 10:00:00\",\"ModificationDate\":\"2024-03-02 10:00:00\",\"IsCustomisable\":\"t\",\"IsShared\":\"t\"}";
        }

        public PlanetTestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            CyneRa.Legacy.LocalServer.Address = Address;
        }

        public PlanetTestServer Reply(string path, string json) { lock (_replies) _replies[path] = json; return this; }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath, json;
                Requests.Enqueue(path + context.Request.Url.Query);
                lock (_replies) _replies.TryGetValue(path, out json);
                var form = new Dictionary<string, string>();
                if (context.Request.HasEntityBody)
                {
                    string posted;
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8)) posted = reader.ReadToEnd();
                    foreach (var pair in posted.Split('&', StringSplitOptions.RemoveEmptyEntries))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq > 0) form[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                    }
                }
                if (json != null && form.Count > 0) Posts.Enqueue((path, form));
                if (json == null && (form.ContainsKey("method") || context.Request.Url.Query.Contains("method=")))
                {
                    if (!form.ContainsKey("method")) form["method"] = System.Web.HttpUtility.ParseQueryString(context.Request.Url.Query)["method"];
                    Requests.Enqueue("method=" + form["method"]);
                    try { json = Gateway(form); } catch (Exception) { json = null; }
                }
                var body = Encoding.UTF8.GetBytes(json ?? "");
                context.Response.StatusCode = json == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            CyneRa.Legacy.LocalServer.Address = null;
            _listener.Close();
        }
    }
}
