/*
 * Four solid wheel actions; ShowInfo comes first and is the default.
 */
namespace Sketch.Data.ContextWheel
{
    public enum SolidContextWheelActionType
    {
        ShowInfo,
        Clone,
        SketchSurface,
        RemoveSolid
    }
}
