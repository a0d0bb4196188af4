namespace CyneRa.PlanetCollabScene.UI.ContextWheel
{
    /// <summary>
    /// Kind of a planet context wheel button.
    /// </summary>
    public enum PlanetContextWheelButtonType
    {
        None
    }
}
