/*
 * Pairs a scene name with a status value.
 */
namespace CyneRa.PersistentScene
{
    public class SceneStatusInfo
    {
        // Variables:
        public string SceneName { get; set; }
        public SceneStatusType SceneStatusType { get; set; }
    }
}
