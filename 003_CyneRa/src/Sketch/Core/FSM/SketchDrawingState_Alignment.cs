/*
 * Runs the align tool. The user builds an ordered selection of solids by clicking in the scene or
 * toggling rows in the hierarchy panel, and each selected solid is widened to its whole group. A
 * bounds gizmo is refreshed every frame to show the moving units, the reference box and any
 * pending preview. Applying an alignment asks AlignmentCalculator for new world positions, records
 * one move undo, moves the transforms, writes the change to the data model, and then hands control
 * to the move state. Enter sets up the hover, interaction and hierarchy hooks, and CleanUp, called
 * from Exit, undoes them.
 */
#pragma warning disable CS8625 // Nullability suppression requirement

using System;
using System.Collections.Generic;
using System.Linq;
using Custom.ContextWheel;
using Custom.Tool;
using CyneRa.Common;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Tool.AlignmentTool;
using Sketch.UI.ContextWheel;
using UnityEngine.UIElements;
using Sketch.UI.Hierarchy;
using UnityEngine;

namespace Sketch.Core.FSM {
    /// <summary>
    /// Align tool. Supports multi-select via clicks and hierarchy list
    /// selection, and X / Y / Z alignment (Min | Center | Max per axis).
    /// Applying an alignment records a move undo and then returns to MoveState
    /// so the user sees the move tool.
    /// </summary>
    public class SketchDrawingState_Alignment : SketchDrawingState_3DBaseState, IObjectListController {
        /// <summary>
        /// Static, so subscribers are shared across every instance of this state. Handlers get the
        /// live selection list itself, not a snapshot, so later toggles show up in a list a handler
        /// kept.
        /// </summary>
        public static Action<IReadOnlyList<SolidShape>> OnSelectionChanged;

        /// <summary>
        /// Raw selection in the order it was picked. It can hold several members of one group, and
        /// the order matters because the last distinct unit becomes the reference in
        /// TargetReference mode.
        /// </summary>
        private readonly List<SolidShape> _selectedShapes = new List<SolidShape>();
        /// <summary>
        /// Every solid currently highlighted, with each selected anchor expanded to its full group.
        /// It is rebuilt by UpdateSelectionVisuals and emptied by ClearSelectionVisuals.
        /// </summary>
        private readonly List<SolidShape> _visuallySelectedShapes = new List<SolidShape>();
        public IReadOnlyList<SolidShape> SelectedShapes => _selectedShapes;

        private AlignmentBoundsGizmo _gizmo;
        /// <summary>
        /// True only between PreviewAlignment and ClearAlignmentPreview, or until a reset.
        /// UpdateAlignmentPreviewOffset does nothing while it is false.
        /// </summary>
        private bool _hasAlignmentPreview;
        private AlignmentAxis _previewAxis;
        /// <summary>
        /// Axis and mode keep their last values after a preview is cleared, and they are still
        /// passed to the gizmo together with the flag.
        /// </summary>
        private AlignmentMode _previewMode = AlignmentMode.Center;
        private Vector3 _previewOffset = Vector3.zero;
        /// <summary>
        /// Selects how BuildUnits picks the reference: the last distinct selected unit in
        /// TargetReference, otherwise the combined bounds of all selected units.
        /// </summary>
        public AlignmentReferenceMode ReferenceMode { get; set; }

        public SketchDrawingState_Alignment(SketchStateType nextState) : base(nextState) {
            StateType = SketchStateType.AlignmentTool;
        }

        public override void Enter() {
            // Shape hover and context-wheel interaction are switched off while the tool is active,
            // so clicks only toggle selection. CleanUp switches them back on.
            base.Enter();
            PolytopeShape.Deselect();
            GenericContextWheelInteractable.AllowInteractable = false;
            SketchSolidInteractable.AllowHovering = false;

            _selectedShapes.Clear();
            _hasAlignmentPreview = false;
            _previewOffset = Vector3.zero;

            UpdateSelectionVisuals();
            EnsureGizmo();
            UpdateGizmoVisualization();
            NotifySelectionChanged();
            // Registers this state as the hierarchy panel's controller, so list toggles come back
            // through the IObjectListController members at the end of the class.
            SketchHierarchyPanel.SetController(this);

            PlayFirstTimeTutorialVideo();
        }

