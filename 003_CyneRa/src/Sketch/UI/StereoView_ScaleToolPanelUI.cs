/*
 * Shows and edits the world-size dimensions of the selected solid shape, or of its whole group, in
 * the current measurement unit. The selection handler subscribes the panel to the shape's
 * transform-changed event, so the X/Y/Z fields refresh whenever that shape changes. A typed value
 * is converted from display units, range-checked and turned into per-axis ratios. Those ratios are
 * applied either as one undoable scale on a single shape or as a pivoted scale with one undo entry
 * per group member. Three radio-style toggles read and write static scale-mode flags on
 * TransformGizmo3D, and those flags also decide whether typing one axis scales all three. A
 * separate field clamps a numeric scale step and broadcasts it as an event.
 */
using System.Collections.Generic;
using Custom.ColorToggleVisual;
using Custom.Tool;
using RuntimeGizmos;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

namespace Sketch.UI
{
    public class StereoView_ScaleToolPanelUI : ScalablePanelUIBase
    {
        /// <summary>
        /// Each mode maps to the gizmo's static flags. Uniform sets UseUniformScaleHandle, Custom
        /// sets UseSymmetricalScale, and Axis clears both. Going by the tooltips, the Axis toggle
        /// is labelled Face in the UI and the Custom toggle is labelled Axis.
        /// </summary>
        private enum ScaleMode
        {
            Uniform,
            Axis,
            Custom
        }

        /// <summary>
        /// Currently selected solid shape
        /// </summary>
        public SolidShape SelectedSolidShape { get; private set; }

        [Header("Move Tool UI Components")]
        [SerializeField] private TMP_InputField _inputXField;
        [SerializeField] private TMP_InputField _inputYField;
        [SerializeField] private TMP_InputField _inputZField;

        [Header("Scale Mode Toggles (radio: Uniform / Face / Axis)")]
        [Tooltip("Uniform: all axes locked together (single ratio).")]
        [SerializeField] private Toggle _uniformScaleToggle;
        [Tooltip("UI 'Face': one direction at a time, opposite face pinned.")]
        [SerializeField] private Toggle _axisScaleToggle;
        [Tooltip("UI 'Axis': one direction at a time, scaled evenly from the centre.")]
        [SerializeField] private Toggle _customScaleToggle;

        [Header("Scale Mode Toggle Visuals")]
        [Tooltip("Color visuals on the Uniform toggle.")]
        [SerializeField] private ColorToggleVisual _uniformScaleVisual;
        [Tooltip("Color visuals on the Face toggle.")]
        [SerializeField] private ColorToggleVisual _axisScaleVisual;
        [Tooltip("Color visuals on the Axis toggle.")]
        [SerializeField] private ColorToggleVisual _customScaleVisual;

        [Header("Reset Buttons")]
        [Tooltip("Resets the X-axis scale to 1 when clicked.")]
        [SerializeField] private Button _resetXButton;
        [Tooltip("Resets the Y-axis scale to 1 when clicked.")]
        [SerializeField] private Button _resetYButton;
        [Tooltip("Resets the Z-axis scale to 1 when clicked.")]
        [SerializeField] private Button _resetZButton;

        [Header("Scale Step")]
        [Tooltip("Numeric input for the scale step (size delta). Unit-agnostic: used as-is, so swapping units does not rescale it. Broadcast to Sketch3DSnapService over SketchEvent_ScaleStepChanged.")]
        [SerializeField] private TMP_InputField _scaleStepInput;
        [Tooltip("Suffix label that follows the scale step input. Updated from DrawingManager.GetUnitSuffix().")]
        [SerializeField] private TextMeshProUGUI _scaleStepUnitSuffix;

        [Header("X/Y/Z Input Unit Suffix Labels")]
        [Tooltip("Suffix label that follows the X input field. Updated from DrawingManager.GetUnitSuffix() (cm/mm). Wire in the prefab.")]
        [SerializeField] private TextMeshProUGUI _inputXUnitSuffix;

