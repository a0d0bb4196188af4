namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// The input system that owns input, as kept on the planet blackboard under
    /// "PlanetCollab_CurrentInputSystem" (read as an int: above zero, the camera's input is off).
    /// </summary>
    public enum InputSystemType
    {
        Desktop = 0
    }
}
