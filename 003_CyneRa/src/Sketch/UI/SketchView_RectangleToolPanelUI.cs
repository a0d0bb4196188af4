/*
 * Makes three rectangle-mode toggles behave as a single choice and broadcasts the chosen
 * sub-drawing mode through the drawing state's static callback. Turning one toggle on silently
 * turns the others off; turning the last one off switches the mode to None. Initialisation selects
 * the two-point mode and broadcasts it.
 */
using Sketch.Core.FSM;
using Sketch.Helper;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class SketchView_RectangleToolPanelUI : SketchView_2DPanelsUIBase
    {
        [SerializeField] private Toggle _centreDragButton;
        [SerializeField] private Toggle _twoPointButton;
        [SerializeField] private Toggle _threePointButton;
        
        protected override void InitComponents()
        {
            // RemoveAllListeners clears only listeners added at runtime, so rebinding does not
            // stack handlers.
            _centreDragButton.onValueChanged.RemoveAllListeners();
            _twoPointButton.onValueChanged.RemoveAllListeners();
            _threePointButton.onValueChanged.RemoveAllListeners();

            _centreDragButton.onValueChanged.AddListener(OnCentreDragBtnClicked);
            _twoPointButton.onValueChanged.AddListener(OnTwoPointBtnClicked);
            _threePointButton.onValueChanged.AddListener(OnThreePointBtnClicked);

            // Two-point is switched on silently and then its handler is called directly, because
            // the silent set does not raise the broadcast.
            ResetAllToggles(_twoPointButton, true);

            OnTwoPointBtnClicked(true);//By default two point is selected

        }

        /// <summary>
        /// Sets the other toggles off without notification, so their off handlers do not run and
        /// cannot push a mode of None while a new mode is being chosen.
        /// </summary>
        private void ResetAllToggles(Toggle exception, bool ForceExceptionOn = false)
        {
            if (ForceExceptionOn)
            {
                exception.SetIsOnWithoutNotify(true);
            }

            if (exception != _centreDragButton)
            {
                _centreDragButton.SetIsOnWithoutNotify(false);
            }

            if (exception != _twoPointButton)
            {
                _twoPointButton.SetIsOnWithoutNotify(false);
            }

            if (exception != _threePointButton)
            {
                _threePointButton.SetIsOnWithoutNotify(false);
            }
        }

        private void OnCentreDragBtnClicked(bool isOn)
        {
            // An off event only matters if it leaves no toggle on; otherwise another toggle's on
            // event supplies the mode.
            if (!isOn)
            {
                DisableDrawingIfNoToggleSelected();
                return;
            }

            ResetAllToggles(_centreDragButton);
            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.CenterDragRectangle);
        }

        private void OnTwoPointBtnClicked(bool isOn)
        {
            if (!isOn)
            {
                DisableDrawingIfNoToggleSelected();
                return;
            }
            
            ResetAllToggles(_twoPointButton);
            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.TwoPointRectangle);
        }

        private void OnThreePointBtnClicked(bool isOn)
        {
            if (!isOn)
            {
                DisableDrawingIfNoToggleSelected();
                return;
            }

            ResetAllToggles(_threePointButton);
            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.ThreePointRectangle);
        }

        /// <summary>
        /// Broadcasts None only when all three toggles are off, such as when the user switches off
        /// the active one.
        /// </summary>
        private void DisableDrawingIfNoToggleSelected()
        {
            if (_centreDragButton.isOn || _twoPointButton.isOn || _threePointButton.isOn)
            {
                return;
            }

            SketchDrawingState_2DBaseState.OnChangeDrawingMode?.Invoke(SketchDrawingState_2DBaseState.SubDrawingMode.None);
        }
    }
}
