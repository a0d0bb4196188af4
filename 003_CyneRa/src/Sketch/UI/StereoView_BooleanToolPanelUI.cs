/*
 * Connects the boolean tool panel to the boolean drawing state. Static events from that state
 * switch the step instruction shown and enable Confirm when the changed cut or source set is
 * non-empty, and the dropdown writes the chosen operation, A-not-B for cut or intersection, onto
 * the state. The state is fetched each time from the handler's loaded states by the Boolean3DShape
 * key, not from the current state. On enable, handlers are re-subscribed, the localized labels are
 * rebuilt, the current phase and cut set are replayed, and the operation resets to cut.
 */
#nullable enable
using System.Collections.Generic;
using Sketch.Components;
using Sketch.Core.FSM;
using Sketch.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

namespace Sketch.UI
{
    public class StereoView_BooleanToolPanelUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private TMP_Dropdown _booleanTypeDropDown;
        [SerializeField] private GameObject _step1_instruction;
        [SerializeField] private GameObject _step2_instruction;
        [SerializeField] private GameObject _step3_instruction;
        [SerializeField] private Button _confirmBtn;
        [SerializeField] private Button _cancelBtn;

        /// <summary>
        /// Looked up by key on each access; the as-cast yields null if the stored entry is another
        /// type.
        /// </summary>
        private SketchDrawingState_Boolean? ActiveSketchBooleanState =>
            DrawingManager.SketchStateHandler.LoadedSketchStates[SketchStateType.Boolean3DShape] as SketchDrawingState_Boolean;

        private void Start()
        {
            InitComponents();
        }

        private void OnEnable()
        {
            // Each handler is removed before it is added, so repeated enables leave exactly one
            // subscription.
            SketchDrawingState_Boolean.OnSketchDrawingBooleanStateChanged -= OnBooleanStateChanged;
            SketchDrawingState_Boolean.OnSketchDrawingBooleanStateChanged += OnBooleanStateChanged;
            this._confirmBtn.interactable = false;
            SketchDrawingState_Boolean.OnSelectedCutShapesChanged -= OnSelectedCutShapesChangedListener;
            SketchDrawingState_Boolean.OnSelectedSourceShapesChanged -= OnSelectedSourceShapesChangedListener;
            SketchDrawingState.OnStateReset -= HandleStateReset;
            SketchDrawingState_Boolean.OnSelectedCutShapesChanged += OnSelectedCutShapesChangedListener;
            SketchDrawingState_Boolean.OnSelectedSourceShapesChanged += OnSelectedSourceShapesChangedListener;
            SketchDrawingState.OnStateReset += HandleStateReset;

            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
                LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
            }

