using System;
using System.Collections;
using System.Collections.Generic;
using CyneRa.Actions;
using CyneRa.Legacy;
using Custom.Tool;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using Sketch.Rendering;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Sketch.Core.DrawingManager;

namespace Sketch.UI.Hierarchy
{
    /// <summary>
    /// Displays the active shapes of the canvas as a list of hierarchy items.
    /// Shapes that belong to the same group (at least two members) are shown
    /// together inside a group wrapper.
    /// </summary>
    public class SketchHierarchyPanel : MonoBehaviour
    {
        // The type and DrawingManager's property (using static) share this name; the property is meant.
        private static Sketch.Core.SketchDesignDataHandler SketchDesignDataHandler => DrawingManager.SketchDesignDataHandler;

        [Header("Item Prefab")]
        [SerializeField] private GameObject _itemPrefab;

        [Header("Content Parent")]
        [SerializeField] private Transform _contentParent;

        [Header("Drag Ghost")]
        [SerializeField] private Canvas _rootCanvas;

        [Tooltip("Prefab for the drag ghost. Must have a TextMeshProUGUI component for the shape name.")]
        [SerializeField] private GameObject _dragGhostPrefab;

        [Header("Group Wrapper")]
        [SerializeField] private GameObject _groupWrapperPrefab;
        private readonly List<int> _displayOrder = new List<int>();
        private readonly List<GameObject> _spawnedItems = new List<GameObject>();
        private readonly List<GameObject> _groupWrappers = new List<GameObject>();
        private readonly Dictionary<int, HierarchyItemUI> _shapeIdToItem = new Dictionary<int, HierarchyItemUI>();
        private readonly Dictionary<GameObject, (int start, int end)> _wrapperEdgeItems = new Dictionary<GameObject, (int, int)>();
        private readonly Dictionary<HierarchyGroupWrapper, List<int>> _wrapperMembers = new Dictionary<HierarchyGroupWrapper, List<int>>();
        private readonly Dictionary<int, HierarchyGroupWrapper> _shapeIdToWrapper = new Dictionary<int, HierarchyGroupWrapper>();

        private bool _isSelecting;
        private bool _needsRefresh;

        /// <summary>
        /// Static, so every hierarchy panel instance shows the same controller. Only one controller
        /// owns the list at a time.
        /// </summary>
        private static IObjectListController _activeController;
        public static IObjectListController ActiveController => _activeController;
        public static event Action ActiveControllerChanged;

        private IObjectListController _controllerSubscribedTo;

        private GameObject _dragGhost;
        private GameObject _insertionLine;

        private void OnEnable()
        {
            var shapeCanvas = GetShapeCanvas();
            if (shapeCanvas != null)
            {
                shapeCanvas.OnDesignModified += RefreshHierarchy;
            }

            SketchDrawingState_Group.OnGroupMembershipChanged += RefreshHierarchy;
            SketchDrawingState_Boolean.OnSketchDrawingBooleanStateChanged += CheckBooleanPanelRefresh;

            SketchInteractableElement.OnSelectChanged += OnSceneSelectionChanged;
            SketchInteractableElement.OnDeselectChanged += OnSceneSelectionChanged;

            // Subscribe to active controller changes so we rebind when a panel
            // calls SetController, and also when ownership transfers between panels.
            ActiveControllerChanged -= HandleActiveControllerChanged;
            ActiveControllerChanged += HandleActiveControllerChanged;

            SubscribeToActiveController();
            RefreshHierarchy();
        }

        private void OnDisable()
        {
            var shapeCanvas = GetShapeCanvas();
            if (shapeCanvas != null)
            {
                shapeCanvas.OnDesignModified -= RefreshHierarchy;
            }

            SketchDrawingState_Group.OnGroupMembershipChanged -= RefreshHierarchy;
            SketchDrawingState_Boolean.OnSketchDrawingBooleanStateChanged -= CheckBooleanPanelRefresh;

            SketchInteractableElement.OnSelectChanged -= OnSceneSelectionChanged;
            SketchInteractableElement.OnDeselectChanged -= OnSceneSelectionChanged;

            ActiveControllerChanged -= HandleActiveControllerChanged;
            if (_controllerSubscribedTo != null)
            {
                _controllerSubscribedTo.Changed -= OnControllerStateChanged;
                _controllerSubscribedTo = null;
            }

            DestroyDragGhost();
            HideInsertionLine();
        }

        private void HandleActiveControllerChanged()
        {
            SubscribeToActiveController();
            RefreshHierarchy();
        }

        private void SubscribeToActiveController()
        {
            // Leaves an existing subscription alone when the active controller has not changed.
            // Without this check, each ActiveControllerChanged would add another Changed handler,
            // and SyncSelectionToggles would run once per duplicate.
            if (ReferenceEquals(_controllerSubscribedTo, _activeController))
            {
                return;
            }

            if (_controllerSubscribedTo != null)
            {
                _controllerSubscribedTo.Changed -= OnControllerStateChanged;
            }

            _controllerSubscribedTo = _activeController;

            if (_controllerSubscribedTo != null)
            {
                _controllerSubscribedTo.Changed += OnControllerStateChanged;
            }
        }

