/*
 * Detected screen orientation; Unknown is the zero default value.
 */
namespace Doozy.Engine.Orientation
{
    public enum DetectedOrientation { Unknown, Portrait, Landscape }
}
