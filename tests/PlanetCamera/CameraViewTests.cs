/*
 * Checks the orbit-follow and top-down camera views of PlanetCameraScene against simulated mouse,
 * wheel, trackpad, keyboard and touch input. Each test loads a fresh scene, switches to a view and
 * waits for it, feeds input, and reads the camera pose back. Around(pivot) gives the camera's yaw,
 * pitch and distance about a point. Orbit checks measure about a point one unit above the target,
 * top-down checks about the target itself. Expected values are bracketed with small tolerances.
 */
using CyneRa.Common.InputSystem;
using UnityEngine;
using Xunit;
using ChooseType = CyneRa.PlanetCollabScene.CameraSystem.CameraFSMSetting.CameraChooseType;

namespace Tests.PlanetCamera
{
    /// <summary>J13 and J14: the orbit-follow and top-down views driven by mouse, wheel, trackpad and touch.</summary>
    public class CameraViewTests
    {
        static readonly Vector3 Target = PlanetCameraScene.TargetPosition;
        static readonly Vector3 OrbitPivot = Target + Vector3.up;

        /// <summary>
        /// Mouse drag turns 0.2 degrees per pixel here: 150 px gives 30 degrees of yaw, 100 px
        /// gives 20 of pitch.
        /// </summary>
        [Fact]
        public void Orbit_RightDragTurnsYawAndPitch_PitchStopsAtTheProfileLimits()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow);
            // The right button stays held for the whole test, so every later mouse move is a drag.
            Input.SetMouseButton(1, true);

            PlanetCameraScene.MouseMove(new Vector2(-150f, -100f)); // yaw -30, pitch +20 (look inverted)
            var (yaw, pitch, _) = s.Around(OrbitPivot);
            Assert.InRange(yaw, -30.5f, -29.5f);
            Assert.InRange(pitch, 19.5f, 20.5f);

            // 500 px up would add 100 degrees of pitch; the clamp stops it at the upper limit.
            PlanetCameraScene.MouseMove(new Vector2(0f, -500f));
            Assert.InRange(s.Around(OrbitPivot).Pitch, 88.5f, 89.5f); // upper limit 89

