namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// Busy indicators shown over a player; the value is the emote index sent over the network
    /// (the play state sends 1).
    /// </summary>
    public enum PlanetCollabBusyIndicatorUIType
    {
        None = 0,
        PlayerBusyIndicatorDotBubble = 1
    }
}
