/*
 * Node move outcomes; Success comes first and is the default value.
 */
namespace Sketch.Core
{
    public enum SketchNodeMoveStatusType
    {
        Success,
        Fail,
        FoundLoop
    }
}
