using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;
using Tests.LegacySocial;

namespace Tests.LegacyOther
{
    /// <summary>J53: a challenge path is built from the challenges' data: cards snaking three a row, links drawn complete up to the pupil's place;
    /// the competition; the teacher's local assessment.</summary>
    public class ChallengePathTests
    {
        /// <summary>A challenge as the gateway lists it.</summary>
        static Dictionary<string, object> Data(int id, string title, Challenge.ChallengeType type)
        {
            return new Dictionary<string, object>
            {
                { "id", id.ToString() }, { "challenge_type", ((int)type).ToString() }, { "title", title },
                { "description", "Make a " + title }, { "sub_title", "Step\\nby step" }, { "module", ((int)EnuDesignType.Shaper).ToString() },
            };
        }

        static List<Challenge> PathData()
        {
            var titles = new[] { "Cup", "Chair", "Table", "Lamp", "House", "Bridge" };
            var data = titles.Select((t, i) => Data(500 + i, t, Challenge.ChallengeType.curriculum)).ToList();
            data.Add(Data(506, "Well done", Challenge.ChallengeType.reward));
            return data.Select(d => ChallengeManager.Instance.ParseChallenge(d)).ToList();
        }

        [Fact]
        public void AnArabicHeaderStartsThePathFromTheRight()
        {
            EditorScenes.Open();
            var manager = ChallengeManager.Instance;
            manager.headerLabel.text = "تحديات";
            manager.challenges = PathData().Take(3).ToList();

            manager.FillChallenges();

            Assert.Equal(new[] { 640f, 320f, 0f }, manager.path.pathCards.Select(c => c.transform.localPosition.x));
        }
            /// <summary>
        /// A stored user at the home world goes through the curriculum door, picks the first path the server lists, and the
        /// path is laid out from the server's challenges: each card draws its own link, complete up to the user's progress.
        /// </summary>
        [Fact]
        public void ThePathFromTheCurriculumDoorShowsTheUsersProgress()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                EngineLoop.RunFor(5f);
                // The curriculum door, left of the hub's middle.
                foreach (var line in new[] { LegacyScenes.CloseNews, "mouse 489 540", "down", "up" }) LegacyScenes.Line(line);
                var scroller = ChallengeManager.Instance.challengePathScroller;
                Assert.True(EngineLoop.RunUntil(() => scroller.wrapContent.transform.GetChild(0).GetComponent<ChallengePathCard>().titleLabel.text == "Space makers", 900));
                // The path for a higher member level comes after the open ones, locked: its lock tells ada so and offers a free trial.
                var mars = scroller.wrapContent.transform.GetChild(3).GetComponent<ChallengePathCard>();
                Assert.Equal("Mars makers", mars.titleLabel.text);
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choosePathPanel/challengePathScroller/wrapContent/PathCard3/LockedPanel");
                var popup = ReferenceManagerSplash.Instance.popupHighRoot.GetComponentsInChildren<SimplePopup>().Single();
                Assert.Equal("Would you like to start a free trial of this course?", popup.messageLabel.text);
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choosePathPanel/challengePathScroller/wrapContent/PathCard0");
                var cards = ChallengeManager.Instance.path.pathCards;
                Assert.True(EngineLoop.RunUntil(() => cards.Count == 5, 600));
                Assert.Equal("1", LegacyScenes.WaitForCall(server, "GetPathChallenges").Form["selectedCourseId"]);

                // Right along the first row, down, back left along the second.
                Assert.Equal(new[] { (0f, 0f), (320f, 0f), (640f, 0f), (640f, -260f), (320f, -260f) }, cards.Select(c => (c.transform.localPosition.x, c.transform.localPosition.y)));
                // Ada has done the first two: the links out of them are complete, the third card is hers to do (sent, waiting for
                // her teacher), the rest locked.
                Assert.Equal(2, ChallengeManager.Instance.numCompleted);
                Assert.Equal(new[] { true, true, false, false, false }, cards.Select(c => c.IsNextUnlocked));
                Assert.Equal(new[] { false, false, false, true, true }, cards.Select(c => c.transform.Find("LockedPanel").gameObject.activeSelf));
                // Each card's own link is the one shown (right, right, down, left).
                Assert.Equal(new[] { "PathRight", "PathRight", "PathDown", "PathLeft" }, cards.Take(4).Select(c => c.nextPath.Value.root.name));
                Assert.All(cards.Take(4), c => Assert.True(c.nextPath.Value.root.activeSelf && c.nextPath.Value.root.transform.parent == c.transform));

                // The third, completed on the device and not yet sent, goes to the server with the next sync, and the copy counts as sent.
                var third = cards[2].challenge.id;
                new UserChallenge { userId = 501, challengeId = third, designUID = "D-2", status = "complete", createdAt = System.DateTime.Now, updatedAt = System.DateTime.Now }.Save();
                HandleSocialEvents.Instance.SyncLocalToServerUserChallenges();
                Assert.True(EngineLoop.RunUntil(() => MakerAssets.Instance.GetLocalUserChallenge(501, third, "D-2").isSynced, 300));
                Assert.Equal("complete", server.Store.userChallenges.Single(c => c.user == 501 && c.challenge == third).status);
                // The map's world button leads back to the paths, theirs back to the home world.
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/WorldButton");
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choosePathPanel/WorldButton");
                Assert.True(IsoWorld.Instance.isoWorldRoot.activeInHierarchy && !ChallengeManager.Instance.choosePathPanel.activeInHierarchy);
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }
        /// <summary>
        /// On the path's page a card's watch-video button plays its challenge's video, and start-here plays the first challenge;
        /// finished online, its gallery shows the challenge's designs, and show-me-more lists them in the home gallery.
        /// </summary>
        [Fact]
        public void APathChallengeFinishedShowsItsDesignsAndShowMeMoreListsThem()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                EngineLoop.RunFor(5f);
                foreach (var line in new[] { LegacyScenes.CloseNews, "mouse 489 540", "down", "up" }) LegacyScenes.Line(line);
                var manager = ChallengeManager.Instance;
                Assert.True(EngineLoop.RunUntil(() => manager.challengePathScroller.wrapContent.GetComponentInChildren<ChallengePathCard>().titleLabel.text != "", 900));
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choosePathPanel/challengePathScroller/wrapContent/PathCard0");
                Assert.True(EngineLoop.RunUntil(() => manager.path.pathCards.Count == 5, 600));

