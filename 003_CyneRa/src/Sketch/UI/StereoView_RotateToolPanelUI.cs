using TMPro;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Custom.Tool;
using SmartLocalization;
using Sketch.Helper;
using DataModel;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;

namespace Sketch.UI
{
    /// <summary>
    /// StereoView rotate tool panel. Edits the selected solid's rotation per axis and:
    ///   - exposes a Reset button for each rotation axis (X/Y/Z) which snaps that axis back to 0°; and
    ///   - owns the rotate-step input: every finished edit broadcasts <c>SketchEvent_RotateStepChanged</c>.
    /// </summary>
    public class StereoView_RotateToolPanelUI : ScalablePanelUIBase
    {
        #region Rotation Tool UI Components
        [Header("Rotation Tool UI Components")]
        [SerializeField]
        private TMP_InputField _inputXField;
        [SerializeField]
        private TMP_InputField _inputYField;
        [SerializeField]
        private TMP_InputField _inputZField;

        [Header("Reset Buttons")]
        [Tooltip("Resets the X rotation to 0 when clicked.")]
        [SerializeField]
        private Button _resetXButton;
        [Tooltip("Resets the Y rotation to 0 when clicked.")]
        [SerializeField]
        private Button _resetYButton;
        [Tooltip("Resets the Z rotation to 0 when clicked.")]
        [SerializeField]
        private Button _resetZButton;

        [Header("Rotate Step")]
        [Tooltip("Numeric input for the rotate step (degrees). Broadcast to Sketch3DSnapService over SketchEvent_RotateStepChanged.")]
        [SerializeField]
        private TMP_InputField _rotateStepInput;
        [Tooltip("Suffix label that follows the rotate step input. Set to the degree symbol on enable.")]
        [SerializeField]
        private TextMeshProUGUI _rotateStepUnitSuffix;
        #endregion

        /// <summary>
        /// Degree symbol shown after the rotate step number.
        /// </summary>
        private const string DegreeSuffix = "°";

        /// <summary>
        /// Smallest rotate step accepted from the input.
        /// </summary>
        private const float DefaultRotateStep = 0.01f;

        public SolidShape SelectedSolidShape { get; private set; }

        #region Unity Life Cycle
        private void OnEnable()
        {
            // Remove before adding, so re-enabling the panel never stacks handlers on the static
            // event.
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;

            RefreshRotateStepUnitSuffix();
            InitialiseRotateStepInput();
            // Runs last, so the rotation fields reflect the selection that already exists when the
            // panel opens. The selection events fired while the panel was disabled were missed.
            SyncCurrentSelection();
        }

        private void OnDisable()
        {
            // The static selection event and the per-shape transform subscription are released
            // here. OnEnable rebinds to the current selection.
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            if (SelectedSolidShape != null)
            {
                SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                SelectedSolidShape = null;
            }
        }
        #endregion

        #region Initialization
        protected override void InitUI()
        {
            // Submit and deselect both commit, so pressing Enter and then clicking away can submit
            // the same value twice. Text matching the shown angle is skipped, and for a group the
            // delta is recomputed against the rotation that has already been applied.
            _inputXField.onSubmit.AddListener((string intputStr) => { OnRotationInputSubmit(intputStr, 0); });
            _inputXField.onDeselect.AddListener((string intputStr) => { OnRotationInputSubmit(intputStr, 0); });
            _inputYField.onSubmit.AddListener((string intputStr) => { OnRotationInputSubmit(intputStr, 1); });
            _inputYField.onDeselect.AddListener((string intputStr) => { OnRotationInputSubmit(intputStr, 1); });
            _inputZField.onSubmit.AddListener((string intputStr) => { OnRotationInputSubmit(intputStr, 2); });
            _inputZField.onDeselect.AddListener((string intputStr) => { OnRotationInputSubmit(intputStr, 2); });

            // Remove before adding so the listeners are never registered twice.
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

            // Broadcast the rotate step whenever editing of the input ends.
            if (_rotateStepInput != null)
            {
                _rotateStepInput.onEndEdit.RemoveListener(OnRotateStepInputChanged);
                _rotateStepInput.onEndEdit.AddListener(OnRotateStepInputChanged);
            }
        }
        #endregion

        #region UI behavior
        /// <summary>
        /// Handles a rotation text input submission. Values within [-360, 360] are applied;
        /// anything else shows a toast and restores the current values.
        /// </summary>
        private void OnRotationInputSubmit(string input, int axis)
        {
            // With no selection, input is ignored and the typed text stays as it is.
            if (SelectedSolidShape != null)
            {
                // The bound is inclusive, so both -360 and 360 are accepted. NaN fails the check
                // because every comparison with NaN is false.
                if (InputHelper.TryGetFloatValue(input, out float _newAxisValue) &&
                    Mathf.Abs(_newAxisValue) <= 360)
                {
                    if (input == SelectedSolidShape.transform.rotation.eulerAngles[axis].ToString("F2"))
                    {
                        return;
                    }
                    ApplyAxisRotation(axis, _newAxisValue);
                }
                else
                {
                    PopupGenerator.ShowSketchToast(SmartLocalization.LanguageManager.Instance.GetTextValue("LabelErrorInvalid") + "[-" + 360 + ", " + 360 + "]");
                    // Rejected input restores the fields from the shape, so the bad text never
                    // stays on screen.
                    SyncPresentValues();
                }
            }
        }

