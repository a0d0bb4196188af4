namespace CyneRa.PrintCheck
{
    /// <summary>
    /// Whether the print platform cut into the design: not checked yet, no overlap, overlap
    /// removed, or the overlap test failed.
    /// </summary>
    public enum PlatformCutState
    {
        NotInitialized,
        NoOverlap,
        OverlapRemoved,
        RemoveOverlapError
    }
}
