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
        static GameObject Setup()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            var references = new GameObject("ReferenceManagerSplash").AddComponent<ReferenceManagerSplash>();
            references.uiBlockerInvisible = new GameObject("UIBlockerInvisible");
            references.uiBlockerInvisible.SetActive(false);
            EngineLoop.Frames(1);
            return references.uiBlockerInvisible;
        }

        static void Press(UIPopup popup, string button)
        {
            popup.transform.Find(button).GetComponent<Button>().onClick.Invoke();
            EngineLoop.Frames(2);
        }

        static string Text(UIPopup popup, string child) { return popup.transform.Find(child).GetComponent<TextMeshProUGUI>().text; }

        [Fact]
        public void KeysToSuccessOpensOnItsButtonPagesThroughTheKeysAndClosesOnTheTick()
        {
            var blocker = Setup();
            new GameObject("KeysToSuccessButton").AddComponent<KeysToSuccessButtonHolder>().ShowKeysToSuccessPopup();
            EngineLoop.Frames(2);

            var popup = UIPopup.LastShownPopup;
            Assert.IsType<KeysToSuccessPopup>(popup);
            Assert.True(blocker.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("SeenKeysToSuccess", 0));
            Assert.Equal("Plan", Text(popup, "titleText"));
            Assert.False(popup.transform.Find("tickButton").gameObject.activeSelf);

            Press(popup, "rightArrowButton");
            Assert.Equal("Build", Text(popup, "titleText"));
            Press(popup, "rightArrowButton");
            Assert.Equal("Share", Text(popup, "titleText"));
            Assert.True(popup.transform.Find("tickButton").gameObject.activeSelf);
            Assert.False(popup.transform.Find("rightArrowButton").gameObject.activeSelf);

            Press(popup, "tickButton");
            Assert.False(UIPopup.AnyPopupVisible);
            Assert.False(blocker.activeSelf);
        }

        [Fact]
        public void TheInputPopupAsksForTheMouseKindAndKeepsTheChoice()
        {
            var blocker = Setup();
            new GameObject("ChangeInputButton").AddComponent<ChangeInputButtonHolder>().ShowChangeInput();
            EngineLoop.Frames(2);
            var popup = UIPopup.LastShownPopup;
            Assert.IsType<ChangeInputPopup>(popup);
            Assert.Equal("Are you using...", Text(popup, "titleText"));

            Press(popup, "mouseButton");
            Assert.Equal("Does it have...", Text(popup, "titleText"));
            Assert.True(popup.transform.Find("mouseWheelButton").gameObject.activeSelf);
            Assert.False(popup.transform.Find("touchButton").gameObject.activeSelf);

            Press(popup, "mouseWheelButton");
            Assert.Equal(GestureOptionTable.InputMode.MouseWithWheel, GestureOptionTable.CurrentMode);
            Assert.False(UIPopup.AnyPopupVisible);
            Assert.False(blocker.activeSelf);
        }

        [Fact]
        public void TheTermsPopupShowsTheCompetitionsTermsAsANumberedListAndClosesOnItsButton()
        {
            var blocker = Setup();
            var competition = new GameObject("Competition").AddComponent<Competition>();
            competition.currentCompetitionDetails = new CompetitionDetails
            {
                termsAndConditions = "Terms and Conditions: 1. Entries must be your own work. 2. One entry a person. Full terms: https://example.org/terms",
                termsUrl = "https://example.org/terms",
            };
            new GameObject("TermsButton").AddComponent<TermsAndConditionsButtonHolder>().ShowTermsAndConditionsPopup();
            EngineLoop.Frames(2);

            var popup = UIPopup.LastShownPopup;
            Assert.IsType<TermsAndConditionsPopup>(popup);
            var body = Text(popup, "bodyText");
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
            var notifier = ScriptableObject.CreateInstance<EventNotifier>();
            var spawnerObject = new GameObject("PopupSpawner");
            spawnerObject.SetActive(false);
            var spawner = spawnerObject.AddComponent<EventNotifiedPopupSpawner>();
            Player.SceneBuilder.Set(spawner, "_uiEventNotifier", notifier);
            spawnerObject.SetActive(true);

            notifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData("AppPausePopup") { CustomIntData = 0 });
            EngineLoop.Frames(2);
            Assert.True(EventNotifiedPopupSpawner.IsPopupOpened("AppPausePopup"));

            notifier.NotifyEvent("EventNotifiedPopupEvent_HidePopup", new CustomEventData("AppPausePopup"));
            EngineLoop.Frames(2);
            Assert.False(EventNotifiedPopupSpawner.IsPopupOpened("AppPausePopup"));

            notifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData("NoSuchPopup") { CustomIntData = 0 });
            EngineLoop.Frames(1);
            Assert.False(UIPopup.AnyPopupVisible);
        }
    }
}
