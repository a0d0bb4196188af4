/*
 * Draws one graph edge lying on a sketch surface as a cubic Bezier curve through a world-space
 * LineRenderer, and gives it a mesh collider for picking. BuildEdge or UpdateEdgeWithNodes builds
 * the curve and samples it into the line. Three collider meshes of different widths are then baked
 * from that line, and the one matching the current top-down zoom level is assigned. Sketch state
 * changes turn the collider on or off, and zoom changes swap the collider mesh and rescale the
 * drawn width. Hovering tints the line through a property block and shows a length dimension
 * between the line's endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa.Actions;
using Obvious.Soap;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Core.Cam;
using Sketch.Core.FSM;
using Sketch.Helper;
using Sketch.Tool;
using Sketch.UI.ContextWheel;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

namespace Sketch.Components
{
    public class SketchSceneEdge : MonoBehaviour
    {
        [Header("Internal Components")] public MeshFilter localCollisionMeshFilter;

        /// <summary>
        /// Holds a copy of the sampled line positions in world space, offset included, as they
        /// stood after the last refresh.
        /// </summary>
        [Header("Edge Info & Settings")] [SerializeField]
        private List<Vector3> _localEdgeVertices = new();

        /// <summary>
        /// Sketch states in which the edge takes clicks and hover highlighting; in any other state
        /// its collider is disabled.
        /// </summary>
        [SerializeField] private List<SketchStateType> _interactableStates = new();
        public string UniqueId { get; private set; }
        public bool MouseOver { get; private set; }
        public BezierCurve GeneratedBCurveEdge { get; private set; }
        public string StartNodeId { get; private set; }
        public string EndNodeId { get; private set; }

        /// <summary>
        /// Empty until BuildEdge has assigned a surface.
        /// </summary>
        public string TargetSurfaceId => TargetSurface != null ? TargetSurface.SurfaceId : string.Empty;

        public GraphEdgeInfoContainer EdgeInfo { get; private set; }
        public SketchOnSurface TargetSurface { get; private set; }
        public Vector3 EdgeVertOffset { get; private set; }
        /// <summary>
        /// Read straight from the line renderer, so these are world positions that already include
        /// EdgeVertOffset; EndPos needs at least one position.
        /// </summary>
        public Vector3 StartPos => splineLineRenderer.GetPosition(0);
        public Vector3 EndPos => splineLineRenderer.GetPosition(splineLineRenderer.positionCount - 1);
        public List<SketchStateType> InteractableStates => _interactableStates;
        public SketchEdgeInteractable localEdgeInteractable;
        public LineRenderer splineLineRenderer;
        /// <summary>
        /// Three collider meshes, baked at line widths 0.1, 0.2 and 0.3; the zoom level picks which
        /// one the collider uses.
        /// </summary>
        private readonly Mesh[] _meshColliderResolutions = new Mesh[3];
        /// <summary>
        /// A value of -1 means no mesh is applied, which forces the next SwitchMeshCollider call to
        /// assign one even if the zoom level is unchanged.
        /// </summary>
        private int _zoomColliderMeshIndex;


        private Color _defaultMaterialColor;
        private MaterialPropertyBlock _propBlock;
        private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");
        [SerializeField] private Color HoverColor = new Color(0.2f, 0.85f, 1f, 1f); // Highlight colour for preview


        #region Interactions

        private void Awake()
        {
            splineLineRenderer.useWorldSpace = true;

            // Keeps the material's own _Color so that hovering can be undone; white is used when
            // no shared material is set.
            _defaultMaterialColor = splineLineRenderer.sharedMaterial != null
                ? splineLineRenderer.sharedMaterial.GetColor(ColorPropertyId)
                : Color.white;

            _propBlock = new MaterialPropertyBlock();

            // Covers a serialized value that came through as all zeros, which would make the
            // highlight invisible.
            if (HoverColor == default)
            {
                HoverColor = new Color(0.2f, 0.85f, 1f, 1f);
            }

            // The meshes must exist before any rebuild, because BakeMesh writes into them and does
            // not create them.
            AllocateLineColliderMeshes();
        }

        private void Start()
        {
            InitOrResetListeners(true);
        }

        public void OnDestroy()
        {
            // Hides the dimensions overlay in case this edge was the one being hovered.
            if (VisualDimensionsManager.Instance)
            {
                VisualDimensionsManager.Instance.HideDimensions();
            }

            CleanUp();
            FreeColliderMeshes();
        }

        /// <summary>
        /// Init or reset listeners upon scene load once. handlets as well as interactivity listener.
        /// </summary>
        private void InitOrResetListeners(bool to)
        {
            // Unsubscribing first keeps repeated calls from adding the handlers twice, and it also
            // makes a false argument a plain unsubscribe.
            SketchDrawingState.OnStateChanged -= OnStateChangeListener;
            SketchCameraManager.OnZoomChanged -= SwitchMeshCollider;

            if (to)
            {
                SketchDrawingState.OnStateChanged += OnStateChangeListener;
                SketchCameraManager.OnZoomChanged += SwitchMeshCollider;

                // Applies the current state at once, so the collider is correct without waiting
                // for the next state change.
                OnStateChangeListener(DrawingManager.CurrentSketchState); //first init
            }
        }

        private void ResetAndUpdateLocalMesh(MeshFilter targetMeshFilter, MeshCollider targetMeshCollider,
            Mesh newMeshToUpdate)
        {
            // Ensure the target and the new mesh data exist before proceeding
            if (newMeshToUpdate == null)
            {
                return;
            }

            // Rejects empty or degenerate bakes: fewer than three vertices or indices, or bounds
            // with almost no size, as a collapsed line produces.
            var meshDataValid =
                newMeshToUpdate.vertexCount >= 3 &&
                newMeshToUpdate.subMeshCount > 0 &&
                newMeshToUpdate.GetIndexCount(0) >= 3 &&
                newMeshToUpdate.bounds.size.sqrMagnitude > 0.0001f;


            if (!meshDataValid)
            {
                // Only the collider is cleared here, and the filter keeps its previous mesh.
                if (targetMeshCollider.sharedMesh != null)
                {
                    targetMeshCollider.sharedMesh = null;
                }

                return;
            }

            // Assign new data to the existing components
            targetMeshFilter.sharedMesh = newMeshToUpdate;
            targetMeshCollider.sharedMesh = newMeshToUpdate;
        }

        private void SyncInteractableMode(SketchStateType toState)
        {
            if (_interactableStates.Contains(toState))
            {
                // The collider is rebaked before it is enabled so its shape matches the current
                // line.
                RebuildCollisionMesh();
                localEdgeInteractable.attachedMeshCollider.enabled = true;
                return;
            }

            localEdgeInteractable.attachedMeshCollider.enabled = false;
        }


        private void RebuildCollisionMesh()
        {
            // Two points closer than 0.01 apart give a zero-size bake, so the collider is emptied
            // instead of rebaked.
            if (splineLineRenderer.positionCount < 2 || (StartPos - EndPos).sqrMagnitude < 0.0001f)
            {
                if (localEdgeInteractable)
                {
                    if (localEdgeInteractable.attachedMeshCollider is MeshCollider mc &&
                        mc.sharedMesh)
                    {
                        mc.sharedMesh = null;
                    }
                }

                _zoomColliderMeshIndex = -1;
                // The baked meshes are emptied as well, so a zoom switch while collapsed leaves the
                // collider without a hit area.
                foreach (var mesh in _meshColliderResolutions)
                {
                    if (mesh != null)
                    {
                        mesh.Clear();
                    }
                }

                return;
            }

            // Each pass sets a wider line before baking. Scale runs 1, 2, 3, so the Smallest,
            // Medium and Largest meshes get widths 0.1, 0.2 and 0.3 in that order.
            var scale = 1f;
            foreach (var mesh in _meshColliderResolutions)
            {
                splineLineRenderer.startWidth = 0.1f * scale;
                splineLineRenderer.endWidth = 0.1f * scale;
                // Baking uses the sketch camera, so the baked geometry follows that camera's view
                // of the line.
                splineLineRenderer.BakeMesh(mesh, SketchCameraManager.Instance.SketchCamera);
                scale++;
            }

            // The bake loop leaves the line at width 0.3, and this call puts back the zoom-based
            // display width.
            UpdateDisplayWidth();
            _zoomColliderMeshIndex = -1; //resets index and switches to a new zoom level
            SwitchMeshCollider();
        }


        // Pre-allocates the mesh containers used for collider readers
        private void AllocateLineColliderMeshes()
        {
            // These names only label the meshes; their order matches the widths baked in
            // RebuildCollisionMesh.
            string[] allocationLabels = { "Smallest", "Medium", "Largest" };
            for (var i = 0; i < _meshColliderResolutions.Length; i++)
            {
                var mesh = new Mesh()
                {
                    name = allocationLabels[i]
                };
                _meshColliderResolutions[i] = mesh;
            }
        }

        // Cleans up the pre allocated colliders on destroy
        private void FreeColliderMeshes()
        {
            for (var i = 0; i < _meshColliderResolutions.Length; i++)
            {
                var mesh = _meshColliderResolutions[i];
                if (mesh != null)
                {
                    // The meshes are created in code, so they are destroyed here explicitly.
                    Destroy(mesh);
                }

                _meshColliderResolutions[i] = null;
            }
        }


        private void SwitchMeshCollider()
        {
            // Runs on every zoom change, so the drawn width follows the zoom even when the
            // collider mesh stays the same.
            UpdateDisplayWidth();
            var cameraState = SketchCameraManager.Instance.CamController.CurrentCamState;
            // Outside the top-down camera state the collider keeps whatever mesh it already had.
            if (cameraState is SketchTopDownCameraState topndCamState)
            {
                // The zoom level is clamped to 0..2 so that it always indexes one of the three
                // baked meshes.
                var desiredCollider =
                    Mathf.Clamp(topndCamState.GetZoomLevelForDynamicMeshColliders(3), 0,
                        _meshColliderResolutions.Length - 1);
                if (desiredCollider != _zoomColliderMeshIndex)
                {
                    _zoomColliderMeshIndex = desiredCollider;
                    var colliderToUpdate = localEdgeInteractable.attachedMeshCollider as MeshCollider;
                    ResetAndUpdateLocalMesh(localCollisionMeshFilter, colliderToUpdate,
                        _meshColliderResolutions[_zoomColliderMeshIndex]);
                }
            }
        }

        private void UpdateDisplayWidth()
        {
            // Outside the top-down camera state the line keeps this base width of 0.04.
            float defaultBrushSize = 0.04f;
            if (SketchCameraManager.Instance.CamController.CurrentCamState is SketchTopDownCameraState
                    topndCamState)
            {
                // The floor of 0.0001 prevents a division by zero when the profile's target is
                // zero.
                float dcTargetIn = Mathf.Max(0.0001f, topndCamState.SettingProfile.DCZoomTargetIn);
                float currentOrtho = Mathf.Clamp(topndCamState.SettingProfile.targetCamera.orthographicSize,
                    topndCamState.SettingProfile.minZoom, topndCamState.SettingProfile.maxZoom);

                // Keep on-screen brush size consistent across zoom levels
                defaultBrushSize *= currentOrtho / dcTargetIn;
            }

            splineLineRenderer.startWidth = defaultBrushSize;
            splineLineRenderer.endWidth = defaultBrushSize;
        }

        private Vector3 EvaluateWorldPositionFromCurve(BezierCurve curveData, float time)
        {
            float3 resultNodeRelativePos = CurveUtility.EvaluatePosition(curveData, time);
            // Curve points are in the target surface's local space, so this needs TargetSurface to
            // be set.
            return TargetSurface.transform.TransformPoint(resultNodeRelativePos);
        }

        /// <summary>
        /// Recalculates evaluated vertex positions into the line renderer and updates the shared local vertices,
        /// its mesh collider, and its line renderer based on the spline curve provided 
        /// </summary>
        private void RefreshEdgeMeshAndLinefyInfo()
        {
            // A resolution below 1 is raised to 1, so the sampling below never divides by zero.
            int splineResolution = Mathf.Max(1, DrawingManager.SplineResolution);

            ApplyDefaultEdgeColour();
            Vector3 P0 = EvaluateWorldPositionFromCurve(GeneratedBCurveEdge, 0f) +
                         EdgeVertOffset;
            Vector3 P1 = EvaluateWorldPositionFromCurve(GeneratedBCurveEdge, 1f) +
                         EdgeVertOffset;

            // Zero tangents make P1 equal P0 and P2 equal P3, which gives a straight segment. For
            // example, at resolution 20, a straight edge 0.1 long gives 0.005 per step, which is
            // at most 0.01, so only its two endpoints are drawn.
            if (math.any(GeneratedBCurveEdge.P0 != GeneratedBCurveEdge.P1) ||
                math.any(GeneratedBCurveEdge.P2 != GeneratedBCurveEdge.P3) ||
                Vector3.Distance(P0, P1) / splineResolution > 0.01f)
            {
                // Sampling t from 0 to 1 inclusive needs resolution + 1 points; resolution 20
                // gives t = 0, 0.05, …, 1.
                splineLineRenderer.positionCount = splineResolution + 1;
                for (int i = 0; i <= splineResolution; i++)
                {
                    float t = (float)i / splineResolution;
                    Vector3 result = EvaluateWorldPositionFromCurve(GeneratedBCurveEdge, t) +
                                     EdgeVertOffset;

                    splineLineRenderer.SetPosition(i, result);
                }
            }
            else
            {
                splineLineRenderer.positionCount = 2;
                Vector3 result = EvaluateWorldPositionFromCurve(GeneratedBCurveEdge, 0) +
                                 EdgeVertOffset;
                splineLineRenderer.SetPosition(0, result);
                result = EvaluateWorldPositionFromCurve(GeneratedBCurveEdge, 1) + EdgeVertOffset;
                splineLineRenderer.SetPosition(1, result);
            }


            // The rebuild reads StartPos and EndPos, so it has to come after the positions are
            // written.
            RebuildCollisionMesh();
            var positions = new Vector3[splineLineRenderer.positionCount];
            splineLineRenderer.GetPositions(positions);
            _localEdgeVertices = positions.ToList();
        }

        private void ApplyDefaultEdgeColour()
        {
            var colour = SketchDrawingResourceManager.DefaultSolidColour;
            splineLineRenderer.startColor = colour;
            splineLineRenderer.endColor = colour;
        }

        /// <summary>
        /// Start and end tangents go on the inner side of each knot, which makes them control the
        /// curve's two middle control points.
        /// </summary>
        private BezierCurve CalculateBezierCurveData(Vector3 startNodeGraphPosition,
            Vector3 endNodeGraphPosition,
            Vector3 startTangentXZ, Vector3 endTangentXZ)
        {
            //Start and ends tangents are in the node local space. We want to use a meshed XZ-plane 0 node relative space so that 
            BezierKnot startNode = new BezierKnot(startNodeGraphPosition, Vector3.zero, startTangentXZ);
            BezierKnot endNode = new BezierKnot(endNodeGraphPosition, endTangentXZ, Vector3.zero);
            return new BezierCurve(startNode, endNode);
        }

        public List<Vector3> GetSortedEdgeVerts(Vector3 refStartPos, int maxNumberOfVerts)
        {
            if (splineLineRenderer == null)
            {
                return null;
            }

            if (splineLineRenderer.positionCount == 0)
            {
                return null;
            }

            Vector3[] evaluatedPoints = new Vector3[splineLineRenderer.positionCount];
            splineLineRenderer.GetPositions(evaluatedPoints);

            // The line's positions include the offset, so the reference point is shifted the same
            // way before distances are compared.
            refStartPos += EdgeVertOffset;
            float distToHead = (evaluatedPoints[0] - refStartPos).sqrMagnitude;
            float distToTail = (evaluatedPoints[evaluatedPoints.Length - 1] - refStartPos).sqrMagnitude;

            // Reverses the points when the tail is nearer, so the result always begins at the end
            // closest to the reference point.
            if (distToTail < distToHead)
            {
                evaluatedPoints = evaluatedPoints.Reverse().ToArray();
            }
            else if (distToHead > 0.0001f && distToTail > 0.0001f)
            {
                Debug.LogWarning("GetSortedEdgeVerts: reference start is not close to either edge endpoint.");
            }

            return BezierCurveHelper.ClampPoints(evaluatedPoints, maxNumberOfVerts);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Must run before UpdateEdgeWithNodes or AddNodeToEdge, because it sets the surface, edge
        /// info and node ids that those methods rely on.
        /// </summary>
        public void BuildEdge(SketchOnSurface targetSurface, GraphEdgeInfoContainer edgeInfo,
            GraphSketchNode startNode,
            GraphSketchNode endNode
        )
        {
            // The start and end ids are taken from the helper's result rather than directly from
            // the two nodes.
            var (uid, sGuid, eGuid) = GraphHashHelper.GenerateGraphEdgeId(startNode.UniqueID, endNode.UniqueID);

            UniqueId = uid; //mouse over visual feedback node may have same uid as the actual edge!
            TargetSurface = targetSurface;

            StartNodeId = sGuid;
            EndNodeId = eGuid;
            EdgeInfo = edgeInfo;

            // The offset is added to every sampled point, including the ones used for collider
            // baking and vertex sorting.
            EdgeVertOffset = TargetSurface.transform.up *
                             0.01f; //visually elevate any edges not to actually z-fight with the surface mesh it lies on

            GeneratedBCurveEdge = CalculateBezierCurveData(startNode.ToVec3_XZ, endNode.ToVec3_XZ,
                edgeInfo.StartTangent.ToVec3(), edgeInfo.EndTangent.ToVec3());
            RefreshEdgeMeshAndLinefyInfo();
        }


        /// <summary>
        /// Keeps the tangents stored in EdgeInfo and only moves the endpoints to the nodes behind
        /// the two control points.
        /// </summary>
        public void UpdateEdgeWithNodes(CPoint startCPoint, CPoint endCPoint)
        {
            GeneratedBCurveEdge = CalculateBezierCurveData(startCPoint.RefNodeData.ToVec3_XZ,
                endCPoint.RefNodeData.ToVec3_XZ,
                EdgeInfo.StartTangent.ToVec3(), EdgeInfo.EndTangent.ToVec3());
            RefreshEdgeMeshAndLinefyInfo();
        }

        public void AddNodeToEdge()
        {
            //no 3d adjustment of nodes for now
            if (DrawingManager.SketchStateHandler.CurrentState is not SketchDrawingState_2DBaseState)
            {
                return;
            }

            // Splits this edge at the last surface click point. The action runs immediately, is
            // pushed onto history, and its changes are broadcast before the surface mesh is
            // rebuilt.
            var splitAction = new SketchAction_AddNodeBetweenNodes(TargetSurface, StartNodeId, EndNodeId,
                SketchOnSurface.LastClickHitPoint);
            splitAction.InstantExecute();
            splitAction.ApplyToHistory();
            splitAction.NotifyChanges();
            SketchOnSurface.RebuildPolyMeshOnCurrentSurface();

            var castState = DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_2DBaseState;

            // Checks whether adding the new node changes an extruded shape; if nothing changes, no
            // prompt is shown.
            bool wasChangeMade = castState.ValidateExtrudedSplitMapChanges(new List<string>
            {
                splitAction.ResultGraphNodePair.nodeValue.UniqueID
            });
            if (!wasChangeMade)
            {
                return;
            }

            if (!SketchDrawingState_2DBaseState.IsUserAllowingChange)
            {
                // If the user has not yet allowed such changes, a warning is shown. Accepting
                // allows further changes, while declining undoes the split and clears the modified
                // flag.
                castState.ShowExtrudedShapeModifiedWarningPopup(
                    () => { SketchDrawingState_2DBaseState.SetUserAllowChange(true); },
                    () =>
                    {
                        SketchRecordsManager.Instance.TryUndoAction(true);
                        SketchDrawingState_2DBaseState.SetExtrudedShapeModifiedFlag(false);
                    });
            }
        }

        public void ToggleHovering(bool to)
        {
            MouseOver = to;

            // Highlighting only happens when the edge is hovered, the current state is
            // interactable, and no control point is being dragged.
            bool hoverShowerState = to && InteractableStates.Contains(DrawingManager.CurrentSketchState) &&
                                    !Transform2DShape.IsDraggingCPoint;
            if (hoverShowerState)
            {
                ApplyLineColor(HoverColor);
                // The dimension shows the straight-line distance between the endpoints, not the
                // length along the curve.
                var dist = Vector3.Distance(StartPos, EndPos);

                VisualDimensionsManager.Instance.ShowDimensions();
                VisualDimensionsManager.Instance.UpdateDimensions(StartPos, EndPos, dist,
                    TargetSurface.SurfaceData.SurfaceRootTransform,
                    0.5f, 1f, OnUpdateDimensions, true);
            }
            else
            {
                // Leaving hover restores the colour read in Awake and hides the dimensions
                // overlay.
                ApplyLineColor(_defaultMaterialColor);
                VisualDimensionsManager.Instance.HideDimensions();
            }
        }

        private void ApplyLineColor(Color color)
        {
            if (splineLineRenderer == null || _propBlock == null)
            {
                return;
            }

            // Going through a property block changes this renderer's colour without modifying the
            // shared material.
            splineLineRenderer.GetPropertyBlock(_propBlock);
            _propBlock.SetColor(ColorPropertyId, color);
            splineLineRenderer.SetPropertyBlock(_propBlock);
        }

        public void CleanUp()
        {
            // Only unsubscribes; it does not touch the meshes or the line.
            InitOrResetListeners(false);
        }


        #endregion


        #region Subs and Callbacks

        void OnStateChangeListener(SketchStateType toState)
        {
            // The state passed in decides whether the collider is rebuilt and enabled or switched
            // off.
            SyncInteractableMode(toState);
        }

        void OnUpdateDimensions(float value)
        {
        }

        #endregion
    }
}
