namespace Sketch.Core
{
    /// <summary>
    /// Where the sketch module was entered from.
    /// </summary>
    public enum SketchModularEntryType
    {
        None,
        FromModularPage,
        FromExistingDesign,
        FromChallengePath
    }
}