        /// <summary>
        /// Reset X button handler. Snaps the X rotation back to 0° without disturbing Y/Z.
        /// </summary>
        public void OnResetXClicked()
        {
            ResetAxis(0);
        }

        /// <summary>
        /// Reset Y button handler.
        /// </summary>
        public void OnResetYClicked()
        {
            ResetAxis(1);
        }

        /// <summary>
        /// Reset Z button handler.
        /// </summary>
        public void OnResetZClicked()
        {
            ResetAxis(2);
        }

        /// <summary>
        /// Shared reset path for the per-axis buttons.
        /// </summary>
        private void ResetAxis(int axis)
        {
            if (SelectedSolidShape == null)
            {
                return;
            }

            // Zero is passed through the same path as typed input. For a group it becomes the
            // delta that takes the anchor's angle on that axis to zero.
            ApplyAxisRotation(axis, 0f);
            // The refresh runs even if the shape's transform event already updated the fields.
            // This keeps the panel correct when no event is raised.
            SyncPresentValues();
        }

        /// <summary>
        /// Applies a single-axis rotation update.
        ///
        /// When the selected solid belongs to a group of several shapes, the change is treated
        /// as a world-space DELTA that takes the selected shape to the target rotation and is
        /// applied to every member, rotating around the centre of the group's combined bounds.
        /// A single shape gets the absolute target rotation via
        /// <see cref="SolidShape.RotateShapeWithUndo(Quaternion)"/>.
        /// </summary>
        private void ApplyAxisRotation(int axis, float newAxisValue)
        {
            List<SolidShape> targetShapes = GetTargetShapes();

            // Compute the target euler from the currently selected shape's rotation.
            Vector3 _currentEuler = SelectedSolidShape.transform.rotation.eulerAngles;
            Vector3 _targetEuler = _currentEuler;

            switch (axis)
            {
                case 0: _targetEuler.x = newAxisValue; break;
                case 1: _targetEuler.y = newAxisValue; break;
                case 2: _targetEuler.z = newAxisValue; break;
                default: return;
            }

            // A group of one, or a shape that is not in a group, uses the absolute path below.
            if (targetShapes.Count > 1)
            {
                // Multi-shape: convert to a delta and rotate every member of the group by that
                // delta around the group's pivot.
                // This is the world-space rotation that takes the anchor from its current
                // orientation to the target orientation, as an angle about an axis, so the anchor
                // ends exactly at the target rotation.
                Quaternion _deltaRotation = Quaternion.Euler(_targetEuler) * Quaternion.Inverse(SelectedSolidShape.transform.rotation);
                _deltaRotation.ToAngleAxis(out float _axisDelta, out Vector3 _deltaAxisWS);

                // The pivot is taken once, before any member moves. Computing it inside the loop
                // would shift the centre part-way through and give a skewed group turn.
                Vector3 _pivot = GetGroupPivot(targetShapes);

                foreach (SolidShape _shape in targetShapes)
                {
                    if (_shape == null)
                    {
                        continue;
                    }

                    // RotateAround applies the world-space delta on top of each shape's current rotation.
                    _shape.transform.RotateAround(_pivot, _deltaAxisWS, _axisDelta);
                    _shape.UseCurrentTransformWithUndo(UndoRedoType.AddDataModel);
                }
            }
            else
            {
                // Single-shape path - absolute target rotation.
                Quaternion _finalRotation = Quaternion.Euler(_targetEuler);
                SelectedSolidShape.RotateShapeWithUndo(_finalRotation);
            }
        }

        /// <summary>
        /// Returns the shapes that should rotate together with the currently-selected
        /// shape, using <see cref="SketchGroupHelper.GetShapesIncludingGroup"/>. Returns an
        /// empty list when nothing is selected.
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
        /// Pivot point for a rotation - the world-space centre of the combined bounds for
        /// several shapes, or the world-space mesh bounds centre of a single shape. Empty
        /// input returns <see cref="Vector3.zero"/>.
        /// </summary>
        private static Vector3 GetGroupPivot(List<SolidShape> targetShapes)
        {
            // Returns zero for an empty list. ApplyAxisRotation only asks for a pivot when there
            // are two or more shapes, so this is unreachable from there.
            if (targetShapes == null || targetShapes.Count == 0)
            {
                return Vector3.zero;
            }

            if (targetShapes.Count > 1)
            {
                Bounds _combinedWorldBounds = SketchGroupHelper.GetCombinedWorldBounds(targetShapes);
                return _combinedWorldBounds.center;
            }

            SolidShape _solo = targetShapes[0];
            if (_solo == null)
            {
                return Vector3.zero;
            }
            return _solo.transform.TransformPoint(_solo.meshBounds.center);
        }

