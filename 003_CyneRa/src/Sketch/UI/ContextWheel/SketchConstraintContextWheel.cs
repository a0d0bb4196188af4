/*
 * Runs the shared wheel display, then writes the wheel data's name into the centre label when that
 * label is assigned.
 */
using UnityEngine;

namespace Sketch.UI.ContextWheel
{
    public class SketchConstraintContextWheel : SketchContextWheelBase
    {
        protected override void OnDisplay()
        {
            base.OnDisplay();
            if (centerTextLabel)
            {
                centerTextLabel.text = LocalContextWheelData.contextWheelName;
            }
        }
    }
}
