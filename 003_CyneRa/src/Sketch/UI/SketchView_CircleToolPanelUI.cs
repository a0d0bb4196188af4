/*
 * Keeps the circle tool's three toggles working as a single choice between centre-drag, two-point
 * and three-point circles, and sends that choice through the drawing state's OnChangeDrawingMode.
 * The other toggles are switched off with SetIsOnWithoutNotify, so their handlers do not run in
 * turn. Each time the panel is enabled it starts from centre-drag.
 */
using Sketch.Core.FSM;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchView_CircleToolPanelUI : SketchView_2DPanelsUIBase
    {
        [SerializeField] private Toggle _centreDragButton;
        [SerializeField] private Toggle _twoPointButton;
        [SerializeField] private Toggle _threePointButton;

        /// <summary>
        /// Listeners are cleared before adding because this runs on every enable. Centre-drag is
        /// forced on silently and its handler is then called directly, so the mode event fires even
        /// if the toggle was already on.
        /// </summary>
        protected override void InitComponents()
        {
            _centreDragButton.onValueChanged.RemoveAllListeners();
            _twoPointButton.onValueChanged.RemoveAllListeners();
            _threePointButton.onValueChanged.RemoveAllListeners();
            _centreDragButton.onValueChanged.AddListener(OnCentreDragBtnClicked);
            _twoPointButton.onValueChanged.AddListener(OnTwoPointBtnClicked);
            _threePointButton.onValueChanged.AddListener(OnThreePointBtnClicked);

            ResetAllToggles(_centreDragButton, true);
            OnCentreDragBtnClicked(true);
        }

        /// <summary>
        /// The exception toggle is changed only when ForceExceptionOn is true. Every other toggle
        /// is turned off without firing its onValueChanged.
        /// </summary>
        private void ResetAllToggles(Toggle exception, bool ForceExceptionOn = false)
        {
            if (ForceExceptionOn)
            {
                exception.SetIsOnWithoutNotify(ForceExceptionOn);
            }

            if (exception != _centreDragButton)
            { _centreDragButton.SetIsOnWithoutNotify(false); }
            if (exception != _twoPointButton)
            { _twoPointButton.SetIsOnWithoutNotify(false); }
            if (exception != _threePointButton)
            { _threePointButton.SetIsOnWithoutNotify(false); }
        }

        /// <summary>
        /// For example, clicking two-point while centre-drag is on makes two-point's handler switch
        /// centre-drag off silently. Centre-drag's off branch therefore never runs, and the mode
        /// becomes TwoPointCircle.
        /// </summary>
        private void OnCentreDragBtnClicked(bool isOn)
        {
            if (isOn is false)
            {
                DisableDrawingIfNoToggleSelected();
                return;
            }

            ResetAllToggles(_centreDragButton);
            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.CenterDragCircle);
        }

        private void OnTwoPointBtnClicked(bool isOn)
        {
            if (isOn is false)
            {
                DisableDrawingIfNoToggleSelected();
                return;
            }

            ResetAllToggles(_twoPointButton);
            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.TwoPointCircle);
        }

        private void OnThreePointBtnClicked(bool isOn)
        {
            if (isOn is false)
            {
                DisableDrawingIfNoToggleSelected();
                return;
            }

            ResetAllToggles(_threePointButton);
            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.ThreePointCircle);
        }

        /// <summary>
        /// When a click turns off the only toggle that was on, all three are off and the mode is
        /// set to None.
        /// </summary>
        private void DisableDrawingIfNoToggleSelected()
        {
            if (_centreDragButton.isOn || _twoPointButton.isOn || _threePointButton.isOn)
                return;

            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.None);
        }
    }

}
