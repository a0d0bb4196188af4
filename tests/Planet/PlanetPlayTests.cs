using System.Collections.Generic;
using System.Linq;
using CyneRa.Common.DataModels;
using CyneRa.PlanetCollabScene;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using UnityEngine;
using Xunit;

namespace Tests.Planet
{
    public class PlanetPlayTests
    {
        /// <summary>A mouse click (press, then release on the next frame) at the screen point where the camera sees the world point.</summary>
        internal static Vector3 Tap(Camera camera, Vector3 world)
        {
            var point = camera.WorldToScreenPoint(world);
            point.z = 0f;
            Input.SetMousePosition(point);
            Input.SetMouseButton(0, true);
            EngineLoop.Frame();
            Input.SetMouseButton(0, false);
            EngineLoop.Frame();
            return point;
        }

        /// <summary>The planet in play (server answers, lobby and room, environment, local player, tutorial passed).</summary>
        static PlanetSceneFixture EnterPlay()
        {
            var scene = PlanetSceneFixture.LoadAndInit();
            scene.ContinueTutorial();
            Assert.Equal("PlanetGameState_Play", scene.GameState);
            // The scene camera renders at the down-scaled texture's size: taps need no rescaling.
            Screen.SetResolution(scene.Parts.DownScale.width, scene.Parts.DownScale.height, false);
            EngineLoop.RunFor(3f);
            return scene;
        }

        [Fact]
        public void InPlayATapOnADesignSelectsItAndATapOnTheGroundPutsTheBuildMarkAndWheelThere()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            var scene = EnterPlay();
            try { TapDesignThenGround(scene); }
            finally { Screen.SetResolution(1920, 1080, true); }
        }

        // J71: in play, the movement keys walk the local player the way the camera looks, over the ground; its animator
        // (and its network copy's) gets the forward speed; letting go stops it.
        [Fact]
        public void InPlayTheMovementKeysWalkThePlayerWhereTheCameraLooksAndAnimateIt()
        {
            using var server = PlanetSceneFixture.PlanetServer();
            var scene = EnterPlay();
            try
            {
                scene.Board.TryGetData("PlanetCollab_LocalPlayerController", out var controllerData);
                var controller = (PlanetPlayerController)controllerData;
                var start = controller.transform.position;
                var look = Vector3.ProjectOnPlane(scene.Parts.Camera.transform.forward, Vector3.up).normalized;

                Input.SetAxis("Vertical", 1f);
                EngineLoop.RunFor(1f);
                var walked = Vector3.ProjectOnPlane(controller.transform.position - start, Vector3.up);
                Assert.True(walked.magnitude > 1f, walked.ToString());
                Assert.True(Vector3.Angle(look, walked) < 10f, Vector3.Angle(look, walked).ToString());
                // (The engine stand-in's animator keeps the floats set; nothing in the app reads them back.)
                int forward = Animator.StringToHash("Forward");
                Assert.True(PlanetSceneFixture.Get<Dictionary<int, float>>(controller.GetAnimator(), "m_Floats")[forward] > 0.5f);
                var networkAnimator = controller.LocalClientNetworkObject.GetComponent<CyneRa.FishNetModule.Common.FN_ClientNetworkAnimator>().TargetAnimator;
                Assert.True(PlanetSceneFixture.Get<Dictionary<int, float>>(networkAnimator, "m_Floats")[forward] > 0.5f);

                Input.SetAxis("Vertical", 0f);
                EngineLoop.RunFor(0.5f);
                var stopped = controller.transform.position;
                EngineLoop.RunFor(0.5f);
                Assert.True(Vector3.Distance(stopped, controller.transform.position) < 0.01f);
            }
            finally
            {
                Input.SetAxis("Vertical", 0f);
                Screen.SetResolution(1920, 1080, true);
            }
        }

        static void TapDesignThenGround(PlanetSceneFixture scene)
        {
            var camera = scene.Parts.Camera;
            scene.Board.TryGetData("PlanetCollab_LocalPlayerController", out var controller);
            var player = ((PlanetPlayerController)controller).transform;

            // A design of the planet's list, spawned by the design manager, with the collider its display gives it.
            var info = new PlanetDesignInfo { planetDesignUID = "pd-1", planetDesignId = "1", designId = "design-1", rotation = Quaternion.identity, scale = Vector3.one };
            scene.Board.TryGetData("PlanetCollab_CurrentPlanetDesigns", out var designs);
            ((Dictionary<string, PlanetDesignInfo>)designs)[info.planetDesignUID] = info;
            var at = player.position + Vector3.up * 3f + camera.transform.right * 2f;
            scene.External.NotifyEvent("PlanetCollab_TrySpawnPlanetDesignObject", new PlanetDesignDisplayRequest
            {
                initState = "PlanetDesignObject_Init", requestId = "pd-1", planetDesignId = "1", designInfoId = "design-1",
                targetWorldPos = at, targetWorldRot = Quaternion.identity, targetScale = Vector3.one
            });
            var design = Object.FindObjectsOfType<PlanetDesignObject>().Single();
            var shape = new GameObject("DesignShape");
            shape.transform.SetParent(design.transform, false);
            shape.AddComponent<BoxCollider>();
            EngineLoop.Frame();

            Tap(camera, at);
            var toggled = scene.Events.Where(e => e.Name == "PlanetCollab_OnToggleObject").Select(e => ((RaycastHit, Transform))e.Data).Single();
            Assert.Same(design.transform, toggled.Item2);
            Assert.Same(design, scene.Events.Single(e => e.Name == "PlanetCollab_OnPlanetDesignObjectSelected").Data);
            // J72: the highlight manager marks the tapped design selected and highlighted.
            EngineLoop.Frame();
            var highlight = design.GetComponent<HighlightPlus.HighlightEffect>();
            Assert.True(highlight != null && highlight.isSelected && highlight.highlighted);
            Assert.False(scene.Saw("PlanetCollab_AudioEvent_ContextWheelShow"));
            // The selection opens the design's inspection, whose back button returns to play.
            Assert.Equal("PlanetGameState_DesignInspect", scene.GameState);
            Player.Commands.Click("PlanetCollabCanvas/DesignInspectionView/DesignInspectionViewUI(Clone)/backButton");
            EngineLoop.Frames(2);
            Assert.Equal("PlanetGameState_Play", scene.GameState);

            // The ground beside the player: a build mark stands where the tap's ray meets the terrain.
            Physics.Raycast(player.position - camera.transform.right * 3f + Vector3.up * 20f, Vector3.down, out var ground, 100f);
            var screen = Tap(camera, ground.point);
            Assert.True(Physics.Raycast(camera.ScreenPointToRay(screen), out var expected, 25f));
            Assert.StartsWith("Chunk: ", expected.collider.name);
            var mark = (Transform)scene.Events.Single(e => e.Name == "PlanetCollab_AudioEvent_ContextWheelShow").Data;
            Assert.True(Vector3.Distance(expected.point, mark.position) < 0.01f);
            // The wheel that opens there names its actions.
            Assert.Equal(new[] { "Build", "Ping" }, Object.FindObjectsOfType<CyneRa.PlanetCollabScene.UI.ContextWheel.PlanetContextWheelButtonBase>()
                .Where(b => b.gameObject.activeInHierarchy).Select(b => b.textMesh.text).OrderBy(t => t));
            Assert.True(scene.Board.TryGetData("PlanetCollab_AddLastMousePosition", out var last));
            Assert.Equal(mark.position, (Vector3)last);
            Assert.Single(scene.Events, e => e.Name == "PlanetCollab_OnToggleObject");
        }
    }
}
