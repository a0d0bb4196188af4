/*
 * Drives the spline tool's panel from drawing-state events. On enable it subscribes to the
 * point-added and shape-finished events, shows the start instruction and hides the confirm button.
 * Each added point switches the label to the continue text and reveals the button, and a finished
 * shape restores the start label and hides it again. Clicking the confirm button only raises the
 * state's property-button event. The state decides what that click does.
 */
using Custom.Tool;
using CyneRa.Common;
using Sketch.Core;
using Sketch.Core.FSM;
using UnityEngine;

namespace Sketch.UI
{
    public class SketchView_SplinePanelUI : SketchView_2DPanelsUIBase
    {
        [Tooltip("Localised instruction label switched between the idle and drawing texts.")]
        [SerializeField]
        private LocalizedTextExtension _instructionText;

        /// <summary>
        /// With no button assigned this logs a warning and wires nothing. ShowButton then also
        /// returns early, so the panel still shows its instructions but has no confirm control.
        /// </summary>
        protected override void InitComponents()
        {
            if (_button == null)
            {
                Debug.LogWarning($"{nameof(SketchView_SplinePanelUI)} is missing its confirm button reference.", this);
                return;
            }

            // Removing before adding keeps exactly one listener even if this runs more than once.
            _button.onClick.RemoveListener(OnEndLineFinished);
            _button.onClick.AddListener(OnEndLineFinished);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Remove-then-add keeps a single subscription per handler across repeated
            // enable/disable cycles.
            SketchDrawingState_2DBaseState.OnPointAdded -= OnPointAdded;
            SketchDrawingState_2DBaseState.OnPointAdded += OnPointAdded;

            SketchDrawingState_2DBaseState.OnShapeFinished -= OnShapeFinished;
            SketchDrawingState_2DBaseState.OnShapeFinished += OnShapeFinished;

            ShowInstruction("LabelClickPointStartSpline");
            ShowButton(false);
        }

        protected override void OnDisable()
        {
            // The button listener and both state events are dropped, so a hidden panel neither
            // confirms nor reacts to drawing progress.
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnEndLineFinished);
            }

            base.OnDisable();

            SketchDrawingState_2DBaseState.OnPointAdded -= OnPointAdded;
            SketchDrawingState_2DBaseState.OnShapeFinished -= OnShapeFinished;
        }

        /// <summary>
        /// The point count is not used: every added point sets the same label and shows the button.
        /// </summary>
        private void OnPointAdded(int count)
        {
            ShowInstruction("LabelContinueClickPointSpline");
            ShowButton(true);
        }

        private void OnShapeFinished()
        {
            ShowButton(false);
            ShowInstruction("LabelClickPointStartSpline");
        }

        /// <summary>
        /// Swaps the bound localised text key directly so the label reflects the current
        /// spline-tool context without reloading the prefab.
        /// </summary>
        private void ShowInstruction(string localisationKey)
        {
            if (_instructionText == null)
            {
                return;
            }

            _instructionText.LocalisedKey = localisationKey;
        }

        private void OnEndLineFinished()
        {
            SketchDrawingState_2DBaseState.OnPropertyButtonClicked?.Invoke();
        }

        public override void ShowButton(bool isOn)
        {
            if (_button == null)
            {
                return;
            }

            // Toggles the button's parent object rather than the button, so the container around
            // it appears and disappears with it. This needs the button to have a parent transform.
            _button.transform.parent.gameObject.SetActive(isOn);
        }
    }
}
