namespace CyneRa.UI
{
    /// <summary>
    /// A pause or resume request to the playing video, and the paused state it leads to.
    /// </summary>
    public enum GlobalVideoPlayStatusType
    {
        None,
        RequestToPause,
        Paused,
        RequestToUnpause
    }
}
