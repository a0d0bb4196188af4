/*
 * Shows which step of the two-step Group tool is active by swapping the instruction text's
 * localisation key and showing the confirm/cancel buttons only in the member-selection step. Step
 * changes arrive through the static OnGroupStateChanged event. OnEnable reads the static
 * GroupSelectionState so a panel enabled mid-operation catches up. Both buttons act only when the
 * group state is the current drawing state and do nothing otherwise.
 */
using Sketch.Core;
using Sketch.Core.FSM;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Two-step Group-tool panel: shows the instruction for the current step
    /// and the confirm/cancel buttons during the second step.
    /// </summary>
    public class StereoView_GroupToolPanelUI : ScalablePanelUIBase
    {
        private const string LabelStep1Key = "LabelGroupInstructionStep1";
        private const string LabelStep2Key = "LabelGroupInstructionStep2";

        #region Reference

        [Header("Instruction")]
        [SerializeField] private CyneRa.Common.LocalizedTextExtension _instructionLabel;

        [Header("Controls")]
        [SerializeField] private GameObject _buttonsContainer;
        [SerializeField] private Button _confirmBtn;
        [SerializeField] private Button _cancelBtn;

        #endregion

        private void OnEnable()
        {
            SketchDrawingState_Group.OnGroupStateChanged -= OnGroupStateChanged;
            SketchDrawingState_Group.OnGroupStateChanged += OnGroupStateChanged;

            // Catches up with any step change that happened while the panel was disabled.
            ApplyStepVisibility(SketchDrawingState_Group.GroupSelectionState);
        }

        private void OnDisable()
        {
            SketchDrawingState_Group.OnGroupStateChanged -= OnGroupStateChanged;
        }

        protected override void InitUI()
        {
            if (_confirmBtn != null)
            {
                _confirmBtn.onClick.AddListener(OnConfirmBtnClicked);
            }

            if (_cancelBtn != null)
            {
                _cancelBtn.onClick.AddListener(OnCancelBtnClicked);
            }

            // Starts at step one. OnEnable then applies the live step.
            ApplyStepVisibility(SketchDrawingGroupStateType.SelectingAnchorShape);
        }

        private void OnConfirmBtnClicked()
        {
            (DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_Group)?.OnPlayerConfirm();
        }

        private void OnCancelBtnClicked()
        {
            (DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_Group)?.ResetGroupSelection();
        }

        private void OnGroupStateChanged(SketchDrawingGroupStateType toState)
        {
            ApplyStepVisibility(toState);
        }

        private void ApplyStepVisibility(SketchDrawingGroupStateType state)
        {
            // Only SelectingGroupMembers counts as step two; every other state value shows step
            // one with the buttons hidden.
            var isStep2 = state == SketchDrawingGroupStateType.SelectingGroupMembers;

            if (_buttonsContainer != null)
            {
                _buttonsContainer.SetActive(isStep2);
            }

            ApplyInstructionKey(isStep2 ? LabelStep2Key : LabelStep1Key);
        }

        private void ApplyInstructionKey(string key)
        {
            if (_instructionLabel == null)
            {
                return;
            }

            _instructionLabel.LocalisedKey = key;
        }

    }
}
