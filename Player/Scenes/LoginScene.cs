using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>The login scene that the persistent scene's queue opens after the splash.</summary>
    public static class LoginScene
    {
        public const string Name = "M3DSplashAnim";

        public static void Build(Scene scene)
        {
            Make("LoginRoot");
        }
    }
}