            RefreshDropdownOptions();
            // Replays the state's current phase and then its cut set so the panel matches a
            // selection already in progress. The order matters because the phase call disables
            // Confirm and the cut call may enable it again.
            this.OnBooleanStateChanged(SketchDrawingState_Boolean.BooleanSelectionState);
            this.OnSelectedCutShapesChangedListener(ActiveSketchBooleanState.SelectedCutShapes);
            // If the value is already 0, the setter raises no change event, so the explicit call
            // makes sure the state receives the cut operation.
            _booleanTypeDropDown.value = 0;
            this.OnBooleanOperationTypeChangedListener(0);

        }

        private void OnDisable()
        {
            SketchDrawingState_Boolean.OnSketchDrawingBooleanStateChanged -= OnBooleanStateChanged;
            SketchDrawingState_Boolean.OnSelectedCutShapesChanged -= OnSelectedCutShapesChangedListener;
            SketchDrawingState_Boolean.OnSelectedSourceShapesChanged -= OnSelectedSourceShapesChangedListener;
            SketchDrawingState.OnStateReset -= HandleStateReset;
            if (LanguageManager.HasInstance)
                LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
        }

        private void OnLanguageChanged(LanguageManager languageManager) => RefreshDropdownOptions();

        /// <summary>
        /// Rebuilds both options in the current language and restores the previous index without
        /// raising onValueChanged, so a language switch keeps the chosen operation and does not
        /// resend it. Option order must match the indices in OnBooleanOperationTypeChangedListener:
        /// 0 is cut and 1 is intersection.
        /// </summary>
        private void RefreshDropdownOptions()
        {
            if (this._booleanTypeDropDown == null) return;

            string cutLabel = LanguageManager.Instance.GetTextValue("LabelCut", true);
            string intersectionLabel = LanguageManager.Instance.GetTextValue("LabelIntersection", true);

            int previousValue = this._booleanTypeDropDown.value;
            this._booleanTypeDropDown.ClearOptions();
            this._booleanTypeDropDown.AddOptions(new List<TMP_Dropdown.OptionData>
            {
                new(cutLabel),
                new(intersectionLabel)
            });
            this._booleanTypeDropDown.SetValueWithoutNotify(previousValue);
            this._booleanTypeDropDown.RefreshShownValue();
        }

        /// <summary>
        /// Restores the operation type to Cut (the default) when the drawing state is reset.
        /// </summary>
        private void HandleStateReset()
        {
            if (this._booleanTypeDropDown != null)
            {
                // The silent set avoids firing the listener, so the operation reaches the state
                // once, through the direct call below.
                this._booleanTypeDropDown.SetValueWithoutNotify(0);
                this.OnBooleanOperationTypeChangedListener(0);
            }
        }

        /// <summary>
        /// Called from Start, which Unity runs after the first OnEnable. The cut-selection layout
        /// forced here therefore overrides the phase replayed in OnEnable on the first activation.
        /// </summary>
        private void InitComponents()
        {
            _confirmBtn.onClick.AddListener(OnConfirmBtnClicked);
            _cancelBtn.onClick.AddListener(OnCancelBtnClicked);
            _booleanTypeDropDown.onValueChanged.AddListener(OnBooleanOperationTypeChangedListener);
            this.OnHandleBooleanStateChange(SketchDrawingBooleanStateType.SelectingCutShapes);
        }

        private void OnConfirmBtnClicked()
        {
            ActiveSketchBooleanState!.OnPlayerConfirmSelection();
        }

        private void OnCancelBtnClicked()
        {
            ActiveSketchBooleanState?.OnPlayerCancel();
        }

        private void OnHandleBooleanStateChange(SketchDrawingBooleanStateType toState)
        {
            this._step1_instruction.SetActive(false);
            this._step2_instruction.SetActive(false);
            this._step3_instruction.SetActive(false);
            switch (toState)
            {
                case SketchDrawingBooleanStateType.SelectingCutShapes:
                    this._step1_instruction.SetActive(true);
                    break;
                case SketchDrawingBooleanStateType.SelectingSourceShapes:
                    this._step2_instruction.SetActive(true);
                    break;
                case SketchDrawingBooleanStateType.Processing:
                    this._step3_instruction.SetActive(true);
                    break;
            }
        }

        private void OnBooleanStateChanged(SketchDrawingBooleanStateType toState)
        {
            // Any phase change disables Confirm until a selection event enables it again.
            this._confirmBtn.interactable = false;
            this.OnHandleBooleanStateChange(toState);
        }

        private void OnSelectedCutShapesChangedListener(HashSet<SolidShape> cutShapes)
        {
            // Both listeners set Confirm from whichever set changed last, so an empty source set
            // disables it even while cut shapes are selected.
            if (cutShapes != null && cutShapes.Count > 0)
                this._confirmBtn.interactable = true;
            else
                this._confirmBtn.interactable = false;
        }
        
        private void OnSelectedSourceShapesChangedListener(HashSet<SolidShape> sourceShapes)
        {
            if (sourceShapes != null && sourceShapes.Count > 0)
                this._confirmBtn.interactable = true;
            else
                this._confirmBtn.interactable = false;
        }

        
        /// <param name="operationType">
        ///     See <see cref="TMP_Dropdown.onValueChanged"/>:
        ///     "The integer is the value of the currently selected options."
        /// </param>
        private void OnBooleanOperationTypeChangedListener(int operationType)
        {
            // Indices other than 0 and 1 leave the operation unchanged, and nothing is written
            // when the boolean state cannot be found.
            switch (operationType)
            {
                case 0:
                    if (ActiveSketchBooleanState != null)
                        ActiveSketchBooleanState.OperationType = MCut_Dotnet.McutOperationType.ANotB;
                    break;
                case 1:
                    if (ActiveSketchBooleanState != null)
                        ActiveSketchBooleanState.OperationType = MCut_Dotnet.McutOperationType.Intersection;
                    break;
                default:
                    break;
            }
        }
    }
}
