/*
 * Lets the user type an exact X, Y, Z position for the current shape selection and a step length
 * for stepped moves, and writes the live selection position back into those fields.
 * InitPrecisionUI wires each field: selecting clears it and keeps its number, and submitting or
 * deselecting runs SubmitInput, which hands all three strings to SetGlobalPosition. That method
 * parses and range-checks the text, flips Z, converts inches to millimetres and moves the
 * selection through ShapeManager. It then calls UpdateUIDisplay, which converts back and rewrites
 * every field not being edited. _cachedGlobalPosition is shared between the two, so a just-typed
 * value survives small float drift.
 */
using DataModel;
using SmartLocalization;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PrecisePositionUI : PrecisionToolUIBase
    {
        /// <summary>
        /// Prefab cloned twice in InitPrecisionUI: once for the platform origin marker and once for
        /// the selection's reference point.
        /// </summary>
        public GameObject originMarkerPrefab;

        [SerializeField] UIInput _moveUnitInput;
        [SerializeField] UIToggle _positionModeToggle;
        [SerializeField] UIButton _resetButtonX;
        [SerializeField] UIButton _resetButtonY;
        [SerializeField] UIButton _resetButtonZ;

        /// <summary>
        /// Last accepted position in internal millimetre units with Z already negated;
        /// UpdateUIDisplay shows it instead of the live position while the two stay within
        /// _diffThreshold.
        /// </summary>
        Vector3 _cachedGlobalPosition;
        Vector3 _cachedDisplayValue;

        GameObject _shapeOriginMarker;
        GameObject _platformOriginMaker;
        Vector3 _origOriginMarkerScale;

        bool _originMarkersInit;

        StepMoveUI _cachedStepMoveUI;

        /// <summary>
        /// Number extracted from a field when it was selected; used to refill an empty field on
        /// submit and to restore the field when SetGlobalPosition rejects the input.
        /// </summary>
        string _valueOnSelect;

        float _diffThreshold = 0.01f; //Cache the last precise input value if the target diff threshold is less than this

        public UIInput MoveUnitInput
        {
            get
            {
                return _moveUnitInput;
            }
        }

        /// <summary>
        /// Allowed step length in the units currently shown (inches or millimetres), checked before
        /// any conversion.
        /// </summary>
        Vector2 _stepMinMaxRange = new Vector2(0.01f, 10f);

        /// <summary>
        /// EventDelegate.Set replaces any delegates already on each event, so calling this again
        /// does not stack handlers.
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

            // Each axis field passes a one-hot vector naming the axis the user edited, so
            // SetGlobalPosition range-checks only that axis.
            EventDelegate.Set(_inputX.onSubmit, () =>
            {
                SubmitInput(_inputX, new Vector3Int(1, 0, 0));
            });

            EventDelegate.Set(_inputY.onSubmit, () =>
            {
                SubmitInput(_inputY, new Vector3Int(0, 1, 0));
            });

            EventDelegate.Set(_inputZ.onSubmit, () =>
            {
                SubmitInput(_inputZ, new Vector3Int(0, 0, 1));
            });

            // Deselecting commits the same way as submitting, so clicking away from a field
            // applies what was typed.
            EventDelegate.Set(_inputX.onDeselect, () =>
            {
                SubmitInput(_inputX, new Vector3Int(1, 0, 0));
            });

            EventDelegate.Set(_inputY.onDeselect, () =>
            {
                SubmitInput(_inputY, new Vector3Int(0, 1, 0));
            });

            EventDelegate.Set(_inputZ.onDeselect, () =>
            {
                SubmitInput(_inputZ, new Vector3Int(0, 0, 1));
            });

            EventDelegate.Set(_moveUnitInput.onSubmit, ReadMoveUnitInput);

            EventDelegate.Set(_moveUnitInput.onSelect, () =>
            {
                SelectedInput(_moveUnitInput);
            });

            EventDelegate.Set(_moveUnitInput.onDeselect, ReadMoveUnitInput);

            EventDelegate.Set(_positionModeToggle.onChange, TogglePositionMode);

            //Position Reset
            EventDelegate.Set(_resetButtonX.onClick, () =>
            {
                // Resets send "0" for one axis and the other fields' current text. The 250 limit
                // is checked only on the axis being reset, but the other two fields must still
                // parse.
                SetGlobalPosition("0", _inputY.value, _inputZ.value, new Vector3Int(1, 0, 0));
            });

            EventDelegate.Set(_resetButtonY.onClick, () =>
            {
                SetGlobalPosition(_inputX.value, "0", _inputZ.value, new Vector3Int(0, 1, 0));
            });

            EventDelegate.Set(_resetButtonZ.onClick, () =>
            {
                SetGlobalPosition(_inputX.value, _inputY.value, "0", new Vector3Int(0, 0, 1));
            });

            _shapeOriginMarker = Instantiate(originMarkerPrefab);
            _shapeOriginMarker.gameObject.name = "SceneUI - ShapeOriginMaker";

            // The platform marker starts at (0, 0, -0.1) and is turned 180 degrees about Z;
            // UpdateUIDisplay reapplies the same local pose once it is parented to the canvas.
            _platformOriginMaker = Instantiate(originMarkerPrefab, new Vector3(0f, 0f, -0.1f), Quaternion.Euler(0f, 0f, 180f));
            _platformOriginMaker.gameObject.name = "SceneUI - PlatformOriginMaker";
            // The prefab's scale is captured here and reapplied after each reparenting in
            // UpdateUIDisplay.
            _origOriginMarkerScale = _shapeOriginMarker.transform.localScale;

            UpdateUnitStepInputLabel();

            // Removing before adding keeps the listener subscribed once even if InitPrecisionUI
            // runs more than once.
            DimensionsManager.Instance.OnImperialSystemStateChanged -= OnImperialSystemStateChangeListener;
            DimensionsManager.Instance.OnImperialSystemStateChanged += OnImperialSystemStateChangeListener;
        }

        void SelectedInput(UIInput input)
        {
            // Keeps only the first number in the text, dropping unit suffixes, so "12.5 [sup]mm"
            // becomes "12.5" and "-.5" stays "-.5"; text with no number gives an empty string.
            string inputWithNoChar = Regex.Match(input.value, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;

            _valueOnSelect = inputWithNoChar;
            input.value = string.Empty;
        }

        void DeselectedInput(UIInput input)
        {
            input.label.supportEncoding = true;
        }

        void ToggleOriginMarkers(bool on)
        {
            _platformOriginMaker.SetActive(on);
            _shapeOriginMarker.SetActive(on);
        }

        /// <summary>
        /// Computes the displayed position from the group king. In global mode this is its world
        /// position. Otherwise it is the bounds' max-Z point minus the canvas position, expressed
        /// along the group king's local axes, and the origin markers are placed from the same data.
        /// </summary>
        public override void UpdateUIDisplay()
        {
            var groupKing = ShapeManager.Instance.GetGroupKing();

            var combinedSelectionOriginalBounds = ShapeManager.Instance.currentSelectionBounds;
            var combinedSelectionOriginalRotation = ShapeManager.Instance.currentSelectionWorldRotation; //In global rot

            if (groupKing)
            {
                var groupKingPos = groupKing.transform.position;

                // Point on the selection bounds at the centre in X and Y and at the far Z face.
                // The bounds are taken as local to the group king, so the point is carried to
                // world space with its matrix.
                Vector3 zMaxPoint = new Vector3(combinedSelectionOriginalBounds.center.x, combinedSelectionOriginalBounds.center.y, combinedSelectionOriginalBounds.center.z + combinedSelectionOriginalBounds.extents.z);
                Vector3 zMaxPointInWorld = groupKing.transform.localToWorldMatrix.MultiplyPoint(zMaxPoint);

                if (!ShapeManager.Instance.IsGlobalPosition)
                {
                    var offset = zMaxPointInWorld - ShapeManager.Instance.shapeCanvas.canvas.transform.position;
                    // MultiplyVector ignores translation, so only the group king's rotation and
                    // scale act on the offset from the canvas.
                    groupKingPos = groupKing.transform.worldToLocalMatrix.MultiplyVector(offset);
                }

                // If the selection landed within 0.01 of the last accepted input, the typed value
                // is shown instead of the drifted float, so 12.5 is not redisplayed as 12.49998.
                if (Vector3.Distance(groupKingPos, _cachedGlobalPosition) <= _diffThreshold)
                {
                    _cachedDisplayValue = _cachedGlobalPosition;
                    Vector3 value = _cachedDisplayValue;

                    // Millimetres to inches: 50.8 mm × 0.03937008 ≈ 2.0 inches.
                    if (DimensionsManager.Instance.UsingImperialSystem) value = value * 0.03937008f; //Apply Metric to Imperial

                    // Z is stored negated internally, so it is negated again here to match what
                    // the user typed.
                    value.z = -value.z; //Flip Z-axis, can do that late for display

                    // Fields the user is editing are left alone so a refresh does not overwrite
                    // their typing.
                    if (!_inputX.isSelected) _inputX.value = value.x.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture);
                    if (!_inputY.isSelected) _inputY.value = value.y.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture);
                    if (!_inputZ.isSelected) _inputZ.value = value.z.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture);
                }
                else
                {
                    Vector3 value = groupKingPos;
                    _cachedDisplayValue = value;

                    if (DimensionsManager.Instance.UsingImperialSystem) value = value * 0.03937008f; //Apply Metric to Imperial

                    value.z = -value.z;

                    if (!_inputX.isSelected) _inputX.value = value.x.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture);
                    if (!_inputY.isSelected) _inputY.value = value.y.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture);
                    if (!_inputZ.isSelected) _inputZ.value = value.z.ToString(DimensionsManager.Instance.UsingImperialSystem ? DimensionsManager.Instance.ISDecimalType : DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture);
                }

                // Both markers are reparented under the canvas on every refresh, and their scale
                // is reset to the prefab value afterwards.
                _platformOriginMaker.transform.parent = ShapeManager.Instance.shapeCanvas.canvas.transform;
                _platformOriginMaker.transform.localPosition = new Vector3(0f, 0f, -0.1f);
                _platformOriginMaker.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                _platformOriginMaker.transform.localScale = _origOriginMarkerScale;

                _shapeOriginMarker.transform.parent = ShapeManager.Instance.shapeCanvas.canvas.transform;
                _shapeOriginMarker.transform.position = zMaxPointInWorld;
                _shapeOriginMarker.transform.rotation = combinedSelectionOriginalRotation;
                _shapeOriginMarker.transform.localScale = _origOriginMarkerScale;
            }
            else
            {
                // With no group king there is nothing to show, so the fields read "-" and the move
                // UI is toggled through its manager if it is on.
                _inputX.value = "-";
                _inputY.value = "-";
                _inputZ.value = "-";

                if (ShapeManager.Instance.IsPreciseMoveUIOn)
                {
                    PrecisionToolUIManager.Instance.TogglePrecisionToolMoveUI();
                }
            }
        }

        public override void ResetUISettings()
        {
            _stepMinMaxRange = new Vector2(0.01f, 10f);

            if (_cachedStepMoveUI)
            {
                // The default step is 1 mm, or 0.04 inches, which SetStepValue stores as 1.016 mm.
                // It is applied only after the StepMoveUI has been found.
                SetStepValue(DimensionsManager.Instance.UsingImperialSystem ? 0.04f : 1f);
            }
        }

        void SubmitInput(UIInput input, Vector3Int modifiedVector)
        {
            // An empty field means the user selected it and typed nothing, so the value it held on
            // select is put back.
            if (string.IsNullOrEmpty(input.value))
            {
                input.value = _valueOnSelect;
            }

            // The last argument is true when the design was loaded for match replay or the field
            // text differs from its value on select.
            if (!SetGlobalPosition(_inputX.value, _inputY.value, _inputZ.value, modifiedVector, (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay) | (input.value != _valueOnSelect)))
            {
                // On rejection the edited field gets back its value on select.
                input.value = _valueOnSelect;
            }
        }

        /// <summary>
        /// Returns false and shows a popup when any field fails to parse or the modified axis
        /// exceeds 250 in displayed units; returns true after moving the selection and refreshing
        /// the display.
        /// </summary>
        bool SetGlobalPosition(string valueX, string valueY, string valueZ, Vector3Int modifiedVector, bool actionMade = true)
        {
            //Process the value inputs, can hold some weird keyboard type
            valueX = valueX.Replace(",", ".");
            // Commas become decimal points, so "1,5" parses as 1.5; a thousands separator is
            // treated the same way, making "1,000" equal 1.
            valueY = valueY.Replace(",", ".");
            valueZ = valueZ.Replace(",", ".");

            valueX = valueX.Replace("\n", "");
            valueY = valueY.Replace("\n", "");
            valueZ = valueZ.Replace("\n", "");

            // The first number is taken from each field so unit suffixes are dropped; no number
            // leaves an empty string, which then fails to parse.
            valueX = Regex.Match(valueX, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;
            valueY = Regex.Match(valueY, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;
            valueZ = Regex.Match(valueZ, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value;

            Vector3 value = new Vector3();
            // Parsing uses en-US rules regardless of the system culture, matching the period
            // produced above.
            bool parseXSuccess = float.TryParse(valueX, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out value.x);
            bool parseYSuccess = float.TryParse(valueY, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out value.y);
            bool parseZSuccess = float.TryParse(valueZ, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out value.z);

            // Only the axis named by modifiedVector is limited to ±250; the others only need to
            // parse.
            if (!parseXSuccess || !parseYSuccess || !parseZSuccess ||
                ((Mathf.Abs(value.x) > 250f && modifiedVector.x == 1) ||
                (Mathf.Abs(value.y) > 250f && modifiedVector.y == 1) ||
                (Mathf.Abs(value.z) > 250f && modifiedVector.z == 1)))
            {
                string header = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch");
                string message = LanguageManager.Instance.GetTextValue("PrecisionInputErrorRange250");
                PopupManager.Instance.ShowInfoPopup(header, message, "OK");

                if (UIInput.current != null)
                {
                    UIInput.current.label.supportEncoding = true;
                }

                return false;
            }

            _cachedGlobalPosition = value;

            // Input Z is negated before storing; UpdateUIDisplay negates it back for display.
            _cachedGlobalPosition.z = -_cachedGlobalPosition.z; //Flip Z-axis for input

            if (DimensionsManager.Instance.UsingImperialSystem)
            {
                // Inches to millimetres: 2 inches become 50.8.
                _cachedGlobalPosition.x *= 25.4f;
                _cachedGlobalPosition.y *= 25.4f;
                _cachedGlobalPosition.z *= 25.4f;
            }

            // A non-zero result from MoveShapeToPosition replaces the cached target, so the next
            // display compares against where the selection ended up; a zero result keeps the typed
            // target.
            var currentSelectionPositionClamp = ShapeManager.Instance.MoveShapeToPosition(_cachedGlobalPosition, false, false);

            if (currentSelectionPositionClamp != Vector3.zero)
            {
                _cachedGlobalPosition = currentSelectionPositionClamp;
            }

            // Refreshing before deselecting lets the other fields update, while the field still
            // marked selected keeps its own text.
            UpdateUIDisplay();

            if (UIInput.current != null)
            {
                UIInput.current.label.supportEncoding = true;
                UIInput.current.isSelected = false;
            }

            // A replay action is recorded only when the design was loaded for match replay and
            // actionMade is true.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay & actionMade)
            {
                ReplayManager.Instance.ActionMade(true, UndoRedoType.active);
            }

            return true;
        }

        /// <summary>
        /// Finds the StepMoveUI on first use, then validates the typed step against
        /// _stepMinMaxRange in displayed units before storing it.
        /// </summary>
        void ReadMoveUnitInput()
        {
            if (_cachedStepMoveUI == null)
            {
                _cachedStepMoveUI = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Move] as StepMoveUI;
            }

            // Empty text only refreshes the label, which shows the current step again.
            if (string.IsNullOrEmpty(_moveUnitInput.value))
            {
                UpdateUnitStepInputLabel();
                return;
            }

            bool parseSuccess = float.TryParse(Regex.Match(_moveUnitInput.value, @"(-?(\d+(\.\d+)?)|(\.\d+))|(-?(\.\d+))").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.GetCultureInfo("en-US"), out float value);
            if (!parseSuccess || value < _stepMinMaxRange.x || value > _stepMinMaxRange.y)
            {
                string header = LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch");
                string message = LanguageManager.Instance.GetTextValue("PrecisionInputErrorRange");
                PopupManager.Instance.ShowInfoPopup(header, message, "OK");

                // On rejection the label is rebuilt from the current step, in inches or
                // millimetres; the step itself is unchanged.
                _moveUnitInput.value = DimensionsManager.Instance.UsingImperialSystem ? (_cachedStepMoveUI.CurrentStepLength / 25.4f).ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + " \"" : _cachedStepMoveUI.CurrentStepLength.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " [sup]mm";
                _moveUnitInput.isSelected = false;
                _moveUnitInput.label.supportEncoding = true;
                return;
            }

            SetStepValue(value);
        }

        void SetStepValue(float value)
        {
            // The step is stored in millimetres, so an imperial entry is multiplied by 25.4.
            _cachedStepMoveUI.CurrentStepLength = DimensionsManager.Instance.UsingImperialSystem ? value * 25.4f : value;
            _moveUnitInput.isSelected = false;
            _moveUnitInput.label.supportEncoding = true;
            UpdateUnitStepInputLabel();
        }

        /// <summary>
        /// Shows the StepMoveUI's step when one is available; otherwise the default 1 is formatted,
        /// so the label reads 1 mm or about 0.039 inches.
        /// </summary>
        void UpdateUnitStepInputLabel(float readValue = 1f)
        {
            if (_cachedStepMoveUI != null)
            {
                readValue = _cachedStepMoveUI.CurrentStepLength;
            }
            else if (DimensionsManager.Instance.InSceneUIDictionary != null && DimensionsManager.Instance.InSceneUIDictionary.ContainsKey(InSceneUIType.Move) && DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Move] != null)
            {
                _cachedStepMoveUI = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Move] as StepMoveUI;
                readValue = _cachedStepMoveUI.CurrentStepLength;
            }

            // Imperial labels end in an inch mark and metric ones in a "[sup]mm" tag; turning
            // label encoding on lets that markup render.
            _moveUnitInput.value = DimensionsManager.Instance.UsingImperialSystem ? (readValue * 0.03937008f).ToString(DimensionsManager.Instance.ISDecimalType, CultureInfo.InvariantCulture) + " \"" : readValue.ToString(DimensionsManager.Instance.MetricDecimalType, CultureInfo.InvariantCulture) + " [sup]mm";
            _moveUnitInput.isSelected = false;
            _moveUnitInput.label.supportEncoding = true;
        }

        /// <summary>
        /// Only the label depends on the unit system; the stored step is always millimetres.
        /// </summary>
        void OnImperialSystemStateChangeListener(bool to)
        {
            UpdateUnitStepInputLabel();
        }

        void TogglePositionMode()
        {
            ShapeManager.Instance.SetPositionMode(_positionModeToggle.value);
        }

        /// <summary>
        /// The origin markers follow the visibility of anchorRoot; when it is hidden the position
        /// mode is reset and the toggle is cleared.
        /// </summary>
        public override void OnPreciseToolUIStateChanged()
        {
            ToggleOriginMarkers(anchorRoot.activeSelf);

            if (!anchorRoot.activeSelf)
            {
                ShapeManager.Instance.ResetPositionMode();
                _positionModeToggle.value = false;
            }
        }
    }
}
