/*
 * Context-wheel action for a sketch point, whose effect is set by the serialized actionType. On
 * click it reads the point the wheel was opened for from the wheel's CustomData, may switch the
 * sketch state and select that point, and then runs the base click handling.
 */
using System.Collections.Generic;
using Custom.ContextWheel;
using Sketch.Components;
using Sketch.Core;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "CPointConstraintAction",
        menuName = "CustomContextWheel/Actions/CPointConstraintAction", order = 1)]
    public class SketchCPointConstraintAction : SketchContextWheelBaseAction
    {
        /// <summary>
        /// Set per asset in the inspector; only AddConstraint does anything beyond the base click
        /// handling.
        /// </summary>
        public ContextWheelConstraintActionType actionType;

        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            var curCPointInteractable = parentContextWheel.CustomData as CPoint;

            switch (actionType)
            {
                case ContextWheelConstraintActionType.AddConstraint:
                    // The state is switched before the selection is set, so the constraint state
                    // is already active when the point's interactable is passed to the selection.
                    DrawingManager.SketchStateHandler.ChangeState(SketchStateType.AddNodeConstraint);
                    var interactables = new List<SketchInteractableElement> { curCPointInteractable.LocalInteractable };
                    SketchInteractableElement.SetSelectedObjects(interactables, false);
                    break;
                case ContextWheelConstraintActionType.None:
                    break;
                case ContextWheelConstraintActionType.RemoveConstraint:
                    break;
                case ContextWheelConstraintActionType.EditConstraint:
                    break;
            }

            base.OnActionClick(parentContextWheel, parentBtn);
        }
    }
}
