/*
 * Drives the planet camera's state machine through PlanetCameraScene. Each test loads a fresh
 * scene in the idle state, sends camera changes and other events through the external notifier,
 * advances frames with EngineLoop, and then checks three things: the state name, the finish events
 * recorded in Events, and the camera's place as measured by Around. An ordinary change passes
 * through a transition state. A top-down change that keeps the angle hands over within the call
 * itself. Sensitivity, the input-system blackboard entry and the layer-mask events are judged by
 * their effect on the orbit's yaw and distance.
 */
using System.Linq;
using CyneRa.PlanetCollabScene.CameraSystem;
using UnityEngine;
using Xunit;
using ChooseType = CyneRa.PlanetCollabScene.CameraSystem.CameraFSMSetting.CameraChooseType;

namespace Tests.PlanetCamera
{
    /// <summary>J12: the camera FSM moves between its views on the game's events (PlanetCameraFSM over CameraFSM).</summary>
    public class PlanetCameraFSMTests
    {
        /// <summary>
        /// Evaluates to (0,2,0). Around measures from this point, so the expected orbit distance of
        /// 7, yaw 0 and pitch 0 are relative to it rather than to the target.
        /// </summary>
        static readonly Vector3 OrbitPivot = PlanetCameraScene.TargetPosition + Vector3.up; // the profile's follow height is 1

        [Fact]
        public void ChangeCamera_GoesThroughTransitionToOrbit_ThenToTopDown_AndReportsEachFinish()
        {
            var s = PlanetCameraScene.Load();
            // Load waits until the FSM has a current state and then runs two frames, so the
            // starting state is already settled here.
            Assert.Equal(CameraIdleState.StateName, s.StateName);

            s.ChangeCamera(ChooseType.OrbitalFollow);
            // One frame is enough for the change event to move the FSM out of idle into the
            // transition state.
            EngineLoop.Frame();
            Assert.Equal(CameraTransitionState.StateName, s.StateName);
            // The finish event is awaited for up to 300 frames. RunUntil returns false if it never
            // arrives.
            Assert.True(EngineLoop.RunUntil(() => s.TransitionFinished, 300));
            Assert.Equal(CameraOrbitFollowState.StateName, s.StateName);
            // The finish event carries a (Transform, ChooseType) tuple. Last picks the most recent
            // one in case several finishes were recorded.
            var finish = ((Transform, ChooseType))s.Events.Last(e => e.Name == CameraFSMConstants.CameraFSMEvent_OnCameraTransitionFinish).Data;
            Assert.Equal((s.Target, ChooseType.OrbitalFollow), finish);

            EngineLoop.Frames(10);
            // Yaw is atan2(-x,-z) of the offset, so yaw 0 with pitch 0 and distance 7 puts the
            // camera near (0,2,-7), level and behind the pivot.
            var (yaw, pitch, distance) = s.Around(OrbitPivot);
            Assert.InRange(distance, 6.95f, 7.05f); // the profile's follow distance
            Assert.InRange(yaw, -1f, 1f);
            Assert.InRange(pitch, -1f, 1f);
            Assert.True(Vector3.Angle(s.Camera.transform.forward, OrbitPivot - s.Camera.transform.position) < 1f);

            // ChangeCameraAndWait clears Events first, so the Events.Last() below can only come
            // from this change.
            s.ChangeCameraAndWait(ChooseType.TopDown);
            Assert.Equal(CameraTopDownState.StateName, s.StateName);
            Assert.Equal((s.Target, ChooseType.TopDown), ((Transform, ChooseType))s.Events.Last().Data);
            Vector3 top = s.Camera.transform.position;
            // The top-down view sits 15 above the target at (0,1,0), which is near (0,16,0).
            Assert.True(Vector3.Distance(top, PlanetCameraScene.TargetPosition + Vector3.up * 15f) < 0.05f, top.ToString());
            Assert.True(Vector3.Angle(s.Camera.transform.forward, Vector3.down) < 0.5f);
        }

        [Fact]
        public void TopDownKeepingTheAngle_HandsOverAtOnce_AndStillReportsTheFinish()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow);
            Vector3 forward = s.Camera.transform.forward;
            // Clearing here means TransitionFinished below reflects only the kept-angle change.
            s.Events.Clear();

            // No frame is run after this call, so the state and finish asserts that follow prove
            // the hand-over is synchronous. The orbit camera near (0,2,-7) is √50 ≈ 7.07 from the
            // target at (0,1,0), which is why the carried zoom is checked in the range 7 to 7.15.
            s.ChangeCamera(ChooseType.TopDown, keepAngle: true);

