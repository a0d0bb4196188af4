/*
 * Mirrors the Magnet3D drawing state in a two-step panel. Step two, SelectingTarget, reveals the
 * snap-point toggles, the join-depth field and the cancel button. Static events deliver step,
 * snap-mode, reset and unit changes, and OnEnable replays the current step and mode to catch up.
 * User input goes the other way through GetActiveMagnetState: the toggles set the snap mode, and
 * the depth field sends a clamped, rounded distance in internal units. Widgets are always updated
 * without notification so these writes do not feed back into the input handlers.
 */
using Custom.ColorToggleVisual;
using Custom.Tool;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Two-step joint-creation UI: shows the instruction for the current step, and
    /// the snap point, join depth and cancel controls during the second step.
    /// </summary>
    public class StereoView_MagnetToolPanelUI : ScalablePanelUIBase
    {
        private const float MinJoinDepth = -100f;
        private const float MaxJoinDepth = 100f;
        /// <summary>
        /// Depths are rounded to multiples of 1 / 100 = 0.01 internal units.
        /// </summary>
        private const float JoinDepthPrecision = 100f;
        private const string JoinDepthFormat = "0.00";
        private const string LabelStep1Key = "LabelMagnetStep1";
        private const string LabelStep2Key = "LabelMagnetStep2";

        #region Reference

        [Header("Controls")]
        [SerializeField] private Button _cancelBtn;

        [Header("Instruction")]
        [SerializeField] private CyneRa.Common.LocalizedTextExtension _instructionLabel;

        [Header("Snap Point")]
        [SerializeField] private GameObject _snapPointSection;
        [SerializeField] private Toggle _chooseToggle;
        [SerializeField] private Toggle _faceCenterToggle;
        [SerializeField] private ColorToggleVisual _chooseToggleVisual;
        [SerializeField] private ColorToggleVisual _faceCenterToggleVisual;

        [Header("Join Depth")]
        [SerializeField] private GameObject _joinDepthSection;
        [SerializeField] private TMP_InputField _joinDepthInput;
        [SerializeField] private TextMeshProUGUI _joinDepthUnitLabel;

        #endregion

        private void OnEnable()
        {
            SketchDrawingState_Magnet3D.OnMagnetStateChanged -= OnMagnetStateChanged;
            SketchDrawingState_Magnet3D.OnMagnetStateChanged += OnMagnetStateChanged;

            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState.OnStateReset += HandleStateReset;

            SketchDrawingState_Magnet3D.OnSnapPointModeChanged -= OnSnapPointModeChanged;
            SketchDrawingState_Magnet3D.OnSnapPointModeChanged += OnSnapPointModeChanged;

            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;

            // Replays the current static step so a panel enabled mid-operation shows the right
            // sections.
            OnMagnetStateChanged(SketchDrawingState_Magnet3D.MagnetSelectionState);

            var activeState = GetActiveMagnetState();

            if (activeState != null)
            {
                OnSnapPointModeChanged(activeState.CurrentSnapPointMode);
            }
        }

        private void OnDisable()
        {
            SketchDrawingState_Magnet3D.OnMagnetStateChanged -= OnMagnetStateChanged;
            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState_Magnet3D.OnSnapPointModeChanged -= OnSnapPointModeChanged;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
        }

        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            UpdateUnitLabel();
            SyncJoinDepthFromState();
        }

        private void HandleStateReset()
        {
            // Only the displayed text returns to zero; the state's stored distance is left as it
            // is.
            SetJoinDepthText(0f);
        }

        protected override void InitUI()
        {
            if (_cancelBtn != null)
            {
                _cancelBtn.onClick.AddListener(OnCancelBtnClicked);
            }

            if (_joinDepthInput != null)
            {
                // Listens on end-edit rather than value-changed, so the state gets one value per
                // edit, not one per keystroke.
                _joinDepthInput.onEndEdit.AddListener(OnJoinDepthChanged);
            }

            if (_chooseToggle != null)
            {
                // Removing before adding keeps a single listener if InitUI runs more than once.
                _chooseToggle.onValueChanged.RemoveListener(OnChooseToggleChanged);
                _chooseToggle.onValueChanged.AddListener(OnChooseToggleChanged);
            }

            if (_faceCenterToggle != null)
            {
                _faceCenterToggle.onValueChanged.RemoveListener(OnFaceCenterToggleChanged);
                _faceCenterToggle.onValueChanged.AddListener(OnFaceCenterToggleChanged);
            }

            SetJoinDepthText(0f);
            ApplyStepVisibility(SketchDrawingMagnetStateType.SelectingShape);
            // Face-centre is the default look until the live mode is applied on enable or by
            // event.
            ApplySnapPointVisuals(SnapPointMode.FaceCenter);
        }

        private void OnCancelBtnClicked()
        {
            GetActiveMagnetState()?.OnPlayerCancel();
        }

        private void OnChooseToggleChanged(bool isOn)
        {
            OnSnapPointToggleChanged(SnapPointMode.Choose, isOn);
        }

        private void OnFaceCenterToggleChanged(bool isOn)
        {
            OnSnapPointToggleChanged(SnapPointMode.FaceCenter, isOn);
        }

        private void OnSnapPointToggleChanged(SnapPointMode mode, bool isOn)
        {
            // Turning a toggle off changes no mode. Re-applying the current mode (face-centre if
            // there is no state) turns the matching toggle back on, so exactly one stays on.
            if (!isOn)
            {
                ApplySnapPointVisuals(GetActiveMagnetState()?.CurrentSnapPointMode ?? SnapPointMode.FaceCenter);
                return;
            }

            GetActiveMagnetState()?.SetSnapPointMode(mode);
            ApplySnapPointVisuals(mode);
        }

        private void OnJoinDepthChanged(string value)
        {
            if (float.TryParse(value, out var displayDepth))
            {
                // Example: an internal value of 123.456 clamps to 100 and shows "100.00", while
                // −0.126 becomes Round(−12.6) / 100 = −0.13.
                var targetDepth = ClampJoinDepth(displayDepth.FromDisplayValue());
                GetActiveMagnetState()?.SetMagnetDistance(targetDepth);
                // Rewrites the field with the clamped value so it shows what was applied, not what
                // was typed.
                SetJoinDepthText(targetDepth);
            }
            else
            {
                // Unparsable or empty text resets both the state's distance and the field to zero.
                GetActiveMagnetState()?.SetMagnetDistance(0f);
                SetJoinDepthText(0f);
            }
        }

        private void UpdateUnitLabel()
        {
            if (_joinDepthUnitLabel != null)
            {
                _joinDepthUnitLabel.text = DrawingManager.GetUnitSuffix();
            }
        }

        private void SetJoinDepthText(float depth)
        {
            if (_joinDepthInput != null)
            {
                // SetTextWithoutNotify keeps this write from re-triggering listeners on the input
                // field.
                _joinDepthInput.SetTextWithoutNotify(depth.ToDisplayValue().ToString(JoinDepthFormat));
            }
        }

        private static float ClampJoinDepth(float depth)
        {
            return Mathf.Round(Mathf.Clamp(depth, MinJoinDepth, MaxJoinDepth) * JoinDepthPrecision) / JoinDepthPrecision;
        }

        private void SyncJoinDepthFromState()
        {
            var activeState = GetActiveMagnetState();

            if (_joinDepthInput != null && activeState != null)
            {
                SetJoinDepthText(activeState.GetMagnetDistance());
            }
        }

        private void OnMagnetStateChanged(SketchDrawingMagnetStateType toState)
        {
            ApplyStepVisibility(toState);

            if (DrawingManager.Instance == null)
            {
                return;
            }

            // Unit label and depth refresh only in the two states where the join-depth section can
            // be visible. Other states change only the visibility.
            switch (toState)
            {
                case SketchDrawingMagnetStateType.SelectingTarget:
                case SketchDrawingMagnetStateType.SelectSnapPoint:
                    UpdateUnitLabel();
                    SyncJoinDepthFromState();
                    break;
            }
        }

        private void OnSnapPointModeChanged(SnapPointMode mode)
        {
            ApplySnapPointVisuals(mode);
        }

        private void ApplyStepVisibility(SketchDrawingMagnetStateType state)
        {
            var isStep2 = state == SketchDrawingMagnetStateType.SelectingTarget;

            ApplyInstructionKey(isStep2 ? LabelStep2Key : LabelStep1Key);

            if (_snapPointSection != null)
            {
                _snapPointSection.SetActive(isStep2);
            }

            if (_joinDepthSection != null)
            {
                _joinDepthSection.SetActive(isStep2);
            }

            if (_cancelBtn != null)
            {
                // Hides the button's parent container, so anything grouped with the button is
                // hidden along with it.
                _cancelBtn.transform.parent.gameObject.SetActive(isStep2);
            }
        }

        private void ApplyInstructionKey(string key)
        {
            if (_instructionLabel == null)
            {
                return;
            }

            _instructionLabel.LocalisedKey = key;
        }

        private void ApplySnapPointVisuals(SnapPointMode mode)
        {
            ApplyToggleState(_chooseToggle, _chooseToggleVisual, mode == SnapPointMode.Choose);
            ApplyToggleState(_faceCenterToggle, _faceCenterToggleVisual, mode == SnapPointMode.FaceCenter);
        }

        private static void ApplyToggleState(Toggle toggle, ColorToggleVisual visual, bool isSelected)
        {
            if (toggle == null)
            {
                return;
            }

            // Setting the value without notification keeps OnChooseToggleChanged and
            // OnFaceCenterToggleChanged from re-entering. The colour visual is then refreshed
            // explicitly.
            toggle.SetIsOnWithoutNotify(isSelected);

            if (visual != null)
            {
                visual.ApplyCurrent();
            }
            else
            {
                // With no visual assigned, it falls back to a ColorToggleVisual on the toggle's
                // own GameObject, if there is one.
                toggle.GetComponent<ColorToggleVisual>()?.ApplyCurrent();
            }
        }

        private static SketchDrawingState_Magnet3D GetActiveMagnetState()
        {
            if (DrawingManager.Instance == null)
            {
                return null;
            }

            var handler = DrawingManager.SketchStateHandler;

            if (handler == null)
            {
                return null;
            }

            // The active state is preferred. Otherwise the loaded Magnet3DShape instance is
            // returned, even if it is not current, so the panel can still read or set its values.
            if (handler.CurrentState is SketchDrawingState_Magnet3D magnetState)
            {
                return magnetState;
            }

            return handler.LoadedSketchStates.TryGetValue(SketchStateType.Magnet3DShape, out var loadedState)
                ? loadedState as SketchDrawingState_Magnet3D
                : null;
        }
    }
}
