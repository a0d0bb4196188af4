using System;
using System.Collections.Generic;
using System.Linq;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.Data.ContextWheel;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Panel UI for the Scale Tool. Shows the selection bounding box size in X/Y.
    /// Each field is editable: typing a value resizes the box to that width/height
    /// (uniformly across every selected shape) keeping the bounding box centroid fixed.
    /// </summary>
    public class SketchView_ScaleToolPanelUI : SketchView_2DPanelsUIBase
    {
        [Header("Bounding Box Size (editable)")]
        [Tooltip("Width of the selection bounding box (X). Editable: type a value to resize the box to that width about its centroid.")]
        [SerializeField]
        private TMP_InputField _widthInput;

        [Tooltip("Height of the selection bounding box (Y). Editable: type a value to resize the box to that height about its centroid.")]
        [SerializeField]
        private TMP_InputField _heightInput;

        [Tooltip("Suffix label that follows the width input. Updated from DrawingManager.GetUnitSuffix() (cm/mm).")]
        [SerializeField]
        private TextMeshProUGUI _widthUnitSuffix;

        [Tooltip("Suffix label that follows the height input. Updated from DrawingManager.GetUnitSuffix() (cm/mm).")]
        [SerializeField]
        private TextMeshProUGUI _heightUnitSuffix;

        /// <summary>
        /// Floor, in raw cm, for a typed size after unit conversion, so a zero or negative entry
        /// still yields a box of at least 0.1 cm.
        /// </summary>
        private const float MinBoundingBoxSize = 0.1f;

        // Last raw (internal cm) extent reported by the state, so the field can be
        // re-rendered in the new display unit on a unit change without re-querying
        // the selection (the selection may legitimately be empty at that moment).
        private float _lastRawWidth;
        private float _lastRawHeight;

        /// <summary>
        /// Bound once in Awake, not OnEnable; the remove-then-add pairs in BindControls keep a
        /// second call from stacking duplicate listeners.
        /// </summary>
        private void Awake()
        {
            BindControls();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Each subscription removes before adding so a repeated OnEnable never registers a
            // handler twice.
            CPoint.OnPointDestroyed -= OnCPointDestroyedListener;
            CPoint.OnPointDestroyed += OnCPointDestroyedListener;

            SketchInteractableElement.OnSelectChanged -= OnCPointSelected;
            SketchInteractableElement.OnSelectChanged += OnCPointSelected;

            SketchDrawingState_2DBaseState.OnSet2DBoundingBoxSize -= OnBoundingBoxSizeChanged;
            SketchDrawingState_2DBaseState.OnSet2DBoundingBoxSize += OnBoundingBoxSizeChanged;

            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;

            // Labels and button state are refreshed on enable because unit or selection changes
            // while disabled were not heard.
            SyncMeasurementUnitLabels();
            RefreshControlState();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            CPoint.OnPointDestroyed -= OnCPointDestroyedListener;
            SketchInteractableElement.OnSelectChanged -= OnCPointSelected;
            SketchDrawingState_2DBaseState.OnSet2DBoundingBoxSize -= OnBoundingBoxSizeChanged;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
        }

        /// <summary>
        /// Wires the inherited buttons (delete / deselect) and the TMP submit hooks
        /// of the editable size inputs.
        /// </summary>
        private void BindControls()
        {
            if (_button != null)
            {
                _button.onClick.RemoveListener(DeleteSelectedPoints);
                _button.onClick.AddListener(DeleteSelectedPoints);
            }

            if (_deselectAllButton != null)
            {
                _deselectAllButton.onClick.RemoveListener(DeselectSelectedPoints);
                _deselectAllButton.onClick.AddListener(DeselectSelectedPoints);
            }

            // Wire the editable size inputs. Commit triggers: onSubmit (Enter)
            // AND onDeselect (focus loss), so both commit paths are covered.
            if (_widthInput != null)
            {
                _widthInput.onSubmit.RemoveListener(OnWidthSubmit);
                _widthInput.onSubmit.AddListener(OnWidthSubmit);
                _widthInput.onDeselect.RemoveListener(OnWidthSubmit);
                _widthInput.onDeselect.AddListener(OnWidthSubmit);
                _widthInput.onSelect.RemoveListener(OnWidthSelect);
                _widthInput.onSelect.AddListener(OnWidthSelect);
            }

            if (_heightInput != null)
            {
                _heightInput.onSubmit.RemoveListener(OnHeightSubmit);
                _heightInput.onSubmit.AddListener(OnHeightSubmit);
                _heightInput.onDeselect.RemoveListener(OnHeightSubmit);
                _heightInput.onDeselect.AddListener(OnHeightSubmit);
                _heightInput.onSelect.RemoveListener(OnHeightSelect);
                _heightInput.onSelect.AddListener(OnHeightSelect);
            }
        }

        /// <summary>
        /// Event-driven update from the FSM. Displays width/height in the current
        /// measurement unit when a point group is selected; blanks
        /// the fields when nothing valid is selected (so stale values never linger).
        /// </summary>
        private void OnBoundingBoxSizeChanged(float width, float height)
        {
            // A zero size on both axes is the signal for "no valid selection"; stored raw values
            // are zeroed too, so a later unit change renders 0.00 rather than the old box.
            if (width <= Mathf.Epsilon && height <= Mathf.Epsilon)
            {
                _lastRawWidth = 0f;
                _lastRawHeight = 0f;
                ClearSizeFields();
                return;
            }

            // Raw values are stored before any early exit on focus so OnMeasurementUnitChanged can
            // re-render even a field skipped here.
            _lastRawWidth = width;
            _lastRawHeight = height;

            string suffix = DrawingManager.GetUnitSuffix();

            // A focused field is left alone so a size update from the state never overwrites text
            // the user is typing.
            if (_widthInput != null && !_widthInput.isFocused)
            {
                // Example: a raw width of 12.5 displays as "12.50" followed by the current suffix,
                // after conversion by ToDisplayValue.
                _widthInput.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(width).ToString("F2") + suffix);
            }

            if (_heightInput != null && !_heightInput.isFocused)
            {
                _heightInput.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(height).ToString("F2") + suffix);
            }

            SyncMeasurementUnitLabels();
        }

        private void OnWidthSubmit(string input)
        {
            // Order matters: SubmitSize writes display-unit text first, then the reformat only
            // runs once focus is gone, so a submit while still focused keeps the bare number.
            SubmitSize(input, isWidth: true);
            ReformatFieldWithSuffix(_widthInput);
        }

        private void OnHeightSubmit(string input)
        {
            SubmitSize(input, isWidth: false);
            ReformatFieldWithSuffix(_heightInput);
        }

        /// <summary>
        /// On Select (focus gain), strip the unit suffix so the field can be parsed
        /// as a bare number when it is committed.
        /// </summary>
        private void OnWidthSelect(string input)
        {
            // Select fires with the suffixed text; stripping it lets the committed string parse as
            // a plain number.
            StripFieldToBareNumber(_widthInput);
        }

        private void OnHeightSelect(string input)
        {
            StripFieldToBareNumber(_heightInput);
        }

        /// <summary>
        /// Validates + converts user input from the current measurement unit to raw cm,
        /// stores it as the last raw value for the chosen axis, and forwards the request
        /// to the state. Sets the field text without notifying its listeners.
        /// </summary>
        private void SubmitSize(string input, bool isWidth)
        {
            // Empty or blank input is ignored, so clearing a field and leaving it never sends a
            // size request.
            if (string.IsNullOrWhiteSpace(input))
            {
                return;
            }

            if (!InputHelper.TryGetFloatValue(input, out float inputValue))
            {
                // Invalid input — leave the last valid width/height intact.
                return;
            }

            // Text that still matches the shown size was not edited, so the exact size is kept.
            if (input == ImperialUnitHelper.ToDisplayValue(isWidth ? _lastRawWidth : _lastRawHeight).ToString("F2"))
            {
                return;
            }

            // Input is read in the display unit and converted back to raw cm before clamping, so
            // the minimum applies in cm whatever unit is shown.
            float rawValue = ImperialUnitHelper.FromDisplayValue(inputValue);
            rawValue = Mathf.Max(rawValue, MinBoundingBoxSize);

            if (isWidth)
            {
                // Kept per axis so a later unit change shows the submitted value before the state
                // echoes the new size back.
                _lastRawWidth = rawValue;
            }
            else
            {
                _lastRawHeight = rawValue;
            }

            // Reformat in display unit + append the current suffix so the panel always
            // reads with the unit attached.
            TMP_InputField field = isWidth ? _widthInput : _heightInput;

            if (field != null)
            {
                field.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(rawValue).ToString("F2") + DrawingManager.GetUnitSuffix());
            }

            // Only the edited axis is sent; the isWidth flag tells the state which dimension the
            // raw value targets.
            SketchDrawingState_2DBaseState.OnRequestSet2DBoundingBoxSize?.Invoke(rawValue, isWidth);
        }

        /// <summary>
        /// After a commit, reformat the displayed value: parse the text and output the
        /// formatted text WITH unit suffix. Skipped while the field is still focused so a
        /// typed value the user is actively editing isn't clobbered.
        /// </summary>
        private void ReformatFieldWithSuffix(TMP_InputField field)
        {
            // Skipped while focused so an edit in progress is not reformatted underneath the
            // caret.
            if (field == null || field.isFocused)
            {
                return;
            }

            if (string.IsNullOrEmpty(field.text))
            {
                return;
            }

            if (!InputHelper.TryGetFloatValue(field.text, out float val))
            {
                return;
            }

            // No unit conversion here: the parsed value is already in the display unit, only the
            // suffix is reattached.
            field.SetTextWithoutNotify(val.ToString("F2") + DrawingManager.GetUnitSuffix());
        }

        /// <summary>
        /// Reformats the field text to a bare number ("10.00") without the unit suffix.
        /// </summary>
        private void StripFieldToBareNumber(TMP_InputField field)
        {
            if (field == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(field.text))
            {
                return;
            }

            if (!InputHelper.TryGetFloatValue(field.text, out float val))
            {
                return;
            }

            // Two decimals are kept, e.g. "10" becomes "10.00", with no suffix.
            field.SetTextWithoutNotify(val.ToString("F2"));
        }

        private void ClearSizeFields()
        {
            if (_widthInput != null && !_widthInput.isFocused)
            {
                _widthInput.SetTextWithoutNotify(string.Empty);
            }

            if (_heightInput != null && !_heightInput.isFocused)
            {
                _heightInput.SetTextWithoutNotify(string.Empty);
            }
        }

        /// <summary>
        /// Refreshes the per-axis unit suffix labels from DrawingManager.GetUnitSuffix().
        /// Called on enable / unit-change / size-change.
        /// </summary>
        private void SyncMeasurementUnitLabels()
        {
            string suffix = DrawingManager.GetUnitSuffix();

            if (_widthUnitSuffix != null)
            {
                _widthUnitSuffix.text = suffix;
            }

            if (_heightUnitSuffix != null)
            {
                _heightUnitSuffix.text = suffix;
            }
        }

        /// <summary>
        /// Listens for measurement unit changes and re-renders both the value text and
        /// the suffix label. Reads the stored raw values (not the displayed string) so
        /// precision is preserved across toggles.
        /// </summary>
        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            SyncMeasurementUnitLabels();

            string suffix = DrawingManager.GetUnitSuffix();

            // Re-rendered from stored raw cm rather than the shown string, so switching units back
            // and forth never compounds rounding.
            if (_widthInput != null && !_widthInput.isFocused)
            {
                _widthInput.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(_lastRawWidth).ToString("F2") + suffix);
            }

            if (_heightInput != null && !_heightInput.isFocused)
            {
                _heightInput.SetTextWithoutNotify(ImperialUnitHelper.ToDisplayValue(_lastRawHeight).ToString("F2") + suffix);
            }
        }

        /// <summary>
        /// These overrides are intentionally empty: this panel has no title, message, properties or
        /// button toggling of its own.
        /// </summary>
        public override void SetTitle(string message)
        {
        }

        public override void ShowMessage(bool isOn, string message)
        {
        }

        public override void ShowProperties(bool isOn)
        {
        }

        public override void ShowButton(bool isOn)
        {
        }

        /// <summary>
        /// Subscribed to SketchInteractableElement.OnSelectChanged. The size display is
        /// driven by the FSM's OnSet2DBoundingBoxSize event rather than the literal
        /// selection, but the button state still depends on the selection.
        /// </summary>
        private void OnCPointSelected(IEnumerable<SketchInteractableElement> selectedObjects)
        {
            RefreshControlState();
        }

        private void OnCPointDestroyedListener(string nodeId)
        {
            RefreshControlState();
        }

        public override void OnUserActionChanged(SketchUserActionType toState)
        {
            RefreshControlState();
        }

        /// <summary>
        /// Enables the delete button and the deselect button when at
        /// least one control point is selected; both are disabled otherwise.
        /// </summary>
        private void RefreshControlState()
        {
            // Delete and deselect are enabled together; both need at least one live control point.
            bool hasPointSelection = GetSelectedControlPointCount() > 0;

            if (_button != null)
            {
                _button.interactable = hasPointSelection;
            }

            if (_deselectAllButton != null)
            {
                _deselectAllButton.interactable = hasPointSelection;
            }
        }

        /// <summary>
        /// Counts the valid control points in the current selection — used by
        /// RefreshControlState() to enable or disable the toolbar buttons.
        /// </summary>
        private static int GetSelectedControlPointCount()
        {
            // Destroyed entries are pruned first so they are not counted as selected points.
            SketchInteractableSelection.Instance.RemoveNulls();

            return SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>()
                .Count(x => x != null && x.parentCPoint != null);
        }

        private void DeleteSelectedPoints()
        {
            // Guard keeps the delete action from running on an empty selection.
            if (GetSelectedControlPointCount() == 0)
            {
                return;
            }

            SketchCPointDeleteAction.DeletedAllSelectedCPoints();

            // Refreshed afterwards since the deletion empties the selection that enabled the
            // button.
            RefreshControlState();
        }

        private void DeselectSelectedPoints()
        {
            SketchDrawingState_2DBaseState.OnDeSelectedPoints?.Invoke();

            RefreshControlState();
        }
    }
}
