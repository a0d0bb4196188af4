/*
 * Seven sound cues: four UI sounds, two design spawn stages, and ping.
 */
namespace CyneRa.PlanetCollabScene.AudioSystem
{
    public enum AudioEvents
    {
        UIClick,
        UIConfirm,
        UIBack,
        UIShow,
        DesignSpawning,
        DesignSpawned,
        Ping
    }
}