        public override void Update() {
            base.Update();
            // The gizmo is refreshed before any early return, so it keeps following moved or
            // deleted shapes even while a popup is open or the pointer is over UI.
            UpdateGizmoVisualization();

            if (PopupGenerator.IsPopupDisplaying) {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape)) {
                CompleteToolToMoveState(null);
                return;
            }

            if (UICanvasHelper.IsPointerOnUI("UI")) {
                return;
            }

            // Checked before the mouse-up test. If this call exits the tool, the same click is not
            // also read as a shape toggle.
            if (TryExitOnEmptySpaceClick()) {
                return;
            }

            if (!Input.GetMouseButtonUp((int) MouseButton.LeftMouse)) {
                return;
            }

            HandleClick();
        }

        public override void Exit() {
            CleanUp();
            base.Exit();
        }

        private void CleanUp() {
            SketchHierarchyPanel.ClearController(this);
            ClearSelectionVisuals();
            _selectedShapes.Clear();
            _hasAlignmentPreview = false;
            _previewOffset = Vector3.zero;
            DestroyGizmo();
            GenericContextWheelInteractable.AllowInteractable = true;
            SketchSolidInteractable.AllowHovering = true;
            NotifySelectionChanged();
        }

        private void HandleClick() {
            Ray ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            // Only hits on the "3DScene" layer count, and among those only colliders tagged
            // "SplineSolid" that carry a SketchSolidInteractable with a parent solid. Any other
            // hit leaves the selection unchanged.
            if (!Physics.Raycast(ray, out RaycastHit hitInfo, float.PositiveInfinity, LayerMask.GetMask("3DScene"))) {
                return;
            }

            if (!hitInfo.collider.CompareTag("SplineSolid")) {
                return;
            }

            SketchSolidInteractable shapeInteractable = hitInfo.collider.GetComponent<SketchSolidInteractable>();
            if (shapeInteractable == null || shapeInteractable.parentSolidShape == null) {
                return;
            }

            ToggleShape(shapeInteractable.parentSolidShape);
        }

        public void ToggleShape(SolidShape shape) {
            if (shape == null) {
                return;
            }

            // List.Remove returns false when the shape was not selected, so one call both
            // deselects and, failing that, appends. A shape that is picked again after being
            // deselected therefore moves to the end of the order.
            if (!_selectedShapes.Remove(shape)) {
                _selectedShapes.Add(shape);
            }

            UpdateSelectionVisuals();
            UpdateGizmoVisualization();
            NotifySelectionChanged();
        }

        public void ClearSelection() {
            // Returns early on an empty selection, so listeners and visuals are not refreshed for
            // no change.
            if (_selectedShapes.Count == 0) {
                return;
            }
            _selectedShapes.Clear();
            UpdateSelectionVisuals();
            UpdateGizmoVisualization();
            NotifySelectionChanged();
        }

        /// <summary>
        /// Stores a pending alignment for the gizmo to draw without moving anything. The offset is
        /// kept separately so it can later be changed on its own through
        /// UpdateAlignmentPreviewOffset.
        /// </summary>
        public void PreviewAlignment(AlignmentAxis axis, AlignmentMode mode, Vector3 worldOffset) {
            _hasAlignmentPreview = true;
            _previewAxis = axis;
            _previewMode = mode;
            _previewOffset = worldOffset;
            UpdateGizmoVisualization();
        }

        public void UpdateAlignmentPreviewOffset(Vector3 worldOffset) {
            if (!_hasAlignmentPreview) {
                return;
            }

            _previewOffset = worldOffset;
            UpdateGizmoVisualization();
        }

        public void ClearAlignmentPreview() {
            if (!_hasAlignmentPreview) {
                return;
            }

            _hasAlignmentPreview = false;
            _previewOffset = Vector3.zero;
            UpdateGizmoVisualization();
        }

        public void RefreshToolFeedback() {
            // Drops entries whose solids were destroyed, and recreates the gizmo if the last
            // attempt failed, before redrawing and notifying listeners.
            CleanNullsFromSelection();
            EnsureGizmo();
            UpdateSelectionVisuals();
            UpdateGizmoVisualization();
            NotifySelectionChanged();
        }

        public override void ResetStateVariables() {
            base.ResetStateVariables();
            _hasAlignmentPreview = false;
            _previewOffset = Vector3.zero;
            RefreshToolFeedback();
        }

