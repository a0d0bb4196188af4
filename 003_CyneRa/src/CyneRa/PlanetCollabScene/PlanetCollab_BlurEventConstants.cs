/*
 * Names the single event key for blur setting changes; its value matches its name.
 */
namespace CyneRa.PlanetCollabScene
{
    public static class PlanetCollab_BlurEventConstants
    {
        public const string PlanetCollab_BlurSettingChange = "PlanetCollab_BlurSettingChange";
    }
}