        private void OnControllerStateChanged()
        {
            SyncSelectionToggles();
        }

        /// <summary>
        /// Sets the active controller. Called by any panel that wants the
        /// hierarchy to show its item list instead of the default scene
        /// shapes. The panel must call ClearController when its flow ends.
        /// If another controller currently owns the hierarchy, the new one
        /// takes ownership — enforcing "only one panel at a time".
        /// </summary>
        public static void SetController(IObjectListController controller)
        {
            // Setting the same controller again does nothing and raises no event, so panels skip a
            // needless rebind and rebuild.
            if (ReferenceEquals(_activeController, controller))
            {
                return;
            }

            _activeController = controller;
            ActiveControllerChanged?.Invoke();
        }

        /// <summary>
        /// Clears the active controller back to the default scene view.
        /// No-op if the current controller isn't the one passed in.
        /// </summary>
        public static void ClearController(IObjectListController controller)
        {
            // Only the current owner can clear. A panel whose flow ends after another panel has
            // taken over therefore cannot reset the newer owner's list.
            if (!ReferenceEquals(_activeController, controller))
            {
                return;
            }

            _activeController = null;
            ActiveControllerChanged?.Invoke();
        }

        /// <summary>
        /// Called by HierarchyItemUI when a dimmed (non-interactable) item is
        /// clicked. Forwards the event to the active controller, which is
        /// expected to handle its own feedback (e.g. displaying a label).
        /// </summary>
        public void OnDimmedItemClicked(SolidShape shape)
        {
            if (shape == null)
            {
                return;
            }

            _activeController?.OnDisabledShapeClicked(shape);
        }

        /// <summary>
        /// Refreshes the hierarchy when the Boolean edit state exits.
        /// </summary>
        private void CheckBooleanPanelRefresh(SketchDrawingBooleanStateType state)
        {
            if (state != SketchDrawingBooleanStateType.ExitBoolean) return;
            RefreshHierarchy();
        }

