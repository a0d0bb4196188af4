namespace CyneRa.Common
{
    public enum LODRuntimeDisplayState
    {
        None,
        ForceToDisplay,
        ForceToBeCulled,
        // The names the planet's design selection uses for the same two states.
        Visible = ForceToDisplay,
        Invisible = ForceToBeCulled,
    }
}
