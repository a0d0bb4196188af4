namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities
{
    /// <summary>
    /// Fog quality tier; the value is the index of the fog preset the fog handler applies.
    /// </summary>
    public enum PlanetEnvironmentQualityTiers
    {
        performance = 0,
        high = 1
    }
}
