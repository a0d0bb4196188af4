/*
 * Two snap point modes; FaceCenter comes first and is the default.
 */
namespace Sketch.Core.FSM
{
    public enum SnapPointMode
    {
        FaceCenter,
        Choose
    }
}
