using Sketch.Core;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J28: the module's cameras move by the mouse (orbit, pan, the sketch's top-down view) and by the view cube.</summary>
    public class CameraTests
    {
        /// <summary>A drag of a mouse button (1 right, 2 middle) between two screen points, with the Player's lines.</summary>
        static void Drag(int button, Vector2 from, Vector2 to)
        {
            SketchHarness.Line("mouse " + from.x + " " + from.y);
            SketchHarness.Line("down " + button);
            for (int k = 1; k <= 20; k++)
            {
                var at = Vector2.Lerp(from, to, k / 20f);
                SketchHarness.Line("mouse " + at.x + " " + at.y);
            }
            SketchHarness.Line("up " + button);
        }

        [Fact]
        public void ARightDragOrbitsTheCameraAMiddleDragPansItAndInTheSketchARightDragPansTheTopDownView()
        {
            SketchHarness.OpenNewSketch();
            var stereo = SketchCameraManager.Instance.StereoCamera.transform;
            float distance = stereo.position.magnitude;
            Drag(1, new Vector2(900, 500), new Vector2(1000, 500));
            // The camera turns about the target at the origin, at the same distance.
            Assert.NotEqual(0f, stereo.eulerAngles.y, 1);
            Assert.Equal(distance, stereo.position.magnitude, 2);

            // Dragging down moves the camera up (the drawing follows the pointer), 0.01 a pixel.
            var before = stereo.position;
            Drag(2, new Vector2(900, 500), new Vector2(900, 300));
            Assert.Equal(2f, Vector3.Dot(stereo.position - before, stereo.up), 1);

            SketchHarness.BeginSketchOnGroundPlane();
            var sketch = SketchCameraManager.Instance.SketchCamera.transform;
            before = sketch.position;
            Drag(1, new Vector2(900, 500), new Vector2(1100, 500));
            Assert.True(sketch.position.x < before.x - 1f, "the top-down camera stayed at " + sketch.position);
        }

        [Fact]
        public void AClickOnTheViewCubesTopFaceTurnsTheCameraToLookDown()
        {
            SketchHarness.OpenNewSketch();
            // The cube's camera follows the 3D camera's once the orbit state runs; the click waits until it is drawn there.
            EngineLoop.RunFor(0.1f);
            var cube = SketchCameraManager.Instance.ViewCubeManager;
            var top = SketchHarness.Field<Camera>(cube, "_viewCubeVisualCamera").WorldToScreenPoint(SketchHarness.Field<Transform>(cube, "_viewCubeVisualRoot").position + new Vector3(0f, 0.5f, 0f));
            SketchHarness.Line("mouse " + top.x + " " + top.y);
            SketchHarness.Line("down");
            SketchHarness.Line("up");
            EngineLoop.RunFor(1f);
            Assert.True(Vector3.Dot(SketchCameraManager.Instance.StereoCamera.transform.forward, Vector3.down) > 0.99f, SketchHarness.Dump());
        }
    }
}
