using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J48: the gallery's search, as a user logged in to the test server types it.</summary>
    public class GalleryTests : IDisposable
    {
        readonly TestServer _server = new TestServer();

        public void Dispose()
        {
            _server.Dispose();
            LegacyScenes.Cleanup();
        }

        [Fact]
        public void ASearchSendsTheWordsAndListsTheDesignsFound()
        {
            LegacyScenes.LoginOnline(_server, answer: r => r.Method == "GetMatchingLevels"
                ? "{\"result\":1,\"offset\":0,\"designs\":[" + (r.Form["Keywords"].Contains("rocket")
                    ? LegacyScenes.Design("r-1", "Red rocket") + "," + LegacyScenes.Design("r-2", "Moon rocket")
                    : LegacyScenes.Design("d-1", "Castle")) + "]}"
                : null);
            var designs = DesignManager.Instance;

            // On the gallery of everyone's designs (the user's own designs are searched on the device).
            designs.ChangeGallery(designs.buttonGallery);
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Any(d => d != null && d.globalUID == "d-1"), 600));
            GallerySearch.Instance.OnSubmit("rocket");

            Assert.True(EngineLoop.RunUntil(() => _server.Calls("GetMatchingLevels").Any(r => r.Form["Keywords"] == "rocket"), 300));
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Count(d => d != null) == 2, 600));
            Assert.Equal(new[] { "Red rocket", "Moon rocket" }, designs.searchedDesigns.Where(d => d != null).Select(d => d.title));
            // The gallery's first cell shows the first design found.
            Assert.True(EngineLoop.RunUntil(() => designs.GetBrowserItemByIndex(0).designInfo?.globalUID == "r-1", 300));
        }
    }
}
