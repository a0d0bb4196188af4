namespace CyneRa.Common
{
    public enum LODRuntimeDisplayState
    {
        None,
        ForceToDisplay,
        ForceToBeCulled,
    }
}
