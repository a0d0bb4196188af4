/*
 * Drives the line tool panel, which replaces the base title, message and property displays with
 * one localised instruction label and a finish button. After the base subscriptions it also
 * listens for points being added and shapes finishing. An added point shows the line instruction
 * and the button, and a finished shape returns to the start instruction and hides the button.
 * Clicking the button invokes OnPropertyButtonClicked on the drawing state.
 */
using CyneRa.Common;
using Sketch.Core.FSM;
using UnityEngine;

namespace Sketch.UI
{
    public class SketchView_LineToolPanelUI : SketchView_2DPanelsUIBase
    {
        [Tooltip("Localised instruction label switched between the idle and drawing texts.")]
        [SerializeField] private LocalizedTextExtension _instructionText;

        /// <summary>
        /// Removing before adding keeps the click handler registered only once.
        /// </summary>
        private void Start()
        {
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnEndLineFinished);
                _button.onClick.AddListener(OnEndLineFinished);
            }
        }

        /// <summary>
        /// Each enable resets the panel to the start instruction with the button hidden, whatever
        /// state it was left in.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            SketchDrawingState_2DBaseState.OnPointAdded -= OnPointAdded;
            SketchDrawingState_2DBaseState.OnPointAdded += OnPointAdded;
            SketchDrawingState_2DBaseState.OnShapeFinished -= OnShapeFinished;
            SketchDrawingState_2DBaseState.OnShapeFinished += OnShapeFinished;
            ShowInstruction("LabelClickPointToStart");
            ShowButton(false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SketchDrawingState_2DBaseState.OnPointAdded -= OnPointAdded;
            SketchDrawingState_2DBaseState.OnShapeFinished -= OnShapeFinished;
        }

        public override void SetTitle(string message)
        {
            //line tool use its own instruction instead
        }

        public override void ShowMessage(bool isOn, string message)
        {
            //line tool use its own instruction instead
        }

        public override void ShowProperties(bool isOn)
        {
            //line tool doesnt have properties panel
        }

        /// <summary>
        /// Toggles the button's parent object, not the base class's button panel.
        /// </summary>
        public override void ShowButton(bool isOn)
        {
            if (_button == null) return;
            _button.transform.parent.gameObject.SetActive(isOn);
        }

        /// <summary>
        /// The count is not used, so every added point shows the same instruction.
        /// </summary>
        private void OnPointAdded(int count)
        {
            ShowInstruction("LabelClickPointToLine");
            ShowButton(true);
        }

        private void OnShapeFinished()
        {
            ShowInstruction("LabelClickPointToStart");
            ShowButton(false);
        }

        private void ShowInstruction(string localisationKey)
        {
            // Without an assigned label the instruction is skipped.
            if (_instructionText == null)
                return;

            _instructionText.LocalisedKey = localisationKey;
        }

        private void OnEndLineFinished()
        {
            SketchDrawingState_2DBaseState.OnPropertyButtonClicked?.Invoke();
        }
    }

}
