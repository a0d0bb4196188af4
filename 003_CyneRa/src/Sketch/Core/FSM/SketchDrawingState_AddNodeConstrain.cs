/*
 * Lets the user pick two control points and puts a permanent line dimension between their nodes.
 * Entering turns on SketchCPointInteractable's displaying mode and shows a prompt, and leaving
 * turns the mode off and clears the selection. Each left click casts a ray against drawing-surface
 * and control-point tags. A surface hit or a right click returns to Move2DPoint. A control-point
 * hit selects that point, and FixControlPoint pairs it with another selected point to create the
 * dimension.
 */
using System.Collections.Generic;
using System.Linq;
using Custom.Tool;
using CyneRa.Common;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_AddNodeConstrain : SketchDrawingState
    {
        public SketchDrawingState_AddNodeConstrain(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.AddNodeConstraint;
        }

        public override void Enter()
        {
            base.Enter();
            
            // This static flag stays set for the whole state and is cleared in Exit, so any other
            // state that sets it must expect this state to reset it.
            Sketch.UI.ContextWheel.SketchCPointInteractable.IsInDisplayingMode = true;
            PopupGenerator.ShowSketchToast(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupLabelSelectNodeToConstrain"));
        }

        public override void Update()
        {
            base.Update();
            
            // Clicks over UI elements are ignored, so pressing a toolbar button neither cancels
            // nor picks a point.
            if ( UICanvasHelper.IsPointerOnUI("UI") )
            {
                return;
            }
            
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Mouse1))
            {
                DrawingManager.SketchStateHandler.ChangeState(SketchStateType.Move2DPoint);
                return;
            }
            
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Mouse0))
            {
                var ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

                // Only the two tags listed here are considered, so a click that hits neither
                // leaves the state waiting.
                if ( PhysicsHelper.RaycastDidHitAny(ray, new List<string>() { "DrawingSurface", "ControlPoint" }, out UnityEngine.RaycastHit hit) )
                {
                    if ( hit.collider.gameObject.CompareTag("DrawingSurface") )
                    {
                        DrawingManager.SketchStateHandler.ChangeState(SketchStateType.Move2DPoint);
                    }
                    else if ( hit.collider.gameObject.CompareTag("ControlPoint") )
                    {
                        var otherTarget = hit.collider.gameObject.GetComponent<SketchCPointInteractable>();
                        // Mimic SingleClick target's effect
                        SketchInteractableElement.SetSelectedObjects(new List<SketchInteractableElement>() { otherTarget }, true);

                        // The state changes only when a dimension was actually created; otherwise
                        // it stays active so the user can click another point.
                        if ( FixControlPoint(otherTarget) )
                        {
                            DrawingManager.SketchStateHandler.ChangeState(SketchStateType.Move2DPoint);;
                        }
                    }
                }
            }
        }

        public override void Exit()
        {
            Sketch.UI.ContextWheel.SketchCPointInteractable.IsInDisplayingMode = false;
            
            // The selection is cleared on every exit, including a right-click cancel, so a
            // half-made pick does not carry into the next state.
            SketchInteractableElement.SetSelectedObjects(null, false);
            
            base.Exit();
        }

        /// <summary>
        /// Returns true only when a dimension was drawn. For example, if the selection holds A
        /// (picked earlier) and B (just clicked), the count is 2. The search skips B and returns A,
        /// and a dimension is drawn from A's node to B's node.
        /// </summary>
        static bool FixControlPoint(SketchCPointInteractable clickedTarget)
        {
            if ( clickedTarget == null || clickedTarget.parentCPoint == null )
            {
                return false;
            }

            // At least one point besides the clicked one must be selected, so a selection holding
            // only the clicked point fails here.
            if ( SketchInteractableSelection.Instance.Count < 2 )
            {
                return false;
            }
            
            var otherTarget = SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>().FirstOrDefault((selectedPoint) =>
            {
                // The first selected point that is not the clicked one and has a parent CPoint
                // becomes the other end.
                return selectedPoint != null && selectedPoint != clickedTarget && selectedPoint.parentCPoint != null;
            });
            
            if ( otherTarget == null )
            {
                return false;
            }

            var otherCPoint = otherTarget.parentCPoint;
            var clickedCPoint = clickedTarget.parentCPoint;
            if (otherCPoint.RefNodeData == null || clickedCPoint.RefNodeData == null)
            {
                return false;
            }
            // The dimension is built on the current surface's data under its constraint spawn
            // root, with an Uninitialized visual state forced.
            var line = GraphDimensionManager.Instance.DrawLineDimensionByPositions_Perm(
                otherCPoint.RefNodeData, 
                clickedCPoint.RefNodeData, 
                DrawingManager.CurrentSketchSurface.SurfaceData, 
                DrawingManager.CurrentSketchSurface.ConstraintSpawnRoot,
                  forceState: Sketch.Components.VisualConstraintState.Uninitialized
            );
            if (line == null)
            {
                return false;
            }
            
            // The selection is cleared only after a successful creation.
            SketchInteractableElement.SetSelectedObjects(null, false);

            return true;
        }
    }
}