            Assert.Equal(CameraTopDownState.StateName, s.StateName);
            Assert.True(s.TransitionFinished);
            EngineLoop.Frame();
            Assert.True(Vector3.Angle(forward, s.Camera.transform.forward) < 1f);
            // The zoom carried over is the camera's distance from the target itself.
            Assert.InRange(Vector3.Distance(s.Camera.transform.position, PlanetCameraScene.TargetPosition), 7f, 7.15f);
        }

        [Fact]
        public void TopDownKeepingTheAngle_AfterAnEarlierKeptAngle_StartsFromTheCamerasTurnNow()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow);
            // Holding the right mouse button lets mouse moves rotate the orbit.
            Input.SetMouseButton(1, true);
            PlanetCameraScene.MouseMove(new Vector2(100f, 0f));
            // An orbit keeping that angle, then the camera turned on by 20 degrees more.
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow, keepAngle: true);
            PlanetCameraScene.MouseMove(new Vector2(100f, 0f));
            Input.SetMouseButton(1, false);
            Vector3 forward = s.Camera.transform.forward;

            // By now the camera has turned about 40 degrees in total. The top-down view must start
            // from that facing, not from the 20 degrees stored at the earlier kept-angle change.
            s.ChangeCamera(ChooseType.TopDown, keepAngle: true);
            EngineLoop.Frame();
            Assert.True(Vector3.Angle(forward, s.Camera.transform.forward) < 1f);
        }

        [Fact]
        public void Sensitivity_ScalesOrbitInput_AndUiOnScreenMutesIt()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow);
            Input.SetMouseButton(1, true);

            PlanetCameraScene.MouseMove(new Vector2(100f, 0f)); // sensitivity 0.1: 20 degrees
            Assert.InRange(s.Around(OrbitPivot).Yaw, 19.5f, 20.5f);

            // The settings value 0.6 becomes a sensitivity of 0.2, twice the 0.1 from Load. The
            // same 100 px therefore adds 40 degrees, bringing the yaw to 60.
            s.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_OnSensitivitySettingsChange, 0.6f);
            PlanetCameraScene.MouseMove(new Vector2(100f, 0f)); // sensitivity 0.2: 40 more
            Assert.InRange(s.Around(OrbitPivot).Yaw, 59.5f, 60.5f);

            // With this blackboard entry at 1, orbit input is ignored, so the yaw stays at 60.
            s.ExternalBoard.TryAddData("PlanetCollab_CurrentInputSystem", 1);
            PlanetCameraScene.MouseMove(new Vector2(100f, 0f));
            Assert.InRange(s.Around(OrbitPivot).Yaw, 59.5f, 60.5f);

            // At 0, input counts again: 100 px at 0.2 adds another 40 degrees, for a total of 100.
            s.ExternalBoard.TryAddData("PlanetCollab_CurrentInputSystem", 0);
            PlanetCameraScene.MouseMove(new Vector2(100f, 0f));
            Assert.InRange(s.Around(OrbitPivot).Yaw, 99.5f, 100.5f);
        }

        [Fact]
        public void LayerMaskEvents_TurnTheOrbitCollisionOffAndOn()
        {
            var s = PlanetCameraScene.Load();
            s.ChangeCameraAndWait(ChooseType.OrbitalFollow);
            var wall = new GameObject("Wall") { layer = 9 };
            // The 0.2-thick wall centred at z -3 has its near face at z -2.9, directly behind the
            // pivot where the orbit camera sits.
            wall.transform.position = new Vector3(0f, 2f, -3f);
            wall.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 0.2f);
            // This is bit 9, value 512, matching the wall's layer.
            LayerMask wallLayer = 1 << 9;

            EngineLoop.Frames(60);
            float pulledIn = s.Around(OrbitPivot).Distance;
            Assert.InRange(pulledIn, 2.45f, 2.55f); // wall face at 2.9, less the 0.4 collision radius

            // The tuple is (mask, enabled). False removes the wall's layer from the orbit
            // collision, so the camera returns to the full distance of 7.
            s.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_SetLayerMask, (wallLayer, false));
            EngineLoop.Frames(120);
            Assert.InRange(s.Around(OrbitPivot).Distance, 6.95f, 7.05f);

            s.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_SetLayerMask, (wallLayer, true));
            EngineLoop.Frames(60);
            Assert.InRange(s.Around(OrbitPivot).Distance, 2.45f, 2.55f);

            // Mask 0: all collision off, then the saved mask back.
            s.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_SetLayerMask, (default(LayerMask), true));
            EngineLoop.Frames(120);
            Assert.InRange(s.Around(OrbitPivot).Distance, 6.95f, 7.05f);
            s.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_SetLayerMask, (default(LayerMask), false));
            EngineLoop.Frames(60);
            Assert.InRange(s.Around(OrbitPivot).Distance, 2.45f, 2.55f);
        }

        [Fact]
        public void ChangeCameraWithoutSetting_StaysWhereItIs()
        {
            var s = PlanetCameraScene.Load();
            // A null setting must be ignored, with no state change.
            s.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_ChangeCameraExternal, null);
            EngineLoop.Frame();
            Assert.Equal(CameraIdleState.StateName, s.StateName);
        }
    }
}
