/*
 * Lets the user type exact Euler angles for the selected shapes and a rotation step size, and
 * shows the selection's current rotation relative to the shape canvas. Selecting an angle field
 * clears it and keeps its number, while submitting or deselecting calls SubmitInput, which picks a
 * PrecisionType from the field and calls SetRotation. SetRotation parses all three fields into the
 * shared _cachedEulerAngles, composes them with the canvas rotation into a world rotation and
 * passes that to ShapeManager. It then refreshes the fields through UpdateUIDisplay. The step size
 * is held in _stepUnit, exposed through RotationStepUnit, and validated the same way as the
 * angles.
 */
using DataModel;
using SmartLocalization;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PreciseRotationUI : PrecisionToolUIBase
    {
        [SerializeField] UIInput _rotationStepUnitInput;
        [SerializeField] UIButton _resetButtonX;
        [SerializeField] UIButton _resetButtonY;
        [SerializeField] UIButton _resetButtonZ;

        /// <summary>
        /// Last parsed angles in canvas space; UpdateUIDisplay shows them instead of the live
        /// rotation while the two stay within _anglePrecisionThreshold.
        /// </summary>
        Vector3 _cachedEulerAngles;
        float _anglePrecisionThreshold = 0.1f; //Cache the last precise input value if the target angle threshold is less than this

        string _valueOnSelect;

        /// <summary>
        /// Set by ParseRotationValues so that SetRotation can tell whether all three fields parsed.
        /// </summary>
        bool _lastParseSucceeded;

        float _stepUnit = 1f;

        public UIInput RotationStepInput
        {
            get
            {
                return _rotationStepUnitInput;
            }
        }

        public float RotationStepUnit
        {
            get
            {
                return _stepUnit;
            }
        }

        /// <summary>
        /// Allowed step range in degrees.
        /// </summary>
        Vector2 _stepMinMaxRange = new Vector2(0.01f, 10f);

        /// <summary>
        /// Axis fields commit on both submit and deselect, so clicking away applies the typed
        /// angle. EventDelegate.Set replaces earlier handlers, so a repeated init does not stack
        /// them.
        /// </summary>
        public override void InitPrecisionUI()
        {
            EventDelegate.Set(_inputX.onSelect, () =>
            {
                SelectedInput(_inputX);
            });

            EventDelegate.Set(_inputY.onSelect, () =>
            {
                SelectedInput(_inputY);
            });

            EventDelegate.Set(_inputZ.onSelect, () =>
            {
                SelectedInput(_inputZ);
            });

            EventDelegate.Set(_inputX.onSubmit, () =>
            {
                SubmitInput(_inputX);
            });

            EventDelegate.Set(_inputY.onSubmit, () =>
            {
                SubmitInput(_inputY);
            });

            EventDelegate.Set(_inputZ.onSubmit, () =>
            {
                SubmitInput(_inputZ);
            });

            EventDelegate.Set(_inputX.onDeselect, () =>
            {
                SubmitInput(_inputX);
            });

            EventDelegate.Set(_inputY.onDeselect, () =>
            {
                SubmitInput(_inputY);
            });

            EventDelegate.Set(_inputZ.onDeselect, () =>
            {
                SubmitInput(_inputZ);
            });

            EventDelegate.Set(_rotationStepUnitInput.onSubmit, ReadStepUnitInput);

            EventDelegate.Set(_rotationStepUnitInput.onSelect, () =>
            {
                SelectedStepInput();
            });

            EventDelegate.Set(_rotationStepUnitInput.onDeselect, ReadStepUnitInput);

            //Rotation Reset
            EventDelegate.Set(_resetButtonX.onClick, () =>
            {
                // Each reset sends "0" for one axis with the other fields' current text and the
                // matching reset PrecisionType.
                SetRotation("0", _inputY.value, _inputZ.value, true, PrecisionType.resetToOriginX);
            });

            EventDelegate.Set(_resetButtonY.onClick, () =>
            {
                SetRotation(_inputX.value, "0", _inputZ.value, true, PrecisionType.resetToOriginY);
            });

            EventDelegate.Set(_resetButtonZ.onClick, () =>
            {
                SetRotation(_inputX.value, _inputY.value, "0", true, PrecisionType.resetToOriginZ);
            });

            UpdateUnitStepInputLabel();

            // Removing before adding keeps the listener subscribed once across repeated inits.
            DimensionsManager.Instance.OnImperialSystemStateChanged -= OnImperialSystemStateChangeListener;
            DimensionsManager.Instance.OnImperialSystemStateChanged += OnImperialSystemStateChangeListener;
        }

        void SelectedInput(UIInput input)
        {
            // Strips the " °" suffix so the kept value is just the number, such as "45.5".
            string inputWithNoChar = Regex.Match(input.value, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;
            _valueOnSelect = inputWithNoChar;
            input.value = string.Empty;
        }

        void SubmitInput(UIInput input)
        {
            if (string.IsNullOrEmpty(input.value))
            {
                input.value = _valueOnSelect;
            }

            // The PrecisionType comes from which field was edited; any field other than X or Y
            // maps to Z.
            PrecisionType currentPrecisionType = input == _inputX ? PrecisionType.resetToOriginX : input == _inputY ? PrecisionType.resetToOriginY : PrecisionType.resetToOriginZ;
            SetRotation(_inputX.value, _inputY.value, _inputZ.value, input.value != _valueOnSelect, currentPrecisionType);
        }

        /// <summary>
        /// Calls ParseRotationValues without a popup and returns the cache, so a field that fails
        /// to parse comes back as 0 and overwrites the cached angle.
        /// </summary>
        public Vector3 GetCurrentRotationFromInputs() //Value from Inputs (in global euler angle)
        {
            ParseRotationValues(_inputX.value, _inputY.value, _inputZ.value);

            return _cachedEulerAngles;
        }

        //Generate Euler angle from X,Y,Z Input
        void ParseRotationValues(string valueX, string valueY, string valueZ, bool showUIFeedback = false)
        {
            //Process the value inputs, can hold some weird keyboard type
            valueX = valueX.Replace(",", ".");
            valueY = valueY.Replace(",", ".");
            valueZ = valueZ.Replace(",", ".");

            valueX = valueX.Replace("\n", "");
            valueY = valueY.Replace("\n", "");
            valueZ = valueZ.Replace("\n", "");

            valueX = Regex.Match(valueX, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;
            valueY = Regex.Match(valueY, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;
            valueZ = Regex.Match(valueZ, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;

            // TryParse writes straight into the cache and sets a failed axis to 0, so a bad field
            // leaves the cache changed even on failure.
            bool parseXSuccess = float.TryParse(valueX, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out _cachedEulerAngles.x);
            bool parseYSuccess = float.TryParse(valueY, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out _cachedEulerAngles.y);
            bool parseZSuccess = float.TryParse(valueZ, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out _cachedEulerAngles.z);
            _lastParseSucceeded = parseXSuccess && parseYSuccess && parseZSuccess;

            if (!parseXSuccess || !parseYSuccess || !parseZSuccess)
            {
                if (showUIFeedback)
                {
                    string header = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch");
                    string message = LanguageManager.Instance.GetTextValue("PrecisionInputParseError");
                    PopupManager.Instance.ShowInfoPopup(header, message, "OK");

                    if (UIInput.current != null)
                    {
                        UIInput.current.label.supportEncoding = true;
                    }
                }

                return;
            }
        }

        void SetRotation(string valueX, string valueY, string valueZ, bool actionMade = true, PrecisionType inputType = PrecisionType.YawAll)
        {
            // Saved because parsing overwrites the cache; on failure it is restored before the
            // display refresh.
            Vector3 previousEulerAngles = _cachedEulerAngles;
            ParseRotationValues(valueX, valueY, valueZ, true);

            if (!_lastParseSucceeded)
            {
                _cachedEulerAngles = previousEulerAngles;
                UpdateUIDisplay();
                return;
            }

            // The typed angles are relative to the canvas, so the canvas world rotation is applied
            // first to get the target world rotation.
            Quaternion globalRot = ShapeManager.Instance.shapeCanvas.canvas.transform.rotation;
            Quaternion globalRotInput = Quaternion.Euler(_cachedEulerAngles);

            ShapeManager.Instance.RotateShapeFromPrecisionEntry(globalRot * globalRotInput, inputType);
            UpdateUIDisplay();

            DimensionsManager.Instance.UpdateNow();

            // A replay action is recorded only in match replay mode and when actionMade is true;
            // SubmitInput passes true only if the field text changed.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay & actionMade)
            {
                ReplayManager.Instance.ActionMade(true, UndoRedoType.active);
            }
        }

        public override void UpdateUIDisplay()
        {
            // Closes the rotate UI when nothing is selected while rotation handles are on.
            // Otherwise, with no group king, the comparison rotation equals the input rotation, so
            // the first branch runs and every field shows "-".
            GameObject groupKing = ShapeManager.Instance.GetGroupKing();

            if (!groupKing && ShapeManager.Instance.IsRotationHandlesOn)
            {
                PrecisionToolUIManager.Instance.TogglePrecisionToolRotateUI();
                return;
            }

            Quaternion inputRotInWorld = Quaternion.Euler(_cachedEulerAngles);
            // The remainder keeps its sign, so -90 stays -90 and 370 becomes 10.
            Vector3 eulerAngles = new Vector3(_cachedEulerAngles.x % 360f, _cachedEulerAngles.y % 360f, _cachedEulerAngles.z % 360f);

            Quaternion canvasInverseRotInWorld = Quaternion.Inverse(ShapeManager.Instance.shapeCanvas.canvas.transform.rotation);
            Quaternion groupKingRotInCanvasSpace = groupKing ? canvasInverseRotInWorld * groupKing.transform.rotation : inputRotInWorld;

            // Within 0.1 degrees the typed angles are shown, so an input of -90 is not replaced by
            // the 270 that eulerAngles would return.
            if (Quaternion.Angle(inputRotInWorld, groupKingRotInCanvasSpace) <= _anglePrecisionThreshold)
            {
                if (!_inputX.isSelected) _inputX.value = groupKing ? eulerAngles.x.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " °" : "-";
                if (!_inputY.isSelected) _inputY.value = groupKing ? eulerAngles.y.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " °" : "-";
                if (!_inputZ.isSelected) _inputZ.value = groupKing ? eulerAngles.z.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " °" : "-";
            }
            else
            {
                // Otherwise the canvas-relative rotation is shown through eulerAngles, each axis
                // in the 0 to 360 range.
                if (!_inputX.isSelected) _inputX.value = groupKing ? groupKingRotInCanvasSpace.eulerAngles.x.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " °" : "-";
                if (!_inputY.isSelected) _inputY.value = groupKing ? groupKingRotInCanvasSpace.eulerAngles.y.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " °" : "-";
                if (!_inputZ.isSelected) _inputZ.value = groupKing ? groupKingRotInCanvasSpace.eulerAngles.z.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " °" : "-";
            }

            if (UIInput.current != null)
            {
                UIInput.current.label.supportEncoding = true;
                UIInput.current.isSelected = false;
            }
        }

        public override void ResetUISettings()
        {
            _stepMinMaxRange = new Vector2(0.01f, 10f);
            // The step always returns to 1 degree.
            SetStepValue(1f);
        }

        void ReadStepUnitInput()
        {
            bool parseSuccess = float.TryParse(Regex.Match(_rotationStepUnitInput.value, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out float value);

            // Steps outside 0.01 to 10 degrees, or text with no number, bring up a popup and leave
            // _stepUnit as it was.
            if (!parseSuccess || value < _stepMinMaxRange.x || value > _stepMinMaxRange.y)
            {
                string header = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch");
                string message = LanguageManager.Instance.GetTextValue("PrecisionInputErrorRange");
                PopupManager.Instance.ShowInfoPopup(header, message, "OK");

                // The restored text is the bare number, without the degree suffix that
                // UpdateUnitStepInputLabel adds.
                _rotationStepUnitInput.value = _stepUnit.ToString(CultureInfo.GetCultureInfo("en-US"));
                return;
            }

            SetStepValue(value);
        }

        void SetStepValue(float value)
        {
            _stepUnit = value;
            _rotationStepUnitInput.isSelected = false;
            _rotationStepUnitInput.label.supportEncoding = true;
            UpdateUnitStepInputLabel();
        }

        void UpdateUnitStepInputLabel()
        {
            // Degrees use the metric decimal format in both unit systems, so the unit-change
            // listener only redraws the same value.
            _rotationStepUnitInput.value = _stepUnit.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " °";
        }

        void OnImperialSystemStateChangeListener(bool to)
        {
            UpdateUnitStepInputLabel();
        }

        void SelectedStepInput()
        {
            // Unlike the axis fields, the step field keeps its number on select instead of being
            // cleared; this pattern has no minus sign, so "-5" would become "5".
            string inputWithNoChar = Regex.Match(_rotationStepUnitInput.value, @"(\d+(\.\d+)?)|(\.\d+)").Value;
            _rotationStepUnitInput.value = inputWithNoChar;
        }

        public void InitFloatingUIAtPosition(Vector3 worldPos)
        {
        }
    }
}
