/*
 * Drives one row of the sketch hierarchy list, bound to a single shape and reporting selection,
 * visibility, delete, rename and drop requests to the parent panel. The panel fills the row
 * through Bind, which resets every listener and flag so pooled rows can be reused, and it pushes
 * selection back without echoing. Pointer handlers split a press three ways: a quick tap, a
 * double-tap that focuses the camera, or a hold. A press held long enough turns into a reorder or
 * grouping drag, and a short one becomes a scroll of the surrounding ScrollRect. Drops above or
 * below a row reorder and ungroup the shape, and drops on a row's centre group the two shapes
 * through undoable actions.
 */
using TMPro;
using CyneRa.Actions;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.Cam;
using Sketch.Core.FSM;
using Sketch.UI.ContextWheel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Sketch.UI.Hierarchy
{
    /// <summary>
    ///     Individual item in the hierarchy list.
    ///     Uses a row-level Toggle (whole row is clickable).
    ///     The Toggle drives selection; the sketch canvas pushes state back via SetSelectedWithoutNotify.
    /// </summary>
    public class HierarchyItemUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, 
        IPointerDownHandler, IPointerUpHandler, IInitializePotentialDragHandler
    {
        //  Inspector references 

        [SerializeField] private TextMeshProUGUI _nameText;
        /// <summary>
        /// Whole-row toggle; its value changes reach the panel only through OnToggleChanged, which
        /// filters out syncs, drags and renames.
        /// </summary>
        [SerializeField] private Toggle _selectToggle;
        [SerializeField] private Image _background;

        /// <summary>
        /// Hidden except during rename, when it replaces _nameText in place.
        /// </summary>
        [SerializeField] private TMP_InputField _nameInput;
        [SerializeField] private Button _deleteButton;
        [SerializeField] private Button _visibilityButton;
        [SerializeField] private Button _renameButton;
        [SerializeField] private Image _visibilityIcon;
        [SerializeField] private Sprite _eyeOpenSprite;
        [SerializeField] private Sprite _eyeClosedSprite;

        /// <summary>
        /// Shown or hidden by the panel, separately from the toggle state; Bind always hides it.
        /// </summary>
        [SerializeField] private GameObject _selectionOverlay;

        [SerializeField] private Color _visibleTextColor;
        [SerializeField] private Color _hiddenTextColor;

        [Header("Hold-to-drag indicator")]
        [Tooltip("Grey fill overlay (an Image with Image Type = Filled) authored in the prefab. " +
                 "Its fillAmount grows 0->1 while the row is held, hinting that holding starts a drag.")]
        [SerializeField] private Image _holdProgressFill;

        /// <summary>
        /// With the default 0.08 s delay and the 0.3 s drag threshold, the fill first appears at
        /// about 0.08 / 0.3 ≈ 27% and then grows to full.
        /// </summary>
        [Tooltip("Seconds to wait before showing the fill, so quick selection taps don't flash it.")]
        [SerializeField] private float _holdIndicatorShowDelay = 0.08f;

        //  State 

        private SolidShape _boundShape;
        /// <summary>
        /// Receives every request from this row; when null, the handlers quietly do nothing.
        /// </summary>
        private SketchHierarchyPanel _parentPanel;
        /// <summary>
        /// Set only while SetSelectedWithoutNotify writes the toggle, so OnToggleChanged can tell a
        /// scene sync from a user tap.
        /// </summary>
        private bool _isSyncingFromScene;
        private bool _isDragging;
        private bool _isRenaming;
        /// <summary>
        /// Set to -1 by Bind. Since unscaledTime is never negative, now - (-1) is at least 1, so
        /// the first tap can never count as a double-tap.
        /// </summary>
        private float _lastClickTime;
        private string _originalName;
        private Color _defaultBackgroundColor;
        private bool _dimmed; // Locked by active group isolation — shows eye/delete but blocks interaction
        
        /// <summary>
        /// Two taps count as a double-tap when the second lands no more than this many unscaled
        /// seconds after the first.
        /// </summary>
        private const float DoubleTapThreshold = 0.3f;
        /// <summary>
        /// Also the length of the fill animation, so the fill reaches full at the moment a drag
        /// would be accepted.
        /// </summary>
        private const float HoldToDragThreshold = 0.3f;
        
        // Hold-to-drag clock. Starts on pointer-down, reset on pointer-up.
        private float _pointerDownTime = -1f;
        
        private static readonly Color DropTargetColor = new Color(0.4f, 0.8f, 0.4f, 1f);
        /// <summary>
        /// Row and zone most recently given drop feedback; OnDrag compares against them so feedback
        /// changes only when one of them changes.
        /// </summary>
        private HierarchyItemUI _currentHighlightedTarget;
        private DropZoneType _currentZone;

        /// <summary>
        /// Found lazily in OnInitializePotentialDrag and reused for every later press.
        /// </summary>
        private ScrollRect _ancestorScrollRect;
        private bool _scrollRectLookedUp;
        
        /// <summary>
        /// True while a short press has been passed to the ScrollRect; from then on OnDrag and
        /// OnEndDrag forward events there, and IsHolding reports false.
        /// </summary>
        private bool _scrollHandoff;
        
        /// <summary>
        /// Handle to the running fill animation so a new press or a reset can stop it.
        /// </summary>
        private Coroutine _holdIndicatorRoutine;
        
        public SolidShape BoundShape => _boundShape;
        public int ShapeID { get; private set; }

        //  Public API 

        public void Bind(string displayName, SolidShape shape, SketchHierarchyPanel panel, int shapeID)
        {
            // Every piece of per-binding state is reset here, because rows may be recycled from a
            // pool and could otherwise keep flags from a previous shape.
            _boundShape = shape;
            _parentPanel = panel;
            ShapeID = shapeID;
            _isRenaming = false;
            _lastClickTime = -1f;
            _isDragging = false;
            // Clears any press timing or fill left over from earlier use of this row.
            ResetHoldState();

            if (_nameText != null)
            {
                _nameText.text = displayName;
                _nameText.gameObject.SetActive(true);
            }

            // Falls back to an Image on the row itself. The colour read here becomes the colour
            // that SetDropTargetHighlight(false) restores.
            if (_background == null)
                _background = GetComponent<Image>();

            if (_background != null)
                _defaultBackgroundColor = _background.color;

            // Always update toggle listener — _boundShape may null on pooled items
            if (_selectToggle != null)
            {
                // Listeners are removed before adding so that rebinding a pooled row never stacks
                // handlers; the toggle is cleared without firing.
                _selectToggle.onValueChanged.RemoveAllListeners();
                _selectToggle.SetIsOnWithoutNotify(false);
                _selectToggle.onValueChanged.AddListener(OnToggleChanged);
            }

            // Update rename input listeners
            if (_nameInput != null)
            {
                _nameInput.gameObject.SetActive(false);
                // Deselect is routed to the same handler as submit, so clicking away commits the
                // edit. OnRenameSubmit's _isRenaming guard stops a submit followed by a deselect
                // from applying twice.
                _nameInput.onSubmit.RemoveAllListeners();
                _nameInput.onDeselect.RemoveAllListeners();
                _nameInput.onSubmit.AddListener(OnRenameSubmit);
                _nameInput.onDeselect.AddListener(OnRenameSubmit);
            }
            
            // Update delete button listener
            if (_deleteButton != null)
            {
                _deleteButton.onClick.RemoveAllListeners();
                _deleteButton.onClick.AddListener(OnDeleteClicked);
            }
            
            // Update rename button listener
            if (_renameButton != null)
            {
                _renameButton.onClick.RemoveAllListeners();
                _renameButton.onClick.AddListener(EnterRenameMode);
            }
            
            // Update visibility button listener
            if (_visibilityButton != null)
            {
                _visibilityButton.onClick.RemoveAllListeners();
                _visibilityButton.onClick.AddListener(OnVisibilityClicked);
            }
            
            // Rows always start with no overlay, no action buttons and no dim lock; the panel
            // reapplies state after binding.
            SetSelectionOverlayVisible(false);
            // Always hide action buttons on bind
            SetActionButtonsVisible(false);
            SetDimmed(false);
        }

        /// <summary>
        /// Turning dimming off leaves the visibility icon as it was; only turning it on forces the
        /// closed-eye icon.
        /// </summary>
        public void SetDimmed(bool dimmed)
        {
            _dimmed = dimmed;
            if (dimmed)
            {
                // Show filled eye (hidden) since the group is hidden by isolation
                SetVisibilityIcon(false);
            }
        }

        /// <summary>
        /// Assigning isOn fires onValueChanged. The flag makes OnToggleChanged return at once, so
        /// scene-driven selection is never sent back to the panel.
        /// </summary>
        public void SetSelectedWithoutNotify(bool isSelected)
        {
            if (_selectToggle != null)
            {
                _isSyncingFromScene = true;
                _selectToggle.isOn = isSelected;
                _isSyncingFromScene = false;
            }
        }

        public void SetSelectionOverlayVisible(bool visible)
        {
            if (_selectionOverlay != null)
                _selectionOverlay.SetActive(visible);
        }

        /// <summary>
        /// A dimmed row always ends with both buttons hidden, whatever the caller asks for.
        /// </summary>
        public void SetActionButtonsVisible(bool visible)
        {
            // Keep hidden when dimmed (group-isolation lock)
            if (_dimmed)
                visible = false;

            if (_deleteButton != null)
                _deleteButton.gameObject.SetActive(visible);
            if (_renameButton != null)
                _renameButton.gameObject.SetActive(visible);
        }
        
        /// <summary>
        /// Only Center drops highlight a row; ClearDragFeedback undoes it.
        /// </summary>
        public void SetDropTargetHighlight(bool highlighted)
        {
            if (_background != null)
            {
                _background.color = highlighted ? DropTargetColor : _defaultBackgroundColor;
            }
        }
        //  Event handlers 

        private void OnToggleChanged(bool isOn)
        {
            // Ignores syncs from the scene, toggle changes caused by a drag, and taps while the
            // name field is open.
            if (_isSyncingFromScene || _isDragging || _isRenaming) return;

            // Undoes the user's toggle silently, without firing, so a dimmed row never appears
            // selected.
            if (_dimmed)
            {
                // Revert to unselected — no action allowed on dimmed items
                if (_selectToggle != null)
                    _selectToggle.SetIsOnWithoutNotify(false);
                return;
            }

            if (_parentPanel != null && _boundShape != null)
                _parentPanel.OnItemSelectToggled(_boundShape, isOn);
        }

        /// <summary>
        /// The name text is recoloured only when a visibility icon is assigned.
        /// </summary>
        public void SetVisibilityIcon(bool isVisible)
        {
            if (_visibilityIcon != null)
            {
                _visibilityIcon.sprite = isVisible ? _eyeOpenSprite : _eyeClosedSprite;
                _nameText.color = isVisible ? _visibleTextColor : _hiddenTextColor;
            }
        }

        /// <summary>
        /// On a dimmed row, clicks on visibility, delete, rename or the row itself all go to
        /// OnDimmedItemClicked in place of their own action.
        /// </summary>
        private void OnVisibilityClicked()
        {
            if (_dimmed)
            {
                // Forward to the panel
                _parentPanel?.OnDimmedItemClicked(_boundShape);
                return;
            }

            if (_parentPanel != null && (_boundShape != null))
                _parentPanel.OnItemVisibilityToggled(ShapeID, _boundShape);
        }

        private void OnDeleteClicked()
        {
            if (_dimmed)
            {
                _parentPanel?.OnDimmedItemClicked(_boundShape);
                return;
            }

            if (_parentPanel != null && (_boundShape != null))
                _parentPanel.RequestDeleteShape(_boundShape);
        }

        /// <summary>
        /// Focuses only when the current camera state is the stereo orbit state; under any other
        /// state nothing happens.
        /// </summary>
        private void FocusOnBoundShape()
        {
            if (_boundShape == null) return;
            var orbitState = SketchCameraManager.Instance?.CamController?.CurrentState as SketchStereoOrbitCameraState;
            orbitState?.FocusOnShape(_boundShape);
        }

        /// <summary>
        /// Selection itself is handled by the Toggle. This handler only detects double-taps, so a
        /// single tap just records its time.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_isDragging || _isRenaming) return;

            if (_dimmed)
            {
                _parentPanel?.OnDimmedItemClicked(_boundShape);
                return;
            }

            float now = Time.unscaledTime;
            // Example: taps at 10.00 and 10.25 give 0.25 ≤ 0.3, so the camera focuses. Taps at
            // 10.00 and 10.35 give 0.35, so the second tap becomes a new first tap.
            if ((now - _lastClickTime) <= DoubleTapThreshold)
            {
                // Double-tap: focus the camera on the shape, then clear the UI selection.
                _lastClickTime = -1f;
                // The time is reset before focusing, so a third quick tap starts a new pair and
                // does not trigger a second focus.
                FocusOnBoundShape();
                EventSystem.current?.SetSelectedGameObject(null);
                return;
            }

            _lastClickTime = now;
        }

        //  Rename 

        private void EnterRenameMode()
        {
            if (_dimmed)
            {
                _parentPanel?.OnDimmedItemClicked(_boundShape);
                return;
            }

            // Needs both the label and the input field; without either one, rename is unavailable.
            if (_nameInput == null || _nameText == null)
                return;

            // While this is true, toggle changes, clicks, presses and drags are ignored.
            _isRenaming = true;
            _originalName = _nameText.text;

            _nameText.gameObject.SetActive(false);
            _nameInput.gameObject.SetActive(true);
            _nameInput.text = _originalName;

            // Activating the field and selecting it gives it keyboard focus, so typing starts at
            // once.
            _nameInput.ActivateInputField();
            _nameInput.Select();
        }

        private void OnRenameSubmit(string newName)
        {
            // Returns when no rename is active, so a deselect that arrives after submit, or a
            // submit before rename mode, does nothing.
            if (!_isRenaming) return;

            _isRenaming = false;
            if (_nameInput != null) _nameInput.gameObject.SetActive(false);
            if (_nameText != null) _nameText.gameObject.SetActive(true);

            // Whitespace-only input becomes empty; other input has its outer spaces trimmed, so "
            // Box " is stored as "Box".
            string trimmed = string.IsNullOrWhiteSpace(newName) ? "" : newName.Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                // Revert to original GameObject name
                if (_boundShape != null)
                    _nameText.text = _boundShape.gameObject.name;
                // An empty name is still reported, with "", and the label falls back to the
                // shape's GameObject name.
                _parentPanel?.OnItemRenamed(ShapeID, "");
            }
            else
            {
                _nameText.text = trimmed;
                _parentPanel?.OnItemRenamed(ShapeID, trimmed);
            }
        }
        
        /// <summary>
        /// Unity calls this when a drag is detected but before OnBeginDrag, so the ScrollRect is
        /// known by the time a handoff may be needed.
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // Look the ScrollRect up once; it doesn't move relative to the row.
            if (!_scrollRectLookedUp)
            {
                _ancestorScrollRect = GetComponentInParent<ScrollRect>();
                _scrollRectLookedUp = true;
            }
        }
        
        /// <summary>
        /// A press counts as a hold only while it is timed and has not yet become a drag, a rename
        /// or a scroll handoff; the fill coroutine polls this every frame.
        /// </summary>
        private bool IsHolding() => _pointerDownTime >= 0f && !_isDragging && !_isRenaming && !_scrollHandoff;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_dimmed || _isRenaming) return; // dimmed rows own the click; rename owns the text field
            // Unscaled time keeps the hold and double-tap timing independent of Time.timeScale.
            _pointerDownTime = Time.unscaledTime;
            _scrollHandoff = false;
            StartHoldIndicator();
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
            ResetHoldState();
        }

        /// <summary>
        /// Called on bind, on pointer-up and at the end of a drag, so a released or finished press
        /// never leaves a running clock or a visible fill.
        /// </summary>
        private void ResetHoldState()
        {
            _pointerDownTime = -1f;
            _scrollHandoff = false;
            StopHoldIndicator();
        }

        // The indicator is a lerp driven by _pointerDownTime. It waits out a
        // short grace period first — a plain tap or a fast scroll flick should
        // look untouched — then grows the fill from 0 to full over the remaining
        // hold time. The IEnumerator reads live state, so if the press is cancelled
        // or the finger drifts away and becomes a scroll it stops without cleanup
        // bookkeeping.
        private void StartHoldIndicator()
        {
            if (_holdProgressFill == null)
                return;

            // Stops a coroutine still running from an earlier press before starting a new one.
            if (_holdIndicatorRoutine != null)
                StopCoroutine(_holdIndicatorRoutine);
            _holdIndicatorRoutine = StartCoroutine(HoldIndicatorRoutine());
        }

        private void StopHoldIndicator()
        {
            if (_holdIndicatorRoutine != null)
            {
                StopCoroutine(_holdIndicatorRoutine);
                _holdIndicatorRoutine = null;
            }
            HideHoldIndicator();
        }

        private IEnumerator HoldIndicatorRoutine()
        {
            // Waits out the show delay, polling each frame; a release or a handoff during the wait
            // ends the routine before anything is shown.
            while (IsHolding() && (Time.unscaledTime - _pointerDownTime) < _holdIndicatorShowDelay)
                yield return null;

            if (!IsHolding())
                yield break;

            _holdProgressFill.gameObject.SetActive(true);

            while (IsHolding())
            {
                // Example: pressed at 2.00; at 2.15 progress is 0.15 / 0.3 = 0.5, and at 2.30 it
                // clamps to 1.
                float progress = Mathf.Clamp01((Time.unscaledTime - _pointerDownTime) / HoldToDragThreshold);
                _holdProgressFill.fillAmount = progress;
                if (progress >= 1f)
                    yield break; // full, and still holding — the drag will start next
                yield return null;
            }
        }

        private void HideHoldIndicator()
        {
            if (_holdProgressFill == null)
                return;
            _holdProgressFill.fillAmount = 0f;
            if (_holdProgressFill.gameObject.activeSelf)
                _holdProgressFill.gameObject.SetActive(false);
        }

        /// <summary>
        /// Needs a recorded press, so a drag that starts without one always goes to the ScrollRect.
        /// That is the case on dimmed rows and during rename, where OnPointerDown returns early.
        /// </summary>
        private bool HasHeldLongEnough()
        {
            return _pointerDownTime >= 0f && (Time.unscaledTime - _pointerDownTime) >= HoldToDragThreshold;
        }
        
        /// <summary>
        /// Example: pressed at 5.00. A drag beginning at 5.20 (0.2 s) scrolls the list, and one
        /// beginning at 5.35 starts a reorder or group drag.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_parentPanel == null || _boundShape == null || _isRenaming) return;

            // Hand off to the ancestor ScrollRect if we haven't been held down long enough
            if (!HasHeldLongEnough())
            {
                // Without a ScrollRect the handoff flag stays false and _isDragging is never set,
                // so the later drag events are ignored.
                if (_ancestorScrollRect != null)
                {
                    _scrollHandoff = true;
                    // Re-sends the begin-drag event to the ScrollRect, which then drives the
                    // scroll from the events forwarded in OnDrag and OnEndDrag.
                    ExecuteEvents.Execute(_ancestorScrollRect.gameObject, eventData, ExecuteEvents.beginDragHandler);
                }
                StopHoldIndicator();
                return;
            }

            // Setting this also makes IsHolding false and causes OnToggleChanged to ignore
            // changes, so a toggle change during the drag cannot select the row.
            _isDragging = true;
            StopHoldIndicator();

            var rectTransform = GetComponent<RectTransform>();
            Vector2 size = rectTransform.rect.size;
            // The ghost uses the row's current size and its visible label, falling back to the
            // GameObject name.
            _parentPanel.CreateDragGhost(_nameText != null ? _nameText.text : _boundShape.gameObject.name, size);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_scrollHandoff)
            {
                if (_ancestorScrollRect != null)
                    ExecuteEvents.Execute(_ancestorScrollRect.gameObject, eventData, ExecuteEvents.dragHandler);
                return;
            }

            if (!_isDragging || _parentPanel == null) return;

            _parentPanel.UpdateDragGhostPosition(eventData.position);

            // The panel chooses the row under the pointer and the zone within it; this row is
            // passed so the panel can tell which row is being dragged.
            var (targetItem, zone) = _parentPanel.GetDropInfo(eventData.position, this);

            // Feedback is rebuilt only when the target or zone changes, so a steady hover does not
            // redo the highlight every frame.
            if (targetItem != _currentHighlightedTarget || zone != _currentZone)
            {
                ClearDragFeedback();

                _currentHighlightedTarget = targetItem;
                _currentZone = zone;

                if (targetItem != null)
                {
                    switch (zone)
                    {
                        case DropZoneType.Center:
                            targetItem.SetDropTargetHighlight(true);
                            break;
                        case DropZoneType.Top:
                            // Top shows the insertion line with true and Bottom with false,
                            // marking which edge of the target row the drop would land on.
                            _parentPanel.ShowInsertionLine(targetItem.GetComponent<RectTransform>(), true);
                            break;
                        case DropZoneType.Bottom:
                            _parentPanel.ShowInsertionLine(targetItem.GetComponent<RectTransform>(), false);
                            break;
                    }
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_scrollHandoff)
            {
                if (_ancestorScrollRect != null)
                    ExecuteEvents.Execute(_ancestorScrollRect.gameObject, eventData, ExecuteEvents.endDragHandler);
                ResetHoldState();
                return;
            }

            // Ends here when no item drag was started, for example when no ScrollRect was found.
            if (!_isDragging) return;
            _isDragging = false;
            ResetHoldState();

            ClearDragFeedback();
            // ClearDragFeedback clears the stored target, so the drop target is looked up again at
            // the release position.
            _parentPanel.DestroyDragGhost();

            var (targetItem, zone) = _parentPanel.GetDropInfo(eventData.position, this);

            // Releasing over empty space or an unbound row does nothing beyond clearing the
            // feedback.
            if (targetItem == null || targetItem.BoundShape == null)
                return;

            var dataHandler = DrawingManager.SketchDesignDataHandler;
            var shapeCanvas = dataHandler != null ? dataHandler.SketchShapeCanvas : null;

            switch (zone)
            {
                case DropZoneType.Top:
                case DropZoneType.Bottom:
                    // Grouping is checked before the ungroup so the later branch still knows
                    // whether the shape had been grouped.
                    bool wasGrouped = SketchGroupHelper.IsShapeGrouped(_boundShape);
                    if (wasGrouped && shapeCanvas != null)
                        UngroupShapeViaAction(_boundShape, shapeCanvas);

                    // Reorders by ID, placing the shape before the target for Top and after it for
                    // Bottom. The scene selection is then cleared.
                    _parentPanel.ReorderItem(ShapeID, targetItem.ShapeID, zone == DropZoneType.Top);
                    SketchInteractableElement.SetSelectedObjects(null, false);

                    if (wasGrouped)
                        SketchHierarchyPanel.ExitActiveToolPanelToMove(null, false);
                    break;

                case DropZoneType.Center:
                    // Without a data handler or shape canvas, a centre drop does nothing.
                    if (shapeCanvas != null)
                    {
                        GroupShapeWithViaAction(_boundShape, targetItem.BoundShape, shapeCanvas);

                        // Select the full resulting group so the move tool can move it together
                        var groupShapes = SketchGroupHelper.GetShapesIncludingGroup(targetItem.BoundShape);
                        var groupInteractables = new List<SketchInteractableElement>();
                        foreach (var s in groupShapes)
                        {
                            if (s != null && s.AttachedSketchInteractable != null)
                                groupInteractables.Add(s.AttachedSketchInteractable);
                        }
                        if (groupInteractables.Count > 0)
                            SketchInteractableElement.SetSelectedObjects(groupInteractables, false);

                        SketchHierarchyPanel.ExitActiveToolPanelToMove(groupShapes, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes one shape from its group through an undoable action. A shape with no viewer or
        /// no group ID is left untouched.
        /// </summary>
        private void UngroupShapeViaAction(SolidShape shape, SketchShapeCanvas shapeCanvas)
        {
            var shapeViewer = shape.LocalSketchViewShape;
            if (shapeViewer == null)
                return;

            string guid = shapeViewer.dataModelShape.modelBase.groupUID;
            if (string.IsNullOrEmpty(guid))
                return;

            // When the leaving shape is its group's King, a new King is assigned first so the
            // group keeps one after the shape leaves.
            if (shapeViewer.dataModelShape.modelBase.isGroupKing)
                SketchGroupHelper.AssignNewGroupKing(guid, shape);

            // Recorded in history and announced only when the first element of InstantExecute's
            // result is true.
            var ungroupAction = new StereoAction_Ungroup(new List<SolidShape> { shape }, shapeCanvas);
            if (ungroupAction.InstantExecute().Item1)
            {
                ungroupAction.ApplyToHistory();
                ungroupAction.NotifyChanges();
            }

            // Dissolve group if only one shape left
            var remainingInGroup = SketchGroupHelper.GetAllShapesInGroup(guid);
            // Example: A leaves {A, B}; if the helper then reports only B, B is ungrouped too, so
            // no one-member group remains.
            if (remainingInGroup.Count == 1)
            {
                var dissolveAction = new StereoAction_Ungroup(new List<SolidShape> { remainingInGroup[0] }, shapeCanvas);
                if (dissolveAction.InstantExecute().Item1)
                {
                    dissolveAction.ApplyToHistory();
                    dissolveAction.NotifyChanges();
                }
            }

            // Raised whether or not the actions succeeded.
            SketchDrawingState_Group.OnGroupMembershipChanged?.Invoke();
        }

        /// <summary>
        /// Merges the dragged shape, or its whole group, into the target's group, or into a new
        /// group when the target has none.
        /// </summary>
        private void GroupShapeWithViaAction(SolidShape shapeToGroup, SolidShape targetShape, SketchShapeCanvas shapeCanvas)
        {
            // Dropping a shape on itself, or on a shape already in the same group, changes
            // nothing.
            if (shapeToGroup == targetShape) return;

            SketchViewShape viewerA = shapeToGroup.LocalSketchViewShape;
            SketchViewShape viewerB = targetShape.LocalSketchViewShape;
            if (viewerA == null || viewerB == null) return;

            string guidA = viewerA.dataModelShape.modelBase.groupUID;
            string guidB = viewerB.dataModelShape.modelBase.groupUID;

            // Two ungrouped shapes both have empty IDs; the IsNullOrEmpty check lets that case go
            // on to form a new group.
            if (!string.IsNullOrEmpty(guidB) && guidB == guidA) return;

            List<SolidShape> listA = string.IsNullOrEmpty(guidA)
                ? new List<SolidShape> { shapeToGroup }
                : SketchGroupHelper.GetAllShapesInGroup(guidA);

            List<SolidShape> listB = string.IsNullOrEmpty(guidB)
                ? new List<SolidShape> { targetShape }
                : SketchGroupHelper.GetAllShapesInGroup(guidB);

            // Target goes first so it becomes King (index 0)
            var orderedList = new List<SolidShape> { targetShape };
            // Example: target T in {T, U} and dragged A in {A, B} give [T, U, A, B] under T's
            // group ID. Two ungrouped shapes give [T, A] under a new ID.
            foreach (var s in listB)
                if (s != targetShape) orderedList.Add(s);
            foreach (var s in listA)
                if (!orderedList.Contains(s)) orderedList.Add(s);

            // Keeps the target's group ID when it has one, so the dragged shapes join that group;
            // otherwise a new ID is generated.
            string finalGuid = guidB;
            if (string.IsNullOrEmpty(finalGuid)) finalGuid = SocialManager.Instance.GenerateGUID();

            // The group action is recorded in history only when it reports success.
            var groupAction = new StereoAction_Group(orderedList, finalGuid, shapeCanvas);
            if (groupAction.InstantExecute().Item1)
            {
                groupAction.ApplyToHistory();
                groupAction.NotifyChanges();
            }

            SketchDrawingState_Group.OnGroupMembershipChanged?.Invoke();
        }
        
        private void ClearDragFeedback()
        {
            // Only Center feedback tints a row, so the background is reset only in that zone; the
            // insertion line is always hidden.
            if (_currentHighlightedTarget != null && _currentZone == DropZoneType.Center)
                _currentHighlightedTarget.SetDropTargetHighlight(false);
            _parentPanel.HideInsertionLine();
            _currentHighlightedTarget = null;
            _currentZone = DropZoneType.None;
        }
    }
}
