/*
 * Builds the splash UI: a canvas holding a background image and a logo image, each under its own
 * CanvasGroup, plus a controller component looked up by type name that is handed both groups to
 * fade.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>The splash: a background and a logo group that fade in, then the scene reports completion.</summary>
    public static class SplashOnlyScene
    {
        public const string Name = "Maker3D_SplashOnlyScene";

        public static void Build(Scene scene)
        {
            var canvas = MakeUI("SplashCanvas");
            canvas.AddComponent<Canvas>();
            // A CanvasGroup's alpha applies to all its children, so each image gets its own group
            // and can fade separately.
            var background = MakeUI("GroupBackground", canvas.transform).AddComponent<CanvasGroup>();
            MakeUI("Background", background.transform).AddComponent<UnityEngine.UI.Image>();
            var logo = MakeUI("GroupLogo", canvas.transform).AddComponent<CanvasGroup>();
            MakeUI("Logo", logo.transform).AddComponent<UnityEngine.UI.Image>();
            var controller = Add(canvas, "CyneRa.SplashOnlyScene.SplashOnlySceneController");
            Set(controller, "_groupBackground", background);
            Set(controller, "_groupLogo", logo);
        }
    }
}
