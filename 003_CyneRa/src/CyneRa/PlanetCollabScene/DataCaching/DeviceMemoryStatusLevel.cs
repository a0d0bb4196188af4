namespace CyneRa.PlanetCollabScene.DataCaching
{
    /// <summary>
    /// Memory tiers on the scale of the device memory score (DeviceMemorySizeType's values):
    /// the environment builds its light variant for a score at or below GOOD (4 GB or less).
    /// </summary>
    public enum DeviceMemoryStatusLevel
    {
        POOR = 0,
        LOW = 1,
        GOOD = 2,
        GREAT = 3,
        EXCELLENT = 4
    }
}
