/*
 * Shows the base wheel, then puts the wheel data's name in the center label when a label exists.
 */
using Custom.ContextWheel;
using TMPro;

namespace Sketch.UI.ContextWheel {
    public class SketchSplineContextWheel : SketchContextWheelBase {
        protected override void OnDisplay() {
            base.OnDisplay();
            if (centerTextLabel) {
                centerTextLabel.text = LocalContextWheelData.contextWheelName;
            }
        }
    }
}
