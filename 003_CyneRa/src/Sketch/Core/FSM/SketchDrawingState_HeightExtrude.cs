/*
 * Runs the extrude step of the 3D sketch tool as a state. Enter shows all edges, turns off solid
 * hovering and the context wheel, hides solids that cannot be re-extruded, subscribes to selection
 * changes and registers with the hierarchy panel, and Exit undoes these. Each frame, Update hides
 * an arrow left with no target, handles Escape and raycasts a left-button release on the "3DScene"
 * layer. Polygon hits, solid hits and selection events all go through
 * TriggerExtrudeArrowOrResetSelection. That method either builds a new extruded solid from a
 * polygon or reuses an existing solid, and attaches the shared draggable arrow to it.
 */
using System;
using System.Collections.Generic;
using Custom.ContextWheel;
using Custom.Tool;
using CyneRa.Common;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using Sketch.UI.Hierarchy;
using UnityEngine;

namespace Sketch.Core.FSM {
    public class SketchDrawingState_HeightExtrude : SketchDrawingState_3DBaseState, IObjectListController {
        
        /// <summary>
        /// Current extrude target; the draggable arrow, when active, is attached to this solid.
        /// </summary>
        private SolidShape _solidShape;
        /// <summary>
        /// Source polygon, set only when the target was built from a polygon click.
        /// </summary>
        private PolygonShape _extrudePolyShape;
        /// <summary>
        /// Static, so every instance and listener shares it; it fires on each assignment, including
        /// null and repeats of the same value.
        /// </summary>
        public static Action<SolidShape> OnTargetSolidShapeChange;
        public SolidShape TargetSolidShape {
            get => _solidShape;
            set {
                _solidShape = value;
                OnTargetSolidShapeChange?.Invoke(_solidShape);
            }
        }
        
        public override string TutorialKey => "3DTool_Extrude";
        public float extrudeHeight = 1f;
        /// <summary>
        /// Records exactly which shapes PrepareShapesForExtrude hid, so the restore pass unhides
        /// only those.
        /// </summary>
        private readonly List<SolidShape> _extrudeHiddenShapes = new();

        public SketchDrawingState_HeightExtrude(SketchStateType _nextState) : base(_nextState) {
            StateType = SketchStateType.Extrude;
        }

        public override void Enter() {
            base.Enter();
            PolytopeShape.Deselect();
            DrawingManager.Instance.SetAllEdgesActive(true);
            SketchSolidInteractable.AllowHovering = false;
            GenericContextWheelInteractable.AllowInteractable = false;
            PrepareShapesForExtrude();
            // Removing before adding keeps the handler registered once even if Enter runs again
            // without a matching Exit.
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;
            SketchHierarchyPanel.SetController(this);
            PlayFirstTimeTutorialVideo();
        }

        public override void Update() {
            base.Update();
            // When surface editing finishes and the extrude button is tapped, the extrude arrow may be left without a target, so check here.
            if (TargetSolidShape == null && SketchDrawingResourceManager.DraggableArrow.gameObject.activeSelf) {
                // Reassigning null still raises OnTargetSolidShapeChange, and ResetSelection then
                // hides the orphaned arrow and the dimensions.
                TargetSolidShape = null;
                ResetSelection();
            }
            // While the pointer is over UI, Escape and scene clicks are both ignored for this
            // frame.
            if (UICanvasHelper.IsPointerOnUI("UI")) return;
            // Escape is ignored while a popup is showing.
            if (!PopupGenerator.IsPopupDisplaying && Input.GetKeyDown(KeyCode.Escape)) {
                ResetSelection();
            }
            if (TryExitOnEmptySpaceClick()) return;
            HandleSceneClick();
        }

        public override void Exit() {
			VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            DrawingManager.Instance.SetAllEdgesActive(false);
            SketchSolidInteractable.AllowHovering = true;
            GenericContextWheelInteractable.AllowInteractable = true;
            // ResetSelection runs before the restore pass, which skips shapes still reported as
            // selected, so the deselected target gets its visuals reset with the rest.
            ResetSelection();
            RestoreAllShapesAfterExtrude();
            SketchHierarchyPanel.ClearController(this);
            base.Exit();
        }
        
        public override void ResetStateVariables() {
            base.ResetStateVariables();
            ResetSelection();
            // Restore then prepare rebuilds the hidden list from the shapes that exist now.
            RefreshExtrudeSceneVisibility();
        }
        
