/*
 * State for moving, rotating or scaling selected solid shapes with a 3D gizmo. Enter hides edges,
 * enables the ruler tool and the gizmo with a command listener, and targets the parent solid of
 * each selected solid interactable. Update clears the selection on a plain left click that lands
 * off the UI and off the gizmo-related colliders. The listener turns finished gizmo commands into
 * undoable shape edits.
 */
using CommandUndoRedo;
using Custom.PriorityEventService;
using DataModel;
using CyneRa.Common;
using RuntimeGizmos;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using UnityEngine;

namespace Sketch.Core.FSM
{
    public class Transform3DShape : SketchDrawingState_3DBaseState
    {
        /// <summary>
        /// Takes its own state type as well, so the same class can serve under more than one
        /// SketchStateType.
        /// </summary>
        public Transform3DShape(SketchStateType _thisState, SketchStateType _nextState) : base(_nextState)
        {
            StateType = _thisState;
        }

        public override void Enter()
        {
            base.Enter();
            DrawingManager.Instance.SetAllEdgesActive(false);
            SketchEventService.TriggerEvent("SketchEvent_RulerToolActiveChanged", new CustomEventData(true));

            //Make sure we can always do update for this state
            StateStage = Event.Update;

            // The gizmo is enabled before the selection checks, so it stays on even with nothing
            // to target; the same listener is passed again on Exit to turn it off.
            SketchCameraManager.Instance.Toggle3DTransformGizmo(true, StateType, OnTransformGizmoCommandChangedListener);
            SketchInteractableElement.RefreshSelectedObjects();
            if (!SketchInteractableSelection.Instance.HasSelection) return;

            var currentSelectedSketchShapes = SketchInteractableSelection.Instance.AllOfType<SketchSolidInteractable>();
            if (currentSelectedSketchShapes.Count == 0) return;

            foreach (var sketchShape in currentSelectedSketchShapes)
            {
                // Only selections with a parent solid are targeted; any others are skipped.
                if (sketchShape.parentSolidShape != null)
                {
                    SketchCameraManager.TransformGizmo3D.AddTarget(sketchShape.parentSolidShape.transform, true);
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // Clicks over UI are ignored, as are active gizmo drags, multi-touch, drag gestures
            // and frames without a left-button release.
            if (UICanvasHelper.IsPointerOnUI("UI")) return;

            if (SketchCameraManager.TransformGizmo3D.IsTransforming) return;

            if (!Input.GetKeyUp(KeyCode.Mouse0) || Input.touchCount > 1 || SketchInputManager.HasActiveOrRecentDragGesture)
            {
                return;
            }

            // A hit on the 3DScene layer tagged SplineSolid, SceneUI or DraggableArrow keeps the
            // selection; a miss or any other hit falls through to ResetSelection.
            if (Physics.Raycast(SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition), out var hit, Mathf.Infinity, LayerMask.GetMask("3DScene")))
            {
                if (hit.collider.CompareTag("SplineSolid"))
                {
                    return;
                }

                if (hit.collider.CompareTag("SceneUI"))
                {
                    return;
                }

                if (hit.collider.CompareTag("DraggableArrow"))
                {
                    return;
                }
            }

            ResetSelection();
        }

        public override void Exit()
        {
            SketchEventService.TriggerEvent("SketchEvent_RulerToolActiveChanged", new CustomEventData(false));

            // The truthiness check skips the gizmo toggle when no camera manager instance exists.
            if (SketchCameraManager.Instance)
            {
                SketchCameraManager.Instance.Toggle3DTransformGizmo(false, StateType, OnTransformGizmoCommandChangedListener);
            }
            base.Exit();
        }

        private void ResetSelection()
        {
            PolytopeShape.Deselect();
            VisualDimensionsManager.Instance.HideDimensions();
            SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only CommandGroup commands are handled; each TransformCommand in the group whose target
        /// has a SolidShape is compared old against new with a 0.001 tolerance.
        /// </summary>
        private static void OnTransformGizmoCommandChangedListener(ICommand transformGizmoDataChange)
        {
            if (transformGizmoDataChange is not CommandGroup commandGroup)
                return;

            foreach (var command in commandGroup.commands)
            {
                if (command is not TransformCommand transformCommand)
                    continue;

                var sketchShape = transformCommand.TargetTransform.GetComponent<SolidShape>();
                if (sketchShape == null)
                    continue;

                var oldValues = transformCommand.OldValues;
                var newValues = transformCommand.NewValues;

                var positionDiff = Vector3.Distance(oldValues.position, newValues.position);
                var rotationDiff = Vector3.Distance(oldValues.rotation.eulerAngles, newValues.rotation.eulerAngles);
                var scaleDiff = Vector3.Distance(oldValues.scale, newValues.scale);

                // Rotation wins: it applies the whole current transform and suppresses the
                // separate move, while scale and move may both apply. For example, moving 0.5
                // units while rotating 10 degrees records only the rotate.
                bool hasUpdatedShapeData = false;
                if (rotationDiff > 0.001f)
                {
                    sketchShape.UseCurrentTransformWithUndo(UndoRedoType.Rotate);
                    hasUpdatedShapeData = true;
                }
                else if (scaleDiff > 0.001f)
                {
                    sketchShape.ScaleShapeWithUndo(transformCommand.NewValues.scale);
                }

                if (positionDiff > 0.001f && !hasUpdatedShapeData)
                {
                    sketchShape.MoveShapeWithUndo(transformCommand.NewValues.position);
                }
            }
        }
    }
}
