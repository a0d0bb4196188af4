/*
 * Drives the precise resize side panel. Three numeric fields show the selection's bounding size on
 * each axis, and typing into one rescales the selected group along that axis through ShapeManager.
 * InitPrecisionUI wires the inputs, toggle and reset buttons and must run before the panel is
 * used. After that, the base class Update calls UpdateUIDisplay every frame while the panel is
 * visible. Sizes are applied in millimetres, while the fields show and accept millimetres or
 * inches depending on DimensionsManager's imperial flag. A second field sets the step length of
 * the in-scene scale arrow, which is found lazily and cached.
 */
using DataModel;
using SmartLocalization;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PreciseSizeUI : PrecisionToolUIBase
    {
        /// <summary>
        /// Mirrors ShapeManager's proportional-scale option: init and every panel toggle copy the
        /// option in, and changing the toggle writes it back.
        /// </summary>
        [SerializeField] private UIToggle _resizeToggle;
        [SerializeField] private UIInput _moveUnitInput;
        [SerializeField] private UIButton _resetButtonX;
        [SerializeField] private UIButton _resetButtonY;
        [SerializeField] private UIButton _resetButtonZ;

        private float _diffThreshold = 0.1f;
        /// <summary>
        /// Holds the numeric part of a field's text, captured when the field is selected. It is
        /// restored when the user submits nothing or an invalid value, and it is compared on submit
        /// to decide whether a replay action was made.
        /// </summary>
        private string _valueOnSelect;
        /// <summary>
        /// Clamp range applied in millimetres after unit conversion, so a parsed 0 ends up as 0.1
        /// mm.
        /// </summary>
        private Vector2 _inputValueMinMax = new Vector2(0.1f, 65564);
        /// <summary>
        /// Accepted step lengths in the displayed unit, both ends inclusive; ResetUISettings
        /// restores these defaults.
        /// </summary>
        private Vector2 _stepMinMaxRange = new Vector2(0.01f, 10f);
        /// <summary>
        /// Scale arrow taken from DimensionsManager's in-scene UI dictionary on first need;
        /// SetStepValue requires it to be set.
        /// </summary>
        private ScaleArrowUI _cachedScaleArrowUI;

        public override void InitPrecisionUI()
        {
            // Selecting a field reduces its text to the bare number, remembers it and clears the
            // field for fresh typing.
            EventDelegate.Set(_inputX.onSelect, () => SelectedInput(_inputX));
            EventDelegate.Set(_inputY.onSelect, () => SelectedInput(_inputY));
            EventDelegate.Set(_inputZ.onSelect, () => SelectedInput(_inputZ));

            EventDelegate.Set(_resizeToggle.onChange, ToggleResizeMode);

            // Submit and deselect both apply the value, so it is committed whether the user
            // confirms or clicks away.
            EventDelegate.Set(_inputX.onSubmit, () => SubmitInput(DimensionType.X, _inputX));
            EventDelegate.Set(_inputY.onSubmit, () => SubmitInput(DimensionType.Y, _inputY));
            EventDelegate.Set(_inputZ.onSubmit, () => SubmitInput(DimensionType.Z, _inputZ));

            EventDelegate.Set(_inputX.onDeselect, () => SubmitInput(DimensionType.X, _inputX));
            EventDelegate.Set(_inputY.onDeselect, () => SubmitInput(DimensionType.Y, _inputY));
            EventDelegate.Set(_inputZ.onDeselect, () => SubmitInput(DimensionType.Z, _inputZ));

            EventDelegate.Set(_moveUnitInput.onSubmit, ReadMoveUnitInput);
            EventDelegate.Set(_moveUnitInput.onSelect, () => SelectedInput(_moveUnitInput));
            EventDelegate.Set(_moveUnitInput.onDeselect, ReadMoveUnitInput);

            // Each reset passes the text "20" through the same parser as typed input, so in
            // imperial mode it is read as 20 inches and converted to millimetres before scaling.
            EventDelegate.Set(_resetButtonX.onClick, () => SetGlobalScale(DimensionType.X, 20.ToString()));
            EventDelegate.Set(_resetButtonY.onClick, () => SetGlobalScale(DimensionType.Y, 20.ToString()));
            EventDelegate.Set(_resetButtonZ.onClick, () => SetGlobalScale(DimensionType.Z, 20.ToString()));

            // ShapeManager may not exist yet during init, so the toggle is synced only when it
            // does.
            if (ShapeManager.Instance)
            {
                UpdateToggle(ShapeManager.Instance.GetOptionScaleProportional());
            }
            // With no scale arrow found yet, the step field falls back to showing 1 mm.
            UpdateUnitStepInputLabel(1f);

            // Removing the handler before adding it keeps a single subscription if InitPrecisionUI
            // runs more than once.
            DimensionsManager.Instance.OnImperialSystemStateChanged -= OnImperialSystemStateChangeListener;
            DimensionsManager.Instance.OnImperialSystemStateChanged += OnImperialSystemStateChangeListener;
        }

        /// <summary>
        /// The regex keeps the first run of digits with an optional fraction, or a bare fraction,
        /// so "12.50 [sup]mm" becomes "12.50" and a leading minus is dropped.
        /// </summary>
        private void SelectedInput(UIInput input)
        {
            var value = Regex.Match(input.value, @"(\d+(\.\d+)?)|(\.\d+)").Value;
            _valueOnSelect = value;
            input.value = string.Empty;
        }

        /// <summary>
        /// An empty field falls back to the captured value. The scale is then applied with
        /// actionMade true only when the text differs from what was captured, and a rejected value
        /// puts the captured number back.
        /// </summary>
        private void SubmitInput(DimensionType dimensionType, UIInput input)
        {
            if (string.IsNullOrEmpty(input.value))
            {
                input.value = _valueOnSelect;
            }

            if (!SetGlobalScale(dimensionType, input.value, input.value != _valueOnSelect))
            {
                input.value = _valueOnSelect;
            }
        }

        /// <summary>
        /// After the base shows or hides the panel, the proportional toggle is resynced so it
        /// reflects the current option on every toggle.
        /// </summary>
        public override void TogglePrecisionToolUI(bool to)
        {
            base.TogglePrecisionToolUI(to);
            if (ShapeManager.Instance)
            {
                UpdateToggle(ShapeManager.Instance.GetOptionScaleProportional());
            }
        }

        private void ToggleResizeMode()
        {
            ShapeManager.Instance.SetScaleMode(_resizeToggle.value, false);
        }

        private void UpdateToggle(bool isFixState)
        {
            _resizeToggle.value = isFixState;
        }

        /// <summary>
        /// Measures ShapeManager's current selection bounds rather than the king's own object; the
        /// king only decides whether there is a selection to show.
        /// </summary>
        public override void UpdateUIDisplay()
        {
            var king = ShapeManager.Instance.GetGroupKing();
            if (king)
            {
                var designProperties = ShapeManager.Instance.GetDesign();
                var view = king.GetComponent<ViewShape>();
                var bounds = ShapeManager.Instance.currentSelectionBounds;

                var imperial = DimensionsManager.Instance.UsingImperialSystem;

                // Dotting with a unit axis picks that component of the bounds size, and Abs keeps
                // it non-negative.
                var xSize = Mathf.Abs(Vector3.Dot(bounds.size, Vector3.right));
                var ySize = Mathf.Abs(Vector3.Dot(bounds.size, Vector3.up));
                var zSize = Mathf.Abs(Vector3.Dot(bounds.size, Vector3.forward));

                // Bounds are in millimetres and are converted to inches for display.
                if (DimensionsManager.Instance.UsingImperialSystem)
                {
                    xSize *= DesignProperties.MmToInch;
                    ySize *= DesignProperties.MmToInch;
                    zSize *= DesignProperties.MmToInch;
                }

                // A field being edited is skipped so the per-frame refresh does not overwrite
                // typing. The text is the number in the configured decimal format with invariant
                // culture, followed by an inch mark or a [sup]mm suffix.
                if (!_inputX.isSelected)
                {
                    _inputX.value = xSize.ToString(imperial ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + (imperial ? " \"" : " [sup]mm");
                }

                if (!_inputY.isSelected)
                {
                    _inputY.value = ySize.ToString(imperial ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + (imperial ? " \"" : " [sup]mm");
                }

                if (!_inputZ.isSelected)
                {
                    _inputZ.value = zSize.ToString(imperial ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + (imperial ? " \"" : " [sup]mm");
                }

                // Re-enables markup on whichever input is active and deselects it, so its label
                // renders the unit suffix again.
                if (UIInput.current != null)
                {
                    UIInput.current.label.supportEncoding = true;
                    UIInput.current.isSelected = false;
                }
            }
            else
            {
                // Without a king there is nothing to measure, so dashes are shown and an open
                // precise scale mode is toggled off through the manager.
                _inputX.value = "-";
                _inputY.value = "-";
                _inputZ.value = "-";

                if (ShapeManager.Instance.IsPreciseScaleUIOn)
                {
                    PrecisionToolUIManager.Instance.TogglePrecisionToolResizeUI();
                }
            }
        }

        /// <summary>
        /// Restores the default step range. If the scale arrow is known, it also sets the step to 1
        /// mm or 0.04 in, and SetStepValue converts the inch value to millimetres.
        /// </summary>
        public override void ResetUISettings()
        {
            _stepMinMaxRange = new Vector2(0.01f, 10);
            if (_cachedScaleArrowUI)
            {
                SetStepValue(DimensionsManager.Instance.UsingImperialSystem ? 0.04f : 1f);
            }
        }

        /// <summary>
        /// Returns false and shows a popup when the text has no parsable number or the number lies
        /// outside 0 to 250 in the displayed unit. Otherwise it scales in millimetres and returns
        /// true.
        /// </summary>
        private bool SetGlobalScale(DimensionType dir, string inputValue, bool actionMade = true)
        {
            // Commas become points, so "12,5" parses as 12.5 under en-US rules.
            inputValue = inputValue.Replace(",", ".");

            inputValue = inputValue.Replace("\n", "");
            // Keeps only the first unsigned number, so "-5" becomes "5", and text with no digits
            // becomes empty and fails parsing.
            inputValue = Regex.Match(inputValue, @"(\d+(\.\d+)?)|(\.\d+)").Value;


            var target = 0f;
            if (!float.TryParse(
                inputValue,
                System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowDecimalPoint |
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.GetCultureInfo("en-US"), out target) ||
                target > 250f || target < 0)
            {
                var header = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch");
                var body = LanguageManager.Instance.GetTextValue("PrecisionInputErrorRange0to250");
                PopupManager.Instance.ShowInfoPopup(header, body, "OK");

                if (UIInput.current != null)
                {
                    UIInput.current.label.supportEncoding = true;
                }

                return false;
            }


            // The range is checked in the displayed unit first, then inches are converted, so 10
            // in becomes 10 × InchToMm millimetres.
            if (DimensionsManager.Instance.UsingImperialSystem)
            {
                target *= DesignProperties.InchToMm;
            }

            // Clamping raises an accepted 0 to 0.1 mm before scaling.
            target = Mathf.Clamp(target, _inputValueMinMax.x, _inputValueMinMax.y);
            ShapeManager.Instance.ScaleShapeTo(dir, target);
            // Refreshes the fields and the in-scene dimensions immediately instead of waiting for
            // the next frame.
            UpdateUIDisplay();
            DimensionsManager.Instance.UpdateNow();


            // A replay action is recorded only when a match replay design is loaded and the caller
            // reports a real change.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && actionMade)
            {
                ReplayManager.Instance.ActionMade();
            }

            return true;
        }


        #region UNIT_SETTINGS

        /// <summary>
        /// Parses the step field. Empty text restores the label from the current step, invalid or
        /// out-of-range text shows a popup and rewrites the label, and a valid number becomes the
        /// new step.
        /// </summary>
        private void ReadMoveUnitInput()
        {
            if (_cachedScaleArrowUI == null)
            {
                // Caches the scale arrow here because both the error path and SetStepValue read
                // it.
                _cachedScaleArrowUI = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.ScaleArrow] as ScaleArrowUI;
            }

            if (string.IsNullOrEmpty(_moveUnitInput.value))
            {
                UpdateUnitStepInputLabel();
                return;
            }

            // Unlike the size parser, this pattern keeps a leading minus, so "-1" parses to -1 and
            // is rejected by the 0.01 lower bound instead of being read as 1.
            var match = Regex.Match(_moveUnitInput.value, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))");
            var value = match.Value;

            float convertedValue;
            if (!float.TryParse(value, System.Globalization.NumberStyles.AllowThousands |
                                       System.Globalization.NumberStyles.AllowDecimalPoint |
                                       System.Globalization.NumberStyles.AllowLeadingWhite |
                                       System.Globalization.NumberStyles.AllowTrailingWhite |
                                       System.Globalization.NumberStyles.AllowLeadingSign |
                                       System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.GetCultureInfo("en-US"), out convertedValue) ||
                convertedValue < _stepMinMaxRange.x ||
                convertedValue > _stepMinMaxRange.y)
            {
                // Shows the range error, then rebuilds the label from the stored step in
                // millimetres (divided into inches in imperial mode) and deselects the field.
                var header = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch");
                var body = LanguageManager.Instance.GetTextValue("PrecisionInputErrorRange");
                PopupManager.Instance.ShowInfoPopup(header, body, "OK");

                //Reset the text value
                _moveUnitInput.value = DimensionsManager.Instance.UsingImperialSystem ? (_cachedScaleArrowUI.CurrentStepLength / DesignProperties.InchToMm).ToString(DimensionsManager.Instance.ISDecimalType, System.Globalization.CultureInfo.InvariantCulture) + " \"" : _cachedScaleArrowUI.CurrentStepLength.ToString(DimensionsManager.Instance.MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + " [sup]mm";
                _moveUnitInput.isSelected = false;
                _moveUnitInput.label.supportEncoding = true;
                return;
            }

            SetStepValue(convertedValue);
        }

        /// <summary>
        /// Takes a value in the displayed unit and stores it on the arrow in millimetres; for
        /// example, 0.04 in becomes 0.04 × InchToMm.
        /// </summary>
        private void SetStepValue(float value)
        {
            _cachedScaleArrowUI.CurrentStepLength = DimensionsManager.Instance.UsingImperialSystem ? value * DesignProperties.InchToMm : value;
            _moveUnitInput.isSelected = false;
            _moveUnitInput.label.supportEncoding = true;
            UpdateUnitStepInputLabel();
        }

        /// <summary>
        /// Prefers the cached arrow's step, then tries to find and cache the arrow, and uses
        /// readValue (in millimetres) only when no arrow exists. The text is formatted like the
        /// size fields.
        /// </summary>
        private void UpdateUnitStepInputLabel(float readValue = 1f)
        {
            if (_cachedScaleArrowUI != null)
            {
                readValue = _cachedScaleArrowUI.CurrentStepLength;
            }
            else if ((DimensionsManager.Instance.InSceneUIDictionary != null) &&
                     DimensionsManager.Instance.InSceneUIDictionary.ContainsKey(InSceneUIType.ScaleArrow) && DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.ScaleArrow] != null)
            {
                _cachedScaleArrowUI = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.ScaleArrow] as ScaleArrowUI;
                readValue = _cachedScaleArrowUI.CurrentStepLength;
            }

            _moveUnitInput.value = DimensionsManager.Instance.UsingImperialSystem ? (readValue * DesignProperties.MmToInch).ToString(DimensionsManager.Instance.ISDecimalType, System.Globalization.CultureInfo.InvariantCulture) + " \"" : readValue.ToString(DimensionsManager.Instance.MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + " [sup]mm";
            _moveUnitInput.isSelected = false;
            _moveUnitInput.label.supportEncoding = true;
        }

        /// <summary>
        /// Rewrites the step label in the newly active unit; the size fields follow on the next
        /// UpdateUIDisplay.
        /// </summary>
        private void OnImperialSystemStateChangeListener(bool to)
        {
            UpdateUnitStepInputLabel();
        }

        #endregion
    }
}
