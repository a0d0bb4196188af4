using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CyneRa.Legacy;
using CyneRa.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>
    /// J46 single sign-on and J78: the OAuth loopback flow and the shared HTTP client, against the app server stand-in
    /// (which gives no sign-in settings, so the app uses its own, and refuses the provider's token exchange, as sign-in
    /// services are not rebuilt).
    /// </summary>
    public class SignInTests : IDisposable
    {
        readonly AppServer.Server _server = LegacyScenes.Serve();
        string _openedUrl;

        public SignInTests() { Application.logMessageReceived += OnLog; }

        void OnLog(string condition, string trace, LogType type)
        {
            if (condition.StartsWith("Application.OpenURL: ")) _openedUrl = condition.Substring("Application.OpenURL: ".Length);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            LegacyScenes.Stop(_server);
            LegacyScenes.Cleanup();
        }

        static void BootToLogin()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted, 3000));
        }

        static string QueryValue(string url, string name)
        {
            foreach (var pair in new Uri(url).Query.TrimStart('?').Split('&'))
                if (pair.StartsWith(name + "=")) return Uri.UnescapeDataString(pair.Substring(name.Length + 1));
            return null;
        }

        /// <summary>The provider's token endpoint as the app names it (its own setting), reached on this machine.</summary>
        const string TokenPath = "/oauth2/v4/token";

        [Fact]
        public void GoogleSignInTakesTheCodeFromTheRedirectToItsLoopbackListenerAndExchangesItForAToken()
        {
            BootToLogin();

            LoginManager.Instance.LoginWithGoogle();
            Assert.True(EngineLoop.RunUntil(() => _openedUrl != null, 600));
            string redirect = QueryValue(_openedUrl, "redirect_uri");
            Assert.True(new Uri(redirect).IsLoopback);
            Assert.Equal("YOUR_GOOGLE_CLIENT_ID", QueryValue(_openedUrl, "client_id"));

            // The browser comes back to the app's listener with the code and the state it was given.
            var browser = Task.Run(async () =>
            {
                using var client = new HttpClient();
                try { await client.GetAsync(redirect + "?code=the-code&state=" + Uri.EscapeDataString(QueryValue(_openedUrl, "state"))); } catch { }
            });
            // The exchange posts the code with the verifier; the provider refuses it (three tries), and no one is logged in.
            Assert.True(EngineLoop.RunUntil(() => _server.Requests.Count(r => r.Path == TokenPath) == 3, 3000));
            var exchange = _server.Requests.First(r => r.Path == TokenPath).Form;
            Assert.Equal("the-code", exchange["code"]);
            Assert.Equal(redirect, exchange["redirect_uri"]);
            Assert.False(string.IsNullOrEmpty(exchange["code_verifier"]));
            EngineLoop.Frames(30);
            Assert.Empty(_server.Calls("LoginWithGoogleOAuth"));
            Assert.False(SocialManager.IsLoggedIn);
            browser.Wait(5000);
        }

        [Fact]
        public void ARedirectWithAnotherStateIsRefused()
        {
            BootToLogin();

            LoginManager.Instance.LoginWithGoogle();
            Assert.True(EngineLoop.RunUntil(() => _openedUrl != null, 600));
            string redirect = QueryValue(_openedUrl, "redirect_uri");
            var browser = Task.Run(async () =>
            {
                using var client = new HttpClient();
                try { await client.GetAsync(redirect + "?code=the-code&state=forged"); } catch { }
            });
            EngineLoop.RunUntil(() => browser.IsCompleted, 600);
            EngineLoop.Frames(30);

            Assert.Empty(_server.Requests.Where(r => r.Path.Contains("token")));
            Assert.Empty(_server.Calls("LoginWithGoogleOAuth"));
        }

        [Fact]
        public void TheHttpClientSendsAFailedRequestAgainUntilItsTriesAreSpentThenGivesNothing()
        {
            BootToLogin();

            // A path the server does not have (404): each try posts the same form again.
            var message = new HttpRequestMessage(HttpMethod.Post, "https://api.example/down") { Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("name", "value") }) };
            var send = UnifiedHttpClient.SendHttpRequest(message, 10, 3);
            Assert.True(EngineLoop.RunUntil(() => send.IsCompleted, 3000));

            Assert.Null(send.Result);
            var tries = _server.Requests.Where(r => r.Path == "/down").ToList();
            Assert.Equal(3, tries.Count);
            Assert.All(tries, t => Assert.Equal("value", t.Form["name"]));
            // A request the server answers is given back at the first try.
            send = UnifiedHttpClient.SendHttpRequest(new HttpRequestMessage(HttpMethod.Get, "https://api.example/gateway.php?method=Ping"), 10, 3);
            Assert.True(EngineLoop.RunUntil(() => send.IsCompleted, 3000));
            Assert.True(send.Result.IsSuccessStatusCode);
            Assert.Single(_server.Calls("Ping").Where(r => r.Verb == "GET" && r.Query == "?method=Ping"));
        }

        [Fact]
        public void ANativeRequestIsWaitedForUpToItsTimeoutNotThreeSeconds()
        {
            // Frames in real time (up to 15 s): answers are handed back on the main thread.
            void RunUntil(Func<bool> done) { for (int i = 0; i < 750 && !done(); i++) { EngineLoop.Frame(); Thread.Sleep(20); } Assert.True(done()); }
            // The start's HttpClient test, which chooses the client, ends first.
            bool tested = false;
            Application.LogCallback onLog = (condition, trace, type) => tested |= condition.StartsWith("UNIFIED_HTTP - Successfully Test Finished") || condition.StartsWith("UNIFIED_HTTP - Network unavailable");
            Application.logMessageReceived += onLog;
            BootToLogin();
            RunUntil(() => tested);
            Application.logMessageReceived -= onLog;

            // The native helper's end of the pipes: it takes the request line and answers it four seconds later, within the
            // request's 20 s.
            var pipe = SocialManager.Instance.webPipe;
            using var requests = new NamedPipeServerStream("ME-WebPipe-Requests");
            var accepted = requests.WaitForConnectionAsync();
            pipe.clientRequests = new NamedPipeClientStream("ME-WebPipe-Requests");
            pipe.clientRequests.Connect(5000);
            accepted.Wait(5000);
            pipe.pipeWriter = new StreamWriter(pipe.clientRequests);
            var helper = Task.Run(async () =>
            {
                string id = (await new StreamReader(requests).ReadLineAsync()).Split(' ')[0];
                await Task.Delay(4000);
                using var reply = new NamedPipeServerStream("ME-WebPipe-" + id);
                await reply.WaitForConnectionAsync();
                using var writer = new StreamWriter(reply);
                await writer.WriteLineAsync(id + " OK " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("pong")));
            });
            bool native = SocialManager.usingNativeRequest, unified = UnifiedHttpClient.useUnifiedHttpClient;
            try
            {
                SocialManager.usingNativeRequest = true;
                UnifiedHttpClient.useUnifiedHttpClient = false;
                var send = UnifiedHttpClient.SendHttpRequest(new HttpRequestMessage(HttpMethod.Get, SocialManager.Instance.m_sServiceUrl + "?method=Ping"));
                RunUntil(() => send.IsCompleted);
                Assert.Equal("pong", send.Result?.Content.ReadAsStringAsync().Result);
                Assert.True(helper.Wait(1000));
            }
            finally
            {
                SocialManager.usingNativeRequest = native;
                UnifiedHttpClient.useUnifiedHttpClient = unified;
                pipe.pipeWriter = null;
                pipe.clientRequests.Dispose();
                pipe.clientRequests = null;
            }
        }

        [Fact]
        public void TheUnityWebRequestFallbackPostsAUrlEncodedFormDecodedOnce()
        {
            // As FormUrlEncodedContent sends "a bé", with an empty field and a field without "=".
            var message = new HttpRequestMessage(HttpMethod.Post, _server.Address + "form") { Content = new StringContent("word=a+b%C3%A9&&flag", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded") };
            // Sent from the engine's main thread, as the app sends its requests, so the answer comes back in a frame.
            EngineLoop.Frame();
            var send = UnityWebRequestFallback.GetHttpRequestMessageResponse(message);
            Assert.True(EngineLoop.RunUntil(() => send.IsCompleted, 3000));

            var form = _server.Requests.Single(r => r.Path == "/form").Form;
            Assert.Equal("a b\u00e9", form["word"]);
            Assert.Equal("", form["flag"]);
        }

        [Theory]
        [InlineData("")]
        [InlineData("http://")]
        public void BehindAProxyThatCannotBeResolvedWwwsTestSwitchesToTheHttpClientWhichGoesThroughTheInstallsProxy(string scheme)
        {
            // The install's proxy, on this machine: it passes each connection on to the app server and counts them; as a proxy
            // does, it closes the app's side when the server's side ends or can't be had.
            var relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            int relayed = 0;
            var serverPort = new Uri(_server.Address).Port;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var client = await relay.AcceptTcpClientAsync();
                    Interlocked.Increment(ref relayed);
                    var server = new TcpClient();
                    try { await server.ConnectAsync(IPAddress.Loopback, serverPort); }
                    catch (SocketException) { client.Close(); continue; }
                    _ = client.GetStream().CopyToAsync(server.GetStream()).ContinueWith(_ => server.Close());
                    _ = server.GetStream().CopyToAsync(client.GetStream()).ContinueWith(_ => client.Close());
                }
            });
            string config = null;
            var machineProxy = HttpClient.DefaultProxy;
            try
            {
                HttpClient.DefaultProxy = new WebProxy("http://nowhere.invalid:3128");
                EngineLoop.Reset();
                config = Path.Combine(Application.streamingAssetsPath, "Webpipeconfig.txt");
                File.WriteAllText(config, scheme + "127.0.0.1:" + ((IPEndPoint)relay.LocalEndpoint).Port);
                Player.Scenes.Register();
                SceneManager.LoadScene(Player.Scenes.Persistent);

                Assert.True(EngineLoop.RunUntil(() => SocialManager.wasSwitchedFromWWW, 600));
                Assert.True(SocialManager.usingUnifiedHttpClient);
                // The next connection test goes through the install's proxy, and the app is online again.
                Assert.True(EngineLoop.RunUntil(() => SocialManager.Instance.m_bIsConnectedToInternet, 6000));
                Assert.NotEmpty(_server.Calls("Ping"));
                Assert.True(relayed > 0);
                // The server stops: a request sent through the proxy then fails at once, not after the client's 100 s (whose
                // TimeoutException, on a worker thread, ended the test host).
                _server.Dispose();
                var late = SocialManager.SendUnifiedHttpRequest(SocialManager.Instance.m_sServiceUrl);
                Assert.True(SpinWait.SpinUntil(() => late.isDone, 10000));
                Assert.Equal("UnifiedHttpClient returns null response", late.error);
            }
            finally
            {
                HttpClient.DefaultProxy = machineProxy;
                File.Delete(config);
                relay.Stop();
                SocialManager.usingUnifiedHttpClient = SocialManager.wasSwitchedFromWWW = false;
            }
        }
    }
}