                // The cup has no video: its button plays nothing; the chair's plays its video.
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/path/Challenge0/buttonsPanel/WatchVideoButton");
                EngineLoop.RunFor(1f);
                Assert.DoesNotContain(Doozy.Engine.UI.UIPopup.VisiblePopups, p => p.PopupName == "UnityVideoPlayPopup");
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/path/Challenge1/buttonsPanel/WatchVideoButton");
                var video = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "UnityVideoPlayPopup").GetComponent<CyneRa.UI.UnityVideoPlayPopup>();
                Assert.Equal(server.Address + "assets/videos/advanced/530_ExtrudeToolTutorial.mp4", video.StreamVideoURL);
                LegacyScenes.Line("click PopupCanvas/UnityVideoPlayPopup/backButton");

                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/StartHereButton");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null, 900));
                Assert.Equal("Cup", manager.activeChallenge.title);
                Assert.False(manager.challengeMap.activeInHierarchy);
                // It opens on the challenge tab, whose get-started button goes on to the tools.
                Assert.True(manager.challengeGetStartedButton.activeSelf && ReferenceManagerStart.Instance.challengePanel.activeSelf);
                LegacyScenes.Line("click StartRoot/challenge_manager/challengeGetStartedButton");
                Assert.False(manager.challengeGetStartedButton.activeSelf || ReferenceManagerStart.Instance.challengePanel.activeSelf);
                const string panel = "StartRoot/Gallery/RegularFinishPanel/rootPanel/";
                LegacyScenes.Line("click StartRoot/ShapePanel/FinishButton");
                Assert.True(EngineLoop.RunUntil(() => CompleteStepsHandler.Instance.completeMasterPanel.activeSelf, 300));
                // The public button: pressed, the design is private (struck through) on the server; pressed again, shared.
                foreach (var shared in new[] { false, true })
                {
                    LegacyScenes.Line("click EditorRoot/CompleteStepsHandler/completeMasterPanel/PublicButton");
                    Assert.True(EngineLoop.RunUntil(() => server.Store.Design("D-2").shared == shared, 300));
                    Assert.Equal(!shared, CompleteStepsHandler.Instance.strikethroughPublic.activeSelf);
                }
                foreach (var line in new[] { "type " + panel + "descriptionInput A cup of tea", "click " + panel + "EnterButton" })
                {
                    LegacyScenes.Line(line);
                    EngineLoop.RunFor(1f);
                }
                Assert.True(EngineLoop.RunUntil(() => manager.challengePolaroids[0].designInfo?.globalUID == "D-2", 600), Tests.LegacyEditor.EditorScenes.Report());
                Assert.Equal("Cup", manager.galleryTitleLabel.text);
                Assert.Equal("D-2", manager.challengePolaroids[0].designInfo.globalUID);
                Assert.False(manager.challengePolaroids[1].gameObject.activeSelf);

                LegacyScenes.Line("click StartRoot/challenge_manager/galleryRootObject/ShowMeMoreButton");
                Assert.True(EngineLoop.RunUntil(() => server.Calls("GetMatchingLevels").Count(c => c.Form["Keywords"] == "_challenge601") == 2, 600));
                Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled && DesignManager.Instance.galleryRoot.activeInHierarchy, 600));
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }
        /// <summary>
        /// The mission browser the rocket's launch opens: its intro's next button, the missions the server lists (the most run
        /// first), searched, its back button, one selected and back, the create panel's module buttons, and a mission started in the
        /// editor, finished and rated, its top design opened.
        /// </summary>
        [Fact]
        public void TheMissionBrowserListsTheMissionsAndStartsOne()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                EngineLoop.RunFor(5f);
                Tests.LegacyEditor.EditorScenes.Errors.Clear();
                IsoWorld.Instance.GoToUserChallenges();
                var browser = ChallengeBrowser.Instance;
                const string root = "StartRoot/ChallengeScreen/";
                Assert.True(browser.newToUserChallengesPanel.activeSelf, Tests.LegacyEditor.EditorScenes.Report());
                LegacyScenes.Line("click " + root + "newToUserChallengesPanel/NextButton");
                Assert.True(browser.newToUserChallengeSteps[1].activeSelf);
                LegacyScenes.Line("click " + root + "newToUserChallengesPanel/NextButton");
                Assert.False(browser.newToUserChallengesPanel.activeSelf);
                System.Func<string[]> titles = () => browser.missionScroller.GetComponentsInChildren<ChallengeBrowseObject>().Select(c => c.titleLabel.text).Where(t => t != "").ToArray();
                Assert.True(EngineLoop.RunUntil(() => titles().SequenceEqual(new[] { "Bridge", "Lunar lander" }), 300), string.Join(",", titles()));
                // The choices list them again: newest first, the user's own (none), everyone's, the most run first. Each choice
                // reads its name, the selected one first, and the popup's label follows the press.
                System.Func<string, string> labels = popup => string.Join(",", GameObject.Find(root + "browserPanel/" + popup + "Choices/Grid").GetComponentsInChildren<UILabel>().Select(l => l.text));
                foreach (var (popup, choice, shown, order) in new[] { ("sort", "new", "Hot,New", new[] { "Lunar lander", "Bridge" }), ("scope", "mine", "World,Mine,Teacher", new string[0]),
                                                                       ("scope", "world", "Mine,World,Teacher", new[] { "Lunar lander", "Bridge" }), ("sort", "hot", "New,Hot", new[] { "Bridge", "Lunar lander" }) })
                {
                    LegacyScenes.Line("click " + root + "browserPanel/" + popup + "ButtonPopup");
                    Assert.Equal(shown, labels(popup));
                    // (They open over the popup's button, placed through the camera that draws it.)
                    var buttonPopup = popup == "sort" ? browser.sortButtonPopup : browser.scopeButtonPopup;
                    Assert.True(Vector3.Distance(buttonPopup.transform.position, buttonPopup.buttonGrid.transform.position) < 0.01f);
                    LegacyScenes.Line("click " + root + "browserPanel/" + popup + "Choices/Grid/" + choice);
                    Assert.Equal(shown.Split(',').Single(n => n.ToLower() == choice), GameObject.Find(root + "browserPanel/" + popup + "ButtonPopup/selectedLabel").GetComponent<UILabel>().text);
                    Assert.True(EngineLoop.RunUntil(() => titles().SequenceEqual(order) && browser.missionScroller.noResultsObject.activeSelf == (order.Length == 0), 600), string.Join(",", titles()));
                }
                // Its search: a word of a title lists that mission, an empty one all again.
                foreach (var (text, order) in new[] { (" lunar", new[] { "Lunar lander" }), ("", new[] { "Bridge", "Lunar lander" }) })
                {
                    LegacyScenes.Line("type " + root + "browserPanel/Missions/searchInput" + text);
                    Assert.True(EngineLoop.RunUntil(() => titles().SequenceEqual(order), 600), string.Join(",", titles()));
                }
                // Its back button: the home world.
                LegacyScenes.Line("click " + root + "browserPanel/BackButton");
                Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy && !browser.browserPanel.activeInHierarchy, 300));

                // In Spanish (the profile's language list), the browser opened again: the status choices read theirs.
                foreach (var line in new[] { "click " + LegacyScenes.TopBar + "MeTab", "click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings", "pick " + LegacyScenes.Profile + "SettingsSettings/LanguageList Spanish (Española)",
                                             "click " + LegacyScenes.TopBar + "ChallengeTab" })
                    LegacyScenes.Line(line);
                IsoWorld.Instance.GoToUserChallenges();
                EngineLoop.RunFor(1f);
                LegacyScenes.Line("click " + root + "browserPanel/statusButtonPopup");
                Assert.Equal("Todos,Por hacer,Completados", labels("status"));
                LegacyScenes.Line("click " + root + "browserPanel/statusChoices/Grid/todo");
                Assert.Equal("Por hacer", browser.statusButtonPopup.selectedLabel.text);
                LegacyScenes.Line("click " + root + "browserPanel/Missions/WrapContent/Mission0");
                Assert.Equal("Bridge", browser.selectedTitleLabel.text);
                Assert.Equal("alan", browser.selectedAuthorName.text);
                // (Its top designs come first: a reply after back finds no mission selected, ChallengeBrowser.cs:1044.)
                Assert.True(EngineLoop.RunUntil(() => server.Calls("GetMatchingLevels").Any(c => c.Form["Keywords"] == "_challenge5301"), 300));
                // (Its reply waited for, not a fixed second: on a loaded machine the server's answer takes longer.)
                Assert.True(EngineLoop.RunUntil(() => browser.selectedTopDesigns.All(d => d.noResultObject.activeSelf), 300));
                // Its more button: share (an empty name sends nothing, alan's shares it), then report (Other: an empty text refused, then one sent).
                const string more = root + "selectedChallengePanel/MoreButton", share = root + "shareChallengePanel/", report = LegacyScenes.Popups + "ReportDesignPopup/";
                foreach (var line in new[] { "click " + more, "click " + more + "/ShareButton", "type " + share + "NameInput", "click " + share + "SendButton", "type " + share + "NameInput alan",
                                             "click " + share + "SendButton", "click " + share + "CloseButton", "click " + more + "/ReportButton", "click " + report + "ReportOptionsScreen/Option3",
                                             "click " + report + "ReportOptionsScreen/ButtonNext", "click " + report + "ReportTextInputScreen/ButtonNext" }) LegacyScenes.Line(line);
                Assert.True(PopupManager.Instance.currentReportPopup.reportTextInputScreen.gameObject.activeSelf);
                foreach (var line in new[] { "type " + report + "ReportTextInputScreen/TextInput Not a mission", "click " + report + "ReportTextInputScreen/ButtonNext", "click " + report + "ReportEmailInputScreen/ButtonOk" })
                    LegacyScenes.Line(line);
                var sent = LegacyScenes.WaitForCall(server, "SendChallengeToUser").Form;
                Assert.Equal(("alan", "5301", 1), (sent["recipientName"], sent["challengeId"], server.Calls("SendChallengeToUser").Count()));
                Assert.True(EngineLoop.RunUntil(() => server.Store.reports.Any(r => r["AssetUID"] == "5301" && r["message"] == "Not a mission"), 300));
                LegacyScenes.Line("click " + root + "selectedChallengePanel/BackButton");
                Assert.True(browser.browserPanel.activeSelf && !browser.selectedChallengePanel.activeSelf);

                // The create panel: a module chosen, the next button waits for a title, a description and a scene.
                LegacyScenes.Line("click " + root + "browserPanel/CreateMissionButton");
                // A custom scene before a module: the panel asks for one (in Spanish).
                LegacyScenes.Line("click " + root + "createChallengePanel/CustomSceneButton");
                Assert.True(browser.chooseModuleError.activeSelf && browser.chooseModuleError.transform.parent == browser.createChallengePanel.transform);
                Assert.Equal("Elige primero un módulo.", browser.chooseModuleError.GetComponentInChildren<UILabel>().text);
                LegacyScenes.Line("click " + root + "createChallengePanel/ModuleButtons/BlockerButton");
                Assert.Equal(EnuDesignType.Voxel, browser.GetCurrentModule());
                Assert.False(browser.clickableNextButton.activeSelf);
                LegacyScenes.Line("click " + root + "createChallengePanel/BackButton");

                LegacyScenes.Line("click " + root + "browserPanel/Missions/WrapContent/Mission1");
                LegacyScenes.Line("click " + root + "selectedChallengePanel/StartButton");
                // (The editor of an earlier test may still count as enabled until this one's opens with the mission.)
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ChallengeManager.Instance.activeChallenge != null, 900));
                Assert.Equal("Lunar lander", ChallengeManager.Instance.activeChallenge.title);
                Assert.False(browser.selectedChallengePanel.activeInHierarchy);
                // Made, named and finished, it asks for a rating: 5 stars pressed, then 4, and close keeps 4 on the server.
                const string rate = "StartRoot/Gallery/RegularFinishPanel/rateChallengePanel/";
                foreach (var line in new[] { "click StartRoot/ShapePanel/shape3DInShapePanelGrid/005", "click StartRoot/ShapePanel/FinishButton", "type StartRoot/Gallery/RegularFinishPanel/rootPanel/titleInput Arch",
                                             "click StartRoot/Gallery/RegularFinishPanel/rootPanel/EnterButton", "click " + rate + "5", "click " + rate + "4", "click " + rate + "CloseButton" }) { LegacyScenes.Line(line); EngineLoop.RunFor(2f); }
                Assert.Equal("4", LegacyScenes.WaitForCall(server, "RateChallenge").Form["stars"]);
                Assert.True(EngineLoop.RunUntil(() => server.Store.challenges.Single(c => c.title == "Lunar lander").ratings.TryGetValue(501, out var stars) && stars == 4, 300));
                // The challenge page's continue: the mission again, its top design hers under her title; selected again, that design pressed opens it.
                string made;
                lock (server.Store) made = server.Store.userChallenges.Single(u => u.user == 501 && u.challenge == 5302).design;
                LegacyScenes.Line("click StartRoot/challenge_manager/galleryRootObject/ContinueButton");
                Assert.True(EngineLoop.RunUntil(() => browser.selectedChallengePanel.activeInHierarchy && browser.selectedTopDesigns[0].designInfo?.globalUID == made, 300));
                Assert.Equal("Arch", browser.selectedTopDesigns[0].labelTitle.text);
                IsoWorld.Instance.GoToUserChallenges();
                Assert.True(EngineLoop.RunUntil(() => titles().Contains("Lunar lander"), 300), string.Join(",", titles()));
                LegacyScenes.Line("click " + root + "browserPanel/Missions/WrapContent/" + browser.missionScroller.GetComponentsInChildren<ChallengeBrowseObject>().First(c => c.titleLabel.text == "Lunar lander").name);
                Assert.True(EngineLoop.RunUntil(() => browser.selectedTopDesigns[0].designInfo?.globalUID == made, 300));
                LegacyScenes.Line("click " + root + "selectedChallengePanel/TopDesign0");
                Assert.True(EngineLoop.RunUntil(() => DesignManager.Instance.selectedGalleryItemRoot.activeInHierarchy && DesignManager.Instance.selectedDesign.globalUID == made, 300));
                Assert.True(string.IsNullOrEmpty(Tests.LegacyEditor.EditorScenes.Report()), Tests.LegacyEditor.EditorScenes.Report());
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }
        /// <summary>A mission made in the mission browser (title, description, an empty scene) is kept on the server as the maker's, and its share panel lists the makers they follow and shares it (a maker's button, a name); one on a custom scene starts from it (on a new device too).</summary>
        [Fact]
        public void AMissionMadeInTheBrowserIsKeptAndItsShareListsTheMakersFollowed()
        {
            var server = LegacyScenes.Serve();
            try
            {
                lock (server.Store) server.Store.Account("ada").follows.Add(502);
                LegacyScenes.LoginOnline();
                EngineLoop.RunFor(5f);
                IsoWorld.Instance.GoToUserChallenges();
                var browser = ChallengeBrowser.Instance;
                const string root = "StartRoot/ChallengeScreen/";
                LegacyScenes.Line("click " + root + "newToUserChallengesPanel/NextButton");
                LegacyScenes.Line("click " + root + "newToUserChallengesPanel/NextButton");
                LegacyScenes.Line("click " + root + "browserPanel/CreateMissionButton");
                LegacyScenes.Line("click " + root + "createChallengePanel/ModuleButtons/ShaperButton");
                LegacyScenes.Line("type " + root + "createChallengePanel/challengeTitleInput Moon rover");
                LegacyScenes.Line("type " + root + "createChallengePanel/challengeDescriptionInput Drive it on the moon");
                LegacyScenes.Line("click " + root + "createChallengePanel/EmptySceneButton");
                LegacyScenes.Line("click " + root + "createChallengePanel/clickableNextButton");
                var added = LegacyScenes.WaitForCall(server, "AddUserChallenge").Form;
                Assert.Equal(("Moon rover", "3"), (added["title"], added["challengeType"]));
                Assert.True(EngineLoop.RunUntil(() => server.Store.challenges.Any(c => c.title == "Moon rover" && c.author == 501 && c.type == 3), 300));
                // (Under an id of its own: no seeded challenge, as the training lab's First shape, holds it.)
                Assert.Single(server.Store.challenges, c => c.id == server.Store.challenges.Single(m => m.title == "Moon rover").id);
                LegacyScenes.WaitForCall(server, "GetFavouriteUsers");
                var favourites = (System.Collections.IList)Player.SceneBuilder.Get(browser, "_favouriteUsers");
                Assert.True(EngineLoop.RunUntil(() => favourites.Count == 1, 300));
                // Shared with alan from his button, with no one by an empty name, with hedy by hers: each is told of it.
                const string share = root + "shareChallengePanel/";
                foreach (var line in new[] { "click " + share + "shareChallengeUserGrid/ShareUserButton/button", "type " + share + "NameInput", "click " + share + "SendButton",
                                             "type " + share + "NameInput hedy", "click " + share + "SendButton", "click " + share + "CloseButton" }) LegacyScenes.Line(line);
                int mission = server.Store.challenges.Single(m => m.title == "Moon rover").id;
                Assert.True(EngineLoop.RunUntil(() => server.Calls("SendChallengeToUser").Count() == 2, 300));
                Assert.Equal(new[] { 502, 503 }, server.Store.notifications.Where(n => n.type == "challenge_share" && n.message == mission.ToString()).Select(n => n.user));
                Assert.False(browser.shareChallengePanel.activeSelf);

                // On a custom scene: it opens the editor, whose finish (a shape made) comes back with next; the mission made is kept with
                // that design as its start, which the mission started opens (a copy of it) in the editor.
                const string create = root + "createChallengePanel/";
                foreach (var line in new[] { "click " + root + "browserPanel/CreateMissionButton", "click " + create + "ModuleButtons/ShaperButton", "type " + create + "challengeTitleInput Sky dome",
                                             "type " + create + "challengeDescriptionInput Put a roof on it", "click " + create + "CustomSceneButton" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null, 900));
                string scene = ShapeManager.Instance.GetDesign().globalUID;
                foreach (var line in new[] { "StartRoot/ShapePanel/shape3DInShapePanelGrid/005", "StartRoot/ShapePanel/FinishButton" }) { LegacyScenes.Line("click " + line); EngineLoop.RunFor(2f); }
                Assert.True(EngineLoop.RunUntil(() => browser.createChallengePanel.activeInHierarchy && browser.clickableNextButton.activeSelf, 600));
                LegacyScenes.Line("click " + create + "clickableNextButton");
                Assert.True(EngineLoop.RunUntil(() => server.Store.challenges.Any(c => c.title == "Sky dome" && c.design == scene), 300));
                // (Listed among hers, newest first: made in the same second as Moon rover, it may come second.)
                System.Func<ChallengeBrowseObject> made = () => ChallengeBrowser.Instance.missionScroller.GetComponentsInChildren<ChallengeBrowseObject>().FirstOrDefault(c => c.titleLabel.text == "Sky dome");
                Assert.True(EngineLoop.RunUntil(() => browser.shareChallengePanel.activeSelf && made() != null, 300));
                // Its share panel, built at once from the makers followed (listed already), shares it, not Moon rover, from alan's button.
                LegacyScenes.Line("click " + share + "shareChallengeUserGrid/ShareUserButton/button");
                Assert.True(EngineLoop.RunUntil(() => server.Calls("SendChallengeToUser").Count() == 3, 300));
                Assert.Equal(server.Store.challenges.Single(m => m.title == "Sky dome").id.ToString(), server.Calls("SendChallengeToUser").Last().Form["challengeId"]);
                // Started on a new device, where that design is hers but not yet loaded.
                LegacyScenes.Line("click " + share + "CloseButton");
                Application.persistentDataPath = System.IO.Directory.CreateTempSubdirectory("mission").FullName;
                LegacyScenes.LoginOnline();
                IsoWorld.Instance.GoToUserChallenges();
                LegacyScenes.Line("type " + root + "browserPanel/Missions/searchInput Sky dome");
                Assert.True(EngineLoop.RunUntil(() => made() != null, 300));
                foreach (var line in new[] { root + "browserPanel/Missions/WrapContent/" + made().name, root + "selectedChallengePanel/StartButton" }) LegacyScenes.Line("click " + line);
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.parentUID == scene, 900));
                Assert.Equal("Sky dome", ChallengeManager.Instance.activeChallenge.title);

                // alan logs in (his other messages read): the share's banner opens the mission, shared twice.
                lock (server.Store) foreach (var n in server.Store.notifications.Where(n => n.user == 502 && (n.type != "challenge_share" || n.message != mission.ToString()))) n.read = true;
                LegacyScenes.LoginOnline("alan", "alan-pw");
                Assert.True(EngineLoop.RunUntil(() => NotificationsManager.Instance.inAppNotificationObject.activeInHierarchy, 900));
                LegacyScenes.Line("click SocialManagers/NotificationsManager/inAppNotificationObject");
                var shared = ChallengeBrowser.Instance;
                Assert.True(EngineLoop.RunUntil(() => shared.selectedTitleLabel.text == "Moon rover" && shared.selectedStatsSharesLabel.text == "2", 600), shared.selectedTitleLabel.text);
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }

        /// <summary>
        /// In the UAE regions a teacher with the install's PIN assesses, on the pupil's device, a path challenge waiting for it:
        /// the editor's mark button on the pupil's design asks for the PIN (a wrong one locks it for a moment), and the
        /// assessment passes the challenge, kept on the server with the teacher's result and feedback. (The device holds a
        /// truncated assessment file, which the next start passes over.)
        /// </summary>
        [Fact]
        public void ATeachersLocalAssessmentPassesAWaitingChallengeOnTheServer()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                System.IO.File.WriteAllBytes(MakerAssets.PATH_ASSESSMENTS + "603", new byte[] { 0x08, 0xDB, 0x04, 0x1A, 0x03, 0x44 });
                LegacyScenes.LoginOnline(persistentDataPath: Application.persistentDataPath);
                SocialManager.Instance.activeRegion = EnuRegion.UAE;
                TeacherPasswordAccess.Instance.password = SocialManager.Instance.GetMd5Hash("4321").ToUpper();
                EngineLoop.RunFor(5f);
                foreach (var line in new[] { LegacyScenes.CloseNews, "mouse 489 540", "down", "up" }) LegacyScenes.Line(line);
                var cards = ChallengeManager.Instance.path.pathCards;
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.challengePathScroller.wrapContent.GetComponentInChildren<ChallengePathCard>().titleLabel.text != "", 900));
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choosePathPanel/challengePathScroller/wrapContent/PathCard0");
                Assert.True(EngineLoop.RunUntil(() => cards.Count == 5, 600));
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/path/Challenge2/startButton");
                var mark = ReferenceManagerStart.Instance.challengeMarkButton;
                Assert.True(EngineLoop.RunUntil(() => mark.activeInHierarchy, 900));
                Assert.Equal("D-2", ShapeManager.Instance.GetDesign().globalUID);

                var assessment = LocalAssessmentManager.Instance;
                const string Panel = "StartRoot/LocalAssessmentManager/";
                foreach (var line in new[] { "click StartRoot/challengeMarkButton", "type " + Panel + "PasswordPanel/PasswordField 1234", "click " + Panel + "PasswordPanel/SubmitButton" })
                    LegacyScenes.Line(line);
                Assert.False(assessment.PasswordPanel.activeSelf || assessment.LocalAssessmentActive());
                EngineLoop.RunFor(2.5f);
                foreach (var line in new[] { "click StartRoot/challengeMarkButton", "type " + Panel + "PasswordPanel/PasswordField 4321", "click " + Panel + "PasswordPanel/SubmitButton" })
                    LegacyScenes.Line(line);
                Assert.True(assessment.LocalAssessmentPanel.activeSelf);
                Assert.Equal("Rocket", assessment.ChallengeTitle.GetComponent<UILabel>().text);
                // The result's suggestion (the one shown for it) puts its text in the feedback field.
                foreach (var line in new[] { "pick " + Panel + "LocalAssessmentPanel/ResultDropdown " + assessment.ResultDropdown.items[1],
                                             "type " + Panel + "LocalAssessmentPanel/feedbackInput Nice", "click " + Panel + "LocalAssessmentPanel/NormalFeedbackSuggestions/suggestionButtons1" })
                    LegacyScenes.Line(line);
                Assert.Equal(assessment.suggestionButtons[1].GetComponentInChildren<UILabel>().text, assessment.feedbackInput.value);
                foreach (var line in new[] { "type " + Panel + "LocalAssessmentPanel/feedbackInput Lovely fins", "click " + Panel + "LocalAssessmentPanel/SubmitButton" })
                    LegacyScenes.Line(line);

                var form = LegacyScenes.WaitForCall(server, "SyncUserChallenge").Form;
                Assert.Equal(("603", "pass", "Lovely fins"), (form["challengeId"], form["status"], form["assessmentComment"]));
                var kept = server.Store.userChallenges.Single(c => c.user == 501 && c.challenge == 603);
                Assert.Equal(("pass", "D-2", "Lovely fins"), (kept.status, kept.design, kept.feedback));
                Assert.False(assessment.LocalAssessmentPanel.activeSelf);
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }
            /// <summary>
        /// The competition running at login is the one the stadium door opens; once the keys to success are seen, the zone's
        /// entry button starts a new design, which the server keeps as the user's entry; the editor's Finish enters it.
        /// </summary>
        [Fact]
        public void TheStadiumDoorOpensTheRunningCompetitionAndANewDesignIsTheUsersEntry()
        {
            var server = LegacyScenes.Serve();
            // Hedy's entry, a design this device has not seen.
            server.Store.designs.Add(new AppServer.Design { uid = "D-9", title = "Moon hut", owner = 503, created = "2024-03-01 10:00:00", modified = "2024-03-01 10:00:00", data = server.Store.Design("D-1").data });
            server.Store.competitions[0].entries.Add(new AppServer.CompetitionEntry { id = 3102, user = 503, design = "D-9", description = "A hut for two" });
            try
            {
                LegacyScenes.LoginOnline();
                EngineLoop.RunFor(5f);
                var competition = Competition.Instance.currentCompetitionDetails;
                Assert.Equal("Moon homes", competition.title);
                Assert.Null(competition.userSubmission);
                // The zone's controls show with the zone alone: none on the hub; in the zone the sort buttons with their names, the countdown with its days.
                var references = ReferenceManagerStart.Instance;
                Assert.False(references.zone_hallOfFameButton.gameObject.activeInHierarchy || references.currentEntryButton.gameObject.activeInHierarchy
                             || DesignManager.Instance.buttonHallOfFame.gameObject.activeInHierarchy);
                // Nor the entry's description panel's parts, nor any under the login's competition object; the video button's collider and icon are the competition's.
                Assert.False(references.descriptionPanel_titleLabel.gameObject.activeInHierarchy || references.hallOfFameTabDecision.gameObject.activeInHierarchy || Competition.Instance.transform.childCount > 0);
                // Nor its video button (the competition's collider and icon), which shows in the zone.
                Assert.False(references.watchVideoCompetitionCollider.gameObject.activeInHierarchy);
                // The stadium door, up and left of the hub's middle.
                foreach (var line in new[] { LegacyScenes.CloseNews, "mouse 579 817", "down", "up" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => Competition.Instance.zonePanel.activeSelf, 900));
                Assert.Equal("Entries close at the end of June.", ReferenceManagerStart.Instance.competitionTermsLabel.text);
                Assert.Same(Player.Commands.FindPath("StartRoot/zonePanel/WatchCompetitionVideoButton").GetComponent<Collider>(), references.watchVideoCompetitionCollider);
                Assert.True(references.zone_hallOfFameButton.gameObject.activeInHierarchy && references.countdownLabelDays.gameObject.activeInHierarchy);
                Assert.Equal("Hall of fame", references.zone_hallOfFameButton.GetComponentInChildren<UILabel>().text);
                Assert.NotEqual("", references.countdownLabelDays.text);
                // Its hall of fame lists the entries of past competitions alone: none in the seed.
                LegacyScenes.Line("click StartRoot/zonePanel/competitionSortButtons/zone_hallOfFameButton");
                Assert.True(EngineLoop.RunUntil(() => server.Calls("GetMatchingLevels").Any(c => c.Form.ContainsKey("HallOfFame")), 300));
                EngineLoop.RunFor(2f);
                Assert.Empty(DesignManager.Instance.searchedDesigns);
                // Its current entries list hedy's, which opens in the editor with its shapes and description once its data comes; the editor's back to the zone.
                LegacyScenes.Line("click StartRoot/zonePanel/competitionSortButtons/zone_currentEntriesButton");
                BrowserItemClick cell = null;
                Assert.True(EngineLoop.RunUntil(() => (cell = Object.FindObjectsOfType<BrowserItemClick>().FirstOrDefault(c => c.designInfo?.globalUID == "D-9")) != null, 600));
                foreach (var line in new[] { "click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/" + cell.name, "click StartRoot/Gallery/SelectedGalleryItem/Button (Edit)" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.GetDesign()?.shapeList.Count > 0 && references.descriptionPanel_titleLabel.text == "Moon hut", 900));
                LegacyScenes.Line("click Cameras/PopupsCamera/backButton");
                Assert.True(EngineLoop.RunUntil(() => Competition.Instance.zonePanel.activeSelf, 600));
                // Another tab leaves the zone (its terms too): the gallery alone; the challenge tab leads to the home world, and the door in again.
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "GalleryTab");
                Assert.False(Competition.Instance.zonePanel.activeSelf || references.competitionTermsLabel.gameObject.activeInHierarchy);
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                EngineLoop.RunFor(3f);
                foreach (var line in new[] { "mouse 579 817", "down", "up" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => Competition.Instance.zonePanel.activeSelf, 900));
                // Its first page again; hall of fame (the page before current entries) lists the winners again, info shows the first page.
                Assert.True(references.bannerPanel.activeSelf);
                int winners = server.Calls("GetMatchingLevels").Count(c => c.Form.ContainsKey("HallOfFame"));
                LegacyScenes.Line("click StartRoot/zonePanel/competitionSortButtons/zone_hallOfFameButton");
                Assert.True(EngineLoop.RunUntil(() => server.Calls("GetMatchingLevels").Count(c => c.Form.ContainsKey("HallOfFame")) > winners, 300));
                LegacyScenes.Line("click StartRoot/zonePanel/competitionSortButtons/zone_infoPanelButton");
                Assert.True(references.bannerPanel.activeSelf);
                // Its back button leads back to the home world, and the door in again.
                LegacyScenes.Line("click StartRoot/zonePanel/BackButton");
                Assert.False(Competition.Instance.zonePanel.activeSelf);
                Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 300));
                EngineLoop.RunFor(3f);
                foreach (var line in new[] { "mouse 579 817", "down", "up" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => Competition.Instance.zonePanel.activeSelf, 900));

                // The entry button asks for the keys to success first, then for the competition's video, which plays in the video
                // popup; both seen, it starts the entry.
                foreach (var line in new[] { "click StartRoot/zonePanel/currentEntryButton", "click PopupCanvas/CompetitionRequireKeysPopup/closeButton",
                                             "click StartRoot/zonePanel/KeysToSuccessButton", "click PopupCanvas/KeysToSuccessPopup/closeButton",
                                             "click StartRoot/zonePanel/currentEntryButton", "click PopupCanvas/CompetitionRequireVideoPopup/closeButton",
                                             "click StartRoot/zonePanel/WatchCompetitionVideoButton" })
                {
                    LegacyScenes.Line(line);
                    EngineLoop.RunFor(1f);
                }
                var video = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "UnityVideoPlayPopup").GetComponent<CyneRa.UI.UnityVideoPlayPopup>();
                Assert.Equal(server.Address + "assets/video/moon_homes.mp4", video.StreamVideoURL);
                foreach (var line in new[] { "click PopupCanvas/UnityVideoPlayPopup/backButton", "click StartRoot/zonePanel/currentEntryButton" })
                {
                    LegacyScenes.Line(line);
                    EngineLoop.RunFor(1f);
                }
                var form = LegacyScenes.WaitForCall(server, "SubmitDesignToCompetition").Form;
                Assert.Equal("31", form["competition_id"]);
                Assert.True(EngineLoop.RunUntil(() => competition.userSubmission != null, 600));
                Assert.Equal(ShapeManager.Instance.GetDesign().globalUID, competition.userSubmission.design_id);
                Assert.Equal(form["design_id"], server.Store.competitions[0].entries.Single(e => e.user == 501).design);

                // J79: with a shape made, the editor's Finish button opens the competition's finish panel; its enter button
                // asks for what is missing (its bubble says so: the age group), then sends the entry (ada's own address taken) and
                // shows the reminder, whose tick shows the thank-you.
                const string panel = "StartRoot/Gallery/CompetitionFinishPanel/rootPanel/";
                foreach (var line in new[] { "click StartRoot/ShapePanel/shape3DInShapePanelGrid/005", "click StartRoot/ShapePanel/FinishButton",
                                             "type " + panel + "titleInput Moon base", "type " + panel + "descriptionInput A dome on the moon",
                                             "type " + panel + "emailInput " + SocialManager.Instance.m_sEmail, "click " + panel + "agreementToggle", "click " + panel + "EnterButton" })
                {
                    LegacyScenes.Line(line);
                    EngineLoop.RunFor(1f);
                }
                Assert.False(Doozy.Engine.UI.UIPopup.AnyPopupVisible);
                Assert.Equal("Choose your age group", Player.Commands.FindPath(panel + "speechBubble/speechBubbleObject/speechLabel").GetComponent<UILabel>().text);
                LegacyScenes.Line("pick " + panel + "ageRangePopup 9-12");
                LegacyScenes.Line("click " + panel + "EnterButton");
                Assert.True(EngineLoop.RunUntil(() => server.Store.competitions[0].entries.Single(e => e.user == 501).description == "A dome on the moon", 600));
                Assert.Equal("9-12", server.Store.competitions[0].entries.Single(e => e.user == 501).ageGroup);
                EngineLoop.RunFor(1f);
                Assert.Equal("CompetitionReminderPopup", Doozy.Engine.UI.UIPopup.LastShownPopup.PopupName);
                Assert.Equal("You can update your entry until the competition ends.", Doozy.Engine.UI.UIPopup.LastShownPopup.transform.Find("bodyText").GetComponent<TMPro.TextMeshProUGUI>().text);
                LegacyScenes.Line("click PopupCanvas/CompetitionReminderPopup/tickButton");
                EngineLoop.RunFor(1f);
                Assert.Equal("CompetitionThankYouPopup", Doozy.Engine.UI.UIPopup.LastShownPopup.PopupName);
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }

        /// <summary>Ada, online, through the curriculum door: the path card the page lists at that place pressed.</summary>
        static void OpenPath(int card)
        {
            LegacyScenes.LoginOnline();
            EngineLoop.RunFor(5f);
            foreach (var line in new[] { LegacyScenes.CloseNews, "mouse 489 540", "down", "up" }) LegacyScenes.Line(line);
            Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.challengePathScroller.wrapContent.transform.GetChild(card).GetComponent<ChallengePathCard>().titleLabel.text != "", 900));
            LegacyScenes.Line("click StartRoot/ChallengeScreen/choosePathPanel/challengePathScroller/wrapContent/PathCard" + card);
        }

        /// <summary>
        /// A path's quiz plays in its game (a game kit design whose quiz item shows the quiz, a prefab from Resources): the title card,
        /// a question answered wrong (the host's reply, the same question again), then right; the second question's answers picked
        /// together and submitted (not before one is chosen); the quiz's end on its title card; the server keeps the questions
        /// answered right as ada's.
        /// </summary>
        [Fact]
        public void APathsQuizIsPlayedToItsEnd()
        {
            var server = LegacyScenes.Serve();
            // Nothing throws while the host speaks (its voice is the scene's Master Audio groups).
            var thrown = new List<string>();
            Application.LogCallback collect = (condition, trace, type) => { if (type == LogType.Exception) thrown.Add(condition + trace); };
            try
            {
                OpenPath(1);
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.path.pathCards.Count == 3, 600));
                Application.logMessageReceived += collect;
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/path/Challenge0/startButton");
                const string Quiz = "StartRoot/mainUiBottomAnchor/QuizUI(Clone)/";
                const string Answer = Quiz + "QuestionRootPanel/AnswerTable/Answer(Clone)";
                const string Next = "click " + Quiz + "QuestionRootPanel/FeedbackPanel/NextButton";
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz + "TitleRootPanel") != null, 1200));
                LegacyScenes.Line("click " + Quiz + "TitleRootPanel/TitleNextButton");
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz + "QuestionRootPanel/AnswerTable")?.transform.childCount == 4, 600));
                LegacyScenes.Line("click " + Answer + "#2");
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz + "QuestionRootPanel/FeedbackPanel") != null, 600));
                Assert.Equal("Not quite: Venus comes second.", Text(Quiz + "QuestionRootPanel/FeedbackPanel/FeedbackLabel"));
                foreach (var line in new[] { Next, "click " + Answer + "#1" })
                    LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz + "QuestionRootPanel/FeedbackPanel") != null, 600));
                Assert.Equal("Right! Mercury is closest.", Text(Quiz + "QuestionRootPanel/FeedbackPanel/FeedbackLabel"));
                LegacyScenes.Line(Next);
                Assert.Equal("What would you take to the Moon?", Text(Quiz + "QuestionRootPanel/QuestionBox/QuestionLabel"));
                // Its submit with nothing chosen takes no click (its collider is off): it stays, the question with it.
                LegacyScenes.Line("click " + Quiz + "QuestionRootPanel/SubmitButton");
                Assert.NotNull(GameObject.Find(Quiz + "QuestionRootPanel/SubmitButton"));
                foreach (var line in new[] { "click " + Answer + "#1", "click " + Answer + "#3", "click " + Quiz + "QuestionRootPanel/SubmitButton" })
                    LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz + "QuestionRootPanel/FeedbackPanel") != null, 600));
                Assert.Equal("Good picks for a trip to the Moon!", Text(Quiz + "QuestionRootPanel/FeedbackPanel/FeedbackLabel"));
                LegacyScenes.Line(Next);
                Assert.NotNull(GameObject.Find(Quiz + "TitleRootPanel"));
                // Its end tells the tokens won (the second question's one: the first's two went with its wrong answer).
                Assert.Equal("You won tokens in Quiz: 1!", Text(Quiz + "TitleRootPanel/TitleDescriptionLabel"));
                // Its button then leaves the quiz for the path.
                LegacyScenes.Line("click " + Quiz + "TitleRootPanel/TitleNextButton");
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz.TrimEnd('/')) == null && !ShapeManager.Instance.isEditorEnabled, 600));
                Assert.Empty(thrown);
                Assert.Equal(new[] { 501, 501 }, server.Store.quizQuestions.SelectMany(q => q.answeredBy));
                Assert.Equal("6421,6423", LegacyScenes.WaitForCall(server, "SubmitQuizAnswer").Form.GetValueOrDefault("answerIDString"));
            }
            finally
            {
                Application.logMessageReceived -= collect;
                LegacyScenes.Stop(server);
            }
        }

        /// <summary>
        /// A quiz question in Arabic with three answers shows all three: the pair read right to left is swapped (Venus before
        /// Mercury), the last answer stays in place.
        /// </summary>
        [Fact]
        public void AnArabicQuizQuestionWithThreeAnswersShowsThemAll()
        {
            var server = LegacyScenes.Serve();
            var thrown = new List<string>();
            Application.LogCallback collect = (condition, trace, type) => { if (type == LogType.Exception) thrown.Add(condition + trace); };
            try
            {
                var question = server.Store.quizQuestions.Single(q => q.id == 641);
                question.question = "\u0623\u064A \u0643\u0648\u0643\u0628 \u0647\u0648 \u0627\u0644\u0623\u0642\u0631\u0628\u061F";
                question.answers.RemoveAt(3);
                OpenPath(1);
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.path.pathCards.Count == 3, 600));
                Application.logMessageReceived += collect;
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/path/Challenge0/startButton");
                const string Quiz = "StartRoot/mainUiBottomAnchor/QuizUI(Clone)/";
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz + "TitleRootPanel") != null, 1200));
                LegacyScenes.Line("click " + Quiz + "TitleRootPanel/TitleNextButton");
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Quiz + "QuestionRootPanel/AnswerTable")?.transform.childCount == 3, 600), string.Join("\n", thrown));
                var table = GameObject.Find(Quiz + "QuestionRootPanel/AnswerTable").transform;
                Assert.Equal(new[] { 6412, 6411, 6413 }, Enumerable.Range(0, 3).Select(i => table.GetChild(i).GetComponent<QuizAnswerUIUnit>().answerID));
                Assert.Empty(thrown);
            }
            finally
            {
                Application.logMessageReceived -= collect;
                LegacyScenes.Stop(server);
            }
        }

        static string Text(string path) => GameObject.Find(path).GetComponent<UILabel>().text;

        /// <summary>
        /// Once the challenges before it are done (her teacher has passed ada's moon base), the path's reward card is ready: its press
        /// gives its 150 points once (the card emptied, nothing left to press), kept as done on a new device too.
        /// </summary>
        [Fact]
        public void APathsRewardIsCollectedOnceItsChallengesAreDone()
        {
            var server = LegacyScenes.Serve();
            try
            {
                lock (server.Store) server.Store.userChallenges.Add(new AppServer.UserChallenge { user = 501, challenge = 621, status = "pass" });
                OpenPath(1);
                var cards = ChallengeManager.Instance.path.pathCards;
                Assert.True(EngineLoop.RunUntil(() => cards.Count == 3, 600));
                // The passed moon base is claimed first (a reward of zero points: it has none), which readies the reward card.
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/path/Challenge1/startButton");
                Assert.Equal("0", LegacyScenes.WaitForCall(server, "AwardPoints").Form["pointsValue"]);
                Assert.True(EngineLoop.RunUntil(() => ((PathRewardCard)cards[2]).readyToCollectObject.activeInHierarchy, 300));
                LegacyScenes.Line("click StartRoot/ChallengeScreen/challengeMap/path/Challenge2/readyToCollectObject");
                Assert.True(EngineLoop.RunUntil(() => server.Calls("AwardPoints").Last().Form["pointsValue"] == "150", 300));
                Assert.True(EngineLoop.RunUntil(() => server.Store.Account("ada").points == 600, 300));
                var reward = (PathRewardCard)cards[2];
                Assert.True(reward.emptyRewardObject.activeSelf && !reward.readyToCollectObject.activeSelf);

                OpenPath(1);
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.path.pathCards.Count == 3, 600));
                reward = (PathRewardCard)ChallengeManager.Instance.path.pathCards[2];
                Assert.True(reward.emptyRewardObject.activeSelf && !reward.readyToCollectObject.activeSelf);
                Assert.Equal(("complete", 600), (server.Store.userChallenges.Single(c => c.user == 501 && c.challenge == 622).status, server.Store.Account("ada").points));
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }

        /// <summary>
        /// A path's assessment opens its submit popup (a prefab from Resources): back leaves it unsent; finish sends it to the teacher
        /// (waiting, on the server); pressed again, the popup says it waits for the teacher, with OK alone.
        /// </summary>
        [Fact]
        public void APathAssessmentIsSubmittedToTheTeacher()
        {
            var server = LegacyScenes.Serve();
            try
            {
                OpenPath(1);
                // (Ada has played the path's quiz: the assessment after it is open to her.)
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.path.pathCards.Count == 3, 600));
                const string Popup = "ReferenceManagerSplash/popupHighRoot/PopupChallengePathSubmit/";
                const string Start = "click StartRoot/ChallengeScreen/challengeMap/path/Challenge1/startButton";
                foreach (var line in new[] { Start, "click " + Popup + "Button (Back)", Start })
                    LegacyScenes.Line(line);
                Assert.Equal(("Submit your design", "Send your moon base to your teacher to look at"), (Text(Popup + "Label (Title)"), Text(Popup + "Label (Message)")));
                Assert.Null(GameObject.Find(Popup + "Button (Ok)"));
                LegacyScenes.Line("click " + Popup + "Button (Finish)");
                Assert.True(EngineLoop.RunUntil(() => server.Store.userChallenges.Any(c => c.user == 501 && c.challenge == 621 && c.status == "waiting"), 600));

                foreach (var line in new[] { "click ReferenceManagerSplash/popupHighRoot/PopupInfo/buttonCenter", Start })
                    LegacyScenes.Line(line);
                Assert.Equal("Your design is waiting for your teacher to check it.", Text(Popup + "Label (Message)"));
                Assert.Null(GameObject.Find(Popup + "Button (Finish)"));
                LegacyScenes.Line("click " + Popup + "Button (Ok)");
                Assert.Null(GameObject.Find(Popup.TrimEnd('/')));
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }

        /// <summary>A path made for a newer app opens the popup that asks for an update (a prefab from Resources), whose back button
        /// closes it.</summary>
        [Fact]
        public void APathForANewerAppAsksForAnUpdate()
        {
            var server = LegacyScenes.Serve();
            try
            {
                OpenPath(2);
                const string Popup = "ReferenceManagerSplash/popupHighRoot/NeedUpdateForCourse";
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Popup) != null, 600));
                Assert.Equal("Please update the app to open Jupiter makers.", Text(Popup + "/Label (Message)"));
                LegacyScenes.Line("click " + Popup + "/Button (Back)");
                Assert.Null(GameObject.Find(Popup));
                // (Back on the choose-your-path page.)
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.chooseYourPath, 300));
            }
            finally
            {
                LegacyScenes.Stop(server);
            }
        }
    }
}
