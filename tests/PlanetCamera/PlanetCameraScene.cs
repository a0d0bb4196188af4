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
    /// The camera part of the planet scene as PlanetCameraFSM's scene holds it: the camera, a follow
    /// target above the ground, the state templates with their setting profiles and the input reader
    /// asset, the notifiers and blackboards, and the PlanetInputManager that swaps in the extended
    /// input module. The persistent scene's EventSystem is there before it loads.
    /// </summary>
    sealed class PlanetCameraScene
    {
        const string SceneName = "PlanetCameraTestScene";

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
            EngineLoop.Reset();
            Application.platform = platform;
            Screen.width = 1920; Screen.height = 1080; Screen.dpi = 160f;
            TrackpadGestureInput.SetTrackpadModeSelected(false);
            PlanetInputProxy.Init();

            var scene = new PlanetCameraScene();
            scene.PersistentEventSystem = new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)).GetComponent<EventSystem>();
            SceneManager.RegisterScene(SceneName, _ => scene.Build());
            SceneManager.LoadScene(SceneName, LoadSceneMode.Additive);
            EngineLoop.RunUntil(() => scene.Fsm != null && scene.Fsm.CurrentState != null, 10);
            EngineLoop.Frames(2);
            scene.External.OnEventNotified += (name, data) => scene.Events.Add((name, data));
            scene.External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_OnSensitivitySettingsChange, 0.3f);
            return scene;
        }

        void Build()
        {
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);

            Target = new GameObject("CameraTarget").transform;
            Target.position = TargetPosition;

            Camera = new GameObject("PlanetSceneCamera").AddComponent<Camera>();
            Camera.transform.position = new Vector3(0f, 10f, -10f);

            Reader = ScriptableObject.CreateInstance<PlanetCameraInputReader>();
            External = ScriptableObject.CreateInstance<EventNotifier>();
            ExternalBoard = ScriptableObject.CreateInstance<DataBlackboard>();

            // Prefabs: not in the scene until instantiated (active objects under an inactive holder).
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var eventSystemPrefab = new GameObject("PlanetEventSystem", typeof(EventSystem));
            eventSystemPrefab.transform.SetParent(prefabs.transform, false);
            var idle = Template<CameraIdleState>(prefabs.transform);
            var transition = Template<CameraTransitionState>(prefabs.transform);
            var orbit = Template<CameraOrbitFollowState>(prefabs.transform);
            Set(orbit, "_orbitSettingProfile", ScriptableObject.CreateInstance<CameraOrbitFollowStateSettingProfile>());
            var topDown = Template<CameraTopDownState>(prefabs.transform);
            Set(topDown, "_topDownSettingProfile", ScriptableObject.CreateInstance<CameraTopDownStateSettingProfile>());

            InputManager = new GameObject("PlanetInputManager").AddComponent<PlanetInputManager>();
            Set(InputManager, "_eventSystemGameObject", eventSystemPrefab);

            Fsm = new GameObject("PlanetCameraFSM").AddComponent<PlanetCameraFSM>();
            var runtimeRoot = new GameObject("RuntimeStates").transform;
            runtimeRoot.SetParent(Fsm.transform, false);
            Set(Fsm, "_mainCamera", Camera);
            Set(Fsm, "_runtimeStateRoot", runtimeRoot);
            Set(Fsm, "_stateTemplateDictionary", new List<CustomEventStateGeneric> { idle, transition, orbit, topDown });
            Set(Fsm, "_defaultStateTemplate", idle);
            Set(Fsm, "_localDataBlackBoardTemplate", ScriptableObject.CreateInstance<DataBlackboard>());
            Set(Fsm, "_useClonedBlackBoardTemplate", true);
            Set(Fsm, "_localEventNotifierTemplate", ScriptableObject.CreateInstance<EventNotifier>());
            Set(Fsm, "_externalEventNotifier", External);
            Set(Fsm, "_externalDataBlackboard", ExternalBoard);
            Set(Fsm, "_downScaleRenderTexture", new RenderTexture(Screen.width, Screen.height, 24));
        }

        T Template<T>(Transform parent) where T : CameraBaseState
        {
            var state = new GameObject(typeof(T).Name).AddComponent<T>();
            state.transform.SetParent(parent, false);
            Set(state, "_mainCamera", Camera);
            Set(state, "_inputsReader", Reader);
            return state;
        }

        public string StateName => Fsm.CurrentState == null ? null : Fsm.CurrentState.GetStateName;

        public void ChangeCamera(CameraFSMSetting.CameraChooseType type, bool keepAngle = false)
        {
            External.NotifyEvent(CameraFSMConstants.CameraFSMEvent_ChangeCameraExternal, new CameraFSMSetting
            {
                cameraType = type,
                orbitCameraSetting = new OrbitCameraType(OrbitCameraType.OrbitCameraChooseType.defaultOrbitalFollow),
                targetTransform = Target,
                isKeepPreviousAngle = keepAngle,
            });
        }

        public bool TransitionFinished => Events.Any(e => e.Name == CameraFSMConstants.CameraFSMEvent_OnCameraTransitionFinish);

        /// <summary>Changes the camera and runs frames until the transition reports it has finished.</summary>
        public void ChangeCameraAndWait(CameraFSMSetting.CameraChooseType type, bool keepAngle = false)
        {
            Events.Clear();
            ChangeCamera(type, keepAngle);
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

        public static T Set<T>(T target, string field, object value) { return Player.SceneBuilder.Set(target, field, value); }

        public static Touch Finger(int id, Vector2 position, Vector2 delta, TouchPhase phase)
        {
            return new Touch { fingerId = id, position = position, deltaPosition = delta, phase = phase };
        }
    }
}
