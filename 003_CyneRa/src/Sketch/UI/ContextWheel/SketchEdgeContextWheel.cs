/*
 * Runs the shared wheel display, then shows the wheel data's name in the centre label, but only
 * when that label is assigned.
 */
using Custom.ContextWheel;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Sketch.UI.ContextWheel
{
    public class SketchEdgeContextWheel : SketchContextWheelBase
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