        /// <summary>
        /// Clears both the target solid and the source polygon. With nothing selected, it only
        /// hides the dimensions and the arrow.
        /// </summary>
        public void ResetSelection() {
            if (TargetSolidShape != null) {
                TargetSolidShape.ToggleSelected(false);
                TargetSolidShape = null;
            }
            
            if (_extrudePolyShape != null) {
                _extrudePolyShape.ToggleSelected(false);
                _extrudePolyShape = null;
            }
            VisualDimensionsManager.Instance.HideDimensions();
            SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Central selection router: any previous, different target is dropped first, then the tag
        /// of the new entity picks the path. A polygon yields a new extruded solid, a solid is
        /// reused if re-extrudable, and anything else clears the selection.
        /// </summary>
        private void TriggerExtrudeArrowOrResetSelection(VisualEntity targetEntity) {
            // Resetting TargetSolidShape by disabling selection border
            if (TargetSolidShape != null && TargetSolidShape != targetEntity) {
                TargetSolidShape.ToggleSelected(false);
                if (TargetSolidShape.IsExtrudedShape) {
                    // restore vertices to false
                    TargetSolidShape.SetVisuals(false, false, true);
                }
                TargetSolidShape = null;
                SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(false);
                VisualDimensionsManager.Instance.HideDimensions();
            }
            
            if(targetEntity.CompareTag("SplinePolygon")) {
                // The polygon's SurfaceId indexes LoadedSurfaces to find the surface whose mesh
                // UID owns the new extruded shape.
                _extrudePolyShape = targetEntity as PolygonShape;
                var targetSketchSurface = DrawingManager.LoadedSurfaces[_extrudePolyShape.SurfaceId];
                var extrudeShape = DrawingManager.SketchDesignDataHandler.AddExtrudedShape(targetSketchSurface.SurfaceData.MeshUID,
                    _extrudePolyShape.controlPoints,
                    _extrudePolyShape.transform.position, true);
                TargetSolidShape = extrudeShape.GetComponent<SolidShape>();
                // InitComponents runs before LoadExtrudeShapeInfo and UpdateExtrudeStatus, and the
                // solid is loaded from the polygon's mesh with the fixed arguments shown.
                TargetSolidShape.InitComponents();
                TargetSolidShape.LoadExtrudeShapeInfo(0,_extrudePolyShape.AttachedMeshFilter.mesh, 
                    0.01f, _extrudePolyShape.SurfaceId);
                TargetSolidShape.UpdateExtrudeStatus();
                // The arrow is activated, then attached, so that dragging it drives the newly
                // created solid.
                SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(true);
                SketchDrawingResourceManager.DraggableArrow.AttachSolidShape(TargetSolidShape);
                TargetSolidShape.ToggleSelected(true);
                TargetSolidShape.SetVisuals(true);
            } else if(targetEntity.CompareTag("SplineSolid")) {
                TargetSolidShape = targetEntity as SolidShape;
                if (TargetSolidShape.IsReExtrudable) {
                    // Selecting only when not already selected avoids toggling an existing
                    // selection off.
                    if (!TargetSolidShape.IsSelected) {
                        TargetSolidShape.ToggleSelected(true);
                    }
                    TargetSolidShape.SetVisuals(true);
                    SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(true);
                    SketchDrawingResourceManager.DraggableArrow.AttachSolidShape(TargetSolidShape);
                } else {
                    // The solid stays assigned as the target, but the arrow is hidden and the
                    // popup explains why it cannot be extruded.
                    SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(false);
                    ShowCannotExtrudePopup(TargetSolidShape);
                }
            } else {
                // reset selection when clicked empty space or when multiple shape is selected
                ResetSelection();
            }
        }

        /// <summary>
        /// Picks one localized body key, and later checks override earlier ones. Example: a basic
        /// shape whose IsExtrudedShape is false ends with the primitive-shape message, not the
        /// result-shape message. A null shape shows nothing.
        /// </summary>
        public void ShowCannotExtrudePopup(SolidShape shape) {
            if (shape == null) return;

            string title = "LabelInfo";
            string body = "PopupLabelExtrudeDistance";

            // shape can be extruded but failed to create mesh
            if(shape.IsExtrudedShape == false) {
                body = "PopupLabelResultShape2";
            }

            // special for primitive sphere do not extrude and do not extend by size nor move
            if (shape.LocalSketchViewShape != null && shape.LocalSketchViewShape.dataModelMesh != null) {
                var uid = shape.LocalSketchViewShape.dataModelMesh.uniqueID;
                // The shape counts as basic when its data-model mesh uniqueID is in BasicShapeIds.
                if (HandleSocialEvents.Instance.BasicShapeIds.Contains(uid)) {
                    body = "PopupLabelPrimitiveShapeExtude";
                }
            }

            var popupData = new SketchMessageInfoContainer()
            {
                TitleTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue(title, false, null),
                BodyTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue(body, false, null)
            };
            PopupGenerator.QueuePopupWithData("SketchMessagePopup", popupData);
        }
        
        #region IObjectListController
        /// <summary>
        /// Empty accessors: subscribers are accepted but never notified.
        /// </summary>
        event Action IObjectListController.Changed {
            add { }
            remove { }
        }

        /// <summary>
        /// Only non-null, re-extrudable solids are clickable in the hierarchy panel. Clicks on the
        /// others are routed to OnDisabledShapeClicked.
        /// </summary>
        bool IObjectListController.IsShapeInteractable(SolidShape shape) {
            return shape != null && shape.IsReExtrudable;
        }

        void IObjectListController.OnDisabledShapeClicked(SolidShape shape) {
            ShowCannotExtrudePopup(shape);
        }

        bool IObjectListController.HandleSelectToggle(SolidShape shape, bool isOn) {
            // Always reports the toggle as not handled by this state.
            return false;
        }

        IReadOnlyCollection<int> IObjectListController.GetSelectedShapeIds() {
            // Reports no set of selected ids to the panel.
            return null;
        }
        #endregion

        /// <summary>
        /// Walks every registered shape and skips null entries, objects without a SolidShape and
        /// inactive objects. Re-extrudable solids get the visuals set to (false, false, true),
        /// while the rest are tool-hidden and recorded, so scene clicks only reach extrudable ones.
        /// </summary>
        private void PrepareShapesForExtrude() {
            _extrudeHiddenShapes.Clear();

            // With no data handler or canvas, the hidden list stays empty and nothing is changed.
            if (DrawingManager.SketchDesignDataHandler == null ||
                DrawingManager.SketchDesignDataHandler.SketchShapeCanvas == null) {
                return;
            }

            foreach (var kv in DrawingManager.SketchDesignDataHandler.SketchShapeCanvas.ShapesDict) {
                if (kv.Value == null) continue;

                var solidShape = kv.Value.GetComponent<SolidShape>();
                if (solidShape == null) continue;

                if (!solidShape.gameObject.activeSelf) continue;

                if (solidShape.IsReExtrudable) {
                    solidShape.SetVisuals(false, false, true);
                } else {
                    // hide shapes that cannot be extruded so clicks ignore them
                    solidShape.SetToolHidden(true);
                    _extrudeHiddenShapes.Add(solidShape);
                }
            }
        }

        private void RefreshExtrudeSceneVisibility() {
            RestoreAllShapesAfterExtrude();
            PrepareShapesForExtrude();
        }

        /// <summary>
        /// Unhides every recorded shape and skips any that were destroyed meanwhile. It then resets
        /// the visuals of active, unselected solids to (false, false, false).
        /// </summary>
        private void RestoreAllShapesAfterExtrude() {
            // restore hidden shapes
            foreach (var shape in _extrudeHiddenShapes) {
                if (shape == null) continue;
                shape.SetToolHidden(false);
            }
            _extrudeHiddenShapes.Clear();

            if (DrawingManager.SketchDesignDataHandler == null ||
                DrawingManager.SketchDesignDataHandler.SketchShapeCanvas == null) {
                return;
            }

            foreach (var kv in DrawingManager.SketchDesignDataHandler.SketchShapeCanvas.ShapesDict) {
                if (kv.Value == null) continue;

                var solidShape = kv.Value.GetComponent<SolidShape>();
                if (solidShape == null) continue;

                if (!solidShape.gameObject.activeSelf) continue;

                if (!solidShape.IsSelected) {
                    solidShape.SetVisuals(false, false, false);
                }
            }
        }

        /// <summary>
        /// Deselection events are ignored; the solid is read from DrawingManager.SelectedShape
        /// rather than the event argument.
        /// </summary>
        private void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected) {
            if (!isSelected) return;

            var solid = DrawingManager.SelectedShape as SolidShape;
            // A non-solid or absent selection leaves the extrude state as it is.
            if (solid == null) return;

            // thing is already the extrude target, just keep state
            if (solid != null && solid == TargetSolidShape) return;

            // route through the same logic as a scene click
            TriggerExtrudeArrowOrResetSelection(solid);
        }
        
        
        
