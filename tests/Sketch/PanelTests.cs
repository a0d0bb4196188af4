/*
 * Exercises the panels and menus around the sketch: hierarchy rows, context wheels for solids,
 * edges and polygons, a tool's first-use tutorial popup, toolbar groups, tooltips and the move
 * panel's coordinate toggles. Interaction mixes three routes: ClickUI on components fetched by
 * private field name, Line commands that address UI objects by hierarchy path, and clicks at world
 * points. Wheels are clicked only after HasInitialized, and their disappearance is awaited through
 * Unity's null comparison for destroyed objects.
 */
using System.Linq;
using Sketch.Components;
using Sketch.Core;
using Sketch.UI.ContextWheel;
using Sketch.UI.Hierarchy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>
    /// J66: the hierarchy panel lists the solids and renames, hides and deletes them; a right click on a solid, an edge or a sketch opens its context wheel; a
    /// tool's first use shows its tutorial video.
    /// J27: a toolbar's group expands on its icon and closes on its hide button or when another group expands. J11: the move
    /// panel's coordinate toggles take their colours from which one is on.
    /// </summary>
    public class PanelTests
    {
        [Fact]
        public void TheHierarchyPanelListsTheSolidAndRenamesAndHidesIt()
        {
            SketchHarness.OpenNewSketch();
            var box = SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            SketchHarness.RightToolBarButton("hierarchy");
            var panel = Object.FindObjectOfType<SketchHierarchyPanel>();
            Assert.NotNull(panel);
            var item = Assert.Single(panel.GetComponentsInChildren<HierarchyItemUI>());
            // The row's ShapeID must match the shapeID in the box's data model.
            int id = box.LocalSketchViewShape.dataModelShape.modelBase.shapeID;
            Assert.Equal(id, item.ShapeID);
            Assert.Equal(SketchOtherDataHelper.GetDefaultSolidShapeDisplayName(box.LocalSketchViewShape), SketchHarness.Field<TMPro.TextMeshProUGUI>(item, "_nameText").text);

            // Selecting the row selects the solid and shows its rename button; the name typed is kept in the design.
            SketchHarness.ClickUI(SketchHarness.Field<Toggle>(item, "_selectToggle").gameObject);
            Assert.True(box.IsSelected);
            SketchHarness.ClickUI(SketchHarness.Field<Button>(item, "_renameButton").gameObject);
            // The name is typed with surrounding spaces, and both the design and the row are
            // expected to hold the trimmed "Tower".
            SketchHarness.TypeUI(SketchHarness.Field<TMPro.TMP_InputField>(item, "_nameInput"), " Tower ");
            var design = DrawingManager.SketchDesignDataHandler.LoadedDesign;
            // "default" is the fallback passed to the resolver, and the test asserts that "Tower"
            // comes back instead.
            Assert.Equal("Tower", SketchOtherDataHelper.ResolveDisplayName(design, id, "default"));
            Assert.Equal("Tower", SketchHarness.Field<TMPro.TextMeshProUGUI>(item, "_nameText").text);

            // The eye hides the solid and keeps the hidden flag in the design.
            SketchHarness.ClickUI(SketchHarness.Field<Button>(item, "_visibilityButton").gameObject);
            // Hiding is checked three ways: the user flag, the disabled renderer and the hidden
            // flag in the design's other data.
            Assert.True(box.IsHiddenByUser);
            Assert.False(box.AttachedMeshRenderer.enabled);
            Assert.True(SketchOtherDataHelper.IsShapeHidden(design.otherData, id));

            // With a second solid (the panel, closed by the sketch, opened again), the first's row's delete, confirmed, takes it from the view and the list.
            var second = SketchHarness.DrawAndExtrudeBox(new Vector3(3, 0, -1), new Vector3(5, 0, 1), 2f);
            SketchHarness.RightToolBarButton("hierarchy");
            // With two rows present, the first solid's row is picked by its id.
            item = panel.GetComponentsInChildren<HierarchyItemUI>().Single(row => row.ShapeID == id);
            SketchHarness.ClickUI(SketchHarness.Field<Toggle>(item, "_selectToggle").gameObject);
            SketchHarness.ClickUI(SketchHarness.Field<Button>(item, "_deleteButton").gameObject);
            // The delete takes effect only after the confirmation popup's Yes button.
            SketchHarness.Line("click PopupCanvas/SketchMessagePopup/YesButton/_YesBtn");
            Assert.Equal(new[] { second }, DrawingManager.SolidObjectsParentRoot.GetComponentsInChildren<SolidShape>());
            // Exactly one row is left, and it belongs to the second solid.
            Assert.Equal(second.LocalSketchViewShape.dataModelShape.modelBase.shapeID, Assert.Single(panel.GetComponentsInChildren<HierarchyItemUI>()).ShapeID);
        }

        [Fact]
        public void ARightClickOnASolidOpensItsWheelWhoseCloneButtonCopiesIt()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            // The wheel opens while moving shapes (the extrude tool, still on, takes the clicks).
            SketchHarness.ToolButton(SketchStateType.Move3DShape);
            SketchHarness.RightClick(new Vector3(0, 2, 0));
            var wheel = Object.FindObjectOfType<SketchSolidContextWheel>();
            Assert.NotNull(wheel);
            // Each button's action is cast to the solid wheel's action type. The expected order
            // puts Clone first, which matches the first button's label.
            var actions = wheel.SpawnedContextButtons.Select(b => ((global::Sketch.Data.ContextWheel.SketchSolidContextWheelAction)b.LocalContextWheelAction).actionType.ToString()).ToArray();
            Assert.Equal(new[] { "Clone", "RemoveSolid", "SketchSurface", "ShowInfo" }, actions);
            Assert.Equal("Clone", wheel.SpawnedContextButtons[0].textMesh.text);

            // The buttons take clicks once the wheel has flown in.
            Assert.True(EngineLoop.RunUntil(() => wheel.HasInitialized, 120));
            SketchHarness.ClickUI(SketchHarness.Field<Button>(wheel.SpawnedContextButtons[0], "m_button").gameObject);
            // The first button clones the box, giving two solids.
            Assert.Equal(2, DrawingManager.SolidObjectsParentRoot.GetComponentsInChildren<SolidShape>().Length);
            Assert.True(EngineLoop.RunUntil(() => wheel == null, 120), SketchHarness.Dump());
        }

        [Fact]
        public void AnEdgesWheelAddsAPointToItAndASketchsWheelDeletesIt()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            // Across the world's origin, where the module's cameras see nothing of the other scenes.
            SketchHarness.Drag(new Vector3(-1, 0, -1), new Vector3(1, 0, 0), new Vector3(3, 0, 1));
            SketchHarness.Tool2D("Move");
            EngineLoop.Frames(2);
            var surface = DrawingManager.CurrentSketchSurface;
            // Right-clicks a world point, waits for the wheel of type T to initialize and returns
            // its button labels. The found wheel is also copied to a plain local, because a lambda
            // cannot use an out parameter.
            string[] Open<T>(Vector3 at, out T wheel) where T : SketchContextWheelBase
            {
                SketchHarness.RightClick(at);
                var opened = wheel = Object.FindObjectOfType<T>();
                Assert.True(opened != null && EngineLoop.RunUntil(() => opened.HasInitialized, 120), SketchHarness.Dump());
                return opened.SpawnedContextButtons.Select(b => b.textMesh.text).ToArray();
            }
            void Press(SketchContextWheelBase wheel, int button) { SketchHarness.ClickUI(SketchHarness.Field<Button>(wheel.SpawnedContextButtons[button], "m_button").gameObject); }

            // (1,0,-1) is the midpoint of the bottom edge.
            Assert.Equal(new[] { "Add point", "Add constraint", "Delete line" }, Open(new Vector3(1, 0, -1), out SketchEdgeContextWheel edgeWheel));
            Press(edgeWheel, 0);
            // Four corners plus the added point make five points.
            Assert.Equal(5, surface.GetComponentsInChildren<CPoint>().Length);
            Assert.True(EngineLoop.RunUntil(() => edgeWheel == null, 120), SketchHarness.Dump());

            // (0.2,0,0.3) lies inside the polygon. Button 1 on its wheel is Delete.
            Assert.Equal(new[] { "Edit sketch", "Delete" }, Open(new Vector3(0.2f, 0, 0.3f), out SketchPolygonContextWheel polygonWheel));
            Press(polygonWheel, 1);
            EngineLoop.Frames(5);
            Assert.Empty(surface.GeneratedClosedPolygonShapes);
        }

        [Fact]
        public void AToolsFirstUseShowsItsTutorialVideoWhichItsBackButtonCloses()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            // The tutorials' host (the app server stand-in) answers: the user is back online.
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            // The server is stopped in finally, so it does not outlive a failing assertion.
            try
            {
                const string draw = SketchHarness.Canvas + "SketchView/ToolBarLeft/DrawGroup/";
                // The group's icon expands it, and half a second lets the items appear before the
                // Rectangle button is clicked.
                SketchHarness.Line("click " + draw + "Icon");
                EngineLoop.RunFor(0.5f);
                SketchHarness.Line("click " + draw + "Items/RectangleButton");
                var popup = Doozy.Engine.UI.UIPopup.VisiblePopups.OfType<global::Sketch.UI.SketchUnityVideoPlayPopup>().SingleOrDefault();
                Assert.True(popup != null, SketchHarness.Dump());
                Assert.Equal("Advanced module tutorials", popup.titleText.text);
                Assert.True(EngineLoop.RunUntil(() => popup.IsPlaying, 120), SketchHarness.Dump());
                SketchHarness.Line("click PopupCanvas/SketchUnityVideoPopup/backButton");
                // The back button leaves no popup displayed.
                Assert.False(Custom.Tool.PopupGenerator.IsPopupDisplaying);

                // Once a user: the tool's next use shows none.
                SketchHarness.Tool2D("Move");
                SketchHarness.Tool2D("Rectangle");
                Assert.Equal(SketchStateType.DragRectangleShape, DrawingManager.CurrentSketchState);
                Assert.False(Custom.Tool.PopupGenerator.IsPopupDisplaying);
            }
            finally { Tests.LegacySocial.LegacyScenes.Stop(server); }
        }

        [Fact]
        public void AToolbarGroupExpandsOnItsIconAndClosesOnItsHideButtonOrWhenAnotherOpens()
        {
            SketchHarness.OpenNewSketch();
            const string bar = SketchHarness.Canvas + "StereoView/ToolBarLeft/";
            // The first group's Extrude button is found once the group has expanded.
            SketchHarness.Line("click " + bar + "CreateGroup/Icon");
            EngineLoop.RunFor(0.5f);
            Assert.NotNull(Player.Commands.FindPath(bar + "CreateGroup/Items/ExtrudeButton"));
            SketchHarness.Line("click " + bar + "TransformGroup/Icon");
            EngineLoop.RunFor(0.5f);
            // Expanding a second group makes the first group's items path unfindable. The second
            // group's hide button then closes it too.
            Assert.Null(Player.Commands.FindPath(bar + "CreateGroup/Items"));
            SketchHarness.Line("click " + bar + "TransformGroup/Items/HideButton");
            EngineLoop.RunFor(0.5f);
            Assert.Null(Player.Commands.FindPath(bar + "TransformGroup/Items"));
        }

        // J31: a tool button's tooltip names its tool once the pointer rests on it, and hides when the pointer leaves or clicks.
        [Fact]
        public void AToolButtonsTooltipShowsOnHoverAndHidesOnLeavingOrAClick()
        {
            SketchHarness.OpenNewSketch();
            const string rotate = SketchHarness.Canvas + "StereoView/ToolBarLeft/TransformGroup/Items/Rotate3DShapeButton";
            SketchHarness.Line("click " + SketchHarness.Canvas + "StereoView/ToolBarLeft/TransformGroup/Icon");
            EngineLoop.RunFor(0.5f);
            // The tooltip box is reached through the manager's private tweener and its target.
            var at = Player.Commands.FindPath(rotate).transform.position;
            var box = (GameObject)SketchHarness.Field<object>(SketchHarness.Field<object>(Custom.Tool.TooltipManager.Instance, "_tweener"), "tweenTarget");
            // The mouse command takes whole-number coordinates, so the button's position is
            // truncated to int.
            SketchHarness.Line("mouse " + (int)at.x + " " + (int)at.y);
            // The box is still hidden right after the pointer arrives and shows after 0.2 seconds,
            // naming the tool "Rotate".
            Assert.False(box.activeSelf);
            EngineLoop.RunFor(0.2f);
            Assert.True(box.activeSelf);
            Assert.Equal("Rotate", SketchHarness.Field<TMPro.TextMeshProUGUI>(Custom.Tool.TooltipManager.Instance, "_tooltipText").text);
            // Moving the pointer away hides the box at once, and clicking the button after resting
            // on it hides it too.
            SketchHarness.Line("mouse 500 500");
            Assert.False(box.activeSelf);
            SketchHarness.Line("mouse " + (int)at.x + " " + (int)at.y);
            EngineLoop.RunFor(0.2f);
            SketchHarness.Line("click " + rotate);
            Assert.False(box.activeSelf);
        }

        [Fact]
        public void SwitchingTheMovePanelToWorldCoordinatesRecoloursBothToggles()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.ToolButton(SketchStateType.Move3DShape);
            const string panel = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/Move3DShapePanel/";
            Color Background(string toggle) { return Player.Commands.FindPath(panel + toggle).GetComponent<Image>().color; }
            // The toggle that is on has a white background and the other does not. Clicking World
            // swaps the two.
            Assert.Equal(Color.white, Background("LocalCoordinateToggle"));
            Assert.NotEqual(Color.white, Background("WorldCoordinateToggle"));
            SketchHarness.Line("click " + panel + "WorldCoordinateToggle");
            Assert.Equal(Color.white, Background("WorldCoordinateToggle"));
            Assert.NotEqual(Color.white, Background("LocalCoordinateToggle"));
        }
    }
}
