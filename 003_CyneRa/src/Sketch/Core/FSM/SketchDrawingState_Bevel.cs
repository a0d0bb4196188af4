/*
 * Runs a bevel tool as one state of the sketch drawing state machine. The user picks a solid
 * shape, toggles edges of its mesh, then confirms with parameters to get a new bevelled shape.
 * Update sends input to a handler chosen by the current phase. Selection events and scene clicks
 * move the state from shape selection to edge selection, and OnPlayerConfirm moves it to
 * processing. Selected edges are kept in a set and a renderer dictionary that change together, and
 * static events report the phase and the edge count. Processing runs BevelProcessor
 * asynchronously, then builds and registers the new shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DataModel;
using Custom.ContextWheel;
using Custom.Tool;
using CyneRa.Actions;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.UI;
using CyneRa.Utilities;
using GardaZo.API;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using GardaZo.Picking;
using Newtonsoft.Json;
using Obvious.Soap;
using SmartLocalization;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Core.FSM
{
    /// <summary>
    /// While the state is active, _currentPhase decides which input handler Update runs; the
    /// Processing phase has no handler, so input is ignored while a bevel runs.
    /// </summary>
    public class SketchDrawingState_Bevel : SketchDrawingState_3DBaseState
    {
        /// <summary>
        /// Null during shape selection; set only by UpdateShapeSelection and cleared by
        /// ResetToShapeSelection and Exit.
        /// </summary>
        private Components.SolidShape _selectedShape;
        public Components.SolidShape SelectedShape => _selectedShape;

        /// <summary>
        /// Raised by SetPhase on every call, including repeated returns to SelectingShape, so
        /// listeners may see the same phase twice.
        /// </summary>
        public static Action<BevelStatePhase> OnBevelStatePhaseChanged;
        /// <summary>
        /// Rebuilt for each newly selected shape from its shared mesh and passed to EdgePicker on
        /// every hover pick.
        /// </summary>
        private CoplanarEdgeFilter _coplanarFilter;
        private BevelStatePhase _currentPhase;
        /// <summary>
        /// Token source of the current bevel run; replaced at the start of each run and nulled by
        /// Exit.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Holds the same keys as _selectedEdgeRenderers; this set is the one minted into stable
        /// edge handles when the bevel runs.
        /// </summary>
        private readonly HashSet<EdgePair>
            _selectedEdgePairs = new HashSet<EdgePair>();

        /// <summary>
        /// Owns one line renderer per selected edge, so that deselecting or clearing can destroy
        /// its GameObject.
        /// </summary>
        private readonly Dictionary<EdgePair, LineRenderer>
            _selectedEdgeRenderers = new Dictionary<EdgePair, LineRenderer>();

        public override string TutorialKey => "3DTool_Bevel";

        private Color _edgeSelectionColor = Color.blue;
        private Color _edgeHoverColor = new Color(0.25882354f, 0.45490196f, 0.9647059f);

        /// <summary>
        /// Parent of every edge line, hover and selected alike, so destroying it removes them all;
        /// a new root is made on each Enter.
        /// </summary>
        private GameObject _edgeHighlightRoot;
        /// <summary>
        /// One hover line that is reused and moved each frame instead of being recreated.
        /// </summary>
        private LineRenderer _hoverEdgeRenderer;

        public SketchDrawingState_Bevel(SketchStateType nextState) : base(nextState)
        {
            StateType = SketchStateType.Bevel;
        }

        public override void Enter()
        {
            // The highlight root must exist before CreateEdgeRenderer runs, because every line is
            // parented to it.
            base.Enter();

            PolytopeShape.Deselect();

            // Context-wheel interaction stays off for the whole state and is turned back on in
            // Exit.
            GenericContextWheelInteractable.AllowInteractable = false;

            _edgeHighlightRoot = new GameObject("BevelEdgeHighlights");
            _hoverEdgeRenderer = CreateEdgeRenderer(Vector3.zero, Vector3.up, _edgeHoverColor, true);
            _hoverEdgeRenderer.gameObject.SetActive(false);

            // Removing the handler before adding it keeps it from being subscribed twice if Enter
            // runs again without Exit.
            VisualEntity.OnSelectionChanged -= OnHandleSolidShapeSelectionChange;
            VisualEntity.OnSelectionChanged += OnHandleSolidShapeSelectionChange;

            SetPhase(BevelStatePhase.SelectingShape);

            PlayFirstTimeTutorialVideo();
        }

        public override void Update()
        {
            base.Update();

            // Escape returns to shape selection from any phase, unless a popup is showing.
            if (!(PopupGenerator.IsPopupDisplaying) && Input.GetKeyDown(KeyCode.Escape))
            {
                ResetToShapeSelection();
            }

            switch (_currentPhase)
            {
                case BevelStatePhase.SelectingShape:
                    HandleSceneClick();
                    break;
                case BevelStatePhase.SelectingEdges:
                    UpdateEdgeHoverAndSelection();
                    break;
            }
        }

        public override void Exit()
        {
            // Cancelling lands the running bevel in its cancellation branch; nulling _cts
            // afterwards stops that branch from resetting a state that has already been left.
            _cts?.Cancel();
            _cts = null;
            VisualEntity.OnSelectionChanged -= OnHandleSolidShapeSelectionChange;
            // Puts back the shape visuals, the line objects and the interaction flags that this
            // state changed, before the base Exit runs.
            ResetAllShapeVisuals();
            CleanUpHighlights();
            ClearEdgeSelection();
            _selectedShape = null;
            SketchSolidInteractable.AllowHovering = true;
            GenericContextWheelInteractable.AllowInteractable = true;
            base.Exit();
        }

        public override void ResetStateVariables()
        {
            // _cts is cancelled but kept here, so a running bevel still counts as current and its
            // cancellation branch also resets to shape selection.
            _cts?.Cancel();
            ResetToShapeSelection();
            base.ResetStateVariables();
        }

        /// <summary>
        /// Only SelectingShape does extra work, re-applying the grey-out to every shape; listeners
        /// are notified after that work.
        /// </summary>
        private void SetPhase(BevelStatePhase phase)
        {
            _currentPhase = phase;

            switch (_currentPhase)
            {
                case BevelStatePhase.SelectingShape:
                    GreyOutAllUnExtrudableShapes();
                    break;
                case BevelStatePhase.SelectingEdges:
                    break;
                case BevelStatePhase.Processing:
                    break;
            }

            OnBevelStatePhaseChanged?.Invoke(phase);
        }

        private void CleanUpHighlights()
        {
            // The line objects are children of this root, so they go with it; Unity delays the
            // destruction until the end of the frame.
            if (_edgeHighlightRoot != null) UnityEngine.Object.Destroy(_edgeHighlightRoot);
        }

        /// <summary>
        /// Order: clear the shape visuals, then the edges (which reports a count of 0), then drop
        /// the shape, then re-enter SelectingShape, which greys the shapes again.
        /// </summary>
        private void ResetToShapeSelection()
        {
            ResetAllShapeVisuals();
            ClearEdgeSelection();
            _selectedShape = null;
            SetPhase(BevelStatePhase.SelectingShape);
        }

        /// <summary>
        /// Public route for outside callers to the same reset.
        /// </summary>
        public void ResetShapeSelection()
        {
            ResetToShapeSelection();
        }

        /// <summary>
        /// Applies SetVisuals(false, false, true) to every SolidShape on the canvas, with no test
        /// per shape; null entries and objects without a SolidShape are skipped.
        /// </summary>
        void GreyOutAllUnExtrudableShapes()
        {
            Components.SketchShapeCanvas canvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
            var keys = new List<int>(canvas.ShapesDict.Keys);

            foreach (var kvp in canvas.ShapesDict)
            {
                if (kvp.Value == null) continue;
                Components.SolidShape solidShape = kvp.Value.GetComponent<Components.SolidShape>();
                if (solidShape == null) continue;
                solidShape.SetVisuals(false, false, true);
            }
        }

        /// <summary>
        /// Clears all three visual flags on every SolidShape and hides the hover line, without
        /// touching the selected-edge lines.
        /// </summary>
        void ResetAllShapeVisuals()
        {
            Components.SketchShapeCanvas canvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
            var keys = new List<int>(canvas.ShapesDict.Keys);
            foreach (var kvp in canvas.ShapesDict)
            {
                if (kvp.Value == null) continue;
                Components.SolidShape solidShape = kvp.Value.GetComponent<Components.SolidShape>();
                if (solidShape == null) continue;
                solidShape.SetVisuals(false, false, false);
            }

            if (_hoverEdgeRenderer != null)
                _hoverEdgeRenderer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs only for a selection, not a deselection, and only during shape selection. It reads
        /// DrawingManager.SelectedShape instead of the event argument and ignores the shape already
        /// chosen.
        /// </summary>
        void OnHandleSolidShapeSelectionChange(VisualEntity targetEntity, bool isSelected)
        {
            if (_currentPhase != BevelStatePhase.SelectingShape) return;
            if ( !isSelected) return;
            Components.SolidShape candidateTargetSolid =
                DrawingManager.SelectedShape as Components.SolidShape;
            if (candidateTargetSolid == null) return;
            if (candidateTargetSolid != null && candidateTargetSolid == _selectedShape) return;
            UpdateShapeSelection(candidateTargetSolid);
        }

        void HandleSceneClick()
        {
            if (_currentPhase != BevelStatePhase.SelectingShape) return;
            // When TryExitOnEmptySpaceClick returns true, the frame's click is handled there and
            // shape picking stops.
            if (TryExitOnEmptySpaceClick()) return;
            if (UICanvasHelper.IsPointerOnUI("UI")) return;

            // A shape is picked on mouse-button release, whereas edges are toggled on press.
            if (!Input.GetMouseButtonUp(0)) return;

            // The ray is tested only against the 3DScene layer, and a hit counts only if it has
            // the SplineSolid tag and a SketchSolidInteractable.
            Ray ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            int mask = LayerMask.GetMask("3DScene");
            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, mask))
            {
                if (!hit.collider.CompareTag("SplineSolid")) return;
                SketchSolidInteractable candidateTargetPolytope =
                    hit.collider.GetComponent<SketchSolidInteractable>();
                if (candidateTargetPolytope == null) return;
                if (candidateTargetPolytope.parentSolidShape != null &&
                    (candidateTargetPolytope.parentSolidShape == _selectedShape))
                {
                    return;
                }

                UpdateShapeSelection(candidateTargetPolytope.parentSolidShape);
            }
        }

        /// <summary>
        /// Highlights the chosen shape with the first visual flag, builds its coplanar filter, and
        /// clears any edges picked on an earlier shape before edge selection begins.
        /// </summary>
        void UpdateShapeSelection(Components.SolidShape candidateTargetSolid)
        {
            _selectedShape = candidateTargetSolid;
            _selectedShape.SetVisuals(true, false, false);
            _coplanarFilter = new CoplanarEdgeFilter(_selectedShape.AttachedMeshFilter.sharedMesh, 1f);
            ClearEdgeSelection();
            SetPhase(BevelStatePhase.SelectingEdges);
        }


        /// <summary>
        /// Runs every frame during edge selection. The hover line follows the edge that EdgePicker
        /// returns for the cursor, with 10 passed as the pick distance, and a click on that edge
        /// toggles it.
        /// </summary>
        void UpdateEdgeHoverAndSelection()
        {
            if (_selectedShape == null) return;

            EdgePickResult? hit = EdgePicker.PickEdge(
                _selectedShape.AttachedMeshFilter,
                SketchCameraManager.Instance.StereoCamera,
                Input.mousePosition,
                10f,
                _coplanarFilter
            );

            if (hit.HasValue)
            {
                var (worldA, worldB) = GetWorldEdgeEndpoints(hit.Value.Edge);
                SetLineRendererPoints(_hoverEdgeRenderer, worldA, worldB);
                _hoverEdgeRenderer.gameObject.SetActive(true);

                if (Input.GetMouseButtonDown(0))
                {
                    ToggleEdgeSelection(hit.Value.Edge);
                }
            }
            else
            {
                _hoverEdgeRenderer.gameObject.SetActive(false);
            }
        }

        void ToggleEdgeSelection(EdgePair edge)
        {
            // The dictionary is the membership test. For example, clicking one edge twice first
            // adds a renderer and a set entry (count 1), then destroys and removes both (count 0).
            if (_selectedEdgeRenderers.TryGetValue(edge, out LineRenderer existing))
            {
                UnityEngine.Object.Destroy(existing.gameObject);
                _selectedEdgeRenderers.Remove(edge);
                _selectedEdgePairs.Remove(edge);
            }
            else
            {
                var (worldA, worldB) = GetWorldEdgeEndpoints(edge);
                LineRenderer lr = CreateEdgeRenderer(worldA, worldB, _edgeSelectionColor);
                _selectedEdgeRenderers[edge] = lr;
                _selectedEdgePairs.Add(edge);
            }

            OnSelectedEdgeCountChanged?.Invoke(_selectedEdgePairs.Count);
        }

        void ClearEdgeSelection()
        {
            // Destroys the line objects, empties both collections and always reports 0, even if
            // nothing was selected.
            foreach (LineRenderer lr in _selectedEdgeRenderers.Values)
            {
                if (lr != null) UnityEngine.Object.Destroy(lr.gameObject);
            }

            _selectedEdgeRenderers.Clear();
            _selectedEdgePairs.Clear();
            OnSelectedEdgeCountChanged?.Invoke(0);
        }

        /// <summary>
        /// Receives the selected-edge count after every toggle and clear.
        /// </summary>
        public static Action<int> OnSelectedEdgeCountChanged;

        public void OnPlayerConfirm(BevelParams parameters)
        {
            // A confirm that fails any guard is dropped silently, and the state stays in its
            // current phase.
            if (_currentPhase != BevelStatePhase.SelectingEdges) return;
            if (_selectedEdgePairs.Count == 0)
                return;
            if (_selectedShape == null) return;
            if (_selectedShape.AttachedMeshFilter == null) return;
            // The processing step reads sharedMesh directly, so a missing filter or mesh must stop
            // the call here.
            if (_selectedShape.AttachedMeshFilter.sharedMesh == null) return;
            // Switching to Processing before the run starts stops Update from handling edge input
            // while the bevel is computed.
            SetPhase(BevelStatePhase.Processing);
            ProcessBevelAsync(parameters);
        }

        async void ProcessBevelAsync(BevelParams parameters)
        {
            // A fresh token source is made per run; Exit and ResetStateVariables cancel whichever
            // run is current, which lands in the cancellation branch; that returns to shape
            // selection only while the run is still the current one, not after Exit.
            CancellationTokenSource cts = _cts = new CancellationTokenSource();
            // The loading popup is hidden again on the cancellation path and after a normal
            // finish.
            PopupGenerator.ShowViewPopup("LoadingIconPopup");
            // The bevel runs on a preprocessed mesh made by PreprocessMeshForBevel from the
            // shape's shared mesh; the finally block destroys that temporary mesh on every path.
            Mesh tempPreprocessedMesh =
                SketchCanvasBevelHelper.PreprocessMeshForBevel(_selectedShape.AttachedMeshFilter.sharedMesh, 0.0001f);

            // The same handles go to the processor and, on success, are stored on the new shape
            // through OnHandleBevelComplete.
            StableEdgeHandle[] handles = StableEdgeHandleFactory.MintMany(tempPreprocessedMesh, _selectedEdgePairs);

            BevelResult result = null;
            try
            {
                if (tempPreprocessedMesh != null)
                    _ = tempPreprocessedMesh.vertices;

                // During the await, Exit or ResetStateVariables may cancel the run; only
                // OperationCanceledException is caught here.
                result = await BevelProcessor.ProcessAsync(
                    tempPreprocessedMesh,
                    handles,
                    parameters,
                    default(StableEdgeResolveOptions),
                    _cts.Token);
            }
            catch (OperationCanceledException)
            {
                PopupGenerator.HidePopup("LoadingIconPopup", false);
                if (_cts == cts) ResetToShapeSelection();
                return;
            }
            finally
            {
                if (tempPreprocessedMesh != null)
                    UnityEngine.Object.Destroy(tempPreprocessedMesh);
            }

            PopupGenerator.HidePopup("LoadingIconPopup", false);

            // The new shape is built before ResetToShapeSelection, because that reset clears
            // _selectedShape, which OnHandleBevelComplete needs as its source.
            if (result != null && result.Success)
            {
                Components.SolidShape newShape = OnHandleBevelComplete(_selectedShape, parameters.Amount, parameters.Segments,
                    handles, result);
                ResetToShapeSelection();
                CompleteToolToMoveState(newShape != null ? new List<SolidShape> { newShape } : null, true);
            }
            else
            {
                // On failure, or when there is no result, the state stays in Processing until the
                // user confirms the error popup, which resets to shape selection.
                ShowBevelErrorPopup(result?.ErrorMessage, ResetToShapeSelection);
            }
        }

        /// <summary>
        /// Returns null when the source is missing or the result is not a success. Otherwise it
        /// turns the result snapshot into a mesh, registers it under a new GUID, adds a solid shape
        /// with the source's position, rotation and scale, hides the source and records one undo
        /// entry.
        /// </summary>
        public Components.SolidShape OnHandleBevelComplete(
            Components.SolidShape sourceShape,
            float bevelAmount,
            int bevelSegments,
            StableEdgeHandle[] stableEdgeHandleInfos,
            BevelResult result)
        {
            if (sourceShape == null || result == null || !result.Success)
                return null;
            Mesh mesh = new Mesh();
            
            MeshConverter.ApplyToMesh(result.ResultSnapshot, mesh);
            string newSketchShapeID = SocialManager.Instance.GenerateGUID();
            // The mesh name uses the first 8 characters of the GUID, so the GUID must be at least
            // 8 characters long.
            SketchCanvasBevelHelper.CreateDataModelMeshFromUnityMesh("bevel_" + newSketchShapeID.Substring(0, 8), mesh,
                newSketchShapeID);
            Transform sourceTransform = sourceShape.transform;

            GameObject appliedModifierSketchShape =
                DrawingManager.SketchDesignDataHandler.SketchShapeCanvas.AddSolidShapeFromMesh(string.Empty,
                    newSketchShapeID, sourceTransform.position, sourceTransform.rotation, sourceTransform.localScale);  

            ViewShape viewShape = appliedModifierSketchShape.GetComponent<ViewShape>();
            // Records where the shape came from: the source shape's ID, the bevel amount and
            // segment count, and the edge handles converted to a proto list, along with a Bevel
            // modifier.
            viewShape.dataModelShape.modelBase.createdByShapes = new List<int>()
                { sourceShape.LocalSketchViewShape.dataModelShape.modelBase.shapeID };
            viewShape.dataModelShape.modelBase.actionFloatValue = bevelAmount;
            viewShape.dataModelShape.modelBase.actionIntValue = bevelSegments;
            viewShape.dataModelShape.modelBase.bevelEdgeHandles = StableEdgeHandleProtoConverter.ToProtoList(stableEdgeHandleInfos);
            viewShape.AddModifier(ModifierType.Bevel);
            
            // copy color from prev shape
            
            SketchViewShape newSketchViewShape = sourceShape.GetComponent<SketchViewShape>();
            if (newSketchViewShape != null)
            {
                // Reads the primary color of the source's first keyframe and copies it only when
                // it is not exactly (200, 200, 200, 255).
                if (newSketchViewShape.dataModelShape?.modelBase?.keyframes?.Count > 0)
                {
                    DataModel.SerializableColor originalColor = newSketchViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary;
                    if (!(originalColor.r == 200 && originalColor.g == 200 && originalColor.b == 200 && originalColor.a == 255))
                    {
                        // Apply to the new shape
                        if (appliedModifierSketchShape != null)
                        {
                            // Channels are stored as 0–255 values and divided by 255 for Unity;
                            // for example, r = 51 becomes 0.2.
                            Color newColor = new Color(
                                originalColor.r / 255f,
                                originalColor.g / 255f,
                                originalColor.b / 255f,
                                originalColor.a / 255f
                            );
                            var newShapeList = new List<SketchViewShape>
                            {
                                appliedModifierSketchShape.GetComponent<SketchViewShape>()
                            };
                            // Drops the entry when the new object has no SketchViewShape, so the
                            // color action only gets real views.
                            newShapeList.RemoveAll(v => v == null);
                            if (newShapeList.Count > 0)
                            {
                                // The color change is executed at once, added to history and
                                // announced, and each shape's highlight effect is then refreshed
                                // to show the new color.
                                var action = new StereoAction_ColorChange(newShapeList, newColor);
                                action.InstantExecute();
                                action.ApplyToHistory();
                                action.NotifyChanges();
                                foreach (var shape in newShapeList)
                                {
                                    shape.ParentSolidShape.AttachedHighlightEffect.Refresh();
                                }
                            }
                        }
                    }
                }
            }
            
            // The source is hidden, not destroyed; the undo entry lists the source object first
            // and the new object second, under ApplyModifier.
            sourceShape.gameObject.SetActive(false);
            List<GameObject> gameObjects = new List<GameObject>{sourceShape.gameObject, appliedModifierSketchShape};
            DrawingManager.SketchDesignDataHandler.AddToUndo(gameObjects,  UndoRedoType.ApplyModifier, "");
            // The SolidShape is searched for in the children of the new object, so the result may
            // be null.
            return appliedModifierSketchShape != null
                ? appliedModifierSketchShape.GetComponentInChildren<Components.SolidShape>()
                : null;
        }

        void ShowBevelErrorPopup(string errorMessage, Action onConfirm = null)
        {
            // The popup text comes from fixed localization keys, and OnOKAction runs the given
            // callback when the user confirms.
            SketchMessageInfoContainer data = new SketchMessageInfoContainer
            {
                TitleTextLocalised = LanguageManager.Instance.GetTextValue("PopupLabelAlert"),
                BodyTextLocalised = LanguageManager.Instance.GetTextValue("PopupLabelBevelFailed"),
                OnOKAction = onConfirm
            };

            PopupGenerator.QueuePopupWithData("SketchMessagePopup", data);
        }

        (Vector3 worldA, Vector3 worldB) GetWorldEdgeEndpoints(EdgePair edge)
        {
            // VertexA and VertexB index into the selected shape's shared-mesh vertices;
            // Mesh.vertices returns a new array on each access.
            Vector3[] vertices = _selectedShape.AttachedMeshFilter.sharedMesh.vertices;
            Transform t = _selectedShape.transform;

            // TransformPoint applies the shape's position, rotation and scale, so the line matches
            // the rendered edge.
            return (t.TransformPoint(vertices[edge.VertexA]),
                t.TransformPoint(vertices[edge.VertexB]));
        }

        LineRenderer CreateEdgeRenderer(Vector3 worldA, Vector3 worldB, Color color, bool isHover = false)
        {
            // Each line is parented to the highlight root and placed on the 3DScene layer.
            GameObject lineObj = new GameObject("BevelEdgeLine");
            lineObj.transform.parent = _edgeHighlightRoot.transform;
            lineObj.layer = LayerMask.NameToLayer("3DScene");
            LineRenderer lr = lineObj.AddComponent<LineRenderer>();
            lr.positionCount = 2;
            // The width is 0.1 world units. The hover line gets the hover material and selected
            // lines the see-through material; the colors come from the caller.
            lr.startWidth = 0.1f;
            lr.endWidth = 0.1f;
            lr.material = isHover ? SketchDrawingResourceManager.BevelEdgeHoverMaterial : SketchDrawingResourceManager.BevelEdgeSeeThroughMaterial;
            lr.startColor = color;
            lr.endColor = color;
            // Positions are in world space, so endpoints from GetWorldEdgeEndpoints can be used
            // directly.
            lr.useWorldSpace = true;
            lr.sortingOrder = 10;
            SetLineRendererPoints(lr, worldA, worldB);
            return lr;
        }

        void SetLineRendererPoints(LineRenderer lr, Vector3 a, Vector3 b)
        {
            // Index 0 is one endpoint of the edge and index 1 the other, matching positionCount 2.
            lr.SetPosition(0, a);
            lr.SetPosition(1, b);
        }
    }
}
