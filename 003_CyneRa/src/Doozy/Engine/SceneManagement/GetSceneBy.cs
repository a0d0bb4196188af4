/*
 * Chooses whether a scene is looked up by name or build index.
 */
namespace Doozy.Engine.SceneManagement
{
    public enum GetSceneBy { Name, BuildIndex }
}
