using CyneRa.Legacy;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>J55: on the home world a click on the ground walks the hero there; a click on a door walks it to the entrance and in.</summary>
    public class HomeHubTests
    {
        /// <summary>The home world shown, as the home screen shows it; the editor is closed.</summary>
        static IsoWorld ShowHomeWorld()
        {
            EditorScenes.Open();
            ReferenceManagerSplash.Instance.editorShapesCamera.enabled = false;
            var world = IsoWorld.Instance;
            Assert.NotNull(world);
            world.ToggleVisibility(true);
            world.visible = true;
            EngineLoop.RunFor(1f);
            return world;
        }

        /// <summary>A click (press and release) where the iso camera sees the given point of the ground.</summary>
        static void ClickAt(IsoWorld world, Vector3 ground)
        {
            var screen = world.isoWorldCamera.WorldToScreenPoint(ground);
            Input.SetMousePosition(screen);
            Input.SetMouseButton(0, true);
            EngineLoop.Frame();
            Input.SetMouseButton(0, false);
            EngineLoop.Frame();
        }

        [Fact]
        public void AClickOnTheGroundWalksTheHeroThere()
        {
            var world = ShowHomeWorld();
            var hero = world.hero.transform;
            var target = new Vector3(40f, 0.5f, -30f);

            ClickAt(world, target);
            Assert.True(world.clickMarker.activeSelf, EditorScenes.Report());
            Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(hero.position, target) < 1f, 600), hero.position + "\n" + EditorScenes.Report());
        }

        [Fact]
        public void AClickOnADoorWalksTheHeroInThroughIt()
        {
            var world = ShowHomeWorld();
            var door = GameObject.Find("Door_academy").GetComponent<DoorEnterTrigger>();

            ClickAt(world, door.transform.position + Vector3.up * 5f);
            Assert.Same(door.entranceTransform, world.doorToEnter);
            Assert.Equal(door.entranceTransform.position, world.hero.GetComponent<UnityEngine.AI.NavMeshAgent>().destination);
            EngineLoop.RunFor(2.5f);

            Assert.Equal(DoorType.academy, world.approachingLocation);
            Assert.Null(world.doorToEnter);
            // The screen fades to black, the training lab's challenges open behind it, and the screen fades back in.
            Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.currentLocation != ChallengeManager.ChallengeLocation.navigationMap, 120), EditorScenes.Report());
            Assert.Equal(DoorType.academy, world.heroLocation);
            Assert.True(EngineLoop.RunUntil(() => !CameraFader.Instance.fadeSprite.gameObject.activeSelf, 120), EditorScenes.Report());
        }
    }
}
