using System;
using System.Linq;
using CyneRa.FishNetModule.Common;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using Tests.FishNet;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Planet
{
    /// <summary>
    /// The planet as a user reaches it from the program's start with the Player's lines: an admin logs in, walks the
    /// hero into the home world's portal, confirms with the class planet's code, and uses the planet's controls, states
    /// and views; a second client in the planet's room sees the player and the design added.
    /// </summary>
    public class PlanetFromStartTests
    {
        /// <summary>Runs the lines as the Player reads them on stdin (a wait lets that much game time pass, in frames of 1/20 s).</summary>
        static void Lines(string lines)
        {
            foreach (var line in lines.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                float end = Time.time + Math.Max(Player.Commands.Run(line), 0f);
                do { Player.Commands.Tick(); EngineLoop.Frame(0.05f); } while (Time.time < end);
            }
        }

        /// <summary>Frames until the server's real-time answer has come (the frames run ahead of it).</summary>
        static bool Answered(Func<bool> condition) => EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return condition(); }, 20000);

        static Player.PlanetCollabScene.Parts P => Player.PlanetCollabScene.Last;
        static string State => ((Custom.Tool.CustomStateQueueGeneric)P.GameFsm).CurrentState?.GetStateName;
        static string Message(string popup) => GameObject.Find("PopupCanvas/PlanetCollab_" + popup + "/Message").GetComponent<TMPro.TMP_Text>().text;
        /// <summary>Whether any of the view's phone controls shows (none on this desktop).</summary>
        static bool MobileControls(string view) => new[] { "jumpButtonMobile", "crouchButtonMobile", "emoteButtonMobile", "planetTouchJoyStick", "mobileButtonPanel" }
            .Any(control => GameObject.Find(Canvas + view + "/" + view + "UI(Clone)/" + control) != null);
        static string Views => string.Join(",", P.Views.Where(v => v.gameObject.activeSelf).Select(v => v.ViewName));
        const string Canvas = "PlanetCollabCanvas/";
        static string Text(Component ui, string field) => ((TMPro.TMP_Text)Player.SceneBuilder.Get(ui, field)).text;

        // J67, J68, J71, J72: from the start to the planet and back home, through each planet state's view and button.
        [Fact]
        public void AnAdminEntersThePlanetFromTheHomePortalUsesEachViewAndLeaves()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                EngineLoop.Reset();
                // The environment storage is the app server's, as in the Player.
                Player.PlanetCollabScene.EnvironmentStorageUrl = Player.PlanetCollabScene.EnvironmentListUrl = null;
                Player.Scenes.Register();
                Player.FishNetScenes.StartLobby();
                SceneManager.LoadScene(Player.Scenes.Persistent);
                Lines("wait 6");
                // The start's connection test has its answer (the Player's waits pass in real time; these frames run ahead of it).
                Assert.True(Answered(() => SocialManager.Instance.m_bIsConnectedToInternet));
                Lines(@"click Cameras/LoginScreenCamera/LoginUI/LoginOptionsPanel/LoginButton
                        type Cameras/LoginScreenCamera/LoginUI/LoginUserPanel/DesktopSection/UsernameInput alan
                        type Cameras/LoginScreenCamera/LoginUI/LoginUserPanel/DesktopSection/PasswordInput alan-pw
                        wait 10");
                Assert.True(Answered(() => SocialManager.Instance.isAdmin && IsoWorld.Instance != null && IsoWorld.Instance.isoWorldRoot.activeInHierarchy));
                // The hub's portal stands at the right of the screen: the login's news closed, the hero walks into it, and its popup asks for the code.
                Lines(Tests.LegacySocial.LegacyScenes.CloseNews + "\nmouse 1598 736\ndown\nwait 0.1\nup\nwait 4");
                Assert.Contains(Doozy.Engine.UI.UIPopup.VisiblePopups, p => p.PopupName == "HomeToPlanetConfirmPopup");
                Lines(@"type PopupCanvas/HomeToPlanetConfirmPopup/planetCodeInputField 3_ME_CLASS1
                        click PopupCanvas/HomeToPlanetConfirmPopup/yesButton
                        wait 30");
                // (The planet's room comes over the lobby's sockets in real time: on a loaded machine it was still loading after the 30 s.)
                Assert.True(Answered(() => Views == "TutorialView"), Views);
                Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Count(d => d.CurrentState is PlanetDesignObject_Display));
                // alan's hair (a design, with its own collider on the hero's body) met the portal too: the second code popup, hidden
                // in the queue until then, shows now; its No lets the queue go on (the leave popup waits behind it).
                Assert.Single(Doozy.Engine.UI.UIPopup.VisiblePopups, p => p.PopupName == "HomeToPlanetConfirmPopup");
                Lines("click PopupCanvas/HomeToPlanetConfirmPopup/noButton");

                // Another player in the planet's room.
                var other = new FishNetWorld().AddClient("Other");
                FishNetWorld.JoinRoom(other, "3_ME_CLASS1", 30);
                Lines("click " + Canvas + "TutorialView/TutorialViewUI(Clone)/finishButton\nwait 3");
                Assert.Equal(("PlanetGameState_Play", "PlayView"), (State, Views));
                Assert.False(MobileControls("PlayView"));
                P.Board.TryGetData("PlanetCollab_LocalPlayerController", out var controller);
                var player = ((PlanetPlayerController)controller).transform;
                // alan's look (his hero design) is on his avatar: his hair, a design of his, on its bone.
                Assert.True(Answered(() => player.GetComponentInChildren<PlanetCollabOutfitLoaderFSM>(true).LastLoadedOutfitID == "HD-2"));
                Assert.NotNull(player.Find("Model/Hair/LOD_D-1"));
                Assert.NotEmpty(other.Copies<FN_ClientNetworkObject>());

                // ada's rocket (left of the player): its inspection, a reaction, a comment (an empty one is not sent), its view,
                // and (an admin's right) moving it.
                Lines("mouse 629 791\ndown\nwait 0.1\nup\nwait 2");
                Assert.Equal(("PlanetGameState_DesignInspect", "DesignInspectionView"), (State, Views));
                const string inspection = Canvas + "DesignInspectionView/DesignInspectionViewUI(Clone)/";
                // Its buttons carry their captions.
                Assert.Equal(new[] { "Comments", "React", "View", "Edit" }, new[] { "planetFeedbackButton", "planetReactionButton", "planetViewButton", "planetEditDesignButton" }
                    .Select(button => GameObject.Find(inspection + button).GetComponentInChildren<TMPro.TMP_Text>().text));
                // With no comments yet its comments say so; then two comments of ada's on it, whose rows both take her picture.
                Lines($"click {inspection}planetFeedbackButton\nwait 2");
                Assert.Equal("No comments yet.", GameObject.Find(Canvas + "FeedbackView/FeedbackViewUI(Clone)/noCommentShowText").GetComponent<TMPro.TMP_Text>().text);
                Lines($"click {Canvas}FeedbackView/FeedbackViewUI(Clone)/backButton\nwait 2");
                lock (server.Store)
                    foreach (var (id, text) in new[] { (71, "First try"), (72, "Now with fins") })
                        server.Store.comments.Add(new AppServer.Comment { id = id, user = 501, design = "D-2", text = text, date = "2024-03-0" + (id - 66) + " 10:00:00" });
                // The reactions (no failure shown) and their exit back to the inspection; again, the heart added, and the success
                // popup's own close (its one button) takes the player back, the heart counted once.
                const string reaction = Canvas + "AddReactionView/AddReactionViewUI(Clone)/";
                Lines($"click {inspection}planetReactionButton\nwait 2");
                Assert.Null(GameObject.Find(reaction + "failFetchingOverlay"));
                Lines($"click {reaction}exitButton\nwait 2");
                Assert.Equal(("PlanetGameState_DesignInspect", "DesignInspectionView"), (State, Views));
                Lines($@"click {inspection}planetReactionButton
                         wait 2
                         click {reaction}heartToggle
                         click {reaction}addReactionButton
                         wait 2");
                Assert.Equal(new[] { "disableButton" }, GameObject.Find("PopupCanvas/PlanetCollab_FeedbackAddSuccessPopup").GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name));
                Assert.Equal("Thanks! Your feedback was added.", Message("FeedbackAddSuccessPopup"));
                Lines("click PopupCanvas/PlanetCollab_FeedbackAddSuccessPopup/disableButton\nwait 2");
                Assert.Equal(("PlanetGameState_DesignInspect", "1"), (State, GameObject.Find(inspection + "HeartCount").GetComponent<TMPro.TMP_Text>().text));
                Lines($"click {inspection}planetFeedbackButton\nwait 2");
                // Each comment's row shows its author and text once the author's picture has come (ada's two rows both).
                Func<string[], bool> rows = expected => UnityEngine.Object.FindObjectsOfType<CyneRa.PlanetCollabScene.UI.PlanetCollab_FeedbackObject>()
                    .Select(r => r.usernameTextField.text + ": " + r.feedbackTextField.text).OrderBy(r => r).SequenceEqual(expected.OrderBy(r => r));
                Assert.True(Answered(() => rows(new[] { "ada: Now with fins", "ada: First try" })));
                Assert.False(GameObject.Find(Canvas + "FeedbackView/FeedbackViewUI(Clone)").transform.Find("noCommentShowText").gameObject.activeSelf);
                Lines($@"click {Canvas}FeedbackView/FeedbackViewUI(Clone)/addCommentButton
                         wait 1
                         type {Canvas}AddCommentView/AddCommentViewUI(Clone)/commentText
                         click {Canvas}AddCommentView/AddCommentViewUI(Clone)/confirmButton
                         wait 1");
                Assert.Empty(server.Calls("AddComment"));
                Lines($@"type {Canvas}AddCommentView/AddCommentViewUI(Clone)/commentText Nice rocket
                         click {Canvas}AddCommentView/AddCommentViewUI(Clone)/confirmButton
                         wait 2
                         click PopupCanvas/PlanetCollab_FeedbackAddSuccessPopup/disableButton
                         wait 2");
                Assert.Equal(("PlanetGameState_UserFeedback", "FeedbackView"), (State, Views));
                Assert.True(Answered(() => rows(new[] { "alan: Nice rocket", "ada: Now with fins", "ada: First try" })));
                Assert.Contains(server.Store.comments, c => c.design == "D-2" && c.text == "Nice rocket" && c.user == 502);
                Assert.True(server.Store.planets.Single().designs.Single(d => d.uid == "pd-2").reactions.ContainsKey(502));
                Lines($@"click {Canvas}FeedbackView/FeedbackViewUI(Clone)/backButton
                         wait 2
                         click {inspection}planetViewButton
                         wait 3");
                Assert.Equal(("PlanetGameState_ViewDesign", "ViewDesignView"), (State, Views));
                // The view-design screen shows the design's title and author.
                var viewDesign = UnityEngine.Object.FindObjectOfType<CyneRa.PlanetCollabScene.UI.PlanetCollab_ViewDesignViewUI>();
                Assert.Equal(("Red rocket", "ada"), (Text(viewDesign, "_designTitle"), Text(viewDesign, "_authorTitle")));
                Lines($@"click {Canvas}ViewDesignView/ViewDesignViewUI(Clone)/backButton
                         wait 2
                         click {inspection}planetEditDesignButton
                         wait 3");
                Assert.Equal(("PlanetGameState_ModifyDesign", "ModifyDesignView"), (State, Views));
                // Moved (x typed) and its back: the rocket where it was, nothing saved; again, and saved as it is.
                const string modify = Canvas + "ModifyDesignView/ModifyDesignViewUI(Clone)/";
                var rocket = UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Single(d => d.PlanetDesignInfo.planetDesignUID == "pd-2").transform;
                Lines($"type {modify}xComponentValue 5\nwait 1");
                Assert.Equal(5f, rocket.position.x, 2);
                Lines($"click {modify}backButton\nwait 3");
                Assert.Equal(("PlanetGameState_DesignInspect", -3f), (State, rocket.position.x));
                Assert.Equal("-3,3.3,4_0,0,0,1_1,1,1", server.Store.planets.Single().designs.Single(d => d.uid == "pd-2").transform);
                Lines($"click {inspection}planetDeleteDesignButton\nwait 1");
                Assert.Equal("Delete this design from the planet?", Message("DeleteDesignPopup"));
                Lines($"click PopupCanvas/PlanetCollab_DeleteDesignPopup/CloseButton\nwait 1\nclick {inspection}planetEditDesignButton\nwait 3\nclick {modify}saveExitButton\nwait 3");
                Assert.Equal("PlanetGameState_Play", State);

                // A tap on the ground, the wheel's build, and alan's tower from the gallery: placed there, kept by the server, and
                // the other player is told.
                Lines($@"mouse 700 80
                         down
                         wait 0.1
                         up
                         wait 2
                         click {Canvas}ContextWheelSpawner/PlanetContextWheel(Clone)/Root/WheelButton(Clone)
                         wait 3");
                Assert.Equal(("PlanetGameState_AddDesign", "AddDesignGalleryView"), (State, Views));
                Lines($"click {Canvas}AddDesignGalleryView/AddDesignGalleryViewUI(Clone)/DesignGrid/DesignScrollViewObjectFSM#2/DesignScrollViewObject(Clone)/mButton\nwait 8");
                Assert.Equal("PlanetGameState_Play", State);
                Assert.Equal(3, server.Store.planets.Single().designs.Count);
                Assert.Contains(other.Calls(), c => PlanetRPC_ContentPayload.ParseValue(c.Item1).targetMethod == "PlanetCollab_RPC_OnPlayerUpdateDesign");

                // The ping: a second one within its cooldown is not sent.
                Lines($@"mouse 1220 80
                         down
                         wait 0.1
                         up
                         wait 2
                         click {Canvas}ContextWheelSpawner/PlanetContextWheel(Clone)/Root/WheelButton(Clone)#2
                         wait 1");
                int pings = other.Calls().Count(c => PlanetRPC_ContentPayload.ParseValue(c.Item1).targetMethod == "PlanetCollab_RPC_OnOtherPlayerPinging");
                Assert.Equal(1, pings);
                Lines($@"mouse 1250 120
                         down
                         wait 0.1
                         up
                         wait 1
                         click {Canvas}ContextWheelSpawner/PlanetContextWheel(Clone)/Root/WheelButton(Clone)#2
                         wait 4");
                Assert.Equal(1, other.Calls().Count(c => PlanetRPC_ContentPayload.ParseValue(c.Item1).targetMethod == "PlanetCollab_RPC_OnOtherPlayerPinging"));
                // Its cooldown (3 s) has run out: the next one is sent.
                Lines($@"mouse 1220 80
                         down
                         wait 0.1
                         up
                         wait 2
                         click {Canvas}ContextWheelSpawner/PlanetContextWheel(Clone)/Root/WheelButton(Clone)#2
                         wait 1");
                Assert.Equal(2, other.Calls().Count(c => PlanetRPC_ContentPayload.ParseValue(c.Item1).targetMethod == "PlanetCollab_RPC_OnOtherPlayerPinging"));

                // Tour, settings and an emote, each from its button.
                Lines($"click {Canvas}PlayView/PlayViewUI(Clone)/tourModeButton\nwait 2");
                Assert.Equal(("PlanetGameState_DesignTour", "TourModeView"), (State, Views));
                // Its first panel names the first design at once.
                var tour = UnityEngine.Object.FindObjectOfType<CyneRa.PlanetCollabScene.UI.PlanetCollab_TourModeViewDesignPanel>();
                Assert.Contains(Text(tour, "_designName"), new[] { "Tower", "Red rocket" });
                Lines($"click {Canvas}TourModeView/TourModeViewUI(Clone)/backButton\nwait 2\nclick {Canvas}PlayView/PlayViewUI(Clone)/settingsButton\nwait 2");
                Assert.Equal(("PlanetGameState_Setting", "SettingsView"), (State, Views));
                // The camera sensitivity slider (0 to 100): the camera takes a third of its share.
                Lines($"type {Canvas}SettingsView/SettingsViewUI(Clone)/generalTabContent/cameraSensitivitySlider 90\nwait 1");
                ((Custom.PriorityEventService.DataBlackboard)Player.SceneBuilder.Get(P.CameraFsm, "_localDataBlackBoard")).TryGetData(CyneRa.PlanetCollabScene.CameraSystem.CameraFSMConstants.CameraFSM_Sensitivity, out var sensitivity);
                Assert.InRange(((Vector2)sensitivity).x, 0.299f, 0.301f);
                // The language list: the planet's setting (English UK unless chosen, taken from the language manager's list) switches
                // to the language chosen.
                Assert.Equal("en-GB", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
                Lines($"pick {Canvas}SettingsView/SettingsViewUI(Clone)/generalTabContent/languageSelectorDropdown English (US)\nwait 1");
                Assert.Equal("en-US", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
                // The graphics selector names the level it steps to.
                var settings = GameObject.Find(Canvas + "SettingsView/SettingsViewUI(Clone)").transform;
                Lines($"click {Canvas}SettingsView/SettingsViewUI(Clone)/generalTabContent/graphicsSelector/leftNavButton\nwait 1");
                Assert.Equal(new[] { "Potato", "Low", "Medium", "High", "Ultra" }[PlayerPrefs.GetInt("PlanetCollab_PlayerPref_QualityLevel")], settings.Find("generalTabContent/graphicsSelector/displayText").GetComponent<TMPro.TMP_Text>().text);
                // Each tab shows its own content only; the "more" tab writes the version as it opens.
                Lines($"click {Canvas}SettingsView/SettingsViewUI(Clone)/moreTabButton\nwait 1");
                Assert.Equal("moreTabContent", string.Join(",", new[] { "general", "audio", "controls", "playerList", "more" }.Select(t => settings.Find(t + "TabContent")).Where(c => c.gameObject.activeSelf).Select(c => c.name)));
                Assert.Equal("Version 1.0.0", settings.Find("moreTabContent/versionText").GetComponent<TMPro.TMP_Text>().text);
                Lines($"click {Canvas}SettingsView/SettingsViewUI(Clone)/backButton\nwait 2\nclick {Canvas}PlayView/PlayViewUI(Clone)/emoteButton\nwait 1\nclick {Canvas}EmoteView/EmoteViewUI(Clone)/emoteContentUI/Emote2\nwait 1");
                Assert.Equal("EmoteView", Views);
                Assert.False(MobileControls("EmoteView"));
                // Its content and tabs alone: the emote tab is its default tab.
                Assert.Equal("emoteContentUI,EmoteTab,AnimationTab", string.Join(",", GameObject.Find(Canvas + "EmoteView/EmoteViewUI(Clone)").transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => c.name)));
                Assert.Single(other.Calls(), c => PlanetRPC_ContentPayload.ParseValue(c.Item1).targetMethod == "PlanetCollab_TryDisplayPlayerDialogEmote");
                Lines("key T\nwait 1");
                Assert.Equal("PlayView", Views);

                // Walking (a held key), then the camera's orbit (a right drag) and zoom (the wheel).
                var start = player.position;
                Lines("hold W 1\nwait 1.5");
                Assert.True(Vector3.Distance(start, player.position) > 3f, player.position.ToString());
                // The hero landed on the terrain (its chunks' colliders) and walked up its slope on it.
                Assert.True(Physics.Raycast(player.position + Vector3.up * 5f, Vector3.down, out var ground, 10f, LayerMask.GetMask("3DScene"))
                    && Math.Abs(ground.point.y - player.position.y) < 0.01f && player.position.y > start.y + 1f, start + " " + player.position);
                var camera = P.Camera.transform;
                var before = camera.position - player.position;
                Lines("mouse 900 500\ndown 1\nwait 0.1\nmouse 800 500\nwait 0.1\nup 1\nwait 1");
                var orbited = camera.position - player.position;
                Assert.True(Vector3.Angle(before, orbited) > 10f && Math.Abs(before.magnitude - orbited.magnitude) < 0.5f, before + " " + orbited);
                Lines("scroll -5\nwait 1");
                Assert.True((camera.position - player.position).magnitude > orbited.magnitude + 3f);

                // Leaving asks first; yes takes the user home.
                Lines($"click {Canvas}PlayView/PlayViewUI(Clone)/leavePlanetButton\nwait 1");
                Assert.Equal("Leave this planet?", Message("LeavePlanetPopup"));
                Lines("click PopupCanvas/PlanetCollab_LeavePlanetPopup/YesButton\nwait 6");
                Assert.False(PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name));
                Assert.True(Answered(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy));
                // The language chosen on the planet stays.
                Assert.Equal("en-US", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            }
            finally { Tests.LegacySocial.LegacyScenes.Stop(server); }
        }
    }
}
