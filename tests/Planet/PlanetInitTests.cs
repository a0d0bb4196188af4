using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.PlanetCollabScene;
using CyneRa.Utilities;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests.Planet
{
    public class PlanetInitTests
    {
        // A class code the planet server does not know (a typo in the portal's popup): the server refuses the planet's summary.
        [Fact]
        public void AWrongClassCodeStopsTheInitAtTheDataGateAndTheLoadingViewShowsItsCrossAndLeavesThePlanet()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            var scene = PlanetSceneFixture.Load();
            // As the portal popup's yes sets it.
            scene.Global.AddVariable("ME_TargetPlanetCode", "3_ME_CLAS1");
            SubModuleConfigs disposing = null;
            UnityAction<CustomEventData> onDisposing = data => disposing = data?.GenericData as SubModuleConfigs;
            ME_EventService.AddListener("ME_OnDisposingSubmodule", onDisposing);
            try
            {
                // As the module loader starts the planet once its scene is loaded.
                PlanetCollabEventService.TriggerEvent("PlanetCollab_OnInit", new CustomEventData("CustomData"));
                Assert.True(EngineLoop.RunUntil(() => disposing != null, 1800));

                // UI gate, then the summary request, which the server refuses: the data gate reports a failed pass and
                // nothing after it runs.
                Assert.Contains(server.Requests, r => r.Path == "/go/v1/planets/info" && r["code"] == "3_ME_CLAS1");
                Assert.True(scene.IndexOf("PlanetCollab_UIPass") >= 0);
                Assert.True(scene.IndexOf("PlanetCollab_UIPass") < scene.IndexOf("PlanetCollab_Request_GetPlanetSummaryInfo"));
                var pass = scene.Events.First(e => e.Name == "PlanetCollab_NetworkPass");
                Assert.Equal(false, pass.Data);
                Assert.True(scene.IndexOf("PlanetCollab_Request_GetPlanetSummaryInfo") < scene.IndexOf("PlanetCollab_NetworkPass"));
                Assert.False(scene.Saw("PlanetCollab_Request_GetPlanetAllowDesign"));
                Assert.False(scene.Saw("PlanetCollab_TryConnectToFishNetLobby"));
                Assert.False(scene.Saw("PlanetEnvironmentFSM_INIT"));

                // The loading view marks its network check with a red cross, and turns the failure into the exit state, which clears the planet's data and asks for the
                // module to be disposed.
                var loading = scene.Parts.LoadingView.GetComponentInChildren<CyneRa.PlanetCollabScene.UI.PlanetCollab_LoadingViewUI>(true);
                Assert.Equal(Color.red, PlanetSceneFixture.Get<UnityEngine.UI.Image>(loading, "_networkToggle").color);
                Assert.Equal("PlanetGameState_Exiting", scene.GameState);
                Assert.Equal("PlanetCollabModuleLoader", disposing.subModuleName);
                Assert.False(scene.Board.TryGetData("PlanetCollab_ME_UserId", out _));
            }
            finally
            {
                ME_EventService.RemoveListener("ME_OnDisposingSubmodule", onDisposing);
            }
        }
            [Fact]
        public void WithThePlanetServerAnsweringTheInitPassesItsGatesInOrderAndThePlayerEntersPlay()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            var scene = PlanetSceneFixture.LoadAndInit();
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetCollab_TriggerLoadingDoneCutscene"), 3600), string.Join(", ", scene.Events.Select(e => e.Name).Distinct()));

            // UI, the three data requests, lobby and room, environment, then the player: each gate after the one before.
            var gates = new[]
            {
                "PlanetCollab_UIPass", "PlanetCollab_Request_GetPlanetSummaryInfo", "PlanetCollab_Request_GetPlanetAllowDesign", "PlanetCollab_Request_GetPlanetDesigns",
                "PlanetCollab_TryConnectToFishNetLobby", "PlanetCollab_TryCreateOrJoinGameRoom", "PlanetCollab_NetworkPass", "PlanetEnvironmentFSM_INIT",
                "PlanetEnvironmentFSM_OnComplete", "PlanetCollab_EnvironmentPass", "PlanetCollab_TrySpawnLocalPlayer", "PlanetCollab_PlayerSpawnPass", "PlanetCollab_TriggerLoadingDoneCutscene"
            };
            var at = gates.Select(scene.IndexOf).ToList();
            Assert.DoesNotContain(-1, at);
            Assert.Equal(at.OrderBy(i => i), at);
            foreach (var pass in new[] { "PlanetCollab_UIPass", "PlanetCollab_NetworkPass", "PlanetCollab_EnvironmentPass", "PlanetCollab_PlayerSpawnPass" })
                Assert.All(scene.Events.Where(e => e.Name == pass), e => Assert.Equal(true, e.Data));
            Assert.Contains(server.Requests, r => r.Path == "/go/v1/planets/info" && r.Query == "?code=3_ME_CLASS1");

            // The lobby is the one the summary names; the room is the planet code's.
            var lobby = (CyneRa.FishNetModule.Common.ServerInfo)scene.Events.First(e => e.Name == "PlanetCollab_TryConnectToFishNetLobby").Data;
            Assert.Equal(("127.0.0.1", Tests.FishNet.FishNetWorld.LobbyPort), (lobby.serverAddress, lobby.serverPort));
            var room = (CreateOrJoinRoomRequest)scene.Events.First(e => e.Name == "PlanetCollab_TryCreateOrJoinGameRoom").Data;
            Assert.Equal("3_ME_CLASS1", room.roomName);

            // The loading view plays out, the tutorial shows, and the user's "continue", pressed while it is still showing, starts
            // play and marks the tutorial done for this user.
            scene.ContinueTutorial(whileShowing: true);
            Assert.Equal("PlanetGameState_Play", scene.GameState);
            Assert.True(scene.Board.TryGetData("PlanetCollab_ME_UserId", out var userId) && PlayerPrefs.HasKey("PlanetCollab_TutorialFirstPass" + userId));
            Assert.Equal(true, scene.Events.Last(e => e.Name == "PlanetCollab_OnPlanetInitComplete").Data);
            Assert.True(scene.Board.TryGetData("PlanetCollab_LocalPlayerController", out var player));
            Assert.NotNull(player);
        }
        // The end of loading restores the settings a visit before saved: a render scale of its own outlasts the graphics level's.
        [Fact]
        public void AtTheEndOfLoadingASavedRenderScaleIsKeptOverTheSavedGraphicsLevels()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            var scene = PlanetSceneFixture.LoadAndInit();
            PlayerPrefs.SetInt("PlanetCollab_PlayerPref_QualityLevel", 4);
            PlayerPrefs.SetInt("PlanetCollab_PlayerPref_RenderScalePercentage", 50);
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetCollab_TriggerLoadingDoneCutscene"), 3600));
            EngineLoop.Frame();
            Assert.True(scene.Board.TryGetData("PlanetCollab_DefaultScreenResolution", out var resolution));
            Assert.Equal((((int, int))resolution).Item1 / 2, scene.Parts.DownScale.width);
            Assert.Equal(50, PlayerPrefs.GetInt("PlanetCollab_PlayerPref_RenderScalePercentage"));
        }

        // A planet's settings with fractional values (its reset position, where the player is spawned, and its gravity) read the
        // same on a device whose culture writes a comma for the decimal point.
        [Fact]
        public void APlanetsFractionalSettingsReadTheSameUnderACommaDecimalCulture()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            PlanetSceneFixture.Planet(server).settings["PlayerControl_ResetPosition"] = "1.5_10.25_-2";
            PlanetSceneFixture.Planet(server).settings["PlayerControl_Gravity_y"] = "-9.5";
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var scene = PlanetSceneFixture.LoadAndInit();
                Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetCollab_TrySpawnLocalPlayer"), 3600), PlanetSceneFixture.Errors());
                Assert.Equal(new Vector3(1.5f, 10.25f, -2f), ((CyneRa.PlanetCollabScene.PlanetPlayerControlSystem.PlanetCollabPlayerSpawnRequest)scene.Events.First(e => e.Name == "PlanetCollab_TrySpawnLocalPlayer").Data).position);
                Assert.True(scene.Board.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out var settings));
                Assert.Equal(-9.5f, ((CyneRa.Common.DataModels.PlanetCollabConfigSettings)settings).PlayerControl_Gravity_y);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

            [Fact]
        public void WithNoLobbyInThePlanetSummaryTheInitJoinsTheFishNetModulesDefaultLobby()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            PlanetSceneFixture.Planet(server).lobbyAddress = null;
            var scene = PlanetSceneFixture.LoadAndInit();
            Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetCollab_NetworkPass"), 1800));

            // "Connecting to Default Lobby": no server info goes out, and the client's own default (this machine) is used.
            Assert.Null(scene.Events.First(e => e.Name == "PlanetCollab_TryConnectToFishNetLobby").Data);
            Assert.Equal(true, scene.Events.First(e => e.Name == "PlanetCollab_NetworkPass").Data);
            Assert.True(scene.Saw("FN_ClientEvent_OnGameRoomJoined"));
        }
    }
}
