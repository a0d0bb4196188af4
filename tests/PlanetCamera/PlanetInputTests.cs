using System.Collections.Generic;
using CyneRa.Common.InputSystem;
using CyneRa.PlanetCollabScene.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.PlanetCamera
{
    /// <summary>J15: the planet input reader and proxy turn touches, mouse and trackpad into gestures; the input manager swaps the module.</summary>
    public class PlanetInputTests
    {
        /// <summary>What the scene's UI raycaster reports: the given object while the pointer is inside a screen rectangle.</summary>
        sealed class ScreenRectRaycaster : BaseRaycaster
        {
            /// <summary>
            /// Area is in screen pixels, the same space as PointerEventData.position.
            /// </summary>
            public Rect Area;
            /// <summary>
            /// The reported object is the panel's child, not the panel itself, so code that checks
            /// the hit's layer or its parent's tag sees the UI layer and the panel's tag.
            /// </summary>
            public GameObject Hit;

            public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
            {
                // Any pointer inside Area yields exactly one hit, and any pointer outside it
                // yields none.
                if (Area.Contains(eventData.position)) resultAppendList.Add(new RaycastResult { gameObject = Hit, module = this });
            }
        }

        /// <summary>A host polling the proxy each frame, as the play state does.</summary>
        sealed class TapCounter : MonoBehaviour
        {
            /// <summary>
            /// Counts each frame on which GetTap(0) was true. A tap held true for several frames
            /// would therefore count more than once.
            /// </summary>
            public int Taps;
            void Update() { if (PlanetInputProxy.GetTap(0)) Taps++; }
        }

        static GameObject Panel(Rect area, string tag = null)
        {
            // Both objects are put on the UI layer, so the hit reads as UI.
            var panel = new GameObject("Panel") { layer = LayerMask.NameToLayer("UI") };
            if (tag != null) panel.tag = tag;
            var knob = new GameObject("Knob") { layer = panel.layer };
            knob.transform.SetParent(panel.transform, false);
            var raycaster = panel.AddComponent<ScreenRectRaycaster>();
            raycaster.Area = area;
            raycaster.Hit = knob;
            return panel;
        }

        /// <summary>
        /// Feeds a single touch as finger 0 and runs one frame, so PlanetInputProxy sees each phase
        /// on its own frame.
        /// </summary>
        static void Touch(Vector2 position, Vector2 delta, TouchPhase phase)
        {
            Input.SetTouches(PlanetCameraScene.Finger(0, position, delta, phase));
            EngineLoop.Frame();
        }

        [Fact]
        public void InputManager_SwapsInTheExtendedModule_AndGivesTheOldEventSystemBack()
        {
            var s = PlanetCameraScene.Load();

            // The persistent scene's EventSystem is switched off while the manager's own event
            // system, parented under it, is the current one.
            Assert.False(s.PersistentEventSystem.gameObject.activeSelf);
            Assert.Equal(s.InputManager.transform, EventSystem.current.transform.parent);
            Assert.IsType<StandaloneInputModuleExtent>(EventSystem.current.currentInputModule);

            // Destroying the manager must reactivate the persistent EventSystem and make it
            // current again within two frames.
            Object.Destroy(s.InputManager.gameObject);
            EngineLoop.Frames(2);
            Assert.True(s.PersistentEventSystem.gameObject.activeSelf);
            Assert.Same(s.PersistentEventSystem, EventSystem.current);
        }

        [Fact]
        public void Reader_OneFingerDrag_IsScaledToTheScreen_SmallMovesAndJoystickFingersAreNoDrag()
        {
            var s = PlanetCameraScene.Load(RuntimePlatform.Android);

            // No frame is run. The reader reads the touches set here directly.
            Input.SetTouches(PlanetCameraScene.Finger(0, new Vector2(900f, 500f), new Vector2(40f, 0f), TouchPhase.Moved));
            Assert.True(s.Reader.TryGetSingleFingerDrag(out Vector2 delta, out Vector2 position));
            Assert.Equal(120f, delta.x, 3); // 160 dpi, 1080 px high: a third of a pixel is one unit
            Assert.Equal(new Vector2(900f, 500f), position);

            // A 2 px move is 6 units after scaling and falls under the drag threshold.
            Input.SetTouches(PlanetCameraScene.Finger(0, new Vector2(900f, 500f), new Vector2(2f, 0f), TouchPhase.Moved));
            Assert.False(s.Reader.TryGetSingleFingerDrag(out _, out _));

            // The tag marks the panel as a joystick area. Finger 1 at (150,150) lies inside its
            // 0..300 square, so its 40 px move is not a drag.
            Panel(new Rect(0f, 0f, 300f, 300f), "GameController");
            Input.SetTouches(PlanetCameraScene.Finger(1, new Vector2(150f, 150f), new Vector2(40f, 0f), TouchPhase.Moved));
            Assert.False(s.Reader.TryGetSingleFingerDrag(out _, out _));
        }

        [Fact]
        public void Reader_TwoFingers_SpreadingIsAPinch_MovingTogetherIsAPan()
        {
            var s = PlanetCameraScene.Load(RuntimePlatform.Android);
            Vector2 a = new Vector2(800f, 500f), b = new Vector2(1100f, 500f);

            Input.SetTouches(PlanetCameraScene.Finger(0, a, Vector2.zero, TouchPhase.Stationary), PlanetCameraScene.Finger(1, b, Vector2.zero, TouchPhase.Stationary));
            // With no previous finger spacing to compare against, the first frame only stores it.
            Assert.False(s.Reader.TryGetMultiTouchGesture(out _, out _, out _)); // the first two-finger frame only seeds

            // The fingers spread from 300 px apart to 302. At three units per pixel that is 6,
            // reported as -6, so spreading gives a negative pinch.
            Input.SetTouches(PlanetCameraScene.Finger(0, a - Vector2.right, -Vector2.right, TouchPhase.Moved), PlanetCameraScene.Finger(1, b + Vector2.right, Vector2.right, TouchPhase.Moved));
            Assert.True(s.Reader.TryGetMultiTouchGesture(out int gesture, out float pinch, out _));
            Assert.Equal(2, gesture);
            Assert.Equal(-6f, pinch, 2);

            // Both fingers move 10 px up with matching deltas, so the gesture reads as a pan of 10
            // × 3 = 30.
            Input.SetTouches(PlanetCameraScene.Finger(0, a + Vector2.up * 10f, Vector2.up * 10f, TouchPhase.Moved), PlanetCameraScene.Finger(1, b + Vector2.up * 10f, Vector2.up * 10f, TouchPhase.Moved));
            Assert.True(s.Reader.TryGetMultiTouchGesture(out gesture, out _, out Vector2 pan));
            Assert.Equal(1, gesture);
            Assert.Equal(30f, pan.y, 3);
        }

        [Fact]
        public void Reader_SecondTapWithinTheWindow_IsADoubleTap()
        {
            var s = PlanetCameraScene.Load(RuntimePlatform.Android);
            var began = PlanetCameraScene.Finger(0, new Vector2(500f, 500f), Vector2.zero, TouchPhase.Began);

            Input.SetTouches(began);
            Assert.False(s.Reader.TryGetDoubleClickOrTap(out _));
            // Six frames is short enough for the second tap to fall inside the window. The 5 px
            // gap between the taps still counts as the same spot.
            EngineLoop.Frames(6);
            Input.SetTouches(PlanetCameraScene.Finger(0, new Vector2(505f, 500f), Vector2.zero, TouchPhase.Began));
            Assert.True(s.Reader.TryGetDoubleClickOrTap(out Vector2 position));
            Assert.Equal(new Vector2(505f, 500f), position);

            EngineLoop.RunFor(1f);
            // After a double tap the state resets, so this tap only starts a new pair.
            Input.SetTouches(began);
            Assert.False(s.Reader.TryGetDoubleClickOrTap(out _)); // a tap after a double tap starts over
            EngineLoop.RunFor(1f);
            // The same Began touch is still set a second later. Because it is too late to pair,
            // the window is shorter than one second.
            Assert.False(s.Reader.TryGetDoubleClickOrTap(out _)); // too late for a second tap
        }

        [Fact]
        public void Reader_TrackpadMode_ScrollPans_ControlScrollZooms_CursorMovesRotate()
        {
            var s = PlanetCameraScene.Load();
            // In mouse mode only the wheel's y value zooms: (0.5,2) gives (0,2), and there is no
            // pan.
            Input.SetMouseScroll(new Vector2(0.5f, 2f));
            Assert.Equal(new Vector2(0f, 2f), s.Reader.RawZoomAxis); // mouse mode: the wheel zooms
            Assert.Equal(Vector2.zero, s.Reader.TrackpadPanDelta);

            // In trackpad mode the whole scroll vector pans and nothing zooms, unless LeftControl
            // is held, in which case the y value zooms instead.
            TrackpadGestureInput.SetTrackpadModeSelected(true);
            Assert.Equal(Vector2.zero, s.Reader.RawZoomAxis);
            Assert.Equal(new Vector2(0.5f, 2f), s.Reader.TrackpadPanDelta);
            Input.SetKey(KeyCode.LeftControl, true);
            Assert.Equal(new Vector2(0f, 2f), s.Reader.RawZoomAxis);
            Assert.Equal(Vector2.zero, s.Reader.TrackpadPanDelta);

            // RotateDragDelta is read once and the result dropped, so the checked read that
            // follows covers only the 50,-20 cursor move: 5 and -2 at a tenth per pixel.
            _ = s.Reader.RotateDragDelta;
            PlanetCameraScene.MouseMove(new Vector2(50f, -20f));
            Vector2 rotate = s.Reader.RotateDragDelta; // a tenth of the cursor's pixels
            Assert.Equal(5f, rotate.x, 3);
            Assert.Equal(-2f, rotate.y, 3);
        }

        [Fact]
        public void Proxy_MouseReleaseNearThePress_IsATap_FartherIsADrag_OverUiIsNeither()
        {
            var s = PlanetCameraScene.Load();
            var host = new GameObject("Host").AddComponent<TapCounter>();
            EngineLoop.Frame();

            // Press and release each take their own frame, so the proxy sees the button go down at
            // one position and come up at the other.
            void Click(Vector2 press, Vector2 release)
            {
                Input.SetMousePosition(press);
                Input.SetMouseButton(0, true);
                EngineLoop.Frame();
                Input.SetMousePosition(release);
                Input.SetMouseButton(0, false);
                EngineLoop.Frame();
            }

            // An 8 px move between press and release still counts as a tap.
            Click(new Vector2(100f, 100f), new Vector2(108f, 100f));
            Assert.Equal(1, host.Taps);
            // A 100 px move is a drag, so no tap is added.
            Click(new Vector2(100f, 100f), new Vector2(200f, 100f));
            Assert.Equal(1, host.Taps);

            // The panel covers x 1000..1500 and y 500..1000, which includes (1200,700). A click
            // there is over UI and adds no tap.
            Panel(new Rect(1000f, 500f, 500f, 500f));
            Click(new Vector2(1200f, 700f), new Vector2(1200f, 700f));
            Assert.Equal(1, host.Taps);
            Assert.True(PlanetInputProxy.IsPointerOverUI());

            // Over UI the proxy keeps the last pointer position off it.
            Input.SetMousePosition(new Vector2(300f, 200f));
            // Over UI the proxy keeps the last position it had off UI, so (1200,700) reads as
            // (300,200).
            Assert.Equal(new Vector3(300f, 200f, 0f), PlanetInputProxy.MousePosition);
            Input.SetMousePosition(new Vector2(1200f, 700f));
            Assert.Equal(new Vector3(300f, 200f, 0f), PlanetInputProxy.MousePosition);
        }

        [Fact]
        public void Proxy_TouchLiftedNearWhereItBegan_IsATap_MovedFartherIsADrag()
        {
            var s = PlanetCameraScene.Load(RuntimePlatform.Android);
            var host = new GameObject("Host").AddComponent<TapCounter>();
            EngineLoop.Frame();

            // Lifting 6 px from where the touch began counts as a tap.
            Touch(new Vector2(500f, 500f), Vector2.zero, TouchPhase.Began);
            Touch(new Vector2(506f, 500f), new Vector2(6f, 0f), TouchPhase.Ended);
            Assert.Equal(1, host.Taps);

            // The finger strays 60 px and then lifts only 2 px from its start. It is still a drag,
            // because the distance reached in between is what counts.
            Touch(new Vector2(500f, 500f), Vector2.zero, TouchPhase.Began);
            Touch(new Vector2(560f, 500f), new Vector2(60f, 0f), TouchPhase.Moved);
            Touch(new Vector2(502f, 500f), new Vector2(-58f, 0f), TouchPhase.Ended);
            Assert.Equal(1, host.Taps);
        }
    }
}
