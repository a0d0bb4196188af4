using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyneRa.Legacy;

namespace Tests.LegacySocial
{
    /// <summary>
    /// The app's servers for a test: an HttpListener on a free loopback port that LocalServer points every server
    /// address at. Each request is recorded (path and form fields); <see cref="Answer"/> gives the reply body, or
    /// null to leave the request unanswered (the connection stays open until the client gives up).
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public sealed class Request
        {
            public string Path;
            public string Query;
            public Dictionary<string, string> Form = new Dictionary<string, string>();
            public string Method { get { return Form.TryGetValue("method", out var m) ? m : null; } }
        }

        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentQueue<Request> _requests = new ConcurrentQueue<Request>();
        readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public Func<Request, string> Answer = r => "{\"result\":1}";
        public Func<Request, int> Status = r => 200;
        public string Address { get; }
        public IReadOnlyList<Request> Requests { get { return _requests.ToList(); } }

        public TestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            LocalServer.Address = Address;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public IEnumerable<Request> Calls(string method) { return Requests.Where(r => r.Method == method); }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }
                var request = new Request { Path = context.Request.Url.AbsolutePath, Query = context.Request.Url.Query };
                if (request.Path.StartsWith("/versions/")) { context.Response.StatusCode = 404; context.Response.Close(); continue; } // no update root here
                if (context.Request.HasEntityBody)
                {
                    string body;
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq > 0) request.Form[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                    }
                }
                _requests.Enqueue(request);
                string answer;
                try { answer = Answer(request); }
                catch { answer = null; }
                if (answer == null) continue; // left open: the client waits until its timeout
                var bytes = Encoding.UTF8.GetBytes(answer);
                try
                {
                    context.Response.StatusCode = Status(request);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch { }
            }
        }

        public void Dispose()
        {
            LocalServer.Address = null;
            _stop.Cancel();
            try { _listener.Stop(); _listener.Close(); } catch { }
        }
    }
}
