/*
 * Tests that drive the tools that act on several solids or create new ones through their panels,
 * in a freshly opened sketch with boxes drawn by DrawAndExtrudeBox. Solids are picked by
 * world-space clicks, and panel controls are reached through the panels' private field names, so
 * renaming a field breaks the lookup. Undo sends the Z shortcut and then runs the loop long enough
 * for the undo tween to finish. After undo, most tests look the solids up again rather than
 * reusing earlier references, because tools such as boolean and bevel replace the SolidShape
 * objects.
 */
using System.Linq;
using Sketch.Components;
using Sketch.Core;
using Sketch.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J64: the tools that work on several solids or make new ones (group, pattern, bevel, boolean), driven through their panels.</summary>
    public class ToolSetTests
    {
        /// <summary>
        /// Asks the parent root for its SolidShape children on every call, so it reflects solids
        /// added or replaced since the last call.
        /// </summary>
        static SolidShape[] Solids() { return DrawingManager.SolidObjectsParentRoot.GetComponentsInChildren<SolidShape>(); }

        /// <summary>
        /// Undo goes through the keyboard shortcut, like a user would.
        /// </summary>
        static void Undo()
        {
            SketchHarness.Shortcut(KeyCode.Z);
            // One second of frames at the transition step lets the undo tween settle before any
            // position or mesh is asserted.
            EngineLoop.RunFor(1f, SketchHarness.TransitionDeltaTime);
        }

        /// <summary>
        /// Opening a tool should have put its panel in the scene.
        /// </summary>
        static T Panel<T>() where T : Component
        {
            var panel = Object.FindObjectOfType<T>();
            // Fails here, on the lookup, rather than with a null reference in a later press.
            Assert.NotNull(panel);
            return panel;
        }

        /// <summary>
        /// Presses the Button stored in the panel's private field named by the button argument.
        /// </summary>
        static void Press(Component panel, string button) { SketchHarness.ClickUI(SketchHarness.Field<Button>(panel, button).gameObject); }

        [Fact]
        public void GroupingTwoSolidsGivesThemOneGroupAndUndoUngroupsThem()
        {
            // Box a spans x -2..0 and box b spans x 1..3, both 2 high; clicks at y = 2 land on
            // their top faces at x = -1 and x = 2.
            SketchHarness.OpenNewSketch();
            var a = SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(0, 0, 1), 2f);
            var b = SketchHarness.DrawAndExtrudeBox(new Vector3(1, 0, -1), new Vector3(3, 0, 1), 2f);
            SketchHarness.ToolButton(SketchStateType.Group3DShape);
            Assert.Equal(SketchStateType.Group3DShape, DrawingManager.CurrentSketchState);
            SketchHarness.Click(new Vector3(-1, 2, 0));
            SketchHarness.Click(new Vector3(2, 2, 0));
            Press(Panel<StereoView_GroupToolPanelUI>(), "_confirmBtn");

            // An empty or null groupUID on the model base means the solid is not in any group.
            string Group(SolidShape s) => s.LocalSketchViewShape.dataModelShape.modelBase.groupUID;
            // Confirming the group hands control back to the move tool.
            Assert.Equal(SketchStateType.Move3DShape, DrawingManager.CurrentSketchState);
            Assert.False(string.IsNullOrEmpty(Group(a)));
            Assert.Equal(Group(a), Group(b));

            // One undo takes back the whole group: no solid keeps a group id.
            Undo();
            Assert.All(Solids(), s => Assert.True(string.IsNullOrEmpty(Group(s))));
        }

        [Fact]
        public void MergingAnotherGroupByItsKingLeavesOneKing()
        {
            SketchHarness.OpenNewSketch();
            // Four boxes one unit wide, with their left edges at x = -4, -2, 1 and 3, each 2 high.
            var boxes = new[] { -4f, -2f, 1f, 3f }.Select(x => SketchHarness.DrawAndExtrudeBox(new Vector3(x, 0, -1), new Vector3(x + 1, 0, 1), 2f)).ToArray();
            // Opens the group tool, clicks the listed boxes, and confirms.
            void Group(params float[] xs)
            {
                SketchHarness.ToolButton(SketchStateType.Group3DShape);
                // x + 0.5 is the middle of each box's top face; for example, -4 gives a click at
                // -3.5.
                foreach (float x in xs) SketchHarness.Click(new Vector3(x + 0.5f, 2, 0));
                Press(Panel<StereoView_GroupToolPanelUI>(), "_confirmBtn");
            }
            Group(-4, -2);
            Group(1, 3);
            // The first group's member, then the second group's king: the second group joins the first.
            Group(-4, 1);

            // After the merge, all four models must share one groupUID and exactly one must be
            // marked as king.
            var models = boxes.Select(s => s.LocalSketchViewShape.dataModelShape.modelBase).ToArray();
            Assert.Single(models.Select(m => m.groupUID).Distinct());
            Assert.Single(models, m => m.isGroupKing);
        }

        [Fact]
        public void AnAngleTypedForAGroupTurnsTheSolidToThatAngle()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(0, 0, 1), 2f);
            SketchHarness.DrawAndExtrudeBox(new Vector3(1, 0, -1), new Vector3(3, 0, 1), 2f);
            SketchHarness.ToolButton(SketchStateType.Group3DShape);
            SketchHarness.Click(new Vector3(-1, 2, 0));
            SketchHarness.Click(new Vector3(2, 2, 0));
            Press(Panel<StereoView_GroupToolPanelUI>(), "_confirmBtn");

            // Clicking a member of the group selects it, so the rotate panel opens with a selected
            // solid.
            SketchHarness.Click(new Vector3(-1, 2, 0));
            SketchHarness.ToolButton(SketchStateType.Rotate3DShape);
            var panel = Panel<StereoView_RotateToolPanelUI>();
            Assert.NotNull(panel.SelectedSolidShape);
            // Y first, then X: the solid ends at both angles, and the Enter that commits X (before the click away) keeps it there.
            SketchHarness.TypeUI(SketchHarness.Field<TMPro.TMP_InputField>(panel, "_inputYField"), "30");
            var x = SketchHarness.Field<TMPro.TMP_InputField>(panel, "_inputXField");
            x.ActivateInputField();
            x.text = "20";
            // Invoking onSubmit stands for the Enter key; the following TypeUI of the unchanged
            // text stands for the click away, which must not disturb the committed 20.
            x.onSubmit.Invoke(x.text);
            SketchHarness.TypeUI(x, x.text);
            // Only X and Y were typed, so Z must stay at 0; each angle is compared to two
            // decimals.
            Vector3 euler = panel.SelectedSolidShape.transform.rotation.eulerAngles;
            Assert.Equal(20f, euler.x, 2);
            Assert.Equal(30f, euler.y, 2);
            Assert.Equal(0f, euler.z, 2);
        }

        [Fact]
        public void ALinearPatternOfThreeMakesCopiesAlongXAndUndoRemovesThem()
        {
            SketchHarness.OpenNewSketch();
            // One box spanning x -2..0, which the assertions below place at position x = 0 before
            // the pattern is made.
            SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(0, 0, 1), 2f);
            SketchHarness.ToolButton(SketchStateType.Pattern3DShape);
            var panel = Panel<StereoView_PatternUI>();
            string Label(string field) => SketchHarness.Field<TMPro.TextMeshProUGUI>(panel, field).text;
            // activeInHierarchy is used, so a control counts as hidden when it or any of its
            // parents is inactive.
            bool Shown(string field) => SketchHarness.Field<Component>(panel, field).gameObject.activeInHierarchy;
            // Its instruction shows until a solid is chosen.
            Assert.Equal(("Select a design to pattern", true), (Label("_selectionInstructionText"), Shown("_selectionInstructionText")));
            SketchHarness.Click(new Vector3(-1, 2, 0));
            Assert.False(Shown("_selectionInstructionText"));
            // Linear: its labels and the axis buttons, not the radial mode's centre fields; radial: the other way round.
            Assert.Equal(("Count", "Spacing", true, false), (Label("_countLabel"), Label("_spacingLabel"), Shown("_xAxisButton"), Shown("_centerXInput")));
            // The panel's own layout group, which a change of mode rebuilds.
            Assert.Same(panel.GetComponent<UnityEngine.UI.VerticalLayoutGroup>(), SketchHarness.Field<Component>(panel, "_verticalLayoutGroup"));
            // The radial tab swaps the second label to Rotation and shows the centre fields
            // instead of the axis buttons.
            Press(panel, "_radialTabButton");
            Assert.Equal(("Count", "Rotation", false, true), (Label("_countLabel"), Label("_spacingLabel"), Shown("_xAxisButton"), Shown("_centerXInput")));
            // Switches back to linear before typing, so the spacing field means distance along the
            // axis.
            Press(panel, "_linearTabButton");
            SketchHarness.TypeUI(SketchHarness.Field<TMPro.TMP_InputField>(panel, "_countInput"), "3");
            // The panel shows millimetres (a sketch unit is a centimetre): 30 mm apart.
            Assert.Equal(MeasurementUnit.Millimeter, DrawingManager.CurrentMeasurementUnit);
            // 30 mm is 3 sketch units.
            SketchHarness.TypeUI(SketchHarness.Field<TMPro.TMP_InputField>(panel, "_spacingInput"), "30");
            Press(panel, "_confirmButton");

            // Positions are rounded to two decimals so float noise does not break the exact
            // comparison; a count of 3 includes the original, giving x = 0, 3 and 6.
            var xs = Solids().Select(s => Mathf.Round(s.transform.position.x * 100) / 100).OrderBy(x => x).ToArray();
            Assert.Equal(new[] { 0f, 3f, 6f }, xs);
            Undo();
            // A single undo removes both copies, leaving only the original.
            Assert.Single(Solids());
        }

        [Fact]
        public void AligningTwoSolidsMovesTheFirstToTheSideOfTheLastSelectedAndUndoPutsItBack()
        {
            SketchHarness.OpenNewSketch();
            // Box a spans x -3..-1 and z -1..1 and is 2 high; the other box spans x 1..3 and z
            // 0..2 and is 1 high, so each click hits the middle of a top face.
            var a = SketchHarness.DrawAndExtrudeBox(new Vector3(-3, 0, -1), new Vector3(-1, 0, 1), 2f);
            SketchHarness.DrawAndExtrudeBox(new Vector3(1, 0, 0), new Vector3(3, 0, 2), 1f);
            SketchHarness.ToolButton(SketchStateType.AlignmentTool);
            SketchHarness.Click(new Vector3(-2, 2, 0));
            SketchHarness.Click(new Vector3(2, 1, 1));
            // The panel's X row is the world's Z axis (its canvas is turned); an empty offset stays naught.
            const string panel = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/AlignmentToolPanel/StepTwo/";
            SketchHarness.Line("click " + panel + "AlignXMin");
            SketchHarness.Line("type " + panel + "OffsetX");
            // The emptied offset field shows 0.00, which is two decimals in millimetres.
            Assert.Equal("0.00", GameObject.Find(panel + "OffsetX").GetComponent<TMPro.TMP_InputField>().text);
            SketchHarness.Line("click " + panel + "ConfirmButton");

            Assert.Equal(SketchStateType.Move3DShape, DrawingManager.CurrentSketchState);
            // Aligning z minimums moves a from z -1..1 to z 0..2, which puts its centre at z = 1,
            // while its x centre stays at -2.
            Assert.Equal(1f, ModellingTests.WorldBounds(a).center.z, 2);
            Assert.Equal(-2f, ModellingTests.WorldBounds(a).center.x, 2);
            Undo();
            // The solid with the smallest x centre is a; undo must return its z centre to 0.
            Assert.Equal(0f, ModellingTests.WorldBounds(Solids().OrderBy(s => ModellingTests.WorldBounds(s).center.x).First()).center.z, 2);
        }

        [Fact]
        public void TheMagnetSetsTheFirstSolidOnTheFaceTappedNextAndUndoPutsItBack()
        {
            SketchHarness.OpenNewSketch();
            // Box a spans x -3..-1 and is 2 high; the target box spans x 1..3 and is only 1 high,
            // so its top face is at y = 1.
            var a = SketchHarness.DrawAndExtrudeBox(new Vector3(-3, 0, -1), new Vector3(-1, 0, 1), 2f);
            SketchHarness.DrawAndExtrudeBox(new Vector3(1, 0, -1), new Vector3(3, 0, 1), 1f);
            SketchHarness.ToolButton(SketchStateType.Magnet3DShape);
            // The solid to move (joined at its bottom face's centre), then the other's top; an empty join depth is naught.
            SketchHarness.Click(new Vector3(-2, 2, 0));
            const string panel = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/Magnet3DShapePanel/";
            SketchHarness.Line("type " + panel + "JoinDepthSection/JoinDepthInput");
            Assert.Equal("0.00", GameObject.Find(panel + "JoinDepthSection/JoinDepthInput").GetComponent<TMPro.TMP_InputField>().text);
            SketchHarness.Click(new Vector3(2, 1, 0));
            // Lets the magnet's move finish before the bounds are read.
            EngineLoop.RunFor(1f, SketchHarness.TransitionDeltaTime);

            var bounds = ModellingTests.WorldBounds(a);
            // Set on the target's top face: a is centred over the target at x = 2, and its bottom
            // rests at y = 1.
            Assert.Equal(2f, bounds.center.x, 2);
            Assert.Equal(1f, bounds.min.y, 2);
            Undo();
            // After undo the leftmost solid is a again, back at its x centre of -2.
            Assert.Equal(-2f, ModellingTests.WorldBounds(Solids().OrderBy(s => ModellingTests.WorldBounds(s).center.x).First()).center.x, 2);
        }

        [Fact]
        public void ABooleanOfSolidsThatDoNotMeetTellsTheUserItFailedAndKeepsBoth()
        {
            SketchHarness.OpenNewSketch();
            // The boxes span x -3..-1 and x 1..3, so they share no volume and the boolean has
            // nothing to cut.
            SketchHarness.DrawAndExtrudeBox(new Vector3(-3, 0, -1), new Vector3(-1, 0, 1), 2f);
            SketchHarness.DrawAndExtrudeBox(new Vector3(1, 0, -1), new Vector3(3, 0, 1), 2f);
            // The cutting solid, confirmed, then the solid it cuts, confirmed.
            SketchHarness.ToolButton(SketchStateType.Boolean3DShape);
            var panel = Panel<StereoView_BooleanToolPanelUI>();
            SketchHarness.Click(new Vector3(2, 2, 0));
            Press(panel, "_confirmBtn");
            SketchHarness.Click(new Vector3(-2, 2, 0));
            Press(panel, "_confirmBtn");
            // Waits, with a bound, for the message popup that reports the failure; on a timeout
            // the harness dump becomes the assertion message.
            Assert.True(EngineLoop.RunUntil(() => Doozy.Engine.UI.UIPopup.VisiblePopups.Any(p => p.PopupName == "SketchMessagePopup"), 300), SketchHarness.Dump());
            // Both solids stay active after the failure.
            Assert.Equal(2, Solids().Count(s => s.gameObject.activeInHierarchy));
        }

        [Fact]
        public void AFailedBooleanOfSolidsThatDoNotMeetLeavesTheCuttersModifiersAsTheyWere()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.DrawAndExtrudeBox(new Vector3(-3, 0, -1), new Vector3(-1, 0, 1), 2f);
            var cutter = SketchHarness.DrawAndExtrudeBox(new Vector3(1, 0, -1), new Vector3(3, 0, 1), 2f);
            // ToList takes a separate copy of the modifiers before the boolean, so the later
            // comparison sees any change the failed boolean made.
            var modifiers = cutter.LocalSketchViewShape.dataModelShape.modelBase.modifiers.ToList();
            SketchHarness.ToolButton(SketchStateType.Boolean3DShape);
            var panel = Panel<StereoView_BooleanToolPanelUI>();
            SketchHarness.Click(new Vector3(2, 2, 0));
            Press(panel, "_confirmBtn");
            SketchHarness.Click(new Vector3(-2, 2, 0));
            Press(panel, "_confirmBtn");
            Assert.True(EngineLoop.RunUntil(() => Doozy.Engine.UI.UIPopup.VisiblePopups.Any(p => p.PopupName == "SketchMessagePopup"), 300), SketchHarness.Dump());
            // xUnit compares the two collections element by element.
            Assert.Equal(modifiers, cutter.LocalSketchViewShape.dataModelShape.modelBase.modifiers);
        }

        [Fact]
        public void ABoxMinusASmallerBoxThroughItIsASolidWithAHoleWhichUndoAndRedoTakeBackAndRedo()
        {
            SketchHarness.OpenNewSketch();
            // The large box spans x and z -2..2 and is 2 high.
            SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -2), new Vector3(2, 0, 2), 2f);
            // The smaller box, drawn beside it and moved into its middle with the move panel's X (in millimetres).
            SketchHarness.DrawAndExtrudeBox(new Vector3(4, 0, -1), new Vector3(6, 0, 1), 3f);
            // Selects the small box by its top face, which is 3 high, before the move tool is
            // opened.
            SketchHarness.Click(new Vector3(5, 3, 0));
            SketchHarness.ToolButton(SketchStateType.Move3DShape);
            SketchHarness.Line("type " + SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/Move3DShapePanel/_inputXField 0");
            SketchHarness.ToolButton(SketchStateType.Boolean3DShape);
            var panel = Panel<StereoView_BooleanToolPanelUI>();
            // The cutter is picked first, at its top face, now above the large box's middle.
            SketchHarness.Click(new Vector3(0, 3, 0));
            Press(panel, "_confirmBtn");
            // The target is picked on the large box's top face at x = 1.5, beside the hole.
            SketchHarness.Click(new Vector3(1.5f, 2, 0));
            Press(panel, "_confirmBtn");

            // The boolean can take several frames; it is done when only one active solid remains.
            Assert.True(EngineLoop.RunUntil(() => Solids().Count(s => s.gameObject.activeInHierarchy) == 1, 600), SketchHarness.Dump());
            var result = Solids().Single(s => s.gameObject.activeInHierarchy);
            var bounds = ModellingTests.WorldBounds(result);
            Assert.Equal(4f, bounds.size.x, 2);
            Assert.Equal(2f, bounds.size.y, 2);
            Assert.Equal(4f, bounds.size.z, 2);
            // The hole: its walls stand at x = ±1, and the solid holds 4 x 2 x 4 less 2 x 2 x 2.
            var mesh = result.AttachedMeshFilter.sharedMesh;
            var vertices = mesh.vertices.Select(v => result.transform.TransformPoint(v)).ToArray();
            // A vertex at x = -1 with |z| ≤ 1 lies on a wall of the hole.
            Assert.Contains(vertices, v => Mathf.Abs(v.x + 1) < 0.01f && Mathf.Abs(v.z) <= 1.01f);
            var t = mesh.triangles;
            float volume = 0;
            // Each triangle adds the signed volume of the tetrahedron it forms with the origin;
            // for a closed mesh the sum is the enclosed volume, and the absolute value covers
            // either winding.
            for (int i = 0; i < t.Length; i += 3) volume += Vector3.Dot(vertices[t[i]], Vector3.Cross(vertices[t[i + 1]], vertices[t[i + 2]])) / 6;
            // 4 × 2 × 4 = 32, less the 2 × 2 × 2 = 8 hole, gives 24.
            Assert.Equal(24f, Mathf.Abs(volume), 2);

            Undo();
            // Undo brings both input solids back as active.
            Assert.Equal(2, Solids().Count(s => s.gameObject.activeInHierarchy));
            SketchHarness.Shortcut(KeyCode.Y);
            EngineLoop.RunFor(1f, SketchHarness.TransitionDeltaTime);
            // Redo restores a result with the same triangle count as the boolean's mesh.
            Assert.Equal(mesh.triangles.Length, Solids().Single(s => s.gameObject.activeInHierarchy).AttachedMeshFilter.sharedMesh.triangles.Length);
        }

        [Fact]
        public void BevellingATopEdgeReplacesTheSolidWithABevelledOneAndUndoBringsItBack()
        {
            SketchHarness.OpenNewSketch();
            // The box spans x -2..2 and z -1..1 and is 2 high; its vertex count is stored to
            // recognise it after undo.
            var box = SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            int boxVertices = box.AttachedMeshFilter.sharedMesh.vertexCount;
            SketchHarness.ToolButton(SketchStateType.Bevel);
            var panel = Panel<StereoView_BevelToolPanelUI>();
            // No edge count until a solid is chosen; the solid, then its top front edge.
            Assert.False(SketchHarness.Field<TMPro.TextMeshProUGUI>(panel, "_edgeCountText").gameObject.activeInHierarchy);
            // The first click picks the solid; the cast reads the bevel state's own record of that
            // selection.
            SketchHarness.Click(new Vector3(0, 2, 0));
            Assert.Same(box, ((global::Sketch.Core.FSM.SketchDrawingState_Bevel)DrawingManager.SketchStateHandler.CurrentState).SelectedShape);
            // The second click, at z = -1 and y = 2, lies on the top front edge.
            SketchHarness.Click(new Vector3(0, 2, -1));
            Assert.Equal("1 edge", SketchHarness.Field<TMPro.TextMeshProUGUI>(panel, "_edgeCountText").text);
            SketchHarness.TypeUI(SketchHarness.Field<TMPro.TMP_InputField>(panel, "_amountInputField"), "0.5");
            Press(panel, "_applyButton");

            // Applying the bevel ends by returning to the move tool, which this wait uses as its
            // completion signal.
            Assert.True(EngineLoop.RunUntil(() => DrawingManager.CurrentSketchState == SketchStateType.Move3DShape, 600), SketchHarness.Dump());
            var bevelled = Assert.Single(Solids().Where(s => s.gameObject.activeInHierarchy));
            // The bevelled solid is a new object, not the original box changed in place.
            Assert.NotSame(box, bevelled);
            var bounds = ModellingTests.WorldBounds(bevelled);
            Assert.Equal(4f, bounds.size.x, 2);
            Assert.Equal(2f, bounds.size.y, 2);
            // The chamfer cuts the edge: the front face no longer reaches the top.
            var mesh = bevelled.AttachedMeshFilter.sharedMesh;
            // With an amount of 0.5, no vertex is left where the front face met the top at z = -1
            // and y = 2, and the top now starts at z = -0.5.
            Assert.DoesNotContain(mesh.vertices.Select(v => bevelled.transform.TransformPoint(v)), v => Mathf.Abs(v.z + 1) < 0.01f && Mathf.Abs(v.y - 2) < 0.01f);
            Assert.Contains(mesh.vertices.Select(v => bevelled.transform.TransformPoint(v)), v => Mathf.Abs(v.z + 0.5f) < 0.01f && Mathf.Abs(v.y - 2) < 0.01f);

            Undo();
            // Undo leaves one active solid whose vertex count matches the unbevelled box.
            Assert.Equal(boxVertices, Assert.Single(Solids().Where(s => s.gameObject.activeInHierarchy)).AttachedMeshFilter.sharedMesh.vertexCount);
        }
    }
}