        /// <summary>
        /// Re-entry guard: selecting a shape raises scene selection events that can lead back here.
        /// While _isSelecting is set, the request is only recorded, and SelectNextFrame runs one
        /// rebuild after selection finishes. Without this, items would be destroyed in the middle
        /// of selection handling.
        /// </summary>
        public void RefreshHierarchy()
        {
            // Selection handling triggers OnSelectChanged which would call us back
            if (_isSelecting) {
                _needsRefresh = true;
                return;
            }

            ClearItems();

            if (_itemPrefab == null || _contentParent == null) {
                return;
            }

            ShapeCanvas shapeCanvas = GetShapeCanvas();
            if (shapeCanvas == null) {
                return;
            }

            // Must run before the item loop. The loop walks _displayOrder, and that order only
            // becomes contiguous per group inside BuildDisplayOrder.
            BuildDisplayOrder(shapeCanvas);

            // Collect all active shapes with their ID and SolidShape parent
            Dictionary<int, (SketchViewShape shape, SolidShape solid)> allActiveShapes = new Dictionary<int, (SketchViewShape, SolidShape)>();
            // Same filter as BuildDisplayOrder (active, has SketchViewShape, has
            // ParentSolidShape). IDs skipped here are also missing from _displayOrder.
            foreach (KeyValuePair<int, GameObject> kvp in shapeCanvas.ShapesDict) {
                if (!kvp.Value.activeSelf) {
                    continue;
                }

                var sketchShape = kvp.Value.GetComponent<SketchViewShape>();
                if (sketchShape == null) {
                    continue;
                }

                SolidShape parentSolid = sketchShape.ParentSolidShape;
                if (parentSolid == null) {
                    continue;
                }

                int id = sketchShape.dataModelShape.modelBase.shapeID;
                allActiveShapes[id] = (sketchShape, parentSolid);
            }

            // Count shapes per group (via groupUID)
            Dictionary<string, int> groupMemberCount = new Dictionary<string, int>();
            // Group sizes are counted over displayed shapes only. A group with a single visible
            // member gets no wrapper and is listed as a plain item.
            foreach (int id in _displayOrder)
            {
                if (!allActiveShapes.TryGetValue(id, out var entry)) continue;
                string groupUID = entry.shape.dataModelShape.modelBase.groupUID;
                if (!string.IsNullOrEmpty(groupUID))
                {
                    groupMemberCount.TryGetValue(groupUID, out int count);
                    groupMemberCount[groupUID] = count + 1;
                }
            }

            string currentGroupUID = null;
            Transform currentGroupContainer = null;
            GameObject currentWrapper = null;
            HierarchyGroupWrapper currentWrapperComponent = null;
            int wrapperStartID = -1;
            int wrapperEndID = -1;

            // Iterate over the rearranged display order
            foreach (int shapeID in _displayOrder)
            {
                if (!allActiveShapes.TryGetValue(shapeID, out var entry)) {
                    continue;
                }

                (SketchViewShape shape, SolidShape solid) = entry;

                // Check if this shape belongs to a multi-member group
                string groupUID = shape.dataModelShape.modelBase.groupUID;
                bool isGroupMember = !string.IsNullOrEmpty(groupUID)
                    && groupMemberCount.ContainsKey(groupUID)
                    && groupMemberCount[groupUID] >= 2;

                if (isGroupMember)
                {
                    // Close previous wrapper if switching groups
                    if (groupUID != currentGroupUID)
                    {
                        if (currentWrapper != null)
                            _wrapperEdgeItems[currentWrapper] = (wrapperStartID, wrapperEndID);
                        currentGroupUID = groupUID;
                        currentWrapper = CreateGroupWrapper();
                        currentGroupContainer = currentWrapper.transform;
                        currentWrapperComponent = currentWrapper.GetComponent<HierarchyGroupWrapper>();
                        if (currentWrapperComponent != null)
                        {
                            _wrapperMembers[currentWrapperComponent] = new List<int>();
                        }
                        // The first and last member IDs of a wrapper are kept in
                        // _wrapperEdgeItems. GetDropInfo uses them to turn a drop on the wrapper
                        // border into a drop above the first member or below the last.
                        wrapperStartID = shapeID;
                        wrapperEndID = shapeID;
                    }
                    else
                    {
                        wrapperEndID = shapeID;
                    }
                }
                else
                {
                    // Close previous group wrapper
                    if (currentWrapper != null)
                    {
                        _wrapperEdgeItems[currentWrapper] = (wrapperStartID, wrapperEndID);
                        currentWrapper = null;
                        currentWrapperComponent = null;
                    }
                    currentGroupUID = null;
                    currentGroupContainer = null;
                }

                Transform parentContainer = currentGroupContainer != null
                    ? currentGroupContainer
                    : _contentParent;

                // Items go inside the current wrapper when one is open, otherwise directly under
                // the content root. The instance takes the panel's layer so it renders with the
                // rest of the panel.
                GameObject itemInstance = Instantiate(_itemPrefab, parentContainer);
                SetLayerRecursive(itemInstance, gameObject.layer);
                var item = itemInstance.GetComponent<HierarchyItemUI>();
                if (item != null) {
                    string defaultName = SketchOtherDataHelper.GetDefaultSolidShapeDisplayName(shape);
                    string displayName = SketchOtherDataHelper.ResolveDisplayName(
                        SketchDesignDataHandler.LoadedDesign, shapeID, defaultName);
                    item.Bind(displayName, solid, this, shapeID);

                    _shapeIdToItem[shapeID] = item;

                    if (currentWrapperComponent != null)
                    {
                        _wrapperMembers[currentWrapperComponent].Add(shapeID);
                        _shapeIdToWrapper[shapeID] = currentWrapperComponent;
                    }

                    // Apply persisted visibility state — keep the solid hidden until restored
                    bool hidden = ResolveHidden(shapeID);
                    if (hidden)
                    {
                        solid.SetUserVisibility(false);
                        item.SetVisibilityIcon(false);
                    }
                    else
                    {
                        item.SetVisibilityIcon(true);
                    }

                    // With a controller active, items it rejects are dimmed but still listed.
                    // Clicks on them reach OnDimmedItemClicked.
                    if (_activeController != null
                        && !_activeController.IsShapeInteractable(solid))
                    {
                        item.SetDimmed(true);
                    }
                }

                _spawnedItems.Add(itemInstance);
            }

            // Close final group wrapper
            if (currentWrapper != null)
                _wrapperEdgeItems[currentWrapper] = (wrapperStartID, wrapperEndID);

            // Force the layout system to recalculate positions immediately
            LayoutRebuilder.ForceRebuildLayoutImmediate(_contentParent as RectTransform);

            // Seed the toggles from the current scene/controller selection.
            // Programmatic SetSelectedWithoutNotify, so no toggle events fire.
            SyncSelectionToggles();
        }

