/*
 * Sketch-editing state that, on entry, shows the sketch view and switches to the sketch camera;
 * its Update and Exit only defer to the base stage handling.
 */
using Sketch.UI;

namespace Sketch.Core.FSM
{
    public class EditSelectedSketch : SketchDrawingState
    {
        public EditSelectedSketch(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.EditSelectedSketch;
        }

        public override void Enter()
        {
            // Raises the state-changed notification before the view and camera change.
            base.Enter();
            AdvanceModuleUIManager.ShowView("SketchView");
            SketchCameraManager.Instance.SwitchTo(SketchModuleCamType.SketchCamera);

            //Make sure we can always do update for this state
            StateStage = Event.Update;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Exit()
        {
            base.Exit();
        }
    }
}