        private void UpdateSelectionVisuals() {
            SketchDesignDataHandler dataHandler = DrawingManager.SketchDesignDataHandler;
            if (dataHandler == null || dataHandler.SketchShapeCanvas == null) {
                return;
            }

            // A HashSet, so a group reached from more than one anchor is only highlighted once.
            HashSet<SolidShape> visualSolidShapes = new HashSet<SolidShape>();
            foreach (SolidShape selectedAnchor in GetDistinctSelectionAnchors()) {
                AlignmentCalculator.AlignmentUnit visualUnit = MakeUnit(selectedAnchor);
                foreach (SolidShape visualShape in visualUnit.Shapes) {
                    if (visualShape != null) {
                        visualSolidShapes.Add(visualShape);
                    }
                }
            }

            // Walks every shape on the canvas, not just the selection. Shapes outside every
            // selected unit get the third visual flag, which sets them apart from the highlighted
            // ones.
            foreach (var kvp in dataHandler.SketchShapeCanvas.ShapesDict) {
                SketchViewShape view = kvp.Value.GetComponent<SketchViewShape>();
                if (view == null || view.ParentSolidShape == null) {
                    continue;
                }

                SolidShape solid = view.ParentSolidShape;
                if (visualSolidShapes.Contains(solid)) {
                    solid.SetVisuals(true, false, false);
                }
                else {
                    solid.SetVisuals(false, false, true);
                }
            }

            _visuallySelectedShapes.Clear();
            _visuallySelectedShapes.AddRange(visualSolidShapes);
        }

        private void ClearSelectionVisuals() {
            SketchDesignDataHandler dataHandler = DrawingManager.SketchDesignDataHandler;
            if (dataHandler != null && dataHandler.SketchShapeCanvas != null) {
                foreach (var kvp in dataHandler.SketchShapeCanvas.ShapesDict) {
                    SketchViewShape view = kvp.Value.GetComponent<SketchViewShape>();
                    if (view == null || view.ParentSolidShape == null) {
                        continue;
                    }
                    view.ParentSolidShape.SetVisuals(false, false, false);
                }
            }

            _visuallySelectedShapes.Clear();
        }

        // ---------- Alignment ----------

        public bool ApplyAlignment(AlignmentAxis axis, AlignmentMode mode, Vector3 worldOffset) {
            CleanNullsFromSelection();
            if (_selectedShapes.Count == 0) {
                return false;
            }

            // Rebuilds units from the current selection, so alignment uses live bounds and not the
            // bounds stored by the last preview.
            BuildUnits(out List<AlignmentCalculator.AlignmentUnit> movers,
                out Bounds referenceBounds,
                out bool hasReference);
            // TargetReference mode with fewer than two distinct units leaves hasReference false,
            // so nothing is moved.
            if (!hasReference || movers.Count == 0) {
                return false;
            }

            List<AlignmentCalculator.AlignTarget> targets = AlignmentCalculator.ComputeAlignment(
                movers, referenceBounds, axis, mode, worldOffset);

            if (targets.Count == 0) {
                return false;
            }

            List<SolidShape> targetShapes = new List<SolidShape>(targets.Count);
            List<Vector3> targetWorldPositions = new List<Vector3>(targets.Count);
            // Shapes and positions are split into two parallel lists that stay index-matched,
            // because a null target is skipped in both at once.
            foreach (var t in targets) {
                if (t.Shape == null) {
                    continue;
                }
                targetShapes.Add(t.Shape);
                targetWorldPositions.Add(t.NewWorldPosition);
            }

            if (targetShapes.Count == 0) {
                return false;
            }

            // A true result includes the case where every target was already in place, so the
            // caller still finishes the tool even though no undo was recorded.
            if (!ApplyMoveTargets(targetShapes, targetWorldPositions)) {
                return false;
            }

            UpdateGizmoVisualization();
            return true;
        }

        public void ApplyAlignmentAndComplete(AlignmentAxis axis, AlignmentMode mode, Vector3 worldOffset) {
            // If alignment fails, the tool stays open with its selection intact.
            if (!ApplyAlignment(axis, mode, worldOffset)) {
                return;
            }

            CompleteToolToMoveState(null);
        }

        public void ExitToMoveState() {
            CompleteToolToMoveState(null);
        }

