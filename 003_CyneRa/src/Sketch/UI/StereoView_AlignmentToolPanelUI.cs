/*
 * Runs a world-space panel for the alignment tool. It fetches the alignment state from the
 * DrawingManager state handler on each use and changes the panel between a shape-selection step
 * and an alignment step whenever that state reports a selection change. Hovering a toggle, turning
 * one on and editing the offset fields each send a preview to the state, and Confirm applies the
 * result. The panel's own data is only _offset, kept in UI axes and stored units, and the toggle
 * states; X and Z are swapped before any axis or offset reaches the state. Event subscriptions are
 * added in OnEnable and removed in OnDisable, InitUI attaches the control listeners, and
 * LateUpdate tints the axis row the stereo camera faces.
 */
using System.Collections.Generic;
using System.Globalization;
using CyneRa.Common;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.Helper;
using Sketch.Tool.AlignmentTool;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class StereoView_AlignmentToolPanelUI : ScalablePanelUIBase
    {
        /// <summary>
        /// Each binding pairs a toggle with a UI-space axis and mode. The first toggle found on, in
        /// array order, is treated as the active alignment, and its axis goes through GetWorldAxis
        /// before use.
        /// </summary>
        [Header("Alignment Toggles")]
        [Tooltip("The 9 alignment toggles, each with its axis (X/Y/Z) and mode (Min/Center/Max).")]
        [SerializeField] private AlignmentToggleBinding[] _alignmentToggles;

      

        /// <summary>
        /// Confirm is interactable only while some alignment toggle is on;
        /// RefreshConfirmInteractable keeps this true after each toggle change.
        /// </summary>
        [Header("Confirm / Cancel")]
        [Tooltip("Applies the selected alignment, then exits to Move with the shapes selected.")]
        [SerializeField] private Button _confirmButton;
        /// <summary>
        /// Cancel resets the selection in the state and zeroes the offset, and stays in the tool.
        /// </summary>
        [Tooltip("Resets back to shape selection, staying in the alignment tool.")]
        [SerializeField] private Button _cancelButton;

        [Header("Step Instruction (magnet-style)")]
        [Tooltip("Instruction label: 'select a shape' prompt in step 1, the alignment hint in step 2.")]
        [SerializeField] private LocalizedTextExtension _instructionLabel;
        /// <summary>
        /// ApplyStep sets this active exactly when the current selection is non-empty.
        /// </summary>
        [Tooltip("Sections shown only after a shape is selected (e.g. Targetoggle, ButtonPanel, OffsetPanel, Buttons).")]
        [SerializeField] private GameObject _stepTwoSections;

        // Per-step instruction keys.
        private const string LabelStep1Key = "LabelAlignmentSelectPrompt";
        /// <summary>
        /// These keys are assigned to the label's LocalisedKey, never shown as text; step 1 has no
        /// selection, step 2 has one or more shapes selected.
        /// </summary>
        private const string LabelStep2Key = "LabelAlignmentHint";

        /// <summary>
        /// Both toggles get a listener that turns any attempt to switch one off back on, so one
        /// reference mode stays selected.
        /// </summary>
        [Header("Reference Mode")]
        [SerializeField] private Toggle _toggleLastSelected;
        [SerializeField] private Toggle _toggleSelectionBounds;
        /// <summary>
        /// SetIsOnWithoutNotify raises no onValueChanged, so the panel calls ApplyCurrent on these
        /// visuals itself after changing toggle states.
        /// </summary>
        [Tooltip("Color visual for the Last Selected reference toggle. Refreshed after SetIsOnWithoutNotify.")]
        [SerializeField] private Custom.ColorToggleVisual.ColorToggleVisual _lastSelectedReferenceVisual;
        [Tooltip("Color visual for the Selection Bounds reference toggle. Refreshed after SetIsOnWithoutNotify.")]
        [SerializeField] private Custom.ColorToggleVisual.ColorToggleVisual _selectionBoundsReferenceVisual;

        /// <summary>
        /// Fields show values in the current display unit; edits are converted back, clamped to
        /// ±100 stored units and rounded to 0.01 before going into _offset.
        /// </summary>
        [Header("Offset (world units)")]
        [SerializeField] private TMPro.TMP_InputField _offsetXField;
        [SerializeField] private TMPro.TMP_InputField _offsetYField;
        [SerializeField] private TMPro.TMP_InputField _offsetZField;

        /// <summary>
        /// The row facing the camera gets its axis colour at _axisHighlightAlpha; the other rows
        /// get alpha 0.
        /// </summary>
        [Header("Camera-Facing Axis Highlight")]
        [SerializeField] private Image _xRowBackground;
        [SerializeField] private Image _yRowBackground;
        [SerializeField] private Image _zRowBackground;

        /// <summary>
        /// Handlers are removed before being added, so each has one subscription even if OnEnable
        /// runs again. The first reset zeroes the offset, the reference mode is then pushed from
        /// the toggles, and finally the current selection picks the step.
        /// </summary>
        private void OnEnable()
        {
            // In edit mode no subscriptions are made and the runtime state is not touched.
            if (!Application.isPlaying)
            {
                return;
            }

            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState.OnStateReset += HandleStateReset;

            // Update the instruction label + shown sections as the selection changes, so going
            // back to selection step reverts the label and hides steps 2's panels.
            SketchDrawingState_Alignment.OnSelectionChanged -= OnAlignmentSelectionChanged;
            SketchDrawingState_Alignment.OnSelectionChanged += OnAlignmentSelectionChanged;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;
            HandleStateReset();
            SyncReferenceModeFromToggles();
            RefreshReferenceToggleVisuals();
            UpdateCameraFacingHighlight();
            // Reflect the current state immediately (no selection at first -> step 1).
            SketchDrawingState_Alignment state = GetState();
            // With no loaded state, null is passed, which shows step 1 and clears any active
            // toggle.
            OnAlignmentSelectionChanged(state != null ? state.SelectedShapes : null);
        }

        private void OnDisable()
        {
            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState_Alignment.OnSelectionChanged -= OnAlignmentSelectionChanged;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
        }

        /// <summary>
        /// The stored offset does not change here; only its displayed form is rewritten in the new
        /// unit.
        /// </summary>
        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            RefreshOffsetFields();
        }

        /// <summary>Swaps the instruction label + the section panels whenever the selection changes.</summary>
        private void OnAlignmentSelectionChanged(System.Collections.Generic.IReadOnlyList<SolidShape> selectedShapes)
        {
            // A null list and an empty list are both treated as no selection.
            bool hasSelection = selectedShapes != null && selectedShapes.Count > 0;
            ApplyStep(hasSelection);

            // Returned to selection -> the alignment must be deselected too (no highlighted toggle).
            if (!hasSelection)
            {
                // Clearing also removes the preview and disables Confirm, so nothing left from the
                // earlier selection can be applied.
                ClearActiveAlignmentToggle();
            }
        }

        /// <summary>hasSelection -> step 2 (alignment controls + alignment hint); otherwise step 1
        /// (select-a-shape prompt + shapes only).</summary>
        private void ApplyStep(bool hasSelection)
        {
            ApplyInstructionKey(hasSelection ? LabelStep2Key : LabelStep1Key);
            _stepTwoSections.SetActive(hasSelection);
        }

        /// <summary>
        /// A missing label is skipped, so the step change still shows or hides the sections.
        /// </summary>
        private void ApplyInstructionKey(string key)
        {
            if (_instructionLabel == null)
            {
                return;
            }
            _instructionLabel.LocalisedKey = key;
        }

        /// <summary>
        /// Text is written without notify, so no offset listeners fire and no preview update is
        /// sent while resetting. Zero is formatted directly as "0.00", with no unit conversion.
        /// </summary>
        private void HandleStateReset()
        {
            _offset = Vector3.zero;
            ResetOffsetField(_offsetXField);
            ResetOffsetField(_offsetYField);
            ResetOffsetField(_offsetZField);
        }

        private static void ResetOffsetField(TMPro.TMP_InputField field)
        {
            if (field == null)
            {
                return;
            }

            field.SetTextWithoutNotify(FormatOffsetValue(0f));
        }

        /// <summary>
        /// Focused fields are skipped so a value being typed is not overwritten by its converted
        /// form. Each other field shows _offset converted to the display unit with two decimals.
        /// </summary>
        private void RefreshOffsetFields()
        {
            if (_offsetXField != null && !_offsetXField.isFocused)
            {
                _offsetXField.SetTextWithoutNotify(FormatOffsetValue(ImperialUnitHelper.ToDisplayValue(_offset.x)));
            }
            if (_offsetYField != null && !_offsetYField.isFocused)
            {
                _offsetYField.SetTextWithoutNotify(FormatOffsetValue(ImperialUnitHelper.ToDisplayValue(_offset.y)));
            }
            if (_offsetZField != null && !_offsetZField.isFocused)
            {
                _offsetZField.SetTextWithoutNotify(FormatOffsetValue(ImperialUnitHelper.ToDisplayValue(_offset.z)));
            }
        }

        private void LateUpdate()
        {
            // The stereo camera may be rotated at any time, so the camera-facing axis
            // can change at any time — track it per frame (cheap).
            UpdateCameraFacingHighlight();
        }

        /// <summary>
        /// Alignment toggles are forced off before the reference mode is read from the toggles, so
        /// the state starts with no alignment chosen and with the reference mode the prefab's
        /// toggles show.
        /// </summary>
        protected override void InitUI()
        {
            HookAlignmentToggles();
            HookConfirmCancelButtons();
            HookReferenceModeToggle(_toggleLastSelected, AlignmentReferenceMode.LastSelected);
            HookReferenceModeToggle(_toggleSelectionBounds, AlignmentReferenceMode.SelectionBounds);
            HookOffsetField(_offsetXField, axisIndex: 0);
            HookOffsetField(_offsetYField, axisIndex: 1);
            HookOffsetField(_offsetZField, axisIndex: 2);
            SyncReferenceModeFromToggles();
            RefreshReferenceToggleVisuals();
        }

        /// <summary>
        /// SelectionBounds is chosen only when that toggle exists and is on; LastSelected is chosen
        /// in every other case, including both toggles off or missing. Unlike SetReferenceMode,
        /// this does not call RefreshToolFeedback.
        /// </summary>
        private void SyncReferenceModeFromToggles()
        {
            SketchDrawingState_Alignment state = GetState();
            if (state == null)
            {
                return;
            }

            state.ReferenceMode = _toggleSelectionBounds != null && _toggleSelectionBounds.isOn
                ? AlignmentReferenceMode.SelectionBounds
                : AlignmentReferenceMode.LastSelected;
        }

        private void RefreshReferenceToggleVisuals()
        {
            if (_selectionBoundsReferenceVisual != null)
            {
                _selectionBoundsReferenceVisual.ApplyCurrent();
            }

            if (_lastSelectedReferenceVisual != null)
            {
                _lastSelectedReferenceVisual.ApplyCurrent();
            }
        }

        /// <summary>
        /// The state is updated first, then both toggles are mirrored without notify, so the
        /// listener is not re-entered and the two toggles act like radio buttons.
        /// </summary>
        private void SetReferenceMode(AlignmentReferenceMode referenceMode)
        {
            SketchDrawingState_Alignment state = GetState();
            if (state != null)
            {
                state.ReferenceMode = referenceMode;
                state.RefreshToolFeedback();
            }

            if (_toggleSelectionBounds != null)
            {
                _toggleSelectionBounds.SetIsOnWithoutNotify(referenceMode == AlignmentReferenceMode.SelectionBounds);
            }

            if (_toggleLastSelected != null)
            {
                _toggleLastSelected.SetIsOnWithoutNotify(referenceMode == AlignmentReferenceMode.LastSelected);
            }

            RefreshReferenceToggleVisuals();
        }

        /// <summary>Highlights the axis row that matches the direction the stereo camera is mostly looking along.
        /// Falls back to the Z row when there is no stereo camera.</summary>
        private void UpdateCameraFacingHighlight()
        {
            // With no camera manager or no stereo camera, the Z row is highlighted.
            Camera stereoCamera = SketchCameraManager.Instance != null ? SketchCameraManager.Instance.StereoCamera : null;
            Transform cameraTransform = stereoCamera != null ? stereoCamera.transform : null;
            AlignmentAxis cameraFacingAxis = cameraTransform != null ? GetCameraFacingAxis(cameraTransform) : AlignmentAxis.Z;

            SetRowHighlight(_xRowBackground, _xAxisHighlightColor, cameraFacingAxis == AlignmentAxis.X);
            SetRowHighlight(_yRowBackground, _yAxisHighlightColor, cameraFacingAxis == AlignmentAxis.Y);
            SetRowHighlight(_zRowBackground, _zAxisHighlightColor, cameraFacingAxis == AlignmentAxis.Z);
        }

        /// <summary>
        /// Picks the axis with the largest absolute share of the camera's forward vector, so
        /// looking along -Z counts as Z. For example, forward (0.6, 0, -0.8) gives x 0.6, y 0 and z
        /// 0.8, which returns Z. Ties go to X first, then Y.
        /// </summary>
        private static AlignmentAxis GetCameraFacingAxis(Transform cameraTransform)
        {
            Vector3 forward = cameraTransform.forward.normalized;
            float x = Mathf.Abs(Vector3.Dot(forward, Vector3.right));
            float y = Mathf.Abs(Vector3.Dot(forward, Vector3.up));
            float z = Mathf.Abs(Vector3.Dot(forward, Vector3.forward));

            if (x >= y && x >= z) return AlignmentAxis.X;
            if (y >= x && y >= z) return AlignmentAxis.Y;
            return AlignmentAxis.Z;
        }

        /// <summary>
        /// Color is a struct, so setting alpha changes only this copy; the serialized axis colours
        /// keep their own alpha.
        /// </summary>
        private void SetRowHighlight(Image background, Color axisColor, bool isHighlighted)
        {
            if (background != null)
            {
                axisColor.a = isHighlighted ? _axisHighlightAlpha : 0f;
                background.color = axisColor;
            }
        }

        #region Alignment Toggles

        /// <summary>
        /// Applied by ApplyToggleVisualState: active colours for the toggle that is on, inactive
        /// colours for all the others.
        /// </summary>
        [Header("Toggle State Colours")]
        [Tooltip("Background colour when a toggle is the active alignment (the highlighted look).")]
        [SerializeField] private Color _activeBackgroundColor = new Color(0.51f, 0.86f, 0.89f, 1f);
        [Tooltip("Background colour when a toggle is inactive.")]
        [SerializeField] private Color _inactiveBackgroundColor = Color.white;
        [Tooltip("Outline colour when a toggle is the active alignment.")]
        [SerializeField] private Color _activeOutlineColor = new Color(0.16f, 0.51f, 0.56f, 1f);
        [Tooltip("Outline colour when a toggle is inactive.")]
        [SerializeField] private Color _inactiveOutlineColor = new Color(0.82f, 0.82f, 0.82f, 1f);
        [Header("Prefab-authored colours")]
        [SerializeField] private Color _xAxisHighlightColor = new Color(0.98f, 0.38f, 0.40f, 1f);
        [SerializeField] private Color _yAxisHighlightColor = new Color(0.39f, 0.79f, 0.56f, 1f);
        [SerializeField] private Color _zAxisHighlightColor = new Color(0.42f, 0.60f, 0.94f, 1f);
        /// <summary>
        /// Alpha given to the camera-facing row; the RGB comes from the matching axis colour above.
        /// </summary>
        [SerializeField] private float _axisHighlightAlpha = 0.10f;

        /// <summary>
        /// Each toggle is turned off without notify, so no preview is sent during setup. Confirm is
        /// refreshed once at the end and ends up disabled.
        /// </summary>
        private void HookAlignmentToggles()
        {
            if (_alignmentToggles == null)
            {
                return;
            }

            foreach (AlignmentToggleBinding binding in _alignmentToggles)
            {
                Toggle toggle = binding.Toggle;
                if (toggle == null)
                {
                    continue;
                }

                // Start with every alignment toggle off — including the one the prefab has marked isOn.
                toggle.SetIsOnWithoutNotify(false);
                ApplyToggleVisualState(binding, isActive: false);

                HookAlignmentToggle(binding);
            }

            RefreshConfirmInteractable();
        }

        /// <summary>Selecting an alignment (value change, or hover) shows a preview; deselecting/exiting clears it.</summary>
        private void HookAlignmentToggle(AlignmentToggleBinding binding)
        {
            // The lambdas capture a copy of the binding struct. Hovering previews that toggle's
            // alignment even while another is selected, and leaving restores the selected preview.
            Toggle toggle = binding.Toggle;

            toggle.onValueChanged.AddListener(isOn => OnAlignmentToggleChanged(binding, isOn));

            // An existing EventTrigger is reused and new entries are appended, so entries already
            // on it keep working.
            EventTrigger trigger = toggle.GetComponent<EventTrigger>() ?? toggle.gameObject.AddComponent<EventTrigger>();
            AddEventTrigger(trigger, EventTriggerType.PointerEnter, _ =>
            {
                GetState()?.PreviewAlignment(GetWorldAxis(binding.Axis), binding.Mode, GetWorldOffset(_offset));
            });
            AddEventTrigger(trigger, EventTriggerType.PointerExit, _ => PreviewSelectedOrClear());
        }

        /// <summary>
        /// Turning a toggle off clears the preview only when no other toggle is on, so an off event
        /// from one toggle does not wipe a preview another toggle still holds.
        /// </summary>
        private void OnAlignmentToggleChanged(AlignmentToggleBinding binding, bool isOn)
        {
            ApplyToggleVisualState(binding, isOn);

            if (isOn)
            {
                GetState()?.PreviewAlignment(GetWorldAxis(binding.Axis), binding.Mode, GetWorldOffset(_offset));
            }
            else if (!AnyAlignmentToggleOn())
            {
                GetState()?.ClearAlignmentPreview();
            }

            RefreshConfirmInteractable();
        }

        private void ApplyToggleVisualState(AlignmentToggleBinding binding, bool isActive)
        {
            if (binding.Background != null)
            {
                binding.Background.color = isActive ? _activeBackgroundColor : _inactiveBackgroundColor;
            }
            if (binding.Outline != null)
            {
                binding.Outline.effectColor = isActive ? _activeOutlineColor : _inactiveOutlineColor;
            }
        }

        /// <summary>On hover-exit: re-show whichever alignment is currently selected, or clear if none.</summary>
        private void PreviewSelectedOrClear()
        {
            if (TryGetActiveAlignment(out AlignmentAxis axis, out AlignmentMode mode))
            {
                GetState()?.PreviewAlignment(GetWorldAxis(axis), mode, GetWorldOffset(_offset));
            }
            else
            {
                GetState()?.ClearAlignmentPreview();
            }
        }

        /// <summary>
        /// Each call adds a new entry; entries already in the list stay and also fire.
        /// </summary>
        private static void AddEventTrigger(EventTrigger trigger, EventTriggerType eventType, UnityEngine.Events.UnityAction<BaseEventData> callback)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = eventType };
            entry.callback.AddListener(callback);
            trigger.triggers.Add(entry);
        }

        private void HookConfirmCancelButtons()
        {
            if (_confirmButton != null)
            {
                _confirmButton.onClick.AddListener(OnConfirmClicked);
            }

            if (_cancelButton != null)
            {
                _cancelButton.onClick.AddListener(OnCancelClicked);
            }
        }

        /// <summary>Confirm is only usable while an alignment toggle is on.</summary>
        private void RefreshConfirmInteractable()
        {
            if (_confirmButton != null)
            {
                _confirmButton.interactable = AnyAlignmentToggleOn();
            }
        }

        /// <summary>Applies the alignment AND exits to Move with the aligned shapes selected.</summary>
        private void OnConfirmClicked()
        {
            SketchDrawingState_Alignment state = GetState();
            if (state == null)
            {
                return;
            }

            // Returns without applying when no toggle is on; the disabled Confirm button also
            // prevents this case.
            if (!TryGetActiveAlignment(out AlignmentAxis axis, out AlignmentMode mode))
            {
                return; // safety — Confirm is disabled when no toggle is on
            }

            state.ApplyAlignmentAndComplete(GetWorldAxis(axis), mode, GetWorldOffset(_offset));
        }

        /// <summary>Resets the alignment tool back to shape selection (stays in the tool).</summary>
        private void OnCancelClicked()
        {
            GetState()?.ResetSelection();
            HandleStateReset();
        }

        /// <summary>The at-most-one selected alignment toggle (both the axis AND the mode), if any.</summary>
        private bool TryGetActiveAlignment(out AlignmentAxis axis, out AlignmentMode mode)
        {
            axis = AlignmentAxis.X;
            mode = AlignmentMode.Center;
            if (_alignmentToggles == null)
            {
                return false;
            }

            foreach (AlignmentToggleBinding binding in _alignmentToggles)
            {
                if (binding.Toggle != null && binding.Toggle.isOn)
                {
                    axis = binding.Axis;
                    mode = binding.Mode;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A binding with no toggle counts as off.
        /// </summary>
        private bool AnyAlignmentToggleOn()
        {
            if (_alignmentToggles == null)
            {
                return false;
            }

            foreach (AlignmentToggleBinding binding in _alignmentToggles)
            {
                if (binding.Toggle != null && binding.Toggle.isOn)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Turns every alignment toggle off (and clears the preview). Used when the selection is cleared.</summary>
        private void ClearActiveAlignmentToggle()
        {
            if (_alignmentToggles == null)
            {
                return;
            }

            foreach (AlignmentToggleBinding binding in _alignmentToggles)
            {
                if (binding.Toggle != null && binding.Toggle.isOn)
                {
                    // SetIsOnWithoutNotify so we don't re-fire the value handler for each one.
                    binding.Toggle.SetIsOnWithoutNotify(false);
                }
                ApplyToggleVisualState(binding, isActive: false);
            }

            GetState()?.ClearAlignmentPreview();
            RefreshConfirmInteractable();
        }

        #endregion

        /// <summary>
        /// Turning a toggle on sets that mode; turning one off restores the state's current mode
        /// instead of leaving both off.
        /// </summary>
        private void HookReferenceModeToggle(Toggle toggle, AlignmentReferenceMode referenceMode)
        {
            if (toggle == null)
            {
                return;
            }

            toggle.onValueChanged.AddListener(isOn =>
            {
                if (!isOn)
                {
                    // At least one reference mode must always be selected — never let the
                    // active one be turned off; keep whichever mode is current.
                    RestoreReferenceToggleState();
                    return;
                }

                SetReferenceMode(referenceMode);
            });
        }

        /// <summary>
        /// Reads the mode back from the state and mirrors it onto both toggles, falling back to
        /// SelectionBounds when there is no state. For example, clicking the active LastSelected
        /// toggle off leaves the state at LastSelected, so that toggle is switched back on.
        /// </summary>
        private void RestoreReferenceToggleState()
        {
            SketchDrawingState_Alignment state = GetState();
            AlignmentReferenceMode active = state != null ? state.ReferenceMode : AlignmentReferenceMode.SelectionBounds;

            if (_toggleSelectionBounds != null)
            {
                _toggleSelectionBounds.SetIsOnWithoutNotify(active == AlignmentReferenceMode.SelectionBounds);
            }

            if (_toggleLastSelected != null)
            {
                _toggleLastSelected.SetIsOnWithoutNotify(active == AlignmentReferenceMode.LastSelected);
            }

            RefreshReferenceToggleVisuals();
        }

        /// <summary>
        /// Three listeners per field: typing updates the preview live, while submit and deselect
        /// normalise the text.
        /// </summary>
        private void HookOffsetField(TMPro.TMP_InputField field, int axisIndex)
        {
            if (field == null)
            {
                return;
            }

            // Update the preview LIVE as they type (like Pipe Size), without reformatting the
            // text under the caret — so typed "-", "-4", "5" etc. all apply immediately.
            field.onValueChanged.AddListener(s => OnOffsetValueChanged(field, s, axisIndex));
            field.onSubmit.AddListener(s => OnOffsetChanged(field, s, axisIndex));
            field.onDeselect.AddListener(s => OnOffsetChanged(field, s, axisIndex));
        }

        /// <summary>Live (intermediate) — parses WITHOUT reformatting so the caret doesn't jump while typing.</summary>
        private void OnOffsetValueChanged(TMPro.TMP_InputField field, string raw, int axisIndex)
        {
            if (IsPartialOffsetInput(raw))
            {
                return; // not a complete number yet ("", "-", "-.")
            }

            if (!InputHelper.TryGetFloatValue(raw, out float parsedInDisplayUnits))
            {
                return;
            }

            float value = ClampOffset(ImperialUnitHelper.FromDisplayValue(parsedInDisplayUnits));
            if (!Mathf.Approximately(parsedInDisplayUnits, ImperialUnitHelper.ToDisplayValue(value)))
            {
                field.SetTextWithoutNotify(FormatOffsetValue(ImperialUnitHelper.ToDisplayValue(value)));
            }
            SetOffsetAxis(axisIndex, value);
            GetState()?.UpdateAlignmentPreviewOffset(GetWorldOffset(_offset));
        }

        /// <summary>Final (submit/deselect) — normalizes an empty or sign-only value to 0 and shows it.</summary>
        private void OnOffsetChanged(TMPro.TMP_InputField field, string raw, int axisIndex)
        {
            float value = IsPartialOffsetInput(raw) || !InputHelper.TryGetFloatValue(raw, out float parsedInDisplayUnits)
                ? 0f
                : ImperialUnitHelper.FromDisplayValue(parsedInDisplayUnits);
            value = ClampOffset(value);
            SetOffsetAxis(axisIndex, value);
            field.SetTextWithoutNotify(FormatOffsetValue(ImperialUnitHelper.ToDisplayValue(value)));
            GetState()?.UpdateAlignmentPreviewOffset(GetWorldOffset(_offset));
        }

        /// <summary>
        /// Only these four exact strings count as partial; anything else, such as "+", is left to
        /// the parser.
        /// </summary>
        private static bool IsPartialOffsetInput(string raw)
        {
            return string.IsNullOrEmpty(raw) || raw == "-" || raw == "." || raw == "-.";
        }

        private const float MinOffsetUnits = -100f;
        private const float MaxOffsetUnits = 100f;

        /// <summary>
        /// Clamps in stored units, then rounds to two decimals: 123.456 becomes 100, and 3.14159
        /// becomes 3.14.
        /// </summary>
        private static float ClampOffset(float value)
        {
            float clamped = Mathf.Clamp(value, MinOffsetUnits, MaxOffsetUnits);
            return Mathf.Round(clamped * 100f) / 100f;
        }

        /// <summary>
        /// The invariant culture always uses "." as the decimal point, whatever the system locale,
        /// which matches the "." forms IsPartialOffsetInput checks.
        /// </summary>
        private static string FormatOffsetValue(float value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Index 0, 1 and 2 match the X, Y and Z fields; any other index is ignored.
        /// </summary>
        private void SetOffsetAxis(int axisIndex, float value)
        {
            switch (axisIndex)
            {
                case 0: _offset.x = value; break;
                case 1: _offset.y = value; break;
                case 2: _offset.z = value; break;
            }
        }

        /// <summary>The UI shows X on the left, but the worldspace UI canvas is rotated +90deg about
        /// Y, so the UI's X axis maps to the SketchTool's Z axis (and vice versa).</summary>
        private static AlignmentAxis GetWorldAxis(AlignmentAxis uiAxis)
        {
            // Y maps to Y, and any value other than X or Z also falls to Y.
            switch (uiAxis)
            {
                case AlignmentAxis.X: return AlignmentAxis.Z;
                case AlignmentAxis.Z: return AlignmentAxis.X;
                default: return AlignmentAxis.Y;
            }
        }

        /// <summary>Remaps the UI offset fields into the SketchTool's coordinates — X/Z swap, Y stays.</summary>
        private static Vector3 GetWorldOffset(Vector3 uiOffset)
        {
            return new Vector3(uiOffset.z, uiOffset.y, uiOffset.x);
        }

        /// <summary>
        /// Kept in UI axes and stored units; it is remapped only when passed to the state.
        /// </summary>
        private Vector3 _offset = Vector3.zero;

        /// <summary>
        /// Looked up on every call; returns null when there is no handler, when no alignment state
        /// is loaded, or when the loaded entry has a different type.
        /// </summary>
        private static SketchDrawingState_Alignment GetState()
        {
            if (DrawingManager.SketchStateHandler == null)
            {
                return null;
            }

            if (!DrawingManager.SketchStateHandler.LoadedSketchStates.TryGetValue(SketchStateType.AlignmentTool, out var state))
            {
                return null;
            }

            return state as SketchDrawingState_Alignment;
        }

        /// <summary>
        /// One of the 9 alignment toggles: which axis & mode it applies when on, plus the
        /// toggle, its card background image, and its card outline to recolour on toggle.
        /// </summary>
        [System.Serializable]
        private struct AlignmentToggleBinding
        {
            [SerializeField] private Toggle _toggle;
            [SerializeField] private AlignmentAxis _axis;
            [SerializeField] private AlignmentMode _mode;
            [Tooltip("Card background image whose colour is swapped between the active / inactive state.")]
            [SerializeField] private Image _background;
            [Tooltip("Card outline whose colour is swapped between the active / inactive state.")]
            [SerializeField] private Outline _outline;

            public Toggle Toggle => _toggle;
            public AlignmentAxis Axis => _axis;
            public AlignmentMode Mode => _mode;
            public Image Background => _background;
            public Outline Outline => _outline;
        }
    }
}
