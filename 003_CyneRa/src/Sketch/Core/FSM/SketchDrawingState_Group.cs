/*
 * Runs the 3D grouping tool as one state of the sketch state machine. Entering snapshots every
 * shape's group UID and king flag, plus the current selection. Clicks in the scene or toggles in
 * the hierarchy panel then go through HandleShapeClick, which first takes an anchor shape and then
 * adds or removes members by editing the shape models directly. Confirming compares the models
 * with the snapshot, puts them back, and replays the net change as an undoable group or ungroup
 * action. Cancelling or leaving the state restores the snapshot and the prior selection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.Actions;
using Sketch.Components;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using Custom.ContextWheel;
using Sketch.UI.Hierarchy;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_Group : SketchDrawingState_3DBaseState, IObjectListController
    {
        #region Public variables
        public static Action<SketchDrawingGroupStateType> OnGroupStateChanged;
        public static Action<bool> OnGroupingModeChanged;
        public static Action OnGroupMembershipChanged;

        public static SketchDrawingGroupStateType GroupSelectionState
        {
            get => _groupSelectionState;
            private set
            {
                // Every set raises OnGroupStateChanged, even when the new value equals the old
                // one. The backing field is static, so all instances share one state.
                _groupSelectionState = value;
                OnGroupStateChanged?.Invoke(_groupSelectionState);
            }
        }

        public override string TutorialKey => "3DTool_Group";
        #endregion

        #region Private/protected variables
        private static SketchDrawingGroupStateType _groupSelectionState;

        /// <summary>
        /// Snapshot taken by EnterGroupingMode and keyed by shapeID, used both to detect changes
        /// and to revert them. Shapes created after the snapshot have no entry, so they are never
        /// reverted or counted as changed.
        /// </summary>
        private Dictionary<int, string> _initialGroupUIDs = new Dictionary<int, string>();
        private Dictionary<int, bool> _initialGroupKings = new Dictionary<int, bool>();
        /// <summary>
        /// Selection at entry, which CancelGrouping restores.
        /// </summary>
        private List<SketchInteractableElement> _initialSelection = new List<SketchInteractableElement>();
        /// <summary>
        /// Group being edited. Empty means none has been chosen yet, and ResolveActiveGroupUID then
        /// falls back to the first selected solid's group.
        /// </summary>
        private string _activeGroupUID = string.Empty;
        #endregion

        #region Constructor
        public SketchDrawingState_Group(SketchStateType _nextState) : base(_nextState) 
        {
            StateType = SketchStateType.Group3DShape;
        }
        #endregion

        #region Public functions
        public override void Enter()
        {
            Sketch.Components.PolytopeShape.Deselect();

            // Context wheel and hover stay off for the whole session; CleanUpState turns them back
            // on.
            GenericContextWheelInteractable.AllowInteractable = false;
            SketchSolidInteractable.AllowHovering = false;

            // The snapshot must exist before any click edits the models, because both commit and
            // cancel compare against it.
            EnterGroupingMode();

            GroupSelectionState = SketchDrawingGroupStateType.SelectingAnchorShape;
            OnGroupingModeChanged?.Invoke(true);
            // Registers this state so hierarchy panel toggles reach HandleSelectToggle; Exit
            // unregisters it.
            SketchHierarchyPanel.SetController(this);
            
            base.Enter();
            
            PlayFirstTimeTutorialVideo();
        }

        public override void Update()
        {
            base.Update();

            // With the pointer over UI, all scene handling for the frame is skipped, including the
            // empty-space exit check.
            if (UICanvasHelper.IsPointerOnUI("UI")) return;
            if (TryExitOnEmptySpaceClick()) return;

            // On mouse up, raycast to find which shape was clicked
            if (Input.GetMouseButtonUp(0))
            {
                // Only hits on the 3DScene layer count. The hit must also carry the SplineSolid
                // tag and a SketchSolidInteractable, or the click does nothing.
                if (Physics.Raycast(SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("3DScene")))
                {
                    if (!hit.collider.CompareTag("SplineSolid")) return;

                    SketchSolidInteractable interactable = hit.collider.GetComponent<SketchSolidInteractable>();
                    if (interactable != null)
                    {
                        HandleShapeClick(interactable.parentSolidShape);
                    }
                }
            }
        }

        public override void Exit()
        {
            // CleanUpState cancels any session that is still open, so leaving without confirming
            // reverts the models and restores the selection.
            SketchHierarchyPanel.ClearController(this);
            CleanUpState();

            base.Exit();
        }

        public override void ResetStateVariables()
        {
            base.ResetStateVariables();

            // Cancelling restores the snapshot, and CleanUpState also re-enables the context wheel
            // and hovering, which is why they are switched off again below.
            CleanUpState();

            Sketch.Components.PolytopeShape.Deselect();

            GenericContextWheelInteractable.AllowInteractable = false;
            SketchSolidInteractable.AllowHovering = false;

            // Takes a fresh snapshot of the just-restored models and returns to anchor picking.
            RestartGroupSelection();
            OnGroupingModeChanged?.Invoke(true);
        }

        public void OnPlayerConfirm()
        {
            // The selection is read before ExitGroupingMode, so the shapes handed to the move
            // state are the members chosen in this session.
            var selectedShapes = SketchInteractableSelection.Instance.AllOfType<SketchSolidInteractable>()
                .Select(interactable => interactable.parentSolidShape)
                .Where(shape => shape != null)
                .ToList();

            ExitGroupingMode();

            // Reset state
            GroupSelectionState = SketchDrawingGroupStateType.None;
            OnGroupingModeChanged?.Invoke(false);

            // GroupSelectionState is already None here, so a later Exit skips CancelGrouping and
            // keeps both the committed grouping and this selection.
            CompleteToolToMoveState(selectedShapes, true);
        }

        public void ResetGroupSelection()
        {
            // Passes false because grouping mode continues. The restart then re-snapshots the
            // reverted models.
            CancelGrouping(false);
            RestartGroupSelection();
        }

        /// <summary> Get the groupUID from the currently active group (used by other tools). </summary>
        public static string GetActiveGroupUID()
        {
            // Only the first selected solid is read. The result is empty when nothing is selected,
            // when no solid is selected, when the solid has no view shape, or when the shape is
            // ungrouped.
            if (!SketchInteractableSelection.Instance.HasSelection) return string.Empty;

            if (SketchInteractableSelection.Instance.TryGetFirstOfType<SketchSolidInteractable>(out var interactable))
            {
                SketchViewShape viewShape = interactable.parentSolidShape.LocalSketchViewShape;
                if (viewShape != null)
                {
                    return viewShape.dataModelShape.modelBase.groupUID;
                }
            }
            return string.Empty;
        }
        #endregion

        #region Unique Logic
        public void HandleShapeClick(SolidShape solidShape)
        {
            if (solidShape == null) return;

            // Clicks in any other state, such as None after confirming, are ignored.
            switch (GroupSelectionState)
            {
                case SketchDrawingGroupStateType.SelectingAnchorShape:
                    HandleAnchorSelection(solidShape);
                    break;

                case SketchDrawingGroupStateType.SelectingGroupMembers:
                    HandleMemberToggle(solidShape);
                    break;
            }
        }

        #endregion

        #region Private functions
        private void HandleAnchorSelection(SolidShape solidShape)
        {
            SketchViewShape viewShape = solidShape.LocalSketchViewShape;
            if (viewShape == null) return;

            // An already grouped anchor opens its existing group for editing: all members are
            // selected and highlighted, and no model changes. An ungrouped anchor goes through
            // AddShapeToGroup, which creates a new group because EnterGroupingMode left no active
            // UID and an empty selection.
            string existingGroupUID = viewShape.dataModelShape.modelBase.groupUID;

            if (!string.IsNullOrEmpty(existingGroupUID))
            {
                _activeGroupUID = existingGroupUID;
                List<SolidShape> groupShapes = SketchGroupHelper.GetAllShapesInGroup(existingGroupUID);

                List<SketchInteractableElement> participants = new List<SketchInteractableElement>();
                foreach (SolidShape s in groupShapes)
                {
                    if (s.AttachedSketchInteractable != null) participants.Add(s.AttachedSketchInteractable);
                }

                if (participants.Count > 0)
                {
                    SketchInteractableElement.SetSelectedObjects(participants, false);
                }

                RefreshGroupVisuals(existingGroupUID);
            }
            else
            {
                AddShapeToGroup(solidShape);
            }

            // Reached from both branches, but not when the shape has no view shape. A failed
            // anchor pick therefore leaves the tool waiting for another anchor.
            GroupSelectionState = SketchDrawingGroupStateType.SelectingGroupMembers;
        }

        private void HandleMemberToggle(SolidShape solidShape)
        {
            string activeGroupUID = ResolveActiveGroupUID();
            if (string.IsNullOrEmpty(activeGroupUID)) return;

            SketchViewShape viewShape = solidShape.LocalSketchViewShape;
            if (viewShape == null) return;

            // A click on the last remaining member of the active group is ignored, so the group is
            // never emptied here. For example, right after anchoring ungrouped shape A, a second
            // click on A does nothing until another member exists.
            if (viewShape.dataModelShape.modelBase.groupUID == activeGroupUID && SketchGroupHelper.GetAllShapesInGroup(activeGroupUID).Count <= 1)
            {
                return;
            }

            ToggleShapeInGroup(solidShape);
        }

        private void EnterGroupingMode()
        {
            // Dropping the previous snapshot first means a restart records the models as they are
            // now, not as they were at first entry.
            ClearCache();

            SketchShapeCanvas canvas = GetShapeCanvas();
            if (canvas == null) return;

            // Only canvas entries with a ViewShape component get snapshot entries.
            foreach (var kvp in canvas.ShapesDict)
            {
                ViewShape viewShape = kvp.Value.GetComponent<ViewShape>();
                if (viewShape == null) continue;

                int shapeID = viewShape.dataModelShape.modelBase.shapeID;
                _initialGroupUIDs[shapeID] = viewShape.dataModelShape.modelBase.groupUID;
                _initialGroupKings[shapeID] = viewShape.dataModelShape.modelBase.isGroupKing;
            }

            foreach (var selectedObject in SketchInteractableSelection.Instance.SelectedObjects)
            {
                _initialSelection.Add(selectedObject);
            }

            // The selection starts empty. RefreshGroupVisuals with an empty UID gives every shape,
            // grouped or not, the non-member look.
            SketchInteractableElement.SetSelectedObjects(null, false);
            RefreshGroupVisuals(string.Empty);
        }

        private void ExitGroupingMode()
        {
            RestoreAllVisuals();

            SketchShapeCanvas canvas = GetShapeCanvas();

            // Singleton group cleanup
            if (SketchInteractableSelection.Instance.Count == 1 && SketchInteractableSelection.Instance.TryGetFirstOfType<SketchSolidInteractable>(out var singlePicked))
            {
                SketchViewShape picked = singlePicked.parentSolidShape.LocalSketchViewShape;
                if (picked != null)
                {
                    List<SolidShape> remainingMembers = SketchGroupHelper.GetAllShapesInGroup(picked.dataModelShape.modelBase.groupUID);
                    // A group left with a single member is dissolved. For example, anchoring
                    // ungrouped A creates a new UID with A as king; confirming without adding
                    // anything clears it again, so A ends matching its snapshot.
                    if (remainingMembers.Count <= 1)
                    {
                        picked.dataModelShape.modelBase.groupUID = "";
                        picked.dataModelShape.modelBase.isGroupKing = false;
                    }
                }
            }

            // Nothing is recorded when no shape differs from its snapshot or when the canvas is
            // gone.
            if (HasGroupStateChanged() && canvas != null)
            {
                // hasGroupRemoval marks a shape that went from grouped to ungrouped. hasJoin marks
                // a shape that gained a non-empty UID it did not have. sampleFinalGroupUID is the
                // first non-empty UID found on a changed shape, in dictionary order.
                Dictionary<int, string> finalGroupUIDs = new Dictionary<int, string>();
                Dictionary<int, bool> finalGroupKings = new Dictionary<int, bool>();
                List<SolidShape> changedShapes = new List<SolidShape>();

                string sampleFinalGroupUID = "";
                bool hasGroupRemoval = false;
                bool hasJoin = false;

                foreach (KeyValuePair<int, GameObject> spawnedShape in canvas.ShapesDict)
                {
                    SketchViewShape viewShape = spawnedShape.Value.GetComponent<SketchViewShape>();
                    if (viewShape == null || viewShape.ParentSolidShape == null) continue;

                    int shapeID = viewShape.dataModelShape.modelBase.shapeID;
                    string currentUID = viewShape.dataModelShape.modelBase.groupUID;
                    bool currentKing = viewShape.dataModelShape.modelBase.isGroupKing;

                    string initialUID = _initialGroupUIDs.TryGetValue(shapeID, out string uid) ? uid : string.Empty;
                    bool initialKing = _initialGroupKings.TryGetValue(shapeID, out bool king) && king;

                    finalGroupUIDs[shapeID] = currentUID;
                    finalGroupKings[shapeID] = currentKing;

                    if (currentUID != initialUID || currentKing != initialKing)
                    {
                        changedShapes.Add(viewShape.ParentSolidShape);

                        if (!string.IsNullOrEmpty(initialUID) && string.IsNullOrEmpty(currentUID))
                        {
                            hasGroupRemoval = true;
                        }

                        if (!string.IsNullOrEmpty(currentUID) && currentUID != initialUID)
                        {
                            hasJoin = true;
                        }
                    }

                    // Contains is true only when this shape was just added as changed, so
                    // unchanged members never supply the sample UID.
                    if (string.IsNullOrEmpty(sampleFinalGroupUID) && !string.IsNullOrEmpty(currentUID) && changedShapes.Contains(viewShape.ParentSolidShape))
                    {
                        sampleFinalGroupUID = currentUID;
                    }
                }

                // The models are put back to their snapshot values before the action is built and
                // executed. The final values are written again only when execution reports success
                // in Item1; on failure the shapes keep their snapshot values.
                foreach (KeyValuePair<int, GameObject> spawnedShape in canvas.ShapesDict)
                {
                    ViewShape viewShape = spawnedShape.Value.GetComponent<ViewShape>();
                    if (viewShape == null) continue;

                    int shapeID = viewShape.dataModelShape.modelBase.shapeID;
                    if (_initialGroupUIDs.TryGetValue(shapeID, out string initGroupUID))
                    {
                        viewShape.dataModelShape.modelBase.groupUID = initGroupUID;
                    }
                    if (_initialGroupKings.TryGetValue(shapeID, out bool initIsKing))
                    {
                        viewShape.dataModelShape.modelBase.isGroupKing = initIsKing;
                    }
                }

                if (changedShapes.Count > 0)
                {
                    StereoAction StereoActionGroup;

                    // Ungroup is chosen only for pure removals; any join, even mixed with
                    // removals, becomes a Group action. For example, if shape 1 moves from no
                    // group to G while shape 2 leaves G, hasJoin is true, and one Group action
                    // with UID G covers both shapes.
                    if (!hasJoin && hasGroupRemoval)
                    {
                        StereoActionGroup = new StereoAction_Ungroup(changedShapes, canvas);
                    }
                    else
                    {
                        StereoActionGroup = new StereoAction_Group(changedShapes, sampleFinalGroupUID, canvas);
                    }

                    var actionResult = StereoActionGroup.InstantExecute();

                    if (actionResult.Item1)
                    {
                        foreach (KeyValuePair<int, GameObject> spawnedShape in canvas.ShapesDict)
                        {
                            ViewShape viewShape = spawnedShape.Value.GetComponent<ViewShape>();
                            if (viewShape == null) continue;

                            int shapeID = viewShape.dataModelShape.modelBase.shapeID;

                            if (finalGroupUIDs.TryGetValue(shapeID, out string finalUID))
                            {
                                viewShape.dataModelShape.modelBase.groupUID = finalUID;
                            }
                            if (finalGroupKings.TryGetValue(shapeID, out bool finalIsKing))
                            {
                                viewShape.dataModelShape.modelBase.isGroupKing = finalIsKing;
                            }
                        }

                        // The history entry and notifications come after the final values are
                        // rewritten, so listeners see the edited models.
                        StereoActionGroup.ApplyToHistory();
                        StereoActionGroup.NotifyChanges();
                    }
                }
            }

            // Raised even when nothing changed. ClearCache then drops the snapshot, so a later
            // CancelGrouping has nothing left to revert.
            OnGroupMembershipChanged?.Invoke();
            ClearCache();
        }

        private void CancelGrouping(bool notifyGroupingModeChanged = true)
        {
            // Does nothing when no session is open, so a second call has no effect.
            if (GroupSelectionState == SketchDrawingGroupStateType.None) return;

            SketchShapeCanvas canvas = GetShapeCanvas();
            if (canvas != null)
            {
                foreach (KeyValuePair<int, GameObject> spawnedShape in canvas.ShapesDict)
                {
                    ViewShape viewShape = spawnedShape.Value.GetComponent<ViewShape>();
                    if (viewShape == null) continue;

                    int shapeID = viewShape.dataModelShape.modelBase.shapeID;

                    // Shapes without a snapshot entry keep their current group values.
                    if (_initialGroupUIDs.TryGetValue(shapeID, out string initGroupUID))
                    {
                        viewShape.dataModelShape.modelBase.groupUID = initGroupUID;
                    }
                    if (_initialGroupKings.TryGetValue(shapeID, out bool initIsKing))
                    {
                        viewShape.dataModelShape.modelBase.isGroupKing = initIsKing;
                    }
                }
            }

            RestoreAllVisuals();

            // Clearing first means an empty saved selection leaves nothing selected. A copy is
            // passed because ClearCache below empties _initialSelection.
            SketchInteractableElement.SetSelectedObjects(null, false);
            if (_initialSelection.Count > 0)
            {
                SketchInteractableElement.SetSelectedObjects(_initialSelection.ToList(), false);
            }

            GroupSelectionState = SketchDrawingGroupStateType.None;
            ClearCache();
            OnGroupMembershipChanged?.Invoke();

            // ResetGroupSelection passes false because grouping mode continues after its restart.
            if (notifyGroupingModeChanged)
            {
                OnGroupingModeChanged?.Invoke(false);
            }
        }

        private void CleanUpState()
        {
            // Cancels only an open session, so after OnPlayerConfirm has set None, the committed
            // changes stay.
            if (GroupSelectionState != SketchDrawingGroupStateType.None)
            {
                CancelGrouping(true);
            }

            GroupSelectionState = SketchDrawingGroupStateType.None;

            // Undoes the switches made in Enter and ResetStateVariables.
            GenericContextWheelInteractable.AllowInteractable = true;
            SketchSolidInteractable.AllowHovering = true;
        }

        private void AddShapeToGroup(SolidShape shape)
        {
            if (shape == null) return;

            SketchViewShape viewShape = shape.LocalSketchViewShape;
            if (viewShape == null) return;

            SketchInteractableSelection selectionManager = SketchInteractableSelection.Instance;

            // Uses _activeGroupUID, or the first selected solid's group when that field is empty.
            string currentGroupUID = ResolveActiveGroupUID();

            // Starting a new group (anchor selection) — create a group with this shape as sole king
            if (string.IsNullOrEmpty(currentGroupUID))
            {
                currentGroupUID = SocialManager.Instance.GenerateGUID();
                _activeGroupUID = currentGroupUID;
                viewShape.dataModelShape.modelBase.groupUID = currentGroupUID;
                viewShape.dataModelShape.modelBase.isGroupKing = true;
                // The selection is replaced, so the new anchor is the only selected object.
                SketchInteractableElement.SetSelectedObjects(new List<SketchInteractableElement> { shape.AttachedSketchInteractable }, false);
                RefreshGroupVisuals(currentGroupUID);
                OnGroupMembershipChanged?.Invoke();
                return;
            }

            _activeGroupUID = currentGroupUID;

            string existingGroupUID = viewShape.dataModelShape.modelBase.groupUID;
            List<SolidShape> shapesToAdd = new List<SolidShape> { shape };

            // If the new shape belongs to a different group, merge those members into the current group
            if (!string.IsNullOrEmpty(existingGroupUID) && existingGroupUID != currentGroupUID)
            {
                var existingMembers = SketchGroupHelper.GetAllShapesInGroup(existingGroupUID);
                // Every merged member loses its king flag, so the current group keeps its own
                // king. For example, if G holds king A and the user clicks C of H = {C king, D},
                // then C and D move into G as non-kings and both are selected.
                viewShape.dataModelShape.modelBase.isGroupKing = false;
                foreach (SolidShape existingMember in existingMembers)
                {
                    if (!shapesToAdd.Contains(existingMember))
                    {
                        if (existingMember.LocalSketchViewShape != null)
                        {
                            existingMember.LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = false;
                        }
                        shapesToAdd.Add(existingMember);
                    }
                }
            }

            // Apply group UID and collect the newly grouped interactables
            List<SketchInteractableElement> newlyGrouped = new List<SketchInteractableElement>();
            foreach (SolidShape s in shapesToAdd)
            {
                if (s.LocalSketchViewShape != null)
                {
                    s.LocalSketchViewShape.dataModelShape.modelBase.groupUID = currentGroupUID;
                }

                // Shapes that are already selected are skipped, so only new members are handed to
                // SetSelectedObjects.
                if (!selectionManager.HasObject(s.AttachedSketchInteractable))
                {
                    newlyGrouped.Add(s.AttachedSketchInteractable);
                }
            }

            if (newlyGrouped.Count > 0)
            {
                SketchInteractableElement.SetSelectedObjects(newlyGrouped, true);
            }

            RefreshGroupVisuals(currentGroupUID);
            OnGroupMembershipChanged?.Invoke();
        }

        private void RemoveShapeFromGroup(SolidShape shape)
        {
            if (shape == null) return;

            SketchViewShape viewShape = shape.LocalSketchViewShape;
            if (viewShape == null) return;

            string groupUID = viewShape.dataModelShape.modelBase.groupUID;
            if (string.IsNullOrEmpty(groupUID)) return;

            // The king flag is cleared only after AssignNewGroupKing runs, while this shape still
            // carries the group UID.
            if (viewShape.dataModelShape.modelBase.isGroupKing)
            {
                SketchGroupHelper.AssignNewGroupKing(groupUID, shape);
                viewShape.dataModelShape.modelBase.isGroupKing = false;
            }

            viewShape.dataModelShape.modelBase.groupUID = "";

            SketchInteractableElement.DeselectObjects(new List<SketchInteractableElement> { shape.AttachedSketchInteractable }, false);

            // Visuals are refreshed for the active group, so the removed shape takes the
            // non-member look.
            RefreshGroupVisuals(ResolveActiveGroupUID());
            OnGroupMembershipChanged?.Invoke();
        }

        private void ToggleShapeInGroup(SolidShape shape)
        {
            if (shape == null) return;

            SketchViewShape viewShape = shape.LocalSketchViewShape;
            if (viewShape == null) return;

            string activeGroupUID = ResolveActiveGroupUID();

            // Membership is judged against the active group only. A shape in another group goes to
            // AddShapeToGroup and brings its whole group with it.
            if (!string.IsNullOrEmpty(activeGroupUID) && viewShape.dataModelShape.modelBase.groupUID == activeGroupUID)
            {
                RemoveShapeFromGroup(shape);
            }
            else
            {
                AddShapeToGroup(shape);
            }
        }

        private void RestartGroupSelection()
        {
            // Callers cancel before calling this, so the new snapshot records the reverted models.
            EnterGroupingMode();
            SketchInteractableElement.SetSelectedObjects(null, false);

            GroupSelectionState = SketchDrawingGroupStateType.SelectingAnchorShape;
        }

        private bool HasGroupStateChanged()
        {
            // An empty snapshot reports no change. Otherwise only shapes in the snapshot are
            // compared, and the first difference in UID or king flag returns true.
            if (_initialGroupUIDs.Count == 0) return false;

            SketchShapeCanvas canvas = GetShapeCanvas();
            if (canvas == null) return false;

            foreach (KeyValuePair<int, GameObject> spawnedShape in canvas.ShapesDict)
            {
                ViewShape viewShape = spawnedShape.Value.GetComponent<ViewShape>();
                if (viewShape == null) continue;

                int shapeID = viewShape.dataModelShape.modelBase.shapeID;
                string currentUID = viewShape.dataModelShape.modelBase.groupUID;
                bool currentKing = viewShape.dataModelShape.modelBase.isGroupKing;

                if (_initialGroupUIDs.TryGetValue(shapeID, out string initGroupUID) && currentUID != initGroupUID)
                {
                    return true;
                }

                if (_initialGroupKings.TryGetValue(shapeID, out bool initIsKing) && currentKing != initIsKing)
                {
                    return true;
                }
            }

            return false;
        }

        private void ClearCache()
        {
            _initialGroupUIDs.Clear();
            _initialGroupKings.Clear();
            _initialSelection.Clear();
            // Resetting the active UID makes ResolveActiveGroupUID fall back to the selection
            // until a group is chosen again.
            _activeGroupUID = string.Empty;
        }

        public void RefreshGroupVisuals(string activeGroupUID)
        {
            SketchShapeCanvas canvas = GetShapeCanvas();
            if (canvas == null) return;

            foreach (KeyValuePair<int, GameObject> spawnedShape in canvas.ShapesDict)
            {
                SketchViewShape viewShape = spawnedShape.Value.GetComponent<SketchViewShape>();
                if (viewShape == null || viewShape.ParentSolidShape == null) continue;

                // An empty UID is excluded explicitly; otherwise every ungrouped shape, whose
                // groupUID is empty, would match and be shown as a member. Members get
                // SetVisuals(true, false, false) and all other shapes get (false, false, true).
                bool isInActiveGroup = !string.IsNullOrEmpty(activeGroupUID) && viewShape.dataModelShape.modelBase.groupUID == activeGroupUID;

                viewShape.ParentSolidShape.SetVisuals(isInActiveGroup, false, !isInActiveGroup);
            }
        }

        private void RestoreAllVisuals()
        {
            SketchShapeCanvas canvas = GetShapeCanvas();
            if (canvas == null) return;

            foreach (KeyValuePair<int, GameObject> spawnedShape in canvas.ShapesDict)
            {
                SketchViewShape viewShape = spawnedShape.Value.GetComponent<SketchViewShape>();
                if (viewShape == null || viewShape.ParentSolidShape == null) continue;

                // All three flags false, clearing both the member and non-member looks set by
                // RefreshGroupVisuals.
                viewShape.ParentSolidShape.SetVisuals(false, false, false);
            }
        }

        private static SketchShapeCanvas GetShapeCanvas()
        {
            // Returns null when no design data handler exists, and every caller then skips its
            // work.
            if (DrawingManager.SketchDesignDataHandler == null) return null;
            return DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
        }

        private string ResolveActiveGroupUID()
        {
            return string.IsNullOrEmpty(_activeGroupUID) ? GetActiveGroupUID() : _activeGroupUID;
        }
        #endregion

        #region IObjectListController Implementation
        /// <summary>
        /// The accessors discard subscribers, so Changed is never raised to anyone.
        /// </summary>
        event Action IObjectListController.Changed { add { } remove { } }
        
        bool IObjectListController.IsShapeInteractable(SolidShape shape)
        {
            // No shape is reported as non-interactable during grouping.
            return true;
        }

        void IObjectListController.OnDisabledShapeClicked(SolidShape shape)
        {
        }

        /// <summary>
        /// isOn is ignored: HandleShapeClick's own anchor-or-toggle logic decides what the click
        /// does.
        /// </summary>
        bool IObjectListController.HandleSelectToggle(SolidShape shape, bool isOn)
        {
            // Redirect to the main shape click manager in 3D view to keep hierarchy and 3D selection in sync!
            HandleShapeClick(shape);
            
            // Return true because we managed the selection toggle manually 
            // to prevent the ObjectListItem and hierarchy from unselecting the item we just grouped.
            return true;
        }

        IReadOnlyCollection<int> IObjectListController.GetSelectedShapeIds()
        {
            return null; // Return null so that it draws checkmarks based on shape.AttachedSketchInteractable.IsSelected directly
        }
        #endregion

    }
}
