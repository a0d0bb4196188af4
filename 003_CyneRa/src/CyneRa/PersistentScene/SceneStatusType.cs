/*
 * Scene lifecycle states: NotInitialized is zero, then loading, loaded and unloading.
 */
namespace CyneRa.PersistentScene
{
    public enum SceneStatusType
    {
        NotInitialized,
        Loading,
        Loaded,
        Unloading,
    }
}
