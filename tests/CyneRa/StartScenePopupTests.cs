/*
 * Boots the app to its home screen and opens the start scene's popups from buttons, queued popup
 * names or notifier events, then presses their buttons and checks the text they show, the value
 * they leave behind, and that closing hides every popup and turns off the invisible blocker. Setup
 * returns that blocker, which stays active while a popup is open. Press invokes a named child's
 * button and lets two frames pass so the popup can react, and Text reads a child's TextMeshPro
 * label. Two tests start from other fixtures, a planet scene and the social server, and undo their
 * listener or server in a finally block.
 */
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Common.EventNotifiedPopups;
using CyneRa.Legacy;
using CyneRa.Maker3DStartScene;
using CyneRa.UI;
using Doozy.Engine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>J79: the start scene's popups open from their buttons and events, work their pages and close, freeing the screen.</summary>
    public class StartScenePopupTests
    {
        /// <summary>The app as the Player starts it, up to the home screen; the invisible blocker the popups hold while open.</summary>
        static GameObject Setup()
        {
            Tests.LegacySocial.LegacyScenes.BootToHome();
            return ReferenceManagerSplash.Instance.uiBlockerInvisible;
        }

        static void Press(UIPopup popup, string button)
        {
            // Invoking onClick calls the button's listeners directly, with no pointer event; a
            // wrong child path makes Find return null and fails the test with a null reference.
            popup.transform.Find(button).GetComponent<Button>().onClick.Invoke();
            EngineLoop.Frames(2);
        }

        static string Text(UIPopup popup, string child) { return popup.transform.Find(child).GetComponent<TextMeshProUGUI>().text; }

        [Fact]
        public void KeysToSuccessOpensOnItsButtonPagesThroughTheKeysAndClosesOnTheTick()
        {
            var blocker = Setup();
            // The competition zone is displayed first because the button clicked next sits under
            // its zonePanel.
            Competition.Instance.DisplayCompetitionZone();
            Player.Commands.Click("StartRoot/zonePanel/KeysToSuccessButton");
            EngineLoop.Frames(2);

            var popup = UIPopup.LastShownPopup;
            Assert.IsType<KeysToSuccessPopup>(popup);
            Assert.True(blocker.activeSelf);
            // Opening the popup records in PlayerPrefs that it has been seen.
            Assert.Equal(1, PlayerPrefs.GetInt("SeenKeysToSuccess", 0));
            Assert.Equal("Plan", Text(popup, "titleText"));
            // The pages run Plan, Build, Share, and the tick is hidden until the last page.
            Assert.False(popup.transform.Find("tickButton").gameObject.activeSelf);

            Press(popup, "rightArrowButton");
            Assert.Equal("Build", Text(popup, "titleText"));
            Press(popup, "rightArrowButton");
            Assert.Equal("Share", Text(popup, "titleText"));
            Assert.True(popup.transform.Find("tickButton").gameObject.activeSelf);
            // On the last page the tick replaces the right arrow, so the popup can only be closed
            // from there.
            Assert.False(popup.transform.Find("rightArrowButton").gameObject.activeSelf);

            Press(popup, "tickButton");
            Assert.False(UIPopup.AnyPopupVisible);
            Assert.False(blocker.activeSelf);
        }

        [Fact]
        public void TheInputPopupAsksForTheMouseKindAndKeepsTheChoice()
        {
            var blocker = Setup();
            Player.Commands.Click("StartRoot/PopupButtons/ChangeInputButton");
            EngineLoop.Frames(2);
            var popup = UIPopup.LastShownPopup;
            Assert.IsType<ChangeInputPopup>(popup);
            Assert.Equal("Are you using...", Text(popup, "titleText"));

            // Choosing a mouse moves to a second question that offers the wheel option and hides
            // the touch one.
            Press(popup, "mouseButton");
            Assert.Equal("Does it have...", Text(popup, "titleText"));
            Assert.True(popup.transform.Find("mouseWheelButton").gameObject.activeSelf);
            Assert.False(popup.transform.Find("touchButton").gameObject.activeSelf);

            // The wheel answer sets the global input mode and closes the popup with the same
            // press.
            Press(popup, "mouseWheelButton");
            Assert.Equal(GestureOptionTable.InputMode.MouseWithWheel, GestureOptionTable.CurrentMode);
            Assert.False(UIPopup.AnyPopupVisible);
            Assert.False(blocker.activeSelf);
        }

        [Fact]
        public void TheTermsPopupShowsTheCompetitionsTermsAsANumberedListAndClosesOnItsButton()
        {
            var blocker = Setup();
            // The terms text starts with its own heading, lists numbered items and ends with the
            // same address given in termsUrl.
            Competition.Instance.currentCompetitionDetails = new CompetitionDetails
            {
                termsAndConditions = "Terms and Conditions: 1. Entries must be your own work. 2. One entry a person. Full terms: https://example.org/terms",
                termsUrl = "https://example.org/terms",
            };
            Competition.Instance.DisplayCompetitionZone();
            Player.Commands.Click("StartRoot/zonePanel/TermsAndConditionsButton");
            EngineLoop.Frames(2);

            var popup = UIPopup.LastShownPopup;
            Assert.IsType<TermsAndConditionsPopup>(popup);
            var body = Text(popup, "bodyText");
            // The body drops the heading, keeps the items and makes the address a link tag.
            Assert.DoesNotContain("Terms and Conditions", body);
            Assert.Contains("Entries must be your own work", body);
            Assert.Contains("<link", body);
            Assert.True(blocker.activeSelf);

            Press(popup, "closeButton");
            Assert.False(UIPopup.AnyPopupVisible);
            Assert.False(blocker.activeSelf);
        }

        [Fact]
        public void APopupNamedInANotifierEventOpensAndAHideEventClosesIt()
        {
            Setup();
            // The spawner's GameObject stays inactive until its _uiEventNotifier field is set, so
            // the component is first enabled with this notifier already in place.
            var notifier = ScriptableObject.CreateInstance<EventNotifier>();
            var spawnerObject = new GameObject("PopupSpawner");
            spawnerObject.SetActive(false);
            var spawner = spawnerObject.AddComponent<EventNotifiedPopupSpawner>();
            Player.SceneBuilder.Set(spawner, "_uiEventNotifier", notifier);
            spawnerObject.SetActive(true);

            // The show event names the popup in its CustomEventData, and the spawner's static
            // IsPopupOpened reports by that name.
            notifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData("AppPausePopup") { CustomIntData = 0 });
            EngineLoop.Frames(2);
            Assert.True(EventNotifiedPopupSpawner.IsPopupOpened("AppPausePopup"));

            notifier.NotifyEvent("EventNotifiedPopupEvent_HidePopup", new CustomEventData("AppPausePopup"));
            EngineLoop.Frames(2);
            Assert.False(EventNotifiedPopupSpawner.IsPopupOpened("AppPausePopup"));

            // A name the spawner cannot open shows nothing, and the earlier popup is already
            // hidden, so no popup is visible.
            notifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData("NoSuchPopup") { CustomIntData = 0 });
            EngineLoop.Frames(1);
            Assert.False(UIPopup.AnyPopupVisible);
        }

        // J79: the home world's planet portal (for a signed-in user online) asks for the planet's code; "yes" keeps the
        // code, letters, digits, '_' and '.' only, for the planet and opens the planet module; the popup closes.
        [Fact]
        public void TheHomeToPlanetPopupKeepsTheTypedPlanetCodeAndOpensThePlanetModule()
        {
            Tests.Planet.PlanetSceneFixture.BootToHome();
            Tests.Planet.PlanetSceneFixture.SignIn();
            CyneRa.Common.SubModuleConfigs opened = null;
            // The listener keeps the configs from the event's GenericData, or null when the data
            // is missing or of another type.
            UnityEngine.Events.UnityAction<CustomEventData> onOpen = data => opened = data?.GenericData as CyneRa.Common.SubModuleConfigs;
            CyneRa.Utilities.ME_EventService.AddListener("ME_OnInitializingSubModule", onOpen);
            try
            {
                // As the portal queues it when the user's avatar walks in.
                Custom.Tool.PopupGenerator.QueuePopup("HomeToPlanetConfirmPopup");
                EngineLoop.Frames(2);
                var popup = UIPopup.LastShownPopup;
                Assert.IsType<HomeToPlanetConfirmPopupUI>(popup);
                Assert.True(ReferenceManagerSplash.Instance.uiBlockerInvisible.activeSelf);

                // The typed code has a space and a '!', which the yes handler drops, leaving
                // class7.b.
                popup.transform.Find("planetCodeInputField").GetComponent<TMP_InputField>().text = "class 7.b!";
                Press(popup, "yesButton");
                // The yes press raises the sub-module event for the planet loader and writes the
                // cleaned code to the global blackboard.
                Assert.Equal("PlanetCollabModuleLoader", opened?.subModuleName);
                Assert.Equal("class7.b", NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard").GetVariableValue<string>("ME_TargetPlanetCode"));
                Assert.False(UIPopup.AnyPopupVisible);
                Assert.False(ReferenceManagerSplash.Instance.uiBlockerInvisible.activeSelf);
            }
            finally
            {
                // The event service is static, so the listener is removed even when an assertion
                // fails, keeping it out of later tests.
                CyneRa.Utilities.ME_EventService.RemoveListener("ME_OnInitializingSubModule", onOpen);
            }
        }

        // J79: alan opens his "Moon rocket" from My Designs; the reply to its comments brings the design's AI review (the stand-in's
        // seed), the review button shows, and its click opens the review popup with the review's time (to the second), its text and
        // the design's snapshot; "back" frees the screen.
        [Fact]
        public void AnAIReviewOfTheMakersDesignShowsItsButtonWhoseClickOpensTheReview()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                Tests.LegacySocial.LegacyScenes.LoginOnline("alan", "alan-pw");
                Player.Commands.Run("click Cameras/PopupsCamera/HomeMenu/TopBar/MyDesignsTab");
                BrowserItemClick cell = null;
                // The cell is assigned inside the wait's condition; only a cell for design D-3
                // placed directly under GalleryWrapContent counts, and the wait gives up after
                // 600.
                Assert.True(EngineLoop.RunUntil(() => (cell = Object.FindObjectsOfType<BrowserItemClick>().FirstOrDefault(c => c.designInfo?.globalUID == "D-3" && c.transform.parent.name == "GalleryWrapContent")) != null, 600));
                Player.Commands.Click("StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/" + cell.name);
                // The button is found from the selected gallery item, and the wait below lasts
                // until the review's reply has made it active.
                var button = DesignManager.Instance.selectedGalleryItemRoot.transform.Find("AIReviewButton/Button").gameObject;
                Assert.True(EngineLoop.RunUntil(() => button.activeSelf, 600));

                Player.Commands.Click("StartRoot/Gallery/SelectedGalleryItem/AIReviewButton/Button");
                EngineLoop.Frames(2);
                var popup = UIPopup.LastShownPopup;
                Assert.IsType<AIDesignReviewPopup>(popup);
                Assert.Equal("2024-03-06 10:05:00", Text(popup, "dateText"));
                Assert.StartsWith("A clear rocket shape.", Text(popup, "bodyText"));
                // Assert.Same requires the very texture object the selected design holds.
                Assert.Same(DesignManager.Instance.selectedDesign.snapshotTexture, popup.transform.Find("snapshotImage").GetComponent<RawImage>().texture);
                Assert.True(ReferenceManagerSplash.Instance.uiBlockerInvisible.activeSelf);
                Press(popup, "backButton");
                Assert.False(UIPopup.AnyPopupVisible);
                Assert.False(ReferenceManagerSplash.Instance.uiBlockerInvisible.activeSelf);
            }
            finally
            {
                // The server is stopped and the scenes cleaned up even on failure, so later tests
                // do not meet them.
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }

        // J79: after a competition entry the reminder shows how long the competition still runs (days, hours, minutes to
        // its end) and, on the tick, closes, frees the screen and lets the finish go on.
        [Fact]
        public void TheCompetitionReminderCountsDownToTheEndAndItsTickLetsTheFinishGoOn()
        {
            var blocker = Setup();
            // The end is 3 days, 5 hours and 30 minutes ahead, shown as two-digit day and hour
            // fields.
            Competition.Instance.currentCompetitionDetails = new CompetitionDetails { end_time = System.DateTime.UtcNow.AddDays(3).AddHours(5).AddMinutes(30) };
            bool finished = false;
            // As the finish panel opens it after the entry is submitted.
            Custom.Tool.PopupGenerator.ShowViewPopup("CompetitionReminderPopup", (System.Action)(() => finished = true));
            EngineLoop.Frames(2);

            var popup = UIPopup.LastShownPopup;
            Assert.IsType<CompetitionReminderPopup>(popup);
            Assert.Equal(("03", "05"), (Text(popup, "daysText"), Text(popup, "hoursText")));
            // Time passes between setting the end and showing the popup, so the minutes can read
            // 29 or 30.
            Assert.Contains(Text(popup, "minsText"), new[] { "29", "30" });
            Assert.True(blocker.activeSelf);

            Press(popup, "tickButton");
            Assert.True(finished);
            Assert.False(UIPopup.AnyPopupVisible);
            Assert.False(blocker.activeSelf);
        }
    }
}