        /// <summary>
        /// Resets the UI inputs to zero.
        /// </summary>
        private void ClearPresentValues()
        {
            if (_inputXField != null)
            {
                // "0.00" matches the F2 format used by SyncPresentValues.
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
        /// Syncs the UI inputs from the target shape.
        /// </summary>
        private void SyncPresentValues()
        {
            if (SelectedSolidShape == null)
            {
                ClearPresentValues();
                return;
            }

            // Shown values are Unity's normalised euler angles in [0, 360), with two decimals. A
            // shape set to -90 displays 270.00.
            Vector3 _targetEulerAngles = SelectedSolidShape.transform.rotation.eulerAngles;
            _inputXField.text = _targetEulerAngles.x.ToString("F2");
            _inputYField.text = _targetEulerAngles.y.ToString("F2");
            _inputZField.text = _targetEulerAngles.z.ToString("F2");
        }

        /// <summary>
        /// Handles the transform changed event to keep the UI up to date with the current rotation value.
        /// </summary>
        private void OnTransformChangedListener(SolidShape targetSolidShape)
        {
            SyncPresentValues();
        }

        /// <summary>
        /// Allows the panel to determine if there should be a shape selected initially when the panel is shown.
        /// Walks the active selection via <see cref="SketchInteractableSelection"/> so the panel re-binds to
        /// whatever the user already has selected the next time it opens.
        /// </summary>
        private void SyncCurrentSelection()
        {
            SolidShape _newTarget = null;
            if (SketchInteractableSelection.Instance != null &&
                SketchInteractableSelection.Instance.TryGetFirstOfType<SketchSolidInteractable>(out SketchSolidInteractable _existingInteractable) &&
                _existingInteractable != null)
            {
                _newTarget = _existingInteractable.parentSolidShape;
            }

            if (_newTarget != null)
            {
                if (SelectedSolidShape != _newTarget)
                {
                    if (SelectedSolidShape != null)
                    {
                        SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                    }

                    SelectedSolidShape = _newTarget;
                    // Remove before adding, so an event subscription already on this shape is not
                    // doubled.
                    SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                    SelectedSolidShape.OnSolidShapeTransformChanged += OnTransformChangedListener;
                }

                SyncPresentValues();
            }
            else
            {
                if (SelectedSolidShape != null)
                {
                    SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                }

                SelectedSolidShape = null;
                ClearPresentValues();
            }
        }

        /// <summary>
        /// Handles the on shape selected event broadcast by the shared <see cref="VisualEntity"/> selection pipeline.
        /// </summary>
        public void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected)
        {
            // Unhook from the old shape first, so a stale shape can no longer drive the fields.
            if (SelectedSolidShape != null)
            {
                SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
            }

            // Any deselect, or selection of something that is not a SolidShape, clears the panel.
            // This includes deselecting an unrelated entity. A hidden panel also drops its target
            // and rebinds in OnEnable.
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
        #endregion

        #region Rotate Step
        /// <summary>
        /// Sets the suffix label rendered next to the rotate step input to the degree symbol.
        /// </summary>
        private void RefreshRotateStepUnitSuffix()
        {
            if (_rotateStepUnitSuffix == null)
            {
                return;
            }

            _rotateStepUnitSuffix.text = DegreeSuffix;
        }

        /// <summary>
        /// Mirrors the runtime snap rotation step into the input box so the panel opens with the
        /// effective value.
        /// </summary>
        private void InitialiseRotateStepInput()
        {
            if (_rotateStepInput == null)
            {
                return;
            }

            // SetTextWithoutNotify keeps opening the panel from re-broadcasting the stored step.
            // "0.##" shows up to two decimals, so 15 shows as "15" and 2.5 as "2.5".
            _rotateStepInput.SetTextWithoutNotify(AdvanceModuleHelper.SnapRuntimeSettings.RotationStep.ToString("0.##"));
        }

        /// <summary>
        /// Handles the end of a rotate step input edit.
        /// </summary>
        private void OnRotateStepInputChanged(string input)
        {
            BroadcastRotateStep();
        }

        /// <summary>
        /// Parses the rotate step input and broadcasts the new value on <c>SketchEvent_RotateStepChanged</c>.
        /// </summary>
        private void BroadcastRotateStep()
        {
            if (_rotateStepInput == null)
            {
                return;
            }

            // Unparseable text is left as typed and nothing is broadcast, so snapping keeps the
            // previous step.
            if (!InputHelper.TryGetFloatValue(_rotateStepInput.text, out float _value))
            {
                return;
            }

            // Clamp to [0.01, 90] so typed values such as "0" cannot break snapping.
            _value = Mathf.Clamp(_value, DefaultRotateStep, 90f);
            // Writing back without notify avoids re-entering onEndEdit.
            _rotateStepInput.SetTextWithoutNotify(_value.ToString("0.##"));

            SketchEventService.TriggerEvent(
                "SketchEvent_RotateStepChanged",
                new Custom.PriorityEventService.CustomEventData(_value));
        }
        #endregion
    }
}
