/*
 * Runs the pattern tool inside the sketch state machine: the user picks a solid shape, previews
 * linear or radial copies of it and its group as ghosts, then commits them as one undoable action.
 * Enter subscribes to selection changes, greys every canvas shape and adopts any shape already
 * selected. Update then polls the source transforms and the radial center handle each frame,
 * redraws the ghosts when something moved, and turns mouse releases into source picks or clears.
 * The UI edits the request through ApplyPatternRequest and SetRadialCenterFromInput and follows
 * the static events for state, sources, request, confirmability and center. The radial center is a
 * hidden GameObject that the shared transform gizmo moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandUndoRedo;
using Custom.ContextWheel;
using RuntimeGizmos;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using TMPro;
using UnityEngine;
using Sketch.Core;
using CyneRa.Actions;
using CyneRa.Common;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_Pattern : SketchDrawingState_3DBaseState
    {
        /// <summary>
        /// Squared-distance thresholds compared against sqrMagnitude, so 0.000001 corresponds to a
        /// movement of 0.001 units in position or scale.
        /// </summary>
        private const float PreviewTransformPositionEpsilon = 0.000001f;
        private const float PreviewTransformScaleEpsilon = 0.000001f;
        /// <summary>
        /// Distance from the reference shape to the default radial center, measured along the axis
        /// chosen by GetDefaultCenterOffsetDirection.
        /// </summary>
        private const float DefaultRadialCenterOffset = 2f;
        /// <summary>
        /// Multiplier applied to the vertices of Unity's unit cube, so the invisible gizmo bounds
        /// on the center handle are 2.5 units per side.
        /// </summary>
        private const float RadialCenterHandleBoxSize = 2.5f;

        /// <summary>
        /// These events are static, so subscribers hear from every instance of this state, not from
        /// one object.
        /// </summary>
        public static Action<SketchDrawingPatternStateType> OnSketchDrawingPatternStateChanged;
        public static Action<List<SolidShape>, SolidShape> OnSelectedSourceShapesChanged;
        public static Action<PatternRequest, bool> OnPatternRequestChanged;
        public static Action<Vector3> OnRadialCenterChanged;

        public List<SolidShape> SelectedSourceShapes { get; private set; } = new List<SolidShape>();
        public SolidShape ReferenceShape { get; private set; }
        public PatternRequest CurrentRequest { get; private set; } = PatternRequest.CreateDefault(PatternMode.Linear);
        public override string TutorialKey => "3DTool_Pattern";

        /// <summary>
        /// The backing field is static and shared across instances, and the setter raises
        /// OnSketchDrawingPatternStateChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        private static SketchDrawingPatternStateType _patternSelectionState;
        /// <summary>
        /// Per-source snapshots of world position, world rotation and local scale, index-aligned
        /// with SelectedSourceShapes; a null source is stored with position positiveInfinity so
        /// HaveSourceTransformsChanged can tell it apart.
        /// </summary>
        private readonly List<Vector3> _lastSourcePositions = new List<Vector3>();
        private readonly List<Quaternion> _lastSourceRotations = new List<Quaternion>();
        private readonly List<Vector3> _lastSourceScales = new List<Vector3>();
        private SolidShape _selectedSolidShape;
        /// <summary>
        /// Default ghost tint, replaced by ConfigurePreview.
        /// </summary>
        private Color _ghostColor = new Color(0.4f, 0.7f, 1.0f, 0.4f);
        private GameObject _radialCenterHandle;
        private GameObject _radialCenterVisual;
        /// <summary>
        /// Last handle position this state knows about; Update compares against it to detect drags
        /// of the center handle.
        /// </summary>
        private Vector3 _lastRadialCenterPosition;
        /// <summary>
        /// False until ResetRadialCenterToDefault runs; DestroyRadialCenterHandle clears it, so the
        /// next switch to radial mode computes a fresh default center.
        /// </summary>
        private bool _radialCenterInitialized;
        /// <summary>
        /// Records whether this state opened the shared transform gizmo for the handle, so
        /// DisableRadialCenterHandleGizmo only closes a gizmo it opened itself.
        /// </summary>
        private bool _popupGizmoActive;
        /// <summary>
        /// Set while this state pushes its own selection, so selection callbacks raised during that
        /// push are ignored by SelectSourceShape.
        /// </summary>
        private bool _isUpdatingSourceSelection;
        private TextMeshProUGUI _previewLimitWarning;
        [NonSerialized] public PatternPreviewMaterials PreviewMaterials;

        public static SketchDrawingPatternStateType PatternSelectionState
        {
            get => _patternSelectionState;
            private set
            {
                _patternSelectionState = value;
                OnSketchDrawingPatternStateChanged?.Invoke(_patternSelectionState);
            }
        }

        /// <summary>
        /// StateType is fixed to Pattern3DShape; nextState only goes to the base state.
        /// </summary>
        public SketchDrawingState_Pattern(SketchStateType nextState) : base(nextState)
        {
            StateType = SketchStateType.Pattern3DShape;
        }

        public override void Enter()
        {
            PolytopeShape.Deselect();
            GenericContextWheelInteractable.AllowInteractable = false;
            // Removing the handler before adding it keeps exactly one subscription even if Enter
            // runs twice without an Exit in between.
            VisualEntity.OnSelectionChanged -= OnToolShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnToolShapeSelectedListener;
            CurrentRequest = PatternRequest.CreateDefault(PatternMode.Linear);
            PatternSelectionState = SketchDrawingPatternStateType.SelectingSourceShape;
            GreyOutAllShapes();
            base.Enter();
            SketchInteractableElement.RefreshSelectedObjects();
            // A solid selected before the tool opened becomes the source right away, without
            // another click.
            RefreshFromCurrentSelection();
            PlayFirstTimeTutorialVideo();
        }
        
        public override void Update()
        {
            base.Update();
            // Runs before every early return, so ghosts follow a source that is moved while the
            // pointer is over UI or a gizmo drag is in progress.
            RefreshPreviewWhenSourceChanges();

            if (UICanvasHelper.IsPointerOnUI("UI"))
            {
                return;
            }

            // While the radial center gizmo is up, releases belong to the handle; skipping here
            // keeps a click on the gizmo from clearing the source.
            if (TransformGizmo3D.AllowPopupPatternCenterUsage)
            {
                return;
            }

            if (SketchCameraManager.TransformGizmo3D && SketchCameraManager.TransformGizmo3D.IsTransforming)
            {
                return;
            }

            if (TryExitOnEmptySpaceClick())
            {
                return;
            }

            if (!Input.GetKeyUp(KeyCode.Mouse0))
            {
                return;
            }

            // The ray is limited to the 3DScene layer; solid hits select a source, SceneUI and
            // DraggableArrow hits are ignored, and any other hit or a miss falls through to
            // clearing.
            if (Physics.Raycast(SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity, LayerMask.GetMask("3DScene")))
            {
                if (hit.collider.CompareTag("SplineSolid"))
                {
                    SketchSolidInteractable item = hit.collider.GetComponent<SketchSolidInteractable>();
                    if (item != null && item.parentSolidShape != null)
                    {
                        SelectSourceShape(item.parentSolidShape);
                    }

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

            // A release over empty space or untagged geometry drops the source and returns the
            // tool to SelectingSourceShape.
            ClearSelectedSourceShape();
            PolytopeShape.Deselect();
        }

        public override void Exit()
        {
            // Unsubscribing first means selection changes made after leaving the tool no longer
            // reach this instance.
            VisualEntity.OnSelectionChanged -= OnToolShapeSelectedListener;
            CleanUpState();
            base.Exit();
        }

        public override void ResetStateVariables()
        {
            base.ResetStateVariables();
            // CleanUpState sets the state to None, and the lines after it put the tool back at
            // SelectingSourceShape with a default linear request and a zero center shown in the
            // UI.
            CleanUpState();
            PolytopeShape.Deselect();
            CurrentRequest = PatternRequest.CreateDefault(PatternMode.Linear);
            PatternSelectionState = SketchDrawingPatternStateType.SelectingSourceShape;
            NotifyRequestChanged();
            OnRadialCenterChanged?.Invoke(Vector3.zero);
        }

        /// <summary>
        /// Called by the UI to hand over the ghost tint and the warning label, then redraws the
        /// preview with them at once.
        /// </summary>
        public void ConfigurePreview(Color ghostColor, TextMeshProUGUI previewLimitWarning)
        {
            _ghostColor = ghostColor;
            _previewLimitWarning = previewLimitWarning;
            RefreshGhostPreview();
            NotifyRequestChanged();
        }

        /// <summary>
        /// Main entry for UI edits: the request is clamped first, then radial mode creates or moves
        /// the center handle and opens its gizmo, while any other mode closes the gizmo but keeps
        /// the handle object.
        /// </summary>
        public void ApplyPatternRequest(PatternRequest request, bool resetRadialCenter)
        {
            CurrentRequest = ClampRequest(request);

            if (CurrentRequest.Mode == PatternMode.Radial)
            {
                HandleRadialModeState(resetRadialCenter);
            }
            else
            {
                DisableRadialCenterHandleGizmo();
            }

            RefreshGhostPreview();
            // Taking the snapshot after the redraw means the next Update sees no change and does
            // not redraw a second time.
            SnapshotSourceTransforms();
            NotifyRequestChanged();
        }

        /// <summary>
        /// Center typed into the UI; ignored outside radial mode. syncUi is false because the value
        /// came from the UI, so nothing echoes it back through OnRadialCenterChanged.
        /// </summary>
        public void SetRadialCenterFromInput(Vector3 centerPosition)
        {
            if (CurrentRequest.Mode != PatternMode.Radial)
            {
                return;
            }

            CurrentRequest = WithCenterPosition(CurrentRequest, centerPosition);
            // Only creates the handle here; the gizmo is reopened by
            // EnsureRadialCenterHandleGizmoIsActive on the next Update when sources exist.
            EnsureRadialCenterHandleCreated();
            SetRadialCenterPosition(centerPosition, syncUi: false);
            RefreshGhostPreview();
            SnapshotSourceTransforms();
            NotifyRequestChanged();
        }

        public void OnPlayerConfirmSelection()
        {
            // Confirmation does nothing while CanConfirmCurrentRequest is false, which also keeps
            // Processing from being entered without a source.
            if (!CanConfirmCurrentRequest())
            {
                return;
            }

            PatternSelectionState = SketchDrawingPatternStateType.Processing;
            ExecutePatternAction(CurrentRequest);
            // After the action runs, the tool hands control back to the move state, and
            // RestoreSelectionTransformGizmo then reattaches the gizmo to the selection if the new
            // state is move, rotate or scale.
            CompleteToolToMoveState(null, false);
            RestoreSelectionTransformGizmo();
        }

        public void OnPlayerCancelSelection()
        {
            // Cancel leaves the tool the same way as confirm but never builds an action.
            CompleteToolToMoveState(null, false);
            RestoreSelectionTransformGizmo();
        }

        private void OnToolShapeSelectedListener(VisualEntity targetShape, bool isSelected)
        {
            if (DrawingManager.CurrentSketchState != SketchStateType.Pattern3DShape)
            {
                return;
            }

            // Non-solid entities are ignored, but a null target still passes, so a deselection
            // clears the source.
            if (targetShape != null && targetShape is not SolidShape)
            {
                return;
            }

            RefreshFromCurrentSelection();
        }

        private void RefreshFromCurrentSelection()
        {
            if (DrawingManager.CurrentSketchState != SketchStateType.Pattern3DShape)
            {
                return;
            }

            // A selection that is not a solid, or no selection at all, clears the source.
            SolidShape selectedSolidShape = DrawingManager.SelectedShape as SolidShape;
            if (selectedSolidShape == null)
            {
                ClearSelectedSourceShape();
                return;
            }

            // Repeated selection events for the current source are skipped, so they do not reset
            // the request the user is editing.
            if (_selectedSolidShape == selectedSolidShape && PatternSelectionState == SketchDrawingPatternStateType.EditingPattern)
            {
                return;
            }

            SelectSourceShape(selectedSolidShape);
        }

        /// <summary>
        /// Choosing a source expands it to its whole group, highlights the group, resets the
        /// request to default linear and removes any radial handle, so settings made for the
        /// previous source are dropped.
        /// </summary>
        private void SelectSourceShape(SolidShape selectedSolidShape)
        {
            if (selectedSolidShape == null)
            {
                return;
            }

            // Guards against re-entry from the selection push in SelectSourceShapeInteractables.
            if (_isUpdatingSourceSelection)
            {
                return;
            }

            // Repeats the check in RefreshFromCurrentSelection because Update calls this method
            // directly on a click.
            if (_selectedSolidShape == selectedSolidShape && PatternSelectionState == SketchDrawingPatternStateType.EditingPattern)
            {
                return;
            }

            _selectedSolidShape = selectedSolidShape;
            ReferenceShape = selectedSolidShape;
            SelectedSourceShapes = SketchGroupHelper.GetShapesIncludingGroup(selectedSolidShape);
            // EditingPattern is set before the selection push below, so any callback it raises
            // already fails the same-source check.
            PatternSelectionState = SketchDrawingPatternStateType.EditingPattern;
            SelectSourceShapeInteractables();
            HighlightSourceShapes(SelectedSourceShapes);
            CurrentRequest = PatternRequest.CreateDefault(PatternMode.Linear);
            DisableRadialCenterHandleGizmo();
            DestroyRadialCenterHandle();
            // Subscribers receive the live list object, which ClearSelectedSourceShape and
            // CleanUpState later empty in place.
            OnSelectedSourceShapesChanged?.Invoke(SelectedSourceShapes, ReferenceShape);
            RefreshGhostPreview();
            SnapshotSourceTransforms();
            NotifyRequestChanged();
        }

        /// <summary>
        /// Selects the interactables of every group member that has one; if none has one, the
        /// current selection is left as it is.
        /// </summary>
        private void SelectSourceShapeInteractables()
        {
            List<SketchInteractableElement> sourceInteractables = new();
            foreach (SolidShape shape in SelectedSourceShapes)
            {
                if (shape != null && shape.AttachedSketchInteractable != null)
                {
                    sourceInteractables.Add(shape.AttachedSketchInteractable);
                }
            }

            if (sourceInteractables.Count <= 0)
            {
                return;
            }

            // The finally block resets the guard even if SetSelectedObjects throws, so later
            // selection events are not lost for good.
            try
            {
                _isUpdatingSourceSelection = true;
                SketchInteractableElement.SetSelectedObjects(sourceInteractables, false);
            }
            finally
            {
                _isUpdatingSourceSelection = false;
            }
        }

        /// <summary>
        /// Unlike CleanUpState, this keeps the tool open: every shape stays greyed and the state
        /// returns to SelectingSourceShape.
        /// </summary>
        private void ClearSelectedSourceShape()
        {
            GreyOutAllShapes();
            _selectedSolidShape = null;
            ReferenceShape = null;
            // Cleared in place, so a list passed earlier through OnSelectedSourceShapesChanged is
            // seen as empty too.
            SelectedSourceShapes.Clear();
            ClearGhosts();
            DisableRadialCenterHandleGizmo();
            DestroyRadialCenterHandle();
            ClearSourceTransformSnapshot();
            PatternSelectionState = SketchDrawingPatternStateType.SelectingSourceShape;
            OnSelectedSourceShapesChanged?.Invoke(SelectedSourceShapes, ReferenceShape);
            NotifyRequestChanged();
        }

        private void CleanUpState()
        {
            // Puts every shape back to normal visuals, sets the state to None and re-enables the
            // context wheel, leaving the scene as it was before Enter.
            RestoreAllShapeVisuals();
            _selectedSolidShape = null;
            ReferenceShape = null;
            SelectedSourceShapes.Clear();
            ClearGhosts();
            DisableRadialCenterHandleGizmo();
            DestroyRadialCenterHandle();
            ClearSourceTransformSnapshot();
            OnSelectedSourceShapesChanged?.Invoke(SelectedSourceShapes, ReferenceShape);
            PatternSelectionState = SketchDrawingPatternStateType.None;
            GenericContextWheelInteractable.AllowInteractable = true;
            NotifyRequestChanged();
        }

        /// <summary>
        /// Both modes clamp Count to 2..5, so 8 becomes 5 and 0 becomes 2; a linear request with no
        /// axis enabled gets the X axis turned on.
        /// </summary>
        private PatternRequest ClampRequest(PatternRequest request)
        {
            request.Count = request.Mode == PatternMode.Linear
                ? Mathf.Clamp(request.Count, 2, 5)
                : Mathf.Clamp(request.Count, 2, 5);

            if (request.Mode == PatternMode.Linear && !request.HasAnyAxisEnabled)
            {
                request.XAxisEnabled = true;
            }

            return request;
        }

        private PatternRequest WithCenterPosition(PatternRequest request, Vector3 centerPosition)
        {
            request.CenterPosition = centerPosition;
            return request;
        }

        /// <summary>
        /// Each change ends here, giving the UI both the request and whether confirm should be
        /// enabled.
        /// </summary>
        private void NotifyRequestChanged()
        {
            OnPatternRequestChanged?.Invoke(CurrentRequest, CanConfirmCurrentRequest());
        }

        /// <summary>
        /// A source is always required. Radial needs a count of at least 2 and a preview the
        /// renderer can draw. Linear needs an enabled axis, a count of at least 2, and a spacing
        /// that is neither float.MinValue nor approximately zero; negative spacing passes.
        /// </summary>
        private bool CanConfirmCurrentRequest()
        {
            if (_selectedSolidShape == null || SelectedSourceShapes == null || SelectedSourceShapes.Count == 0)
            {
                return false;
            }

            if (CurrentRequest.Mode != PatternMode.Linear)
            {
                return CurrentRequest.Count >= 2
                    && StereoAction_PatternPreviewRenderer.CanRenderRadialPreview(SelectedSourceShapes, ReferenceShape, CurrentRequest);
            }

            return CurrentRequest.HasAnyAxisEnabled
                && CurrentRequest.Count >= 2
                && CurrentRequest.Spacing != float.MinValue
                && !Mathf.Approximately(CurrentRequest.Spacing, 0f);
        }

        /// <summary>
        /// Does nothing without sources. In radial mode it also reopens the gizmo if it was closed
        /// and treats handle movement as a change; the ghosts are redrawn, re-snapshotted and
        /// reported only when something moved.
        /// </summary>
        private void RefreshPreviewWhenSourceChanges()
        {
            if (SelectedSourceShapes == null || SelectedSourceShapes.Count == 0)
            {
                return;
            }

            bool hasSourceChanged = HaveSourceTransformsChanged();

            if (CurrentRequest.Mode == PatternMode.Radial)
            {
                EnsureRadialCenterHandleGizmoIsActive();

                if (_radialCenterHandle != null)
                {
                    Vector3 currentCenter = _radialCenterHandle.transform.position;
                    // Example: a drag of 0.0005 units gives 0.00000025, below 0.000001, so it is
                    // ignored.
                    if ((currentCenter - _lastRadialCenterPosition).sqrMagnitude > PreviewTransformPositionEpsilon)
                    {
                        _lastRadialCenterPosition = currentCenter;
                        CurrentRequest = WithCenterPosition(CurrentRequest, currentCenter);
                        OnRadialCenterChanged?.Invoke(currentCenter);
                        hasSourceChanged = true;
                    }
                }
            }

            if (!hasSourceChanged)
            {
                return;
            }

            RefreshGhostPreview();
            SnapshotSourceTransforms();
            NotifyRequestChanged();
        }

        /// <summary>
        /// All ghost drawing is delegated to the preview renderer, together with the tint,
        /// materials and the warning label it may show.
        /// </summary>
        private void RefreshGhostPreview()
        {
            StereoAction_PatternPreviewRenderer.RefreshPreview(
                SelectedSourceShapes,
                ReferenceShape,
                CurrentRequest,
                _ghostColor,
                PreviewMaterials,
                _previewLimitWarning);
        }

        private void ClearGhosts()
        {
            StereoAction_PatternPreviewRenderer.ClearPreview(_previewLimitWarning);
        }

        /// <summary>
        /// A count mismatch, as after ClearSourceTransformSnapshot, counts as a change and forces a
        /// redraw.
        /// </summary>
        private bool HaveSourceTransformsChanged()
        {
            if (SelectedSourceShapes == null)
            {
                return false;
            }

            if (_lastSourcePositions.Count != SelectedSourceShapes.Count
                || _lastSourceRotations.Count != SelectedSourceShapes.Count
                || _lastSourceScales.Count != SelectedSourceShapes.Count)
            {
                return true;
            }

            for (int copyIndex = 0; copyIndex < SelectedSourceShapes.Count; copyIndex++)
            {
                SolidShape shape = SelectedSourceShapes[copyIndex];
                if (shape == null)
                {
                    // A source that is null now but had a real snapshot reports a change; one that
                    // was already null stays unchanged.
                    if (!_lastSourcePositions[copyIndex].Equals(Vector3.positiveInfinity))
                    {
                        return true;
                    }

                    continue;
                }

                Transform sourceTransform = shape.transform;
                if ((sourceTransform.position - _lastSourcePositions[copyIndex]).sqrMagnitude > PreviewTransformPositionEpsilon)
                {
                    return true;
                }

                if ((sourceTransform.localScale - _lastSourceScales[copyIndex]).sqrMagnitude > PreviewTransformScaleEpsilon)
                {
                    return true;
                }

                // Rotation counts as changed beyond 0.01 degrees; position is compared in world
                // space and scale in local space.
                if (Quaternion.Angle(sourceTransform.rotation, _lastSourceRotations[copyIndex]) > 0.01f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds all three lists from scratch so their indices match SelectedSourceShapes one to
        /// one.
        /// </summary>
        private void SnapshotSourceTransforms()
        {
            ClearSourceTransformSnapshot();
            if (SelectedSourceShapes == null)
            {
                return;
            }

            foreach (SolidShape shape in SelectedSourceShapes)
            {
                if (shape == null)
                {
                    _lastSourcePositions.Add(Vector3.positiveInfinity);
                    _lastSourceRotations.Add(Quaternion.identity);
                    _lastSourceScales.Add(Vector3.zero);
                    continue;
                }

                Transform sourceTransform = shape.transform;
                _lastSourcePositions.Add(sourceTransform.position);
                _lastSourceRotations.Add(sourceTransform.rotation);
                _lastSourceScales.Add(sourceTransform.localScale);
            }
        }

        private void ClearSourceTransformSnapshot()
        {
            _lastSourcePositions.Clear();
            _lastSourceRotations.Clear();
            _lastSourceScales.Clear();
        }
        /// <summary>
        /// The first radial activation, or an explicit reset, places the center at the default;
        /// otherwise the handle moves to the center carried in the request.
        /// </summary>
        private void HandleRadialModeState(bool resetRadialCenter)
        {
            EnsureRadialCenterHandleCreated();
            if (resetRadialCenter || !_radialCenterInitialized)
            {
                ResetRadialCenterToDefault();
            }
            else
            {
                SetRadialCenterPosition(CurrentRequest.CenterPosition, false);
            }

            EnableRadialCenterHandleGizmo();
        }

        /// <summary>
        /// Lazily builds the handle: an empty GameObject on the 3DScene layer with a scaled cube
        /// MeshFilter and no renderer, giving the gizmo bounds, plus a visible child.
        /// </summary>
        private void EnsureRadialCenterHandleCreated()
        {
            if (_radialCenterHandle != null)
            {
                return;
            }

            _radialCenterHandle = new GameObject("PatternRadialCenterHandle");
            _radialCenterHandle.layer = LayerMask.NameToLayer("3DScene");
            AttachInvisibleBoxBoundsForGizmo(_radialCenterHandle, RadialCenterHandleBoxSize);

            if (SketchDrawingResourceManager.PivotPoint != null)
            {
                // The prefab instance is parented to the handle, its local pose reset, and the
                // handle's layer applied to its whole hierarchy.
                _radialCenterVisual = UnityEngine.Object.Instantiate(SketchDrawingResourceManager.PivotPoint, _radialCenterHandle.transform);
                _radialCenterVisual.name = "PatternRadialCenterVisual";
                _radialCenterVisual.transform.localPosition = Vector3.zero;
                _radialCenterVisual.transform.localRotation = Quaternion.identity;
                SetLayerRecursively(_radialCenterVisual, _radialCenterHandle.layer);
            }
            else
            {
                // Fallback marker: a sphere scaled to 0.2 with its collider removed, so it does
                // not intercept the 3DScene raycast in Update.
                _radialCenterVisual = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                _radialCenterVisual.name = "PatternRadialCenterVisual";
                _radialCenterVisual.transform.SetParent(_radialCenterHandle.transform, false);
                _radialCenterVisual.transform.localScale = Vector3.one * 0.2f;
                UnityEngine.Object.Destroy(_radialCenterVisual.GetComponent<Collider>());
                SetLayerRecursively(_radialCenterVisual, _radialCenterHandle.layer);
            }
        }

        private void DestroyRadialCenterHandle()
        {
            // Cleared even when no handle exists, so the next radial activation always resets the
            // center.
            _radialCenterInitialized = false;

            if (_radialCenterHandle != null)
            {
                // The bounds mesh was created with Instantiate, and such meshes are not destroyed
                // along with their GameObject, so it is freed explicitly; the visual goes with its
                // parent.
                UnityEngine.Object.Destroy(_radialCenterHandle.GetComponent<MeshFilter>().sharedMesh);
                UnityEngine.Object.Destroy(_radialCenterHandle);
                _radialCenterHandle = null;
                _radialCenterVisual = null;
            }
        }

        /// <summary>
        /// Example: an unrotated reference at (0,1,0) picks its right axis (1,0,0), so the default
        /// center is (0,1,0) minus 2 times (1,0,0), which is (-2,1,0).
        /// </summary>
        private void ResetRadialCenterToDefault()
        {
            EnsureRadialCenterHandleCreated();

            Vector3 referencePosition = GetReferencePosition();
            Vector3 offsetDirection = GetDefaultCenterOffsetDirection();
            Vector3 defaultCenter = referencePosition - offsetDirection * DefaultRadialCenterOffset;
            _radialCenterInitialized = true;
            CurrentRequest = WithCenterPosition(CurrentRequest, defaultCenter);
            // syncUi is true so the UI fields show the computed center.
            SetRadialCenterPosition(defaultCenter, syncUi: true);
        }

        private void SetRadialCenterPosition(Vector3 centerPosition, bool syncUi)
        {
            EnsureRadialCenterHandleCreated();
            _radialCenterHandle.transform.position = centerPosition;
            // Updating the last position here stops the next Update from reading this programmatic
            // move as a drag.
            _lastRadialCenterPosition = centerPosition;

            if (syncUi)
            {
                OnRadialCenterChanged?.Invoke(centerPosition);
            }
        }

        /// <summary>
        /// Fallback order: reference shape, first non-null source, center of the source bounds,
        /// then the world origin.
        /// </summary>
        private Vector3 GetReferencePosition()
        {
            if (ReferenceShape != null)
            {
                return ReferenceShape.transform.position;
            }

            SolidShape firstShape = SelectedSourceShapes?.FirstOrDefault(shape => shape != null);
            if (firstShape != null)
            {
                return firstShape.transform.position;
            }

            if (TryComputeSourcePivot(out Vector3 pivot))
            {
                return pivot;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Chooses among right, up and forward the axis closest to horizontal, meaning the smallest
        /// absolute dot with world up; ties keep the earlier axis. Example: a shape rotated 90
        /// degrees about Z has right pointing up and up pointing along -X, so up wins over forward
        /// and the center lands 2 units along +X.
        /// </summary>
        private Vector3 GetDefaultCenterOffsetDirection()
        {
            if (ReferenceShape == null)
            {
                return Vector3.right;
            }

            Vector3[] localAxes =
            {
                ReferenceShape.transform.right,
                ReferenceShape.transform.up,
                ReferenceShape.transform.forward
            };

            Vector3 bestAxis = localAxes[0];
            float bestFlatness = Mathf.Abs(Vector3.Dot(bestAxis.normalized, Vector3.up));

            foreach (Vector3 axis in localAxes)
            {
                float flatness = Mathf.Abs(Vector3.Dot(axis.normalized, Vector3.up));
                if (flatness < bestFlatness)
                {
                    bestFlatness = flatness;
                    bestAxis = axis;
                }
            }

            return bestAxis.normalized;
        }

        /// <summary>
        /// Opens the shared gizmo in move mode with only the handle as target and
        /// OnRadialCenterGizmoCommandChanged as its command callback.
        /// </summary>
        private void EnableRadialCenterHandleGizmo()
        {
            if (_radialCenterHandle == null || SketchCameraManager.Instance == null || SketchCameraManager.TransformGizmo3D == null)
            {
                return;
            }

            // Already open - assume it is set up
            if (_popupGizmoActive && SketchCameraManager.TransformGizmo3D.enabled && RuntimeGizmos.TransformGizmo.mode == SketchStateType.Move3DShape
                && SketchCameraManager.TransformGizmo3D.ContainsTarget(_radialCenterHandle.transform))
            {
                return;
            }

            // A gizmo flagged as ours but no longer in that setup is closed and its targets
            // cleared before it is reopened.
            if (_popupGizmoActive)
            {
                SketchCameraManager.Instance.Toggle3DTransformGizmo(false, SketchStateType.Move3DShape, OnRadialCenterGizmoCommandChanged);
                SketchCameraManager.TransformGizmo3D.ClearTargets(false);
            }

            // Set before toggling, so Update stops picking shapes while the handle can be edited.
            TransformGizmo3D.AllowPopupPatternCenterUsage = true;

            SketchCameraManager.Instance.Toggle3DTransformGizmo(true, SketchStateType.Move3DShape, OnRadialCenterGizmoCommandChanged);
            SketchCameraManager.TransformGizmo3D.ClearAndAddTarget(_radialCenterHandle.transform);
            _popupGizmoActive = true;
        }

        private void DisableRadialCenterHandleGizmo()
        {
            // The flag is cleared even when this state never opened the gizmo, so Update always
            // resumes picking after this call.
            if (!_popupGizmoActive)
            {
                TransformGizmo3D.AllowPopupPatternCenterUsage = false;
                return;
            }

            TransformGizmo3D.AllowPopupPatternCenterUsage = false;

            if (SketchCameraManager.Instance != null)
            {
                SketchCameraManager.Instance.Toggle3DTransformGizmo(false, SketchStateType.Move3DShape, OnRadialCenterGizmoCommandChanged);
            }

            if (SketchCameraManager.TransformGizmo3D != null)
            {
                SketchCameraManager.TransformGizmo3D.ClearTargets(false);
            }

            _popupGizmoActive = false;
        }

        /// <summary>
        /// Handles a gizmo command on the handle at once instead of waiting for the Update poll;
        /// updating _lastRadialCenterPosition keeps the poll from processing the same move again.
        /// </summary>
        private void OnRadialCenterGizmoCommandChanged(ICommand command)
        {
            if (_radialCenterHandle == null)
            {
                return;
            }

            Vector3 centerPosition = _radialCenterHandle.transform.position;
            _lastRadialCenterPosition = centerPosition;
            CurrentRequest = WithCenterPosition(CurrentRequest, centerPosition);
            OnRadialCenterChanged?.Invoke(centerPosition);
            RefreshGhostPreview();
            SnapshotSourceTransforms();
            NotifyRequestChanged();
        }

        /// <summary>
        /// Called every frame in radial mode, so the handle gizmo reappears if another component
        /// closed or retargeted it.
        /// </summary>
        private void EnsureRadialCenterHandleGizmoIsActive()
        {
            if (CurrentRequest.Mode != PatternMode.Radial || _radialCenterHandle == null)
            {
                return;
            }

            if (SketchCameraManager.TransformGizmo3D == null)
            {
                return;
            }

            //Already open - assume it is set up
            if (_popupGizmoActive && SketchCameraManager.TransformGizmo3D.enabled
                && SketchCameraManager.TransformGizmo3D.ContainsTarget(_radialCenterHandle.transform) && RuntimeGizmos.TransformGizmo.mode == SketchStateType.Move3DShape)
            {
                return;
            }

            EnableRadialCenterHandleGizmo();
        }

        /// <summary>
        /// Runs after confirm or cancel and acts only when the new state is move, rotate or scale:
        /// it rebuilds the gizmo in that state without a callback and targets every selected solid.
        /// </summary>
        private void RestoreSelectionTransformGizmo()
        {
            if (SketchCameraManager.Instance == null || SketchCameraManager.TransformGizmo3D == null)
            {
                return;
            }

            SketchStateType currentState = DrawingManager.CurrentSketchState;
            if (currentState != SketchStateType.Move3DShape
                && currentState != SketchStateType.Rotate3DShape
                && currentState != SketchStateType.Scale3DShape)
            {
                return;
            }

            SketchInteractableElement.RefreshSelectedObjects();
            List<SketchSolidInteractable> selectedShapes = SketchInteractableSelection.Instance.AllOfType<SketchSolidInteractable>();

            SketchCameraManager.TransformGizmo3D.ClearTargets(false);
            SketchCameraManager.Instance.Toggle3DTransformGizmo(true, currentState, null);

            foreach (SketchSolidInteractable item in selectedShapes)
            {
                if (item?.parentSolidShape != null)
                {
                    SketchCameraManager.TransformGizmo3D.AddTarget(item.parentSolidShape.transform, false);
                }
            }
        }

        /// <summary>
        /// The three visual helpers differ only in the flags passed to SetVisuals; sources get the
        /// first flag, every other shape the third.
        /// </summary>
        private static void GreyOutAllShapes()
        {
            ForEachCanvasShape(shape => shape.SetVisuals(false, false, true));
        }

        private static void HighlightSourceShapes(List<SolidShape> selectedShapes)
        {
            ForEachCanvasShape(shape =>
            {
                bool isSelected = selectedShapes != null && selectedShapes.Contains(shape);
                shape.SetVisuals(isSelected, false, !isSelected);
            });
        }

        private static void RestoreAllShapeVisuals()
        {
            ForEachCanvasShape(shape => shape.SetVisuals(false, false, false));
        }

        /// <summary>
        /// Visits every canvas entry whose SketchViewShape has a parent solid; a missing data
        /// handler or canvas means nothing is visited.
        /// </summary>
        private static void ForEachCanvasShape(Action<SolidShape> action)
        {
            if (DrawingManager.SketchDesignDataHandler == null)
            {
                return;
            }

            SketchShapeCanvas shapeCanvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
            if (shapeCanvas == null)
            {
                return;
            }

            foreach (KeyValuePair<int, GameObject> pair in shapeCanvas.ShapesDict)
            {
                SketchViewShape viewShape = pair.Value.GetComponent<SketchViewShape>();
                if (viewShape == null || viewShape.ParentSolidShape == null)
                {
                    continue;
                }

                action(viewShape.ParentSolidShape);
            }
        }

        /// <summary>
        /// Copies Unity's primitive cube mesh and scales its vertices by size, so the side grows
        /// from 1 to 2.5. The temporary cube is discarded, and the copy belongs to the target until
        /// DestroyRadialCenterHandle frees it.
        /// </summary>
        private static void AttachInvisibleBoxBoundsForGizmo(GameObject target, float size)
        {
            GameObject proboilderBoxPrototype = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Mesh scaledBoundsMesh = UnityEngine.Object.Instantiate(proboilderBoxPrototype.GetComponent<MeshFilter>().sharedMesh);
            scaledBoundsMesh.name = "PatternRadialCenterBoundsMesh";

            Vector3[] vertices = scaledBoundsMesh.vertices;
            for (int vertexIndex = 0; vertexIndex < vertices.Length; vertexIndex++)
            {
                vertices[vertexIndex] *= size;
            }

            scaledBoundsMesh.vertices = vertices;
            scaledBoundsMesh.RecalculateBounds();
            UnityEngine.Object.Destroy(proboilderBoxPrototype);
            target.AddComponent<MeshFilter>().sharedMesh = scaledBoundsMesh;
        }

        private void SetLayerRecursively(GameObject rootObject, int layer)
        {
            if (rootObject == null)
            {
                return;
            }

            rootObject.layer = layer;
            foreach (Transform childTransform in rootObject.transform)
            {
                SetLayerRecursively(childTransform.gameObject, layer);
            }
        }

        /// <summary>
        /// Union of the world-space renderer bounds of the sources that have a renderer; it starts
        /// from the first bounds instead of default so the union is not stretched to include the
        /// origin.
        /// </summary>
        private bool TryComputeSourceBounds(out Bounds bounds)
        {
            bounds = default;
            bool hasBounds = false;

            foreach (SolidShape shape in SelectedSourceShapes)
            {
                if (shape == null || shape.AttachedMeshRenderer == null)
                {
                    continue;
                }

                if (!hasBounds)
                {
                    bounds = shape.AttachedMeshRenderer.bounds;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(shape.AttachedMeshRenderer.bounds);
                }
            }

            return hasBounds;
        }

        /// <summary>
        /// Suggests 1.1 times the combined width on world X; a width of 2 gives 2.2. Returns false
        /// when there are no bounds or the width is zero.
        /// </summary>
        public bool TryGetSuggestedLinearSpacing(out float spacing)
        {
            spacing = 0f;

            if (!TryComputeSourceBounds(out Bounds bounds))
            {
                return false;
            }

            spacing = bounds.size.x * 1.1f;
            return spacing > 0f;
        }

        /// <summary>
        /// Uses the bounds center when one exists; otherwise it averages the non-null source
        /// positions, so (0,0,0) and (2,0,0) give (1,0,0).
        /// </summary>
        private bool TryComputeSourcePivot(out Vector3 pivot)
        {
            pivot = Vector3.zero;

            if (TryComputeSourceBounds(out Bounds bounds))
            {
                pivot = bounds.center;
                return true;
            }

            if (SelectedSourceShapes == null || SelectedSourceShapes.Count == 0)
            {
                return false;
            }

            pivot = SelectedSourceShapes
                    .Where(shape => shape != null)
                    .Aggregate(Vector3.zero, (current, shape) => current + shape.transform.position);
            
            // Mathf.Max keeps the divisor at least 1, so an all-null list gives the zero vector
            // instead of a division by zero.
            pivot /= Mathf.Max(1, SelectedSourceShapes.Count(shape => shape != null));
            return true;
        }

        /// <summary>
        /// The group is expanded again from _selectedSolidShape at confirm time. Each action is
        /// executed, recorded in the undo history and then announced, in that order.
        /// </summary>
        private void ExecutePatternAction(PatternRequest request)
        {
            if (request.Mode == PatternMode.Radial)
            {
                // Radial copies use the count, center, plane rotation and the selected shape as
                // reference.
                List<SolidShape> expandedSelection = SketchGroupHelper.GetShapesIncludingGroup(_selectedSolidShape);

                StereoAction_RadialPatternSolidShape action = new StereoAction_RadialPatternSolidShape(
                    expandedSelection,
                    DrawingManager.SketchDesignDataHandler.SketchShapeCanvas,
                    true,
                    request.Count,
                    request.CenterPosition,
                    request.PlaneRotationDegrees,
                    _selectedSolidShape);

                action.InstantExecute();
                action.ApplyToHistory();
                action.NotifyChanges();
                return;
            }

            // Linear copies use the count, spacing and the three axis flags.
            List<SolidShape> expanded = SketchGroupHelper.GetShapesIncludingGroup(_selectedSolidShape);

            StereoAction_PatternSolidShape linearAction = new StereoAction_PatternSolidShape(
                expanded,
                DrawingManager.SketchDesignDataHandler.SketchShapeCanvas,
                true,
                request.Count,
                request.Spacing,
                request.XAxisEnabled,
                request.YAxisEnabled,
                request.ZAxisEnabled);

            linearAction.InstantExecute();
            linearAction.ApplyToHistory();
            linearAction.NotifyChanges();
        }
    }
}
