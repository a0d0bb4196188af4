/*
 * Drives the bevel tool panel from events raised by the bevel drawing state. Phase changes decide
 * which instruction, shape name, edge count and button groups are shown, and edge-count changes
 * enable Apply only when at least one edge is picked. Subscriptions are added in OnEnable and
 * removed in OnDisable, and enabling the panel forces the shape-selection layout and writes the
 * default amount and segment values. Apply parses and range-checks both fields, builds chamfer or
 * fillet parameters, may queue a warning popup for shapes with creation lineage, and then passes
 * the parameters to the current bevel state.
 */
using Sketch.Core;
using Sketch.Core.FSM;
using System.Collections.Generic;
using Custom.Tool;
using SmartLocalization;
using Sketch.Components;
using Sketch.Helper;
using Sketch.UI.Hierarchy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class StereoView_BevelToolPanelUI : ScalablePanelUIBase
    {

        [Header("Instruction")]
        [SerializeField] private GameObject _step1_instruction;
        [SerializeField] private GameObject _step2_instruction;

        [Header("Selection Phase")]
        [SerializeField] private TextMeshProUGUI _shapeSelectionText;

        /// <summary>
        /// OnPhaseChanged turns this on in the edge-selection phase and off in the shape-selection
        /// phase; the Processing phase leaves it as it was.
        /// </summary>
        [Tooltip("Root object shown only during SelectingEdges / Processing phases.")]
        [SerializeField] private GameObject _edgeSelectionRoot;
        [SerializeField] private TextMeshProUGUI _edgeCountText;

        [Tooltip("Optional — lets the user go back and pick a different shape.")]
        [SerializeField] private Button _changeShapeButton;

        [Header("Apply")]
        [SerializeField] private TMP_InputField _amountInputField;
        [SerializeField] private TMP_InputField _segmentInputField;
        [SerializeField] private Button _applyButton;

        /// <summary>
        /// These defaults are written into the input fields on enable and on state reset. 0.1 lies
        /// inside the (0, 1] range that OnApplyClicked accepts, and 1 segment selects the chamfer
        /// preset there.
        /// </summary>
        private const float DefaultBevelAmountValue = 0.1f;
        private const int DefaultBevelSegmentsValue = 1;

        // ------------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------------

        private void OnEnable()
        {
            SketchDrawingState_Bevel.OnBevelStatePhaseChanged += OnPhaseChanged;

            SketchDrawingState_Bevel.OnSelectedEdgeCountChanged += OnEdgeCountChanged;

            // Removing the handler before adding it keeps a single subscription even if OnEnable
            // runs again without a matching OnDisable.
            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState.OnStateReset += HandleStateReset;

            // Start in the shape-selection phase.
            OnPhaseChanged(BevelStatePhase.SelectingShape);

            // Assigning the text property can raise the fields' change events, unlike the reset
            // handler below, which writes the same defaults silently.
            _amountInputField.text = DefaultBevelAmountValue.ToString();
            _segmentInputField.text = DefaultBevelSegmentsValue.ToString();
        }

        private void OnDisable()
        {
            SketchDrawingState_Bevel.OnBevelStatePhaseChanged -= OnPhaseChanged;
            SketchDrawingState_Bevel.OnSelectedEdgeCountChanged -= OnEdgeCountChanged;
            SketchDrawingState.OnStateReset -= HandleStateReset;
        }

        /// <summary>
        /// Restores only the two input values and raises none of the fields' change events; the
        /// panel layout is left to the phase callback.
        /// </summary>
        private void HandleStateReset()
        {
            _amountInputField.SetTextWithoutNotify(DefaultBevelAmountValue.ToString());
            _segmentInputField.SetTextWithoutNotify(DefaultBevelSegmentsValue.ToString());
        }

        // ------------------------------------------------------------------
        // InitUI  (called by base class on Start)
        // ------------------------------------------------------------------

        protected override void InitUI()
        {
            // The change-shape button is optional. Its listener is guarded here, and
            // OnPhaseChanged guards it the same way.
            _applyButton.onClick.AddListener(OnApplyClicked);
            if (_changeShapeButton != null)
                _changeShapeButton.onClick.AddListener(OnChangeShapeClicked);

            // Keep Apply disabled until at least one edge is selected
            _applyButton.interactable = false;

            // Hide the edge-count badge until we enter the edge-selection phase
            _edgeSelectionRoot.SetActive(false);
        }

        // ------------------------------------------------------------------
        // FSM phase callback
        // ------------------------------------------------------------------

        private void OnPhaseChanged(BevelStatePhase phase)
        {
            // Every phase-specific element is hidden first, so each case only turns on what it
            // needs. Processing therefore ends with both instructions and both button groups
            // hidden.
            _step1_instruction.SetActive(false);
            _step2_instruction.SetActive(false);
            // Hides the Apply button's whole parent container, not just the button.
            _applyButton.transform.parent.gameObject.SetActive(false);
            if (_changeShapeButton != null)
                _changeShapeButton.transform.parent.gameObject.SetActive(false);

            switch (phase)
            {
                case BevelStatePhase.SelectingShape:
                    // Hide edge-selection root, show "no shape selected" and shape instruction
                    _edgeSelectionRoot.SetActive(false);
                    _step1_instruction.SetActive(true);
                    _shapeSelectionText.text = "N/A";
                    break;

                case BevelStatePhase.SelectingEdges:
                    // Show edge-selection root
                    SolidShape shape = (DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_Bevel)?.SelectedShape;
                    _shapeSelectionText.text = "N/A";
                    if (shape != null)
                    {
                        // The default display name is the fallback when the loaded design gives no
                        // name for this shape ID.
                        var defaultShapeName = SketchOtherDataHelper.GetDefaultSolidShapeDisplayName(shape.LocalSketchViewShape);
                        var dataModelName = SketchOtherDataHelper.ResolveDisplayName(DrawingManager.SketchDesignDataHandler.LoadedDesign,
                            shape.LocalSketchViewShape.dataModelShape.modelBase.shapeID, 
                            defaultShapeName);
                        _shapeSelectionText.text = dataModelName;
                    }
                    _edgeSelectionRoot.SetActive(true);
                    _step2_instruction.SetActive(true);
                    _applyButton.transform.parent.gameObject.SetActive(true);
                    if (_changeShapeButton != null)
                        _changeShapeButton.transform.parent.gameObject.SetActive(true);
                    // Reset on entry to this phase; OnEdgeCountChanged later replaces it with the
                    // "N edge(s)" form.
                    _edgeCountText.text = "0";
                    break;

                case BevelStatePhase.Processing:
                    break;
            }
        }

        // ------------------------------------------------------------------
        // FSM edge-count callback
        // ------------------------------------------------------------------

        private void OnEdgeCountChanged(int count)
        {
            // For example, a count of 1 shows "1 edge", 3 shows "3 edges", and 0 shows "0 edges"
            // and disables Apply.
            _edgeCountText.text = count == 1 ? "1 edge" : $"{count} edges";
            _applyButton.interactable = count > 0;
        }

        // ------------------------------------------------------------------
        // Button handlers
        // ------------------------------------------------------------------

        private void OnChangeShapeClicked()
        {
            // Acts only when the current FSM state is the bevel state; this handler does not
            // change the panel layout itself.
            if (DrawingManager
                .SketchStateHandler.CurrentState is SketchDrawingState_Bevel state)
            {
                state.ResetShapeSelection();
            }
        }

        private void OnApplyClicked()
        {
            // Text that does not parse in either field aborts without any toast.
            if (!InputHelper.TryGetFloatValue(_amountInputField.text, out float amount))
                return;
            if (!InputHelper.TryGetIntValue(_segmentInputField.text, out int segments))
                return;
            // Amount must lie in (0, 1]. For example, 0.1 passes, while 0 and 1.5 show the
            // invalid-value toast.
            if (amount > 1 || amount <= 0)
            {
                PopupGenerator.ShowSketchToast($"{LanguageManager.Instance.GetTextValue("PopupLabelInvalidValue")}" +
                                               $" (0, {1}]");
                return;
            }
            // Segments must be between 1 and 50; for integers, the toast's range (0, 50] is the
            // same set.
            if (segments > 50 || segments < 1)
            {
                PopupGenerator.ShowSketchToast($"{LanguageManager.Instance.GetTextValue("PopupLabelInvalidValue")}" +
                                               $" (0, {50}]");
                return;
            }
            // One segment keeps the chamfer preset and more than one switches to the fillet
            // preset; both then take the entered values. For example, amount 0.2 with 4 segments
            // gives a fillet with Amount 0.2 and Segments 4.
            GardaZo.API.BevelParams bevelParams
                        = GardaZo.API.BevelParams.DefaultChamfer;
            if (segments > 1)
                bevelParams = GardaZo.API.BevelParams.DefaultFillet;
            bevelParams.Amount = amount;
            bevelParams.Segments = segments;

            // This check runs after validation, so invalid input still shows a toast when the
            // bevel state is not current.
            if (DrawingManager
                .SketchStateHandler.CurrentState is not SketchDrawingState_Bevel state)
                return;
            if (state.SelectedShape != null && state.SelectedShape.LocalSketchViewShape != null)
            {
                SketchViewShape sv = state.SelectedShape.LocalSketchViewShape;
                if (sv.dataModelShape != null)
                {
                    // Determine "created-by" lineage from the best available shape metadata.
                    List<int> createdByShapes = sv.dataModelShape.modelBase.createdByShapes;
                    List<string> createdByNodeIds = sv.dataModelShape.modelBase.createdByNodeIds;

                    // A shape counts as having lineage when either list is non-null and non-empty.
                    bool hasLineage = (createdByShapes != null && createdByShapes.Count > 0)
                                      || (createdByNodeIds != null && createdByNodeIds.Count > 0);

                    if (hasLineage)
                    {
                        SketchMessageInfoContainer container = new SketchMessageInfoContainer()
                        {
                            TitleTextLocalised = LanguageManager.Instance.GetTextValue("PopupTitleWarning"),
                            BodyTextLocalised = LanguageManager.Instance.GetTextValue("PopupContent_BevelBetaWarning")
                        };
                        // The popup is only queued, so confirmation below goes ahead immediately.
                        PopupGenerator.QueuePopupWithData("SketchMessagePopup", container);
                    }
                }
            }
            
            // Confirmation is sent whether or not a shape is selected and whether or not a warning
            // was queued.
            state?.OnPlayerConfirm(bevelParams);
        }
    }
}