        /// <summary>
        /// Maintains the display order as a single flat list:
        /// cluster members contiguous. Removed any shapes that no longer
        /// exist and appended newly-added ones.
        /// </summary>
        private void BuildDisplayOrder(ShapeCanvas shapeCanvas)
        {
            // Gather the set of currently active shape IDs
            HashSet<int> currentShapeIDs = new HashSet<int>();
            foreach (KeyValuePair<int, GameObject> kvp in shapeCanvas.ShapesDict)
            {
                if (!kvp.Value.activeSelf) continue;
                var sketchShape = kvp.Value.GetComponent<SketchViewShape>();
                if (sketchShape == null) continue;
                SolidShape parentSolid = sketchShape.ParentSolidShape;
                if (parentSolid == null) continue;
                currentShapeIDs.Add(sketchShape.dataModelShape.modelBase.shapeID);
            }

            // Remove IDs that are no longer valid
            _displayOrder.RemoveAll(id => !currentShapeIDs.Contains(id));

            // Append any new IDs that aren't already in the list
            HashSet<int> orderSet = new HashSet<int>(_displayOrder);
            foreach (int id in currentShapeIDs)
            {
                if (!orderSet.Contains(id))
                {
                    _displayOrder.Add(id);
                }
            }

            // Cluster group members together
            ClusterGroups(shapeCanvas);
        }

        /// <summary>
        /// Makes groups contiguous: all members of a group with at least two
        /// members are placed together at the position of the group's first
        /// member, in their order of appearance.
        /// </summary>
        private void ClusterGroups(ShapeCanvas shapeCanvas)
        {
            // Build shape → groupUID and group → member count
            Dictionary<int, string> shapeToGroup = new Dictionary<int, string>();
            // Group membership is read from every entry in ShapesDict, not only the active ones.
            foreach (KeyValuePair<int, GameObject> kvp in shapeCanvas.ShapesDict)
            {
                var sketchShape = kvp.Value.GetComponent<SketchViewShape>();
                if (sketchShape == null) continue;
                int id = sketchShape.dataModelShape.modelBase.shapeID;
                string groupUID = sketchShape.dataModelShape.modelBase.groupUID;
                if (!string.IsNullOrEmpty(groupUID))
                {
                    shapeToGroup[id] = groupUID;
                }
            }

            Dictionary<string, int> groupCounts = new Dictionary<string, int>();
            foreach (KeyValuePair<int, string> pair in shapeToGroup)
            {
                groupCounts.TryGetValue(pair.Value, out int c);
                groupCounts[pair.Value] = c + 1;
            }

            HashSet<string> processedGroups = new HashSet<string>();
            List<int> result = new List<int>();
            foreach (int id in _displayOrder)
            {
                // Shapes in a group of one are treated like ungrouped shapes and keep their own
                // position.
                if (shapeToGroup.TryGetValue(id, out string groupUID) && groupCounts[groupUID] >= 2)
                {
                    if (!processedGroups.Contains(groupUID))
                    {
                        processedGroups.Add(groupUID);
                        foreach (int memberID in _displayOrder)
                        {
                            if (shapeToGroup.TryGetValue(memberID, out string uid) && uid == groupUID)
                                result.Add(memberID);
                        }
                    }
                }
                else
                {
                    result.Add(id);
                }
            }

            _displayOrder.Clear();
            _displayOrder.AddRange(result);
        }

        /// <summary>
        /// Reorder a shape item relative to a target. Removes the dragged item
        /// from its current position and inserts it at the target's position,
        /// pushing the target and everything after it down/up.
        /// </summary>
        public void ReorderItem(int draggedShapeID, int targetShapeID, bool insertBefore)
        {
            if (draggedShapeID == targetShapeID) return;

            _displayOrder.Remove(draggedShapeID);

            int targetIndex = _displayOrder.IndexOf(targetShapeID);
            if (targetIndex < 0)
            {
                _displayOrder.Add(draggedShapeID);
            }
            else if (insertBefore)
            {
                _displayOrder.Insert(targetIndex, draggedShapeID);
            }
            else
            {
                _displayOrder.Insert(targetIndex + 1, draggedShapeID);
            }

            // The rebuild runs ClusterGroups again. A group member dropped away from its group is
            // pulled back to the group's block, and an ungrouped shape dropped inside a group
            // block is moved out after it.
            RefreshHierarchy();
        }

        /// <summary>
        /// Called by HierarchyItemUI when its Select toggle fires. Selects the
        /// shape (and its group) on the next frame.
        /// </summary>
        public void OnItemSelectClicked(SolidShape shape)
        {
            if (shape == null)
            {
                return;
            }

            // Selection is deferred to a coroutine. The toggle event that called this has finished
            // before scene selection changes and toggles are rewritten.
            StartCoroutine(SelectNextFrame(shape));
        }

        /// <summary>
        /// Toggle entry point used by HierarchyItemUI's Toggle binding. A
        /// registered controller gets first refusal via HandleSelectToggle;
        /// otherwise switching the toggle on selects the shape.
        /// </summary>
        public void OnItemSelectToggled(SolidShape shape, bool isOn)
        {
            if (shape == null)
            {
                return;
            }

            // A controller that returns true has handled the toggle itself, and scene selection is
            // left alone. Turning a toggle off with no controller never deselects anything here.
            if (_activeController != null && _activeController.HandleSelectToggle(shape, isOn))
            {
                return;
            }

            if (isOn)
            {
                OnItemSelectClicked(shape);
            }
        }

