/*
 * Phases of the bevel state: pick shape, pick edges, process.
 */
namespace Sketch.Core.FSM
{
    public enum BevelStatePhase
    {
        SelectingShape,
        SelectingEdges,
        Processing
    }
}