        [Tooltip("Suffix label that follows the Y input field. Updated from DrawingManager.GetUnitSuffix() (cm/mm). Wire in the prefab.")]
        [SerializeField] private TextMeshProUGUI _inputYUnitSuffix;

        [Tooltip("Suffix label that follows the Z input field. Updated from DrawingManager.GetUnitSuffix() (cm/mm). Wire in the prefab.")]
        [SerializeField] private TextMeshProUGUI _inputZUnitSuffix;

        /// <summary>
        /// Lower bound, in internal units, for a typed dimension and for group axes after clamping.
        /// The upper bound of 500 is written inline in the range check and in the error toast.
        /// </summary>
        private const float MinGroupScaleBoundarySize = 0.1f;
        /// <summary>
        /// Bounds that BroadcastScaleStep applies before it writes the step back into its field and
        /// sends it.
        /// </summary>
        private const float MinScaleStep = 0.01f;
        private const float MaxScaleStep = 10f;

        private void OnEnable()
        {
            // Removing each handler before adding it keeps a single subscription even when the
            // panel is enabled repeatedly.
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;

            //Default to Uniform scale mode
            ApplyScaleMode(ScaleMode.Uniform, true);

            SyncMeasurementUnitLabels();
            RefreshScaleStepUnitSuffix();
            InitialiseScaleStepInput();
            // Runs the selection handler once by hand, so a shape selected while the panel was
            // hidden is picked up and its transform event gets subscribed.
            OnShapeSelectedListener(DrawingManager.SelectedShape,
                DrawingManager.SelectedShape != null);
        }

        /// <summary>
        /// Only the selected shape's transform handler is detached here. SelectedSolidShape keeps
        /// its value until the next enable re-runs the selection handler, which detaches it again
        /// before rebinding.
        /// </summary>
        private void OnDisable()
        {
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            if (SelectedSolidShape != null)
            {
                SelectedSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
            }
        }

        /// <summary>
        /// Returns true only when the text matches the current dimension for that axis, formatted
        /// exactly as SyncPresentValues writes it ("F2" in display units). Without this check,
        /// leaving an untouched field would resubmit the rounded two-decimal text, rescaling the
        /// shape to that rounded size and recording an undo step. With no selection it returns
        /// false, and the submit then does nothing anyway.
        /// </summary>
        private bool IsUnchangedDisplayValue(string input, int axis)
        {
            if (SelectedSolidShape == null)
            {
                return false;
            }

            Vector3 dimensions = GetDisplayedDimensions(GetTargetShapes());
            return input == ImperialUnitHelper.ToDisplayValue(GetAxisValue(dimensions, axis)).ToString("F2");
        }

