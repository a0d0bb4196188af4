/*
 * State that shows the stereo view and camera, turns on the first default drawing surface, and
 * then, still inside Enter, asks the state handler to change to Move3DShape.
 */
using Sketch.UI;
using Sketch.UI.Core;

namespace Sketch.Core.FSM
{
    public class Idle : SketchDrawingState
    {
        public Idle(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.Idle;
        }

        public override void Enter()
        {
            base.Enter();

            AdvanceModuleUIManager.ShowView("StereoView");
            SketchCameraManager.Instance.SwitchTo(SketchModuleCamType.StereoCamera);
            DrawingManager.DefaultPlaneSurfaces[0].VisualDrawingSurface.SetActive(true);

            DrawingManager.SketchStateHandler.ChangeState(SketchStateType.Move3DShape);
        }
    }
}
