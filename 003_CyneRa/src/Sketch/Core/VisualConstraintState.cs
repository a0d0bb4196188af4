namespace Sketch.Core
{
    public enum VisualConstraintState
    {
        Uninitialized,
        Unconfirmed,
        Editing,
        Confirmed
    }
}
