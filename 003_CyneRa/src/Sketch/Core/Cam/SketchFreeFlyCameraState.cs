/*
 * Camera state whose Execute only passes its data object on to the CustomFreeFlyState base.
 */
using Custom.Tool;
using Sketch.Core;
using UnityEngine;


namespace Sketch.Core.Cam
{
    public class SketchFreeFlyCameraState : CustomFreeFlyState
    {
        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);
        }
    }
}
