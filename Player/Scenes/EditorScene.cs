using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The legacy 3D editor scene, opened additively by LoginManager once the home scene is up: the shape manager
    /// with its canvas (ShapeCanvas) and the manipulation icons it places around a selection, the editor references
    /// (ReferenceManagerEditor, which hands the home scene's undo/redo and group buttons to the shape manager), the
    /// mesh store (MeshManager), the precision tools and snapping, and the voxel editor (World and ModifyTerrain on
    /// a PicaVoxel volume and its wireframe volume).
    /// </summary>
    public static class EditorScene
    {
        public const string Name = "Maker3DEditor";

        /// <summary>A component of the given type, unless one is already in the loaded scenes.</summary>
        static Component AddOnce(Transform parent, string typeName)
        {
            var type = Find(typeName);
            if (type == null) { Console.WriteLine("[Player] " + typeName + " is not in the build."); return null; }
            var existing = UnityEngine.Object.FindObjectOfType(type);
            if (existing != null) return (Component)existing;
            return Make(type.Name, parent).AddComponent(type);
        }

        /// <summary>A prefab held under the inactive holder: one component of the type, its widgets made for it.</summary>
        static Component ScenePrefab(Transform holder, string name, string typeName)
        {
            var go = MakeUI(name, holder);
            var component = Add(go, typeName);
            if (component != null) SceneReferences.Fill(component, 0);
            return component;
        }

        /// <summary>A manipulation control (an icon by the selection, a button of the shape menu): the input manager's ray hits
        /// its collider on the ManipulationControls layer, and it goes by that tag.</summary>
        static void Control(GameObject go)
        {
            go.AddComponent<BoxCollider>().size = new Vector3(6f, 6f, 6f);
            go.layer = LayerMask.NameToLayer("ManipulationControls");
            go.tag = "ManipulationControls";
        }

        public static void Build(Scene scene)
        {
            var root = Make("EditorRoot");
            // Prefabs and pictures the editor loads or copies, under an inactive holder.
            var held = Make("EditorPrefabs", null, false);

            // The shape manager first: the editor references hand it the home scene's widgets in their Awake.
            var shapes = Make("ShapeManager", root.transform);
            var shapeManager = Add(shapes, "CyneRa.Legacy.ShapeManager");
            var canvas = Make("ShapesCanvas", shapes.transform);
            // On the shapes' layer, which the shapes built on it take and a tap casts against.
            canvas.layer = LayerMask.NameToLayer("Shapes");
            var shapeCanvas = Add(canvas, "CyneRa.Legacy.ShapeCanvas");
            TrySet(shapeCanvas, "canvas", canvas.transform);
            TrySet(shapeManager, "canvas", canvas.transform);
            TrySet(shapeManager, "shapeCanvas", shapeCanvas);
            TrySet(shapeManager, "globalShapeScalingFactor", 20f);
            TrySet(shapeManager, "freeRotateSpeedCurveByScalar", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            TrySet(shapeManager, "dpiControlMultiplier", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            TrySet(shapeManager, "cachedOriginMatrix", Make("OriginMatrix", shapes.transform).transform);
            foreach (var material in new[] { "materialMaker3DObject", "materialNote", "wireframeMaterialMaker3DObject", "wireframeMaterialInGroup",
                                             "wireframeMaterialNotInGroup", "wireframeInsideObject", "wireframeInsideBlocker", "snapTargetMaterial",
                                             "silhouettedDiffuseMaterial", "selectionLineMaterial", "subtractionLineMaterial" })
                TrySet(shapeManager, material, new Material(Shader.Find("Standard")) { name = material });

            // Each manipulation icon (move, rotate, scale, delete...) is a small clickable object with a collider; the
            // scene holds one of each, hidden until a shape is selected.
            var icons = Make("ShapeControls", shapes.transform);
            var iconsType = Find("CyneRa.Legacy.CachedShapeUIs");
            var uiType = Find("CyneRa.Legacy.ShapeUIType");
            if (iconsType != null && uiType != null)
            {
                var cached = (IDictionary)Activator.CreateInstance(iconsType);
                var prefabs = (IDictionary)Activator.CreateInstance(Find("CyneRa.Legacy.ShapeUIPrefabs"));
                foreach (var kind in Enum.GetValues(uiType))
                {
                    var icon = Make(kind.ToString(), icons.transform, false);
                    Control(icon);
                    Add(icon, "CyneRa.Legacy.UIButtonSelectable");
                    // The icon's picture; the size labels line up against it (and the move icon's label point).
                    MakeUI("Sprite", icon.transform).AddComponent<UISprite>();
                    if (kind.ToString() == "MoveIcon") MakeUI("ForLabelPositioning", icon.transform).AddComponent<UIWidget>();
                    cached[kind] = icon;
                    prefabs[kind] = icon;
                }
                TrySet(shapeManager, "cachedShapeUIs", cached);
                TrySet(shapeManager, "shapeUIPrefabs", prefabs);
            }

            // The shape menu (delete, boolean, snap, flip, duplicate, group, capture) hands its seven buttons to the
            // shape manager's icons in its Awake.
            var menuType = Find("CyneRa.Legacy.MenuControl");
            if (menuType != null && iconsType != null)
            {
                var menu = Make("MenuControl", shapes.transform).AddComponent(menuType);
                var controlType = menuType.GetNestedType("Control");
                // The menu opens by the menu icon; its buttons (named as the icons the input manager takes them for) stack beside it.
                var menuIcon = ((IDictionary)Get(shapeManager, "cachedShapeUIs"))?[Enum.Parse(uiType, "MenuIcon")] as GameObject;
                if (menuIcon != null) menu.transform.SetParent(menuIcon.transform, false);
                var slots = new[] { "DeleteIcon", "MenuBooleanIcon", "SnappingIcon", "FlipIcon", "DuplicateIcon", "GroupIcon", "CaptureIcon" };
                TrySet(menu, "stackPoints", Array.ConvertAll(slots, slot => new Vector3(-8f * (1 + Array.IndexOf(slots, slot)), 0f, 0f)));
                var controls = Array.CreateInstance(controlType, slots.Length);
                for (int i = 0; i < controls.Length; i++)
                {
                    var control = Activator.CreateInstance(controlType);
                    var button = Make(slots[i], menu.transform, false);
                    Control(button);
                    Add(button, "CyneRa.Legacy.UIButtonSelectable");
                    controlType.GetField("o").SetValue(control, button);
                    controlType.GetField("shaper").SetValue(control, slots[i] != "CaptureIcon");
                    // The voxel editor's menu: delete, flip, duplicate and capture (their handlers have a voxel branch).
                    controlType.GetField("blocker").SetValue(control, Array.IndexOf(new[] { "DeleteIcon", "FlipIcon", "DuplicateIcon", "CaptureIcon" }, slots[i]) >= 0);
                    controls.SetValue(control, i);
                }
                TrySet(menu, "controls", controls);
                TrySet(shapeManager, "menuControl", menu);
            }

            // The rotation handles the rotate icon turns on (RotationHandler; the scene holds the shape manager's copy, hidden): a grip on
            // each axis's ring, 30 mm out from the selection's centre, and a free one (each clear of the others in the default view), on
            // the layer the shape manager casts against while they are on.
            var rotationHandle = Make("RotationHandle", shapes.transform, false);
            var rotationHandler = Add(rotationHandle, "CyneRa.Legacy.RotationHandler");
            if (rotationHandler != null)
            {
                var axes = (IDictionary)Activator.CreateInstance(Find("CyneRa.Legacy.RotationHandleDictionary"));
                foreach (var (axis, at) in new[] { ("X", new Vector3(0f, 26f, -15f)), ("Y", new Vector3(26f, 0f, -15f)), ("Z", new Vector3(26f, -15f, 0f)), ("Free", new Vector3(-26f, -15f, -15f)) })
                {
                    var grip = Make("rotate_" + axis.ToLowerInvariant(), rotationHandle.transform);
                    grip.transform.localPosition = at;
                    grip.AddComponent<BoxCollider>().size = new Vector3(6f, 6f, 6f);
                    grip.layer = LayerMask.NameToLayer("SaveOptionLayer");
                    var objects = Activator.CreateInstance(Find("CyneRa.Legacy.RotationHandleObjects"));
                    ((IList)objects.GetType().GetField("gameobjects").GetValue(objects)).Add(grip);
                    axes[Enum.Parse(Find("CyneRa.Legacy.RotationHandlerType"), axis)] = objects;
                }
                TrySet(rotationHandler, "rotationHandleAxis", axes);
                TrySet(shapeManager, "cachedRotationHAndlerGO", rotationHandle);
            }

            // The outline editor of the shape drawer: a spline whose points the runtime editor moves.
            if (Find("CyneRa.Legacy.RuntimeEditor") is Type runtimeEditorType && UnityEngine.Object.FindObjectOfType(runtimeEditorType) == null)
            {
                // Hidden until the drawer opens it (ShapeEditor shows it to draw a shape).
                var meshCreator = Make("MeshCreator", root.transform, false);
                var outline = Make("Outline", meshCreator.transform);
                // The outline a new drawing starts from: a 40 mm square, filled and extruded to a shape's depth.
                var outlineSpline = outline.AddComponent<RageSpline>();
                outlineSpline.spline = new RageCurve(
                    new[] { new Vector3(-20, -20, 0), new Vector3(20, -20, 0), new Vector3(20, 20, 0), new Vector3(-20, 20, 0) }, null, null, null);
                outlineSpline.extrudeDepth = 1.6f;
                var runtimeEditor = outline.AddComponent(runtimeEditorType);
                // The drawer's own orthographic camera, the anchor its control points hang from, and the point,
                // handle and handle-line prefabs (small splines).
                var creatorCamera = Make("CreatorCamera", meshCreator.transform).AddComponent<Camera>();
                creatorCamera.orthographic = true;
                creatorCamera.orthographicSize = 60f;
                TrySet(runtimeEditor, "creatorCamera", creatorCamera);
                // The grid shown while points snap to it: a quad across the camera's view, its material tiled to the grid's size.
                var grid = Make("Grid", meshCreator.transform, false);
                grid.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Grid" };
                grid.transform.localScale = Vector3.one * 240f;
                TrySet(runtimeEditor, "grid", grid);
                TrySet(runtimeEditor, "mainAnchor", Make("MainAnchor", meshCreator.transform).transform);
                // Named as RemoveActiveControlAt finds their copies (ControlPoint(Clone)3, HandleControlPoint(Clone)In3...).
                foreach (var (prefab, name) in new[] { ("controlPointPrefab", "ControlPoint"), ("handleControlPointPrefab", "HandleControlPoint"), ("handleLinePrefab", "HandleLine") })
                {
                    var point = Make(name, held.transform);
                    // A handle line runs through three points: the in handle, the point, the out handle.
                    var pointSpline = point.AddComponent<RageSpline>();
                    if (prefab == "handleLinePrefab") pointSpline.spline = new RageCurve(new[] { Vector3.left, Vector3.zero, Vector3.right }, null, null, null);
                    TrySet(runtimeEditor, prefab, point);
                }
                var shapeEditorType = Find("CyneRa.Legacy.ShapeEditor");
                var shapeEditor = shapeEditorType != null ? (Component)UnityEngine.Object.FindObjectOfType(shapeEditorType) : null;
                if (shapeEditor != null)
                {
                    TrySet(shapeEditor, "meshCreator", meshCreator);
                    // The drawer's own buttons (undo, redo and the rest) are the editor scene's: its undo and redo
                    // buttons its own (not another screen's).
                    foreach (var field in new[] { "undoButton", "redoButton" }) TrySet(shapeEditor, field, EditorReplayer.StateButton(shapeEditor, field));
                    SceneReferences.Fill(shapeEditor, 1);
                    // Its advanced options button shows (or hides) the outline's options: adjust the curves (the points' handles), draw a
                    // new outline, the grid's size up and down and snapping to it, and the point picked made sharp or smooth (one of the
                    // two selected) or deleted.
                    ((UIButton)Get(shapeEditor, "buttonAdvancedOptions")).onClick.Add(new EventDelegate((MonoBehaviour)shapeEditor, "OnAdvancedOptionsButtonClicked"));
                    // Its label reads as the options start, off, until a press writes it (ShapeEditor.cs:104).
                    ((UILabel)Get(shapeEditor, "advancedOptionsLabel")).text = SmartLocalization.LanguageManager.Instance.GetTextValue("DrawHidePro");
                    var options = ((GameObject)Get(shapeEditor, "advancedOptions")).transform;
                    foreach (var (field, method) in new[] { ("adjustCurvesButton", "OnAdjustCurvesToggleClicked"), ("buttonDrawNew", "OnDrawNewButtonClicked"),
                                                            ("buttonIncreaseGridSize", "OnIncreaseGridSizeButtonPressed"), ("buttonDecreaseGridSize", "OnDecreaseGridSizeButtonPresed"),
                                                            ("buttonPointSharp", "ChangePointType"), ("buttonPointSmooth", "ChangePointType"), ("buttonPointDelete", "OnDeletePointButtonPressed") })
                    {
                        var button = (UIButton)Get(shapeEditor, field);
                        button.transform.SetParent(options, false);
                        button.onClick.Add(new EventDelegate((MonoBehaviour)shapeEditor, method));
                        if (field == "buttonPointSharp" || field == "buttonPointSmooth") { TrySet(button, "selectableButtonRoot", options); TrySet(button, "keepOneSelected", true); }
                        // Adjusting the curves starts on, as the drawer's handles do (ShapeEditor.showControlPoints).
                        if (field == "adjustCurvesButton") TrySet(button, "isSelected", true);
                    }
                    var snap = (UIToggle)Get(shapeEditor, "toggleSnapToGrid");
                    snap.transform.SetParent(options, false);
                    snap.onChange.Add(new EventDelegate((MonoBehaviour)shapeEditor, "OnSnapToGridToggleClicked"));
                    // The grid's size typed (2 to 90) and submitted.
                    var gridSize = (UIInput)Get(shapeEditor, "gridSizeInput");
                    gridSize.transform.SetParent(options, false);
                    gridSize.onSubmit.Add(new EventDelegate((MonoBehaviour)shapeEditor, "SetGridSizeFromInput"));
                    // Its undo and redo buttons: enabled or disabled by the drawing's history, a click undoing or redoing a step.
                    var stateType = Find("CyneRa.Legacy.MEButton")?.GetNestedType("ButtonState");
                    foreach (var (field, undo) in new[] { ("undoButton", true), ("redoButton", false) })
                    {
                        if (stateType == null || !(Get(shapeEditor, field) is Component stateButton)) continue;
                        var states = Array.CreateInstance(stateType, 2);
                        foreach (var (i, id) in new[] { (0, "enabled"), (1, "disabled") })
                        {
                            var state = Activator.CreateInstance(stateType);
                            stateType.GetField("id").SetValue(state, id);
                            stateType.GetField("backgroundColour").SetValue(state, Color.white);
                            stateType.GetField("clickable").SetValue(state, id == "enabled");
                            stateType.GetField("enable").SetValue(state, new GameObject[0]);
                            stateType.GetField("disable").SetValue(state, new GameObject[0]);
                            states.SetValue(state, i);
                        }
                        TrySet(stateButton, "myStates", states);
                        var go = stateButton.gameObject;
                        TrySet(stateButton, "collider", go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>());
                        var button = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
                        TrySet(stateButton, "button", button);
                        var click = new EventDelegate((MonoBehaviour)shapeEditor, "UndoRedo");
                        click.parameters[0].value = undo;
                        button.onClick.Add(click);
                    }
                    // Its parts are in the drawer's panel, which the draw button shows and hides (ShapePanelManager.panelEditor); the editor stays on.
                    var panelEditor = ((GameObject)Get(UnityEngine.Object.FindObjectsOfType(Find("CyneRa.Legacy.ShapePanelManager"), true).First(), "panelEditor")).transform;
                    while (shapeEditor.transform.childCount > 0) shapeEditor.transform.GetChild(0).SetParent(panelEditor, false);
                    // Its finish (the outline kept as a shape, as a stroke is without the advanced options) and cancel (asks, then drops it).
                    foreach (var (name, clickType) in new[] { ("FinishButton", "FinishMeshCreation"), ("CancelButton", "CancelMeshCreation") })
                        StartScene.ClickEvent(Button(name, panelEditor, null, null), clickType);
                }
            }

            // The editor camera (made with the splash references) orbits the canvas's centre and fits its view to the
            // editor's viewport.
            var splashType = Find("CyneRa.Legacy.ReferenceManagerSplash");
            var splash = splashType?.GetField("Instance")?.GetValue(null) as Component;
            var editorCamera = splash != null ? Get(splash, "editorShapesCamera") as Camera : null;
            var orbitType = Find("CyneRa.Legacy.CameraOrbit");
            if (editorCamera != null && orbitType != null && editorCamera.GetComponent(orbitType) == null)
            {
                var orbit = editorCamera.gameObject.AddComponent(orbitType);
                TrySet(orbit, "_camera", editorCamera);
                TrySet(orbit, "target", Make("CameraTarget", root.transform).transform);
                TrySet(orbit, "distance", 120f);
                TrySet(orbit, "y", 50f);
                if (editorCamera.GetComponent<UIViewport>() == null) editorCamera.gameObject.AddComponent<UIViewport>();
                // The tween that brings the camera back to its normal view (ShapeManager.ZoomCanvasToNormal).
                if (editorCamera.GetComponent<TweenTransform>() == null)
                {
                    var tween = editorCamera.gameObject.AddComponent<TweenTransform>();
                    tween.from = Make("CameraTweenFrom", root.transform).transform;
                    tween.to = Make("CameraTweenTo", root.transform).transform;
                    tween.enabled = false;
                }
            }

            // The NGUI cameras the editor turns on and off with their event handling (the shapes camera, the
            // manipulation controls, the side bars) carry a UICamera. Those the code casts against draw its layer; the UI bars' and
            // the other UI camera are NGUI's 2D cameras (the shapes and their controls are seen in perspective).
            var startType = Find("CyneRa.Legacy.ReferenceManagerStart");
            var start = startType?.GetField("Instance")?.GetValue(null) as Component;
            foreach (var (holder, field, layer) in new[] { (splash, "editorShapesCamera", "Shapes"), (splash, "manipulationControlsCamera", "ManipulationControls"),
                                                           (start, "uiBarsEditorScreenCamera", "UIBars"), (start, "otherUICamera", "UILayer"), (start, "uiBarsHomeScreenCamera", "UIBars"),
                                                           (start, "FoldOutCategoryCamera", null), (start, "homePageCamera", null) })
            {
                if (holder == null) continue;
                Camera camera = null;
                try { camera = Get(holder, field) as Camera; } catch (MissingMemberException) { }
                if (camera == null) continue;
                if (camera.GetComponent<UICamera>() == null) camera.gameObject.AddComponent<UICamera>();
                if (layer == null) continue;
                if (holder == start) UIView(camera, layer);
                else camera.cullingMask = LayerMask.GetMask(layer);
            }

            // The voxel editor's tool buttons (select, add, remove, paint and their box forms, face): one stays selected, and
            // each click tells the start references which tool is on.
            var blockerTools = new[] { "selectableCamera", "selectableAdd", "selectableBoxAdd", "selectableFace", "selectableFillPaint", "selectableSubtract",
                                       "selectableBoxPaint", "selectablePaint", "selectableBoxSubtract" };
            if (start != null && Get(start, "selectableAdd") is UIButton firstTool && !(Get(start, "allBlockerModeButtons") is Array modes && modes.Length == blockerTools.Length))
            {
                var tools = Array.ConvertAll(blockerTools, field => (UIButton)Get(start, field));
                TrySet(start, "allBlockerModeButtons", tools);
                foreach (var tool in tools)
                {
                    TrySet(tool, "selectableButtonRoot", firstTool.transform.parent);
                    TrySet(tool, "keepOneSelected", true);
                    var pick = new EventDelegate((MonoBehaviour)start, "SelectedBlockerMode");
                    pick.parameters[0].value = tool;
                    tool.onClick.Add(pick);
                }
            }

            // The back button the editor shows (the login manager's, on the popups camera over every screen, the login screen's
            // and the editor's): it closes what is open, or leaves the editor, saving the design.
            var loginManagerType = Find("CyneRa.Legacy.LoginManager");
            var loginManager = loginManagerType != null ? (Component)UnityEngine.Object.FindObjectOfType(loginManagerType) : null;
            if (loginManager != null && Get(loginManager, "backButton") is GameObject back && back.GetComponent<UIButton>() == null)
            {
                if (splash != null && Get(splash, "popupsCamera") is Camera popupsCamera) back.transform.SetParent(popupsCamera.transform, false);
                if (back.GetComponent<Collider>() == null) back.AddComponent<BoxCollider>();
                back.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)loginManager, "OnBackButtonClicked"));
            }

            // The shape drawer's draw button (its own selection toggles on a click) starts or ends a drawing.
            var shapePanelType = Find("CyneRa.Legacy.ShapePanelManager");
            var shapePanel = shapePanelType != null ? (Component)UnityEngine.Object.FindObjectsOfType(shapePanelType, true).FirstOrDefault() : null;
            if (shapePanel != null && Get(shapePanel, "drawButton") is UIButton drawButton && drawButton.onClick.Count == 0)
                drawButton.onClick.Add(new EventDelegate((MonoBehaviour)shapePanel, "OnDrawButtonClicked"));

            // The workspace panel's colour swatches (background and lighting): each button shows its colour and a
            // selection mark.
            var workspaceType = Find("CyneRa.Legacy.WorkspacePanel");
            var workspace = workspaceType != null ? (Component)UnityEngine.Object.FindObjectsOfType(workspaceType, true).FirstOrDefault() : null;
            foreach (var field in new[] { "backgroundColourButtons", "lightingColourButtons" })
            {
                if (workspace == null || !(Get(workspace, field) is UnityEngine.UI.Button[] swatches)) continue;
                foreach (var swatch in swatches)
                    foreach (var part in new[] { "Image (Top)", "Image (Icon)", "Image (Colour)", "SelectedObject" })
                        if (swatch != null && swatch.transform.Find(part) == null)
                            MakeUI(part, swatch.transform, part != "SelectedObject").AddComponent<UnityEngine.UI.Image>();
                // The first of each is a new design's colour (DesignInfo: background 70C1BE, light white), which opening a design marks
                // (EventManager.cs:341-355) as the selected swatch. The code keeps no colour for the others: they stay white.
                if (field == "backgroundColourButtons" && swatches.Length > 0 && ColorUtility.TryParseHtmlString("#70C1BE", out var newDesignBackground))
                    swatches[0].transform.Find("Image (Top)").GetComponent<UnityEngine.UI.Image>().color = newDesignBackground;
                var selectedField = field == "backgroundColourButtons" ? "selectedBackgroundColourButton" : "selectedLightingColourButton";
                if (swatches.Length > 0 && Get(workspace, selectedField) is UnityEngine.UI.Button bare && Array.IndexOf(swatches, bare) < 0)
                {
                    UnityEngine.Object.Destroy(bare.gameObject);
                    TrySet(workspace, selectedField, swatches[0]);
                }
            }

            // Its floor switches (grid, solid, none) and design area switches (shown, hidden), one of each group on at a time: a
            // switch turned sets the floor, or shows or hides the design area.
            if (workspace != null)
                foreach (var (field, group, method) in new[] { ("floorGridToggle", "floorToggleGroup", "FloorStateToggled"), ("floorSolidToggle", "floorToggleGroup", "FloorStateToggled"),
                                                               ("floorNoneToggle", "floorToggleGroup", "FloorStateToggled"), ("baseShowToggle", "baseToggleGroup", "DesignAreaToggled"),
                                                               ("baseHideToggle", "baseToggleGroup", "DesignAreaToggled") })
                {
                    var toggle = (UnityEngine.UI.Toggle)Get(workspace, field);
                    toggle.group = (UnityEngine.UI.ToggleGroup)Get(workspace, group);
                    toggle.onValueChanged.AddListener(on => { if (on) workspaceType.GetMethod(method).Invoke(workspace, null); });
                }
            // Its size fields: one selected drops its unit for the edit, one left sets the platform's size from the three. The
            // height's field shows with its holder alone (a blocker design's).
            if (workspace != null)
                foreach (var field in new[] { "xAxisInput", "yAxisInput", "zAxisInput" })
                {
                    var input = (TMPro.TMP_InputField)Get(workspace, field);
                    if (field == "zAxisInput") input.transform.SetParent(((GameObject)Get(workspace, "zAxisInputParent")).transform, false);
                    input.onSelect.AddListener(_ => workspaceType.GetMethod("SelectedAxisInput").Invoke(workspace, new object[] { input }));
                    input.onDeselect.AddListener(_ => workspaceType.GetMethod("DeselectedAxisInput").Invoke(workspace, new object[] { input }));
                }

            // The lighting's angle knob: a turn turns the light.
            var lightingType = Find("CyneRa.Legacy.DesignLighting");
            var lighting = lightingType != null ? (Component)UnityEngine.Object.FindObjectsOfType(lightingType, true).FirstOrDefault() : null;
            if (lighting != null && Get(lighting, "angleKnob") is UnityEngine.UI.Extensions.UI_Knob knob)
                knob.OnValueChanged.AddListener(_ => lightingType.GetMethod("AngleKnobUpdated").Invoke(lighting, null));
            // Its default (white) swatch, whose second press opens no colour picker, is the first lighting swatch.
            if (lighting != null && workspace != null && Get(workspace, "lightingColourButtons") is UnityEngine.UI.Button[] lights && lights.Length > 0
                && Get(lighting, "defaultLightingButton") is UnityEngine.UI.Button filled && filled != lights[0])
            {
                UnityEngine.Object.Destroy(filled.gameObject);
                TrySet(lighting, "defaultLightingButton", lights[0]);
            }

            // The UI event system the editor asks which text field is being typed in, with its input module (pointer events).
            if (UnityEngine.EventSystems.EventSystem.current == null)
                Make("EventSystem", root.transform).AddComponent<UnityEngine.EventSystems.EventSystem>().gameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();

            // The side panel of the special modes (grouping, boolean, importing a design): one page each.
            var specialType = Find("CyneRa.Legacy.SpecialModeUIController");
            if (specialType != null && UnityEngine.Object.FindObjectOfType(specialType) == null)
            {
                var special = MakeUI("SpecialModeUI", root.transform);
                var controller = special.AddComponent(specialType);
                var panelRoot = MakeUI("PanelRoot", special.transform, false);
                TrySet(controller, "_panelRoot", panelRoot);
                var pages = (IDictionary)Activator.CreateInstance(Find("CyneRa.Legacy.SpecialModeUIDictionary"));
                var pageKind = Find("CyneRa.Legacy.SpecialModeUIType");
                foreach (var (kind, page) in new[] { ("Grouping", "CyneRa.Legacy.GroupingSidePanelUI"), ("Boolean", "CyneRa.Legacy.BooleanSidePanelUI"), ("ImportDesign", "CyneRa.Legacy.SpecialModeUIBase") })
                    pages[Enum.Parse(pageKind, kind)] = Add(MakeUI(kind + "Page", panelRoot.transform, false), page);
                // The boolean page's mode switch (an NGUI toggle) is on a UI toggle too, which the page turns off while a boolean
                // runs; a click on it switches the NGUI toggle.
                var booleanPage = (Component)pages[Enum.Parse(pageKind, "Boolean")];
                SceneReferences.Fill(booleanPage, 0);
                var modeToggle = (UIToggle)Get(booleanPage, "_modeToggle");
                modeToggle.gameObject.AddComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(on => modeToggle.value = on);
                TrySet(controller, "specialModeUIDict", pages);
            }

            // The print check, which counts the floating shapes as the design changes; its shop panel stays hidden.
            var printCheckType = Find("CyneRa.PrintCheck.PrintCheckFSM");
            if (printCheckType != null && UnityEngine.Object.FindObjectOfType(printCheckType) == null)
            {
                var printCheck = Make("PrintCheckFSM", root.transform).AddComponent(printCheckType);
                var printPanel = Add(MakeUI("PrintShopPanel", printCheck.transform, false), "CyneRa.PrintCheck.PrintShopPanel");
                PrintShopPanelParts.Fill(printPanel);
                TrySet(printCheck, "printPanel", printPanel);
                // Doozy's graph shows the panel on the print shop tab's game event and hides it on the others'.
                foreach (var (gameEvent, shown) in new[] { ("ShowPrintShop", true), ("HidePrintShop", false) })
                {
                    var listener = printCheck.gameObject.AddComponent<Doozy.Engine.GameEventListener>();
                    listener.GameEvent = gameEvent;
                    listener.Event.AddListener(() => printPanel.gameObject.SetActive(shown));
                }
            }

            // The editor's other managers, unless the scenes already loaded hold them.
            foreach (var type in new[] { "CyneRa.Legacy.DimensionsManager", "CyneRa.Legacy.GetSnapShot", "CyneRa.Legacy.Colours", "CyneRa.Legacy.PopupTutorials",
                                         "CyneRa.Legacy.GameMaker", "CyneRa.Legacy.HeroEditor", "CyneRa.Legacy.ReplayManager", "CyneRa.Legacy.ARManager",
                                         "CyneRa.Legacy.MeshImporter", "CyneRa.Legacy.TextPanelState", "CyneRa.Legacy.ShapeCapture", "CyneRa.Legacy.AnnotationsManager",
                                         "CyneRa.Legacy.ChallengeManager", "CyneRa.Legacy.PopulateAssets", "CyneRa.Legacy.ShapeExplorer", "CyneRa.Legacy.WarningManager",
                                         "CyneRa.Legacy.SelectedGalleryItem", "CyneRa.Legacy.Onboarding", "CyneRa.Legacy.CompleteStepsHandler",
                                         "CyneRa.Legacy.SpecialModeUIController", "CyneRa.Legacy.ColourQuantizer", "CyneRa.Legacy.DesktopInputManager",
                                         "CyneRa.Legacy.GenericEventHandler",
                                         "MCut_Dotnet.MCutController",
                                         // The gesture detector that hands the mouse's presses and drags to the desktop input manager.
                                         "IT_Gesture" })
                AddOnce(root.transform, type);
            // The new hero's popup tutorial, which the editor starts on a temp hero and takes to its last step when the hero comes back
            // with parts (PopupTutorials "hero", DesignManager.EditorSetupAndColours.cs:213-222): its one step's panel, blank (no language file has its text).
            if (Find("CyneRa.Legacy.PopupTutorials") is Type tutorialsType && UnityEngine.Object.FindObjectOfType(tutorialsType) is Component tutorials)
                ((System.Collections.IList)Get(tutorials, "popupTutorials")).Add(Set(Set(Activator.CreateInstance(Find("CyneRa.Legacy.PopupTutorial")), "name", "hero"),
                    "steps", new[] { Set(Activator.CreateInstance(Find("CyneRa.Legacy.Step")), "panel", MakeUI("HeroTutorialStep", tutorials.transform, false)) }));
            // A finish's reward in its panel, with its token and points meshes: a tap takes it where the popups camera's ray meets
            // its collider (on the DropDown layer, named a reward) at the screen's centre.
            if (Find("CyneRa.Legacy.CompleteStepsHandler") is Type stepsType && UnityEngine.Object.FindObjectOfType(stepsType) is Component steps && Get(steps, "standardRewardPanel") == null)
            {
                var rewardPanel = Make("standardRewardPanel", steps.transform, false);
                TrySet(steps, "standardRewardPanel", rewardPanel);
                var reward = Make("reward", rewardPanel.transform);
                reward.layer = LayerMask.NameToLayer("DropDown");
                reward.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
                TrySet(steps, "standardRewardObject", reward);
                foreach (var mesh in new[] { "tokenRewardMesh", "pointsRewardMesh" }) TrySet(steps, mesh, Make(mesh, reward.transform, false));
                // The finish's master panel, shown with the regular finish panel: its public button, struck through while the design is private.
                var master = MakeUI("completeMasterPanel", steps.transform, false);
                TrySet(steps, "completeMasterPanel", master);
                TrySet(steps, "strikethroughPublic", MakeUI("strikethroughPublic", Button("PublicButton", master.transform, steps, "PublicButtonPressed").transform, false));
                // The regular finish panel's title, submitted, names the design at once (SubmitDesignTitle takes the submitting input's value).
                if (Find("CyneRa.Legacy.DesignManager") is Type designsType && UnityEngine.Object.FindObjectOfType(designsType) is Component designs
                    && Get(designs, "regularFinishPanel") is Component finish && Get(finish, "titleInput") is UIInput title)
                    title.onSubmit.Add(new EventDelegate((MonoBehaviour)steps, "SubmitDesignTitle"));
                // Its own bubble for the regular finish's steps (CompleteStepsHandler.cs:143-152, 225; a competition's says them in its panel), no language
                // file having a line for them.
                TrySet(steps, "speechBubble", ShapeShop.SpeechBubble(master.transform, "speechBubble"));
            }
            // The palette, if it is this scene's, with its colours.
            Palette(root);
            // The thread jobs MCut's booleans run as: a root object, which it keeps across scenes.
            AddOnce(null, "Custom.Tool.CustomThreadJobSystem");

            // The 3D text: the font store with its font (DejaVu Sans, shipped in Resources/Fonts), the object TTF Text builds the
            // text's mesh on, the new-text button and the text field, whose edits change the text shape.
            var textPanelType = Find("CyneRa.Legacy.TextPanelState");
            var textPanel = textPanelType != null ? (Component)UnityEngine.Object.FindObjectOfType(textPanelType) : null;
            if (textPanel != null && TTFTextFontStore.Instance == null)
            {
                var store = Make("TTFTextFontStore", root.transform).AddComponent<TTFTextFontStore>();
                store.embeddedFonts.Add(new TTFTextFontStoreFont { fontid = "DejaVu Sans", fontFile = Resources.Load<TextAsset>("Fonts/DejaVuSans") });
                TrySet(textPanel, "fontName", "DejaVu Sans");
                var text3d = Make("Text3d", held.transform);
                text3d.AddComponent<MeshFilter>();
                text3d.AddComponent<MeshRenderer>();
                text3d.AddComponent<TTFText>();
                TrySet(textPanel, "text3d", text3d);
                var input = (UnityEngine.UI.InputField)MakeUI("TextInput", textPanel.transform).AddComponent(Find("CyneRa.Legacy.InputFieldME"));
                input.onValueChanged.AddListener(_ => textPanelType.GetMethod("OnTextChanged").Invoke(textPanel, null));
                TrySet(textPanel, "inputField", input);
                var newText = MakeUI("NewTextButton", textPanel.transform).AddComponent<UnityEngine.UI.Button>();
                newText.onClick.AddListener(() => textPanelType.GetMethod("StartWritingNewText").Invoke(textPanel, null));
            }

            // The shape drawer's cell, copied for each shape of the drawer: the shape's button (OnDragShape: a tap adds the
            // shape to the canvas) with its icon.
            var populateType = Find("CyneRa.Legacy.PopulateAssets");
            var populate = populateType != null ? (Component)UnityEngine.Object.FindObjectOfType(populateType) : null;
            if (populate != null && Get(populate, "shape3DInShapePanelPrefab") == null)
            {
                var cell = MakeUI("ShapeCell", held.transform);
                cell.AddComponent<BoxCollider>();
                var drag = Add(cell, "CyneRa.Legacy.OnDragShape");
                TrySet(drag, "iconTexture", MakeUI("Icon", cell.transform).AddComponent<UITexture>());
                SceneReferences.Fill(drag, 0);
                TrySet(populate, "shape3DInShapePanelPrefab", cell);
            }

            // The shape capture's cameras: the two capture cameras lay their viewports out against the popups camera; the
            // outline and shadow cameras follow whichever of them is active.
            var captureType = Find("CyneRa.Legacy.ShapeCapture");
            var capture = captureType != null ? (Component)UnityEngine.Object.FindObjectOfType(captureType) : null;
            foreach (var field in new[] { "blockerCaptureCamera", "shaperCaptureCamera", "outlineCamera", "shadowCamera" })
            {
                if (capture == null) continue;
                var captureCamera = Get(capture, field) as Camera;
                if (captureCamera == null) TrySet(capture, field, captureCamera = Make(field, capture.transform).AddComponent<Camera>());
                if (field.EndsWith("CaptureCamera"))
                {
                    if (captureCamera.GetComponent<UIViewport>() == null) captureCamera.gameObject.AddComponent<UIViewport>();
                    // Each orbits the captured shape, framing it by its size.
                    if (orbitType != null && captureCamera.GetComponent(orbitType) == null)
                    {
                        var captureOrbit = captureCamera.gameObject.AddComponent(orbitType);
                        TrySet(captureOrbit, "_camera", captureCamera);
                        TrySet(captureOrbit, "target", Make(field + "Target", capture.transform).transform);
                    }
                }
                else if (captureCamera.GetComponent(Find("CyneRa.Legacy.FollowObject")) == null) Add(captureCamera.gameObject, "CyneRa.Legacy.FollowObject");
                // The shadow's picture is blurred.
                if (field == "shadowCamera" && captureCamera.GetComponent<UnityStandardAssets.ImageEffects.Blur>() == null) captureCamera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
            }

            // The capture panel's next button (the shape is kept with its title, description and price), its cancel button and the
            // price's plus and minus buttons.
            if (capture != null && Get(capture, "rootPanel") is GameObject capturePanel && capturePanel.transform.Find("NextButton") == null)
                foreach (var (name, method) in new[] { ("NextButton", "OnNextButtonPressed"), ("CancelButton", "Cancel"), ("AddPriceButton", "AddPricePressed"), ("MinusPriceButton", "MinusPricePressed") })
                {
                    var captureButton = MakeUI(name, capturePanel.transform);
                    captureButton.AddComponent<BoxCollider>();
                    var click = new EventDelegate((MonoBehaviour)capture, method);
                    if (click.parameters != null && click.parameters.Length > 0) click.parameters[0].value = false;
                    captureButton.AddComponent<UIButton>().onClick.Add(click);
                }
            // The capture's own volume, where a voxel shape is taken for its picture (and cleared after each capture), holds its frame.
            if (capture != null && Get(capture, "volume") is PicaVoxel.Volume captureVolume && captureVolume.GetCurrentFrame() == null)
            {
                captureVolume.Material = new Material(Shader.Find("Standard")) { name = "PicaVoxel" };
                captureVolume.CreateNew(40, 40, 40);
            }

            // The labels the dimensions manager puts by the selection: its width, height and turn, the step-move and
            // scale arrows, and the distance to the shape below.
            var dimensionsType = Find("CyneRa.Legacy.DimensionsManager");
            var dimensions = dimensionsType != null ? (Component)UnityEngine.Object.FindObjectOfType(dimensionsType) : null;
            if (dimensions != null && Get(dimensions, "_dimensionLabelPrefab") == null)
            {
                var label = ScenePrefab(held.transform, "DimensionLabel", "CyneRa.Legacy.DimensionLabelUI");
                if (label != null && Get(label, "squashDetection") is UIWidget squash)
                    SceneReferences.Fill(squash.gameObject.AddComponent(Find("CyneRa.Legacy.TriggerOnSizeThreshold")), 0);
                TrySet(dimensions, "_dimensionLabelPrefab", label != null ? label.gameObject : null);
                TrySet(dimensions, "_preciseMovePrefab", ScenePrefab(held.transform, "PreciseMoveUI", "CyneRa.Legacy.StepMoveUI")?.gameObject);
                TrySet(dimensions, "_displacementUIPrefab", ScenePrefab(held.transform, "DisplacementUI", "CyneRa.Legacy.DimensionLabelUI")?.gameObject);
                TrySet(dimensions, "_scaleArrowPrefab", ScenePrefab(held.transform, "ScaleArrowUI", "CyneRa.Legacy.ScaleArrowUI")?.gameObject);
            }

            var editor = Make("ReferenceManagerEditor", root.transform);
            var references = Add(editor, "CyneRa.Legacy.ReferenceManagerEditor");
            // The build platform under the canvas and the AR one, each a mesh with its grid material. The platform is the simple
            // platform too: the workspace sizes the one and reads its size back from the other (WorkspacePanel.SetPlatformSize, GetPlatformWidth).
            var platformRoot = Make("PlatformRoot", editor.transform);
            TrySet(references, "platformRoot", platformRoot);
            foreach (var platform in new[] { "platformObject", "simpleARPlatformObject" })
            {
                var go = Make(platform, platformRoot.transform);
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = platform };
                TrySet(references, platform, go);
            }
            TrySet(references, "simplePlatformObject", Get(references, "platformObject"));
            var inner = Make("BaseInner", platformRoot.transform).AddComponent<MeshRenderer>();
            inner.sharedMaterial = new Material(Shader.Find("Standard")) { name = "BaseInner" };
            // Its collider (CameraOrbit turns it off for heroes; no art here, so no mesh to hit).
            inner.gameObject.AddComponent<MeshCollider>();
            TrySet(references, "baseInnerRenderer", inner);
            // The slab under the platform the print check cuts the design against (a trigger: shapes reaching into it are marked),
            // its top just under the platform's surface (z 0; up is -z), within the check's connectivity offset (0.1): a shape
            // standing on the platform is grounded without reaching into it.
            var platformHandler = Add(Make("PlatformCut", platformRoot.transform), "CyneRa.PrintCheck.EditorPlatformHandler");
            if (platformHandler != null)
            {
                var slab = Make("PlatformCutBase", platformHandler.transform);
                slab.transform.localPosition = new Vector3(0f, 0f, 0.05f);
                var box = new Mesh { name = "PlatformCutBase" };
                var corners = new Vector3[8];
                for (int i = 0; i < 8; i++) corners[i] = new Vector3((i & 1) == 0 ? -150f : 150f, (i & 2) == 0 ? -150f : 150f, (i & 4) == 0 ? 0f : 10f);
                box.vertices = corners;
                box.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
                slab.AddComponent<MeshFilter>().sharedMesh = box;
                slab.AddComponent<MeshRenderer>();
                var slabCollider = slab.AddComponent<BoxCollider>();
                slabCollider.center = new Vector3(0f, 0f, 5f);
                slabCollider.size = new Vector3(300f, 300f, 10f);
                slabCollider.isTrigger = true;
                var trigger = Add(slab, "CyneRa.PrintCheck.PlatformCutBaseTrigger");
                TrySet(trigger, "owner", platformHandler);
                TrySet(trigger, "m_MeshFilter", slab.GetComponent<MeshFilter>());
                TrySet(platformHandler, "PlatformCutBaseTrigger", trigger);
            }
            // The product creator sits on the shapes' canvas: it fills the canvas under itself and exports the canvas's shapes.
            var productCreator = Add(canvas, "CyneRa.Legacy.ProductCreator");
            TrySet(references, "productCreator", productCreator);

            AddOnce(root.transform, "CyneRa.Legacy.MeshManager");
            var precision = AddOnce(root.transform, "CyneRa.Legacy.PrecisionToolUIManager");
            // Its side panels (size, rotation, position), shown under its anchor: each with its X, Y and Z fields under the
            // panel's own anchor, and a tab button each, which shows its panel and switches to its tool.
            if (precision != null && Get(precision, "precisionSideUIDict") == null)
            {
                var anchor = MakeUI("PrecisionAnchor", precision.transform, false);
                TrySet(precision, "anchorRoot", anchor);
                var sides = (IDictionary)Activator.CreateInstance(Find("CyneRa.Legacy.PrecisionSideUIDictionary"));
                var tabs = (IDictionary)Activator.CreateInstance(Find("CyneRa.Legacy.PrecisionTabButtonDictionary"));
                TrySet(precision, "precisionSideUIDict", sides);
                TrySet(precision, "tabButtonDict", tabs);
                var kinds = Find("CyneRa.Legacy.PrecisionUIType");
                foreach (var (kind, type, show) in new[] { ("Dimension", "CyneRa.Legacy.PreciseSizeUI", "ShowPrecisionSize"), ("Rotation", "CyneRa.Legacy.PreciseRotationUI", "ShowPrecisionRotate"),
                                                           ("Position", "CyneRa.Legacy.PrecisePositionUI", "ShowPrecisionMove") })
                {
                    var page = MakeUI(kind + "Panel", anchor.transform);
                    var side = Add(page, type);
                    var sideAnchor = MakeUI("AnchorRoot", page.transform, false);
                    TrySet(side, "anchorRoot", sideAnchor);
                    foreach (var field in new[] { "_inputX", "_inputY", "_inputZ" })
                    {
                        var input = MakeUI(field, sideAnchor.transform).AddComponent<UIInput>();
                        input.label = MakeUI("Label", input.transform).AddComponent<UILabel>();
                        input.gameObject.AddComponent<BoxCollider>();
                        TrySet(side, field, input);
                    }
                    SceneReferences.Fill(side, 0);
                    // Its reset buttons and step field are the panel's own: they show with it.
                    foreach (var part in page.transform.Cast<Transform>().Where(t => t != sideAnchor.transform).ToList()) part.SetParent(sideAnchor.transform, false);
                    sides[Enum.Parse(kinds, kind)] = side;
                    var tab = MakeUI(kind + "Tab", precision.transform);
                    tab.AddComponent<BoxCollider>();
                    var tabButton = tab.AddComponent<UIButton>();
                    tabButton.onClick.Add(new EventDelegate((MonoBehaviour)precision, show));
                    tabs[Enum.Parse(kinds, kind)] = tabButton;
                }
            }

            // Prefabs and pictures the editor loads from Resources, under an inactive holder: the snapping tool and
            // the voxel editor's material swatches (lava, ice, grass, brick, stone, wood).
            var snapping = Make("SnappingToolController", held.transform);
            var snappingTool = Add(snapping, "CyneRa.Legacy.SnappingToolController");
            // Its panel, shown while it snaps, says what to do: snap (to the bottom, as its snap point toggle starts off), or, with the
            // toggle on, choose where.
            var snappingPanel = Make("_panelRoot", snapping.transform, false);
            TrySet(snappingTool, "_panelRoot", snappingPanel);
            foreach (var (field, key, shown) in new[] { ("infoLabelSnapPointBottom", "PromptSnap", true), ("infoLabelSnapPointChoose", "PromptSnapTarget", false) })
            {
                var info = MakeUI(field, snappingPanel.transform, shown);
                TrySet(Add(info.AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", key);
                TrySet(snappingTool, field, info);
            }
            // Its mode and snap point toggles, distance field and cancel button are the panel's own: they show with it.
            SceneReferences.Fill(snappingTool, 0);
            foreach (var part in new[] { "_modeToggle", "snapPointToggle", "_snappingDistInput", "_cancelSnapBtn" }) ((Component)Get(snappingTool, part)).transform.SetParent(snappingPanel.transform, false);
            Resources.Register("Prefabs/SnappingToolController", snapping);
            // The snapping indicator: the marker the snapping tool puts where the shape will snap, with its visual.
            var snapIndicator = Make("SnappingIndicator", held.transform);
            var snapIndicatorComponent = Add(snapIndicator, "CyneRa.Legacy.SnapIndicator");
            TrySet(snapIndicatorComponent, "visualRenderer", Make("Visual", snapIndicator.transform).AddComponent<MeshRenderer>());
            SceneReferences.Fill(snapIndicatorComponent, 0);
            Resources.Register("SnappingIndicator", snapIndicator);
            Resources.Register("Prefabs/SpecialModeUI", MakeUI("SpecialModeUI", held.transform));
            // The loading indicator the editor puts over the screen while it works (a dimmed background and a spinner),
            // for the popup manager to copy when its own prefab holder lacks one.
            var indicatorType = Find("CyneRa.Legacy.LoadingIndicator");
            var popupsType = Find("CyneRa.Legacy.PopupManager");
            var popups = popupsType != null ? (Component)UnityEngine.Object.FindObjectOfType(popupsType) : null;
            if (indicatorType != null && popups != null && Get(popups, "loadingIndicatorPrefab") is GameObject current && current.GetComponent(indicatorType) == null)
            {
                var indicator = MakeUI("LoadingIndicator", held.transform);
                indicator.AddComponent<UIPanel>();
                var loading = indicator.AddComponent(indicatorType);
                TrySet(loading, "background", MakeUI("Background (Overlay)", indicator.transform).AddComponent<UISprite>());
                TrySet(loading, "spinner", MakeUI("Sprite(LoadingIndicator)", indicator.transform).AddComponent<UISprite>());
                TrySet(popups, "loadingIndicatorPrefab", indicator);
            }
            // The progress bar the popup manager copies while a design's shapes download.
            var barType = Find("CyneRa.Legacy.UploadProgressBar");
            if (barType != null && popups != null && !(Get(popups, "uploadProgressBarPrefab") is GameObject held2 && held2.GetComponent(barType) != null))
            {
                var bar = MakeUI("UploadProgressBar", held.transform);
                bar.AddComponent<UIPanel>();
                var progress = bar.AddComponent(barType);
                TrySet(progress, "slider", MakeUI("Slider", bar.transform).AddComponent<UISlider>());
                TrySet(progress, "label", MakeUI("Label", bar.transform).AddComponent<UILabel>());
                TrySet(progress, "backgroundOverlay", MakeUI("Background (Overlay)", bar.transform).AddComponent<UISprite>());
                TrySet(progress, "cancelButton", MakeUI("CancelButton", bar.transform));
                TrySet(popups, "uploadProgressBarPrefab", bar);
            }
            foreach (var swatch in new[] { "lava", "ice", "grass", "red_brick", "grey_stone", "wood" })
                Resources.Register("Items/" + swatch, new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = swatch });

            // The voxel editor: the world and its terrain tool on one object, editing a 40-cube volume; a second volume
            // shows the wireframe of a selection being moved. A voxel is a millimetre of the design, as the shapes' units
            // (the platform's size and the dimension labels count voxels as millimetres); the volume sits centred on the canvas in x and y,
            // its bottom layer on the ground (z = 0; the code's z points down, a voxel's world point is its array point less half the
            // width and depth and the whole height, as the maze avatar and the game kits place and collide by).
            // (Under a parent of its own: AR places and scales the voxel world by moving that parent.)
            var worldObject = Make("World", Make("WorldParent", root.transform).transform);
            var modifyTerrain = Add(worldObject, "CyneRa.Legacy.ModifyTerrain");
            var world = Add(worldObject, "CyneRa.Legacy.World");
            TrySet(world, "modifyTerrain", modifyTerrain);
            var volume = Make("PicaVoxel Volume", worldObject.transform).AddComponent<PicaVoxel.Volume>();
            var wireframe = Make("WireframeVoxelObject", worldObject.transform).AddComponent<PicaVoxel.Volume>();
            // The package's frame prefab, which the volumes copy for a frame (and the editor for a duplicated or captured shape).
            var framePrefab = Make("PicaVoxelFrame", held.transform);
            framePrefab.AddComponent<PicaVoxel.Frame>();
            TrySet(shapeManager, "picaVoxelFramePrefab", framePrefab);
            foreach (var v in new[] { volume, wireframe })
            {
                v.FramePrefab = framePrefab;
                v.VoxelSize = 1f;
                v.Material = new Material(Shader.Find("Standard")) { name = "PicaVoxel" };
                v.transform.localPosition = new Vector3(-20f, -20f, -40f);
                v.CreateNew(40, 40, 40);
            }
            // The particles a removed block breaks into, and those of a remove that hits no block (the ground shattering).
            var destroyParticles = Make("DestroyParticles", held.transform);
            destroyParticles.AddComponent<ParticleSystem>();
            TrySet(modifyTerrain, "destroyParticlePrefab", destroyParticles);
            var missParticles = Make("SubtractMissParticles", held.transform);
            Make("ShatteredGround", missParticles.transform).AddComponent<ParticleSystem>();
            TrySet(modifyTerrain, "subtractMissParticlePrefab", missParticles);
            TrySet(modifyTerrain, "voxelObject", volume);
            // The block size icon's size for each of the five block sizes.
            TrySet(modifyTerrain, "blockSizeIconSizes", new[] { new Vector2(20f, 20f), new Vector2(28f, 28f), new Vector2(36f, 36f), new Vector2(44f, 44f), new Vector2(52f, 52f) });
            TrySet(modifyTerrain, "wireframeVoxelObject", wireframe);
            TrySet(references, "voxelObject", volume.gameObject);
            // The hitbox round the volume of a new blocker design (40 voxels a side, and the ground layer under it), on the shapes'
            // layer: a click's ray enters the volume where it meets the hitbox.
            var hitbox = Make("Hitbox", volume.transform).AddComponent<BoxCollider>();
            hitbox.center = new Vector3(20f, 20f, 20.5f);
            hitbox.size = new Vector3(40f, 40f, 41f);
            hitbox.gameObject.layer = LayerMask.NameToLayer("Shapes");
            TrySet(references, "hitboxCollider", hitbox);
            // The design area's bars: the twelve edges of that volume's box over the ground (hidden until a design opens), a Shaper
            // design's as a blocker design's; while the area is shown the camera shows those on the box's far side
            // (CameraOrbit.HandleDesignBoundsVisibilty).
            var bars = new GameObject[12];
            for (int i = 0; i < bars.Length; i++)
            {
                int axis = i / 4, corner = i % 4;
                var scale = Vector3.one * 0.5f;
                scale[axis] = 40f;
                var position = new Vector3(0f, 0f, -20f);
                for (int other = 0, k = 0; other < 3; other++)
                    if (other != axis) position[other] += ((corner >> k++) & 1) == 0 ? -20f : 20f;
                bars[i] = Make("DesignAreaBar" + i, editor.transform);
                bars[i].transform.position = position;
                bars[i].transform.localScale = scale;
                bars[i].SetActive(false);
            }
            TrySet(references, "baseBoundsBars", bars);
            TrySet(references, "boundBarsForShaper", bars);
            // Hidden until a voxel design opens (the design manager shows it then, and hides it again on leaving).
            volume.gameObject.SetActive(false);

            // The notes' world-space prefab and colours.
            EditorNotes.Build(held.transform);
            // The challenge path's cards.
            EditorChallengePath.Build(held.transform);
            // The AR rig and its set-up popup.
            EditorAR.Build(root.transform, held.transform);
            // The hero editor's panels.
            EditorHeroEditor.Build(held.transform);
            // The replayer's UI.
            EditorReplayer.Build(root.transform, held.transform);

            // Every other reference the scene file sets gets a plain object of its own (but the learn page's author character, which
            // the page makes when the design has comments: ReplayLearnUIUnit.InitCommenter; nor the shape manager's colour picker, the start
            // scene's, which it takes itself: ShapeManager.cs:304; nor the world's block size slider, read by no code it runs: World.cs:1007; nor the
            // shape manager's parts the start and splash scenes' references hand it, its canvas's 3D text with them: ReferenceManagerEditor.cs:118-131).
            foreach (var holder in new[] { root, held })
                foreach (var component in holder.GetComponentsInChildren<MonoBehaviour>(true))
                    SceneReferences.Fill(component, 1, component.GetType().Name == "ShapeManager"
                                         ? new[] { "shaperCustomColorPicker", "saveIcon", "messagePanel", "messageLabel", "messageSprite", "boardOverlays", "trucksCheckbox", "button3DView",
                                                   "labelLayerCount", "undoButton", "redoButton", "groupButton", "ungroupButton", "ButtonMaximise", "Maker3DInput" }
                                         : component.GetType().Name == "ShapeCanvas" ? new[] { "Text3d" } : new[] { "authorCharacter", "blockSizeSlider" });
            // The old planet and its generator.
            OldPlanet.Build(root.transform, held.transform);
        }
    }
}
