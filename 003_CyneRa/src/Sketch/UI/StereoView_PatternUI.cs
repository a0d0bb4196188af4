/*
 * Drives the pattern panel. It reads a copy count, a spacing or plane rotation, the enabled axes
 * and a radial centre from input fields and from tab and axis buttons. It packs them into a
 * PatternRequest and sends it to the loaded SketchDrawingState_Pattern on each change. Linear and
 * radial modes share the count and spacing fields, so SetMode saves the outgoing mode's text into
 * per-mode cached strings and loads the incoming mode's. Static events from the pattern state come
 * back in to toggle the selection screen, enable confirm and mirror a radial centre set elsewhere.
 * Lengths are kept raw in metres and converted through ImperialUnitHelper only for display.
 */
using System.Collections.Generic;
using CyneRa.Common;
using Sketch.Components;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class StereoView_PatternUI : MonoBehaviour
    {
        /// <summary>
        /// Names the axis button that was pressed so ToggleAxis can flip the matching flag; the
        /// buttons sit in the axis section, which only linear mode shows.
        /// </summary>
        private enum Axis
        {
            X,
            Y,
            Z
        }

        [Header("UI Components")]
        [SerializeField] private TMP_InputField _countInput;
        /// <summary>
        /// Shared by both modes: linear spacing in display units, or radial plane rotation in
        /// degrees, with its label swapped by UpdateModeVisuals.
        /// </summary>
        [SerializeField] private TMP_InputField _spacingInput;
        /// <summary>
        /// Radial centre components in display units; TryParseCenterInputs succeeds only when all
        /// three exist and parse.
        /// </summary>
        [SerializeField] private TMP_InputField _centerXInput;
        [SerializeField] private TMP_InputField _centerYInput;
        [SerializeField] private TMP_InputField _centerZInput;
        /// <summary>
        /// Enabled only when the pattern state reports a confirmable request, and disabled while it
        /// is processing.
        /// </summary>
        [SerializeField] private Button _confirmButton;
        [SerializeField] private TextMeshProUGUI _countLabel;
        [SerializeField] private TextMeshProUGUI _spacingLabel;
        [SerializeField] private TextMeshProUGUI _radialSuffixText;
        /// <summary>
        /// UpdateModeVisuals shows the axis section only in linear mode, and the radial section and
        /// suffix text only in radial mode.
        /// </summary>
        [SerializeField] private GameObject _axisSection;
        [SerializeField] private GameObject _radialSection;

        [Header("Mode UI")]
        [SerializeField] private Button _linearTabButton;
        [SerializeField] private Button _radialTabButton;
        [Header("Tab Colours")]
        [SerializeField] private Color _tabSelectedBackground = new Color(1.0f, 0.97f, 0.85f, 0.95f);
        [SerializeField] private Color _tabUnselectedBackground = new Color(1.0f, 1.0f, 1.0f, 0.55f);

        [Header("Axis Buttons")]
        [SerializeField] private Button _xAxisButton;
        [SerializeField] private Button _yAxisButton;
        [SerializeField] private Button _zAxisButton;

        [Header("Axis Visuals - X")]
        [SerializeField] private Image _xAxisOutline;
        [SerializeField] private Image _xAxisFill;
        [SerializeField] private GameObject _xAxisActiveRing;
        [SerializeField] private GameObject _xAxisInactiveRing;

        [Header("Axis Visuals - Y")]
        [SerializeField] private Image _yAxisOutline;
        [SerializeField] private Image _yAxisFill;
        [SerializeField] private GameObject _yAxisActiveRing;
        [SerializeField] private GameObject _yAxisInactiveRing;

        [Header("Axis Visuals - Z")]
        [SerializeField] private Image _zAxisOutline;
        [SerializeField] private Image _zAxisFill;
        [SerializeField] private GameObject _zAxisActiveRing;
        [SerializeField] private GameObject _zAxisInactiveRing;

        [Header("Axis Shared Colours")]
        [SerializeField] private Color _axisOutlineActiveColor;
        [SerializeField] private Color _axisOutlineInactiveColor;
        [SerializeField] private Color _axisFillActiveColor;
        [SerializeField] private Color _axisFillInactiveColor;

        /// <summary>
        /// Handed to the pattern state together with the ghost colour through ConfigurePreview in
        /// OnEnable.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _previewLimitWarning;

        [Header("Ghost Preview")]
        [SerializeField] private Color _ghostColor = new Color(0.4f, 0.7f, 1.0f, 0.9f);

        [Header("Selection Screen")]
        [SerializeField] private GameObject _selectionScreenRoot;
        [SerializeField] private TextMeshProUGUI _selectionInstructionText;

        [Header("Layout Rebuild Elements")]
        [SerializeField] private ContentSizeFitter _contentSizeFitter;
        [SerializeField] private VerticalLayoutGroup _verticalLayoutGroup;

        /// <summary>
        /// Written to the instruction label only when that label has no LocalizedTextExtension;
        /// otherwise localisation owns its text.
        /// </summary>
        private const string Stage1Text = "Select a design to pattern";
        /// <summary>
        /// Localisation keys set on the labels' LocalizedTextExtension; the second field's label
        /// switches between the spacing and plane rotation keys by mode.
        /// </summary>
        private const string LabelCountKey = "LabelCount";
        private const string LabelSpacingKey = "LabelSpacing";
        private const string LabelPlaneRotationKey = "LabelPlaneRotation";
        private const string CenterValueFormat = "0.00";
        private const string SpacingValueFormat = "0.###";

        /// <summary>
        /// Per-mode cached field text, saved by SaveCurrentModeInputs and restored by
        /// LoadCurrentModeInputs when the shared fields change mode; the defaults match the
        /// fallback counts of 3 for linear and 5 for radial.
        /// </summary>
        private string _linearCountValue = 3.ToString();
        private string _linearSpacingValue = string.Empty;
        private string _radialCountValue = 5.ToString();
        private string _radialPlaneRotationValue = 0.0f.ToString(SpacingValueFormat);

        private PatternMode _currentMode = PatternMode.Linear;
        /// <summary>
        /// Linear mode starts with only X on; ToggleAxis and NormalizeAxisSelectionForMode keep at
        /// least one axis on while in linear mode.
        /// </summary>
        private bool _xAxisEnabled = true;
        private bool _yAxisEnabled;
        private bool _zAxisEnabled;
        /// <summary>
        /// Raised while this class writes field text itself; OnInputChanged, OnCenterInputChanged
        /// and ToggleAxis return early while it is set, so programmatic writes are not handled as
        /// player edits.
        /// </summary>
        private bool _suppressCallbacks;
        /// <summary>
        /// Linear spacing in raw metres. float.MinValue marks it as not yet set: the first
        /// selection then seeds a suggested spacing, and unit changes skip formatting it.
        /// </summary>
        private float _lastLinearSpacing = float.MinValue;
        /// <summary>
        /// Radial centre in raw metres, kept up to date even in linear mode so the radial tab can
        /// show it when opened.
        /// </summary>
        private float _radialCenterXRaw;
        private float _radialCenterYRaw;
        private float _radialCenterZRaw;

        /// <summary>
        /// Looked up on every access instead of cached; the as cast gives null if the loaded state
        /// is of another type, which the null checks and ?. calls below handle.
        /// </summary>
        private SketchDrawingState_Pattern ActiveSketchPatternState =>
            DrawingManager.SketchStateHandler.LoadedSketchStates[SketchStateType.Pattern3DShape] as SketchDrawingState_Pattern;

        /// <summary>
        /// Converts a raw (metres) value to a display-unit string using 2 decimal places.
        /// </summary>
        private static string RawToCenterDisplay(float rawValue)
        {
            // The 0.00 format always gives two decimals, so a display value of 1.5 is shown as
            // 1.50.
            return ImperialUnitHelper.ToDisplayValue(rawValue).ToString(CenterValueFormat);
        }

        /// <summary>
        /// Converts a raw (metres) value to a display-unit string using up to 3 decimal places.
        /// </summary>
        private static string RawToSpacingDisplay(float rawValue)
        {
            // The 0.### format drops trailing zeros and rounds to three places, so 1.5 stays 1.5
            // and 1.23456 becomes 1.235.
            return ImperialUnitHelper.ToDisplayValue(rawValue).ToString(SpacingValueFormat);
        }

        /// <summary>
        /// In Unity's lifecycle this runs after the first OnEnable, so the mode reset and disabled
        /// confirm button below override what OnEnable synced on first activation. Listeners are
        /// added here, not in OnEnable, so they are registered once and not again on each enable.
        /// </summary>
        private void Start()
        {
            _confirmButton.onClick.AddListener(OnConfirmClicked);
            if (_linearTabButton != null)
            {
                _linearTabButton.onClick.AddListener(OnLinearTabClicked);
            }

            if (_radialTabButton != null)
            {
                _radialTabButton.onClick.AddListener(OnRadialTabClicked);
            }

            _countInput.contentType = TMP_InputField.ContentType.IntegerNumber;

            if (_spacingInput != null)
            {
                _spacingInput.contentType = TMP_InputField.ContentType.DecimalNumber;
                // Every keystroke saves the fields and pushes a full request through
                // OnInputChanged.
                _spacingInput.onValueChanged.AddListener(_ => OnInputChanged());
            }

            ConfigureCenterInput(_centerXInput);
            ConfigureCenterInput(_centerYInput);
            ConfigureCenterInput(_centerZInput);

            if (_xAxisButton != null) _xAxisButton.onClick.AddListener(() => ToggleAxis(Axis.X));
            if (_yAxisButton != null) _yAxisButton.onClick.AddListener(() => ToggleAxis(Axis.Y));
            if (_zAxisButton != null) _zAxisButton.onClick.AddListener(() => ToggleAxis(Axis.Z));

            _countInput.onValueChanged.AddListener(_ => OnInputChanged());
            // Keystrokes push the count unclamped; only end-of-edit clamps it.
            _countInput.onEndEdit.AddListener(OnCountEndEdit);

            // notifyState false keeps this initial reset from sending a request to the pattern
            // state.
            RefreshAxisVisuals();
            SetMode(PatternMode.Linear, resetInputs: true, notifyState: false);
            UpdateConfirmInteractable(false);
        }

        /// <summary>
        /// Each static event is removed before it is added, so a handler is registered at most once
        /// however often this runs. The selection screen is shown first, so with no pattern state
        /// loaded the panel stays at the selection stage.
        /// </summary>
        private void OnEnable()
        {
            SketchDrawingState_Pattern.OnSketchDrawingPatternStateChanged -= OnPatternStateChanged;
            SketchDrawingState_Pattern.OnSketchDrawingPatternStateChanged += OnPatternStateChanged;

            SketchDrawingState_Pattern.OnSelectedSourceShapesChanged -= OnSelectedSourceShapesChangedListener;
            SketchDrawingState_Pattern.OnSelectedSourceShapesChanged += OnSelectedSourceShapesChangedListener;

            SketchDrawingState_Pattern.OnPatternRequestChanged -= OnPatternRequestChanged;
            SketchDrawingState_Pattern.OnPatternRequestChanged += OnPatternRequestChanged;

            SketchDrawingState_Pattern.OnRadialCenterChanged -= OnRadialCenterChanged;
            SketchDrawingState_Pattern.OnRadialCenterChanged += OnRadialCenterChanged;

            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState.OnStateReset += HandleStateReset;

            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;

            SetSelectionScreenVisible(true);

            if (ActiveSketchPatternState != null)
            {
                // Passes the preview settings in, then replays the state's current stage and
                // request so the panel matches changes made while it was disabled; confirm stays
                // off until the state reports a confirmable request.
                ActiveSketchPatternState.ConfigurePreview(_ghostColor, _previewLimitWarning);
                OnPatternStateChanged(SketchDrawingState_Pattern.PatternSelectionState);
                OnPatternRequestChanged(ActiveSketchPatternState.CurrentRequest, false);
            }
        }

        private void OnDisable()
        {
            // Removes each handler added in OnEnable; the events are static, so a kept handler
            // would go on calling into this disabled panel.
            SketchDrawingState_Pattern.OnSketchDrawingPatternStateChanged -= OnPatternStateChanged;
            SketchDrawingState_Pattern.OnSelectedSourceShapesChanged -= OnSelectedSourceShapesChangedListener;
            SketchDrawingState_Pattern.OnPatternRequestChanged -= OnPatternRequestChanged;
            SketchDrawingState_Pattern.OnRadialCenterChanged -= OnRadialCenterChanged;
            SketchDrawingState.OnStateReset -= HandleStateReset;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
        }

        /// <summary>
        /// Re-renders numeric input fields whenever the player switches between Inch and CM.
        /// The underlying raw values are unchanged; only the display strings are updated.
        /// </summary>
        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            // Refresh the cached display string for the linear spacing field first.
            if (_lastLinearSpacing != float.MinValue)
            {
                // Skipped while the spacing is still unset, so the cached text then stays as it
                // was.
                _linearSpacingValue = RawToSpacingDisplay(_lastLinearSpacing);
            }

            _suppressCallbacks = true;

            // Only the visible mode's fields are rewritten; the hidden mode picks up the new unit
            // later, since LoadCurrentModeInputs formats the raw centre and the linear cache was
            // refreshed above. Plane rotation is in degrees and needs no conversion.
            if (_currentMode == PatternMode.Linear)
            {
                if (_spacingInput != null)
                {
                    // SetTextWithoutNotify does not fire onValueChanged, so no request is pushed
                    // for a change that is only in how the value is displayed.
                    _spacingInput.SetTextWithoutNotify(_linearSpacingValue);
                }
            }
            else
            {
                if (_centerXInput != null)
                {
                    _centerXInput.SetTextWithoutNotify(RawToCenterDisplay(_radialCenterXRaw));
                }

                if (_centerYInput != null)
                {
                    _centerYInput.SetTextWithoutNotify(RawToCenterDisplay(_radialCenterYRaw));
                }

                if (_centerZInput != null)
                {
                    _centerZInput.SetTextWithoutNotify(RawToCenterDisplay(_radialCenterZRaw));
                }
            }

            _suppressCallbacks = false;
        }

        /// <summary>
        /// Restores the startup state: only X on, linear mode and the selection screen. The reset
        /// clears only the linear cache, including the spacing sentinel, so the next selection
        /// reseeds spacing, while cached radial values are kept.
        /// </summary>
        private void HandleStateReset()
        {
            _xAxisEnabled = true;
            _yAxisEnabled = false;
            _zAxisEnabled = false;
            RefreshAxisVisuals();
            SetMode(PatternMode.Linear, resetInputs: true, notifyState: false);
            SetSelectionScreenVisible(true);
        }

        private void ConfigureCenterInput(TMP_InputField inputField)
        {
            if (inputField == null)
            {
                return;
            }

            inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
            // Typing and end-of-edit both go to OnCenterInputChanged, which ignores them outside
            // radial mode.
            inputField.onValueChanged.AddListener(_ => OnCenterInputChanged());
            inputField.onEndEdit.AddListener(_ => OnCenterInputChanged());
        }

        private void OnPatternStateChanged(SketchDrawingPatternStateType toState)
        {
            // The selection screen is visible only during the SelectingSourceShape stage; stages
            // other than Processing leave the confirm button as the last request report set it.
            SetSelectionScreenVisible(toState == SketchDrawingPatternStateType.SelectingSourceShape);

            if (toState == SketchDrawingPatternStateType.Processing)
            {
                UpdateConfirmInteractable(false);
            }
        }

        private void OnSelectedSourceShapesChangedListener(List<SolidShape> sourceShapes, SolidShape referenceShape)
        {
            // A selection counts only with a non-empty list and a reference shape; a null or empty
            // list brings the selection screen back.
            bool hasSelection = sourceShapes != null && sourceShapes.Count > 0 && referenceShape != null;
            SetSelectionScreenVisible(!hasSelection);

            if (hasSelection)
            {
                // Seeds spacing once after each reset, from the state's suggestion if it gives
                // one, else 1 raw metre; later selections keep the player's spacing.
                if (_lastLinearSpacing == float.MinValue)
                {
                    _lastLinearSpacing = ActiveSketchPatternState != null && ActiveSketchPatternState.TryGetSuggestedLinearSpacing(out var suggestedSpacing)
                        ? suggestedSpacing
                        : 1.0f;

                    _linearSpacingValue = RawToSpacingDisplay(_lastLinearSpacing);
                    if (_spacingInput != null)
                    {
                        // Assigning .text fires onValueChanged; the flag stops OnInputChanged from
                        // pushing a request before the mode is settled.
                        _suppressCallbacks = true;
                        _spacingInput.text = _linearSpacingValue;
                        _suppressCallbacks = false;
                    }
                }

                // A new selection always returns the panel to linear mode with the cached inputs,
                // and then sends the request explicitly, since notifyState false sends nothing.
                SetMode(PatternMode.Linear, resetInputs: false, notifyState: false);
                NotifyStateRequestChanged(resetRadialCenter: false);
            }
        }

        private void OnPatternRequestChanged(PatternRequest request, bool canConfirm)
        {
            // Only the confirm state is taken from the event; the request is not read back into
            // the fields.
            UpdateConfirmInteractable(canConfirm);
        }

        private void OnRadialCenterChanged(Vector3 centerPosition)
        {
            // The raw centre is cached in either mode, but the fields are written only in radial
            // mode.
            _radialCenterXRaw = centerPosition.x;
            _radialCenterYRaw = centerPosition.y;
            _radialCenterZRaw = centerPosition.z;

            if (_currentMode != PatternMode.Radial)
            {
                return;
            }

            // Without the flag, these writes would reach OnCenterInputChanged and send the same
            // centre back to the state through SetRadialCenterFromInput.
            _suppressCallbacks = true;
            if (_centerXInput != null)
            {
                _centerXInput.text = RawToCenterDisplay(_radialCenterXRaw);
            }

            if (_centerYInput != null)
            {
                _centerYInput.text = RawToCenterDisplay(_radialCenterYRaw);
            }

            if (_centerZInput != null)
            {
                _centerZInput.text = RawToCenterDisplay(_radialCenterZRaw);
            }

            _suppressCallbacks = false;
        }

        private void SetSelectionScreenVisible(bool isVisible)
        {
            if (_selectionScreenRoot != null)
            {
                _selectionScreenRoot.SetActive(isVisible);
            }

            if (_selectionInstructionText != null && _selectionInstructionText.GetComponent<LocalizedTextExtension>() == null)
            {
                _selectionInstructionText.text = isVisible ? Stage1Text : string.Empty;
            }
        }

        private void OnLinearTabClicked()
        {
            SetMode(PatternMode.Linear, resetInputs: false, notifyState: true);
        }

        private void OnRadialTabClicked()
        {
            SetMode(PatternMode.Radial, resetInputs: false, notifyState: true);
        }

        private void SetMode(PatternMode mode, bool resetInputs, bool notifyState)
        {
            // The same mode without a reset leaves the fields alone, so text being typed is not
            // overwritten; only visuals refresh and an optional request is sent.
            if (_currentMode == mode && !resetInputs)
            {
                UpdateModeVisuals();
                if (notifyState)
                {
                    NotifyStateRequestChanged(resetRadialCenter: false);
                }

                return;
            }

            // The save must come before _currentMode changes, because it reads the shared fields
            // under the old mode. Example: linear count 4, then switch to radial; the linear cache
            // gets 4, and the count field then shows the radial cache, 5 by default.
            SaveCurrentModeInputs();
            _currentMode = mode;

            if (resetInputs)
            {
                // Runs after the save, so on a same-mode reset the text just saved is discarded.
                ResetCurrentModeInputs();
            }

            LoadCurrentModeInputs();
            NormalizeAxisSelectionForMode();
            UpdateModeVisuals();

            if (notifyState)
            {
                NotifyStateRequestChanged(resetRadialCenter: false);
            }
        }

        private void ResetCurrentModeInputs()
        {
            // A linear reset restores the spacing sentinel; a radial reset zeroes the centre along
            // with count and rotation.
            if (_currentMode == PatternMode.Linear)
            {
                _linearCountValue = 3.ToString();
                _lastLinearSpacing = float.MinValue;
                _linearSpacingValue = string.Empty;
                return;
            }

            _radialCountValue = 5.ToString();
            _radialPlaneRotationValue = 0.0f.ToString(SpacingValueFormat);
            _radialCenterXRaw = 0.0f;
            _radialCenterYRaw = 0.0f;
            _radialCenterZRaw = 0.0f;
        }

        private void SaveCurrentModeInputs()
        {
            // Copies the shared fields into the current mode's cache, with blank text replaced by
            // the defaults.
            if (_countInput == null)
            {
                return;
            }

            if (_currentMode == PatternMode.Linear)
            {
                _linearCountValue = string.IsNullOrWhiteSpace(_countInput.text) ? 3.ToString() : _countInput.text;
                if (_spacingInput != null)
                {
                    bool hasDisplayValue = !string.IsNullOrWhiteSpace(_spacingInput.text);
                    // For linear mode the spacing is also parsed back to raw metres; text that
                    // does not parse sets raw 1.0 while the cache keeps the text as typed.
                    _linearSpacingValue = hasDisplayValue ? _spacingInput.text : RawToSpacingDisplay(1.0f);
                    // Convert display → raw.
                    if (float.TryParse(_linearSpacingValue, out float displayParsed))
                    {
                        _lastLinearSpacing = ImperialUnitHelper.FromDisplayValue(displayParsed);
                    }
                    else
                    {
                        _lastLinearSpacing = 1.0f;
                    }
                }

                return;
            }

            _radialCountValue = string.IsNullOrWhiteSpace(_countInput.text) ? 5.ToString() : _countInput.text;
            if (_spacingInput != null)
            {
                _radialPlaneRotationValue = string.IsNullOrWhiteSpace(_spacingInput.text)
                    ? 0.0f.ToString(SpacingValueFormat)
                    : _spacingInput.text;
            }

            // A blank or unparsable centre field keeps its previous raw value, so one bad field
            // does not zero the others.
            _radialCenterXRaw = ReadCenterInputAsRaw(_centerXInput, _radialCenterXRaw);
            _radialCenterYRaw = ReadCenterInputAsRaw(_centerYInput, _radialCenterYRaw);
            _radialCenterZRaw = ReadCenterInputAsRaw(_centerZInput, _radialCenterZRaw);
        }

        private void LoadCurrentModeInputs()
        {
            // Each .text assignment fires onValueChanged; without the flag, OnInputChanged would
            // save a mix of new and old field text into the new mode's cache.
            _suppressCallbacks = true;
            if (_currentMode == PatternMode.Linear)
            {
                _countInput.text = _linearCountValue;
                if (_spacingInput != null)
                {
                    _spacingInput.text = _linearSpacingValue;
                }
            }
            else
            {
                _countInput.text = _radialCountValue;
                if (_spacingInput != null)
                {
                    _spacingInput.text = _radialPlaneRotationValue;
                }

                if (_centerXInput != null)
                {
                    // Centre text is rebuilt from raw metres, so it appears in whichever unit is
                    // current.
                    _centerXInput.text = RawToCenterDisplay(_radialCenterXRaw);
                }

                if (_centerYInput != null)
                {
                    _centerYInput.text = RawToCenterDisplay(_radialCenterYRaw);
                }

                if (_centerZInput != null)
                {
                    _centerZInput.text = RawToCenterDisplay(_radialCenterZRaw);
                }
            }

            _suppressCallbacks = false;
        }

        /// <summary>
        /// Reads a center input field's text (displayed in the player's chosen unit) and
        /// converts it to a raw internal (metres) value.
        /// </summary>
        private static float ReadCenterInputAsRaw(TMP_InputField inputField, float previousRawValue)
        {
            if (inputField == null || string.IsNullOrWhiteSpace(inputField.text))
            {
                // Returns the previous raw value for a missing, blank or unparsable field instead
                // of failing.
                return previousRawValue;
            }

            if (!float.TryParse(inputField.text, out float displayValue))
            {
                return previousRawValue;
            }

            return ImperialUnitHelper.FromDisplayValue(displayValue);
        }

        private void UpdateModeVisuals()
        {
            // Label keys are switched before the layout rebuild so the panel is sized for the new
            // label text; the fitter and layout group have no null checks and must be assigned.
            SetLocalizedTextKey(_countLabel, LabelCountKey);
            if (_spacingLabel != null)
            {
                SetLocalizedTextKey(_spacingLabel, _currentMode == PatternMode.Linear ? LabelSpacingKey : LabelPlaneRotationKey);
            }

            _contentSizeFitter.SetLayoutVertical();
            _verticalLayoutGroup.CalculateLayoutInputVertical();
            _verticalLayoutGroup.SetLayoutVertical();
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

            if (_axisSection != null)
            {
                _axisSection.SetActive(_currentMode == PatternMode.Linear);
            }

            if (_radialSection != null)
            {
                _radialSection.SetActive(_currentMode == PatternMode.Radial);
            }

            if (_radialSuffixText != null)
            {
                _radialSuffixText.gameObject.SetActive(_currentMode == PatternMode.Radial);
            }

            UpdateModeButtonState(_linearTabButton, _currentMode == PatternMode.Linear);
            UpdateModeButtonState(_radialTabButton, _currentMode == PatternMode.Radial);
        }

        private static void SetLocalizedTextKey(TextMeshProUGUI label, string key)
        {
            if (label == null)
            {
                return;
            }

            // A label without LocalizedTextExtension is left unchanged.
            var localized = label.GetComponent<LocalizedTextExtension>();
            if (localized == null)
            {
                return;
            }

            localized.LocalisedKey = key;
        }

        private void UpdateModeButtonState(Button button, bool isSelected)
        {
            if (button == null)
            {
                return;
            }

            // Only the button's background Image colour marks the selected tab.
            var buttonImage = button.GetComponent<Image>();
            if (buttonImage != null)
            {
                buttonImage.color = isSelected ? _tabSelectedBackground : _tabUnselectedBackground;
            }
        }

        private void ToggleAxis(Axis axis)
        {
            if (_suppressCallbacks)
            {
                return;
            }

            // Flips the pressed axis first; in linear mode the flip is undone if it left no axis
            // on, so with only Y on, pressing Y leaves Y on. Radial mode allows all three to be
            // off.
            switch (axis)
            {
                case Axis.X:
                    _xAxisEnabled = !_xAxisEnabled;
                    break;
                case Axis.Y:
                    _yAxisEnabled = !_yAxisEnabled;
                    break;
                case Axis.Z:
                    _zAxisEnabled = !_zAxisEnabled;
                    break;
            }

            if (_currentMode == PatternMode.Linear && !HasAnyAxisEnabled())
            {
                switch (axis)
                {
                    case Axis.X:
                        _xAxisEnabled = true;
                        break;
                    case Axis.Y:
                        _yAxisEnabled = true;
                        break;
                    case Axis.Z:
                        _zAxisEnabled = true;
                        break;
                }
            }

            RefreshAxisVisuals();
            // Saves and pushes the new axis set as a normal input change.
            OnInputChanged();
        }

        private void RefreshAxisVisuals()
        {
            ApplyAxisVisual(_xAxisEnabled, _xAxisOutline, _xAxisFill, _xAxisActiveRing, _xAxisInactiveRing);
            ApplyAxisVisual(_yAxisEnabled, _yAxisOutline, _yAxisFill, _yAxisActiveRing, _yAxisInactiveRing);
            ApplyAxisVisual(_zAxisEnabled, _zAxisOutline, _zAxisFill, _zAxisActiveRing, _zAxisInactiveRing);
        }

        private void ApplyAxisVisual(bool enabled, Image outline, Image fill, GameObject activeRing, GameObject inactiveRing)
        {
            if (outline != null)
            {
                outline.color = enabled ? _axisOutlineActiveColor : _axisOutlineInactiveColor;
            }

            if (fill != null)
            {
                fill.color = enabled ? _axisFillActiveColor : _axisFillInactiveColor;
            }

            if (activeRing != null)
            {
                // The active and inactive rings are always in opposite states.
                activeRing.SetActive(enabled);
            }

            if (inactiveRing != null)
            {
                inactiveRing.SetActive(!enabled);
            }
        }

        private void OnInputChanged()
        {
            // Entry point for player edits to count and spacing and for axis toggles: saves into
            // the cache, then sends a full request.
            if (_suppressCallbacks)
            {
                return;
            }

            SaveCurrentModeInputs();
            NotifyStateRequestChanged(resetRadialCenter: false);
        }

        private void OnCenterInputChanged()
        {
            // Centre edits do not go through ApplyPatternRequest; they set the state's centre
            // directly, and only once all three fields parse, so a half-typed entry such as a lone
            // minus sign leaves the state's centre unchanged.
            if (_suppressCallbacks || _currentMode != PatternMode.Radial)
            {
                return;
            }

            SaveCurrentModeInputs();
            if (TryParseCenterInputs(out var centerPosition))
            {
                ActiveSketchPatternState?.SetRadialCenterFromInput(centerPosition);
            }
        }

        private void OnCountEndEdit(string value)
        {
            // Clamps the committed count to the range 2 to 5 in both modes, and non-numeric text
            // becomes 2. Example: 9 becomes 5, 1 becomes 2, a blank becomes 2. These writes are
            // not suppressed, so a clamped value also passes through OnInputChanged before the
            // explicit save and notify below.
            if (_currentMode == PatternMode.Linear)
            {
                if (int.TryParse(value, out int parsed))
                {
                    if (parsed < 2) _countInput.text = 2.ToString();
                    else if (parsed > 5) _countInput.text = 5.ToString();
                }
                else
                {
                    _countInput.text = 2.ToString();
                }
            }
            else
            {
                const int radialMaxCount = 5;
                if (int.TryParse(value, out int parsed))
                {
                    if (parsed < 2) _countInput.text = 2.ToString();
                    else if (parsed > radialMaxCount) _countInput.text = radialMaxCount.ToString();
                }
                else
                {
                    _countInput.text = 2.ToString();
                }
            }

            SaveCurrentModeInputs();
            NotifyStateRequestChanged(resetRadialCenter: false);
        }

        private void OnConfirmClicked()
        {
            // Confirmation itself belongs to the pattern state; this only forwards the click.
            ActiveSketchPatternState?.OnPlayerConfirmSelection();
        }

        private void NotifyStateRequestChanged(bool resetRadialCenter)
        {
            // Every call in this class passes resetRadialCenter as false.
            ActiveSketchPatternState?.ApplyPatternRequest(ParseCurrentValues(), resetRadialCenter);
        }

        private PatternRequest ParseCurrentValues()
        {
            // Builds the request straight from field text, not from the caches. CenterPosition is
            // filled in both modes and is zero when any centre field fails to parse.
            var request = new PatternRequest
            {
                Mode = _currentMode,
                XAxisEnabled = _xAxisEnabled,
                YAxisEnabled = _yAxisEnabled,
                ZAxisEnabled = _zAxisEnabled,
                CenterPosition = TryParseCenterInputs(out var centerPosition) ? centerPosition : Vector3.zero
            };

            // Count falls back to 3 for linear or 5 for radial when it does not parse, and it is
            // not clamped here, so a typed 9 is sent until end-of-edit clamps it.
            if (!int.TryParse(_countInput.text, out int count))
            {
                count = _currentMode == PatternMode.Linear ? 3 : 5;
            }

            request.Count = count;
            if (_currentMode == PatternMode.Linear)
            {
                // Linear spacing is converted from display units to raw metres and defaults to
                // 1.0.
                if (_spacingInput != null && float.TryParse(_spacingInput.text, out float displayValue))
                {
                    // Convert the player's display-unit input back to the canonical raw (metres) value.
                    request.Spacing = ImperialUnitHelper.FromDisplayValue(displayValue);
                }
                else
                {
                    request.Spacing = 1.0f;
                }
            }
            else
            {
                // Radial mode reads the same field as plane rotation in degrees, with no unit
                // conversion, defaulting to 0.
                string ropText = _spacingInput != null ? _spacingInput.text : 0.0f.ToString(SpacingValueFormat);
                if (!float.TryParse(ropText, out float rop))
                {
                    rop = 0.0f;
                }

                request.PlaneRotationDegrees = rop;
            }

            return request;
        }

        private bool TryParseCenterInputs(out Vector3 centerPosition)
        {
            // Fails unless all three fields exist and parse; each component is then converted from
            // display units to raw metres.
            centerPosition = Vector3.zero;

            if (_centerXInput == null || _centerYInput == null || _centerZInput == null)
            {
                return false;
            }

            if (!float.TryParse(_centerXInput.text, out float x)
                || !float.TryParse(_centerYInput.text, out float y)
                || !float.TryParse(_centerZInput.text, out float z))
            {
                return false;
            }

            centerPosition = new Vector3(
                ImperialUnitHelper.FromDisplayValue(x),
                ImperialUnitHelper.FromDisplayValue(y),
                ImperialUnitHelper.FromDisplayValue(z));

            return true;
        }

        private void NormalizeAxisSelectionForMode()
        {
            // Runs on each mode change; entering linear mode with no axis on turns X back on.
            if (_currentMode != PatternMode.Linear)
            {
                return;
            }

            if (HasAnyAxisEnabled())
            {
                return;
            }

            _xAxisEnabled = true;
            RefreshAxisVisuals();
        }

        private bool HasAnyAxisEnabled()
        {
            return _xAxisEnabled || _yAxisEnabled || _zAxisEnabled;
        }

        private void UpdateConfirmInteractable(bool canConfirm)
        {
            // Null-guarded, unlike the listener hookup in Start.
            if (_confirmButton != null)
            {
                _confirmButton.interactable = canConfirm;
            }
        }
    }
}
