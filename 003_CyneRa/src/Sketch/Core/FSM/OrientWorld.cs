namespace Sketch.Core.FSM
{
    /// <summary>
    /// Transition state: puts the stereo camera back in front of the world (looking down the
    /// default plane's normal, as the view cube's home view) and hands over to NextState.
    /// </summary>
    public class OrientWorld : SketchDrawingState
    {
        public OrientWorld(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.OrientWorld;
        }

        public override void Enter()
        {
            base.Enter();
            SketchCameraManager.Instance.SwitchTo(SketchModuleCamType.StereoCamera);
            DrawingManager.SketchStateHandler.ChangeState(NextState);
        }
    }
}
