using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Common.InputSystem;
using CyneRa.PlanetCollabScene;
using CyneRa.PlanetCollabScene.CameraSystem;
using CyneRa.PlanetCollabScene.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Tests.PlanetCamera
{
    /// <summary>
    /// The camera part of the planet scene as the Player builds it (its camera state machine with the state templates and
    /// their setting profiles, the input reader asset, the notifiers and blackboard, the PlanetInputManager that swaps in
    /// the extended input module), with what the camera follows and looks at standing in for the planet's player and
    /// ground. The Player's persistent scene (its EventSystem) is loaded before it.
    /// </summary>
    sealed class PlanetCameraScene
    {
        public PlanetCameraFSM Fsm;
        public Camera Camera;
        public Transform Target;
        public PlanetCameraInputReader Reader;
        public EventNotifier External;
        public DataBlackboard ExternalBoard;
        public EventSystem PersistentEventSystem;
        public PlanetInputManager InputManager;
        public readonly List<(string Name, object Data)> Events = new List<(string, object)>();

        public static readonly Vector3 TargetPosition = new Vector3(0f, 1f, 0f);

        /// <summary>Loads the scene, runs its first frames and sends the settings screen's sensitivity (0.3, which the FSM makes 0.1).</summary>
        public static PlanetCameraScene Load(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            var scene = new PlanetCameraScene();
            var parts = Tests.Planet.PlanetSceneFixture.Load(() =>
            {
                Application.platform = platform;
                Screen.width = 1920; Screen.height = 1080; Screen.dpi = 160f;
                TrackpadGestureInput.SetTrackpadModeSelected(false);
                PlanetInputProxy.Init();
            }).Parts;
            scene.PersistentEventSystem = SceneManager.GetSceneByName(Player.Scenes.Persistent).GetRootGameObjects().Single(g => g.name == "EventSystem").GetComponent<EventSystem>();
            scene.Fsm = (PlanetCameraFSM)parts.CameraFsm;
            scene.Camera = parts.Camera;
            scene.Reader = (PlanetCameraInputReader)parts.CameraInputReader;
            scene.External = parts.External;
            scene.ExternalBoard = parts.Board;
            scene.InputManager = (PlanetInputManager)parts.InputManager;
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            scene.Target = new GameObject("CameraTarget").transform;
            scene.Target.position = TargetPosition;
            EngineLoop.RunUntil(() => scene.Fsm.CurrentState != null, 10);
            EngineLoop.Frames(2);
            scene.External.OnEventNotified += (name, data) => scene.Events.Add((name, data));
            scene.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_OnSensitivitySettingsChange, 0.3f);
            return scene;
        }

        public string StateName => Fsm.CurrentState == null ? null : Fsm.CurrentState.GetStateName;

        public void ChangeCamera(CameraFSMSetting.CameraChooseType type, bool keepAngle = false, bool lockRotate = false)
        {
            External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_ChangeCameraExternal, new CameraFSMSetting
            {
                cameraType = type,
                orbitCameraSetting = new OrbitCameraType(OrbitCameraType.OrbitCameraChooseType.defaultOrbitalFollow),
                targetTransform = Target,
                isKeepPreviousAngle = keepAngle,
                isLockRotateLimit = lockRotate,
            });
        }

        public bool TransitionFinished => Events.Any(e => e.Name == CameraFSMConstants.CameraFSMEvent_OnCameraTransitionFinish);

        /// <summary>Changes the camera and runs frames until the transition reports it has finished.</summary>
        public void ChangeCameraAndWait(CameraFSMSetting.CameraChooseType type, bool keepAngle = false, bool lockRotate = false)
        {
            Events.Clear();
            ChangeCamera(type, keepAngle, lockRotate);
            EngineLoop.RunUntil(() => TransitionFinished, 300);
            EngineLoop.Frame();
        }

        /// <summary>Moves the mouse by a screen delta for one frame (the stand-in's Mouse X/Y axes follow it).</summary>
        public static void MouseMove(Vector2 delta)
        {
            Input.SetMousePosition(Input.mousePosition + (Vector3)delta);
            EngineLoop.Frame();
        }

        public static void Scroll(Vector2 delta)
        {
            Input.SetMouseScroll(delta);
            EngineLoop.Frame();
        }

        /// <summary>Yaw and pitch of the camera's place around a pivot, and its distance: the orbit's Euler(pitch, yaw) * back * distance.</summary>
        public (float Yaw, float Pitch, float Distance) Around(Vector3 pivot)
        {
            Vector3 offset = Camera.transform.position - pivot;
            Vector3 dir = offset.normalized;
            return (Mathf.Atan2(-dir.x, -dir.z) * Mathf.Rad2Deg, Mathf.Asin(dir.y) * Mathf.Rad2Deg, offset.magnitude);
        }

        /// <summary>Where on the screen a world point shows: the camera renders into its down-scaled texture, which fills the screen.</summary>
        public Vector3 ScreenPoint(Vector3 world)
        {
            var p = Camera.WorldToScreenPoint(world);
            return new Vector3(p.x * Screen.width / Camera.targetTexture.width, p.y * Screen.height / Camera.targetTexture.height, 0f);
        }

        public static T Set<T>(T target, string field, object value) { return Player.SceneBuilder.Set(target, field, value); }

        public static Touch Finger(int id, Vector2 position, Vector2 delta, TouchPhase phase)
        {
            return new Touch { fingerId = id, position = position, deltaPosition = delta, phase = phase };
        }
    }
}
