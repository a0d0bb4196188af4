/*
 * Turns a supplied mesh into a flat polygon lying on a loaded sketch surface, and keeps its
 * visibility and collider in step with the sketch state and the scene display mode. BuildPolygon
 * and RebuildPolygonMesh both go through ApplyPolygonMesh, which swaps meshes, moves the surface
 * registration, records the control point ids and refreshes the pivot and collider. After Start
 * subscribes the listeners, each state change, display mode change and solid shape spawn or
 * destruction recomputes whether the renderer and collider are on. CleanUp unregisters from the
 * surface and drops all four subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HighlightPlus;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.Helper;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sketch.Components
{
    public class PolygonShape : PolytopeShape {
        [Header("Polygon Shape Settings")]
        [SerializeField] private List<SketchStateType>  _interactableStates = new List<SketchStateType>();
        
        [Header("Other References")]
        public List<string> controlPoints;
        
        [Header("Polygon Shape Component")]
        [SerializeField] private MeshFilter   _interactableMeshFilter;
        [SerializeField] private HighlightProfile _selectionProfile;

        /// <summary>
        /// Shared by all polygons: while true, every ToggleHighlight call highlights regardless of
        /// its argument.
        /// </summary>
        public static bool ForceHighlightState { get; set; }
        public string BelongToMapKey { get; private set; }
        protected override HighlightProfile SelectionHighlightProfile => _selectionProfile;

        protected override void Start()
        {
            base.Start();
            InitOrResetListeners(true);
        }
        
        /// <summary>
        /// Removes all four handlers before adding them again, so repeated calls with true never
        /// subscribe twice; with false only the removal runs.
        /// </summary>
        private void InitOrResetListeners(bool to)
        {
            DrawingManager.OnSceneObjectDisplayModeChange -= OnPolygonDisplayModeChangeListener;
            SketchDrawingState.OnStateChanged -= OnStateChangeListener;
            OnShapeDestroyed -= OnSolidShapeChangeListener;
            OnShapeSpawned -= OnSolidShapeChangeListener;

            if (to)
            {
                SketchDrawingState.OnStateChanged += OnStateChangeListener;
                DrawingManager.OnSceneObjectDisplayModeChange += OnPolygonDisplayModeChangeListener;
                OnShapeDestroyed += OnSolidShapeChangeListener;
                OnShapeSpawned += OnSolidShapeChangeListener;
            }
        }
        
        /// <summary>
        /// response for building new polygon in scene
        /// </summary>
        /// <param name="collisionMesh"></param>
        /// <param name="refSurfaceId"></param>
        /// <param name="controlPointIDs"></param>
        /// <param name="mapKey"></param>
        /// <returns></returns>
        public bool BuildPolygon(Mesh collisionMesh, string refSurfaceId, List<string> controlPointIDs, string mapKey)
        {
            // A new build always gets a fresh UniqueId, and the offset below reads SurfaceId,
            // which ApplyPolygonMesh has just set to refSurfaceId.
            if (!ApplyPolygonMesh(collisionMesh, refSurfaceId, controlPointIDs, mapKey, assignNewUniqueId: true))
                return false;

            // Raise thin polygon out of its parent's way
            transform.localPosition += DrawingManager.LoadedSurfaces[SurfaceId].transform.up * 0.001f;
            return true;
        }

        /// <summary>
        /// Unlike BuildPolygon it keeps the current UniqueId unless that is still 0, and adds no
        /// offset along the surface normal.
        /// </summary>
        public bool RebuildPolygonMesh(Mesh collisionMesh, string refSurfaceId, List<string> controlPointIDs, string mapKey)
        {
            return ApplyPolygonMesh(collisionMesh, refSurfaceId, controlPointIDs, mapKey, assignNewUniqueId: false);
        }

        /// <summary>
        /// Returns false without changing anything for a null mesh or one with fewer than 3
        /// vertices; otherwise the same mesh object ends up shared by the render filter, the
        /// interactable filter and the collider.
        /// </summary>
        private bool ApplyPolygonMesh(Mesh collisionMesh, string refSurfaceId, List<string> controlPointIDs, string mapKey, bool assignNewUniqueId)
        {
            if (collisionMesh == null)
                return false;

            if (collisionMesh.vertexCount < 3)
            {
                return false;
            }

            // Unregisters from the surface stored before, so a move to another surface drops the
            // old registration.
            if (!string.IsNullOrEmpty(SurfaceId) && DrawingManager.LoadedSurfaces.TryGetValue(SurfaceId, out var previousSurface))
            {
                previousSurface.UnregisterGeneratedPolygonShape(this);
            }

            // Both old meshes are captured before reassignment so they can be released afterwards.
            var oldRenderMesh = AttachedMeshFilter.sharedMesh;
            var oldInteractableMesh = _interactableMeshFilter.sharedMesh;

            AttachedMeshFilter.sharedMesh = collisionMesh;
            // This destroys the interactable filter's previous mesh when it differs from the new
            // one.
            ResetAndUpdateLocalMesh(_interactableMeshFilter, _meshCollider, collisionMesh);

            // The old render mesh is destroyed only if it is not the interactable mesh already
            // released above and not the mesh now in use, so no mesh is destroyed twice or while
            // still shown.
            if (oldRenderMesh != null && oldRenderMesh != oldInteractableMesh && oldRenderMesh != collisionMesh)
            {
                Destroy(oldRenderMesh);
            }

            AttachedMeshRenderer.material = SketchDrawingResourceManager.PolyDefaultShapeMaterial;
            BelongToMapKey = mapKey;
            SurfaceId = refSurfaceId;
            controlPoints = controlPointIDs;
            meshBounds = collisionMesh.bounds;

            // A rebuild keeps the existing id; 0 is treated as never assigned.
            if (assignNewUniqueId || UniqueId == 0)
            {
                UniqueId = GraphHashHelper.GetSolidId();
            }

            // Expects refSurfaceId to be present in LoadedSurfaces.
            DrawingManager.LoadedSurfaces[refSurfaceId].RegisterGeneratedPolygonShape(this);
            // Replaces the meshBounds set above with the bounds read by the base class and moves
            // the pivot to their center.
            UpdateMeshBoundsToPivot();
            // The collider state is derived from the current sketch state right away instead of
            // waiting for the next state change event.
            SyncInteractableMode(DrawingManager.CurrentSketchState);
            return true;
        }

        /// <summary>
        /// get all control points that exist as node points in the current constraint graph
        /// </summary>
        public List<SketchPlanePoint> GetDeletablePoints()
        {
            List<SketchPlanePoint> pointList = new List<SketchPlanePoint>();

            // The result keeps the order of controlPoints; ids not found among the current graph's
            // node points are skipped, so the list may be shorter or empty.
            for (int i = 0; i < controlPoints.Count; i++)
            {
                string pointKey = controlPoints.ElementAt(i);

                if (GraphNodeConstraintManager.Instance.CurrentConstraintGraph.NodePoints.TryGetValue(pointKey, out SketchPlanePoint currentPoint))
                {
                    pointList.Add(currentPoint);
                }
            }

            return pointList;
        }

        /// <summary>
        /// In ShowSolidShapesOnly the polygon is hidden in every stereo state. In the other modes
        /// it is hidden in a stereo state only when a solid shape was extruded from it. Whenever it
        /// is shown, the collider follows IsAllowedByInteracting.
        /// </summary>
        private void SyncDisplayMode() {
            var currentState = DrawingManager.SketchStateHandler.CurrentStateType;
            switch (DrawingManager.SceneObjectDisplayMode) {
                case SceneObjectDisplayMode.ShowAll:
                    break;
                case SceneObjectDisplayMode.ShowSolidShapesOnly:

                    if (SketchStateHandler.IsStereoState(currentState, true)) {
                        AttachedMeshRenderer.enabled  = false;
                        AttachedMeshCollider.enabled = false;
                    }
                    else {
                        AttachedMeshRenderer.enabled = true;
                        AttachedMeshCollider.enabled = IsAllowedByInteracting(currentState);
                    }
                    
                    return;
                default:
                    break;
            }
            
            // Reached only for ShowAll and for modes the switch does not list.
            var hasExtrudedBySolid = DrawingManager.SketchDesignDataHandler.HasBeenExtrudedBySolidShape(this, out _);
            if (SketchStateHandler.IsStereoState(currentState, true) & hasExtrudedBySolid) {
                AttachedMeshRenderer.enabled  = false;
                AttachedMeshCollider.enabled = false;
                return;
            }

            AttachedMeshRenderer.enabled = true;
            AttachedMeshCollider.enabled = IsAllowedByInteracting(currentState);
        }

        private void SyncInteractableMode(SketchStateType toState)
        {
            AttachedMeshCollider.enabled = IsAllowedByInteracting(toState);
        }

        /// <summary>
        /// Example: in Move2DPoint with controlPoints ["a","b"], the result is true if "a" is a key
        /// in NodePoints or in IntersectionGraph, even when "b" is in neither. Every other listed
        /// state returns true with no further check.
        /// </summary>
        private bool IsAllowedByInteracting(SketchStateType toState)
        {
            if (!_interactableStates.Contains(toState))
                return false;

            if (toState == SketchStateType.Move2DPoint)
            {
                if (controlPoints.Count <= 0)
                    return false;

                var graph = GraphNodeConstraintManager.Instance.CurrentConstraintGraph;
                if (graph == null)
                    return false;

                var nodePoints = graph.NodePoints;
                var firstControlPointId = controlPoints[0];
                if (nodePoints != null && nodePoints.ContainsKey(firstControlPointId))
                    return true;

                var intersectionPoints = graph.IntersectionGraph;
                if (intersectionPoints != null && intersectionPoints.ContainsKey(firstControlPointId))
                    return true;

                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Ignores null or degenerate meshes, leaving the filter and collider as they were.
        /// </summary>
        private static void ResetAndUpdateLocalMesh(MeshFilter targetMeshFilter, MeshCollider targetMeshCollider, Mesh newMeshToUpdate)
        {
            if (newMeshToUpdate == null)
                return;

            if (newMeshToUpdate.vertexCount < 3) {
                return;
            }
            
            if (targetMeshFilter.sharedMesh != null && targetMeshFilter.sharedMesh != newMeshToUpdate)
                Destroy(targetMeshFilter.sharedMesh);

            targetMeshFilter.sharedMesh = newMeshToUpdate;
            targetMeshCollider.sharedMesh = newMeshToUpdate;
        }

        /// <summary>
        /// Only solid shapes matter here, since a polygon's visibility depends on whether a solid
        /// was extruded from it.
        /// </summary>
        private void OnSolidShapeChangeListener(PolytopeShape shapeChanged)
        {
            if (shapeChanged is SolidShape)
            {
                SyncDisplayMode();
            }
        }

        /// <summary>
        /// The collider is first set from toState; SyncDisplayMode may then disable it or recompute
        /// it from the handler's current state.
        /// </summary>
        private void OnStateChangeListener(SketchStateType toState)
        {
            SyncInteractableMode(toState);
            SyncDisplayMode();
        }

        private void OnPolygonDisplayModeChangeListener(SceneObjectDisplayMode toMode)
        {
            SyncDisplayMode();
        }

        public override void CleanUp()
        {
            base.CleanUp();

            // Each guard skips the unregister when the manager, the surface table, the surface
            // entry or that surface's polygon collection is missing.
            if (DrawingManager.Instance && DrawingManager.LoadedSurfaces != null &&
                DrawingManager.LoadedSurfaces.ContainsKey(SurfaceId) &&
                DrawingManager.LoadedSurfaces[SurfaceId].GeneratedClosedPolygonShapes != null)
            {
                DrawingManager.LoadedSurfaces[SurfaceId].UnregisterGeneratedPolygonShape(this);
            }

            InitOrResetListeners(false);
        }

        public override void ToggleInActiveVisual(bool isActive)
        {
            // isActive false swaps in the inactive material; true restores the default one.
            AttachedMeshRenderer.material = isActive ? SketchDrawingResourceManager.PolyDefaultShapeMaterial : SketchDrawingResourceManager.PolyInactiveShapeMaterial;
        }

        public override void ToggleHighlight(bool isHighlighted)
        {
            // Passes true whenever ForceHighlightState is set, otherwise isHighlighted unchanged.
            base.ToggleHighlight(ForceHighlightState ? ForceHighlightState : isHighlighted);
        }
    }
}
