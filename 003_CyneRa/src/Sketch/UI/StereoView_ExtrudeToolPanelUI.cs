/*
 * Keeps an extrude panel in step with the Extrude drawing state's target solid, showing its name
 * and current height and letting the user type a new height. Selection, target-change, state-reset
 * and unit-change events all end in SyncPresentValues, which rebuilds every widget from
 * SelectedGenericShape. SelectedGenericShape is the only shared state. Whenever it holds a
 * SolidShape, that shape's transform and height events are hooked, and they are unhooked before it
 * is replaced, cleared or the component is disabled. A submitted height is range-checked in
 * internal units and sent to the shape as a change from its present height.
 */
using Custom.Tool;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.UI.Hierarchy;
using Sketch.Helper;
using SmartLocalization;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Controls the extrude tool panel UI.
    ///
    /// Shows the name and extrude height of the targeted shape (a SolidShape or a
    /// <see cref="PolygonShape"/>) and applies a typed height to the targeted SolidShape.
    /// </summary>
    public class StereoView_ExtrudeToolPanelUI : MonoBehaviour
    {
        #region Reference

        [Header("Shared UI")]
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_InputField _inputHeightField;
        [SerializeField] private TextMeshProUGUI _instructionText;
        [SerializeField] private TextMeshProUGUI _targetShapeNameText;

        /// <summary>
        /// Cached in InitUI from the loaded state table. UpdateTargetSolidStatus reads the target
        /// from it, whichever entity fired the selection event.
        /// </summary>
        private SketchDrawingState_HeightExtrude _heightExtrudeState;

        #endregion

        #region Property

        /// <summary>
        /// Only UpdateTargetSolidStatus assigns a shape here, always the Extrude state's
        /// TargetSolidShape. HandleStateReset and deselection set it to null.
        /// </summary>
        public VisualEntity SelectedGenericShape { get; private set; }

        #endregion

        private void OnEnable()
        {
            // Removing before adding keeps each handler subscribed once, even after repeated
            // enable/disable cycles.
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;

            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState.OnStateReset += HandleStateReset;

            SketchDrawingState_HeightExtrude.OnTargetSolidShapeChange -= OnStateTargetSolidChangeListener;
            SketchDrawingState_HeightExtrude.OnTargetSolidShapeChange += OnStateTargetSolidChangeListener;

            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;
            DrawingManager.OnMeasurementUnitChanged += OnMeasurementUnitChanged;

            // OnDisable detached the held shape's events, so they are re-attached here; otherwise
            // height edits made while hidden would not refresh the panel.
            if (SelectedGenericShape is SolidShape heldSolidShape)
            {
                heldSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                heldSolidShape.OnSolidShapeTransformChanged += OnTransformChangedListener;
                heldSolidShape.OnExtrudeHeightChanged -= OnExtrudeHeightChangedListener;
                heldSolidShape.OnExtrudeHeightChanged += OnExtrudeHeightChangedListener;
            }

            // Refreshes the widgets immediately, because events raised while the panel was
            // disabled were missed.
            SyncPresentValues();
        }

        private void Start()
        {
            // Runs after the first OnEnable, so the state cache and the submit listener do not
            // exist during that first enable.
            InitUI();
        }

        private void OnDisable()
        {
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState_HeightExtrude.OnTargetSolidShapeChange -= OnStateTargetSolidChangeListener;
            DrawingManager.OnMeasurementUnitChanged -= OnMeasurementUnitChanged;

            if (SelectedGenericShape is SolidShape heldSolidShape)
            {
                heldSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                heldSolidShape.OnExtrudeHeightChanged -= OnExtrudeHeightChangedListener;
            }
        }

        private void OnMeasurementUnitChanged(MeasurementUnit unit)
        {
            // Skips the refresh while the user is typing so the unfinished text is not
            // overwritten. The new unit shows on the next sync.
            if (_inputHeightField != null && _inputHeightField.isFocused)
            {
                return;
            }

            SyncPresentValues();
        }

        private void HandleStateReset()
        {
            // Detaches first so the dropped shape can no longer trigger refreshes.
            if (SelectedGenericShape is SolidShape prevHeightShape)
            {
                prevHeightShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                prevHeightShape.OnExtrudeHeightChanged -= OnExtrudeHeightChangedListener;
            }

            SelectedGenericShape = null;
            SyncPresentValues();
        }

        #region Local UI Input & Event Listeners Handling

        private void InitUI()
        {
            // The axis argument is fixed at 0; the submitted text is passed straight through.
            _inputHeightField.onSubmit.AddListener((string intputStr) => { OnExtrudeHeightInputSubmit(intputStr, 0); });

            // The `as` cast yields null if the Extrude entry is not a
            // SketchDrawingState_HeightExtrude.
            _heightExtrudeState = DrawingManager.SketchStateHandler.LoadedSketchStates[SketchStateType.Extrude] as SketchDrawingState_HeightExtrude;
        }

        private void SyncPresentValues()
        {
            // NaN marks "no height to show". It blanks the field and selects the "select a shape"
            // instruction further down.
            var presentHeight = float.NaN;
            var isEditable = true;
            var targetShapeName = "N/A";

            if (SelectedGenericShape != null)
            {
                if (SelectedGenericShape is SolidShape targetSolidShape)
                {
                    // A solid shows its height only when it has surface data and is already
                    // extruded. Otherwise the height stays NaN and editing is off.
                    if (targetSolidShape.LocalSketchViewShape.dataModelMesh.SerializableSurfaceData != null && targetSolidShape.IsExtrudedShape)
                    {
                        presentHeight = targetSolidShape.ExtrudedHeight;
                    }
                    else
                    {
                        isEditable = false;
                    }

                    var defaultName = SketchOtherDataHelper.GetDefaultSolidShapeDisplayName(targetSolidShape.LocalSketchViewShape);
                    targetShapeName = SketchOtherDataHelper.ResolveDisplayName(
                        DrawingManager.SketchDesignDataHandler.LoadedDesign,
                        targetSolidShape.LocalSketchViewShape.dataModelShape.modelBase.shapeID,
                        defaultName);
                }
                else if (SelectedGenericShape is PolygonShape)
                {
                    // For a polygon the height shown is the Extrude state's pending extrudeHeight,
                    // not a value stored on the shape.
                    presentHeight = (DrawingManager.SketchStateHandler.LoadedSketchStates[SketchStateType.Extrude] as SketchDrawingState_HeightExtrude).extrudeHeight;

                    targetShapeName = "Polygon";
                }

                // Any local rotation or non-unit scale disables editing for either shape type,
                // even when a height is shown.
                if (SelectedGenericShape.transform.localRotation != Quaternion.identity ||
                    SelectedGenericShape.transform.localScale != Vector3.one)
                {
                    isEditable = false;
                }
            }
            else
            {
                isEditable = false;
            }

            // Converts to display units with two decimals, e.g. a height of 1.5 shows as "1.50" if
            // the display conversion leaves it unchanged.
            _inputHeightField.text = float.IsNaN(presentHeight) ? "" : presentHeight.ToDisplayValue().ToString("F2");

            // NaN takes priority: a selected solid that is not yet extruded still gets the
            // "select" label rather than "unable to extrude".
            _instructionText.text = float.IsNaN(presentHeight) ? LanguageManager.Instance.GetTextValue("LabelSelecta") : isEditable ? LanguageManager.Instance.GetTextValue("LabelClickanddrag") : LanguageManager.Instance.GetTextValue("LabelUnableToExtrude");

            _inputHeightField.interactable = isEditable;

            _targetShapeNameText.text = targetShapeName;
        }

        /// <summary>
        /// <para>Triggered when the number field fires the UnityEvent Submit.</para>
        /// <para>Extrudes the selected solid shape to the user's input height value.</para> 
        /// </summary>
        private void OnExtrudeHeightInputSubmit(string input, int axis)
        {
            if (SelectedGenericShape != null)
            {
                // The text is read in display units and converted back to internal units. A parse
                // failure becomes NaN, which the range check then rejects.
                var parseOk = input.TryGetFloatValue(out var displayHeight);
                var targetHeight = parseOk ? displayHeight.FromDisplayValue() : float.NaN;

                // A parse failure gives NaN, and NaN fails this comparison, so bad text falls
                // through to the toast. Only values from 0.01 to 20 pass this check.
                if (targetHeight >= 0.01f && targetHeight <= 20)
                {
                    if (SelectedGenericShape is SolidShape targetSolidShape)
                    {
                        if (targetSolidShape.LocalSketchViewShape.dataModelMesh.SerializableSurfaceData != null)
                        {
                            // The shape takes a change rather than an absolute value. For example,
                            // a present height of 2 and a typed 3.5 give 3.5 − 2 = 1.5.
                            targetSolidShape.TryToExtrudeShape(targetHeight - targetSolidShape.ExtrudedHeight, true);

                            // Shows the drag arrow and binds it to this solid so the user can keep
                            // adjusting by dragging.
                            SketchDrawingResourceManager.DraggableArrow.gameObject.SetActive(true);
                            SketchDrawingResourceManager.DraggableArrow.AttachSolidShape(targetSolidShape);
                        }
                    }
                }
                else
                {
                    // The bounds are converted to display units so the toast matches the unit the
                    // user typed in.
                    var min = Helper.ImperialUnitHelper.ToDisplayValue(0.01f);
                    var max = Helper.ImperialUnitHelper.ToDisplayValue(20f);
                    PopupGenerator.ShowSketchToast($"{LanguageManager.Instance.GetTextValue("PopupLabelInvalidValue", false)}[{min}, {max}]");

                    // Resyncing puts the shape's real height back into the field in place of the
                    // rejected text.
                    SyncPresentValues();
                }
            }
        }

        private void UpdateTargetSolidStatus(bool isSelected)
        {
            // Unhooks the old solid before the field is reassigned so its events stop reaching
            // this panel.
            if (SelectedGenericShape != null && SelectedGenericShape is SolidShape solidShape)
            {
                solidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                solidShape.OnExtrudeHeightChanged -= OnExtrudeHeightChangedListener;
            }

            SelectedGenericShape = null;

            // Unity's bool conversion is false for both a null and a destroyed target. A deselect
            // event (isSelected false) leaves the field null.
            if (_heightExtrudeState.TargetSolidShape && isSelected)
            {

                SelectedGenericShape = _heightExtrudeState.TargetSolidShape;

                var targetSolidShape = SelectedGenericShape as SolidShape;

                // The remove-then-add pairs guard against double subscription when the same solid
                // is targeted again.
                targetSolidShape.OnSolidShapeTransformChanged -= OnTransformChangedListener;
                targetSolidShape.OnSolidShapeTransformChanged += OnTransformChangedListener;
                targetSolidShape.OnExtrudeHeightChanged -= OnExtrudeHeightChangedListener;
                targetSolidShape.OnExtrudeHeightChanged += OnExtrudeHeightChangedListener;
            }

            SyncPresentValues();
        }

        #endregion

        #region System Event Listeners

        private void OnTransformChangedListener(SolidShape targetSolidShape)
        {
            SyncPresentValues();
        }

        private void OnExtrudeHeightChangedListener(float heightValue)
        {
            SyncPresentValues();
        }

        private void OnStateTargetSolidChangeListener(SolidShape targetSolidShape)
        {
            UpdateTargetSolidStatus(true);
        }

        /// <summary>
        /// The entity passed in is ignored; the panel follows the Extrude state's target instead.
        /// </summary>
        private void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected)
        {
            UpdateTargetSolidStatus(isSelected);
        }

        #endregion
    }
}