        private IEnumerator SelectNextFrame(SolidShape shape)
        {
            // Waits one frame. The shape can be destroyed in that time, which the null check below
            // catches through Unity's destroyed-object comparison.
            yield return null;

            if (shape == null)
            {
                yield break;
            }

            _isSelecting = true;
            // Refresh requests raised by the selection calls below are collected from a clean
            // start and carried out once after the toggles are synced.
            _needsRefresh = false;

            shape.ToggleSelected(true);
            SketchGroupHelper.ExpandSelectionToGroup(shape);

            // Hidden shapes have no visible mesh to show selection, so they are given a
            // screen-space outline.
            if (shape.IsHiddenByUser)
            {
                RegisterHiddenGroupOutlines(shape);
            }

            _isSelecting = false;

            SyncSelectionToggles();

            if (_needsRefresh)
            {
                _needsRefresh = false;
                RefreshHierarchy();
            }
        }

        private void OnSceneSelectionChanged(IEnumerable<SketchInteractableElement> elements)
        {
            // While SelectNextFrame is running, the sync is left to the end of that coroutine
            // rather than repeated for each selection event.
            if (_isSelecting)
            {
                return;
            }

            SyncSelectionToggles();
        }

        /// <summary>
        /// When a hidden shape becomes selected, register it and all hidden
        /// members of its group for outline rendering so only the hidden shapes
        /// get outlined (visible shapes already have their mesh outline).
        /// </summary>
        private void RegisterHiddenGroupOutlines(SolidShape shape)
        {
            List<SolidShape> groupShapes = SketchGroupHelper.GetShapesIncludingGroup(shape);

            // Inside a group, only hidden members get the outline pass; visible members already
            // show their mesh outline. A lone shape reaching this point is outlined without
            // rechecking, because the caller only calls this for hidden shapes.
            if (groupShapes != null && groupShapes.Count > 1)
            {
                foreach (SolidShape s in groupShapes)
                {
                    if (s != null && s.IsHiddenByUser)
                    {
                        ScreenSpaceOutlineEffect.RegisterSelectionOutline(s.AttachedMeshRenderer);
                    }
                }
            }
            else
            {
                ScreenSpaceOutlineEffect.RegisterSelectionOutline(shape.AttachedMeshRenderer);
            }
        }

        /// <summary>
        /// Shows a confirmation popup naming all shapes that will be removed
        /// (the full group when the target is grouped, otherwise just the item).
        /// On confirm, runs ShaperAction_DeleteType and clears the active
        /// transform gizmo.
        /// </summary>
        public void RequestDeleteShape(SolidShape shape)
        {
            if (shape == null)
            {
                return;
            }

            // The list of shapes to delete is captured when the popup is queued. Confirming
            // deletes exactly the shapes named in the popup text.
            List<GameObject> shapesToDelete = SketchGroupHelper.GetShapeGameObjectsIncludingGroup(shape);

            // More than one shape means a group. The group message replaces the "<arg>"
            // placeholder with the member count.
            string bodyText = shapesToDelete.Count > 1
                ? LanguageManager.Instance.GetTextValue("PopupLabelDeleteGroupConfirm").Replace("<arg>", shapesToDelete.Count.ToString())
                : LanguageManager.Instance.GetTextValue("PopupLabelDeleteShapeConfirm");

            SketchMessageInfoContainer popupInfo = new SketchMessageInfoContainer
            {
                Mode = SketchMessageMode.Mode1,
                TitleTextLocalised = LanguageManager.Instance.GetTextValue("LabelInfo"),
                BodyTextLocalised = bodyText,
                OnYesAction = () => ExecuteDelete(shapesToDelete)
            };

            PopupGenerator.QueuePopupWithData("SketchMessagePopup", popupInfo, 0);
        }

        private void ExecuteDelete(List<GameObject> shapesToDelete)
        {
            SketchShapeCanvas shapeCanvas = SketchDesignDataHandler.SketchShapeCanvas;
            // The action is executed, added to undo history, and then announced, in that order.
            // Listeners that rebuild this panel from the notification see the design with the
            // shapes already removed.
            ShaperAction_DeleteType deleteAction = new ShaperAction_DeleteType(shapesToDelete, shapeCanvas, false);
            deleteAction.InstantExecute();
            deleteAction.ApplyToHistory();
            deleteAction.NotifyChanges();

            // The gizmo's targets are cleared, so it no longer holds objects that were just
            // deleted.
            SketchCameraManager.TransformGizmo3D.ClearTargets(true);
            ExitActiveToolPanelToMove();
        }


        /// <summary>
        /// Ends the current 3D tool state and returns to the move state. When the move state
        /// (Transform3DShape) is already active, or the state is not a 3D base state, nothing
        /// happens.
        /// </summary>
        public static void ExitActiveToolPanelToMove(IReadOnlyList<SolidShape> resultShapes = null, bool isSelect = false)
        {
            SketchDrawingState_3DBaseState state = DrawingManager.SketchStateHandler?.CurrentState 
                as SketchDrawingState_3DBaseState;
            if (state != null && state is not Transform3DShape)
            {
                state.CompleteToolToMoveState(resultShapes, isSelect);
            }
        }
        
