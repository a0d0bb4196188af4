using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>
    /// Boots the app as the Player does (persistent scene, splash, login scene), logs in offline with a typed name as the Player's
    /// lines do (the login flow opens the home and editor scenes), and opens the module from the home screen's advanced-module
    /// button; its buttons are clicked by their paths, as the Player's "click" lines give them. Keeps the warnings and errors the
    /// frames log (one line each, deduplicated).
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

        /// <summary>The module's canvas, the root of the paths its buttons are clicked by.</summary>
        public const string Canvas = "AdvanceModule/AdvanceModuleCanvas/";

        /// <summary>A line as the Player reads it on stdin (click, type, ...), then a frame.</summary>
        public static void Line(string line)
        {
            Player.Commands.Run(line);
            EngineLoop.Frame();
        }

        public static void BootToHome()
        {
            EngineLoop.Reset();
            ResetStatics();
            Log.Clear();
            Application.logMessageReceived -= OnLog;
            Application.logMessageReceived += OnLog;
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && ReferenceManagerStart.Instance != null, 3000), Dump());
            EngineLoop.Frames(30);
            const string login = "Cameras/LoginScreenCamera/LoginUI/";
            Line("click " + login + "LoginOptionsPanel/LoginButton");
            Line("type " + login + "LoginUserPanel/DesktopSection/UsernameInput sketcher");
            Line("type " + login + "LoginUserPanel/DesktopSection/PasswordInput sketch-pw");
            Assert.True(EngineLoop.RunUntil(() => Loaded(Player.EditorScene.Name) && ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted, 900), Dump());
            EngineLoop.Frames(30);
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
        /// flags and counters get the values seen at the first boot, static events and object references are emptied (the event
        /// services' tables are cleared by the reset itself: ClearEventServicesOnReset).
        /// </summary>
        static void ResetStatics()
        {
            const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            var app = typeof(DrawingManager).Assembly;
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
        }

        /// <summary>Each EngineLoop.Reset, in every area's tests, also empties the app's event services' tables (ME_EventService,
        /// PlanetCollabEventService...), as a new process has them.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ClearEventServicesOnReset() { EngineLoop.OnReset += ClearEventServices; }

        static void ClearEventServices()
        {
            foreach (var type in typeof(DrawingManager).Assembly.GetTypes())
                if (type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(Custom.PriorityEventService.PriorityEventServiceGeneric<>))
                    foreach (var table in new[] { "_events", "_typedEvents" })
                        ((System.Collections.IDictionary)type.BaseType.GetField(table, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        public static string Dump() { return string.Join("\n", Log); }

        /// <summary>Logs in and opens the module on a new sketch with the home screen's advanced-module button; waits until it is open.</summary>
        public static void OpenNewSketch()
        {
            BootToHome();
            Line("click Cameras/PopupsCamera/HomeMenu/TopBar/DesignTab");
            Line("click StartRoot/FreeDesignPanel/ModularButtons/advancedModularUIBtn");
            WaitUntilOpen();
            // A new sketch opens with the beginner's guide, which a click beside its message closes.
            Assert.True(EngineLoop.RunUntil(() => Doozy.Engine.UI.UIPopup.VisiblePopups.Any(p => p.PopupName == "SketchBeginnerGuidePopup"), 300), Dump());
            Line("click PopupCanvas/SketchBeginnerGuidePopup");
            Assert.False(Custom.Tool.PopupGenerator.IsPopupDisplaying, Dump());
        }

        static void WaitUntilOpen()
        {
            Assert.True(EngineLoop.RunUntil(() => DrawingManager.IsAdvanceModuleActive && DrawingManager.CurrentSketchState == SketchStateType.Move3DShape, 900), Dump());
        }

        /// <summary>Opens the module on a design in a mode, as the gallery's open and image buttons and the product creator do; returns what the loader hands back.</summary>
        public static object Open(DesignInfo design, AdvanceModuleMode mode = AdvanceModuleMode.Default)
        {
            bool opened = false;
            object result = null;
            var config = new CyneRa.Common.AdvanceModuleConfig
            {
                isEnable = true, entryType = SketchModularEntryType.FromExistingDesign,
                moduleMode = mode, targetDesign = design, postProcessAction = r => { result = r; opened = true; }
            };
            CyneRa.Utilities.ME_EventService.TriggerEvent("ME_OnInitializingSubModule",
                new Custom.PriorityEventService.CustomEventData(new CyneRa.Common.SubModuleConfigs(CyneRa.Common.AdvanceModuleLoader.StateName, config)));
            Assert.True(EngineLoop.RunUntil(() => opened, 900), Dump());
            return result;
        }

        /// <summary>Leaves the module with its exit button: saves and leaves, or leaves without saving and confirms.</summary>
        public static void Close(bool allowSave)
        {
            UntilDisposed(() =>
            {
                Line("click " + Canvas + "ExitButton");
                // The exit popup waits in the popup queue while a toast (the save's) still shows.
                Assert.True(EngineLoop.RunUntil(() => Custom.Tool.PopupGenerator.IsPopupOpened("SketchExitPopup"), 300), Dump());
                Line(allowSave ? "click PopupCanvas/SketchExitPopup/SaveAndExitButton" : "click PopupCanvas/SketchExitPopup/ExitWithoutSavingButton");
                if (!allowSave) Line("click PopupCanvas/SketchMessagePopup/YesButton/_YesBtn");
            });
        }

        /// <summary>Disposes the module opened in a mode, as the gallery does once the picture is kept and the product creator once its work is done.</summary>
        public static void Dispose(AdvanceModuleMode mode)
        {
            var config = new CyneRa.Common.AdvanceModuleConfig { moduleMode = mode };
            UntilDisposed(() => CyneRa.Utilities.ME_EventService.TriggerEvent("ME_OnDisposingSubmodule",
                new Custom.PriorityEventService.CustomEventData(new CyneRa.Common.SubModuleConfigs(CyneRa.Common.AdvanceModuleLoader.StateName, config))));
        }

        /// <summary>Runs the action and waits until the loader reports the module disposed (its scene unloaded and the scene manager ready to open it again).</summary>
        static void UntilDisposed(System.Action action)
        {
            bool disposed = false;
            UnityEngine.Events.UnityAction<Custom.PriorityEventService.CustomEventData> onDisposed = d => disposed |= d?.CustomStringData == CyneRa.Common.AdvanceModuleLoader.StateName;
            CyneRa.Utilities.ME_EventService.AddListener("ME_OnSubModuleDisposed", onDisposed);
            action();
            try { Assert.True(EngineLoop.RunUntil(() => disposed, 900), Dump()); }
            finally { CyneRa.Utilities.ME_EventService.RemoveListener("ME_OnSubModuleDisposed", onDisposed); }
            Assert.False(Loaded(Player.AdvanceModuleScene.Name));
        }

        /// <summary>Draws a rectangle on the ground plane, finishes the sketch and extrudes the polygon to a height with the extrude tool and its panel.</summary>
        public static SolidShape DrawAndExtrudeBox(Vector3 corner, Vector3 oppositeCorner, float height)
        {
            BeginSketchOnGroundPlane();
            Tool2D("Rectangle");
            Drag(corner, (corner + oppositeCorner) / 2, oppositeCorner);
            FinishSketch();
            ToolButton(SketchStateType.Extrude);
            Click((corner + oppositeCorner) / 2);
            var extrude = (global::Sketch.Core.FSM.SketchDrawingState_HeightExtrude)DrawingManager.SketchStateHandler.CurrentState;
            Assert.NotNull(extrude.TargetSolidShape);
            // The panel's height, in millimetres (a sketch unit is a centimetre).
            Line("type " + Canvas + "StereoView/ToolBarLeft/SideDrawer/ExtrudePanel/_inputHeightField " + (height * 10).ToString(System.Globalization.CultureInfo.InvariantCulture));
            EngineLoop.Frames(5);
            var solid = extrude.TargetSolidShape;
            // The tool is turned off again: the view goes back to moving shapes.
            ToolButton(SketchStateType.Extrude);
            return solid;
        }

        /// <summary>The sketch button, then the XZ plane in the plane-selection popup; waits for the 2D view.</summary>
        public static void BeginSketchOnGroundPlane()
        {
            Line("click " + Canvas + "StereoView/SketchButton");
            Line("click PopupCanvas/SketchSurfaceSelectionPopup/_xzPlaneBtn");
            Assert.True(EngineLoop.RunUntil(() => DrawingManager.CurrentSketchState == SketchStateType.Move2DPoint, 200, TransitionDeltaTime), Dump());
        }

        /// <summary>The finish-sketch button; waits for the 3D view.</summary>
        public static void FinishSketch()
        {
            Line("click " + Canvas + "SketchView/FinishSketchButton");
            Assert.True(EngineLoop.RunUntil(() => SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState), 200, TransitionDeltaTime), Dump());
        }

        /// <summary>A 2D drawing tool's button (Move, Line, Spline, Rectangle, Circle, Polygon, Scale).</summary>
        public static void Tool2D(string name) { BarButton("SketchView/ToolBarLeft", name + "Button"); }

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
        public static void ToolButton(SketchStateType tool)
        {
            BarButton("StereoView/ToolBarLeft", tool + "Button");
            EngineLoop.Frame();
        }

        /// <summary>The 3D right toolbar's button (undo, redo, delete, hierarchy, ...).</summary>
        public static void RightToolBarButton(string key)
        {
            BarButton("StereoView/ToolBarRight", key + "Button");
            EngineLoop.Frame();
        }

        /// <summary>A toolbar's button, in its group's items: the group's icon first while the group is closed, as a user opens it.</summary>
        static void BarButton(string bar, string name)
        {
            var group = Player.Commands.FindPath(Canvas + bar).GetComponentsInChildren<Transform>(true).First(t => t.name == name).parent.parent;
            if (!group.GetComponent<Custom.ExpendableButton.CustomExpendableButton>().IsExpanded)
            {
                Line("click " + Canvas + bar + "/" + group.name + "/Icon");
                EngineLoop.RunFor(0.5f);
            }
            Line("click " + Canvas + bar + "/" + group.name + "/Items/" + name);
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