        // Reset the tool's selection back to the fresh "no shapes selected"
        // state.
        public void ResetSelection() {
            // Unlike ClearSelection, this always notifies and also drops any preview, even when
            // nothing was selected.
            _selectedShapes.Clear();
            _hasAlignmentPreview = false;
            _previewOffset = Vector3.zero;
            UpdateSelectionVisuals();
            UpdateGizmoVisualization();
            NotifySelectionChanged();
        }

        // Moves each target solid to its world position as a single undo action.
        private static bool ApplyMoveTargets(List<SolidShape> targetShapes,
            List<Vector3> targetWorldPositions) {
            // The lists must be non-null, non-empty and the same length, because positions are
            // matched to shapes by index.
            if (targetShapes == null || targetShapes.Count == 0) {
                return false;
            }

            if (targetWorldPositions == null || targetWorldPositions.Count != targetShapes.Count) {
                return false;
            }

            if (DrawingManager.SketchDesignDataHandler == null) {
                return false;
            }

            // At least one target needs a local view shape, since only those are moved and saved.
            bool hasAnyView = false;
            foreach (SolidShape shape in targetShapes) {
                if (shape == null || shape.LocalSketchViewShape == null) {
                    continue;
                }
                hasAnyView = true;
                break;
            }

            if (!hasAnyView) {
                return false;
            }

            bool anyChange = false;
            for (int index = 0; index < targetShapes.Count; index++) {
                SolidShape shape = targetShapes[index];
                if (shape == null || shape.LocalSketchViewShape == null) {
                    continue;
                }

                // A squared distance of 1e-8 means a shift of at most 0.0001 world units counts as
                // no movement. If every target is within that, the method returns true without
                // recording an undo step.
                if ((shape.transform.position - targetWorldPositions[index]).sqrMagnitude <= 0.00000001f) {
                    continue;
                }

                anyChange = true;
                break;
            }

            if (!anyChange) {
                return true;
            }

            // The undo snapshot is taken before any transform changes, so undoing restores the
            // positions from before the alignment.
            List<GameObject> shapesToModify = BuildUndoObjects(targetShapes);
            if (shapesToModify.Count == 0) {
                return false;
            }

            // All targets go into one Move_Object record, so a single undo step reverts the whole
            // alignment.
            DrawingManager.SketchDesignDataHandler.RecordUndoAction(
                shapesToModify,
                DataModel.UndoRedoType.Move_Object,
                DataModel.PrecisionType.Normal
            );

            bool anyMoved = false;
            for (int index = 0; index < targetShapes.Count; index++) {
                SolidShape shape = targetShapes[index];
                if (shape == null || shape.LocalSketchViewShape == null) {
                    continue;
                }

                // Visual first, then persist via Move(deltaWorld).
                shape.transform.position = targetWorldPositions[index];
                PersistWorldPosition(shape);
                anyMoved = true;
            }

            return anyMoved;
        }

        // Collects one GameObject per distinct target solid.
        private static List<GameObject> BuildUndoObjects(List<SolidShape> shapes) {
            List<GameObject> result = new List<GameObject>();
            if (shapes == null) {
                return result;
            }

            foreach (SolidShape shape in shapes) {
                if (shape == null || shape.gameObject == null) {
                    continue;
                }

                // A solid that shows up twice among the targets is recorded once, which keeps the
                // undo list free of duplicates.
                if (result.Contains(shape.gameObject)) {
                    continue;
                }

                result.Add(shape.gameObject);
            }

            return result;
        }

        private static void PersistWorldPosition(SolidShape shape) {
            SketchViewShape localView = shape?.LocalSketchViewShape;
            if (localView?.dataModelShape == null) {
                return;
            }

            // Works out the shift as new transform position minus stored data position. For
            // example, a transform now at (3,0,0) with data at (1,0,0) gives Move((2,0,0)).
            Vector3 currentDataWorld = localView.dataModelShape.GetPosition(0f);
            Vector3 deltaWorld = shape.transform.position - currentDataWorld;
            localView.Move(deltaWorld, 0f);
        }

        // ---------- Unit building ----------

