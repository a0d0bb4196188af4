/*
 * Lets the user pick one solid shape at a time and recolour it, along with every shape in its
 * group. On entry the shape already selected in DrawingManager is adopted. After that, either a
 * selection-changed event or a left-click on a solid adopts a new shape. Adopting turns the
 * selection visuals off on the previous shape's group, turns them on for the new group, and
 * broadcasts the new shape. ChangeTargetShapeColor applies a colour as an undoable action to the
 * whole group of the target view shape. On exit the listener is removed, the visuals are cleared,
 * and hovering and the context wheel are re-enabled.
 */
using System;
using System.Collections.Generic;
using Custom.ContextWheel;
using Custom.Observables;
using Custom.Tool;
using CyneRa.Actions;
using CyneRa.Common;
using Sketch.Components;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_Change3DShapeColor : SketchDrawingState_3DBaseState
    {
        /// <summary>
        /// Raised after every adoption with the newly selected shape, so panels can follow the
        /// current target.
        /// </summary>
        public static Action<SolidShape> OnShapeSelectionChanged;
        public override string TutorialKey => "3DTool_Color";

        private SolidShape _selectedShape;
        public SolidShape SelectedShape => _selectedShape;

        public SketchDrawingState_Change3DShapeColor(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.Change3DShapeColor;
        }

        /// <summary>
        /// The selected shape is read before base.Enter has run and before Deselect is called, so
        /// the earlier selection can still be adopted afterwards.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            var targetShape = DrawingManager.SelectedShape as SolidShape;
            _selectedShape = null;
            PolytopeShape.Deselect();
            GenericContextWheelInteractable.AllowInteractable = false;
            // Unsubscribing before subscribing keeps the listener attached only once, even if
            // Enter runs again without an Exit.
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;
            if (targetShape != null)
            {
                AdoptShape(targetShape);
            }
            
            PlayFirstTimeTutorialVideo();
        }

        public override void Update()
        {
            base.Update();
            UpdateShapeSelection();
        }

        public override void Exit()
        {
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            base.Exit();
            if (_selectedShape != null)
            {
                ApplyAdoptShapeVsiualToGroup(_selectedShape, false);
            }

            SketchSolidInteractable.AllowHovering = true;
            GenericContextWheelInteractable.AllowInteractable = true;
        }

        /// <summary>
        /// Only selections count, not deselections. Reselecting the shape that is already adopted
        /// is ignored, so its group visuals are not toggled off and on again.
        /// </summary>
        private void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected)
        {
            if (!isSelected) return;

            SolidShape selectedTargetShape = DrawingManager.SelectedShape as SolidShape;
            if (selectedTargetShape == null) return;
            if (selectedTargetShape != null && selectedTargetShape == _selectedShape) return;
            AdoptShape(selectedTargetShape);
        }


        /// <summary>
        /// The guards run in this order so that clicks made while colour picking with the mouse,
        /// empty-space exit clicks and clicks over UI never change the target.
        /// </summary>
        private void UpdateShapeSelection()
        {
            if (StereoView_ColorToolPanelUI.IsMouseColorPicking) return;
            if (TryExitOnEmptySpaceClick()) return;
            if (UICanvasHelper.IsPointerOnUI("UI")) return;
            if (!Input.GetMouseButtonUp(0)) return;
            if (!Physics.Raycast(SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition),
                    out RaycastHit hitInfo, Mathf.Infinity, LayerMask.GetMask("3DScene")))
                return;
            if (!hitInfo.collider.CompareTag("SplineSolid")) return;
            SketchSolidInteractable solidMesh = hitInfo.collider.GetComponent<SketchSolidInteractable>();
            if (solidMesh == null) return;

            if (solidMesh.parentSolidShape != null && solidMesh.parentSolidShape == _selectedShape)
                return;

            AdoptShape(solidMesh.parentSolidShape);
        }

        /// <summary>
        /// The old group's visuals are cleared before the field is replaced, so only one group
        /// shows selection visuals at a time.
        /// </summary>
        private void AdoptShape(SolidShape targetShape)
        {
            if (_selectedShape != null)
            {
                ApplyAdoptShapeVsiualToGroup(_selectedShape, false);
            }

            _selectedShape = targetShape;
            ApplyAdoptShapeVsiualToGroup(_selectedShape, true);

            OnShapeSelectionChanged?.Invoke(_selectedShape);
        }

        /// <summary>
        /// The target's visuals are set first. Group members are only touched when the whole chain
        /// from view shape to a non-empty groupUID exists and the group has members.
        /// </summary>
        private void ApplyAdoptShapeVsiualToGroup(SolidShape targetShape, bool isApply)
        {
            if (targetShape == null) return;
            if (isApply)
            {
                targetShape.SetVisuals(isApply, false, false);
            }
            else
            {
                targetShape.SetVisuals(isApply, false, false);
            }

            if (targetShape.LocalSketchViewShape == null) return;
            if (targetShape.LocalSketchViewShape.dataModelShape == null) return;
            if (targetShape.LocalSketchViewShape.dataModelShape.modelBase == null) return;
            if (string.IsNullOrEmpty(targetShape.LocalSketchViewShape.dataModelShape.modelBase.groupUID)) return;
            var groupedShapes = SketchGroupHelper.GetAllShapesInGroup(targetShape.LocalSketchViewShape.dataModelShape.modelBase.groupUID);
            if (groupedShapes == null) return;
            if (groupedShapes.Count == 0) return;
            foreach (var groupedShape in groupedShapes)
            {
                if (isApply)
                {
                    groupedShape.SetVisuals(isApply, false, false);
                }
                else
                {
                    groupedShape.SetVisuals(isApply, false, false);
                }
            }
        }
        
        
        /// <summary>
        /// When the target's group has more than one member, the colour is applied to every member.
        /// The action is executed, stored in history and announced, so it can be undone.
        /// </summary>
        public void ChangeTargetShapeColor(SketchViewShape targetShape, Color toColor)
        {

            var stereoActionColorChange = new StereoAction_ColorChange(GetGroupedViewShapes(targetShape), toColor);
            stereoActionColorChange.InstantExecute();
            stereoActionColorChange.ApplyToHistory();
            stereoActionColorChange.NotifyChanges();
            
        }

        /// <summary>
        /// For a group of three where one member has no local view shape, two view shapes are
        /// returned. An ungrouped shape, or one without a parent solid, yields a single-element
        /// list holding the target.
        /// </summary>
        private List<SketchViewShape> GetGroupedViewShapes(SketchViewShape targetShape)
        {
            if(targetShape.ParentSolidShape != null)
            {
                var targetGroupUID = targetShape.dataModelShape.modelBase.groupUID;
                if (!string.IsNullOrEmpty(targetGroupUID))
                {
                    var groupedShapes = SketchGroupHelper.GetAllShapesInGroup(targetGroupUID);
                    if (groupedShapes.Count > 1)
                    {
                        var viewShapes = new List<SketchViewShape>();
                        foreach (var groupedShape in groupedShapes)
                        {
                            if (groupedShape.LocalSketchViewShape != null)
                            {
                                viewShapes.Add(groupedShape.LocalSketchViewShape);
                            }
                        }
                        return viewShapes;
                    }
                }
            }

            return new List<SketchViewShape>() { targetShape };
        }
    }
}
