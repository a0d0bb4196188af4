/*
 * State that only tags itself as DataInitState and otherwise keeps base behaviour.
 */
namespace Sketch.Core.FSM
{
    public class SketchDrawingState_DataInitialization : SketchDrawingState
    {
        public SketchDrawingState_DataInitialization(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.DataInitState;
        }
    }
}