        // Movers: one unit (shape plus its group) per distinct selected anchor.
        // Reference (TargetReference mode): the unit of the anchor last added;
        // otherwise the combined bounds of all movers.
        private void BuildUnits(out List<AlignmentCalculator.AlignmentUnit> movers,
            out Bounds referenceBounds,
            out bool hasReference) {
            // Outputs are reset first, so every early return leaves an empty mover list and
            // hasReference false.
            movers = new List<AlignmentCalculator.AlignmentUnit>();
            referenceBounds = default;
            hasReference = false;

            CleanNullsFromSelection();
            if (_selectedShapes.Count == 0) {
                return;
            }

            List<SolidShape> selectedAnchors = GetDistinctSelectionAnchors();
            if (selectedAnchors.Count == 0) {
                return;
            }

            if (ReferenceMode == AlignmentReferenceMode.TargetReference) {
                if (selectedAnchors.Count < 2) {
                    return; // need at least one distinct target plus one reference
                }

                // The last anchor is the reference, because GetDistinctSelectionAnchors puts the
                // most recently picked unit last. With anchors A, B, C, C sets the reference
                // bounds and A and B move.
                int referenceIndex = selectedAnchors.Count - 1;
                AlignmentCalculator.AlignmentUnit referenceUnit = MakeUnit(selectedAnchors[referenceIndex]);
                referenceBounds = referenceUnit.WorldBounds;
                hasReference = true;

                for (int i = 0; i < selectedAnchors.Count - 1; i++) {
                    movers.Add(MakeUnit(selectedAnchors[i]));
                }
            }
            else {
                foreach (SolidShape s in selectedAnchors) {
                    movers.Add(MakeUnit(s));
                }

                // Without a target, all units move and they align against the box around all of
                // them, so one unit may already sit where it should.
                referenceBounds = AlignmentCalculator.CombinedWorldBounds(movers);
                hasReference = movers.Count > 0;
            }
        }

        private List<SolidShape> GetDistinctSelectionAnchors() {
            List<SolidShape> anchors = new List<SolidShape>();
            // Kept index-aligned with anchors, so removing at existingIndex drops the matching
            // entry from both lists.
            List<string> seenUnitKeys = new List<string>();

            foreach (SolidShape selected in _selectedShapes) {
                if (selected == null) {
                    continue;
                }

                string unitKey = GetAlignmentUnitKey(selected);
                int existingIndex = seenUnitKeys.IndexOf(unitKey);
                // For example, picks A1 (group g), B, A2 (group g) give [A1], then [A1, B], then
                // [B, A2], because A2 replaces A1 and goes to the end.
                if (existingIndex >= 0) {
                    // Move the newest anchor of the same group to the end so it
                    // becomes the deliberate target/reference anchor.
                    seenUnitKeys.RemoveAt(existingIndex);
                    anchors.RemoveAt(existingIndex);
                }

                seenUnitKeys.Add(unitKey);
                anchors.Add(selected);
            }

            return anchors;
        }

        /// <summary>
        /// The prefixes keep group IDs, shape IDs and instance IDs apart, so values from different
        /// kinds can never produce the same key.
        /// </summary>
        private static string GetAlignmentUnitKey(SolidShape shape) {
            DataModel.DataModelShapeBase modelBase = shape?.LocalSketchViewShape?.dataModelShape?.modelBase;
            if (modelBase != null && !string.IsNullOrEmpty(modelBase.groupUID)) {
                return $"group:{modelBase.groupUID}";
            }

            if (modelBase == null) {
                // A solid with no data model falls back to its Unity instance ID, so it still
                // forms its own unit.
                return $"instance:{shape.GetInstanceID()}";
            }

            return $"shape:{modelBase.shapeID}";
        }

        private static AlignmentCalculator.AlignmentUnit MakeUnit(SolidShape topLevel) {
            // Grows the anchor to its full group, so a whole group moves as one rigid box. If the
            // helper returns null, the anchor alone forms the unit.
            List<SolidShape> fullUnit = SketchGroupHelper.GetShapesIncludingGroup(topLevel);
            if (fullUnit == null) {
                fullUnit = new List<SolidShape> { topLevel };
            }

            Bounds combined = AlignmentCalculator.CombinedWorldBounds(fullUnit);
            return new AlignmentCalculator.AlignmentUnit(fullUnit, combined);
        }

        private void CleanNullsFromSelection() {
            _selectedShapes.RemoveAll(s => s == null);
        }

        // ---------- Gizmo ----------

