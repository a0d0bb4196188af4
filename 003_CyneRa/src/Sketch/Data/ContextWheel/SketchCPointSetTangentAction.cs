/*
 * A context-wheel action asset, made from the Create menu, that carries a spline TangentMode
 * chosen in the inspector; when clicked it only runs the base action's click handling.
 */
using UnityEngine;
using UnityEngine.Splines;
using Custom.ContextWheel;
using Sketch.Core;
using Sketch.UI;
using CyneRa.Legacy;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "CPointSetTangentAction", menuName = "CustomContextWheel/Actions/CPointSetTangentAction", order = 1)]
    public class SketchCPointSetTangentAction : SketchContextWheelBaseAction
    {
        public TangentMode tangentType;

        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            base.OnActionClick(parentContextWheel, parentBtn);
        }
    }
}
