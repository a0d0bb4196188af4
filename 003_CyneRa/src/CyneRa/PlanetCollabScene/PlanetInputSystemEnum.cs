namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// Who owns input while a design is modified: the runtime editor's handles (camera input off)
    /// or the camera (AntiDesignCamera, zero: camera input on). Written to the planet blackboard
    /// as an int under "PlanetCollab_CurrentInputSystem".
    /// </summary>
    public enum PlanetInputSystemEnum
    {
        AntiDesignCamera = 0,
        RuntimeEditor = 1
    }
}
