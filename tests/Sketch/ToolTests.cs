using System.Linq;
using Sketch.Components;
using Sketch.Core;
using Sketch.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J64: the 3D tools, opened from the left toolbar, change the solids; the 3D undo puts them back.</summary>
    public class ToolTests
    {
        static SolidShape Box()
        {
            SketchHarness.OpenNewSketch();
            var solid = SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            SketchHarness.ToolButton(SketchStateType.Move3DShape);
            Assert.Equal(SketchStateType.Move3DShape, DrawingManager.CurrentSketchState);
            return solid;
        }

        [Fact]
        public void DraggingASolidWithTheMoveGizmoMovesItAndUndoPutsItBack()
        {
            var solid = Box();
            // The press on the box's top face picks it up; the drag moves it over that face's plane.
            SketchHarness.Drag(new Vector3(0, 2, 0), new Vector3(1, 2, 0));
            Assert.InRange(solid.transform.position.x, 0.8f, 1.05f);
            Assert.Equal(0f, solid.transform.position.y, 2);
            Assert.Equal(0f, solid.transform.position.z, 2);

            Undo();
            Assert.Equal(0f, Solid().transform.position.x, 2);
        }

        [Fact]
        public void TheRotateAndScaleGizmosTurnAndGrowTheSelectedSolidAndUndoPutsThemBack()
        {
            var solid = Box();
            SketchHarness.Click(new Vector3(0, 2, 0));
            Assert.True(solid.IsSelected);

            // Rotate: a drag inside the gizmo's sphere turns the solid freely.
            SketchHarness.ToolButton(SketchStateType.Rotate3DShape);
            SketchHarness.Drag(new Vector3(1.5f, 2, 0), new Vector3(1.5f, 2, 1));
            Assert.True(Quaternion.Angle(Quaternion.identity, solid.transform.rotation) > 10f);
            Undo();
            solid = Solid();
            Assert.True(Quaternion.Angle(Quaternion.identity, solid.transform.rotation) < 0.5f);

            // Scale: the handle on the box's +X side dragged a unit outward grows it evenly about its pivot.
            SketchHarness.Click(new Vector3(0, 2, 0));
            SketchHarness.ToolButton(SketchStateType.Scale3DShape);
            var handle = Object.FindObjectsOfType<RuntimeGizmos.GizmoHandleTag>()
                .Where(t => t.Kind == RuntimeGizmos.GizmoHandleKind.ScaleCube && t.GetComponent<Collider>().enabled)
                .Select(t => t.GetComponent<Collider>().bounds.center).OrderByDescending(c => c.x).First();
            SketchHarness.Drag(handle, handle + Vector3.right);
            Assert.InRange(solid.transform.localScale.x, 1.1f, 2f);
            Assert.Equal(solid.transform.localScale.x, solid.transform.localScale.y, 3);
            Undo();
            Assert.Equal(1f, Solid().transform.localScale.x, 3);
        }

        [Fact]
        public void TheRulerShowsTheSizeOfTheSolidBeingScaled()
        {
            Box();
            SketchHarness.Click(new Vector3(0, 2, 0));
            SketchHarness.ToolButton(SketchStateType.Scale3DShape);
            string Label(string line) => GameObject.Find("AdvanceModule/RulerTool/" + line + "Line/Label")?.GetComponent<TMPro.TMP_Text>().text;
            Assert.Equal(("40.00<sub>mm</sub>", "20.00<sub>mm</sub>", "20.00<sub>mm</sub>"), (Label("Width"), Label("Height"), Label("Depth")));
        }

        [Fact]
        public void ClickingIntoAMovePanelFieldAndAwayLeavesTheSolidWhereItIs()
        {
            var solid = Box();
            SketchHarness.Click(new Vector3(0, 2, 0));
            // The field shows two decimals (millimetres) of a position that has more.
            const string move = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/Move3DShapePanel/_inputXField";
            SketchHarness.Line("type " + move + " 1.234");
            var field = Player.Commands.FindPath(move).GetComponent<TMPro.TMP_InputField>();
            Assert.Equal("1.23", field.text);
            float x = solid.transform.position.x;
            SketchHarness.TypeUI(field, field.text);
            Assert.Equal(x, solid.transform.position.x, 6);
        }

        [Fact]
        public void ClickingIntoAScalePanelFieldAndAwayLeavesTheSolidsSize()
        {
            var solid = Box();
            SketchHarness.Click(new Vector3(0, 2, 0));
            SketchHarness.ToolButton(SketchStateType.Scale3DShape);
            // The field shows two decimals (millimetres) of a size that has more.
            const string scale = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/Scale3DShapePanel/_inputXField";
            SketchHarness.Line("type " + scale + " 41.234");
            var field = Player.Commands.FindPath(scale).GetComponent<TMPro.TMP_InputField>();
            Assert.Equal("41.23", field.text);
            float size = solid.transform.localScale.x;
            SketchHarness.TypeUI(field, field.text);
            Assert.Equal(size, solid.transform.localScale.x, 6);
        }

        [Fact]
        public void TheColourToolRecoloursThePickedSolidAndUndoPutsTheColourBack()
        {
            var solid = Box();
            Color before = solid.LocalSketchViewShape.GetColour();
            SketchHarness.ToolButton(SketchStateType.Change3DShapeColor);
            Assert.Equal(SketchStateType.Change3DShapeColor, DrawingManager.CurrentSketchState);
            var panel = Object.FindObjectOfType<StereoView_ColorToolPanelUI>();
            Assert.NotNull(panel);

            SketchHarness.Click(new Vector3(0, 2, 0));
            Assert.Same(solid, panel.SelectedSolidShape);
            SketchHarness.Field<FlexibleColorPicker>(panel, "_localColorPicker").SetColor(Color.red);
            SketchHarness.ClickUI(SketchHarness.Field<Button>(panel, "_applyBtn").gameObject);
            Assert.Equal(Color.red, solid.LocalSketchViewShape.GetColour());

            Undo();
            Assert.Equal(before, Solid().LocalSketchViewShape.GetColour());
        }

        [Fact]
        public void TheColourToolOpenedOnASelectedSolidShowsItsColourSoApplyKeepsIt()
        {
            var solid = Box();
            SketchHarness.Click(new Vector3(0, 2, 0));
            Assert.True(solid.IsSelected);
            Color before = solid.LocalSketchViewShape.GetColour();
            SketchHarness.ToolButton(SketchStateType.Change3DShapeColor);
            var panel = Object.FindObjectOfType<StereoView_ColorToolPanelUI>();
            Assert.Same(solid, panel.SelectedSolidShape);
            EngineLoop.Frames(2);

            SketchHarness.ClickUI(SketchHarness.Field<Button>(panel, "_applyBtn").gameObject);
            Assert.Equal(before, solid.LocalSketchViewShape.GetColour());
        }

        [Fact]
        public void ClickingIntoARotatePanelFieldAndAwayLeavesTheSolidsAngle()
        {
            var solid = Box();
            SketchHarness.Click(new Vector3(0, 2, 0));
            SketchHarness.ToolButton(SketchStateType.Rotate3DShape);
            // The field shows two decimals of an angle that has more.
            const string rotate = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/Rotate3DShapePanel/_inputYField";
            SketchHarness.Line("type " + rotate + " 30.234");
            var field = Player.Commands.FindPath(rotate).GetComponent<TMPro.TMP_InputField>();
            Assert.Equal("30.23", field.text);
            float y = solid.transform.rotation.eulerAngles.y;
            SketchHarness.TypeUI(field, field.text);
            Assert.Equal(y, solid.transform.rotation.eulerAngles.y, 4);
        }

        [Fact]
        public void ThePrimitivesPanelsCubeStandsOnTheGroundWhereItIsDragged()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.ToolButton(SketchStateType.AddPrimitiveSolid);
            // The panel's button of the basic cube the app ships, then a drag over the ground in front.
            SketchHarness.Line("click " + SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/AddPrimitiveSolidPanel/Content/Mesh_b62bcad7-6f4b-4a87-a035-620fb84134bf");
            SketchHarness.Drag(new Vector3(0, 0, 2), new Vector3(3, 0, 2));
            var cube = Solid();
            Assert.Equal("b62bcad7-6f4b-4a87-a035-620fb84134bf", cube.LocalSketchViewShape.dataModelMesh.uniqueID);
            // Upright (+y up) on the ground, 6 high, about the point the drag ended at.
            var bounds = cube.GetComponent<MeshRenderer>().bounds;
            Assert.Equal(0f, bounds.min.y, 1);
            Assert.Equal(6f, bounds.size.y, 1);
            Assert.Equal(3f, bounds.center.x, 1);
            Assert.Equal(2f, bounds.center.z, 1);
            Assert.Equal(SketchStateType.Move3DShape, DrawingManager.CurrentSketchState);
        }

        // A tile handed a new mesh while the picture of its last is still fetched (as the panel hands it the mesh its base data came
        // as) fetches the new one's picture and then takes clicks; a tile that waits on another tile's fetch of the same picture takes
        // clicks once that fetch ends, even when the picture is not there.
        [Fact]
        public void APrimitiveTileGivenANewMeshWhileItsPictureIsFetchedFetchesThatOnesAndTakesClicks()
        {
            SketchHarness.OpenNewSketch();
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                // Online, with the asset root an online login sets.
                CyneRa.Legacy.SocialManager.Instance.m_bIsConnectedToInternet = true;
                CyneRa.Legacy.SocialManager.Instance.m_sAssetRootUrl = server.Address + "assets/";
                SketchHarness.ToolButton(SketchStateType.AddPrimitiveSolid);
                var tile = Player.Commands.FindPath(SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/AddPrimitiveSolidPanel/Content/Mesh_b62bcad7-6f4b-4a87-a035-620fb84134bf")
                    .GetComponent<StereoView_PrimitiveFakeDraggableItemUI>();
                string id = SketchHarness.Field<CyneRa.Legacy.DataModelMesh>(tile, "_targetMeshData").uniqueID;
                // The tile's mesh as its metadata came, with no picture yet: the picture is fetched.
                tile.InitMeshData(new CyneRa.Legacy.DataModelMesh { uniqueID = id });
                Assert.NotNull(SketchHarness.Field<Coroutine>(tile, "_fetchMeshThumbnailCoroutine"));
                var fresh = new CyneRa.Legacy.DataModelMesh { uniqueID = id };
                tile.InitMeshData(fresh);
                Assert.True(EngineLoop.RunUntil(() => SketchHarness.Field<bool>(tile, "_isClickable"), 600), SketchHarness.Dump());
                Assert.NotNull(fresh.GetTexture());

                // Two tiles handed one mesh whose picture the server has not: the first fetches it, the second waits on that fetch.
                var other = Player.Commands.FindPath(SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/AddPrimitiveSolidPanel/Content/Mesh_dceb7fdd-c735-4e9e-aaf9-676a7bb8700d")
                    .GetComponent<StereoView_PrimitiveFakeDraggableItemUI>();
                var unpictured = new CyneRa.Legacy.DataModelMesh { uniqueID = "no-picture" };
                tile.InitMeshData(unpictured);
                other.InitMeshData(unpictured);
                Assert.True(EngineLoop.RunUntil(() => SketchHarness.Field<bool>(tile, "_isClickable") && SketchHarness.Field<bool>(other, "_isClickable"), 600), SketchHarness.Dump());
                Assert.Null(unpictured.GetTexture());
            }
            finally { Tests.LegacySocial.LegacyScenes.Stop(server); }
        }

        // A tile configured again for another mesh runs only that mesh's insert on a click.
        [Fact]
        public void APrimitiveTileConfiguredAgainInsertsOnlyItsLastMeshOnAClick()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.ToolButton(SketchStateType.AddPrimitiveSolid);
            var tile = Player.Commands.FindPath(SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/AddPrimitiveSolidPanel/Content/Mesh_b62bcad7-6f4b-4a87-a035-620fb84134bf")
                .GetComponent<StereoView_PrimitiveFakeDraggableItemUI>();
            var inserted = new System.Collections.Generic.List<string>();
            tile.ConfigureEventData((_, id) => inserted.Add(id), "first");
            tile.ConfigureEventData((_, id) => inserted.Add(id), "second");
            SketchHarness.ClickUI(tile.gameObject);
            Assert.Equal(new[] { "second" }, inserted);
        }

        [Fact]
        public void TheTextToolPlacesTheTypedTextAsASolidOfItsGlyphsWhichTypingThenChanges()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.ToolButton(SketchStateType.AddText);
            const string panel = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/AddTextPanel/";
            SketchHarness.Line("type " + panel + "_textInputField Hi");
            EngineLoop.RunFor(0.5f);
            SketchHarness.Line("click " + panel + "_placeTextBtn");
            var text = Solid();
            var model = text.LocalSketchViewShape.dataModelShape.modelBase;
            Assert.True(model.isText);
            Assert.Equal("Hi", model.text);
            float width = text.GetComponent<MeshRenderer>().bounds.size.x;
            Assert.True(width > 1f);
            // It stands on the ground where it was placed, the foot of its letters (their baseline) on it.
            Assert.Equal(0f, text.GetComponent<MeshRenderer>().bounds.min.y, 2);

            // The placed text stays selected in the panel: what is typed next changes its glyphs.
            SketchHarness.Line("type " + panel + "_textInputField Hello");
            EngineLoop.RunFor(0.5f);
            Assert.Equal("Hello", Solid().LocalSketchViewShape.dataModelShape.modelBase.text);
            Assert.True(Solid().GetComponent<MeshRenderer>().bounds.size.x > width * 1.5f);

            // Undo puts the placed text back, redo the typed one (the panel recorded the edit as a mesh replacement, which the
            // module's undo does not take).
            Undo();
            Assert.Equal("Hi", Solid().LocalSketchViewShape.dataModelShape.modelBase.text);
            SketchHarness.Shortcut(KeyCode.Y);
            EngineLoop.RunFor(1f, SketchHarness.TransitionDeltaTime);
            Assert.Equal("Hello", Solid().LocalSketchViewShape.dataModelShape.modelBase.text);
        }

        static SolidShape Solid() { return Assert.Single(DrawingManager.SolidObjectsParentRoot.GetComponentsInChildren<SolidShape>()); }

        /// <summary>The 3D undo shortcut, and the time its tween takes to put the shape back.</summary>
        static void Undo()
        {
            SketchHarness.Shortcut(KeyCode.Z);
            EngineLoop.RunFor(1f, SketchHarness.TransitionDeltaTime);
        }
    }
}
