namespace CyneRa.UI
{
    /// <summary>
    /// The kind of video a play is reported for.
    /// </summary>
    public enum EnuVideoType
    {
        Url
    }
}
