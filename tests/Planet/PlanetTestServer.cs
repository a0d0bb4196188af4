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
    /// The dashboard server as far as the planet asks it, on this machine: each path answers the JSON the test gives it
    /// (unknown paths: 404). LocalServer points the app at it while it runs; Dispose points it back.
    /// </summary>
    sealed class PlanetTestServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string> _replies = new Dictionary<string, string>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly string Address;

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