        private void EnsureGizmo() {
            if (_gizmo != null) {
                return;
            }

            GameObject prefab = SketchDrawingResourceManager.AlignmentBoundsGizmoPrefab;
            if (prefab == null) {
                Debug.LogError("[Alignment] SketchDrawingResourceManager._alignmentBoundsGizmoPrefab is not assigned - gizmo disabled.");
                return;
            }

            // If the prefab lacks the component, the instance is destroyed and _gizmo stays null.
            // Every gizmo update is then skipped until a later EnsureGizmo call succeeds.
            GameObject gizmoGO = GameObject.Instantiate(prefab);
            _gizmo = gizmoGO.GetComponent<AlignmentBoundsGizmo>();
            if (_gizmo == null) {
                Debug.LogError($"[Alignment] Prefab '{prefab.name}' is missing the AlignmentBoundsGizmo component.");
                GameObject.Destroy(gizmoGO);
            }
        }

        private void DestroyGizmo() {
            if (_gizmo == null) {
                return;
            }
            // Destroys the whole instantiated object, not only the component, and clears the field
            // so EnsureGizmo can build a new one.
            GameObject.Destroy(_gizmo.gameObject);
            _gizmo = null;
        }

        private void UpdateGizmoVisualization() {
            if (_gizmo == null) {
                return;
            }

            CleanNullsFromSelection();
            if (_selectedShapes.Count == 0) {
                _gizmo.Hide();
                return;
            }

            BuildUnits(out List<AlignmentCalculator.AlignmentUnit> movers,
                out Bounds reference,
                out bool hasReference);

            // With a reference, only the moving units get boxes, and in TargetReference mode the
            // reference is drawn from the separate reference bounds. Without a reference, every
            // selected unit is boxed.
            List<Bounds> unitBounds = hasReference
                ? BuildMoverUnitBounds(movers)
                : BuildSelectedUnitBounds();

            if (unitBounds.Count == 0) {
                _gizmo.Hide();
                return;
            }

            _gizmo.Show(unitBounds, reference, _previewAxis, _previewMode, hasReference,
                ReferenceMode, _hasAlignmentPreview, _previewOffset);
        }

        private static List<Bounds> BuildMoverUnitBounds(List<AlignmentCalculator.AlignmentUnit> movers) {
            List<Bounds> result = new List<Bounds>();
            foreach (AlignmentCalculator.AlignmentUnit unit in movers) {
                if (unit != null) {
                    result.Add(unit.WorldBounds);
                }
            }
            return result;
        }

        // Used when there is no reference (TargetReference mode with fewer
        // than 2 distinct units selected - see BuildUnits): every distinct
        // group / shape gets its own wireframe.
        private List<Bounds> BuildSelectedUnitBounds() {
            List<Bounds> result = new List<Bounds>();
            foreach (SolidShape selectedAnchor in GetDistinctSelectionAnchors()) {
                result.Add(MakeUnit(selectedAnchor).WorldBounds);
            }
            return result;
        }

        public event Action Changed;

        private void NotifySelectionChanged() {
            // Fires the static event with the live list, then the instance event that the
            // hierarchy panel's controller interface exposes.
            OnSelectionChanged?.Invoke(_selectedShapes);
            Changed?.Invoke();
        }

        /// <summary>
        /// Every shape stays clickable in the hierarchy list while this tool is active.
        /// </summary>
        bool IObjectListController.IsShapeInteractable(SolidShape shape) => true;

        void IObjectListController.OnDisabledShapeClicked(SolidShape shape) {
        }

        /// <summary>
        /// isOn is ignored and the shape's current membership is toggled instead. Returning true
        /// reports that the toggle was handled.
        /// </summary>
        bool IObjectListController.HandleSelectToggle(SolidShape shape, bool isOn) {
            ToggleShape(shape);
            return true;
        }

        IReadOnlyCollection<int> IObjectListController.GetSelectedShapeIds() {
            // Several selected solids with the same shapeID give one ID, and solids without a data
            // model add none.
            HashSet<int> ids = new HashSet<int>();
            foreach (SolidShape solid in _selectedShapes) {
                SketchViewShape view = solid != null ? solid.LocalSketchViewShape : null;
                if (view != null && view.dataModelShape?.modelBase != null) {
                    ids.Add(view.dataModelShape.modelBase.shapeID);
                }
            }
            return ids;
        }
    }
}
