/*
 * States a visual constraint moves through, from unset to confirmed.
 */
namespace Sketch.Components
{
    public enum VisualConstraintState
    {
        Uninitialized,
        Unconfirmed,
        Editing,
        Confirmed
    }
}
