namespace Sketch.Core
{
    /// <summary>
    /// Which camera the sketch module shows; Uninitialize (the default) means none.
    /// </summary>
    public enum SketchModuleCamType
    {
        Uninitialize,
        Initialized,
        SketchCamera,
        StereoCamera
    }
}
