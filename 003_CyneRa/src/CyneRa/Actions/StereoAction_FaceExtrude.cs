/*
 * Declares an action that only hands its state record, canvas and transition flag to the
 * StereoAction constructor and overrides nothing.
 */
using Cysharp.Threading.Tasks;
using Sketch.Components;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_FaceExtrude : StereoAction
    {
        public StereoAction_FaceExtrude(Legacy.DesignEditorState stateInfo, Sketch.Components.SketchShapeCanvas targetShapeCanvas, bool withTransition) : base(stateInfo, targetShapeCanvas, withTransition)
        {
            
        }

        
    }
}
