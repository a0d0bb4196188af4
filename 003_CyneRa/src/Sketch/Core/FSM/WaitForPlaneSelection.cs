/*
 * State that shows an empty view and opens the sketch surface selection popup before the base
 * Enter announces the state change.
 */
using Custom.Tool;
using Sketch.UI;

namespace Sketch.Core.FSM
{
    public class WaitForPlaneSelection : SketchDrawingState
    {
        public WaitForPlaneSelection(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.WaitForPlaneSelection;
        }
        
        public override void Enter()
        {
            AdvanceModuleUIManager.ShowView("EmptyView");
            PopupGenerator.ShowViewPopup("SketchSurfaceSelectionPopup", string.Empty);
            base.Enter();
        }
    }
}
