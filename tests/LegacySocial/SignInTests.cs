using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyneRa.Legacy;
using CyneRa.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J46 single sign-on and J78: the OAuth loopback flow and the shared HTTP client, against a test server.</summary>
    public class SignInTests : IDisposable
    {
        readonly TestServer _server = new TestServer();
        string _openedUrl;

        public SignInTests() { Application.logMessageReceived += OnLog; }

        void OnLog(string condition, string trace, LogType type)
        {
            if (condition.StartsWith("Application.OpenURL: ")) _openedUrl = condition.Substring("Application.OpenURL: ".Length);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            _server.Dispose();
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

        /// <summary>The gateway's answer with the Google settings (kept by GoogleOAuth2 for the whole run), and the token endpoint's.</summary>
        static string GoogleSettings(TestServer.Request r)
        {
            if (r.Method == "GetOAuth2AuthorizationEndpoint")
                return "{\"result\":1,\"clientID\":\"app-id\",\"clientSecret\":\"app-secret\",\"clientIDCustomScheme\":\"x\",\"clientSecretCustomScheme\":\"y\"," +
                       "\"registeredCustomSchemeURI\":\"cynera://oauth\",\"authorizationEndpoint\":\"https://accounts.example/auth\"," +
                       "\"authorizationParams\":\"{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}&state={4}&code_challenge={5}&code_challenge_method={6}\"," +
                       "\"authorizationScope\":\"openid\",\"tokenEndpoint\":\"https://tokens.example/token\"," +
                       "\"tokenParams\":\"code={0}&redirect_uri={1}&client_id={2}&code_verifier={3}&client_secret={4}&grant_type=authorization_code\"}";
            if (r.Path == "/token") return "{\"access_token\":\"tok-123\"}";
            return "{\"result\":1}";
        }

        [Fact]
        public void GoogleSignInTakesTheCodeFromTheRedirectToItsLoopbackListenerAndLogsInWithTheToken()
        {
            _server.Answer = GoogleSettings;
            BootToLogin();

            LoginManager.Instance.LoginWithGoogle();
            Assert.True(EngineLoop.RunUntil(() => _openedUrl != null, 600));
            string redirect = QueryValue(_openedUrl, "redirect_uri");
            Assert.True(new Uri(redirect).IsLoopback);
            Assert.Equal("app-id", QueryValue(_openedUrl, "client_id"));

            // The browser comes back to the app's listener with the code and the state it was given.
            var browser = Task.Run(async () =>
            {
                using var client = new HttpClient();
                try { await client.GetAsync(redirect + "?code=the-code&state=" + Uri.EscapeDataString(QueryValue(_openedUrl, "state"))); } catch { }
            });
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("LoginWithGoogleOAuth").Any(), 3000));

            var exchange = _server.Requests.Single(r => r.Path == "/token").Form;
            Assert.Equal("the-code", exchange["code"]);
            Assert.Equal(redirect, exchange["redirect_uri"]);
            Assert.False(string.IsNullOrEmpty(exchange["code_verifier"]));
            var login = _server.Calls("LoginWithGoogleOAuth").Single().Form;
            Assert.Equal("tok-123", login["access_token"]);
            Assert.Equal("google", login["oauth_service"]);
            browser.Wait(5000);
        }

        [Fact]
        public void ARedirectWithAnotherStateIsRefused()
        {
            _server.Answer = GoogleSettings;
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
        public void TheHttpClientSendsAFailedRequestAgainUntilItSucceeds()
        {
            int failures = 0;
            _server.Status = r => r.Path == "/flaky" && Interlocked.Increment(ref failures) <= 2 ? 503 : 200;
            _server.Answer = r => "{\"result\":1}";
            BootToLogin();

            var message = new HttpRequestMessage(HttpMethod.Post, "https://api.example/flaky") { Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("method", "Ping") }) };
            var send = UnifiedHttpClient.SendHttpRequest(message, 10, 3);
            Assert.True(EngineLoop.RunUntil(() => send.IsCompleted, 3000));

            Assert.NotNull(send.Result);
            Assert.True(send.Result.IsSuccessStatusCode);
            var tries = _server.Requests.Where(r => r.Path == "/flaky").ToList();
            Assert.Equal(3, tries.Count);
            Assert.All(tries, t => Assert.Equal("Ping", t.Method));
        }

        [Fact]
        public void TheHttpClientGivesNothingOnceItsTriesAreSpent()
        {
            _server.Status = r => r.Path == "/down" ? 500 : 200;
            BootToLogin();

            var send = UnifiedHttpClient.SendHttpRequest(new HttpRequestMessage(HttpMethod.Get, "https://api.example/down"), 10, 2);
            Assert.True(EngineLoop.RunUntil(() => send.IsCompleted, 3000));

            Assert.Null(send.Result);
            Assert.Equal(2, _server.Requests.Count(r => r.Path == "/down"));
        }
    }
}
