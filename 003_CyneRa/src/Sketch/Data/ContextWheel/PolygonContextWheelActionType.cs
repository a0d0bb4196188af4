/*
 * Three polygon wheel actions; ShowInfo comes first and is the default.
 */
namespace Sketch.Data.ContextWheel
{
    public enum PolygonContextWheelActionType
    {
        ShowInfo,
        EditSketch,
        Delete
    }
}
