/*
 * Registers the build's scenes with the scene manager. Register first applies the project settings
 * and shipped resources, then pairs each scene's name with its Build method. The mesh importer and
 * the start scene's popups register through their own Register calls.
 */
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>The scenes of the build, each registered under its name with the code that builds it.</summary>
    public static class Scenes
    {
        public const string Persistent = "Maker3D_PersistentScene";

        public static void Register()
        {
            // Settings and resources are set up before any scene is registered.
            ProjectSettings.Apply();
            ShippedResources.Register();
            SceneManager.RegisterScene(Persistent, PersistentScene.Build);
            SceneManager.RegisterScene(SplashOnlyScene.Name, SplashOnlyScene.Build);
            SceneManager.RegisterScene(LoginScene.Name, LoginScene.Build);
            SceneManager.RegisterScene(StartScene.Name, StartScene.Build);
            SceneManager.RegisterScene(EditorScene.Name, EditorScene.Build);
            SceneManager.RegisterScene(AdvanceModuleScene.Name, AdvanceModuleScene.Build);
            // These two register themselves rather than by a name and a Build method here.
            MeshImporterScene.Register();
            StartScenePopups.Register();
            SceneManager.RegisterScene(PlanetCollabScene.Name, PlanetCollabScene.Build);
            SceneManager.RegisterScene(FishNetScenes.DemoName, FishNetScenes.BuildDemo);
        }
    }
}
