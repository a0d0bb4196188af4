namespace CyneRa.Legacy
{
    /// <summary>
    /// The user events counted on the server (SocialManager.AddToUserMetricTally's eventType).
    /// </summary>
    public enum EnuUserMetricTally
    {
        gallery_open
    }
}
