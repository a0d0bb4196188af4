using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The advance module (sketch) scene, opened additively by AdvanceModuleLoader on
    /// ME_OnInitializingSubModule: the scene singletons (drawing manager with its state, design-data and
    /// snapshot handlers, records, shortcuts, cameras, input, UI, dimensions, constraints, selection,
    /// drawing resources, outline effect), the default XZ drawing plane (tagged "DrawingSurface", with a
    /// collider), the shape canvas and the prefab templates the module instantiates (control point,
    /// edge, polygon, solid), kept inactive under a "Templates" root.
    /// </summary>
    public static class AdvanceModuleScene
    {
        public const string Name = "Maker3D_AdvanceModuleScene";

        public static void Build(Scene scene)
        {
            var root = Make("AdvanceModule");
            var managers = Make("Managers", root.transform);
            // Prefab templates, inactive so they only live through Instantiate.
            var templates = Make("Templates", root.transform, false);

            var stateHandler = Add(managers, "Sketch.Core.SketchStateHandler");
            var dataHandler = Add(managers, "Sketch.Core.SketchDesignDataHandler");
            var snapshotHandler = Add(managers, "Sketch.Core.SketchSnapshotHandler");
            Component Manager(string typeName) => Add(Make(typeName.Substring(typeName.LastIndexOf('.') + 1), managers.transform), typeName);
            foreach (var typeName in new[] { "Sketch.Core.SketchRecordsManager", "Sketch.Core.SketchInputManager", "Sketch.Core.GraphNodeConstraintManager" })
                Manager(typeName);
            // The keyboard shortcuts: the last key is pressed while the others are held.
            var shortcuts = Manager("Sketch.Core.SketchKeyboardShortcutService");
            var shortcutType = Find("Sketch.Core.KeyboardShortcutRef");
            if (shortcuts != null && shortcutType != null)
            {
                var table = (System.Collections.IDictionary)Get(shortcuts, "candidateShortcutEvents");
                foreach (var (eventName, keys) in new[]
                {
                    ("SketchEvent_Undo", new[] { KeyCode.LeftControl, KeyCode.Z }), ("SketchEvent_Redo", new[] { KeyCode.LeftControl, KeyCode.Y }),
                    ("SketchEvent_Delete", new[] { KeyCode.Delete }), ("SketchEvent_SaveDesign", new[] { KeyCode.LeftControl, KeyCode.S }),
                    ("SketchEvent_Clone3DShape", new[] { KeyCode.LeftControl, KeyCode.D })
                })
                {
                    var shortcut = System.Activator.CreateInstance(shortcutType);
                    Set(shortcut, "shortCuts", new List<KeyCode>(keys));
                    Set(shortcut, "triggeredActionStr", eventName);
                    table[eventName] = shortcut;
                }
            }
            var outline = Manager("Sketch.Rendering.ScreenSpaceOutlineEffect");
            if (outline != null)
            {
                Set(outline, "_silhouetteShader", Shader.Find("Hidden/Silhouette"));
                Set(outline, "_screenSpaceOutlineShader", Shader.Find("Hidden/ScreenSpaceOutline"));
            }
            var visualDimensions = Manager("Sketch.Core.VisualDimensionsManager");
            if (visualDimensions != null)
                Set(visualDimensions, "_visualLineEditableDimensionsPrefab", DimensionTemplate(templates.transform, "Sketch.Components.VisualLineEditableDimensions"));
            var graphDimensions = Manager("Sketch.Core.GraphDimensionManager");
            if (graphDimensions != null)
                Set(graphDimensions, "_visualLineConstraintPrefab", DimensionTemplate(templates.transform, "Sketch.Components.VisualLineConstraint"));

            // Cameras: the 2D sketch camera and the 3D (stereo) camera, each with a physics raycaster, and the UI canvas camera.
            var cameras = Make("Cameras", root.transform);
            var sketchCamera = Make("SketchCamera", cameras.transform).AddComponent<Camera>();
            sketchCamera.orthographic = true;
            sketchCamera.transform.position = new Vector3(0f, 20f, 0f);
            sketchCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            var stereoCamera = Make("StereoCamera", cameras.transform).AddComponent<Camera>();
            stereoCamera.transform.position = new Vector3(0f, 10f, -10f);
            stereoCamera.transform.LookAt(Vector3.zero);
            // Both are tagged MainCamera: the manager keeps one enabled, which Camera.main then gives.
            sketchCamera.tag = stereoCamera.tag = "MainCamera";
            // Both draw the module's layer alone (its lines are drawn for them on "3DScene"), so their raycasters see nothing of the other scenes.
            sketchCamera.cullingMask = stereoCamera.cullingMask = LayerMask.GetMask("3DScene");
            var uiCamera = Make("UICamera", cameras.transform).AddComponent<Camera>();
            // The gesture toolkit's detector, which turns mouse input into the gesture events the 2D tools listen to.
            Make("Gesture", root.transform).AddComponent<IT_Gesture>();
            var cameraManager = Add(Make("SketchCameraManager", cameras.transform), "Sketch.Core.SketchCameraManager");
            if (cameraManager != null)
            {
                Set(cameraManager, "_sketchCamera", sketchCamera);
                Set(cameraManager, "_stereoCamera", stereoCamera);
                Set(cameraManager, "_sketchCamRaycaster", Add(sketchCamera.gameObject, "UnityEngine.EventSystems.PhysicsRaycaster"));
                Set(cameraManager, "_stereoCamRaycaster", Add(stereoCamera.gameObject, "UnityEngine.EventSystems.PhysicsRaycaster"));
                Set(cameraManager, "_sketchCamController", Add(stereoCamera.gameObject, "Sketch.Core.Cam.SketchCameraController"));
                Set(cameraManager, "_transformGizmo3D", Add(stereoCamera.gameObject, "RuntimeGizmos.TransformGizmo3D"));
                Set(cameraManager, "_transformGizmo2D", Add(sketchCamera.gameObject, "RuntimeGizmos.TransformGizmo2D"));
                var viewCube = Add(Make("ViewCube", cameras.transform), "Sketch.Tool.SketchViewCubeManager");
                if (viewCube != null)
                {
                    // The cube and its camera stand apart from the drawing: the camera takes the stereo camera's place about the cube
                    // (its orbit target, read from the orbit state) and draws it over the drawing in the screen's top-right corner,
                    // where its raycaster lets a press reach the cube.
                    viewCube.transform.position = new Vector3(0f, -1000f, 0f);
                    var cube = Make("ViewCubeVisual", viewCube.transform);
                    cube.AddComponent<BoxCollider>();
                    var cubeCamera = Make("ViewCubeCamera", viewCube.transform).AddComponent<Camera>();
                    cubeCamera.fieldOfView = 10f;
                    cubeCamera.depth = 1f;
                    Add(cubeCamera.gameObject, "UnityEngine.EventSystems.PhysicsRaycaster");
                    Set(viewCube, "_viewCubeVisualCamera", cubeCamera);
                    Set(viewCube, "_colliderListener", Add(cube, "Custom.Tool.ColliderListener"));
                    Set(viewCube, "_viewCubeFollowCamera", stereoCamera);
                    Set(viewCube, "_viewCubeVisualRoot", cube.transform);
                }
                Set(cameraManager, "_sketchViewCubeManager", viewCube);
                Set(cameraManager, "_sketchPlaneLine", Add(Make("SketchPlaneLine", cameras.transform), "Custom.Tool.SketchPlaneLine"));
            }
            // The camera states the controller switches to, registered by id (orbit for 3D, top-down for 2D).
            RegisterCamera(stereoCamera, "StereoOrbitCamera", "Custom.Tool.CustomOrbitSettingProfile");
            RegisterCamera(sketchCamera, "SketchCamera", "Custom.Tool.CustomTopDownSettingProfile");

            var ui = MakeUI("AdvanceModuleCanvas", root.transform);
            var uiManager = Add(ui, "Sketch.UI.AdvanceModuleUIManager");
            if (uiManager != null)
            {
                Set(uiManager, "_masterCanvas", ui.AddComponent<Canvas>());
                Set(uiManager, "_masterCanvasCam", uiCamera);
            }
            // The canvas's raycaster, which finds its UI under the pointer for the event system (a tool button's tooltip shows on
            // hover), and the module's own tooltip manager (a manager after the first, here the persistent scene's, removes itself).
            ui.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            PersistentScene.Tooltip(ui.transform, "Sketch.Core.SketchTooltipManager");

            // Scene roots the drawing manager parents generated objects under.
            var parentRoot = Make("SketchRoot", root.transform);
            var surfacesRoot = Make("Surfaces", parentRoot.transform);
            var polygons = Make("PolygonShapes", parentRoot.transform);

            var canvas = Make("SketchShapeCanvas", parentRoot.transform);
            var shapeCanvas = Add(canvas, "Sketch.Components.SketchShapeCanvas");
            if (dataHandler != null) Set(dataHandler, "_sketchShapeCanvas", shapeCanvas);

            // The three default planes, in the order the plane-selection popup numbers them: XZ, XY, YZ.
            var defaultPlanes = new List<Component>();
            foreach (var (planeName, normal, id) in new[] { ("XZ", Vector3.up, "1"), ("XY", Vector3.back, "2"), ("YZ", Vector3.right, "3") })
            {
                var plane = MakeSurface("DefaultPlane_" + planeName, surfacesRoot.transform, true);
                if (plane == null) continue;
                plane.transform.rotation = Quaternion.FromToRotation(Vector3.up, normal);
                Set(plane, "_defaultPlaneUniqueId", id);
                defaultPlanes.Add(plane);
            }

            var drawingManager = Add(managers, "Sketch.Core.DrawingManager");
            if (drawingManager != null)
            {
                Set(drawingManager, "_sketchStateHandler", stateHandler);
                Set(drawingManager, "_sketchDesignDataHandler", dataHandler);
                Set(drawingManager, "_sketchSnapshotHandler", snapshotHandler);
                Set(drawingManager, "_defaultPlaneSurfaces", defaultPlanes);
                Set(drawingManager, "_parentRoot", parentRoot.transform);
                Set(drawingManager, "_surfacesRoot", surfacesRoot.transform);
                // The solids live under the shape canvas: the canvas re-creates them there and rotations re-parent them to it.
                Set(drawingManager, "_solidObjectsParentRoot", canvas.transform);
                Set(drawingManager, "_polygonShapesParentRoot", polygons.transform);
            }

            var resources = Manager("Sketch.Components.UI.SketchDrawingResourceManager");
            if (resources != null)
            {
                Set(resources, "_controlPointPrefab", MakeControlPoint(templates.transform));
                Set(resources, "_edgePrefab", MakeWithMesh("EdgeTemplate", templates.transform, "Sketch.Components.SketchSceneEdge", "Edge", "Sketch.UI.ContextWheel.SketchEdgeInteractable", "parentEdge"));
                Set(resources, "_polygonPrefab", MakeWithMesh("PolygonTemplate", templates.transform, "Sketch.Components.PolygonShape", "SplinePolygon", "Sketch.UI.ContextWheel.SketchPolygonInteractable", "parentPolygon"));
                Set(resources, "_solidPrefab", MakeWithMesh("SolidTemplate", templates.transform, "Sketch.Components.SolidShape", "SplineSolid", "Sketch.UI.ContextWheel.SketchSolidInteractable", "parentSolidShape"));
                Set(resources, "_sketchSurfaceTemplatePrefab", MakeSurface("SurfaceTemplate", templates.transform, false)?.gameObject);
                Set(resources, "_touchPulse", Make("TouchPulse", root.transform, false));
                Set(resources, "_pivotPoint", Make("PivotPointTemplate", templates.transform));
                Set(resources, "_magnetIndicatorPrefab", Make("MagnetIndicatorTemplate", templates.transform));
                Set(resources, "_alignmentBoundsGizmoPrefab", Template("AlignmentBoundsGizmoTemplate", templates.transform, "Sketch.Tool.AlignmentTool.AlignmentBoundsGizmo"));
                // The arrow, picked by its tag on the module's layer: its collider stands up from the face it is put on, along its forward axis.
                var arrow = Make("DraggableArrow", root.transform, false);
                arrow.tag = "DraggableArrow";
                arrow.layer = LayerMask.NameToLayer("3DScene");
                var arrowCollider = arrow.AddComponent<BoxCollider>();
                (arrowCollider.center, arrowCollider.size) = (new Vector3(0f, 0f, 0.5f), new Vector3(0.2f, 0.2f, 1f));
                var draggableArrow = Add(arrow, "Sketch.Components.UI.DraggableArrow");
                var arrowRenderer = arrow.AddComponent<MeshRenderer>();
                arrowRenderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "DraggableArrow" };
                Set(draggableArrow, "arrow", arrowRenderer);
                Set(resources, "_draggableArrow", draggableArrow);
                Set(resources, "_extrudeArrow", Add(Make("ExtrudeArrow", root.transform, false), "Sketch.Components.UI.LinefyArrow"));
                var ruler2D = Add(Make("Sketch2DRuler", root.transform), "Sketch.Core.Sketch2DRulerService");
                Set(resources, "_sketch2DRulerService", ruler2D);
                // The 2D ruler's width and height lines, and the 3D ruler's lines: a scaled solid's width, height and depth, a moved
                // one's distances along the axes, a turned one's angle.
                Set(ruler2D, "_widthLine", RulerLine("WidthLine", ruler2D.transform, "X: {0:F2}"));
                Set(ruler2D, "_heightLine", RulerLine("HeightLine", ruler2D.transform, "Y: {0:F2}"));
                var ruler3D = Add(Make("RulerTool", root.transform), "Sketch.Core.SketchRulerToolService");
                var names3D = new[] { "Width", "Height", "Depth", "MovementX", "MovementY", "MovementZ", "Rotation" };
                var lines3D = System.Array.CreateInstance(Find("Sketch.Core.SketchRulerDimensionLine"), names3D.Length);
                for (int i = 0; i < names3D.Length; i++)
                    lines3D.SetValue(RulerLine(names3D[i] + "Line", ruler3D.transform), i);
                Set(ruler3D, "_dimensionLines", lines3D);
                foreach (var material in new[] { "_polyDefaultShapeMaterial", "_polyInactiveShapeMaterial", "_solidDefaultShapeMaterial", "_transparentDefaultShapeMaterial",
                                                 "_solidInactiveShapeMaterial", "_bevelEdgeHoverMaterial", "_bevelEdgeSeeThroughMaterial" })
                    Set(resources, material, new Material(Shader.Find("Standard")) { name = material.TrimStart('_') });
            }

            // The module's popups, as Doozy's popup database holds them.
            foreach (var (popupName, typeName) in new[] { ("SketchSurfaceSelectionPopup", "Sketch.UI.SketchSurfaceSelectionPopupUI"), ("SketchMessagePopup", "Sketch.UI.SketchMessagePopupUI"),
                                                         ("SketchExitPopup", "Sketch.UI.SketchExitPopupUI"), ("SketchBeginnerGuidePopup", "Sketch.UI.SketchBeginnerGuidePopupUI"),
                                                         ("SketchTutorialPopup", "Sketch.UI.SketchTutorialPopupUI") })
            {
                var popup = Template(popupName, templates.transform, typeName);
                // The message, exit, guide and tutorial popups' texts are localised: the exit popup's and the guide's by their keys, the
                // message and tutorial popups' set by the code that opens them.
                var keys = popupName == "SketchExitPopup" ? new[] { ("_headerText", "SketchExitPopupTitle"), ("_messageText", "SketchExitPopupMessage") }
                         : popupName == "SketchMessagePopup" || popupName == "SketchTutorialPopup" ? new[] { ("_headerText", (string)null), ("_messageText", null) }
                         : popupName == "SketchBeginnerGuidePopup" ? new[] { ("_messageText", "SketchBeginnerGuideMessage") } : new (string, string)[0];
                foreach (var (field, key) in keys)
                {
                    var text = MakeUI(field.TrimStart('_'), popup.transform);
                    Set(popup.GetComponent(Find(typeName)), field, text.AddComponent<TMPro.TextMeshProUGUI>());
                    var localised = Add(text, "SmartLocalization.Editor.LocalisedTextExtension");
                    if (key != null) Set(localised, "initialKey", key);
                    else Set(localised, "ignoreKeyChanges", true);
                }
                // The exit popup's buttons, in the order its handler numbers them: stay, leave without saving, save and leave; and
                // the keys of the confirmation it asks before leaving without saving.
                if (popupName == "SketchExitPopup")
                {
                    var buttons = new List<UnityEngine.UI.Button>();
                    foreach (var button in new[] { "DontExitButton", "ExitWithoutSavingButton", "SaveAndExitButton" })
                        buttons.Add(MakeUI(button, popup.transform).AddComponent<UnityEngine.UI.Button>());
                    Set(popup.GetComponent(Find(typeName)), "_optionBtns", buttons);
                    Set(popup.GetComponent(Find(typeName)), "_confirmTitleLocaliseKey", "DialogTitle10");
                    Set(popup.GetComponent(Find(typeName)), "_reallyQuitLocaliseKey", "SketchExitWithoutSavingMessage");
                }
                // The message popup's answers, each in a holder of its own, which the popup shows or hides: OK, or Yes and No.
                if (popupName == "SketchMessagePopup")
                    foreach (var (holder, field) in new[] { ("OKButton", "_OKBtn"), ("YesButton", "_YesBtn"), ("NoButton", "_NoBtn") })
                        Set(popup.GetComponent(Find(typeName)), field, MakeUI(field, MakeUI(holder, popup.transform).transform).AddComponent<UnityEngine.UI.Button>());
                // The tutorial popup's close (shown in its mode 2) and its list of measurement units.
                if (popupName == "SketchTutorialPopup")
                {
                    Set(popup.GetComponent(Find(typeName)), "_CloseBtn", MakeUI("CloseButton", popup.transform).AddComponent<UnityEngine.UI.Button>());
                    var units = MakeUI("MeasurementUnitDropdown", popup.transform).AddComponent<TMPro.TMP_Dropdown>();
                    units.captionText = MakeUI("Label", units.transform).AddComponent<TMPro.TextMeshProUGUI>();
                    Set(popup.GetComponent(Find(typeName)), "_measurementUnitDropdown", units);
                }
                // The beginner guide closes on a click beside its message.
                if (popupName == "SketchBeginnerGuidePopup") popup.GetComponent<Doozy.Engine.UI.UIPopup>().HideOnClickOverlay = true;
                Doozy.Engine.UI.UIPopup.RegisterPopup(popupName, popup);
            }

            BuildPanels(ui, templates.transform);

            // The module's objects live on the project's "3DScene" layer, which its raycasts mask.
            int sceneLayer = LayerMask.NameToLayer("3DScene");
            foreach (var branch in new[] { parentRoot, templates })
                foreach (var t in branch.GetComponentsInChildren<Transform>(true))
                    t.gameObject.layer = sceneLayer;

            // What the scene file gives every other serialized reference (engine and package objects, empty lists); a localised
            // label is a text with its localisation component.
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                foreach (var field in component.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if ((field.FieldType.Name == "LocalizedTextExtension" || field.FieldType.Name == "LocalisedTextExtension") && Get(component, field.Name) as Object == null)
                    {
                        var label = MakeUI(field.Name.TrimStart('_'), component.transform);
                        label.AddComponent<TMPro.TextMeshProUGUI>();
                        Set(component, field.Name, label.AddComponent(field.FieldType));
                    }
                // (The canvas's text object and the view cube's orbit target stay unset: the text tool makes it from the home
                // references' one, the view cube reads the orbit state's.)
                SceneReferences.Fill(component, 1, "Text3d", "_orbitTargetTransform");
            }
        }

        /// <summary>
        /// The module's UI: the 3D and 2D views, which Doozy's graph shows one at a time on the module's game events, the mode
        /// switch and the exit, the 2D view's toolbars, the 3D view's left toolbar with a button per tool and the tool panels it opens,
        /// the right toolbar (undo, redo, delete, visibility, zoom, the tutorial, the hierarchy panel), the
        /// hierarchy panel with its item template, and the context wheel spawner with the solid's wheel (clone, remove, sketch on its
        /// face, info), which the drawn objects' interactables open through the shared event notifier.
        /// </summary>
        static void BuildPanels(GameObject canvas, Transform templates)
        {
            // The two views: the 3D (stereo) view, whose "sketch" button begins a sketch, and the 2D (sketch) view, whose
            // "finish sketch" button ends it; the exit button leaves the module. Doozy views of the "SketchViews", in the scene from
            // its start (their scripts awake), hidden at the start and inactive while hidden.
            var views = new List<Doozy.Engine.UI.UIView>();
            foreach (var viewName in new[] { "StereoView", "SketchView" })
            {
                var view = MakeUI(viewName, canvas.transform).AddComponent<Doozy.Engine.UI.UIView>();
                view.ViewCategory = "SketchViews";
                view.ViewName = viewName;
                var atStart = typeof(Doozy.Engine.UI.UIView).GetField("BehaviorAtStart");
                atStart.SetValue(view, System.Enum.Parse(atStart.FieldType, "Hide"));
                view.DisableGameObjectWhenHidden = true;
                views.Add(view);
            }
            var stereoView = views[0].gameObject;
            var sketchView = views[1].gameObject;
            // Doozy's graph of the "SketchViews": the game event Show{View} shows that view and hides the other (the empty view hides both).
            foreach (var viewName in new[] { "StereoView", "SketchView", "EmptyView" })
            {
                var listener = canvas.AddComponent<Doozy.Engine.GameEventListener>();
                listener.GameEvent = "Show" + viewName;
                listener.Event.AddListener(() => { foreach (var view in views) if (view.ViewName == viewName) view.Show(); else view.Hide(); });
            }
            foreach (var (parent, name, mode) in new[] { (stereoView, "SketchButton", "Sketch"), (sketchView, "FinishSketchButton", "Stereo") })
            {
                var switcher = Add(MakeUI(name, parent.transform), "Sketch.UI.AdvanceModule_ModeSwitcherUI");
                if (switcher == null) continue;
                Set(switcher, "_mode", System.Enum.Parse(Find("Sketch.Core.AdvanceModuleModeType"), mode));
                Set(switcher, "_canInteractBtn", switcher.gameObject.AddComponent<UnityEngine.UI.Button>());
            }
            var exit = Add(MakeUI("ExitButton", canvas.transform), "Sketch.UI.AdvanceModule_ExitButtonUI");
            if (exit != null) Set(exit, "_quitBtn", exit.gameObject.AddComponent<UnityEngine.UI.Button>());

            // The 2D toolbars: the drawing tools (move points, line, spline, rectangle, circle, polygon, scale), each with its
            // panel, and the right bar (undo, redo, delete, snap, zoom, tutorial).
            var sketchLeft = Add(MakeUI("ToolBarLeft", sketchView.transform), "Sketch.UI.SketchView_ToolBarLeftUI");
            if (sketchLeft != null)
                foreach (var (group, tool, name, panelType) in new[]
                {
                    ("Draw", "Line", "Line", "Sketch.UI.SketchView_LineToolPanelUI"), ("Draw", "Spline", "Spline", "Sketch.UI.SketchView_SplinePanelUI"),
                    ("Draw", "Rectangle", "Rectangle", "Sketch.UI.SketchView_RectangleToolPanelUI"), ("Draw", "Circle", "Circle", "Sketch.UI.SketchView_CircleToolPanelUI"),
                    ("Draw", "Polygon", "Polygon", "Sketch.UI.SketchView_PolygonToolPanelUI"),
                    ("Edit", "None", "Move", "Sketch.UI.SketchView_MoveToolPanelUI"), ("Edit", "Scale", "Scale", "Sketch.UI.SketchView_ScaleToolPanelUI")
                })
                {
                    var panel = ToolButton(sketchLeft, group, "SketchToolModeType." + tool, name, panelType);
                    // The panel's message, its title and text (localised texts, which the panel sets itself), in the message panel its
                    // ShowMessage shows. A drawing panel's button panel, which its ShowButton shows, holds the delete and deselect-all
                    // buttons it has no use for (the move and scale panels show theirs, the line and spline their finish in its row).
                    var messagePanel = MakeUI("MessagePanel", panel.transform, false);
                    Set(panel, "_messagePanel", messagePanel);
                    if (tool != "None" && tool != "Scale")
                    {
                        var buttonPanel = MakeUI("ButtonPanel", panel.transform, false);
                        Set(panel, "_buttonPanel", buttonPanel);
                        Set(panel, "_deselectAllButton", MakeUI("DeselectAllButton", buttonPanel.transform).AddComponent<UnityEngine.UI.Button>());
                        if (tool != "Line" && tool != "Spline") Set(panel, "_button", MakeUI("Button", buttonPanel.transform).AddComponent<UnityEngine.UI.Button>());
                    }
                    foreach (var field in new[] { "_messageTitle", "_message" })
                    {
                        var text = MakeUI(field.TrimStart('_'), messagePanel.transform);
                        Set(panel, field, text.AddComponent<TMPro.TextMeshProUGUI>());
                        Set(Add(text, "SmartLocalization.Editor.LocalisedTextExtension"), "ignoreKeyChanges", true);
                    }
                    // The polygon panel's properties, which it shows: the drop-down of side counts, read from each option's text.
                    if (tool == "Polygon")
                    {
                        var properties = MakeUI("PropertyPanel", panel.transform);
                        Set(panel, "_propertyPanel", properties);
                        var sides = MakeUI("NumberOfSides", properties.transform).AddComponent<TMPro.TMP_Dropdown>();
                        sides.AddOptions(new List<string> { "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" });
                        Set(panel, "_numberOfPolygonSides", sides);
                    }
                    // The line and spline panels show and hide their finish button by the row it sits in.
                    if (tool == "Line" || tool == "Spline")
                        Set(panel, "_button", MakeUI("FinishButton", MakeUI("FinishRow", panel.transform).transform).AddComponent<UnityEngine.UI.Button>());
                }
            var sketchRight = Add(MakeUI("ToolBarRight", sketchView.transform), "Sketch.UI.SketchView_ToolBarRightUI");
            if (sketchRight != null)
                foreach (var key in new[] { "undo", "redo", "delete", "snap", "zoomin", "zoomout", "info" })
                    ToolButton(sketchRight, key == "zoomin" || key == "zoomout" || key == "info" ? "View" : "Edit", key, key, null);

            var leftBar = Add(MakeUI("ToolBarLeft", stereoView.transform), "Sketch.UI.StereoView_ToolBarLeftUI");
            if (leftBar != null)
            {
                foreach (var (groupName, tool, panelType) in new[]
                {
                    ("Transform", "Move3DShape", "Sketch.UI.StereoView_MoveToolPanelUI"), ("Transform", "Rotate3DShape", "Sketch.UI.StereoView_RotateToolPanelUI"),
                    ("Transform", "Scale3DShape", "Sketch.UI.StereoView_ScaleToolPanelUI"), ("Transform", "Clone", "Sketch.UI.StereoView_CloneToolPanelUI"),
                    ("Create", "Extrude", "Sketch.UI.StereoView_ExtrudeToolPanelUI"), ("Create", "AddPrimitiveSolid", "Sketch.UI.StereoView_AddSolidToolPanelUI"),
                    ("Create", "AddText", "Sketch.UI.StereoView_AddTextToolPanelUI"),
                    ("Modify", "Boolean3DShape", "Sketch.UI.StereoView_BooleanToolPanelUI"), ("Modify", "Bevel", "Sketch.UI.StereoView_BevelToolPanelUI"),
                    ("Modify", "Group3DShape", "Sketch.UI.StereoView_GroupToolPanelUI"), ("Modify", "Pattern3DShape", "Sketch.UI.StereoView_PatternUI"),
                    ("Modify", "Change3DShapeColor", "Sketch.UI.StereoView_ColorToolPanelUI"),
                    ("Arrange", "Magnet3DShape", "Sketch.UI.StereoView_MagnetToolPanelUI"), ("Arrange", "AlignmentTool", "Sketch.UI.StereoView_AlignmentToolPanelUI")
                })
                {
                    // The clone panel's key names no tool: its button shows the panel, which works in the move state.
                    var panelComponent = ToolButton(leftBar, groupName, tool == "Clone" ? tool : "SketchStateType." + tool, tool, panelType);
                    if (panelComponent == null) continue;
                    var panel = panelComponent.gameObject;
                    // The bevel panel shows and hides the rows its apply and change-shape buttons sit in, and the edge selection's
                    // badge with its edge count.
                    if (tool == "Bevel")
                    {
                        foreach (var (row, field) in new[] { ("ApplyRow", "_applyButton"), ("ChangeShapeRow", "_changeShapeButton") })
                            Set(panelComponent, field, MakeUI(field.TrimStart('_'), MakeUI(row, panel.transform).transform).AddComponent<UnityEngine.UI.Button>());
                        var edges = MakeUI("EdgeSelectionRoot", panel.transform);
                        Set(panelComponent, "_edgeSelectionRoot", edges);
                        Set(panelComponent, "_edgeCountText", MakeUI("EdgeCountText", edges.transform).AddComponent<TMPro.TextMeshProUGUI>());
                    }
                    // The primitives' panel: a button per basic mesh the app ships (copied from the button template under the
                    // panel's content), and the size, turn and tap position a placed primitive starts with. The meshes stand with
                    // their base on their origin, up being -z (the editor's); turned 90 degrees about x they stand up the module's
                    // +y, on its ground plane where a drag puts their origin. A tap puts the origin at the stored position, then
                    // turns the shape about its bounds' centre, which moves the origin half the shape's height down and back in z:
                    // the stored position is raised and set forward by as much, so a tapped primitive stands on the ground at the origin.
                    if (tool == "AddPrimitiveSolid")
                    {
                        var offsets = (System.Collections.IDictionary)Get(panelComponent, "ShapeTransformOffsetDict");
                        foreach (var meshId in new[] { "b62bcad7-6f4b-4a87-a035-620fb84134bf", "e4e8c0cc-c968-4de8-a9f2-12d50faaa365", "dceb7fdd-c735-4e9e-aaf9-676a7bb8700d",
                                                       "d3efc4ab-6eba-4592-9fbe-4e89b629ebea", "c4527e3e-4e0e-4d6c-9ac8-a98b6aca00e4", "b9328dac-1a06-43ad-8511-f13d8e106d3e",
                                                       "8e181106-ed89-4ce2-871b-1768b4884333", "8c295ab6-8b2f-47a6-8f83-24031e3e0f20", "6748fcf4-42dd-4a7f-a0a5-fc5845737bf9" })
                        {
                            // Half the placed height: 2 units high at scale 3 (the torus 0.6).
                            float half = meshId == "8c295ab6-8b2f-47a6-8f83-24031e3e0f20" ? 0.9f : 3f;
                            offsets[meshId] = new global::Sketch.UI.TransformSerializableDictionary.TransformOffset { Position = new Vector3(0f, half, half), Rotation = new Vector3(90f, 0f, 0f), Scale = 3f };
                        }
                        var primitiveButton = Template("PrimitiveButton", templates, "Sketch.UI.StereoView_PrimitiveFakeDraggableItemUI");
                        Set(primitiveButton.GetComponent(Find("Sketch.UI.StereoView_PrimitiveFakeDraggableItemUI")), "_localEventTrigger", primitiveButton.AddComponent<UnityEngine.EventSystems.EventTrigger>());
                        Set(panelComponent, "_buttonPrefab", primitiveButton);
                        Set(panelComponent, "_meshButtonScrollContent", MakeUI("Content", panel.transform));
                    }
                    // The alignment panel's toggles: one per axis and side (min, centre, max), named "Align{Axis}{Mode}", one on at a
                    // time; with the reference toggles (last selected, selection bounds), the offset fields and the confirm and cancel
                    // buttons they make the step shown once a shape is selected.
                    if (tool == "AlignmentTool")
                    {
                        var stepTwo = MakeUI("StepTwo", panel.transform);
                        Set(panelComponent, "_stepTwoSections", stepTwo);
                        var group = stepTwo.AddComponent<UnityEngine.UI.ToggleGroup>();
                        group.allowSwitchOff = true;
                        foreach (var field in new[] { "_toggleLastSelected", "_toggleSelectionBounds" })
                            Set(panelComponent, field, MakeUI(field.Substring(7) + "Toggle", stepTwo.transform).AddComponent<UnityEngine.UI.Toggle>());
                        ((UnityEngine.UI.Toggle)Get(panelComponent, "_toggleLastSelected")).SetIsOnWithoutNotify(true);
                        foreach (var axis in new[] { "X", "Y", "Z" })
                            Set(panelComponent, "_offset" + axis + "Field", MakeUI("Offset" + axis, stepTwo.transform).AddComponent<TMPro.TMP_InputField>());
                        foreach (var button in new[] { "Confirm", "Cancel" })
                            Set(panelComponent, "_" + button.ToLowerInvariant() + "Button", MakeUI(button + "Button", stepTwo.transform).AddComponent<UnityEngine.UI.Button>());
                        var bindingType = panelComponent.GetType().GetNestedType("AlignmentToggleBinding", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                        var bindings = System.Array.CreateInstance(bindingType, 9);
                        int index = 0;
                        foreach (var axis in new[] { "X", "Y", "Z" })
                            foreach (var mode in new[] { "Min", "Center", "Max" })
                            {
                                var binding = System.Activator.CreateInstance(bindingType);
                                var toggle = MakeUI("Align" + axis + mode, stepTwo.transform).AddComponent<UnityEngine.UI.Toggle>();
                                toggle.group = group;
                                Set(binding, "_toggle", toggle);
                                Set(binding, "_axis", System.Enum.Parse(Find("Sketch.Tool.AlignmentTool.AlignmentAxis"), axis));
                                Set(binding, "_mode", System.Enum.Parse(Find("Sketch.Tool.AlignmentTool.AlignmentMode"), mode));
                                bindings.SetValue(binding, index++);
                            }
                        Set(panelComponent, "_alignmentToggles", bindings);
                    }
                    // The magnet panel's second step: the snap point toggles (a chosen point, the face centre), the join depth
                    // field and the cancel button's row.
                    if (tool == "Magnet3DShape")
                    {
                        var snap = MakeUI("SnapPointSection", panel.transform);
                        Set(panelComponent, "_snapPointSection", snap);
                        foreach (var field in new[] { "_chooseToggle", "_faceCenterToggle" })
                            Set(panelComponent, field, MakeUI(field.Substring(1, 1).ToUpperInvariant() + field.Substring(2), snap.transform).AddComponent<UnityEngine.UI.Toggle>());
                        var depth = MakeUI("JoinDepthSection", panel.transform);
                        Set(panelComponent, "_joinDepthSection", depth);
                        Set(panelComponent, "_joinDepthInput", MakeUI("JoinDepthInput", depth.transform).AddComponent<TMPro.TMP_InputField>());
                        Set(panelComponent, "_joinDepthUnitLabel", MakeUI("JoinDepthUnit", depth.transform).AddComponent<TMPro.TextMeshProUGUI>());
                        Set(panelComponent, "_cancelBtn", MakeUI("CancelButton", MakeUI("CancelRow", panel.transform).transform).AddComponent<UnityEngine.UI.Button>());
                    }
                    // The pattern panel: its count and spacing labels take the keys the panel gives them through their localisation; the
                    // linear mode's section holds the axis buttons (each with its outline, fill and rings), the radial mode's the centre fields;
                    // the panel lays out its own rows (its fitter and layout group, which a change of mode rebuilds).
                    if (tool == "Pattern3DShape")
                    {
                        Set(panelComponent, "_contentSizeFitter", panel.AddComponent<UnityEngine.UI.ContentSizeFitter>());
                        Set(panelComponent, "_verticalLayoutGroup", panel.AddComponent<UnityEngine.UI.VerticalLayoutGroup>());
                        foreach (var field in new[] { "_countLabel", "_spacingLabel" })
                        {
                            var label = MakeUI(field.Substring(1, 1).ToUpperInvariant() + field.Substring(2), panel.transform);
                            Set(panelComponent, field, label.AddComponent<TMPro.TextMeshProUGUI>());
                            Add(label, "CyneRa.Common.LocalizedTextExtension");
                        }
                        var axes = MakeUI("AxisSection", panel.transform);
                        Set(panelComponent, "_axisSection", axes);
                        foreach (var axis in new[] { "x", "y", "z" })
                        {
                            var button = MakeUI(axis.ToUpperInvariant() + "AxisButton", axes.transform);
                            Set(panelComponent, "_" + axis + "AxisButton", button.AddComponent<UnityEngine.UI.Button>());
                            foreach (var part in new[] { "Outline", "Fill" })
                                Set(panelComponent, "_" + axis + "Axis" + part, MakeUI(part, button.transform).AddComponent<UnityEngine.UI.Image>());
                            foreach (var ring in new[] { "ActiveRing", "InactiveRing" })
                                Set(panelComponent, "_" + axis + "Axis" + ring, MakeUI(ring, button.transform));
                        }
                        // The selection screen, shown until a solid is chosen, holds its instruction.
                        var selection = MakeUI("SelectionScreen", panel.transform);
                        Set(panelComponent, "_selectionScreenRoot", selection);
                        Set(panelComponent, "_selectionInstructionText", MakeUI("SelectionInstruction", selection.transform).AddComponent<TMPro.TextMeshProUGUI>());
                        var radial = MakeUI("RadialSection", panel.transform, false);
                        Set(panelComponent, "_radialSection", radial);
                        foreach (var axis in new[] { "X", "Y", "Z" })
                            Set(panelComponent, "_center" + axis + "Input", MakeUI("Center" + axis + "Input", radial.transform).AddComponent<TMPro.TMP_InputField>());
                    }
                    // The colour picker takes a typed hex colour, as the picker's prefab wires its hex field.
                    if (tool == "Change3DShapeColor")
                    {
                        var picker = MakeUI("ColorPicker", panel.transform).AddComponent<FlexibleColorPicker>();
                        Set(panelComponent, "_localColorPicker", picker);
                        MakeUI("HexInput", picker.transform).AddComponent<TMPro.TMP_InputField>().onEndEdit.AddListener(picker.SubmitColorAsHex);
                    }
                    // The panels' choice toggles carry their colour visuals, which recolour a toggle's background and label from its isOn.
                    foreach (var (toggle, visual) in new[] { ("_localCoordinateToggle", "_localCoordinateVisual"), ("_worldCoordinateToggle", "_worldCoordinateVisual"),
                                                             ("_uniformScaleToggle", "_uniformScaleVisual"), ("_axisScaleToggle", "_axisScaleVisual"), ("_customScaleToggle", "_customScaleVisual"),
                                                             ("_chooseToggle", "_chooseToggleVisual"), ("_faceCenterToggle", "_faceCenterToggleVisual"),
                                                             ("_toggleLastSelected", "_lastSelectedReferenceVisual"), ("_toggleSelectionBounds", "_selectionBoundsReferenceVisual") })
                        if (panelComponent.GetType().GetField(visual, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                            ColorToggle(panelComponent, toggle, visual);
                    // A localised instruction label sits on a text of its own.
                    if (tool == "Group3DShape" || tool == "Magnet3DShape" || tool == "AlignmentTool")
                    {
                        var label = MakeUI("InstructionLabel", panel.transform);
                        label.AddComponent<TMPro.TextMeshProUGUI>();
                        Set(panelComponent, "_instructionLabel", Add(label, "CyneRa.Common.LocalizedTextExtension"));
                    }
                }
            }

            var rightBar = Add(MakeUI("ToolBarRight", stereoView.transform), "Sketch.UI.StereoView_ToolBarRightUI");
            var hierarchyPanel = MakeUI("HierarchyPanel", stereoView.transform, false);
            var hierarchy = Add(hierarchyPanel, "Sketch.UI.Hierarchy.SketchHierarchyPanel");
            if (rightBar != null)
            {
                foreach (var key in new[] { "undo", "redo", "delete", "hierarchy", "visibility", "zoomin", "zoomout", "info" })
                    ToolButton(rightBar, key == "undo" || key == "redo" || key == "delete" ? "Edit" : "View", key, key, null);
                Dictionary(rightBar, "_toolPanelsDictionary")["hierarchy"] = hierarchyPanel;
                // The visibility button's icon, one for each display mode in turn (the default, polygons highlighted, solids alone).
                var icons = new List<Sprite>();
                foreach (var mode in new[] { "DefaultMode", "HighlightPolygons", "ShowSolidShapesOnly" })
                    icons.Add(Sprite.Create(new Texture2D(1, 1) { name = "Visibility" + mode }, new Rect(0, 0, 1, 1), Vector2.zero));
                Set(rightBar, "_visibilityIcons", icons);
                var visibilityIcon = MakeUI("Image", ((GameObject)Dictionary(rightBar, "_toolBtnDictionary")["visibility"]).transform).AddComponent<UnityEngine.UI.Image>();
                visibilityIcon.sprite = icons[0];
            }
            if (hierarchy != null)
            {
                var item = Template("HierarchyItem", templates, "Sketch.UI.Hierarchy.HierarchyItemUI");
                // The row: its name label, the field a rename types into, the select toggle and the rename and eye buttons.
                var itemUI = item.GetComponent(Find("Sketch.UI.Hierarchy.HierarchyItemUI"));
                Set(itemUI, "_nameText", MakeUI("Name", item.transform).AddComponent<TMPro.TextMeshProUGUI>());
                Set(itemUI, "_nameInput", MakeUI("NameInput", item.transform).AddComponent<TMPro.TMP_InputField>());
                Set(itemUI, "_selectToggle", MakeUI("SelectToggle", item.transform).AddComponent<UnityEngine.UI.Toggle>());
                foreach (var field in new[] { "_renameButton", "_visibilityButton" })
                    Set(itemUI, field, MakeUI(field.TrimStart('_'), item.transform).AddComponent<UnityEngine.UI.Button>());
                Set(hierarchy, "_itemPrefab", item);
                Set(hierarchy, "_contentParent", MakeUI("Content", hierarchyPanel.transform).transform);
                Set(hierarchy, "_rootCanvas", canvas.GetComponent<Canvas>());
                var ghost = MakeUI("DragGhost", templates);
                ghost.AddComponent<TMPro.TextMeshProUGUI>();
                Set(hierarchy, "_dragGhostPrefab", ghost);
                Set(hierarchy, "_groupWrapperPrefab", Template("HierarchyGroupWrapper", templates, "Sketch.UI.Hierarchy.HierarchyGroupWrapper"));
            }

            // The context wheels: the spawner and the drawn objects' interactables share one event notifier.
            var notifier = Asset("Custom.PriorityEventService.EventNotifier", "SketchContextWheelNotifier");
            var spawner = Add(MakeUI("ContextWheelSpawner", canvas.transform), "Sketch.UI.ContextWheel.SketchContextWheelSpawner");
            if (spawner != null)
            {
                Set(spawner, "_localEventNotifier", notifier);
                Set(spawner, "_localBlackBoard", Asset("Custom.PriorityEventService.DataBlackboard", "SketchContextWheelBlackboard"));
                Set(spawner, "trackingCanvas", canvas.GetComponent<Canvas>());
                var wheelButton = Template("ContextWheelButton", templates, "Sketch.UI.SketchContextWheelButton");
                Set(wheelButton.GetComponent(Find("Sketch.UI.SketchContextWheelButton")), "m_button", wheelButton.AddComponent<UnityEngine.UI.Button>());
                // The solid's wheel, a control point's (its constraint, tangent and delete actions), a constraint's (edit, remove), an
                // edge's (add a point, a constraint, remove) and a sketch's (a closed polygon's: info, edit, delete).
                foreach (var kind in new[] { "Solid", "CPoint", "Constraint", "Edge", "Polygon" })
                {
                    var wheel = MakeUI(kind + "ContextWheel", templates);
                    var wheelComponent = Add(wheel, "Sketch.UI.ContextWheel.Sketch" + kind + "ContextWheel");
                    var wheelRoot = MakeUI("Root", wheel.transform);
                    Set(wheelComponent, "m_RectTransform", wheel.GetComponent<RectTransform>());
                    // It fades in from nothing on showing and out again on hiding (then it is gone).
                    var group = wheelRoot.AddComponent<CanvasGroup>();
                    group.alpha = 0f;
                    Set(wheelComponent, "rootCanvasGroup", group);
                    var fade = Add(wheelRoot, "Custom.Tool.FadeMoveTweener");
                    Set(fade, "tweenTarget", wheelRoot);
                    Set(fade, "tweenerType", global::Custom.Tool.TweenerType.Fade);
                    Set(fade, "endFadeValue", 1f);
                    Set(wheelComponent, "rootFadeTweener", fade);
                    Set(wheelComponent, "contextWheelButtonPrefab", wheelButton);
                    Dictionary(spawner, "_contextWheelPrefabDictionary")[kind] = wheel;
                }
            }
            // The solid's wheel: its data and one action asset per entry.
            var actionType = Find("Sketch.Data.ContextWheel.SolidContextWheelActionType");
            var actions = new List<ScriptableObject>();
            if (actionType != null)
                foreach (var action in new[] { "Clone", "RemoveSolid", "SketchSurface", "ShowInfo" })
                    actions.Add(Asset("Sketch.Data.ContextWheel.SketchSolidContextWheelAction", action, ("actionName", "ContextWheel" + action), ("actionType", System.Enum.Parse(actionType, action))));
            var solidWheel = Asset("Custom.ContextWheel.GenericContextWeelData", "SolidContextWheelData", ("type", "Solid"), ("contextWheelName", "Solid"), ("contextWheelActions", actions));
            var pointActions = new List<ScriptableObject>
            {
                Asset("Sketch.Data.ContextWheel.SketchCPointConstraintAction", "AddConstraint", ("actionName", "ContextWheelAddConstraint"),
                      ("actionType", global::Sketch.Data.ContextWheel.ContextWheelConstraintActionType.AddConstraint)),
                Asset("Sketch.Data.ContextWheel.SketchCPointSetTangentAction", "SetTangent", ("actionName", "ContextWheelSetTangent"), ("tangentType", UnityEngine.Splines.TangentMode.AutoSmooth)),
                Asset("Sketch.Data.ContextWheel.SketchCPointDeleteAction", "Delete", ("actionName", "ContextWheelDelete"))
            };
            var pointWheel = Asset("Sketch.Data.ContextWheel.SketchCPointContextWheelData", "CPointContextWheelData", ("type", "CPoint"), ("contextWheelName", "CPoint"), ("contextWheelActions", pointActions));
            var constraintActions = new List<ScriptableObject>();
            foreach (var action in new[] { global::Sketch.Data.ContextWheel.ContextWheelConstraintActionType.EditConstraint, global::Sketch.Data.ContextWheel.ContextWheelConstraintActionType.RemoveConstraint })
                constraintActions.Add(Asset("Sketch.Data.ContextWheel.SketchVisualConstraintAction", action.ToString(), ("actionName", "ContextWheel" + action), ("actionType", action)));
            var constraintWheel = Asset("Sketch.Data.ContextWheel.SketchVisualConstraintContextWheelData", "VisualConstraintContextWheelData", ("type", "Constraint"), ("contextWheelName", "Constraint"), ("contextWheelActions", constraintActions));
            var edgeActions = new List<ScriptableObject>();
            foreach (var action in new[] { global::Sketch.Data.ContextWheel.EdgeContextWheelActionType.AddNode, global::Sketch.Data.ContextWheel.EdgeContextWheelActionType.AddConstraint,
                                           global::Sketch.Data.ContextWheel.EdgeContextWheelActionType.RemoveEdge })
                edgeActions.Add(Asset("Sketch.Data.ContextWheel.SketchEdgeContextWheelAction", action.ToString(), ("actionName", "ContextWheel" + action), ("actionType", action)));
            var edgeWheel = Asset("Sketch.Data.ContextWheel.SketchEdgeContextWheelData", "EdgeContextWheelData", ("type", "Edge"), ("contextWheelName", "Edge"), ("contextWheelActions", edgeActions));
            // In this order: the 3D view's wheel leaves out the last (delete), the 2D view's the first (info).
            var polygonActions = new List<ScriptableObject>();
            foreach (var action in new[] { global::Sketch.Data.ContextWheel.PolygonContextWheelActionType.ShowInfo, global::Sketch.Data.ContextWheel.PolygonContextWheelActionType.EditSketch,
                                           global::Sketch.Data.ContextWheel.PolygonContextWheelActionType.Delete })
                polygonActions.Add(Asset("Sketch.Data.ContextWheel.SketchPolygonContextWheelAction", action.ToString(), ("actionName", "ContextWheel" + action), ("actionType", action)));
            var polygonWheel = Asset("Sketch.Data.ContextWheel.SketchPolygonContextWheelData", "PolygonContextWheelData", ("type", "Polygon"), ("contextWheelName", "Polygon"), ("contextWheelActions", polygonActions));
            var interactableType = Find("Custom.ContextWheel.GenericContextWheelInteractable");
            if (interactableType != null)
                foreach (var interactable in templates.GetComponentsInChildren(interactableType, true))
                {
                    Set(interactable, "_localEventNotifier", notifier);
                    if (interactable.GetType().Name == "SketchSolidInteractable") Set(interactable, "contextWheelData", solidWheel);
                    if (interactable.GetType().Name == "SketchCPointInteractable") Set(interactable, "contextWheelData", pointWheel);
                    if (interactable.GetType().Name == "SketchConstraintInteractable") Set(interactable, "contextWheelData", constraintWheel);
                    if (interactable.GetType().Name == "SketchEdgeInteractable") Set(interactable, "contextWheelData", edgeWheel);
                    if (interactable.GetType().Name == "SketchPolygonInteractable") Set(interactable, "contextWheelData", polygonWheel);
                }
        }

        /// <summary>
        /// A toolbar button "{name}Button", an item of the bar's group "{group}Group" (under its "Items"), entered in the bar's
        /// button dictionary under the key, and the panel "{name}Panel" it opens (hidden until then) in the bar's side drawer, entered in
        /// its panel dictionary; returns the panel's component.
        /// </summary>
        static Component ToolButton(Component bar, string group, string key, string name, string panelType)
        {
            var expandable = ExpandableGroup(bar, group);
            var button = MakeUI(name + "Button", expandable.expandedContentRoot);
            // Its place: the bar's open group lists its buttons down the screen's left edge (the right bar's down its right edge), and
            // its image takes the pointer; its tooltip names the tool.
            var place = (RectTransform)button.transform;
            place.anchoredPosition = new Vector2(bar.GetType().Name.EndsWith("RightUI") ? Screen.width - 40f : 40f, 900f - 60f * expandable.subButtons.Count);
            place.sizeDelta = new Vector2(56f, 56f);
            var item = button.AddComponent<Custom.ExpendableButton.CustomExpendableButtonItem>();
            item.button = button.AddComponent<UnityEngine.UI.Button>();
            item.button.targetGraphic = button.AddComponent<UnityEngine.UI.Image>();
            Set(Add(button, "Custom.Tool.TooltipItem"), "_toolTipLocalisationKey", "SketchTooltip" + char.ToUpperInvariant(name[0]) + name.Substring(1));
            item.canvasGroup = button.GetComponent<CanvasGroup>();
            // The mark of the tool in use, which the bar shows on its button.
            item.highlight = MakeUI("Highlight", button.transform, false);
            expandable.subButtons.Add(item);
            Dictionary(bar, "_toolBtnDictionary")[key] = button;
            var drawer = SideDrawer(bar);
            if (panelType == null) return null;
            var panel = MakeUI(name + "Panel", drawer, false);
            Dictionary(bar, "_toolPanelsDictionary")[key] = panel;
            return Add(panel, panelType);
        }

        /// <summary>
        /// The bar's side drawer, which slides in with a tool's panel and out again (the bar hides its panels once it is out): the
        /// panels are its content. Closed at the start; a bar with no panels has it empty and never opens it. Made on the first button.
        /// </summary>
        static Transform SideDrawer(Component bar)
        {
            var existing = bar.transform.Find("SideDrawer");
            if (existing != null) return existing;
            var drawer = MakeUI("SideDrawer", bar.transform, false).AddComponent<Doozy.Engine.UI.UIDrawer>();
            drawer.Container.RectTransform = (RectTransform)drawer.transform;
            Set(bar, "_sideDrawer", drawer);
            return drawer.transform;
        }

        /// <summary>
        /// A group of a toolbar's buttons, which a click on its icon expands (the bar closes its other groups) and its hide button
        /// closes: the icon (the root button), the items' panel (hidden while closed) with the hide button; the bar lists it among
        /// its expandables. Made on the first button of the group.
        /// </summary>
        static Custom.ExpendableButton.CustomExpendableButton ExpandableGroup(Component bar, string name)
        {
            var existing = bar.transform.Find(name + "Group");
            if (existing != null) return existing.GetComponent<Custom.ExpendableButton.CustomExpendableButton>();
            var group = MakeUI(name + "Group", bar.transform);
            var expandable = group.AddComponent<Custom.ExpendableButton.CustomExpendableButton>();
            var icon = MakeUI("Icon", group.transform);
            expandable.rootButton = icon.AddComponent<UnityEngine.UI.Button>();
            expandable.iconCanvasGroup = icon.AddComponent<CanvasGroup>();
            var items = MakeUI("Items", group.transform);
            items.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            expandable.expandedContentRoot = (RectTransform)items.transform;
            expandable.expandedContentCanvasGroup = items.AddComponent<CanvasGroup>();
            expandable.expandedContentLayoutElement = items.AddComponent<UnityEngine.UI.LayoutElement>();
            expandable.hideButton = MakeUI("HideButton", items.transform).AddComponent<UnityEngine.UI.Button>();
            ((List<Custom.ExpendableButton.CustomExpendableButton>)Get(bar, "_expendableBtns")).Add(expandable);
            return expandable;
        }

        /// <summary>A panel's toggle (made when the panel has none yet) with its colour visual on it: the toggle's background and label.</summary>
        static void ColorToggle(Component panel, string toggleField, string visualField)
        {
            var toggle = (UnityEngine.UI.Toggle)Get(panel, toggleField);
            if (toggle == null)
                Set(panel, toggleField, toggle = MakeUI(toggleField.Substring(1, 1).ToUpperInvariant() + toggleField.Substring(2), panel.transform).AddComponent<UnityEngine.UI.Toggle>());
            var visual = Add(toggle.gameObject, "Custom.ColorToggleVisual.ColorToggleVisual");
            Set(visual, "_toggle", toggle);
            Set(visual, "_background", toggle.gameObject.AddComponent<UnityEngine.UI.Image>());
            Set(visual, "_label", MakeUI("Label", toggle.transform).AddComponent<TMPro.TextMeshProUGUI>());
            Set(panel, visualField, visual);
        }

        /// <summary>A serialized dictionary field, made when the component leaves it unset.</summary>
        static System.Collections.IDictionary Dictionary(Component component, string field)
        {
            var dictionary = (System.Collections.IDictionary)Get(component, field);
            if (dictionary != null) return dictionary;
            var type = component.GetType();
            System.Reflection.FieldInfo info = null;
            for (var t = type; info == null && t != null; t = t.BaseType)
                info = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            dictionary = (System.Collections.IDictionary)System.Activator.CreateInstance(info.FieldType);
            info.SetValue(component, dictionary);
            return dictionary;
        }

        static void RegisterCamera(Camera camera, string id, string profileType)
        {
            var register = Add(camera.gameObject, "Custom.Tool.CustomCameraRegister");
            if (register == null) return;
            Set(register, "_uniqueStrId", id);
            Set(register, "_profileSetting", Asset(profileType, id + "Profile"));
            Set(register, "_targetCamera", camera);
            Set(register, "_targetCameraRoot", camera.transform);
        }

        static System.Collections.IList States(params string[] names)
        {
            var type = Find("Sketch.Core.SketchStateType");
            var list = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (var name in names) list.Add(System.Enum.Parse(type, name));
            return list;
        }

        /// <summary>An inactive template object holding one of the module's components.</summary>
        static GameObject Template(string name, Transform parent, string typeName)
        {
            var go = Make(name, parent);
            Add(go, typeName);
            return go;
        }

        /// <summary>A drawing surface: the SketchOnSurface root, its visual plane (a collider tagged "DrawingSurface") and its roots.</summary>
        static Component MakeSurface(string name, Transform parent, bool isDefaultPlane)
        {
            var surfaceObject = Make(name, parent);
            var visual = Make("VisualDrawingSurface", surfaceObject.transform);
            visual.tag = "DrawingSurface";
            var filter = visual.AddComponent<MeshFilter>();
            filter.sharedMesh = Plane(50f);
            var collider = visual.AddComponent<MeshCollider>();
            collider.sharedMesh = filter.sharedMesh;
            var surface = Add(surfaceObject, "Sketch.Core.SketchOnSurface");
            if (surface == null) return null;
            Set(surface, "_isDefaultPlane", isDefaultPlane);
            Set(surface, "_visualDrawingSurface", visual);
            Set(surface, "_visualSurfaceCollider", collider);
            Set(surface, "_sketchRoot", Make("SketchRoot", surfaceObject.transform).transform);
            Set(surface, "_cPointRoot", Make("CPoints", surfaceObject.transform).transform);
            Set(surface, "_edgeRoot", Make("Edges", surfaceObject.transform).transform);
            Set(surface, "_staticConstraintSpawnRoot", Make("Constraints", surfaceObject.transform).transform);
            return surface;
        }

        /// <summary>
        /// A dimension: the editable one shown beside a hovered edge (and an extruded height), or a constraint's between two points.
        /// Its offset, centre and arrow lines, the bordered label (with a collider whose press edits the value), and the in-scene
        /// canvas's input field the value is typed in.
        /// </summary>
        static GameObject DimensionTemplate(Transform parent, string typeName)
        {
            var go = Make(typeName.Substring(typeName.LastIndexOf('.') + 1), parent);
            var dimension = Add(go, typeName);
            // The two kinds name some parts differently, and each has parts the other lacks.
            void Part(string field, object value)
            {
                if (dimension.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null) Set(dimension, field, value);
            }
            foreach (var field in new[] { "_startOffsetLine", "_endOffsetLine", "_centerSingleLine", "_centerStartLine", "_centerEndLine" })
            {
                var line = Make(field.TrimStart('_'), go.transform);
                Part(field, line.AddComponent<Shapes.Line>());
                Part(field + "Collider", line.AddComponent<BoxCollider>());
            }
            foreach (var field in new[] { "_centerStartTriangle", "_centerEndTriangle" })
                Part(field, Make(field.TrimStart('_'), go.transform).AddComponent<Shapes.Triangle>());
            var border = Make("LabelBorders", go.transform);
            Part("_labelBorders", border.AddComponent<Shapes.Rectangle>());
            // The collider covers the label's border (a rectangle in its own XY plane, 1.5 by 0.7).
            border.AddComponent<BoxCollider>().size = new Vector3(1.5f, 0.7f, 0.01f);
            Part("_interactableColliderListener", border.AddComponent<Custom.Tool.ColliderListener>());
            // A click on a constraint's label opens its wheel.
            if (typeName.EndsWith("Constraint"))
                Set(Add(border, "Sketch.UI.ContextWheel.SketchConstraintInteractable"), "parentVisualConstraint", dimension);
            var text = MakeUI("Label", go.transform);
            Part("_sceneTextMesh", text.AddComponent<TMPro.TextMeshPro>());
            Part("_sceneTextRectTransform", text.GetComponent<RectTransform>());
            var canvas = MakeUI("InSceneCanvas", go.transform);
            Part("_inSceneCanvas", canvas.AddComponent<Canvas>());
            // A constraint's value field is its label (shown, typed in once edited); an edge dimension's appears while editing.
            var input = MakeUI("ValueInput", canvas.transform, typeName.EndsWith("Constraint"));
            Part("_sceneInputField", input.AddComponent<TMPro.TMP_InputField>());
            Part("_sceneInputFieldRectTransform", input.GetComponent<RectTransform>());
            Part("_sceneInputFieldRT", input.GetComponent<RectTransform>());
            Part("_sceneInputFieldBorder", input.AddComponent<UnityEngine.UI.Image>());
            Part("_editConstraintIcon", Make("EditConstraintIcon", go.transform, false));
            return go;
        }

        /// <summary>A ruler's dimension line: its guide, centre and tick lines and its label.</summary>
        static Component RulerLine(string name, Transform parent, string format = null)
        {
            var go = Make(name, parent);
            var line = Add(go, "Sketch.Core.SketchRulerDimensionLine");
            if (format != null) Set(line, "_labelFormat", format);
            foreach (var field in new[] { "_startGuideLine", "_endGuideLine", "_centerStartLine", "_centerEndLine" })
                Set(line, field, Make(field.TrimStart('_'), go.transform).AddComponent<Shapes.Line>());
            var ticks = new Shapes.Line[12];
            for (int i = 0; i < ticks.Length; i++) ticks[i] = Make("Tick" + i, go.transform).AddComponent<Shapes.Line>();
            Set(line, "_tickSegments", ticks);
            Set(line, "_labelText", Make("Label", go.transform).AddComponent<TMPro.TextMeshPro>());
            return line;
        }

        static GameObject MakeControlPoint(Transform parent)
        {
            var go = Make("ControlPointTemplate", parent);
            go.tag = "ControlPoint";
            var sphere = go.AddComponent<SphereCollider>();
            sphere.radius = 0.15f;
            go.AddComponent<MeshFilter>();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "ControlPoint" };
            var cpoint = Add(go, "Sketch.Components.CPoint");
            if (cpoint != null)
            {
                Set(cpoint, "_localMeshRenderer", renderer);
                Set(cpoint, "_localMeshCollider", sphere);
                var interactable = Add(go, "Sketch.UI.ContextWheel.SketchCPointInteractable");
                if (interactable != null)
                {
                    Set(interactable, "parentCPoint", cpoint);
                    Set(interactable, "attachedMeshCollider", sphere);
                    Set(interactable, "_visualMeshRenderer", renderer);
                    // The point's own interactable is the one its wheel's actions select.
                    Set(cpoint, "_visualInteractable", interactable);
                }
            }
            return go;
        }

        /// <summary>A template of a drawn object: its mesh, renderer and collider, the component, and the interactable that takes its pointer input.</summary>
        static GameObject MakeWithMesh(string name, Transform parent, string typeName, string tag, string interactableType, string parentField)
        {
            var go = Make(name, parent);
            go.tag = tag;
            var filter = go.AddComponent<MeshFilter>();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = tag };
            var collider = go.AddComponent<MeshCollider>();
            var component = Add(go, typeName);
            if (component == null) return go;
            var interactable = Add(go, interactableType);
            if (interactable != null)
            {
                Set(interactable, parentField, component);
                Set(interactable, "attachedMeshCollider", collider);
            }
            // The tool states in which the object takes clicks (its collider is on): polygons are picked to select, sketch on
            // and extrude; edges are picked while editing in 2D.
            if (typeName.EndsWith("PolygonShape"))
                Set(component, "_interactableStates", States("Idle", "Move2DPoint", "Scale2DShape", "Move3DShape", "Extrude"));
            if (typeName.EndsWith("SketchSceneEdge"))
                Set(component, "_interactableStates", States("Move2DPoint", "Scale2DShape", "AddNodeConstraint", "SketchingShape"));
            if (typeName.EndsWith("SketchSceneEdge"))
            {
                Set(component, "localCollisionMeshFilter", filter);
                Set(component, "localEdgeInteractable", interactable);
                Set(component, "splineLineRenderer", go.AddComponent<LineRenderer>());
            }
            if (Find("Sketch.Components.VisualEntity").IsInstanceOfType(component))
            {
                Set(component, "_meshRenderer", renderer);
                Set(component, "_sketchInteractable", interactable);
                // The highlight (hover, selection outline), with the profile the selection saves its settings into.
                var highlight = go.AddComponent<HighlightPlus.HighlightEffect>();
                highlight.profile = ScriptableObject.CreateInstance<HighlightPlus.HighlightProfile>();
                Set(component, "_highlightEffect", highlight);
            }
            if (Find("Sketch.Components.PolytopeShape").IsInstanceOfType(component))
            {
                Set(component, "_meshFilter", filter);
                Set(component, "_meshCollider", collider);
            }
            return go;
        }

        /// <summary>A flat square on XZ, centred on the origin, facing up.</summary>
        static Mesh Plane(float halfSize)
        {
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-halfSize, 0f, -halfSize), new Vector3(-halfSize, 0f, halfSize), new Vector3(halfSize, 0f, halfSize), new Vector3(halfSize, 0f, -halfSize) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
