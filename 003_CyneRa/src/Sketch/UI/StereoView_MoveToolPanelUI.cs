/*
 * Unity panel that shows the selected solid shape's position in three axis fields and moves it,
 * with its group, when a value is typed or an axis reset is clicked. The selection comes from
 * VisualEntity.OnSelectionChanged or, on enable, from SketchInteractableSelection. The chosen
 * shape's transform-changed event refreshes the fields. Each edit reads a displayed position (a
 * bounds centre expressed in a display frame), replaces one axis, rotates the difference back into
 * a world delta and passes it to MoveShapeWithUndo on every target shape. The panel also keeps two
 * ruler-reference toggles in step through a shared named event, and publishes a clamped move step.
 * OnEnable subscribes to outside events and OnDisable removes those subscriptions, while InitUI
 * wires the panel's own controls.
 */
using System.Collections.Generic;
using RuntimeGizmos;
using Custom.ColorToggleVisual;
using Custom.PriorityEventService;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using Sketch.UI.Core;
using Sketch.UI.ContextWheel;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Move-tool position editor. Reads/writes the selected SolidShape's position via MoveShapeWithUndo.
    /// Numbers display in the active unit.
    /// </summary>
    public class StereoView_MoveToolPanelUI : ScalablePanelUIBase
    {
        /// <summary>
        /// The three position fields hold values in the active display unit with two decimals. Axis
        /// index 0, 1 and 2 map to x, y and z in both the submit handlers and ResetAxis.
        /// </summary>
        [Header("Move Tool UI Components")]
        [SerializeField] private TMP_InputField _inputXField;
        [SerializeField] private TMP_InputField _inputYField;
        [SerializeField] private TMP_InputField _inputZField;

        [Header("Reset Buttons")]
        [Tooltip("Resets the X position to 0 when clicked.")]
        [SerializeField] private Button _resetXButton;

        [Tooltip("Resets the Y position to 0 when clicked.")]
        [SerializeField] private Button _resetYButton;

        [Tooltip("Resets the Z position to 0 when clicked.")]
        [SerializeField] private Button _resetZButton;

        [Header("Move Step")]
        [Tooltip("Numeric input for the move step. Unit-agnostic: used as-is, so swapping units does not rescale it.")]
        [SerializeField] private TMP_InputField _moveStepInput;

        [Tooltip("Suffix label that follows the move step input (e.g. 'cm' or 'mm'). Updated from DrawingManager.GetUnitSuffix().")]
        [SerializeField] private TextMeshProUGUI _moveStepUnitSuffix;

        [Header("Ruler Reference Toggles")]
        [Tooltip("Shape-reference toggle for ruler measurements. Mirrors the right-toolbar reference group.")]
        [SerializeField] private Toggle _localCoordinateToggle;

        [Tooltip("Grid-reference toggle for ruler measurements. Mirrors the right-toolbar reference group.")]
        [SerializeField] private Toggle _worldCoordinateToggle;

        [Tooltip("Color visuals on the Shape toggle. Refreshed after SetIsOnWithoutNotify since that path doesn't fire onValueChanged.")]
        [SerializeField] private ColorToggleVisual _localCoordinateVisual;

        [Tooltip("Color visuals on the Grid toggle. Refreshed after SetIsOnWithoutNotify since that path doesn't fire onValueChanged.")]
        [SerializeField] private ColorToggleVisual _worldCoordinateVisual;

        /// <summary>
        /// BroadcastMoveStep clamps the parsed step into this range, so typing 0.001 sends 0.01 and
        /// typing 25 sends 10.
        /// </summary>
        private const float MinMoveStep = 0.01f;
        private const float MaxMoveStep = 10f;

        /// <summary>
        /// Only this shape has OnTransformChangedListener subscribed. Every path that replaces or
        /// clears it unsubscribes first, and group targets are looked up from it.
        /// </summary>
        public SolidShape SelectedSolidShape { get; private set; }
        /// <summary>
        /// This field is found lazily by EnsureTransformGizmo3D. While it is null, each call
        /// searches the scene again.
        /// </summary>
        private TransformGizmo3D _transformGizmo3D;

        /// <summary>
        /// Each remove-then-add pair leaves exactly one subscription even if OnEnable runs again.
        /// SyncCurrentSelection runs last because selection events are not received while the panel
        /// is disabled, so a selection made in that time is picked up here.
        /// </summary>
        void OnEnable()
        {
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;

            EnsureTransformGizmo3D();

            SketchEventService.RemoveListener("SketchEvent_RulerCoordinateSpaceChanged", OnExternalReferenceModeChanged);
            SketchEventService.AddListener("SketchEvent_RulerCoordinateSpaceChanged", OnExternalReferenceModeChanged);

            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;

            EnsureDefaultReferenceMode();
            RefreshReferenceToggleVisuals();
            RefreshMoveStepUnitSuffix();
            InitialiseMoveStepInput();
            SyncCurrentSelection();
        }

        /// <summary>
        /// Clears the selected shape after unsubscribing, so a disabled panel keeps no transform
        /// subscription and shows no stale target.
        /// </summary>
        void OnDisable()
        {
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            SketchEventService.RemoveListener("SketchEvent_RulerCoordinateSpaceChanged", OnExternalReferenceModeChanged);
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            if (SelectedSolidShape != null)
            {
                SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                SelectedSolidShape = null;
            }
        }

        /// <summary>
        /// The three position fields are used without null checks here, while the toggles, reset
        /// buttons and step input are optional and skipped when unassigned.
        /// </summary>
        protected override void InitUI()
        {
            //Submit When typing done
            _inputXField.onSubmit.AddListener(delegate (string intputStr) { OnPositionInputSubmit(intputStr, 0); });
            // Deselect also submits, so clicking away commits the value just like pressing Enter.
            // It can submit the same value twice, which is harmless because text matching the
            // shown value is skipped.
            _inputXField.onDeselect.AddListener(delegate (string intputStr) { OnPositionInputSubmit(intputStr, 0); });

            _inputYField.onSubmit.AddListener(delegate (string intputStr) { OnPositionInputSubmit(intputStr, 1); });
            _inputYField.onDeselect.AddListener(delegate (string intputStr) { OnPositionInputSubmit(intputStr, 1); });

            _inputZField.onSubmit.AddListener(delegate (string intputStr) { OnPositionInputSubmit(intputStr, 2); });
            _inputZField.onDeselect.AddListener(delegate (string intputStr) { OnPositionInputSubmit(intputStr, 2); });

            // Ruler reference toggles. Subscribe once here (UI lifetime) so the
            // toggles work even when the panel is opened outside the ruler flow.
            if (_localCoordinateToggle != null)
            {
                // Removing before adding keeps a single handler if InitUI is called more than
                // once.
                _localCoordinateToggle.onValueChanged.RemoveListener(OnLocalToggleClicked);
                _localCoordinateToggle.onValueChanged.AddListener(OnLocalToggleClicked);
            }
            if (_worldCoordinateToggle != null)
            {
                _worldCoordinateToggle.onValueChanged.RemoveListener(OnWorldToggleClicked);
                _worldCoordinateToggle.onValueChanged.AddListener(OnWorldToggleClicked);
            }

            if (_resetXButton != null)
            {
                _resetXButton.onClick.RemoveListener(OnResetXClicked);
                _resetXButton.onClick.AddListener(OnResetXClicked);
            }
            if (_resetYButton != null)
            {
                _resetYButton.onClick.RemoveListener(OnResetYClicked);
                _resetYButton.onClick.AddListener(OnResetYClicked);
            }
            if (_resetZButton != null)
            {
                _resetZButton.onClick.RemoveListener(OnResetZClicked);
                _resetZButton.onClick.AddListener(OnResetZClicked);
            }

            if (_moveStepInput != null)
            {
                // The step is broadcast when editing ends, not on every keystroke, so partial text
                // such as "0." is never parsed.
                _moveStepInput.onEndEdit.RemoveListener(OnMoveStepInputChanged);
                _moveStepInput.onEndEdit.AddListener(OnMoveStepInputChanged);
            }
        }

        /// <summary>
        /// Text that cannot be parsed becomes NaN. Because any comparison with NaN is false, NaN
        /// fails the 500 check below and takes the error branch, so typing "abc" shows the toast
        /// and restores the fields.
        /// </summary>
        private void OnPositionInputSubmit(string input, int axis)
        {
            if (SelectedSolidShape != null)
            {
                float displayValue = float.NaN;
                float newPosValue = InputHelper.TryGetFloatValue(input, out displayValue)
                    ? ImperialUnitHelper.FromDisplayValue(displayValue)
                    : float.NaN;

                // The limit is applied after conversion from display units, so it is 500 in
                // internal units whatever unit is shown.
                if (Mathf.Abs(newPosValue) <= 500)
                {
                    List<SolidShape> targetShapes = GetTargetShapes();
                    Vector3 displayedPos = GetDisplayedPosition(targetShapes);
                    // Only an exact text match against the shown "F2" value is skipped. Typing
                    // "1.5" where "1.50" is shown still goes on and moves by whatever difference
                    // the conversion leaves.
                    if (input == ImperialUnitHelper.ToDisplayValue(displayedPos[axis]).ToString("F2"))
                    {
                        return;
                    }
                    Vector3 targetDisplayedPos = displayedPos;

                    switch (axis)
                    {
                        case 0: targetDisplayedPos.x = newPosValue; break;
                        case 1: targetDisplayedPos.y = newPosValue; break;
                        case 2: targetDisplayedPos.z = newPosValue; break;
                    }

                    // Only one component of the displayed delta is non-zero, and rotating it by
                    // the display frame turns it into world space. For a single shape rotated 90°
                    // about Y, raising displayed x from 0 to 2 gives (2,0,0), which becomes the
                    // world delta (0,0,-2).
                    Vector3 displayedDelta = targetDisplayedPos - displayedPos;
                    Vector3 worldDelta = GetDisplayFrame(targetShapes) * displayedDelta;

                    // Every target receives the same world delta, so grouped shapes keep their
                    // relative layout. Each move goes through MoveShapeWithUndo, and null entries
                    // are skipped.
                    foreach (SolidShape shape in targetShapes)
                    {
                        if (shape == null)
                        {
                            continue;
                        }

                        shape.MoveShapeWithUndo(shape.transform.position + worldDelta);
                    }
                }
                else
                {
                    // 500 is converted to the display unit so the range in the toast matches the
                    // numbers the user types.
                    float maxDisplayValue = ImperialUnitHelper.ToDisplayValue(500f);
                    Custom.Tool.PopupGenerator.ShowSketchToast(
                        LanguageManager.Instance.GetTextValue("LabelErrorInvalid") + "[-" +
                        maxDisplayValue + ", " + maxDisplayValue + "]");
                    // Overwrites the rejected text with the current position.
                    SyncPresentValues();
                }
            }
        }

        /// <summary>
        /// Returns an empty list when nothing is selected. Otherwise it returns the helper's list
        /// including group members, and a count above one switches the bounds and frame logic to
        /// group mode.
        /// </summary>
        private List<SolidShape> GetTargetShapes()
        {
            if (SelectedSolidShape == null)
            {
                return new List<SolidShape>();
            }

            return SketchGroupHelper.GetShapesIncludingGroup(SelectedSolidShape);
        }

        /// <summary>
        /// Shown when there is no selection; each field is null-checked.
        /// </summary>
        private void ClearPresentValues()
        {
            if (_inputXField != null)
            {
                _inputXField.text = "0.00";
            }

            if (_inputYField != null)
            {
                _inputYField.text = "0.00";
            }

            if (_inputZField != null)
            {
                _inputZField.text = "0.00";
            }
        }

        /// <summary>
        /// Uses the same "F2" formatting that OnPositionInputSubmit compares against, which is what
        /// lets an unchanged resubmit be skipped.
        /// </summary>
        private void SyncPresentValues()
        {
            Vector3 displayedPos = GetDisplayedPosition(GetTargetShapes());
            _inputXField.text = ImperialUnitHelper.ToDisplayValue(displayedPos.x).ToString("F2");
            _inputYField.text = ImperialUnitHelper.ToDisplayValue(displayedPos.y).ToString("F2");
            _inputZField.text = ImperialUnitHelper.ToDisplayValue(displayedPos.z).ToString("F2");
        }

        /// <summary>
        /// The centre is chosen in order: the gizmo's bounds handle, then the combined world bounds
        /// of the group, then the selected shape's mesh bounds centre in world space. The first two
        /// apply only to groups, so a single shape always uses its mesh bounds. Nothing selected
        /// gives zero.
        /// </summary>
        private Vector3 GetDisplayedPosition(List<SolidShape> targetShapes)
        {
            Vector3 worldCenter;
            if (TryGetCurrentBoundsHandleInfo(targetShapes, out Vector3 _, out Vector3 center))
            {
                worldCenter = center;
            }
            else if (TryCalculateGroupWorldBoundsCenter(targetShapes, out Vector3 boundsCenter))
            {
                worldCenter = boundsCenter;
            }
            else if (SelectedSolidShape != null)
            {
                worldCenter = SelectedSolidShape.transform.TransformPoint(SelectedSolidShape.meshBounds.center);
            }
            else
            {
                return Vector3.zero;
            }

            // The inverse rotation expresses the world centre along the display frame's axes.
            // Multiplying a delta by the forward rotation later undoes this, so read and write
            // stay consistent.
            return Quaternion.Inverse(GetDisplayFrame(targetShapes)) * worldCenter;
        }

        /// <summary>
        /// A group uses world axes (identity). A single shape uses its own rotation, so its fields
        /// and resets work along its rotated axes. No selection also gives identity.
        /// </summary>
        private Quaternion GetDisplayFrame(List<SolidShape> targetShapes)
        {
            if (targetShapes != null && targetShapes.Count > 1)
            {
                return Quaternion.identity;
            }

            return SelectedSolidShape != null
                ? SelectedSolidShape.transform.rotation
                : Quaternion.identity;
        }

        /// <summary>
        /// Succeeds only for a group whose selected shape is currently a target of the scene's
        /// TransformGizmo3D. The gizmo then supplies the centre, and callers discard the
        /// dimensions.
        /// </summary>
        private bool TryGetCurrentBoundsHandleInfo(List<SolidShape> targetShapes, out Vector3 dimensions, out Vector3 center)
        {
            dimensions = Vector3.zero;
            center = Vector3.zero;

            if (targetShapes == null || targetShapes.Count <= 1)
            {
                return false;
            }

            EnsureTransformGizmo3D();
            if (_transformGizmo3D == null || SelectedSolidShape == null || !_transformGizmo3D.ContainsTarget(SelectedSolidShape.transform))
            {
                return false;
            }

            return _transformGizmo3D.TryGetCurrentBoundsHandleInfo(out dimensions, out center);
        }

        /// <summary>
        /// Combining in the identity frame gives a world-axis-aligned box. Only its centre is kept,
        /// and the size output is discarded.
        /// </summary>
        private static bool TryCalculateGroupWorldBoundsCenter(List<SolidShape> targetShapes, out Vector3 center)
        {
            center = Vector3.zero;
            if (targetShapes == null || targetShapes.Count <= 1)
            {
                return false;
            }

            return SketchGroupHelper.TryGetCombinedBoundsInFrame(targetShapes, Quaternion.identity, out center, out Vector3 _);
        }

        private void EnsureTransformGizmo3D()
        {
            if (_transformGizmo3D == null)
            {
                _transformGizmo3D = FindFirstObjectByType<TransformGizmo3D>();
            }
        }

        /// <summary>
        /// Fires for any change to the selected shape's transform, including moves made by this
        /// panel, so the fields follow gizmo drags too.
        /// </summary>
        private void OnTransformChangedListener(SolidShape targetSolidShape)
        {
            SyncPresentValues();
        }

        /// <summary>
        /// Takes the parent shape of the first solid interactable in the current selection. The
        /// event is resubscribed only when that shape differs from the stored one, but the fields
        /// are refreshed either way.
        /// </summary>
        private void SyncCurrentSelection()
        {
            SolidShape currentShape = null;
            if (SketchInteractableSelection.Instance != null
                && SketchInteractableSelection.Instance.TryGetFirstOfType(out SketchSolidInteractable solidInteractable)
                && solidInteractable != null)
            {
                currentShape = solidInteractable.parentSolidShape;
            }

            if (currentShape != null)
            {
                if (SelectedSolidShape != currentShape)
                {
                    if (SelectedSolidShape != null)
                    {
                        SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                    }

                    SelectedSolidShape = currentShape;
                    // The remove-then-add pair guards against subscribing twice to the same shape.
                    SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                    SelectedSolidShape.OnSolidShapeTransformChanged += OnTransformChangedListener;
                }

                SyncPresentValues();
                return;
            }

            if (SelectedSolidShape != null)
            {
                SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
            }

            SelectedSolidShape = null;
            ClearPresentValues();
        }

        public void OnResetXClicked()
        {
            ResetAxis(0);
        }

        public void OnResetYClicked()
        {
            ResetAxis(1);
        }

        public void OnResetZClicked()
        {
            ResetAxis(2);
        }

        /// <summary>
        /// Zeroes one coordinate in the display frame, so for a single rotated shape the zero lies
        /// along its rotated axis, not the world axis. For example, displayed (3,1,2) with Y reset
        /// gives the delta (0,-1,0), rotated before it is applied.
        /// </summary>
        private void ResetAxis(int axis)
        {
            if (SelectedSolidShape == null)
            {
                return;
            }

            List<SolidShape> targetShapes = GetTargetShapes();
            Vector3 displayedPos = GetDisplayedPosition(targetShapes);
            Vector3 nextDisplayedPos = displayedPos;
            switch (axis)
            {
                case 0: nextDisplayedPos.x = 0f; break;
                case 1: nextDisplayedPos.y = 0f; break;
                case 2: nextDisplayedPos.z = 0f; break;
                // Any other axis value leaves the shape and fields unchanged.
                default: return;
            }

            Vector3 displayedDelta = nextDisplayedPos - displayedPos;
            // When the coordinate is already zero, MoveShapeWithUndo is not called; the fields are
            // only refreshed.
            if (displayedDelta.sqrMagnitude <= 0f)
            {
                SyncPresentValues();
                return;
            }

            Vector3 worldDelta = GetDisplayFrame(targetShapes) * displayedDelta;
            foreach (SolidShape shape in targetShapes)
            {
                if (shape == null)
                {
                    continue;
                }

                shape.MoveShapeWithUndo(shape.transform.position + worldDelta);
            }

            SyncPresentValues();
        }

        /// <summary>
        /// Every selection event drops the current subscription first. A deselect, a non-solid
        /// entity or an inactive panel clears the fields, even when the event concerns a different
        /// shape.
        /// </summary>
        public void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected)
        {
            if (SelectedSolidShape != null)
            {
                SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
            }

            if (gameObject.activeInHierarchy && targetShape != null && targetShape is SolidShape && isSelected)
            {
                SelectedSolidShape = targetShape as SolidShape;
                SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                SelectedSolidShape.OnSolidShapeTransformChanged += OnTransformChangedListener;
                SyncPresentValues();
            }
            else
            {
                SelectedSolidShape = null;
                ClearPresentValues();
            }
        }

        // ─── Ruler reference toggles ───────────────────────────────

        private void EnsureDefaultReferenceMode()
        {
            // When neither toggle is on, Shape is chosen without notify, so enabling the panel
            // broadcasts no mode change.
            if (_localCoordinateToggle == null || _worldCoordinateToggle == null)
            {
                return;
            }

            if (!_localCoordinateToggle.isOn && !_worldCoordinateToggle.isOn)
            {
                _localCoordinateToggle.SetIsOnWithoutNotify(true);
            }
        }

        /// <summary>
        /// Turning this toggle off is refused, so one toggle always stays on. This handler leaves
        /// the Grid toggle alone; OnExternalReferenceModeChanged, which listens to the same event
        /// name, switches it off when that event is delivered.
        /// </summary>
        private void OnLocalToggleClicked(bool isOn)
        {
            if (!isOn)
            {
                // Toggle-group guard: re-select this toggle rather than letting both turn off.
                if (_localCoordinateToggle != null)
                {
                    _localCoordinateToggle.SetIsOnWithoutNotify(true);
                }
                if (_localCoordinateVisual != null)
                {
                    _localCoordinateVisual.ApplyCurrent();
                }
                return;
            }

            BroadcastReferenceMode(SketchRulerReferenceMode.Shape);
        }

        /// <summary>
        /// Mirrors OnLocalToggleClicked for Grid mode: switching off is undone, and switching on
        /// broadcasts Grid.
        /// </summary>
        private void OnWorldToggleClicked(bool isOn)
        {
            if (!isOn)
            {
                if (_worldCoordinateToggle != null)
                {
                    _worldCoordinateToggle.SetIsOnWithoutNotify(true);
                }
                if (_worldCoordinateVisual != null)
                {
                    _worldCoordinateVisual.ApplyCurrent();
                }
                return;
            }

            BroadcastReferenceMode(SketchRulerReferenceMode.Grid);
        }

        /// <summary>
        /// The mode travels as its integer value, which OnExternalReferenceModeChanged compares
        /// against Grid.
        /// </summary>
        private void BroadcastReferenceMode(SketchRulerReferenceMode referenceMode)
        {
            SketchEventService.TriggerEvent(
                "SketchEvent_RulerCoordinateSpaceChanged",
                new CustomEventData((int)referenceMode));
        }

        private void RefreshReferenceToggleVisuals()
        {
            if (_localCoordinateVisual != null)
            {
                _localCoordinateVisual.ApplyCurrent();
            }
            if (_worldCoordinateVisual != null)
            {
                _worldCoordinateVisual.ApplyCurrent();
            }
        }

        /// <summary>
        /// The Grid value turns the world toggle on and the local toggle off, and any other value
        /// selects local. Only toggles in the wrong state are changed, and without notify, so
        /// receiving the event does not broadcast again.
        /// </summary>
        private void OnExternalReferenceModeChanged(CustomEventData data)
        {
            if (data == null)
            {
                return;
            }

            bool isGridMode = data.CustomIntData == (int)SketchRulerReferenceMode.Grid;

            if (_worldCoordinateToggle != null && _worldCoordinateToggle.isOn != isGridMode)
            {
                _worldCoordinateToggle.SetIsOnWithoutNotify(isGridMode);
            }
            // The local toggle must be the opposite of isGridMode, so being equal to it means the
            // state is wrong.
            if (_localCoordinateToggle != null && _localCoordinateToggle.isOn == isGridMode)
            {
                _localCoordinateToggle.SetIsOnWithoutNotify(!isGridMode);
            }

            RefreshReferenceToggleVisuals();
        }

        // ─── Move step input ───────────────────────────────────────

        private void RefreshMoveStepUnitSuffix()
        {
            if (_moveStepUnitSuffix == null)
            {
                return;
            }
            _moveStepUnitSuffix.text = DrawingManager.GetUnitSuffix();
        }

        /// <summary>
        /// Displayed positions depend on the unit, so the fields are rebuilt along with the suffix.
        /// </summary>
        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            RefreshMoveStepUnitSuffix();
            SyncPresentValues();
        }

        private void OnMoveStepInputChanged(string input)
        {
            BroadcastMoveStep();
        }

        /// <summary>
        /// Shows the current snap step with up to two decimals, without notify, so no broadcast
        /// fires while the panel opens.
        /// </summary>
        private void InitialiseMoveStepInput()
        {
            if (_moveStepInput == null)
            {
                return;
            }

            _moveStepInput.SetTextWithoutNotify(AdvanceModuleHelper.SnapRuntimeSettings.MoveStep.ToString("0.##"));
        }

        /// <summary>
        /// Unparseable text is left as typed and nothing is broadcast.
        /// </summary>
        private void BroadcastMoveStep()
        {
            if (_moveStepInput == null)
            {
                return;
            }

            if (!InputHelper.TryGetFloatValue(_moveStepInput.text, out float parsed))
            {
                return;
            }

            parsed = Mathf.Clamp(parsed, MinMoveStep, MaxMoveStep);
            // Rewrites the field with the clamped value, so "15" becomes "10" and the field always
            // shows the value actually sent.
            _moveStepInput.SetTextWithoutNotify(parsed.ToString("0.##"));

            SketchEventService.TriggerEvent(
                "SketchEvent_MoveStepChanged",
                new CustomEventData(parsed));
        }
    }
}
