/*
 * Handles the right toolbar, whose keys are mostly one-shot commands rather than panels. "info"
 * queues the tutorial popup, "zoomin"/"zoomout" step the camera, "undo"/"redo" go through the
 * record manager, "delete" removes nodes, and "snap" toggles grid snapping. Command keys force
 * toOpen false, so the bar closes and returns right after running them. Snap also clears the
 * active key but sets showAtEnd false, so the panel and highlight loops still run and its
 * highlight follows the snapping flag. Other keys toggle their panel as on the left toolbar.
 * Enabling disables the root buttons in preview mode and expands the first expandable button.
 */
using System.Collections.Generic;
using System.Linq;
using Custom.ExpendableButton;
using Custom.Tool;
using CyneRa.Actions;
using CyneRa.Common;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.UI.Core;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.UI
{
    public class SketchView_ToolBarRightUI : ToolBarUIBase
    {
        /// <summary>
        /// Key of the open panel, or empty. Command keys and snap reset it, so clicking them never
        /// takes the toggle-off branch.
        /// </summary>
        private string _activeKey;

        private void OnEnable()
        {
            ConfigureToolBarMode(DrawingManager.IsInPreviewMode);

            //默认初始化打开上面已获取的状态
            _expendableBtns.FirstOrDefault()?.Expand(true);
        }

        private void OnDisable()
        {
            _activeKey = string.Empty;
            SequencedClose();
        }

        private void ConfigureToolBarMode(bool isPreviewMode)
        {
            if(!isPreviewMode) return;
            
            if(_expendableBtns == null) return;
            if(_expendableBtns.Count == 0) return;

            foreach (var btn in _expendableBtns)
            {
                btn.rootButton.interactable = false;
            }
        }
        
        protected override void OnToolBtnClicked(string key)
        {
            bool toOpen = false;
            // When false, the closing branch does not return, so panels and highlights are still
            // updated, but the drawer is not slid.
            bool showAtEnd = true; 
            
            if (_activeKey == key)
            {
                toOpen = false;
            }
            else
            {
                _activeKey = key;
                toOpen = true;
            }

            // Switches on the freshly assigned key, so a command runs on every click of its
            // button.
            switch (_activeKey)
            {
                case "info":
                    OnInfoBtnClicked();
                    toOpen = false;
                    break;
                // Worked trace with snapping off: a click flips SnapToGrid to true, so toOpen is
                // true and the close is skipped. The "snap" highlight and panel, if any, turn on,
                // and the other panels go off. The next click flips it back, toOpen is false, the
                // bar closes, and the loops then switch the highlight off.
                case "snap":

                    DrawingManager.SnapToGrid = !DrawingManager.SnapToGrid;
                    toOpen = DrawingManager.SnapToGrid;
                    showAtEnd = false;
                    // Cleared so the next snap click again sets toOpen true before flipping,
                    // instead of being read as a toggle-off.
                    _activeKey = string.Empty;
                    break;
                case "zoomin":
                    SketchCameraManager.Instance.StepZoom(true);
                    toOpen = false;
                    break;
                case "zoomout":
                    SketchCameraManager.Instance.StepZoom(false);
                    toOpen = false;
                    break;
                case "redo":
                    OnUndoRedoBtnClicked(false);
                    toOpen = false;
                    break;
                case "undo":
                    OnUndoRedoBtnClicked(true);
                    toOpen = false;
                    break;
                case "delete":
                    OnClearAllNodesBtnClicked();
                    toOpen = false;
                    break;
            }

            if (!toOpen)
            {
                _activeKey = string.Empty;
                SequencedClose(false);

                // Only snap gets past this point while closing.
                if (showAtEnd) return;
            }

            #region Panel Handling

            if (_toolPanelsDictionary != null && _toolPanelsDictionary.Count > 0)
            {
                foreach (var item in _toolPanelsDictionary)
                {
                    if (item.Value == null)
                    {
                        continue;
                    }

                    if (item.Key == key && toOpen != false)
                    {
                        item.Value.SetActive(true);
                    }
                    else
                    {
                        item.Value.SetActive(false);
                    }
                }
            }

            #endregion

            #region Button Handling

            if (_toolBtnDictionary != null && _toolBtnDictionary.Count > 0)
            {
                foreach (var item in _toolBtnDictionary)
                {
                    if(item.Value == null) continue;
                    
                    CustomExpendableButtonItem button = item.Value.GetComponent<CustomExpendableButtonItem>();

                    if(button == null) continue;

                    if(button.highlight == null) continue;

                    if (item.Key == key && toOpen != false)
                    {
                        button.highlight.SetActive(true);
                    }
                    else
                    {
                        button.highlight.SetActive(false);
                    }
                }
            }

            #endregion

            if (showAtEnd)
            {
                SlideDrawer(true, false);
            }
        }

        /// <summary>
        /// Handles the Undo/Redo Release events of the its related buttons
        ///  
        /// If the surface has extruded faces, we are now in a state to create extra surfaces
        /// IE, the object is already extruded, and we are modifying a new surface to 3D.
        /// So let's test if the current shape base will be modified and not safe to do this action, we show feedback to the user.
        /// Then if confirms to proceed, apply the action.
        /// NOTE: This feedback is not implemented on Redo.
        /// </summary>
        private void OnUndoRedoBtnClicked(bool isUndo)
        {
            // Undo and redo run only in a 2D base drawing state, and the match also supplies that
            // state for the extrusion check.
            if (DrawingManager.SketchStateHandler.CurrentState is not SketchDrawingState_2DBaseState currentState)
            {
                return;
            }

            if (isUndo)
            {
                // With an empty undo stack nothing is undone, but state variables are still reset
                // at the end.
                if (SketchRecordsManager.Instance.LoadedUndoActions != null
                    && SketchRecordsManager.Instance.LoadedUndoActions.Count > 0)
                {
                    // Once the user has confirmed the extrusion warning, later undos skip the
                    // check.
                    if (SketchDrawingState_2DBaseState.IsUserAllowingChange)
                    {
                        //Simply proceed
                        SketchRecordsManager.Instance.TryUndoAction();
                        DrawingManager.SketchStateHandler.CurrentState.ResetStateVariables();
                        return;
                    }

                    // Peek leaves the action on the stack, so TryUndoAction can still apply it.
                    DataModel.SketchRecordActionGeneric actionData = SketchRecordsManager.Instance.LoadedUndoActions.Peek();

                    // If the undo would change the base of an extruded shape, the user must
                    // confirm through the popup. Confirming undoes and sets the allow-change flag,
                    // and cancelling does nothing.
                    if (currentState.ValidateIfExtrudedShapeBaseModified(actionData))
                    {
                        //This Undo will modify the current shape base, 
                        //the 3D shape we spent time to modify in the next state will be lost.
                        // So ALERT User of this action
                        currentState.ShowExtrudedShapeModifiedWarningPopup(() =>
                            {
                                SketchRecordsManager.Instance.TryUndoAction();
                                SketchDrawingState_2DBaseState.SetUserAllowChange(true);
                            },
                            null);
                        // Returns before the state reset at the end; the popup callback above does
                        // not reset state variables either.
                        return;
                    }

                    //Simply proceed
                    SketchRecordsManager.Instance.TryUndoAction();
                }
            }
            else
            {
                // Redo has no extrusion check.
                SketchRecordsManager.Instance.TryRedoAction();
            }

            DrawingManager.SketchStateHandler.CurrentState.ResetStateVariables();

        }

        private void OnInfoBtnClicked()
        {
            // The title and body are left empty; the tutorial mode selects the 2D drawing-tools
            // content.
            SketchTutorialInfoContainer tutorial = new SketchTutorialInfoContainer
            {
                TitleTextLocalised = string.Empty,
                BodyTextLocalised = string.Empty,
                Mode = SketchTutorialMode.Sketch2DDrawingTools,
            };

            PopupGenerator.QueuePopupWithData("SketchTutorialPopup", tutorial);
        }

        private void OnClearAllNodesBtnClicked()
        {
            // Collects plane points from the parent control points of selected control-point
            // elements. Other selected element types are ignored.
            List<SketchPlanePoint> deletedPoints = new List<SketchPlanePoint>();

            //If we select any node point, we only delete these node points
            foreach (SketchInteractableElement item in SketchInteractableSelection.Instance.SelectedObjects)
            {
                if (item is SketchCPointInteractable point)
                {
                    if (point == null) continue;
                    if (point.parentCPoint == null) continue;

                    deletedPoints.Add(point.parentCPoint.RefNodeData);
                }
            }

            //If we do not select any node points, we delete all node points, IE "Clear" button
            if (deletedPoints.Count == 0)
            {
                // Worked case: with two control points selected, only those two are deleted. With
                // none selected, every node point in the current constraint graph is deleted.
                deletedPoints = new List<SketchPlanePoint>(GraphNodeConstraintManager.Instance.CurrentConstraintGraph.NodePoints.Values);
            }

            // One delete action covers all points. It is executed, recorded in history for undo,
            // and announced, in that order.
            SketchAction_DeleteNode deleteAction = new SketchAction_DeleteNode(DrawingManager.CurrentSketchSurface, deletedPoints);
            deleteAction.InstantExecute();
            deleteAction.ApplyToHistory();
            deleteAction.NotifyChanges();
            
            // Gizmo targets are cleared because they may reference the deleted points. Splines and
            // poly meshes on the surface are then rebuilt from the remaining nodes.
            SketchCameraManager.TransformGizmo2D.ClearTargets();
            SketchOnSurface.RebuildSplinesOnSurface(DrawingManager.CurrentSketchSurface);
            SketchOnSurface.RebuildPolyMeshOnSurface(DrawingManager.CurrentSketchSurface);
        }
    }
}