        /// <summary>
        /// A drag release must not count as a click, so input is ignored while the arrow is being
        /// dragged.
        /// </summary>
        private void HandleSceneClick() {
            if (SketchDrawingResourceManager.DraggableArrow.IsDragging) {
                return;
            }

            // Acts on button release, not press.
            if (!Input.GetMouseButtonUp(0)) {
                return;
            }

            var ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            var layerMask = LayerMask.GetMask("3DScene");

            // Unlimited-distance ray restricted to the 3DScene layer; a miss changes nothing.
            if (!Physics.Raycast(ray, out var hit, float.PositiveInfinity, layerMask)) {
                return;
            }

            if (hit.collider.CompareTag("SplinePolygon")) {
                // The polygon is reached through its interactable's parentPolygon; a collider
                // without that component is ignored.
                var hitPoly = hit.collider.GetComponent<SketchPolygonInteractable>();
                if (hitPoly == null) return;

                var poly = hitPoly.parentPolygon;

                TriggerExtrudeArrowOrResetSelection(poly);
                return;
            }

            if (hit.collider.CompareTag("SplineSolid")) {
                var hitSolid = hit.collider.GetComponent<SketchSolidInteractable>();
                if (hitSolid == null) return;

                var solid = hitSolid.parentSolidShape;
                // Clicking the solid that is already the target does nothing, so the arrow stays
                // attached.
                if (solid != null && solid == TargetSolidShape) return;

                TriggerExtrudeArrowOrResetSelection(solid);
                return;
            }
        }
    }
}
