/*
 * Connects sketch keyboard shortcut events and constraint graph node moves to editing actions.
 * InitOrResetListenrs always detaches both listeners first and then reattaches them when asked, so
 * repeated calls never leave duplicate subscriptions. The shortcut listener reads the action
 * string carried in CustomEventData and saves, clones, undoes, redoes or deletes. It builds
 * undoable actions that are executed, recorded in history and announced, in that order. The graph
 * listener moves generated control points to the new node positions and asks the matching
 * SketchOnSurface to refresh its visible edges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Custom.PriorityEventService;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using CyneRa.Actions;
using Custom.Tool;

namespace Sketch.Core
{
    public static class SketchInternalEventHandler
    {
        public static void InitOrResetListenrs(bool to)
        {
            SketchEventService.RemoveListener("SketchKeyboardShortcutEventTriggered", OnSketchEventTriggeredListener);

            // The graph listener is attached only if GraphNodeConstraintManager.Instance exists at
            // call time; if the manager appears later, this method must run again to hook it.
            if (GraphNodeConstraintManager.Instance)
            {
                GraphNodeConstraintManager.Instance.OnGraphNodePosChanged -= OnGraphNodePosChangedListener;
            }

            if (to)
            {
                SketchEventService.AddListener("SketchKeyboardShortcutEventTriggered", OnSketchEventTriggeredListener, 0);

                if (GraphNodeConstraintManager.Instance)
                {
                    GraphNodeConstraintManager.Instance.OnGraphNodePosChanged += OnGraphNodePosChangedListener;
                }
            }
        }

        private static void OnSketchEventTriggeredListener(CustomEventData eData)
        {
            // ignore if in quick sketch module
            if (!DrawingManager.IsAdvanceModuleActive)
            {
                return;
            }

            string eventStr = eData.CustomStringData;
            if (eventStr == "SketchEvent_SaveDesign")
            {
                // save design
                (bool, bool) saveResult = DrawingManager.ManualSaveSketchDesign();
                // The toast appears only when both values of the returned pair are true; any other
                // result shows nothing here.
                if (saveResult.Item1 && saveResult.Item2)
                {
                    PopupGenerator.ShowSketchToast(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupLabelDesignSaved"));
                }
            }
            else if (eventStr == "SketchEvent_Clone3DShape")
            {
                Clone3DShape();
            }
            else if (eventStr == "SketchEvent_Redo")
            {
                // Redo, like Undo below, is handled only in stereo state; in any other state the
                // event does nothing in this handler.
                if (SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, false))
                {
                    // if in stereo mode
                    DrawingManager.SketchDesignDataHandler.StereoModeRedo(true);

                    SketchInteractableElement.SetSelectedObjects(null);
                    if (SketchCameraManager.Instance != null && SketchCameraManager.TransformGizmo3D != null)
                    {
                        SketchCameraManager.TransformGizmo3D.ClearTargets(true);
                    }
                }
            }
            else if (eventStr == "SketchEvent_Undo")
            {
                if (SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, false))
                {
                    // if in stereo mode
                    DrawingManager.SketchDesignDataHandler.StereoModeUndo(true);

                    SketchInteractableElement.SetSelectedObjects(null);
                    if (SketchCameraManager.Instance != null && SketchCameraManager.TransformGizmo3D != null)
                    {
                        SketchCameraManager.TransformGizmo3D.ClearTargets(true);
                    }
                }
            }
            else if (eventStr == "SketchEvent_Delete")
            {
                if (SketchInteractableSelection.Instance.HasSelection)
                {
                    Debug.Log($"{SketchInteractableSelection.Instance.Count} Object Selected: ");

                    // The selection is split by type, and items that are neither control points
                    // nor solids are ignored.
                    List<SketchCPointInteractable> selectedCPoints = new List<SketchCPointInteractable>();
                    List<SketchSolidInteractable> selectedSolids = new List<SketchSolidInteractable>();
                    foreach (var item in SketchInteractableSelection.Instance.SelectedObjects)
                    {
                        if (item is SketchCPointInteractable cPointInteractable)
                        {
                            selectedCPoints.Add(cPointInteractable);
                        }
                        else if (item is SketchSolidInteractable solidInteractable)
                        {
                            selectedSolids.Add(solidInteractable);
                        }
                    }

                    // Control points take priority, so when the selection holds both kinds, only
                    // the control points are deleted on this press.
                    if (selectedCPoints.Count > 0)
                    {
                        // In this state the whole handler returns, so a selection that contains
                        // control points deletes nothing, not even its solids.
                        if (SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, true))
                        {
                            return;
                        }

                        // Each control point's RefNodeData is cast to SketchPlanePoint; a node of
                        // another type throws InvalidCastException here.
                        List<SketchPlanePoint> allNodes = selectedCPoints.Select(x => (SketchPlanePoint)x.parentCPoint.RefNodeData).ToList();

                        SketchAction_DeleteNode actionInstance = new SketchAction_DeleteNode(DrawingManager.CurrentSketchSurface, allNodes);
                        // Every action in this handler runs in the same order: it executes at
                        // once, is then recorded in history, and then announces its changes.
                        actionInstance.InstantExecute();
                        actionInstance.ApplyToHistory();
                        actionInstance.NotifyChanges();

                        SketchCameraManager.TransformGizmo2D.ClearTargets(true);
                        // make sure the spline shapes also get reset after the delete
                        SketchOnSurface.RebuildSplinesOnSurface(DrawingManager.CurrentSketchSurface);
                        SketchOnSurface.RebuildPolyMeshOnSurface(DrawingManager.CurrentSketchSurface, false);
                    }
                    else if (selectedSolids.Count > 0)
                    {
                        // Each selected solid is expanded to all game objects of its group, and
                        // the HashSet keeps one entry per object, so two selected shapes from the
                        // same group do not list that group twice.
                        HashSet<GameObject> allGroupShapeGOs = new HashSet<GameObject>();
                        foreach (var shape in selectedSolids)
                        {
                            var allShapeObjects = SketchGroupHelper.GetShapeGameObjectsIncludingGroup(shape.parentSolidShape);
                            foreach (var item in allShapeObjects)
                            {
                                allGroupShapeGOs.Add(item);
                            }
                        }

                        ShaperAction_DeleteType deleteShapeAction = new ShaperAction_DeleteType(allGroupShapeGOs.ToList(), DrawingManager.SketchDesignDataHandler.SketchShapeCanvas, false);
                        deleteShapeAction.InstantExecute();
                        deleteShapeAction.ApplyToHistory();
                        deleteShapeAction.NotifyChanges();

                        SketchCameraManager.TransformGizmo3D.ClearTargets(true);
                    }
                }
            }
        }

        private static void Clone3DShape()
        {
            // Cloning needs stereo state, a selection, a solid in that selection and the solid's
            // parent shape; if any check fails, it returns without creating an action.
            if (!SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, false))
            {
                return;
            }

            if (!SketchInteractableSelection.Instance.HasSelection)
            {
                return;
            }

            if (!SketchInteractableSelection.Instance.TryGetFirstOfType(out SketchSolidInteractable solid))
            {
                return;
            }

            if (solid.parentSolidShape == null)
            {
                return;
            }

            // Only the first selected solid is used, together with the shapes of its group, so any
            // other selected solids are not cloned.
            StereoAction_CloneSolidShape cloneShapeUserAction = new StereoAction_CloneSolidShape(SketchGroupHelper.GetShapesIncludingGroup(solid.parentSolidShape), DrawingManager.SketchDesignDataHandler.SketchShapeCanvas, true);
            cloneShapeUserAction.InstantExecute();
            cloneShapeUserAction.ApplyToHistory();
            cloneShapeUserAction.NotifyChanges();
        }

        private static void OnGraphNodePosChangedListener(Transform surfaceTranform, PlaneConstraintGraph targetConstraintGraph, Dictionary<string, Vector2> nodesChanged)
        {
            // The same key list is later passed to UpdateVisibleEdges, so every changed key
            // reaches it, including keys skipped in this loop.
            List<string> keys = new List<string>(nodesChanged.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                // With a null transform or graph every key is skipped, but the surface lookup
                // below still runs.
                if (surfaceTranform == null || targetConstraintGraph == null) continue;
                if (!targetConstraintGraph.NodePoints.ContainsKey(key)) continue;

                // Only GraphSketchNode entries that have a generated control point are moved;
                // other node kinds keep their position.
                if ((targetConstraintGraph.NodePoints[key] is GraphSketchNode graphSketchNode) && graphSketchNode.GeneratedCPoint != null)
                {
                    // need to convert the 2d pos to 3d world position
                    Vector3 targetWorldPos = surfaceTranform.TransformPoint(new Vector3(nodesChanged[key].x, 0, nodesChanged[key].y));
                    // The 2D value maps x to local X and y to local Z at zero height, so (2, 3)
                    // becomes local (2, 0, 3) before TransformPoint converts it to world space.
                    graphSketchNode.GeneratedCPoint.MoveTo(targetWorldPos);
                }
            }

            SketchOnSurface targetSurface = GetSurfaceForGraph(surfaceTranform, targetConstraintGraph);
            if (targetSurface != null)
            {
                targetSurface.UpdateVisibleEdges(keys);
            }
        }

        private static SketchOnSurface GetSurfaceForGraph(Transform surfaceTranform, PlaneConstraintGraph targetConstraintGraph)
        {
            // Returns null when no surfaces are loaded or none match, and the caller then updates
            // no edges.
            if (DrawingManager.LoadedSurfaces == null) return null;

            foreach (var kvp in DrawingManager.LoadedSurfaces)
            {
                SketchOnSurface sos = kvp.Value;
                if (sos == null || sos.SurfaceData == null) continue;

                // Within each entry the graph is compared before the transform, and the first
                // entry that matches either way wins, so an earlier surface that shares only the
                // transform is returned before a later one that holds the graph.
                if (sos.SurfaceData.SurfaceConstraintGraph == targetConstraintGraph) return sos;

                if (sos.SurfaceData.SurfaceRootTransform == surfaceTranform) return sos;
            }

            return null;
        }
    }
}
