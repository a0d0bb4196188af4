namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// The kinds of in-scene UI the handler spawns over scene objects.
    /// </summary>
    public enum PlanetCollabInSceneUIType
    {
        PlayerNamePlate,
        RandomNamePlate,
        PlayerDialogBubble
    }
}
