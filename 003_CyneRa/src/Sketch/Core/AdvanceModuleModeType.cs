/*
 * The two kinds of advanced module mode: sketch and stereo.
 */
namespace Sketch.Core
{
    public enum AdvanceModuleModeType
    {
        Sketch,
        Stereo
    }
}
