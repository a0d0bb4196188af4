namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// Reactions to a planet design; the value is the reaction slot the server counts (0 to 5).
    /// </summary>
    public enum PlanetReactionInfo
    {
        heart = 0,
        smile = 1,
        sparkle = 2,
        tick = 3,
        fire = 4,
        thinking = 5
    }
}
