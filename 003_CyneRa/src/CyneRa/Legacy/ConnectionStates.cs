namespace CyneRa.Legacy
{
    /// <summary>
    /// The connection indicator's states, kept as ints by UserSettings.SetConnectionState: SocialManager sets 1 when a
    /// connection is available to sync and 2 once connected; offline is 0.
    /// </summary>
    public enum ConnectionStates
    {
        UNKNOWN = -1,
        OFFLINE = 0,
        ONLINE_UNSYNCD = 1,
        ONLINE_SYNCD = 2
    }
}