        /// <summary>
        /// Finds the hierarchy item at the given screen position, excluding one item.
        /// Returns (targetItem, dropZone) where dropZone indicates top/center/bottom of that item.
        /// </summary>
        public (HierarchyItemUI target, DropZoneType zone) GetDropInfo(Vector2 screenPos, HierarchyItemUI exclude)
        {
            // A null camera is what RectTransformUtility expects for a screen-space overlay
            // canvas.
            Camera cam = _rootCanvas != null ? _rootCanvas.worldCamera : null;

            // Individual items first (precise)
            foreach (var kvp in _shapeIdToItem)
            {
                HierarchyItemUI item = kvp.Value;
                if (item == null || item == exclude) continue;
                RectTransform itemRect = item.GetComponent<RectTransform>();
                if (itemRect == null) continue;

                if (RectTransformUtility.RectangleContainsScreenPoint(itemRect, screenPos, cam))
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(itemRect, screenPos, cam, out Vector2 local);
                    float height = itemRect.rect.height;
                    // Example: height 40 and local y 30 above yMin gives t = 0.75, which is the
                    // Top zone. The top and bottom 30% of an item mean insert above or below, and
                    // the middle 40% is Center.
                    float t = (local.y - itemRect.rect.yMin) / height; // 0 = bottom, 1 = top

                    if (t >= 0.7f) return (item, DropZoneType.Top);
                    if (t <= 0.3f) return (item, DropZoneType.Bottom);
                    return (item, DropZoneType.Center);
                }
            }

            // Wrapper borders — nearest edge (50/50 split)
            foreach (var kvp in _wrapperEdgeItems)
            {
                GameObject wrapperGO = kvp.Key;
                if (wrapperGO == null) continue;
                RectTransform wrapperRect = wrapperGO.GetComponent<RectTransform>();
                if (wrapperRect == null) continue;

                if (RectTransformUtility.RectangleContainsScreenPoint(wrapperRect, screenPos, cam))
                {
                    (int startID, int endID) = kvp.Value;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(wrapperRect, screenPos, cam, out Vector2 local);
                    float t = (local.y - wrapperRect.rect.yMin) / wrapperRect.rect.height;

                    // Upper half → above the topmost item in the group
                    if (t >= 0.5f && _shapeIdToItem.TryGetValue(startID, out HierarchyItemUI topItem) && topItem != exclude)
                        return (topItem, DropZoneType.Top);

                    // Otherwise → below the bottommost item in the group
                    if (_shapeIdToItem.TryGetValue(endID, out HierarchyItemUI bottomItem) && bottomItem != exclude)
                        return (bottomItem, DropZoneType.Bottom);
                }
            }

            return (null, DropZoneType.None);
        }

        /// <summary>
        /// Creates a ghost that follows the cursor during drag. Shows the shape
        /// name and is visually distinct from actual 3D geometry.
        /// </summary>
        public GameObject CreateDragGhost(string shapeName, Vector2 itemSize)
        {
            // At most one ghost exists. Starting a new drag removes any earlier one.
            DestroyDragGhost();

            if (_rootCanvas == null || _dragGhostPrefab == null) return null;

            _dragGhost = Instantiate(_dragGhostPrefab, _rootCanvas.transform);
            SetLayerRecursive(_dragGhost, gameObject.layer);
            // The ghost takes the source item's size, so it looks like the item being dragged.
            _dragGhost.GetComponent<RectTransform>().sizeDelta = itemSize;

            var label = _dragGhost.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null) label.text = shapeName;

