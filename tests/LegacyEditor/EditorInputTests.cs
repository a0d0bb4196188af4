using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>
    /// J38–J44, J74 through the Player's own input: the shipped shapes picked from the drawer, the manipulation icons pressed and
    /// dragged with the mouse, the editor's buttons, fields and tabs clicked and typed into.
    /// </summary>
    public class EditorInputTests
    {
        internal static Vector3 ScreenOf(GameObject go) { return ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(go.transform.position); }

        internal static GameObject Icon(ShapeUIType type) { return ShapeManager.Instance.cachedShapeUIs[type]; }

        internal static void Drag(Vector3 from, Vector3 to)
        {
            Input.SetMousePosition(from);
            EngineLoop.Frame();
            Input.SetMouseButton(0, true);
            EngineLoop.Frames(2);
            for (int i = 1; i <= 8; i++) { Input.SetMousePosition(Vector3.Lerp(from, to, i / 8f)); EngineLoop.Frames(2); }
            Input.SetMouseButton(0, false);
            EngineLoop.Frames(10);
        }

        internal static void Tap(Vector3 at) { Drag(at, at); }

        /// <summary>
        /// A new design with the shipped cube and, stacked on it, the shipped cylinder (selected), both from the drawer; the
        /// wheel zooms out until the stack's icons are in view.
        /// </summary>
        internal static ViewShape CubeAndCylinder()
        {
            EditorScenes.SignInAndStartShaper();
            Player.Commands.Run("click StartRoot/ShapePanel/shape3DInShapePanelGrid/005");
            EngineLoop.Frames(30);
            Player.Commands.Run("click StartRoot/ShapePanel/shape3DInShapePanelGrid/001");
            EngineLoop.Frames(30);
            Player.Commands.Run("scroll -2");
            EngineLoop.Frames(60);
            return ShapeManager.Instance.selectedShapes.Single().GetComponent<ViewShape>();
        }

        [Fact]
        public void TheUndoButtonTakesNoClickWithNoDesignOpen()
        {
            EditorScenes.SignIn();
            Player.Commands.Run("click Cameras/PopupsCamera/HomeMenu/TopBar/DesignTab");
            EngineLoop.RunFor(1f);
            EditorScenes.Errors.Clear();
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(10);
            Assert.Null(ShapeManager.Instance.GetDesign());
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        [Fact]
        public void ShapesFromTheDrawerMoveWithTheMouseAndTheUndoButtonTakesTheMoveBack()
        {
            var cylinder = CubeAndCylinder();
            Assert.Equal(new[] { "Cube", "Cylinder" }, ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Select(s => s.GetComponent<ViewShape>().dataModelMesh.meshName));
            var before = cylinder.transform.position;

            var grip = ScreenOf(Icon(ShapeUIType.MoveIcon));
            int steps = ShapeManager.Instance.shapeCanvas.undoStates.Count;
            Drag(grip, grip + new Vector3(300, 0, 0));
            Assert.True(cylinder.transform.position.x - before.x > 10f, EditorScenes.Report());
            Assert.Equal(steps + 1, ShapeManager.Instance.shapeCanvas.undoStates.Count);

            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(10);
            Assert.Equal(before, cylinder.transform.position);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/redoButton");
            EngineLoop.Frames(10);
            Assert.True(cylinder.transform.position.x - before.x > 10f);

            // The right arrow key moves the selection by the editor's arrow step, and undo takes that back too.
            var dragged = cylinder.transform.position;
            Player.Commands.Run("key RightArrow");
            EngineLoop.Frames(10);
            Assert.Equal(dragged.x + ShapeManager.Instance.shapeArrowMoveAmount, cylinder.transform.position.x, 2);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(10);
            Assert.Equal(dragged, cylinder.transform.position);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        [Fact]
        public void RotatingScalingRaisingShearingAndExtrudingFollowTheMouse()
        {
            var cylinder = CubeAndCylinder();
            var rotate = ScreenOf(Icon(ShapeUIType.RotateIcon));
            Drag(rotate, rotate + new Vector3(0, -100, 0));
            Assert.True(Quaternion.Angle(Quaternion.identity, cylinder.transform.rotation) > 10f, "rotate: " + cylinder.transform.rotation.eulerAngles);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(10);
            var scale = ScreenOf(Icon(ShapeUIType.ScaleIcon));
            Drag(scale, scale + new Vector3(60, -60, 0));
            Assert.NotEqual(40f, cylinder.GetWorldBounds().size.x, 1);

            var start = cylinder.transform.position;
            var raise = ScreenOf(Icon(ShapeUIType.RaiseIcon));
            Drag(raise, raise + new Vector3(0, -60, 0));
            Assert.True(Mathf.Abs(cylinder.transform.position.z - start.z) > 2f, "raise: " + cylinder.transform.position + EditorScenes.Report());

            var size = cylinder.GetWorldBounds().size;
            var extrude = ScreenOf(Icon(ShapeUIType.ExtrudeIcon));
            Drag(extrude, extrude + new Vector3(0, 60, 0));
            Assert.NotEqual(size.z, cylinder.GetWorldBounds().size.z, 1);

            size = cylinder.GetWorldBounds().size;
            var shear = ScreenOf(Icon(ShapeUIType.ShearIcon));
            Drag(shear, shear + new Vector3(-60, 0, 0));
            Assert.NotEqual(size, cylinder.GetWorldBounds().size);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        [Fact]
        public void TheRotateIconsHandlesAndTypedAngleTurnTheShapeAndUndoTakesEachBack()
        {
            // The shipped cylinder in the editor's default view.
            EditorScenes.SignInAndStartShaper();
            Player.Commands.Run("click StartRoot/ShapePanel/shape3DInShapePanelGrid/001");
            EngineLoop.Frames(30);
            var cylinder = ShapeManager.Instance.selectedShapes.Single().GetComponent<ViewShape>();
            Tap(ScreenOf(Icon(ShapeUIType.RotateIcon)));
            Assert.True(ShapeManager.Instance.IsRotationHandlesOn, EditorScenes.Report());
            // The z ring's grip, pressed near its +x side (it is 6 across) and dragged a quarter turn round the selection's centre.
            var zGrip = Player.Commands.FindPath("EditorRoot/ShapeManager/RotationHandle/rotate_z").transform;
            var grip = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(zGrip.position + 2.5f * zGrip.right);
            var centre = ScreenOf(cylinder.gameObject);
            Drag(grip, centre + Quaternion.Euler(0, 0, 90) * (grip - centre));
            Assert.True(Quaternion.Angle(Quaternion.identity, cylinder.transform.rotation) >= 15f, "handle: " + cylinder.transform.rotation.eulerAngles);
            // About z: its own z axis stays upright.
            Assert.True(Vector3.Angle(Vector3.forward, cylinder.transform.forward) < 1f, "handle: " + cylinder.transform.rotation.eulerAngles);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(10);
            Assert.Equal(Quaternion.identity, cylinder.transform.rotation);

            Player.Commands.Run("type EditorRoot/PrecisionToolUIManager/PrecisionAnchor/RotationPanel/AnchorRoot/_inputZ 45");
            EngineLoop.Frames(5);
            Assert.Equal(45f, cylinder.transform.eulerAngles.z, 1);
            // An angle that is not a number is refused, and the shape keeps its turn.
            Player.Commands.Run("type EditorRoot/PrecisionToolUIManager/PrecisionAnchor/RotationPanel/AnchorRoot/_inputZ abc");
            EngineLoop.Frames(5);
            Assert.Equal(45f, cylinder.transform.eulerAngles.z, 1);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(10);
            Assert.Equal(Quaternion.identity, cylinder.transform.rotation);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>Shapes built again by redo stand on the shapes' layer, as those from the drawer: a tap selects one, and snapping takes another onto it.</summary>
        [Fact]
        public void ShapesRedoneAreSelectedByATapAndSnappedTo()
        {
            CubeAndCylinder();
            foreach (var line in new[] { "undoButton", "undoButton", "redoButton", "redoButton" })
            {
                Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/" + line);
                EngineLoop.Frames(10);
            }
            var cube = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Single(s => s.GetComponent<ViewShape>().dataModelMesh.meshName == "Cube");
            var cylinder = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Single(s => s != cube);
            Tap(new Vector3(300, 300));
            Assert.Empty(ShapeManager.Instance.selectedShapes);
            Tap(ScreenOf(cylinder) + new Vector3(0, 30));
            Assert.Equal(new[] { cylinder }, ShapeManager.Instance.selectedShapes);

            Tap(ScreenOf(Icon(ShapeUIType.MenuIcon)));
            EngineLoop.Frames(60);
            Tap(ScreenOf(Icon(ShapeUIType.SnappingIcon)));
            // The cube's front face.
            Tap(ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(10, -20, -10)));
            Assert.Equal(-20f, cylinder.transform.position.y, 1);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        [Fact]
        public void APreciseWidthTypedInTheSizePanelResizesAndAnEmptyOneChangesNothing()
        {
            var cylinder = CubeAndCylinder();
            DimensionsManager.Instance.UsingImperialSystem = false;
            Tap(ScreenOf(Icon(ShapeUIType.ScaleIcon)));
            const string panel = "EditorRoot/PrecisionToolUIManager/PrecisionAnchor/DimensionPanel/AnchorRoot/";

            Player.Commands.Run("type " + panel + "_inputX 60");
            EngineLoop.Frames(5);
            Assert.Equal(60f, cylinder.GetWorldBounds().size.x, 1);
            int steps = ShapeManager.Instance.shapeCanvas.undoStates.Count;

            Player.Commands.Run("type " + panel + "_inputY");
            EngineLoop.Frames(5);
            Assert.Equal(40f, cylinder.GetWorldBounds().size.y, 1);
            Assert.Equal(steps, ShapeManager.Instance.shapeCanvas.undoStates.Count);

            // Each tab shows its own panel and switches to its tool, the others off.
            var kinds = new[] { "Position", "Rotation", "Dimension" };
            foreach (var kind in kinds)
            {
                Player.Commands.Run("click EditorRoot/PrecisionToolUIManager/" + kind + "Tab");
                EngineLoop.Frames(5);
                Assert.Equal((kind == "Position", kind == "Rotation", kind == "Dimension"), (ShapeManager.Instance.IsPreciseMoveUIOn, ShapeManager.Instance.IsRotationHandlesOn, ShapeManager.Instance.IsPreciseScaleUIOn));
                // (What shows of a panel, its fields, reset buttons and step field, shows with it alone.)
                Assert.Equal(new[] { kind }, kinds.Where(k => Player.Commands.FindPath("EditorRoot/PrecisionToolUIManager/PrecisionAnchor/" + k + "Panel").GetComponentsInChildren<BoxCollider>().Length > 0));
            }
        }

        [Fact]
        public void TheShapeMenuCopiesFlipsAndTurnsSnappingOn()
        {
            CubeAndCylinder();
            Tap(ScreenOf(Icon(ShapeUIType.MenuIcon)));
            EngineLoop.Frames(60);

            Tap(ScreenOf(Icon(ShapeUIType.DuplicateIcon)));
            Assert.Equal(3, ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count);
            var copy = ShapeManager.Instance.selectedShapes.Single();
            Tap(ScreenOf(Icon(ShapeUIType.FlipIcon)));
            Assert.Equal(-1f, copy.transform.localScale.x);
            Tap(ScreenOf(Icon(ShapeUIType.SnappingIcon)));
            Assert.True(ShapeManager.Instance.SnappingActive, EditorScenes.Report());
            // Its panel says to snap; with its snap point toggle on, to choose where (off again for the snap below).
            var snapping = ShapeManager.Instance.SnappingTool;
            Assert.Equal("Snap", snapping.infoLabelSnapPointBottom.activeInHierarchy ? snapping.infoLabelSnapPointBottom.GetComponent<UILabel>().text : null);
            Player.Commands.Run("click EditorRoot/SnappingToolController(Clone)/_panelRoot/snapPointToggle");
            Assert.Equal("Choose where to snap", snapping.infoLabelSnapPointChoose.activeInHierarchy ? snapping.infoLabelSnapPointChoose.GetComponent<UILabel>().text : null);
            Player.Commands.Run("click EditorRoot/SnappingToolController(Clone)/_panelRoot/snapPointToggle");
            // A tap on the cube's front face snaps the copy onto it, facing out of it.
            Tap(ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(0, -20, -15)));
            Assert.False(ShapeManager.Instance.SnappingActive);
            // Its controls went with its panel.
            Assert.Empty(snapping.GetComponentsInChildren<BoxCollider>());
            Assert.Equal(-20f, copy.transform.position.y, 1);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        [Fact]
        public void TheMenusGroupTakesInTheShapeTappedNextAndApplyGroupsThemUntilUndone()
        {
            var cylinder = CubeAndCylinder();
            var cube = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.First().GetComponent<ViewShape>();
            Tap(ScreenOf(Icon(ShapeUIType.MenuIcon)));
            EngineLoop.Frames(60);
            Tap(ScreenOf(Icon(ShapeUIType.GroupIcon)));
            EngineLoop.Frames(30);
            Assert.True(ShapeManager.Instance.groupingActive);
            // The cube's front face, below the cylinder stacked on it.
            Tap(ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(0, -20, -15)));
            Assert.Equal(2, ShapeManager.Instance.selectedShapes.Count);
            Player.Commands.Run("click EditorRoot/SpecialModeUI/PanelRoot/GroupingPage/_applyBtn");
            EngineLoop.Frames(30);

            Assert.False(ShapeManager.Instance.groupingActive);
            Assert.NotEqual(string.Empty, cube.dataModelShape.modelBase.groupUID);
            Assert.Equal(cube.dataModelShape.modelBase.groupUID, cylinder.dataModelShape.modelBase.groupUID);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(10);
            Assert.Equal((string.Empty, string.Empty), (cube.dataModelShape.modelBase.groupUID, cylinder.dataModelShape.modelBase.groupUID));
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        [Fact]
        public void TypedTextBecomesAShapeBuiltFromTheFontsGlyphOutlines()
        {
            EditorScenes.SignInAndStartShaper();

            Player.Commands.Run("click EditorRoot/TextPanelState/NewTextButton");
            EngineLoop.Frames(30);
            Player.Commands.Run("type EditorRoot/TextPanelState/TextInput Hi");
            EngineLoop.Frames(30);

            var text = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Single().GetComponent<ViewShape>();
            Assert.Equal("Hi", text.dataModelShape.modelBase.text);
            var glyphs = TextPanelState.Instance.text3d.GetComponent<TTFText>().outlines;
            Assert.Equal(2, glyphs.Length);
            // The "H" is one closed boundary, the "i" two (its stem and its dot).
            Assert.Equal(new[] { 1, 2 }, glyphs.Select(g => g.boundaries.Count));
            Assert.True(text.meshForDisplay.vertexCount > 24, EditorScenes.Report());
            // It stands on the platform (z 0; up is -z), its depth above it.
            Assert.Equal(0f, text.GetWorldBounds().max.z, 2);
            Assert.Equal(-5f, text.GetWorldBounds().min.z, 2);

            // A colour typed in the picker's hex field: the text takes no keys meanwhile, and is the selected text again after.
            Assert.True(TextPanelState.Instance.isTextObjectSelected);
            bool whileTyping = true;
            var hex = ReferenceManagerStart.Instance.colorPicker.hexInput;
            hex.onSubmit.Add(new EventDelegate(() => whileTyping = TextPanelState.Instance.isTextObjectSelected));
            Player.Commands.Run("type StartRoot/ShapePanel/colorsPanel/colorPicker/HexInput FF0000");
            Assert.False(whileTyping);
            Assert.True(TextPanelState.Instance.isTextObjectSelected);
            Assert.Same(text.gameObject, ShapeManager.Instance.selectedText);
        }

        /// <summary>At its first opening (ada online, no design left before) the print shop tab shows its waiting panel alone.</summary>
        [Fact]
        public void ThePrintShopTabShowsItsWaitingPanelAloneBeforeAnyCheck()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                EditorScenes.StartShaper();
                Player.Commands.Run("click StartRoot/tabButtonParent/tabButtonGrid/printShopTab");
                EngineLoop.Frames(5);
                Assert.Equal(new[] { true, false, false }, new[] { "uncheckedObject/uncheckedWaitingPanel", "uncheckedObject/uncheckedFailedPanel", "isCheckedObject" }
                    .Select(part => Player.Commands.FindPath("EditorRoot/PrintCheckFSM/PrintShopPanel/" + part) != null));
            }
            finally
            {
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }

        [Fact]
        public void ThePrintShopTabsCheckButtonScoresTheDesignAndItsButtonsFindAndDeleteTheFloatingShape()
        {
            var cylinder = CubeAndCylinder();
            // The cube stands on the platform (its base at z 0, up being -z), the cylinder on the cube (0.1 into it).
            var cube = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.First().GetComponent<ViewShape>();
            Assert.Equal(0f, cube.GetWorldBounds().max.z, 2);
            Assert.InRange(cylinder.GetWorldBounds().max.z - cube.GetWorldBounds().min.z, 0.09f, 0.11f);
            // Upright: the cylinder's top is its round face, 40 across both ways.
            var top = cylinder.meshForDisplay.vertices.Select(v => cylinder.transform.TransformPoint(v)).Where(v => v.z < cylinder.GetWorldBounds().min.z + 0.01f).ToList();
            Assert.Equal(40f, top.Max(v => v.x) - top.Min(v => v.x), 0);
            Assert.Equal(40f, top.Max(v => v.y) - top.Min(v => v.y), 0);
            // Raised clear of the cube, it floats.
            var raise = ScreenOf(Icon(ShapeUIType.RaiseIcon));
            Drag(raise, raise + new Vector3(0, 60, 0));
            Player.Commands.Run("click StartRoot/tabButtonParent/tabButtonGrid/printShopTab");
            EngineLoop.Frames(5);
            Player.Commands.Run("click EditorRoot/PrintCheckFSM/PrintShopPanel/checkButton");
            Assert.True(EngineLoop.RunUntil(() => CyneRa.PrintCheck.PrintCheckFSM.Instance.CurrentPrintCheckState == CyneRa.PrintCheck.PrintCheckStateType.Complete, 900), EditorScenes.Report());
            const string panel = "EditorRoot/PrintCheckFSM/PrintShopPanel/";
            var score = Player.Commands.FindPath(panel + "isCheckedObject/printScoreText").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("1 shape is floating", Player.Commands.FindPath(panel + "isCheckedObject/floatingShapesPanel/floatingShapesText").GetComponent<TMPro.TextMeshProUGUI>().text);
            // Each floating shape costs points: the yellow band, in the palette's sunny.
            Assert.Equal("Check before printing", score.text);
            Assert.Equal(CyneRa.Settings.MEColors.GetColor(CyneRa.Settings.MEColors.EnuMEColors.Sunny), score.color);
            // Nothing reaches below the platform.
            Assert.Equal(CyneRa.PrintCheck.PlatformCutState.NoOverlap, CyneRa.PrintCheck.PrintCheckFSM.Instance.LastResult.platformCutStatus);
            // so the cut-off warning's text stays hidden with its panel.
            Assert.False(((Component)Player.SceneBuilder.Get(score.GetComponentInParent<CyneRa.PrintCheck.PrintShopPanel>(), "cutOffText")).gameObject.activeInHierarchy);

            // Find turns the camera to the cylinder, its centre in the middle of the screen.
            Player.Commands.Run("click " + panel + "isCheckedObject/floatingShapesPanel/findFloatingShapeButton");
            EngineLoop.RunFor(2f);
            var centre = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(cylinder.GetWorldBounds().center);
            Assert.Equal(Screen.width / 2f, centre.x, 0);
            Assert.Equal(Screen.height / 2f, centre.y, 0);
            // Delete all removes it: ready to print, in the palette's lime; undo brings it back, and the result goes until the next check.
            Player.Commands.Run("click " + panel + "isCheckedObject/floatingShapesPanel/deleteAllButton");
            EngineLoop.Frames(30);
            Assert.Single(ShapeManager.Instance.shapeCanvas.ShapesInCanvas);
            Assert.Equal(CyneRa.Settings.MEColors.GetColor(CyneRa.Settings.MEColors.EnuMEColors.Lime), score.color);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(30);
            Assert.Equal(2, ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count);
            Assert.False(score.gameObject.activeInHierarchy);

            // Its help and tips buttons open their pages, its report button the report popup on the print shop's problem.
            var opened = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (text, trace, type) => { if (text.StartsWith("Application.OpenURL")) opened.Add(text); };
            Application.logMessageReceived += log;
            foreach (var button in new[] { "helpButton", "tipsButton", "reportAProblemButton" }) Player.Commands.Run("click " + panel + button);
            Application.logMessageReceived -= log;
            Assert.Collection(opened, help => Assert.Contains("print-check-work", help), tips => Assert.Contains("print-check-tips", tips));
            EngineLoop.Frames(5);
            // It opens on its text page alone.
            Assert.Equal((EnuReportPopupType.ReportPrintShopProblem, false), (ReportPopup.Instance.type, ReportPopup.Instance.reportOptionsScreen.gameObject.activeSelf));
            // Its Next sends nothing with no text; with a note of 8 characters or more it sends it and closes.
            var text = ReportPopup.Instance.reportTextInputScreen;
            const string page = "ReferenceManagerSplash/popupHighRoot/ReportDesignPopup/ReportTextInputScreen/";
            Player.Commands.Run("click " + page + "ButtonNext");
            Assert.True(text.gameObject.activeSelf);
            Player.Commands.Run("type " + page + "TextInput The base came out warped");
            Player.Commands.Run("click " + page + "ButtonNext");
            Assert.False(text.gameObject.activeSelf);
        }
    
        [Fact]
        public void TheWorkspacesFloorSwitchesShowTheGridTheSolidFloorOrNone()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var editor = ReferenceManagerEditor.Instance;
            const string Workspace = "click StartRoot/Gallery/workspace/";
            Player.Commands.Run("click StartRoot/tabButtonParent/tabButtonGrid/workspaceTabButton");
            Player.Commands.Run(Workspace + "floorNoneToggle");
            Assert.False(editor.platformObject.activeSelf);
            Player.Commands.Run(Workspace + "floorSolidToggle");
            Assert.Equal((true, false), (editor.platformObject.activeSelf, editor.baseGridProjector.enabled));
            Player.Commands.Run(Workspace + "floorGridToggle");
            Assert.Equal((true, true), (editor.platformObject.activeSelf, editor.baseGridProjector.enabled));
            // A width typed: the field shows it in mm, the platform takes it and it is kept for the next start.
            var workspace = DesignManager.Instance.workspace;
            Player.Commands.Run("type StartRoot/Gallery/workspace/xAxisInput 120");
            Assert.Equal(("120.0mm", 120, 120), (workspace.xAxisInput.text, Mathf.RoundToInt(workspace.GetPlatformWidth()), PlayerPrefs.GetInt("PlatformSizeX")));
            // A new design's background and light are the first swatches, marked; the default light pressed again opens no picker.
            Assert.True(workspace.backgroundColourButtons[0].transform.Find("SelectedObject").gameObject.activeSelf);
            Player.Commands.Run(Workspace + "lightingColourButtons0");
            Assert.False(MEColourPicker.IsColourPickerActive);
            // The design area hidden (no bar of it shown), then shown again (its far bars), the choice kept.
            Player.Commands.Run(Workspace + "baseHideToggle");
            Assert.Equal((false, 0), (workspace.printAreaVisible, PlayerPrefs.GetInt("PlateVisibility")));
            Assert.DoesNotContain(editor.baseBoundsBars, bar => bar.activeSelf);
            Player.Commands.Run(Workspace + "baseShowToggle");
            Assert.Equal((true, 1), (workspace.printAreaVisible, PlayerPrefs.GetInt("PlateVisibility")));
            Assert.Contains(editor.baseBoundsBars, bar => bar.activeSelf);
        }
}
}