            // 1000 px down would take 200 degrees off, far past the lower limit.
            PlanetCameraScene.MouseMove(new Vector2(0f, 1000f));
            // Sixty frames pass before the distance is read.
            EngineLoop.Frames(60);
            (_, pitch, float distance) = s.Around(OrbitPivot);
            Assert.InRange(pitch, -30.5f, -29.5f); // lower limit 30 below
            // Looking up from below the pivot, the ground pulls the camera in: the sphere (0.4) meets it 3.2 along.
            Assert.InRange(distance, 3.15f, 3.25f);
        }

        [Fact]
        public void Orbit_WheelZoomsWithinTheProfileRange()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow);

            // One wheel notch up brings the orbit in to 5; 120 frames let the zoom settle before
            // reading.
            PlanetCameraScene.Scroll(new Vector2(0f, 1f));
            EngineLoop.Frames(120);
            Assert.InRange(s.Around(OrbitPivot).Distance, 4.95f, 5.05f);

            // Ten notches out overshoot the range and must stop at the maximum.
            PlanetCameraScene.Scroll(new Vector2(0f, -10f));
            EngineLoop.Frames(180);
            Assert.InRange(s.Around(OrbitPivot).Distance, 14.9f, 15.05f); // max 15

            // Twenty notches in overshoot the other way and must stop at the minimum.
            PlanetCameraScene.Scroll(new Vector2(0f, 20f));
            EngineLoop.Frames(120);
            Assert.InRange(s.Around(OrbitPivot).Distance, 2f, 2.1f); // min 2, kept 0.05 off
        }

        [Fact]
        public void Orbit_OneFingerDragTurns_TwoFingerPinchZooms()
        {
            // The Android platform makes the scene read touches instead of the mouse.
            var s = PlanetCameraScene.Load(RuntimePlatform.Android);
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow);

            // 30 px at 160 dpi on a 1080 px screen reads as 90; times sensitivity 0.1 and 2: 18 degrees.
            Input.SetTouches(PlanetCameraScene.Finger(0, new Vector2(900f, 500f), new Vector2(30f, 0f), TouchPhase.Moved));
            EngineLoop.Frame();
            // Clearing the touches and running another frame ends the drag before the yaw is read.
            Input.SetTouches();
            EngineLoop.Frame();
            Assert.InRange(s.Around(OrbitPivot).Yaw, 17.5f, 18.5f);

            // Two stationary fingers 300 px apart set the pinch's starting spread for the next
            // frame.
            Input.SetTouches(PlanetCameraScene.Finger(0, new Vector2(800f, 500f), Vector2.zero, TouchPhase.Stationary),
                             PlanetCameraScene.Finger(1, new Vector2(1100f, 500f), Vector2.zero, TouchPhase.Stationary));
            EngineLoop.Frame();
            // Each finger moves 10 px outward, so the spread grows from 300 to 320 px.
            Input.SetTouches(PlanetCameraScene.Finger(0, new Vector2(790f, 500f), new Vector2(-10f, 0f), TouchPhase.Moved),
                             PlanetCameraScene.Finger(1, new Vector2(1110f, 500f), new Vector2(10f, 0f), TouchPhase.Moved));
            EngineLoop.Frame();
            Input.SetTouches();
            EngineLoop.Frames(120);
            // Spreading the fingers pinches -36 (the per-frame cap): 0.36 closer.
            Assert.InRange(s.Around(OrbitPivot).Distance, 6.6f, 6.68f);
        }

        /// <summary>
        /// Unlike orbit zoom, each top-down height here is read straight after Scroll, with no
        /// frames run between.
        /// </summary>
        [Fact]
        public void TopDown_WheelZoomsBetweenTheHeights_AndPublishesTheZoom()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.TopDown);

            PlanetCameraScene.Scroll(new Vector2(0f, 0.5f)); // 15 - 0.5 * step 2 * 0.1 * 60 = 9
            Assert.InRange(s.Camera.transform.position.y, Target.y + 8.95f, Target.y + 9.05f);
            // The view publishes its zoom on the external board; checked to three decimals.
            Assert.True(s.ExternalBoard.TryGetData("CameraFSM_CameraZoomDistance", out object zoom));
            Assert.Equal(9f, (float)zoom, 3);

            // Ten notches out from 9 pass the top and stop at the maximum height; twenty in then
            // stop at the minimum.
            PlanetCameraScene.Scroll(new Vector2(0f, -10f));
            Assert.InRange(s.Camera.transform.position.y, Target.y + 49.9f, Target.y + 50.05f); // max height 50
            PlanetCameraScene.Scroll(new Vector2(0f, 10f));
            Assert.InRange(s.Camera.transform.position.y, Target.y + 4.95f, Target.y + 5.05f); // min height 5
        }

        [Fact]
        public void TopDown_MiddleDragAndTrackpadScrollPanThePivot_PinchOnTheTrackpadZooms()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.TopDown);

            // Middle drag pans rather than rotates; the button is released before the check.
            Input.SetMouseButton(2, true);
            PlanetCameraScene.MouseMove(new Vector2(100f, 0f)); // the map follows the cursor: pivot 5 to the left
            Input.SetMouseButton(2, false);
            Assert.InRange(s.Camera.transform.position.x, -5.05f, -4.95f);

            // In trackpad mode a horizontal two-finger scroll pans instead of zooming.
            TrackpadGestureInput.SetTrackpadModeSelected(true);
            PlanetCameraScene.Scroll(new Vector2(1f, 0f)); // two-finger scroll: 1 * 0.1 * 50 * 4 * 0.1 = 2 more
            Assert.InRange(s.Camera.transform.position.x, -7.05f, -6.95f);
            // The height is still 15, so that scroll only panned.
            Assert.InRange(s.Camera.transform.position.y, Target.y + 14.95f, Target.y + 15.05f);

            // Holding Control makes the trackpad scroll a pinch; the same 0.5 gives the same
            // height of 9 as the wheel did.
            Input.SetKey(KeyCode.LeftControl, true);
            PlanetCameraScene.Scroll(new Vector2(0f, 0.5f)); // pinch: zoom, no pan
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.InRange(s.Camera.transform.position.x, -7.05f, -6.95f);
            Assert.InRange(s.Camera.transform.position.y, Target.y + 8.95f, Target.y + 9.05f);
        }

        [Fact]
        public void TopDown_RightDragAndOneFingerDragRotateAroundThePivot()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.TopDown);
            Input.SetMouseButton(1, true);
            PlanetCameraScene.MouseMove(new Vector2(100f, 100f)); // yaw +20, pitch 89.9 - 20
            var (yaw, pitch, distance) = s.Around(Target);
            Assert.InRange(yaw, 19.5f, 20.5f);
            // A top-down view starts at 89.9 degrees of pitch, so 20 degrees of drag gives 69.9.
            Assert.InRange(pitch, 69.4f, 70.4f);
            // Rotating keeps the distance to the target at the starting 15.
            Assert.InRange(distance, 14.95f, 15.05f);

            // A fresh Android scene gives touch input and a straight-down camera again.
            s = PlanetCameraScene.Load(RuntimePlatform.Android);
            s.ChangeCameraAndWait(ChooseType.TopDown);
            // 30 px reads as 90; times sensitivity 0.1 and 4: 36 degrees.
            Input.SetTouches(PlanetCameraScene.Finger(0, new Vector2(900f, 500f), new Vector2(30f, 30f), TouchPhase.Moved));
            EngineLoop.Frame();
            Input.SetTouches();
            (yaw, pitch, _) = s.Around(Target);
            Assert.InRange(yaw, 35.5f, 36.5f);
            // The 30 px vertical move also turns 36 degrees: 89.9 - 36 = 53.9.
            Assert.InRange(pitch, 53.4f, 54.4f);
        }

        [Fact]
        public void TopDown_WithTheRotationLocked_RightDragDoesNotTurn()
        {
            var s = PlanetCameraScene.Load();
            // With rotation locked, the same right drag that turned 20 degrees above must leave
            // the pitch alone.
            s.ChangeCameraAndWait(ChooseType.TopDown, lockRotate: true);
            Input.SetMouseButton(1, true);
            PlanetCameraScene.MouseMove(new Vector2(100f, 100f));
            Assert.InRange(s.Around(Target).Pitch, 89.4f, 90f); // still straight down
        }

        [Fact]
        public void TopDown_DoubleClickOnTheTarget_FocusesOnIt()
        {
            var s = PlanetCameraScene.Load();
            // The marker is a child of the target, 3 units to its side, with a collider so a click
            // on it can hit it.
            var marker = new GameObject("Marker");
            marker.transform.SetParent(s.Target, false);
            marker.transform.localPosition = new Vector3(3f, 0f, 0f);
            marker.AddComponent<SphereCollider>();
            s.ChangeCameraAndWait(ChooseType.TopDown);

            // Two presses two frames apart count as a double-click on the marker; one second then
            // lets the camera move.
            Input.SetMousePosition(s.ScreenPoint(marker.transform.position));
            Input.PressKey(KeyCode.Mouse0);
            EngineLoop.Frames(2);
            Input.PressKey(KeyCode.Mouse0);
            EngineLoop.RunFor(1f);

            // Pivot on the marker at zoom 10; the pivot is then lifted clear of the marker keeping the camera's height.
            Vector3 cam = s.Camera.transform.position;
            // The camera ends over the marker (x 3, z 0) at zoom height 10.
            Assert.InRange(cam.x, 2.95f, 3.05f);
            Assert.InRange(cam.y, Target.y + 9.95f, Target.y + 10.05f);
            Assert.InRange(cam.z, -0.05f, 0.05f);
        }

        [Fact]
        public void TopDown_DoubleClickBesideTheTarget_DoesNotFocus()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.TopDown);
            Vector3 before = s.Camera.transform.position;

            Input.SetMousePosition(s.ScreenPoint(new Vector3(6f, 0f, 0f))); // the ground only
            Input.PressKey(KeyCode.Mouse0);
            EngineLoop.Frames(2);
            Input.PressKey(KeyCode.Mouse0);
            EngineLoop.RunFor(1f);

            // The camera must not move more than 0.01 when the double-click hits only the ground.
            Assert.True(Vector3.Distance(before, s.Camera.transform.position) < 0.01f);
        }
    }
}
