/*
 * Exercises 2D sketch editing by driving simulated mouse and keyboard input and stepping the
 * engine loop frame by frame. Every test opens a new sketch, starts sketching on the ground plane
 * and draws the same rectangle, from (-2,-1) to (2,1) in X and Z, 4 units by 2. It then works the
 * move or scale tool, the move panel, a corner's and a constraint's context wheels, or an edge's
 * length label. Results are read back from the single polygon's mesh through Outline, from the
 * constraint graph's node points, from the records manager's undo list and from components found
 * in the scene. Shortcut sends the Ctrl chords for undo and redo.
 */
using System.Linq;
using Sketch.Core;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J63: moving a point reshapes its polygon, and the 2D undo/redo shortcuts replay the records; an edge shows its length; a constraint keeps two corners' distance.</summary>
    public class EditingTests
    {
        /// <summary>
        /// Returns the world X and Z extent of the surface's only closed polygon as (minX, minZ,
        /// maxX, maxZ), each value rounded to hundredths so that tuple equality survives float
        /// noise. Assert.Single fails the test if there are zero or several polygons.
        /// </summary>
        static (float, float, float, float) Outline()
        {
            var polygon = Assert.Single(DrawingManager.CurrentSketchSurface.GeneratedClosedPolygonShapes.Values);
            // Mesh vertices are local to the polygon's transform, so TransformPoint moves them
            // into the world coordinates the tests drag in.
            var vertices = polygon.AttachedMeshFilter.sharedMesh.vertices.Select(v => polygon.transform.TransformPoint(v)).ToArray();
            // For example, 2.9987 becomes 299.87, rounds to 300 and gives back 3.
            float R(float f) => Mathf.Round(f * 100) / 100;
            return (R(vertices.Min(v => v.x)), R(vertices.Min(v => v.z)), R(vertices.Max(v => v.x)), R(vertices.Max(v => v.z)));
        }

        /// <summary>
        /// Holds Left Control and presses the key, waiting two frames while Control is still down,
        /// then releases it and waits two more frames before the caller asserts.
        /// </summary>
        static void Shortcut(KeyCode key)
        {
            Input.SetKey(KeyCode.LeftControl, true);
            Input.PressKey(key);
            EngineLoop.Frames(2);
            Input.SetKey(KeyCode.LeftControl, false);
            EngineLoop.Frames(2);
        }

        [Fact]
        public void MovingACornerReshapesThePolygonAndUndoRedoReplayIt()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));
            // The first and last drag points are the rectangle's opposite corners, so its extent
            // is exactly (-2, -1, 2, 1).
            Assert.Equal((-2f, -1f, 2f, 1f), Outline());

            // The move tool: the corner is pressed and dragged.
            SketchHarness.Tool2D("Move");
            // Two frames pass after the tool switch before any drag begins.
            EngineLoop.Frames(2);
            // Only the pressed corner (2,1) moves, to (3,2), while the opposite corner stays put,
            // so maxX and maxZ each grow by 1.
            SketchHarness.Drag(new Vector3(2, 0, 1), new Vector3(3, 0, 2));
            Assert.Equal((-2f, -1f, 3f, 2f), Outline());
            // Two undo records are expected here, and the single Ctrl+Z below brings the outline
            // back to the drawn rectangle.
            Assert.Equal(2, SketchRecordsManager.Instance.LoadedUndoActions.Count);

            // Ctrl+Z undoes and Ctrl+Y redoes. Each call asserts the full outline, so a partial
            // replay would fail.
            Shortcut(KeyCode.Z);
            Assert.Equal((-2f, -1f, 2f, 1f), Outline());
            Shortcut(KeyCode.Y);
            Assert.Equal((-2f, -1f, 3f, 2f), Outline());
        }

        [Fact]
        public void TheMoveToolsGizmoMovesTheSelectedCornerAsFarAsThePointer()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));

            // The move tool: the corner is pressed and dragged; then the gizmo it now holds is pulled past its start distance
            // and on in one move, which is the gizmo's first movement.
            SketchHarness.Tool2D("Move");
            EngineLoop.Frames(2);
            SketchHarness.Drag(new Vector3(2, 0, 1), new Vector3(3, 0, 2));
            // The pointer is placed over (3,0,2), where the corner now sits after the first drag,
            // before the button goes down.
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(3, 0, 2)));
            EngineLoop.Frame();
            Input.SetMouseButton(0, true);
            EngineLoop.Frames(2);
            // The pointer goes first to 3.1 and then on to 4, with two frames after each position,
            // while the button stays held.
            foreach (float x in new[] { 3.1f, 4f })
            {
                Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x, 0, 2)));
                EngineLoop.Frames(2);
            }
            Input.SetMouseButton(0, false);
            EngineLoop.Frames(2);
            // The gizmo measures from where it started, a little past 3.
            var moved = Outline();
            // The pointer only moved along X, so maxZ stays 2.
            Assert.Equal(2f, moved.Item4);
            // The range 3.9 to 4 lets the corner fall slightly short of the pointer, because the
            // gizmo measures from a start point a little past 3.
            Assert.InRange(moved.Item3, 3.9f, 4f);
        }

        [Fact]
        public void LeavingTheMovePanelsFieldsUneditedLeavesThePointWhereItIs()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));
            SketchHarness.Tool2D("Move");
            EngineLoop.Frames(2);
            // The target coordinates have more than two decimals, so the panel's rounded display
            // (3.33, 2.12) differs from the stored point. If leaving a field wrote the shown text
            // back, the point would shift.
            SketchHarness.Drag(new Vector3(2, 0, 1), new Vector3(3.3337f, 0, 2.1234f));
            // The moved corner is the only node with X above 2, so the largest X picks it.
            var node = GraphNodeConstraintManager.Instance.CurrentConstraintGraph.NodePoints.Values.OrderBy(n => n.X).Last();
            // The coordinates and the record count are captured before any field is touched, so
            // the assertions can compare against them afterwards.
            var (x, y) = (node.X, node.Y);
            int records = SketchRecordsManager.Instance.LoadedUndoActions.Count;

            // The panel shows the selected corner rounded to two decimals; its X field is clicked and left, then Y.
            var panel = Object.FindObjectOfType<global::Sketch.UI.SketchView_MoveToolPanelUI>();
            // The panel's fields are private, so they are fetched by name through the harness.
            foreach (var name in new[] { "_xMovement", "_yMovement" })
            {
                var field = SketchHarness.Field<TMPro.TMP_InputField>(panel, name);
                // Each field is focused and then unfocused with nothing typed.
                field.ActivateInputField();
                field.DeactivateInputField();
                EngineLoop.Frame();
            }

            // Both exact coordinates and the record count must be unchanged, which means no move
            // and no new undo record.
            Assert.Equal((x, y), (node.X, node.Y));
            Assert.Equal(records, SketchRecordsManager.Instance.LoadedUndoActions.Count);
        }

        [Fact]
        public void TheScaleToolsPointDragAndTheGizmoMoveAfterItAreUndoneOneByOne()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));

            // The scale tool: the corner is pressed and dragged, then, still selected, dragged on by the gizmo it now holds.
            SketchHarness.Tool2D("Scale");
            EngineLoop.Frames(2);
            SketchHarness.Drag(new Vector3(2, 0, 1), new Vector3(3, 0, 2));
            Assert.Equal((-2f, -1f, 3f, 2f), Outline());
            // The second drag starts at (3,2), where the corner already is, and moves only along X
            // by 1.
            SketchHarness.Drag(new Vector3(3, 0, 2), new Vector3(4, 0, 2));
            var moved = Outline();
            // Only an upper bound of the pointer's 4 and a lower bound of 3.5 are checked. The
            // result is kept so that the final redo can be compared against it exactly.
            Assert.InRange(moved.Item3, 3.5f, 4f);

            // Each Ctrl+Z steps back one record: first the gizmo move, then the point drag. Each
            // Ctrl+Y replays them in order.
            Shortcut(KeyCode.Z);
            Assert.Equal((-2f, -1f, 3f, 2f), Outline());
            Shortcut(KeyCode.Z);
            Assert.Equal((-2f, -1f, 2f, 1f), Outline());
            Shortcut(KeyCode.Y);
            Assert.Equal((-2f, -1f, 3f, 2f), Outline());
            Shortcut(KeyCode.Y);
            Assert.Equal(moved, Outline());
        }

        [Fact]
        public void ACornersWheelConstrainsItsDistanceToTheNextCornerClicked()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));
            SketchHarness.Tool2D("Move");
            EngineLoop.Frames(2);
            // A right-click on the corner (-2,-1) opens that corner's wheel.
            SketchHarness.RightClick(new Vector3(-2, 0, -1));
            var wheel = Object.FindObjectOfType<global::Sketch.UI.ContextWheel.SketchCPointContextWheel>();
            // The wheel's buttons take clicks only once HasInitialized is true, so the test waits
            // for it with a limit of 120. On a timeout, Dump supplies the failure message.
            Assert.True(wheel != null && EngineLoop.RunUntil(() => wheel.HasInitialized, 120), SketchHarness.Dump());
            // The button's Unity Button sits in the private m_button field, and the first entry in
            // the spawned buttons is clicked.
            SketchHarness.ClickUI(SketchHarness.Field<UnityEngine.UI.Button>(wheel.SpawnedContextButtons[0], "m_button").gameObject);
            Assert.Equal(SketchStateType.AddNodeConstraint, DrawingManager.CurrentSketchState);
            // Its action done, the wheel fades out and is gone.
            Assert.True(EngineLoop.RunUntil(() => wheel == null, 120), SketchHarness.Dump());

            // The other corner, then a click where the dimension is to stand.
            SketchHarness.Click(new Vector3(2, 0, -1));
            // The second corner (2,-1) lies 4 units from (-2,-1) along X. The third click at
            // (0,-2), below that edge, places the dimension.
            SketchHarness.Click(new Vector3(0, 0, -2));
            EngineLoop.Frames(5);
            var constraint = Object.FindObjectOfType<global::Sketch.Components.VisualLineConstraint>();
            Assert.True(constraint != null, SketchHarness.Dump());
            Assert.Equal(global::Sketch.Components.VisualConstraintState.Confirmed, constraint.CurrentState);
            // The value is compared to two decimal places against the 4-unit corner distance.
            Assert.Equal(4f, constraint.ConstraintValue, 2);
            Assert.Equal(SketchStateType.Move2DPoint, DrawingManager.CurrentSketchState);

            // The label's wheel edits the value: an empty one changes nothing, 50 mm moves a corner.
            const string dimension = "AdvanceModule/SketchRoot/Surfaces/DefaultPlane_XZ/Constraints/VisualLineConstraint(Clone)/";
            // Waits for any popup to clear, presses the label's borders the given number of times
            // and waits for an initialized constraint wheel. FirstOrDefault skips a wheel that is
            // still closing. It then clicks the wheel's first button to enter Editing, types the
            // value, waits one second and requires every wheel to be gone, so the next call starts
            // clean.
            void Edit(string value, int presses = 1)
            {
                // While a popup shows (the constraint tool's toast), the sketch's objects take no clicks: the user waits for it to go.
                Assert.True(EngineLoop.RunUntil(() => !Custom.Tool.PopupGenerator.IsPopupDisplaying, 600), SketchHarness.Dump());
                for (int i = 0; i < presses; i++) SketchHarness.Line("click " + dimension + "LabelBorders");
                global::Sketch.UI.ContextWheel.SketchConstraintContextWheel constraintWheel = null;
                // The lambda assigns the found wheel to the outer local, so the loop's final match
                // is the one whose button is clicked next.
                Assert.True(EngineLoop.RunUntil(() => (constraintWheel = Object.FindObjectsOfType<global::Sketch.UI.ContextWheel.SketchConstraintContextWheel>().FirstOrDefault(w => w.HasInitialized)) != null, 120), SketchHarness.Dump());
                SketchHarness.ClickUI(SketchHarness.Field<UnityEngine.UI.Button>(constraintWheel.SpawnedContextButtons[0], "m_button").gameObject);
                Assert.Equal(global::Sketch.Components.VisualConstraintState.Editing, constraint.CurrentState);
                SketchHarness.Line("type " + dimension + "InSceneCanvas/ValueInput " + value);
                // The wheel flies out and is gone before the next one opens.
                EngineLoop.RunFor(1f);
                Assert.Empty(Object.FindObjectsOfType<global::Sketch.UI.ContextWheel.SketchConstraintContextWheel>());
            }
            // An empty entry leaves the value at 4.
            Edit("");
            Assert.Equal(4f, constraint.ConstraintValue, 2);
            // The last wheel gone, a press where it was opened opens the wheel again.
            Edit("50");
            Assert.Equal(global::Sketch.Components.VisualConstraintState.Confirmed, constraint.CurrentState);
            // Typing 50 gives 5 units, so 10 mm make one sketch unit. This matches the 40.00 mm
            // shown for a 4-unit edge below.
            Assert.Equal(5f, constraint.ConstraintValue, 2);
        }

        [Fact]
        public void TheEdgeUnderThePointerShowsItsLength()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));
            SketchHarness.Tool2D("Move");
            // The pointer rests on (0,0,-1), the midpoint of the bottom edge from (-2,-1) to
            // (2,-1), which is 4 units long.
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(0, 0, -1)));
            EngineLoop.Frames(3);
            var label = Object.FindObjectOfType<global::Sketch.Components.VisualLineEditableDimensions>()?.transform.Find("Label");
            Assert.True(label != null && label.gameObject.activeInHierarchy, SketchHarness.Dump());
            // 4 units appear as 40.00, with the unit wrapped in a TextMeshPro subscript tag.
            Assert.Equal("40.00<sub>mm</sub>", label.GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void AnEdgesLengthOpensForEditingInTheUnitItShows()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));
            SketchHarness.Tool2D("Move");
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(0, 0, -1)));
            EngineLoop.Frames(3);

            // A press on the length's label opens it for editing, filled with the 40 mm it shows, which submitted as it is stays 4 units.
            var dimension = Object.FindObjectOfType<global::Sketch.Components.VisualLineEditableDimensions>();
            Assert.True(dimension != null, SketchHarness.Dump());
            // A left-button pointer event at the current mouse position is sent straight to
            // LabelBorders with ExecuteEvents, bypassing event-system raycasts.
            var press = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, position = Input.mousePosition };
            UnityEngine.EventSystems.ExecuteEvents.Execute(dimension.transform.Find("LabelBorders").gameObject, press, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
            EngineLoop.Frames(2);
            Assert.Equal(global::Sketch.Components.VisualLineEditableDimensions.VisualDimensionState.Editing, dimension.CurrentState);
            var field = dimension.transform.Find("InSceneCanvas/ValueInput").GetComponent<TMPro.TMP_InputField>();
            // The field holds the millimetre figure, 40, and not the unit value 4.
            Assert.Equal(40f, float.Parse(field.text), 2);
            SketchHarness.Line("type AdvanceModule/Managers/VisualDimensionsManager/VisualLineEditableDimensions(Clone)/InSceneCanvas/ValueInput " + field.text);
            EngineLoop.Frames(2);
            Assert.Equal(global::Sketch.Components.VisualLineEditableDimensions.VisualDimensionState.Confirmed, dimension.CurrentState);
            // Submitting the unchanged 40 converts back to 4 units, which shows that the 10 mm per
            // unit conversion round-trips.
            Assert.Equal(4f, dimension.DimensionValue, 2);
        }
    }
}
