using System;
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.Planet
{
    public class PlanetDesignTests
    {
        // J70: the planet's list gives a design; its object loads it through the design display machine (preload by the
        // gateway's PreviewDesign, the shapes built on the canvas, mesh combine, standalone LOD) and displays it.
        [Fact]
        public void APlanetDesignLoadsThroughItsDisplayMachineAndStandsDisplayedWhereThePlanetPutsIt()
        {
            // The stand-in's planet holds alan's "Tower" (D-1, one cube) at (3, 2, 4), on the ground.
            using var server = PlanetSceneFixture.PlanetServer(keepDesigns: true);
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            // Its environment is the server's own, as in the Player (a second visit checks the kept config against the server's list).
            PlanetSceneFixture.Planet(server).environment = "ClassPlanet";
            Player.PlanetCollabScene.EnvironmentStorageUrl = Player.PlanetCollabScene.EnvironmentListUrl = null;
            PlanetSceneFixture.SignIn();
            // Its cube's mesh is in the shape store, as a shape pack gives it: here a large one (10,800 triangles).
            Tests.LegacyEditor.EditorScenes.Cube("b62bcad7-6f4b-4a87-a035-620fb84134bf", 30);

            ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new SubModuleConfigs("PlanetCollabModuleLoader", null)));
            // (Frames of a tenth of a second: the planet's start waits on its views' fades and its servers, not on frame counts.)
            Assert.True(EngineLoop.RunUntil(() => PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name), 300, 0.1f), PlanetSceneFixture.Errors());
            // The design object the planet's list spawns reports on the planet's notifier once it is displayed.
            string displayed = null;
            Player.PlanetCollabScene.Last.External.OnEventNotified += (name, data) => { if (name == "Event_OnPlanetObjectDisplayed") displayed = data as string; };
            // (Its mesh is reduced and its levels made off the main thread, in real time.)
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(5); return displayed != null; }, 3000, 0.1f), PlanetSceneFixture.Errors());
            Assert.Equal("pd-1", displayed);
            var placed = UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Single();
            Assert.IsType<PlanetDesignObject_Display>(placed.CurrentState);

            // The design stands where the planet's list puts it, built from its shapes, with a collider a tap can hit.
            Assert.Equal("D-1", placed.DesignInfo.globalUID);
            var runtime = placed.GetComponentInChildren<DesignDisplayLOD_Runtime>();
            Assert.NotNull(runtime);
            var filter = runtime.GetComponentInChildren<MeshFilter>();
            Assert.True(filter.sharedMesh != null && filter.sharedMesh.vertexCount >= 8);
            Assert.NotNull(runtime.GetComponentInChildren<Collider>());
            Assert.True(Vector3.Distance(new Vector3(3f, 2f, 4f), runtime.transform.position) < 1f, runtime.transform.position.ToString());
            Assert.Contains(server.Calls("PreviewDesign"), r => r["DesignUID"] == "D-1");
            // J34, J73: on this device's memory (8 GB, above the low-memory tiers) the large design is simplified to its three
            // levels, each with fewer triangles than the one before, kept on disk for the next visit.
            Func<int, string> level = at => CyneRa.PlanetCollabScene.DataCaching.PlanetCollabDataCachingHelper.GetMergedMeshLODPath("D-1", at);
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(5); return System.IO.File.Exists(level(2)); }, 1000, 0.1f));
            var sizes = Enumerable.Range(0, 3).Select(at => new System.IO.FileInfo(level(at)).Length).ToArray();
            Assert.True(sizes[0] > sizes[1] && sizes[1] > sizes[2], string.Join(", ", sizes));

            // The next visit (the user leaves as the leave popup's yes does, and enters again) displays it from that cache:
            // the kept mesh is not made anew.
            string cached = level(0);
            var written = System.IO.File.GetLastWriteTimeUtc(cached);
            Player.PlanetCollabScene.Last.External.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData { CustomStringData = "PlanetGameState_Exiting" });
            // (Its loader clears the planet's code and its loading flag once the scene is gone.)
            var global = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");
            Assert.True(EngineLoop.RunUntil(() => !PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name) && !global.GetVariableValue<bool>("ME_PlanetModuleLoadingStatus"), 300, 0.1f), PlanetSceneFixture.Errors());
            PlanetSceneFixture.SignIn();
            displayed = null;
            PlanetSceneFixture.EnterFromHome().External.OnEventNotified += (name, data) => { if (name == "Event_OnPlanetObjectDisplayed") displayed = data as string; };
            Assert.True(EngineLoop.RunUntil(() => displayed != null, 300, 0.1f), PlanetSceneFixture.Errors());
            Assert.Equal(written, System.IO.File.GetLastWriteTimeUtc(cached));
            Assert.NotNull(UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Single().GetComponentInChildren<DesignDisplayLOD_Runtime>().GetComponentInChildren<MeshFilter>().sharedMesh);
        }

        // J70: another player's design change (its planet's call to the room) makes this planet pull the planet's design
        // list again: a design no longer listed is removed from the scene, a new one is loaded and displayed where listed.
        [Fact]
        public void AnotherPlayersDesignChangeSyncsTheListRemovingTheGoneDesignAndAddingTheNewOne()
        {
            using var server = PlanetSceneFixture.PlanetServer(keepDesigns: true);
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            Tests.LegacyEditor.EditorScenes.Cube();
            ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new SubModuleConfigs("PlanetCollabModuleLoader", null)));
            Assert.True(EngineLoop.RunUntil(() => PlanetSceneFixture.Loaded(Player.PlanetCollabScene.Name), 300, 0.1f), PlanetSceneFixture.Errors());
            var displayed = new List<string>();
            var removed = new List<object>();
            CyneRa.PlanetCollabScene.PlanetDesignDisplayRequest added = null;
            Player.PlanetCollabScene.Last.External.OnEventNotified += (name, data) =>
            {
                if (name == "Event_OnPlanetObjectDisplayed") displayed.Add(data as string);
                if (name == "PlanetCollab_TryRemovePlanetDesignSceneObject") removed.Add(data);
                if (name == "PlanetCollab_TrySpawnPlanetDesignObject" && data is CyneRa.PlanetCollabScene.PlanetDesignDisplayRequest request && request.requestId == "pd-2") added = request;
            };
            Assert.True(EngineLoop.RunUntil(() => displayed.Contains("pd-1"), 300, 0.1f), PlanetSceneFixture.Errors());
            var first = UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Single();

            // Another player moved the design elsewhere (the planet's list now holds another placement instead) and their
            // planet tells the room so (its call, as the FishNet handler hands a planet call on: see PlanetRoomTests for the
            // network leg).
            lock (server.Store)
            {
                var planet = PlanetSceneFixture.Planet(server);
                planet.designs.Clear();
                planet.designs.Add(new AppServer.PlanetDesign { id = 2, uid = "pd-2", design = "D-1", user = 502, transform = "-6,10,2_0,0,0,1_1,1,1", created = "2024-03-05 10:00:00", updated = "2024-03-05 10:00:00" });
            }
            Player.PlanetCollabScene.Last.External.NotifyEvent("PlanetCollab_RPC_OnPlayerUpdateDesign", ("", CyneRa.FishNetModule.Common.RPCTargetType.All_ExcludeSender, (global::FishNet.Connection.NetworkConnection)null));
            Assert.True(EngineLoop.RunUntil(() => added != null, 600, 0.1f), PlanetSceneFixture.Errors());

            // The new design is loaded where the list puts it; the gone one shrinks away, then its object is disposed.
            Assert.Equal(("D-1", new Vector3(-6f, 10f, 2f)), (added.designInfoId, added.targetWorldPos));
            Assert.Equal(new object[] { "pd-1" }, removed);
            // J72: as it shrinks away, the disposing particle effect plays where it stood; it goes with the design.
            GameObject burst = null;
            Assert.True(EngineLoop.RunUntil(() => (burst = UnityEngine.Object.FindObjectsOfType<CyneRa.PlanetCollabScene.PlanetParticleSystem.PlanetParticleUnit>()
                .Select(p => p.gameObject).FirstOrDefault(p => p.name == "Particle_DisposingDesign(Clone)")) != null, 300, 0.1f));
            Assert.True(Vector3.Distance(new Vector3(3f, 2f, 4f), burst.transform.position) < 1f, burst.transform.position.ToString());
            Assert.True(EngineLoop.RunUntil(() => first == null && burst == null, 300, 0.1f));
            Assert.Equal("pd-2", UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Single().PlanetDesignInfo.planetDesignUID);
        }

        // J70: a flat design (its shape without depth on one axis) in the edit state's scale mode keeps a scale on every axis:
        // its flat axis is scaled as its others are.
        [Fact]
        public void AFlatDesignInTheScaleModeKeepsItsScaleOnEveryAxis()
        {
            using var server = PlanetSceneFixture.PlanetServer(keepDesigns: true);
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            // alan's tower's cube, flattened to a square.
            var square = Tests.LegacyEditor.EditorScenes.Cube("b62bcad7-6f4b-4a87-a035-620fb84134bf");
            square.vertices = square.vertices.Select(v => new Vector3(v.x, v.y, 0f)).ToArray();
            square.GenerateSplitMesh();
            var scene = PlanetSceneFixture.EnterFromHome();
            scene.ContinueTutorial(0.1f);
            PlanetDesignObject placed = null;
            Assert.True(EngineLoop.RunUntil(() => (placed = UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().SingleOrDefault()) != null && placed.CurrentState is PlanetDesignObject_Display, 600, 0.1f), PlanetSceneFixture.Errors());
            var flat = placed.GetComponentInChildren<MeshFilter>().sharedMesh.bounds.size;
            Assert.Contains(0f, new[] { flat.x, flat.y, flat.z });

            // As the inspection's edit button and the edit view's scale button send them.
            scene.External.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData { CustomStringData = "PlanetGameState_ModifyDesign", GenericData = placed.gameObject });
            EngineLoop.RunFor(1f, 0.1f);
            Assert.Equal("PlanetGameState_ModifyDesign", scene.GameState);
            scene.External.NotifyEvent("PlanetCollab_Planet_ModifyDesignSwapTool", 0);
            EngineLoop.RunFor(1f, 0.1f);
            var scale = placed.transform.localScale;
            Assert.True(scale.x > 0f && scale.x == scale.y && scale.y == scale.z, scale.ToString());
        }

        // J70: a placement the planet's list holds with fractional values (as another player's device stored it) reads back
        // the same on a device whose culture writes a comma for the decimal point.
        [Fact]
        public void AListedFractionalPlacementReadsBackTheSameUnderACommaDecimalCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(CyneRa.PlanetCollabScene.PlanetCollabSocialReplyHelper.TryParseTransform("1.5,2,-0.25_0,0,0,1_0.5,0.5,0.5", out var position, out _, out var scale));
                Assert.Equal((new Vector3(1.5f, 2f, -0.25f), new Vector3(0.5f, 0.5f, 0.5f)), (position, scale));
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        // J70: a turned placement written as the planet's server is sent it (Rails_QueryHandler.AddOrUpdatePlanetDesign) on a
        // device whose culture writes a comma for the decimal point reads back with its rotation.
        [Fact]
        public void ATurnedPlacementWrittenUnderACommaDecimalCultureReadsBack()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var turn = Quaternion.Euler(0f, 90f, 0f);
                var written = $"{new Vector3(1.5f, 0f, 2f).ToSerializeVec3().ToValueString()}_{(SerializableQuaternion)turn}_{Vector3.one.ToSerializeVec3().ToValueString()}";
                Assert.True(CyneRa.PlanetCollabScene.PlanetCollabSocialReplyHelper.TryParseTransform(written, out _, out var rotation, out _));
                Assert.Equal(turn, rotation);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        // J68/J70: in play, a tap on the ground, the wheel's build action and a design picked in the gallery place that
        // design where the tap hit: its object checks the design's complexity, asks the planet's server to add it, and
        // once confirmed tells the room and shows it.
        [Fact]
        public void ADesignPickedAfterTheBuildActionIsPlacedWhereTheGroundWasTappedAndAddedOnTheServer()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            Tests.LegacyEditor.EditorScenes.Cube();
            var scene = PlanetSceneFixture.EnterFromHome();
            // (Frames of a tenth of a second: the planet's start waits on its views' fades and its servers.)
            scene.ContinueTutorial(0.1f);
            Assert.Equal("PlanetGameState_Play", scene.GameState);
            Screen.SetResolution(scene.Parts.DownScale.width, scene.Parts.DownScale.height, false);
            try
            {
                EngineLoop.RunFor(1f, 0.1f);
                scene.Board.TryGetData("PlanetCollab_LocalPlayerController", out var controller);
                var player = ((CyneRa.PlanetCollabScene.PlanetPlayerControlSystem.PlanetPlayerController)controller).transform;
                Physics.Raycast(player.position - scene.Parts.Camera.transform.right * 3f + Vector3.up * 20f, Vector3.down, out var ground, 100f);
                PlanetPlayTests.Tap(scene.Parts.Camera, ground.point);
                Assert.True(scene.Board.TryGetData("PlanetCollab_AddLastMousePosition", out var mark));

                // As the context wheel's build action and the gallery's design button send them.
                scene.External.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData { CustomStringData = "PlanetGameState_AddDesign" });
                EngineLoop.Frame();
                Assert.Equal("PlanetGameState_AddDesign", scene.GameState);
                // ada's own "Red rocket" (D-2).
                scene.External.NotifyEvent("PlanetCollab_OnAddDesignInfoData", new CustomEventData { CustomStringData = "D-2" });
                EngineLoop.Frame();
                Assert.Equal("PlanetGameState_Play", scene.GameState);

                Assert.True(EngineLoop.RunUntil(() => scene.Saw("PlanetCollab_UserAction_OnServerAddDesignComplete"), 600, 0.1f), PlanetSceneFixture.Errors());
                var (requestId, added) = ((string, bool))scene.Events.Single(e => e.Name == "PlanetCollab_UserAction_OnServerAddDesignComplete").Data;
                Assert.True(added);
                var placed = UnityEngine.Object.FindObjectsOfType<PlanetDesignObject>().Single();
                // The server keeps the placement under the id it gives it.
                var kept = PlanetSceneFixture.Planet(server).designs.Single();
                Assert.Equal((requestId, "D-2", 501), (kept.uid, kept.design, kept.user));
                Assert.Equal((requestId, "D-2", kept.id.ToString()), (placed.PlanetDesignInfo.planetDesignUID, placed.PlanetDesignInfo.designId, placed.PlanetDesignInfo.planetDesignId));
                var post = server.Requests.Single(r => r.Path == "/go/v1/planet_designs/update").Form;
                Assert.Equal(("D-2", requestId, ""), (post["design_uid"], post["planet_design_uid"], post["planet_design_id"]));
                var at = ((Vector3)mark).ToSerializeVec3().ToValueString();
                Assert.StartsWith(at + "_", post["transform"]);
                var call = ((string, CyneRa.FishNetModule.Common.RPCTargetType))scene.Events.Last(e => e.Name == "PlanetCollab_UserAction_SendCustomRPC").Data;
                Assert.Equal(("PlanetCollab_RPC_OnPlayerUpdateDesign", CyneRa.FishNetModule.Common.RPCTargetType.All_IncludeSender),
                    (CyneRa.PlanetCollabScene.PlanetRPC_ContentPayload.ParseValue(call.Item1).targetMethod, call.Item2));
            }
            finally { Screen.SetResolution(1920, 1080, true); }
        }

        // J72: on a planet whose complexity threshold (its settings') a design passes, the design picked is not placed: the notice
        // names it and gives its scores, and its close button closes it.
        [Fact]
        public void ADesignOverThePlanetsComplexityThresholdShowsTheNoticeWithItsTitleAndScores()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            PlanetSceneFixture.Planet(server).settings["DesignSetting_MaxComplexityThreshold"] = "10";
            PlanetSceneFixture.BootToHome(() => Tests.FishNet.FishNetWorld.Start());
            PlanetSceneFixture.Environment();
            PlanetSceneFixture.SignIn();
            Tests.LegacyEditor.EditorScenes.Cube();
            var scene = PlanetSceneFixture.EnterFromHome();
            scene.ContinueTutorial(0.1f);
            Screen.SetResolution(scene.Parts.DownScale.width, scene.Parts.DownScale.height, false);
            try
            {
                EngineLoop.RunFor(1f, 0.1f);
                Physics.Raycast(scene.Parts.Camera.transform.position + scene.Parts.Camera.transform.forward * 10f + Vector3.up * 20f, Vector3.down, out var ground, 100f);
                Action place = () =>
                {
                    PlanetPlayTests.Tap(scene.Parts.Camera, ground.point);
                    scene.External.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData { CustomStringData = "PlanetGameState_AddDesign" });
                    EngineLoop.Frame();
                    scene.External.NotifyEvent("PlanetCollab_OnAddDesignInfoData", new CustomEventData { CustomStringData = "D-2" });
                };
                place();
                Func<Doozy.Engine.UI.UIPopup> notice = () => Doozy.Engine.UI.UIPopup.VisiblePopups.SingleOrDefault(p => p.PopupName == "PlanetCollab_DesignComplexityPopup");
                Assert.True(EngineLoop.RunUntil(() => notice() != null, 600, 0.1f), PlanetSceneFixture.Errors());
                var panel = notice().transform.Find("thresholdOnlyPanel");
                // (Its only button is its close: the yes and no are the confirm page's.)
                Assert.Equal(new[] { "CloseButton" }, notice().GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name));
                Assert.Equal("Red rocket is too complex to place on this planet.", panel.Find("contentTexts").GetComponent<TMPro.TMP_Text>().text);
                Assert.StartsWith("Complexity: shapes ", panel.Find("scoreTexts").GetComponent<TMPro.TMP_Text>().text);
                Player.Commands.Run("click PopupCanvas/PlanetCollab_DesignComplexityPopup/thresholdOnlyPanel/CloseButton");
                EngineLoop.RunFor(1f, 0.1f);
                Assert.Null(notice());
                Assert.Empty(PlanetSceneFixture.Planet(server).designs);
                // A planet that asks instead shows its confirm page, whose yes places the design; one that only warns shows its notice
                // page, which closes itself, and places it.
                scene.Board.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out var settings);
                foreach (var (strategy, page, text) in new[] { (CyneRa.Common.DataModels.PlanetDesignComplexityStrategy.NeedUserConfirm, "userConfirmPanel", " Place it anyway?"), (CyneRa.Common.DataModels.PlanetDesignComplexityStrategy.ShowWarningOnly, "notifactionPanel", "") })
                {
                    ((CyneRa.Common.DataModels.PlanetCollabConfigSettings)settings).DesignSetting_ComplexityStrategy = strategy;
                    place();
                    Assert.True(EngineLoop.RunUntil(() => notice() != null, 600, 0.1f), PlanetSceneFixture.Errors());
                    Assert.Equal("Red rocket is very complex and may slow this planet down." + text, notice().transform.Find(page + "/contentTexts").GetComponent<TMPro.TMP_Text>().text);
                    Assert.StartsWith("Complexity: shapes ", notice().transform.Find(page + "/scoreTexts").GetComponent<TMPro.TMP_Text>().text);
                    if (text != "")
                    {
                        // (The confirm page's buttons are its yes and no alone.)
                        Assert.Equal(new[] { "userConfirmYesBtn", "userConfirmNoBtn" }, notice().GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name));
                        Player.Commands.Run("click PopupCanvas/PlanetCollab_DesignComplexityPopup/userConfirmPanel/userConfirmYesBtn");
                    }
                    Assert.True(EngineLoop.RunUntil(() => notice() == null, 100, 0.1f));
                }
                Assert.True(EngineLoop.RunUntil(() => PlanetSceneFixture.Planet(server).designs.Count == 2, 300, 0.1f));
            }
            finally { Screen.SetResolution(1920, 1080, true); }
        }
    }
}