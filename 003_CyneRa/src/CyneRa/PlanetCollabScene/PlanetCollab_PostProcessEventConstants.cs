/*
 * Names the one event key for post-processing profile changes; its value equals its name.
 */
namespace CyneRa.PlanetCollabScene
{
    public static class PlanetCollab_PostProcessEventConstants
    {
        public const string PlanetCollab_PostProcessing_ProfileChange = "PlanetCollab_PostProcessing_ProfileChange";
    }
}
