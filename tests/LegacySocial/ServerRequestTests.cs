using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J47: the query queue against a server that stops answering, and replies handed to HandleReplies.</summary>
    public class ServerRequestTests : IDisposable
    {
        readonly AppServer.Server _server = LegacyScenes.Serve();
        readonly System.Collections.Generic.List<(float Time, string Text)> _log = new System.Collections.Generic.List<(float, string)>();

        public ServerRequestTests() { Application.logMessageReceived += OnLog; }

        void OnLog(string condition, string trace, LogType type) { lock (_log) _log.Add((Time.time, condition)); }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            LegacyScenes.Stop(_server);
            LegacyScenes.Cleanup();
        }

        [Fact]
        public void ARequestWithNoAnswerIsRetriedWithLongerWaitsThenTakesTheOfflinePath()
        {
            // The app goes online (the connection tests are answered); then its queries go to a port that takes the
            // connection and never answers.
            LegacyScenes.BootToHome();
            Assert.True(SocialManager.IsConnectedToInternet);
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            SocialManager.Instance.m_sServiceUrl = "http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port + "/gateway.php";

            // The characters request waits 20 s, then 40, 80 and 160 s: four attempts, then the reply that says the
            // connection failed.
            // (Frames and physics steps of two seconds, so the five minutes of waits pass in few frames; while a connection test,
            // which goes on meanwhile, waits for its answer, frames of a tenth of a second, so that its 20 s limit leaves the answer
            // real time: on a loaded machine the ten frames of two seconds passed before it came, and the app went offline.)
            SocialManager.Instance.AppGetMECharacters(SocialManager.Instance.gameObject);
            Time.maximumDeltaTime = Time.fixedDeltaTime = 2f;
            try
            {
                for (float end = Time.time + 600f; Time.time < end && SocialManager.IsConnectedToInternet;) { EngineLoop.Frame(SocialManager.Instance.connectionTestURLs.Count > 0 ? 0.1f : 2f); System.Threading.Thread.Sleep(20); }
                Assert.False(SocialManager.IsConnectedToInternet);
            }
            finally { Time.maximumDeltaTime = 1f / 3f; Time.fixedDeltaTime = 0.02f; silent.Stop(); }

            lock (_log)
            {
                var timeouts = _log.Where(l => l.Text.Contains("PerformQuery: Timeout for method AppGetMECharacters")).Select(l => l.Time).ToList();
                Assert.Equal(4, timeouts.Count);
                // Each attempt waits twice as long as the one before (to a frame of two seconds).
                for (int i = 1; i < 4; i++) Assert.InRange(timeouts[i] - timeouts[i - 1], 20f * (1 << i), 20f * (1 << i) + 8f);
                // The retries are sent again with their attempt number.
                for (int i = 1; i < 4; i++) Assert.Contains(_log, l => l.Text.Contains("Retry " + i + " - ") && l.Text.Contains("PerformQuery: method AppGetMECharacters"));
                Assert.Contains(_log, l => l.Text.Contains("HandleReply is setting offline state due to: connectionError"));
            }
            Assert.All(LoginManager.Instance.offlineOverlays, o => Assert.True(o.activeSelf));
        }

        [Fact]
        public void AGalleryReplyFillsTheGalleryCellsPageByPage()
        {
            LegacyScenes.BootToHome();
            HandleSocialEvents.Instance.LoginOffline("gallerymaker", "5f4dcc3b5aa765d61d8327deb882cf99", -7);
            EngineLoop.Frames(5);
            var designs = DesignManager.Instance;
            designs.ChangeGallery(designs.buttonGallery);
            EngineLoop.Frames(2);
            // The key the gallery search sends with its request, to match the reply to it.
            string request = designs.currentGallery.name + " " + GallerySearch.Instance.GetCurrentSearchOptions();

            HandleSocialEvents.Instance.HandleReplies(LegacyScenes.Reply("GetMatchingLevels",
                "{\"result\":1,\"offset\":0,\"designs\":[" + LegacyScenes.Design("d-1", "Rocket") + "," + LegacyScenes.Design("d-2", "Castle") + "]}", request));
            EngineLoop.Frames(3);
            HandleSocialEvents.Instance.HandleReplies(LegacyScenes.Reply("GetMatchingLevels",
                "{\"result\":1,\"offset\":2,\"designs\":[" + LegacyScenes.Design("d-3", "Robot") + "]}", request));
            EngineLoop.Frames(3);

            Assert.Equal(new[] { "Rocket", "Castle", "Robot" }, designs.searchedDesigns.Take(3).Select(d => d.title));
            for (int i = 0; i < 3; i++)
                Assert.Equal(designs.searchedDesigns[i].globalUID, designs.GetBrowserItemByIndex(i).designInfo.globalUID);
            Assert.Equal(42, designs.searchedDesigns[0].authorID);
            Assert.Equal(3, designs.searchedDesigns[0].likes);
        }

        [Fact]
        public void AReplyForAnotherSearchIsDropped()
        {
            LegacyScenes.BootToHome();
            var designs = DesignManager.Instance;
            designs.ChangeGallery(designs.buttonGallery);
            EngineLoop.Frames(2);

            HandleSocialEvents.Instance.HandleReplies(LegacyScenes.Reply("GetMatchingLevels",
                "{\"result\":1,\"offset\":0,\"designs\":[" + LegacyScenes.Design("d-9", "Old search") + "]}", "Gallery new asc old 1"));
            EngineLoop.Frames(3);

            Assert.DoesNotContain(designs.searchedDesigns, d => d != null && d.globalUID == "d-9");
        }
    }
}
