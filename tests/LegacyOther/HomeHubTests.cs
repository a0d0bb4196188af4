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
            // The gesture detector that turns the mouse into the clicks the input manager handles. (The scenes built so
            // far put it only in the advance module's scene; a second one in the home scene upsets that module's drags.)
            if (Object.FindObjectOfType<IT_Gesture>() == null) new GameObject("Gesture").AddComponent<IT_Gesture>();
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
            var door = GameObject.Find("Door_gallery").GetComponent<DoorEnterTrigger>();

            ClickAt(world, door.transform.position + Vector3.up * 5f);
            Assert.Same(door.entranceTransform, world.doorToEnter);
            Assert.Equal(door.entranceTransform.position, world.hero.GetComponent<UnityEngine.AI.NavMeshAgent>().destination);
            EngineLoop.RunFor(2.5f);

            Assert.Equal(DoorType.gallery, world.approachingLocation);
            Assert.Null(world.doorToEnter);
            Assert.True(Vector3.Distance(world.hero.transform.position, door.entranceTransform.position) < 1f, world.hero.transform.position + "\n" + EditorScenes.Report());
        }
    }
}
