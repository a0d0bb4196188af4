namespace CyneRa.PlanetCollabScene.PlanetCameraSystem
{
    /// <summary>
    /// The planet camera's base FSM as the settings view names it (imported statically, for its
    /// nested names); the camera FSM itself is CameraSystem.CameraFSM / PlanetCameraFSM.
    /// </summary>
    public abstract class PlanetCamera_BaseCameraFSM : CameraSystem.CameraFSM
    {
    }
}
