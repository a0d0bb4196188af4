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
        readonly TestServer _server = new TestServer();
        readonly System.Collections.Generic.List<string> _log = new System.Collections.Generic.List<string>();

        public ServerRequestTests() { Application.logMessageReceived += OnLog; }

        void OnLog(string condition, string trace, LogType type) { lock (_log) _log.Add(condition); }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            _server.Dispose();
            LegacyScenes.Cleanup();
        }

        [Fact]
        public void ARequestWithNoAnswerIsRetriedWithLongerWaitsThenTakesTheOfflinePath()
        {
            // Only the connection tests (GET) are answered: the app goes online, and every query hangs.
            _server.Answer = r => r.Form.Count == 0 ? "{\"result\":1}" : null;
            LegacyScenes.BootToHome();
            Assert.True(SocialManager.IsConnectedToInternet);

            // The characters request the login scene sends waits 20 s, then 40, 80 and 160 s: four attempts, then the
            // reply that says the connection failed.
            // (Frames and physics steps of two seconds, so the five minutes of waits pass in few frames; each frame leaves the
            // connection tests, which go on meanwhile, a moment of real time for their answer.)
            Time.maximumDeltaTime = Time.fixedDeltaTime = 2f;
            try
            {
                for (int i = 0; i < 300 && SocialManager.IsConnectedToInternet; i++) { EngineLoop.Frame(2f); System.Threading.Thread.Sleep(20); }
                Assert.False(SocialManager.IsConnectedToInternet);
            }
            finally { Time.maximumDeltaTime = 1f / 3f; Time.fixedDeltaTime = 0.02f; }

            var attempts = _server.Calls("AppGetMECharacters").ToList();
            Assert.Equal(4, attempts.Count);
            Assert.False(attempts[0].Form.Keys.Any(k => k.StartsWith("connectionAttempt")));
            for (int i = 1; i < 4; i++) Assert.Contains("connectionAttempt" + (i + 1), attempts[i].Form.Keys);
            lock (_log) Assert.Contains(_log, l => l.Contains("HandleReply is setting offline state due to: connectionError"));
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