            return _dragGhost;
        }

        public void UpdateDragGhostPosition(Vector2 screenPos)
        {
            if (_dragGhost == null || _rootCanvas == null) return;

            // Screen position is converted into the root canvas's local space. The ghost is
            // parented to the root canvas so it can move outside the scrolling content.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _rootCanvas.transform as RectTransform, screenPos, _rootCanvas.worldCamera, out Vector2 localPt);
            _dragGhost.GetComponent<RectTransform>().localPosition = localPt;
        }

        public void DestroyDragGhost()
        {
            if (_dragGhost != null)
            {
                Destroy(_dragGhost);
                _dragGhost = null;
            }
        }

        /// <summary>
        /// Shows a horizontal insertion indicator above or below the target item.
        /// </summary>
        public void ShowInsertionLine(RectTransform target, bool above)
        {
            if (_rootCanvas == null || target == null) return;

            // Created once on first use and reused for later drags. HideInsertionLine only
            // deactivates it.
            if (_insertionLine == null)
            {
                _insertionLine = new GameObject("InsertionLine");
                _insertionLine.transform.SetParent(_rootCanvas.transform, false);
                SetLayerRecursive(_insertionLine, gameObject.layer);

                var rect = _insertionLine.AddComponent<RectTransform>();
                // Width 0 is a placeholder. The width is set to match the target item each time it
                // is shown.
                rect.sizeDelta = new Vector2(0, 3);
                rect.pivot = new Vector2(0.5f, 0.5f);

                var image = _insertionLine.AddComponent<Image>();
                image.color = new Color(0.3f, 0.6f, 1f, 0.9f);
                // Non-raycast, so the line never intercepts pointer events from the items
                // underneath during a drag.
                image.raycastTarget = false;

                // Its own canvas with override sorting draws the line above the list items, even
                // though it is a child of the root canvas.
                var canvas = _insertionLine.AddComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingOrder = 998;
            }

            // Position at the target item's top or bottom edge
            Vector3[] corners = new Vector3[4];
            target.GetWorldCorners(corners);
            float edgeY = above ? corners[1].y : corners[0].y; // corners: 0=bottom-left, 1=top-left, 2=top-right, 3=bottom-right
            float centerX = (corners[0].x + corners[3].x) * 0.5f;

            var lineRect = _insertionLine.GetComponent<RectTransform>();
            var canvasRect = _rootCanvas.transform as RectTransform;

            // World → screen → canvas-local conversion places the line correctly on both overlay
            // and camera canvases.
            Vector3 worldPos = new Vector3(centerX, edgeY, corners[0].z);
            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_rootCanvas.worldCamera, worldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPos, _rootCanvas.worldCamera, out Vector2 localPos);
            lineRect.localPosition = localPos;

            // Match the target item's width
            Vector2 leftScreen = RectTransformUtility.WorldToScreenPoint(_rootCanvas.worldCamera, corners[0]);
            Vector2 rightScreen = RectTransformUtility.WorldToScreenPoint(_rootCanvas.worldCamera, corners[3]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, leftScreen, _rootCanvas.worldCamera, out Vector2 localLeft);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, rightScreen, _rootCanvas.worldCamera, out Vector2 localRight);
            lineRect.sizeDelta = new Vector2(localRight.x - localLeft.x, 3);

            _insertionLine.SetActive(true);
        }

        public void HideInsertionLine()
        {
            if (_insertionLine != null)
            {
                _insertionLine.SetActive(false);
            }
        }

        private GameObject CreateGroupWrapper()
        {
            // Wrappers are tracked in their own list, so ClearItems can destroy them separately
            // from the items they contain.
            GameObject wrapper = Instantiate(_groupWrapperPrefab, _contentParent);
            _groupWrappers.Add(wrapper);
            return wrapper;
        }

        private void ClearItems()
        {
            // Destroy takes effect at the end of the frame. The lists and maps are cleared right
            // away, so the rebuild that follows never reaches old items through them.
            foreach (GameObject item in _spawnedItems)
            {
                if (item != null)
                {
                    Destroy(item);
                }
            }

            _spawnedItems.Clear();
            _shapeIdToItem.Clear();

            foreach (GameObject wrapper in _groupWrappers)
            {
                if (wrapper != null)
                {
                    Destroy(wrapper);
                }
            }
            _groupWrappers.Clear();

            _wrapperEdgeItems.Clear();
            _wrapperMembers.Clear();
            _shapeIdToWrapper.Clear();
        }

        public void OnItemVisibilityToggled(int shapeID, SolidShape shape)
        {
            if (shape == null)
            {
                return;
            }

            // The clicked shape's state is captured once and applied to every group member.
            // Example: if the clicked shape is hidden and another member is visible, both become
            // visible. The group always ends up in one shared state.
            bool wasHidden = shape.IsHiddenByUser;

            // Collect all shape IDs whose visibility should be toggled together
            // (the clicked shape PLUS every member of its group, visible or not)
            List<(int id, SolidShape solid)> toToggle = new List<(int, SolidShape)>();
            foreach (SolidShape member in SketchGroupHelper.GetShapesIncludingGroup(shape))
            {
                if (member == null) continue;
                SolidShape memberSolid = member.GetComponent<SolidShape>();
                if (memberSolid == null) continue;
                SketchViewShape sketchShape = memberSolid.LocalSketchViewShape;
                if (sketchShape == null) continue;
                int memberID = sketchShape.dataModelShape.modelBase.shapeID;
                toToggle.Add((memberID, memberSolid));
            }

            // A shape not covered by the group helper still toggles on its own, using the ID
            // passed by its item.
            if (toToggle.Count == 0)
            {
                toToggle.Add((shapeID, shape));
            }

            // Apply toggle to every member — each goes together with the group
            foreach ((int memberID, SolidShape memberSolid) in toToggle)
            {
                memberSolid.SetUserVisibility(wasHidden);
                // The stored flag is the new hidden state, the opposite of wasHidden.
                // ResolveHidden reads it back on the next rebuild.
                PersistShapeHidden(memberID, !wasHidden);

                if (_shapeIdToItem.TryGetValue(memberID, out HierarchyItemUI itemUI))
                {
                    itemUI.SetVisibilityIcon(wasHidden);
                }
            }
        }

        private bool ResolveHidden(int shapeID)
        {
            if (SketchDesignDataHandler == null || SketchDesignDataHandler.LoadedDesign == null)
            {
                return false;
            }

            return SketchOtherDataHelper.IsShapeHidden(
                SketchDesignDataHandler.LoadedDesign.otherData, shapeID);
        }

        private void PersistShapeHidden(int shapeID, bool isHidden)
        {
            if (SketchDesignDataHandler == null)
            {
                return;
            }

            DesignInfo design = SketchDesignDataHandler.LoadedDesign;
            if (design == null)
            {
                return;
            }

            // The helper returns the updated otherData, which is assigned back to the design.
            // Renames below follow the same pattern.
            design.otherData = SketchOtherDataHelper.SetShapeHidden(design.otherData, shapeID, isHidden);
        }

        public void OnItemRenamed(int shapeID, string newName)
        {
            if (SketchDesignDataHandler == null)
            {
                return;
            }

            DesignInfo design = SketchDesignDataHandler.LoadedDesign;
            if (design == null)
            {
                return;
            }

            design.otherData = SketchOtherDataHelper.SetShapeDisplayName(
                design.otherData, shapeID, newName);
        }

        private ShapeCanvas GetShapeCanvas()
        {
            return SketchDesignDataHandler == null
                ? null
                : SketchDesignDataHandler.SketchShapeCanvas;
        }

        /// <summary>
        /// Instantiated UI takes the panel's layer, children included. Cameras that cull by layer
        /// then render it together with the panel.
        /// </summary>
        private static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
            {
                SetLayerRecursive(child.gameObject, layer);
            }
        }

        private void SyncSelectionToggles()
        {
            // Resolve which shape IDs should appear highlighted. A controller
            // gets priority because it restricts what's selectable.
            HashSet<int> selectedIds = new HashSet<int>();
            IReadOnlyCollection<int> controllerSelection = _activeController?.GetSelectedShapeIds();
            if (controllerSelection != null)
            {
                foreach (int id in controllerSelection)
                {
                    selectedIds.Add(id);
                }
            }
            else
            {
                foreach (SketchInteractableElement element in SketchInteractableSelection.Instance.SelectedObjects)
                {
                    if (element is not SketchSolidInteractable solidInteractable)
                    {
                        continue;
                    }

                    SketchViewShape sketchViewShape = solidInteractable.parentSolidShape?.LocalSketchViewShape;
                    if (sketchViewShape == null)
                    {
                        continue;
                    }

                    selectedIds.Add(sketchViewShape.dataModelShape.modelBase.shapeID);
                }
            }

            // Compute which wrappers should show their group overlay
            var groupsWithSelected = new HashSet<HierarchyGroupWrapper>();
            foreach (int shapeId in selectedIds)
            {
                if (_shapeIdToWrapper.TryGetValue(shapeId, out var wrapper))
                    groupsWithSelected.Add(wrapper);
            }

            // Update group wrapper overlay visibility
            foreach (var kvp in _wrapperMembers)
            {
                kvp.Key.SetSelectionOverlayVisible(groupsWithSelected.Contains(kvp.Key));
            }

            foreach (KeyValuePair<int, HierarchyItemUI> kvp in _shapeIdToItem)
            {
                bool isSelected = selectedIds.Contains(kvp.Key);
                HierarchyItemUI hierarchyItem = kvp.Value;
                hierarchyItem.SetSelectedWithoutNotify(isSelected);

                // Outline hidden when any group member is selected
                bool hasGroupSelection = _shapeIdToWrapper.TryGetValue(kvp.Key, out var myWrapper)
                    && groupsWithSelected.Contains(myWrapper);
                // Inside a selected group, only the group overlay shows. The item's own overlay is
                // suppressed, so the two highlights never stack.
                hierarchyItem.SetSelectionOverlayVisible(isSelected && !hasGroupSelection);

                // Show delete button when individually selected OR any group member selected
                hierarchyItem.SetActionButtonsVisible(isSelected || hasGroupSelection);

                // Hidden shapes rely on the outline pass for visual feedback
                if (hierarchyItem.BoundShape != null && hierarchyItem.BoundShape.IsHiddenByUser)
                {
                    if (isSelected)
                    {
                        ScreenSpaceOutlineEffect.RegisterSelectionOutline(hierarchyItem.BoundShape.AttachedMeshRenderer);
                    }
                    else
                    {
                        ScreenSpaceOutlineEffect.UnregisterSelectionOutline(hierarchyItem.BoundShape.AttachedMeshRenderer);
                    }
                }
            }
        }
    }
}