        /// <summary>
        /// The toggle, reset and step listeners are removed before being added, so running this
        /// more than once does not stack handlers on them.
        /// </summary>
        protected override void InitUI()
        {
            // Both submit and deselect apply the typed value, so clicking away also commits an edited value.
            _inputXField.onSubmit.AddListener((string intputStr) =>
            {
                OnScaleInputSubmit(intputStr, 0);
            });
            // Unlike submit, deselect first checks IsUnchangedDisplayValue, so pressing Enter
            // always reapplies the value but clicking away does so only after an edit.
            _inputXField.onDeselect.AddListener((string intputStr) =>
            {
                if (IsUnchangedDisplayValue(intputStr, 0)) return;
                OnScaleInputSubmit(intputStr, 0);
            });

            _inputYField.onSubmit.AddListener((string intputStr) =>
            {
                OnScaleInputSubmit(intputStr, 1);
            });
            _inputYField.onDeselect.AddListener((string intputStr) =>
            {
                if (IsUnchangedDisplayValue(intputStr, 1)) return;
                OnScaleInputSubmit(intputStr, 1);
            });

            _inputZField.onSubmit.AddListener((string intputStr) =>
            {
                OnScaleInputSubmit(intputStr, 2);
            });
            _inputZField.onDeselect.AddListener((string intputStr) =>
            {
                if (IsUnchangedDisplayValue(intputStr, 2)) return;
                OnScaleInputSubmit(intputStr, 2);
            });

            if (_uniformScaleToggle != null)
            {
                _uniformScaleToggle.onValueChanged.RemoveListener(OnUniformScaleToggleChanged);
                _uniformScaleToggle.onValueChanged.AddListener(OnUniformScaleToggleChanged);
            }

            if (_axisScaleToggle != null)
            {
                _axisScaleToggle.onValueChanged.RemoveListener(OnAxisScaleToggleChanged);
                _axisScaleToggle.onValueChanged.AddListener(OnAxisScaleToggleChanged);
            }

            if (_customScaleToggle != null)
            {
                _customScaleToggle.onValueChanged.RemoveListener(OnCustomScaleToggleChanged);
                _customScaleToggle.onValueChanged.AddListener(OnCustomScaleToggleChanged);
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

            if (_scaleStepInput != null)
            {
                _scaleStepInput.onEndEdit.RemoveListener(OnScaleStepInputChanged);
                _scaleStepInput.onEndEdit.AddListener(OnScaleStepInputChanged);
            }

            // Reads the gizmo's current flags with broadcast off, so initialisation reflects the
            // mode without rewriting it, then falls back to Uniform if no toggle ended up on.
            SyncScaleModeToggles();
            SyncMeasurementUnitLabels();
        }

        /// <summary>
        /// The single apply path for typed values and reset buttons. Without a selection it does
        /// nothing, and blank text just restores the shown values. If parsing fails the value
        /// becomes NaN, which fails every range comparison and so lands in the error-toast branch.
        /// </summary>
        private void OnScaleInputSubmit(string input, int axis)
        {
            if (SelectedSolidShape != null)
            {
                if (string.IsNullOrWhiteSpace(input))
                {
                    SyncPresentValues();
                    return;
                }

                float axisToolValue = float.NaN;
                float desiredDimension = InputHelper.TryGetFloatValue(input, out axisToolValue) ?
                    ImperialUnitHelper.FromDisplayValue(axisToolValue) : float.NaN;

                if (IsScaleInputInRange(desiredDimension))
                {
                    List<SolidShape> targetShapes = GetTargetShapes();
                    Vector3 currentDimensions = GetDisplayedDimensions(targetShapes);
                    Vector3 desiredDimensions = currentDimensions;

                    // In uniform mode, with current size (2, 4, 6), typing 3 on X gives a ratio of
                    // 1.5 and desired size (3, 6, 9).
                    if (TransformGizmo3D.UseUniformScaleHandle)
                    {
                        //Uniform scale keeps every axis proportional, so the group needs one shared ratio.
                        float currentAxisDimension = GetAxisValue(currentDimensions, axis);
                        if (currentAxisDimension > Mathf.Epsilon)
                        {
                            desiredDimensions = currentDimensions * (desiredDimension / currentAxisDimension);
                        }
                        else
                        {
                            // When the edited axis currently measures zero there is no ratio to
                            // apply, so the mesh's own proportions decide the other two axes.
                            desiredDimensions = GetMeshProportionalDimensions(desiredDimension, axis);
                        }
                    }
                    else
                    {
                        // Non-uniform modes change only the edited axis; the other axes keep their
                        // current size and therefore get a ratio of 1 below.
                        switch (axis)
                        {
                            case 0:
                                desiredDimensions.x = desiredDimension;
                                break;
                            case 1:
                                desiredDimensions.y = desiredDimension;
                                break;
                            case 2:
                                desiredDimensions.z = desiredDimension;
                                break;
                        }
                    }

                    // Groups are clamped further so that no axis of the combined box, including
                    // axes that were not typed, drops below the minimum size.
                    if (targetShapes.Count > 1)
                    {
                        desiredDimensions = ClampGroupDesiredDimensions(
                            currentDimensions, desiredDimensions, axis, TransformGizmo3D.UseUniformScaleHandle);
                    }

                    // Axes whose current size is zero get a ratio of 1 to avoid dividing by zero;
                    // the single-shape path then sets those axes directly.
                    Vector3 scaleRatio = new Vector3(
                        currentDimensions.x <= Mathf.Epsilon ? 1 : desiredDimensions.x / currentDimensions.x,
                        currentDimensions.y <= Mathf.Epsilon ? 1 : desiredDimensions.y / currentDimensions.y,
                        currentDimensions.z <= Mathf.Epsilon ? 1 : desiredDimensions.z / currentDimensions.z);

                    if (targetShapes.Count > 1)
                    {
                        // Every member is scaled about one shared pivot, the centre of the
                        // combined box, and each member gets its own undo entry recorded as a
                        // drag.
                        Vector3 scalePivot = GetGroupPivot(targetShapes);
                        foreach (SolidShape targetShape in targetShapes)
                        {
                            if (targetShape == null)
                            {
                                continue;
                            }

                            // Each member's local scale is multiplied by the group's size ratio,
                            // so members keep their sizes relative to one another.
                            Vector3 desiredShapeScale = Vector3.Scale(
                                targetShape.transform.localScale, scaleRatio);
                            targetShape.transform.SetScaleFrom(scalePivot, desiredShapeScale);
                            targetShape.UseCurrentTransformWithUndo(DataModel.UndoRedoType.Drag);
                        }
                    }
                    else
                    {
                        // A single shape gets one undoable scale call with the computed target
                        // local scale.
                        SelectedSolidShape.ScaleShapeWithUndo(GetSingleShapeTargetScale(
                            SelectedSolidShape, currentDimensions, desiredDimensions, scaleRatio));
                    }

                    // Rewrites the fields from the result, so any clamping made above becomes
                    // visible to the user.
                    SyncPresentValues();
                }
                else
                {
                    // The bounds are converted to display units so the toast quotes the same unit
                    // the user typed in.
                    float minValueShow = ImperialUnitHelper.ToDisplayValue(MinGroupScaleBoundarySize);
                    float maxValueShow = ImperialUnitHelper.ToDisplayValue(500);

                    PopupGenerator.ShowSketchToast("" + LanguageManager.Instance.GetTextValue("LabelErrorInvalid") +
                        "[" + minValueShow.ToString() + ", " + maxValueShow.ToString() + "]");
                    SyncPresentValues();
                }
            }
        }

        private static bool IsScaleInputInRange(float value)
        {
            // Works in internal units after conversion. NaN fails all three comparisons, so
            // unparsed input returns false.
            return value > Mathf.Epsilon && value >= MinGroupScaleBoundarySize && value <= 500f;
        }

        /// <summary>
        /// Returns the selection plus its group members, or an empty list when nothing is selected.
        /// A count above one switches the rest of the class to group handling.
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
        /// Prefers the centre of the combined bounds. If those cannot be computed, it averages the
        /// positions of the non-null members, or returns the origin when there are none.
        /// </summary>
        private Vector3 GetGroupPivot(List<SolidShape> targetShapes)
        {
            if (TryCalculateGroupWorldBoundsInfo(targetShapes, out _, out Vector3 center))
            {
                return center;
            }

            Vector3 pivot = Vector3.zero;
            int count = 0;
            foreach (SolidShape targetShape in targetShapes)
            {
                if (targetShape == null)
                {
                    continue;
                }

                pivot += targetShape.transform.position;
                count++;
            }

            return count > 0 ? pivot / count : Vector3.zero;
        }

        /// <summary>
        /// For a group the fields show the size of the combined box; otherwise they show the
        /// selected shape's mesh size times its absolute local scale.
        /// </summary>
        private void SyncPresentValues()
        {
            if (SelectedSolidShape == null)
            {
                return;
            }

            Vector3 dimensions = GetDisplayedDimensions(GetTargetShapes());
            _inputXField.text = ImperialUnitHelper.ToDisplayValue(dimensions.x).ToString("F2");
            _inputYField.text = ImperialUnitHelper.ToDisplayValue(dimensions.y).ToString("F2");
            _inputZField.text = ImperialUnitHelper.ToDisplayValue(dimensions.z).ToString("F2");
            SyncMeasurementUnitLabels();
        }

        private void OnTransformChangedListener(SolidShape targetSolidShape)
        {
            SyncPresentValues();
        }

        /// <summary>
        /// Group bounds apply only to more than one shape; in every other case the selected shape
        /// alone is measured.
        /// </summary>
        private Vector3 GetDisplayedDimensions(List<SolidShape> targetShapes)
        {
            if (TryCalculateGroupWorldBoundsInfo(targetShapes, out Vector3 dimensions, out _))
            {
                return dimensions;
            }

            return GetDisplayedDimensions(SelectedSolidShape);
        }

        /// <summary>
        /// The absolute value makes mirrored shapes report positive sizes. For example, mesh (1, 2,
        /// 1) with scale (-3, 1, 0.5) gives (3, 2, 0.5).
        /// </summary>
        private static Vector3 GetDisplayedDimensions(SolidShape shape)
        {
            if (shape == null)
            {
                return Vector3.zero;
            }

            Vector3 meshSize = shape.meshBounds.size;
            Vector3 currentScale = shape.transform.localScale;
            return new Vector3(
                meshSize.x * Mathf.Abs(currentScale.x),
                meshSize.y * Mathf.Abs(currentScale.y),
                meshSize.z * Mathf.Abs(currentScale.z));
        }

        /// <summary>
        /// In uniform mode the ratio is raised to the smallest value that keeps every non-zero axis
        /// at least 0.1. For example, current (0.2, 1, 1) with desired ratio 0.25 gives a minimum
        /// of max(0.5, 0.1, 0.1) = 0.5, so the result is (0.1, 0.5, 0.5). Otherwise only the edited
        /// axis is raised to 0.1.
        /// </summary>
        private static Vector3 ClampGroupDesiredDimensions(
            Vector3 currentDimensions,
            Vector3 desiredDimensions,
            int axis,
            bool isUniformScale)
        {
            if (isUniformScale)
            {
                float scaleRatio = GetUniformScaleRatio(currentDimensions, desiredDimensions);
                float minimumScaleRatio = GetMinimumUniformScaleRatio(currentDimensions);
                return currentDimensions * Mathf.Max(scaleRatio, minimumScaleRatio);
            }

            if (axis == 0)
            {
                desiredDimensions.x = Mathf.Max(desiredDimensions.x, MinGroupScaleBoundarySize);
            }

            if (axis == 1)
            {
                desiredDimensions.y = Mathf.Max(desiredDimensions.y, MinGroupScaleBoundarySize);
            }

            if (axis == 2)
            {
                desiredDimensions.z = Mathf.Max(desiredDimensions.z, MinGroupScaleBoundarySize);
            }

            return desiredDimensions;
        }

        /// <summary>
        /// Recovers the single ratio from the first axis with a non-zero current size, checking X,
        /// then Y, then Z, and returns 1 when all three are zero.
        /// </summary>
        private static float GetUniformScaleRatio(Vector3 currentDimensions, Vector3 desiredDimensions)
        {
            if (currentDimensions.x > Mathf.Epsilon)
            {
                return desiredDimensions.x / currentDimensions.x;
            }

            if (currentDimensions.y > Mathf.Epsilon)
            {
                return desiredDimensions.y / currentDimensions.y;
            }

            if (currentDimensions.z > Mathf.Epsilon)
            {
                return desiredDimensions.z / currentDimensions.z;
            }

            return 1f;
        }

        /// <summary>
        /// Gives the largest of 0.1 divided by each non-zero axis, or 0 when every axis is zero,
        /// which leaves the ratio unclamped.
        /// </summary>
        private static float GetMinimumUniformScaleRatio(Vector3 currentDimensions)
        {
            float minimumScaleRatio = 0f;
            if (currentDimensions.x > Mathf.Epsilon)
            {
                minimumScaleRatio = Mathf.Max(minimumScaleRatio, MinGroupScaleBoundarySize / currentDimensions.x);
            }

            if (currentDimensions.y > Mathf.Epsilon)
            {
                minimumScaleRatio = Mathf.Max(minimumScaleRatio, MinGroupScaleBoundarySize / currentDimensions.y);
            }

            if (currentDimensions.z > Mathf.Epsilon)
            {
                minimumScaleRatio = Mathf.Max(minimumScaleRatio, MinGroupScaleBoundarySize / currentDimensions.z);
            }

            return minimumScaleRatio;
        }

        /// <summary>
        /// For example, mesh (2, 1, 4) with 6 typed on X gives (6, 3, 12). With no selection, or
        /// with a flat mesh on that axis, it gives a cube of the typed size.
        /// </summary>
        private Vector3 GetMeshProportionalDimensions(float axisDimension, int axis)
        {
            if (SelectedSolidShape == null)
            {
                return Vector3.one * axisDimension;
            }

            Vector3 meshSize = SelectedSolidShape.meshBounds.size;
            float meshAxisDimension = GetAxisValue(meshSize, axis);
            if (meshAxisDimension <= Mathf.Epsilon)
            {
                return Vector3.one * axisDimension;
            }

            return meshSize * (axisDimension / meshAxisDimension);
        }

        /// <summary>
        /// Starts from local scale times ratio. For an axis that measures zero but has a non-zero
        /// mesh extent the ratio was 1, so this sets the scale directly to desired size over mesh
        /// size and keeps the sign of the current scale. For example, mesh X of 2 with a desired 3
        /// gives a scale of 1.5.
        /// </summary>
        private static Vector3 GetSingleShapeTargetScale(
            SolidShape shape,
            Vector3 currentDimensions,
            Vector3 desiredDimensions,
            Vector3 scaleRatio)
        {
            Vector3 targetScale = Vector3.Scale(shape.transform.localScale, scaleRatio);
            Vector3 meshSize = shape.meshBounds.size;

            for (int index = 0; index < 3; index++)
            {
                if (currentDimensions[index] > Mathf.Epsilon || meshSize[index] <= Mathf.Epsilon)
                {
                    continue;
                }

                float axisSignedValue = shape.transform.localScale[index] < 0f ? -1f : 1f;
                targetScale[index] = axisSignedValue * (desiredDimensions[index] / meshSize[index]);
            }

            return targetScale;
        }

        /// <summary>
        /// Any index outside 0 to 2 yields 0.
        /// </summary>
        private static float GetAxisValue(Vector3 value, int axis)
        {
            switch (axis)
            {
                case 0:
                    return value.x;
                case 1:
                    return value.y;
                case 2:
                    return value.z;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns false for one shape or fewer, or with no selection, so callers fall back to
        /// single-shape values. Otherwise the selected shape's rotation is passed as the frame for
        /// the combined bounds.
        /// </summary>
        private bool TryCalculateGroupWorldBoundsInfo(
            List<SolidShape> targetShapes,
            out Vector3 dimensions,
            out Vector3 center)
        {
            dimensions = Vector3.zero;
            center = Vector3.zero;

            if (targetShapes == null || targetShapes.Count <= 1)
            {
                return false;
            }

            if (SelectedSolidShape == null)
            {
                return false;
            }

            return SketchGroupHelper.TryGetCombinedBoundsInFrame(
                targetShapes, SelectedSolidShape.transform.rotation, out center, out dimensions);
        }

        private void SyncMeasurementUnitLabels()
        {
            // Each label is optional; a missing one is simply skipped.
            string unitSuffix = DrawingManager.GetUnitSuffix();
            if (_inputXUnitSuffix != null)
            {
                _inputXUnitSuffix.text = unitSuffix;
            }

            if (_inputYUnitSuffix != null)
            {
                _inputYUnitSuffix.text = unitSuffix;
            }

            if (_inputZUnitSuffix != null)
            {
                _inputZUnitSuffix.text = unitSuffix;
            }
        }

        /// <summary>
        /// A unit change rewrites the suffixes and re-converts the shown dimensions. The number in
        /// the step field is left unconverted and only its suffix changes.
        /// </summary>
        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            SyncMeasurementUnitLabels();
            SyncPresentValues();
            RefreshScaleStepUnitSuffix();
        }

        private void SyncScaleModeToggles()
        {
            ScaleMode currentMode = ResolveCurrentMode();
            ApplyScaleMode(currentMode, false);
            EnsureDefaultScaleMode();
        }

        private static ScaleMode ResolveCurrentMode()
        {
            // The uniform flag takes priority, so the symmetrical flag is consulted only when
            // uniform is off.
            if (TransformGizmo3D.UseUniformScaleHandle)
            {
                return ScaleMode.Uniform;
            }

            return TransformGizmo3D.UseSymmetricalScale ? ScaleMode.Custom : ScaleMode.Axis;
        }

        // Falls back to Uniform if no toggle is on, so the panel always mirrors a valid mode.
        private void EnsureDefaultScaleMode()
        {
            bool anyOn =
                (_uniformScaleToggle != null && _uniformScaleToggle.isOn) ||
                (_axisScaleToggle != null && _axisScaleToggle.isOn) ||
                (_customScaleToggle != null && _customScaleToggle.isOn);
            if (!anyOn)
            {
                ApplyScaleMode(ScaleMode.Uniform, true);
            }
        }

        /// <summary>
        /// SetIsOnWithoutNotify keeps the toggle handlers from re-entering this method. With
        /// broadcast off it only mirrors the mode in the toggles and visuals; with it on it also
        /// writes both static gizmo flags.
        /// </summary>
        private void ApplyScaleMode(ScaleMode mode, bool broadcast)
        {
            //Update toggle visuals without firing their onValueChanged handlers
            if (_uniformScaleToggle != null)
            {
                _uniformScaleToggle.SetIsOnWithoutNotify(mode == ScaleMode.Uniform);
            }
            if (_axisScaleToggle != null)
            {
                _axisScaleToggle.SetIsOnWithoutNotify(mode == ScaleMode.Axis);
            }
            if (_customScaleToggle != null)
            {
                _customScaleToggle.SetIsOnWithoutNotify(mode == ScaleMode.Custom);
            }

            if (broadcast)
            {
                // Uniform sets only the uniform flag, Custom sets only the symmetrical flag, and
                // Axis clears both.
                TransformGizmo3D.UseUniformScaleHandle = mode == ScaleMode.Uniform;
                TransformGizmo3D.UseSymmetricalScale = mode == ScaleMode.Custom;
            }

            //Refresh color visuals
            if (_uniformScaleVisual != null)
            {
                _uniformScaleVisual.ApplyCurrent();
            }
            if (_axisScaleVisual != null)
            {
                _axisScaleVisual.ApplyCurrent();
            }
            if (_customScaleVisual != null)
            {
                _customScaleVisual.ApplyCurrent();
            }
        }

        /// <summary>
        /// Radio behaviour: clicking an active toggle cannot switch it off, because this handler
        /// forces it back on. The mode changes only when a different toggle turns on.
        /// </summary>
        private void OnUniformScaleToggleChanged(bool isOn)
        {
            if (!isOn)
            {
                RevertSelfOn(_uniformScaleToggle, _uniformScaleVisual);
                return;
            }
            ApplyScaleMode(ScaleMode.Uniform, true);
        }

        private void OnAxisScaleToggleChanged(bool isOn)
        {
            if (!isOn)
            {
                RevertSelfOn(_axisScaleToggle, _axisScaleVisual);
                return;
            }
            ApplyScaleMode(ScaleMode.Axis, true);
        }

        private void OnCustomScaleToggleChanged(bool isOn)
        {
            if (!isOn)
            {
                RevertSelfOn(_customScaleToggle, _customScaleVisual);
                return;
            }
            ApplyScaleMode(ScaleMode.Custom, true);
        }

        /// <summary>
        /// Restores the toggle silently and refreshes its colour so the visual matches the forced
        /// state.
        /// </summary>
        private static void RevertSelfOn(Toggle toggle, ColorToggleVisual visual)
        {
            if (toggle != null)
            {
                toggle.SetIsOnWithoutNotify(true);
            }
            if (visual != null)
            {
                visual.ApplyCurrent();
            }
        }

        /// <summary>
        /// Always detaches from the previous shape first. An inactive panel, a non-solid entity or
        /// any event with isSelected false, including the deselection of some other entity, clears
        /// the panel and the selection.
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
                // Removing before adding keeps a single subscription when the same shape is
                // selected again.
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

        public void OnResetXClicked()
        {
            ResetAxisScale(0);
        }

        public void OnResetYClicked()
        {
            ResetAxisScale(1);
        }

        public void OnResetZClicked()
        {
            ResetAxisScale(2);
        }

        /// <summary>
        /// Feeds the text "1" through the typed-value path, so it is read in display units and
        /// range-checked, and in Uniform mode it scales all three axes.
        /// </summary>
        private void ResetAxisScale(int axis)
        {
            OnScaleInputSubmit("1", axis);
        }

        /// <summary>
        /// Zero placeholders used when no solid shape is selected; each field is null-checked
        /// first.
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

        private void RefreshScaleStepUnitSuffix()
        {
            if (_scaleStepUnitSuffix == null)
            {
                return;
            }

            _scaleStepUnitSuffix.text = DrawingManager.GetUnitSuffix();
        }

        /// <summary>
        /// Shows the current runtime step with up to two decimals, without firing onEndEdit.
        /// </summary>
        private void InitialiseScaleStepInput()
        {
            if (_scaleStepInput == null)
            {
                return;
            }

            _scaleStepInput.SetTextWithoutNotify(
                AdvanceModuleHelper.SnapRuntimeSettings.ScaleStep.ToString("0.##"));
        }

        //onEndEdit needs a string payload, so route it into the parameterless broadcast.
        private void OnScaleStepInputChanged(string input)
        {
            BroadcastScaleStep();
        }

        // Parse + clamp the step then push it over SketchEvent_ScaleStepChanged.
        private void BroadcastScaleStep()
        {
            if (_scaleStepInput == null)
            {
                return;
            }

            float inputStep;
            // Unparseable text returns early: the field keeps what was typed and nothing is
            // broadcast.
            if (!InputHelper.TryGetFloatValue(_scaleStepInput.text, out inputStep))
            {
                return;
            }

            // For example, "25" is clamped to 10 and shown as "10", and "0.004" becomes 0.01.
            inputStep = Mathf.Clamp(inputStep, MinScaleStep, MaxScaleStep);
            _scaleStepInput.SetTextWithoutNotify(inputStep.ToString("0.##"));

            // The clamped float is the event payload; the event name string must match whatever
            // listens for it.
            SketchEventService.TriggerEvent("SketchEvent_ScaleStepChanged",
                new Custom.PriorityEventService.CustomEventData(inputStep));
        }
    }
}
