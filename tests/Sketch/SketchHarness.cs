using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>
    /// Boots the app as far as the home scene (persistent scene, splash/login scene, start scene), from where
    /// the module is opened, and keeps the warnings and errors the frames log (one line each, deduplicated).
    /// </summary>
    static class SketchHarness
    {
        public static readonly List<string> Log = new List<string>();

        static void OnLog(string condition, string stack, LogType type)
        {
            if (type == LogType.Log) return;
            var frames = (condition + "\n" + stack).Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("at ") && !l.Contains(" System.") && !l.Contains("UnityEngine.") && !l.Contains("Xunit") && !l.Contains("Tests.") && !l.Contains("InvokeStub")).Take(3);
            var line = type + ": " + condition.Split('\n')[0] + " | " + string.Join(" < ", frames);
            if (!Log.Contains(line)) Log.Add(line);
        }

        static bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

        public static void BootToHome()
        {
            EngineLoop.Reset();
            ResetStatics();
            Log.Clear();
            Application.logMessageReceived -= OnLog;
            Application.logMessageReceived += OnLog;
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => Loaded(Player.LoginScene.Name), 900));
            // The login flow opens the home scene behind the login screen; loaded a second time, its managers would stand twice.
            if (!EngineLoop.RunUntil(() => Loaded(Player.StartScene.Name), 900)) SceneManager.LoadSceneAsync(Player.StartScene.Name, LoadSceneMode.Additive);
            Assert.True(EngineLoop.RunUntil(() => Loaded(Player.StartScene.Name), 60));
            // The device folders of the signed-out user, as LoginManager sets them for a guest (the paths are static: not those of an earlier test).
            CyneRa.Legacy.MakerAssets.Instance.SetPaths(true);
            // The legacy editor scene (mesh store, shape manager), which the login flow opens after the home scene.
            SceneManager.LoadSceneAsync(Player.EditorScene.Name, LoadSceneMode.Additive);
            Assert.True(EngineLoop.RunUntil(() => Loaded(Player.EditorScene.Name), 60));
            Log.Clear();
        }

        static List<(System.Reflection.FieldInfo field, object value)> s_Statics;

        /// <summary>
        /// Puts back the static state a new process starts with: a test (of any area) ends with EngineLoop.Reset, not with the exits
        /// that take listeners off and turn flags back, and statics outlive the reset. The event services' tables kept the listeners of
        /// destroyed objects (a planet loader's on ME_SceneLoadComplete, hundreds of login managers'); they run before the live ones,
        /// and one that throws stops the event, so the module's loader never heard its scene load and every test opening the module
        /// failed after its 900 frames, depending on which tests the suite ran before. Static events of the module kept handlers of
        /// destroyed wheels, and flags (tangent mode, gizmo handle mode, interactables allowed) kept what the last test left. The
        /// flags and counters get the values seen at the first boot, static events and object references are emptied, and the event
        /// services' tables are cleared.
        /// </summary>
        static void ResetStatics()
        {
            const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            var app = typeof(global::Sketch.Core.DrawingManager).Assembly;
            if (s_Statics == null)
            {
                s_Statics = new List<(System.Reflection.FieldInfo, object)>();
                foreach (var type in app.GetTypes())
                    if (!type.ContainsGenericParameters && type.Namespace != null && (type.Namespace.StartsWith("Sketch") || type.Namespace.StartsWith("Custom") || type.Namespace == "RuntimeGizmos"))
                        foreach (var field in type.GetFields(Static))
                        {
                            if (field.IsLiteral || field.IsInitOnly) continue;
                            bool value = field.FieldType.IsValueType || field.FieldType == typeof(string);
                            if (value || typeof(System.Delegate).IsAssignableFrom(field.FieldType) || typeof(Object).IsAssignableFrom(field.FieldType))
                                s_Statics.Add((field, value ? field.GetValue(null) : null));
                        }
            }
            foreach (var (field, value) in s_Statics) field.SetValue(null, value);
            foreach (var type in app.GetTypes())
                if (type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(Custom.PriorityEventService.PriorityEventServiceGeneric<>))
                    foreach (var table in new[] { "_events", "_typedEvents" })
                        ((System.Collections.IDictionary)type.BaseType.GetField(table, Static).GetValue(null)).Clear();
        }

        public static string Dump() { return string.Join("\n", Log); }

        /// <summary>Opens the module on a new sketch as the modular page does (AdvanceModuleLoader, default mode) and waits until it is open.</summary>
        public static void OpenNewSketch()
        {
            BootToHome();
            Open(null);
        }

        /// <summary>Opens the module on a design (null: a new sketch) through AdvanceModuleLoader in its default mode.</summary>
        public static void Open(DesignInfo design)
        {
            bool opened = false;
            var config = new CyneRa.Common.AdvanceModuleConfig
            {
                isEnable = true, entryType = global::Sketch.Core.SketchModularEntryType.FromModularPage,
                moduleMode = global::Sketch.Core.AdvanceModuleMode.Default, targetDesign = design, postProcessAction = _ => opened = true
            };
            CyneRa.Utilities.ME_EventService.TriggerEvent("ME_OnInitializingSubModule",
                new Custom.PriorityEventService.CustomEventData(new CyneRa.Common.SubModuleConfigs(CyneRa.Common.AdvanceModuleLoader.StateName, config)));
            Assert.True(EngineLoop.RunUntil(() => opened, 900), Dump());
        }

        /// <summary>Closes the module as its exit does (ME_OnDisposingSubmodule to AdvanceModuleLoader) and waits until the loader reports it disposed.</summary>
        public static void Close(bool allowSave)
        {
            bool disposed = false;
            UnityEngine.Events.UnityAction<Custom.PriorityEventService.CustomEventData> onDisposed = d => disposed |= d?.CustomStringData == CyneRa.Common.AdvanceModuleLoader.StateName;
            CyneRa.Utilities.ME_EventService.AddListener("ME_OnSubModuleDisposed", onDisposed);
            var config = new CyneRa.Common.AdvanceModuleConfig { moduleMode = global::Sketch.Core.AdvanceModuleMode.Default, allowSave = allowSave };
            CyneRa.Utilities.ME_EventService.TriggerEvent("ME_OnDisposingSubmodule",
                new Custom.PriorityEventService.CustomEventData(new CyneRa.Common.SubModuleConfigs(CyneRa.Common.AdvanceModuleLoader.StateName, config)));
            try { Assert.True(EngineLoop.RunUntil(() => disposed, 900), Dump()); }
            finally { CyneRa.Utilities.ME_EventService.RemoveListener("ME_OnSubModuleDisposed", onDisposed); }
            Assert.False(Loaded(Player.AdvanceModuleScene.Name));
        }

        /// <summary>Draws a rectangle on the ground plane, ends the sketch and extrudes the polygon to a height with the extrude tool.</summary>
        public static global::Sketch.Components.SolidShape DrawAndExtrudeBox(Vector3 corner, Vector3 oppositeCorner, float height)
        {
            BeginSketchOnGroundPlane();
            global::Sketch.Core.DrawingManager.Instance.SetSketchToolMode(global::Sketch.Core.SketchToolModeType.Rectangle);
            Drag(corner, (corner + oppositeCorner) / 2, oppositeCorner);
            global::Sketch.Core.DrawingManager.Instance.FinishSketch();
            Assert.True(EngineLoop.RunUntil(() => global::Sketch.Core.SketchStateHandler.IsStereoState(global::Sketch.Core.DrawingManager.CurrentSketchState), 200, TransitionDeltaTime), Dump());
            global::Sketch.Core.DrawingManager.Instance.ToggleStereoViewToolMode(true, global::Sketch.Core.SketchStateType.Extrude);
            Click((corner + oppositeCorner) / 2);
            var extrude = (global::Sketch.Core.FSM.SketchDrawingState_HeightExtrude)global::Sketch.Core.DrawingManager.SketchStateHandler.CurrentState;
            Assert.NotNull(extrude.TargetSolidShape);
            // What the extrude panel does when a height is typed: extrude by the difference.
            extrude.TargetSolidShape.TryToExtrudeShape(height - extrude.TargetSolidShape.ExtrudedHeight, true);
            EngineLoop.Frames(5);
            return extrude.TargetSolidShape;
        }

        /// <summary>The sketch button, then the XZ plane in the plane-selection popup; waits for the 2D view.</summary>
        public static void BeginSketchOnGroundPlane()
        {
            global::Sketch.Core.DrawingManager.Instance.BeginSketch();
            var popup = Object.FindObjectOfType<global::Sketch.UI.SketchSurfaceSelectionPopupUI>();
            Assert.NotNull(popup);
            EngineLoop.Frame();
            ((UnityEngine.UI.Button)typeof(global::Sketch.UI.SketchSurfaceSelectionPopupUI).GetField("_xzPlaneBtn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(popup)).onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => global::Sketch.Core.DrawingManager.CurrentSketchState == global::Sketch.Core.SketchStateType.Move2DPoint, 200, TransitionDeltaTime), Dump());
        }

        /// <summary>The screen point of a world point in the camera the module shows (the sketch camera in 2D, the stereo camera in 3D).</summary>
        static Vector3 Screen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

        /// <summary>
        /// Moves the mouse over a world point, presses the left button, drags through the others (in small steps, a frame each, as a hand
        /// moves a mouse) and releases over the last. The event system's input module sends the pointer events to what is under the mouse.
        /// </summary>
        public static void Drag(params Vector3[] worldPoints)
        {
            Vector3 at = Screen(worldPoints[0]);
            Input.SetMousePosition(at);
            EngineLoop.Frame();
            Input.SetMouseButton(0, true);
            EngineLoop.Frame();
            for (int i = 1; i < worldPoints.Length; i++)
            {
                Vector3 to = Screen(worldPoints[i]);
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(at, to) / StepPixels));
                for (int k = 1; k <= steps; k++)
                {
                    Input.SetMousePosition(Vector3.Lerp(at, to, k / (float)steps));
                    EngineLoop.Frames(HoldFrames);
                }
                at = to;
            }
            Input.SetMouseButton(0, false);
            EngineLoop.Frame();
            EngineLoop.Frame();
        }

        /// <summary>The most pixels the mouse travels in one frame of a drag.</summary>
        const float StepPixels = 8f;

        public static void Click(Vector3 world) { Drag(world); }

        /// <summary>A right click over a world point (the context wheels open on the right button's release).</summary>
        public static void RightClick(Vector3 world)
        {
            Input.SetMousePosition(Screen(world));
            EngineLoop.Frame();
            Input.SetMouseButton(1, true);
            EngineLoop.Frame();
            Input.SetMouseButton(1, false);
            EngineLoop.Frames(2);
        }

        /// <summary>A click on a UI object, as the Player's "click" line gives it: to the nearest click handler up its parents.</summary>
        public static void ClickUI(GameObject target)
        {
            Assert.True(target != null && target.activeInHierarchy, "nothing active to click");
            var data = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, clickCount = 1, position = Input.mousePosition };
            Assert.NotNull(UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(target, data, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler));
            EngineLoop.Frames(2);
        }

        /// <summary>A serialized field of a component, as the scene file sets it.</summary>
        public static T Field<T>(object owner, string name) { return (T)Player.SceneBuilder.Get(owner, name); }

        /// <summary>Types into an input field as the Player's "type" line does: selected, its text set, the edit ended.</summary>
        public static void TypeUI(TMPro.TMP_InputField field, string text)
        {
            Assert.True(field != null && field.gameObject.activeInHierarchy, "no active input field");
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
            EngineLoop.Frame();
        }

        /// <summary>The left toolbar's button of a 3D tool (a second click turns the tool off).</summary>
        public static void ToolButton(global::Sketch.Core.SketchStateType tool)
        {
            var bar = Object.FindObjectOfType<global::Sketch.UI.StereoView_ToolBarLeftUI>();
            ClickUI(Field<IDictionary<string, GameObject>>(bar, "_toolBtnDictionary")["SketchStateType." + tool]);
        }

        /// <summary>The right toolbar's button (undo, redo, delete, hierarchy).</summary>
        public static void RightToolBarButton(string key)
        {
            var bar = Object.FindObjectOfType<global::Sketch.UI.StereoView_ToolBarRightUI>();
            ClickUI(Field<IDictionary<string, GameObject>>(bar, "_toolBtnDictionary")[key]);
        }

        /// <summary>A keyboard shortcut: the last key pressed while Control is held.</summary>
        public static void Shortcut(KeyCode key)
        {
            Input.SetKey(KeyCode.LeftControl, true);
            Input.PressKey(key);
            EngineLoop.Frames(2);
            Input.SetKey(KeyCode.LeftControl, false);
            EngineLoop.Frames(10);
        }

        /// <summary>
        /// The frame time while waiting for a timed transition (the camera's turn to a plane and back, an undo's tween): the transitions
        /// run on game time, so a coarser frame (as a slow machine gives) ends them in a third of the frames.
        /// </summary>
        public const float TransitionDeltaTime = 0.05f;

        /// <summary>Frames the pointer rests at each point of a drag (tools wait a moment before a press becomes a drag).</summary>
        public static int HoldFrames = 1;
    }
}
