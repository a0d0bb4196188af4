/*
 * Boots the persistent scene in a fresh engine and checks the splash, the login load and the
 * loading bar through both scene state and events on the static ME_EventService. Listen records
 * each event as its name plus its string payload, with the float progress appended for progress
 * events, and keeps the listener. Dispose removes every kept listener, so that later tests on the
 * shared service do not keep recording into this list. Boot registers the scenes, starts
 * listening, loads the persistent scene and waits for the splash scene to be loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using CyneRa.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Foundation
{
    public class BootTests : System.IDisposable
    {
        readonly List<string> _events = new List<string>();

        void Listen(string name)
        {
            // Events without a payload give a null string part, which concatenation turns into a
            // trailing space, as in "ME_SplashScenePlayComplete ".
            UnityEngine.Events.UnityAction<CustomEventData> listener = d => _events.Add(name + " " + d?.CustomStringData + (name == "ME_SceneLoadingProgressChange" ? " " + d.CustomFloatData : ""));
            ME_EventService.AddListener(name, listener);
            _listeners.Add((name, listener));
        }

        /// <summary>
        /// xUnit calls Dispose after each test on an IDisposable test class, which is when this
        /// list is walked.
        /// </summary>
        readonly List<(string, UnityEngine.Events.UnityAction<CustomEventData>)> _listeners = new List<(string, UnityEngine.Events.UnityAction<CustomEventData>)>();

        public void Dispose() { foreach (var (name, listener) in _listeners) ME_EventService.RemoveListener(name, listener); }

        static bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

        void Boot()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            foreach (var name in new[] { "ME_ShowLoadProgressScreen", "ME_SceneLoadingProgressChange", "ME_SceneLoadComplete", "ME_SplashScenePlayComplete", "ME_UnloadSceneComplete" }) Listen(name);
            SceneManager.LoadScene(Player.Scenes.Persistent);
            // RunUntil returns false when the condition is not met within its limit, which fails
            // the assert.
            Assert.True(EngineLoop.RunUntil(() => Loaded(Player.SplashOnlyScene.Name), 30));
        }

        [Fact]
        public void ThePersistentSceneShowsTheSplashThenOpensTheLoginSceneWithItsProgress()
        {
            Boot();
            var groups = Object.FindObjectsOfType<CanvasGroup>();
            EngineLoop.RunFor(0.25f);
            // At 0.25 s the background is partway through its fade while the logo is still fully
            // transparent.
            Assert.InRange(groups.Single(g => g.name == "GroupBackground").alpha, 0.1f, 0.9f);
            Assert.Equal(0f, groups.Single(g => g.name == "GroupLogo").alpha);
            EngineLoop.RunFor(1.2f);
            Assert.Equal(1f, groups.Single(g => g.name == "GroupBackground").alpha);
            // At 1.45 s the background is fully shown, but the splash has not finished yet.
            Assert.DoesNotContain("ME_SplashScenePlayComplete ", _events);

            Assert.True(EngineLoop.RunUntil(() => Loaded(Player.LoginScene.Name), 600));
            // By the time the login scene is loaded, the splash scene is already unloaded.
            Assert.False(Loaded(Player.SplashOnlyScene.Name));
            EngineLoop.RunFor(1.5f);
            Assert.Equal(SceneManager.GetSceneByName(Player.LoginScene.Name), SceneManager.GetActiveScene());
            // Events containing "Maker3DStart" are filtered out; the rest must arrive in exactly
            // this order, with each scene's progress reaching 0.9 before its load completes.
            Assert.Equal(new[]
            {
                "ME_SceneLoadingProgressChange Maker3D_SplashOnlyScene 0",
                "ME_SceneLoadingProgressChange Maker3D_SplashOnlyScene 0.9",
                "ME_SceneLoadComplete Maker3D_SplashOnlyScene",
                "ME_SplashScenePlayComplete ",
                "ME_UnloadSceneComplete Maker3D_SplashOnlyScene",
                "ME_ShowLoadProgressScreen M3DSplashAnim",
                "ME_SceneLoadingProgressChange M3DSplashAnim 0",
                "ME_SceneLoadingProgressChange M3DSplashAnim 0.9",
                "ME_SceneLoadingProgressChange M3DSplashAnim 0.9",
                "ME_SceneLoadingProgressChange M3DSplashAnim 1",
                "ME_SceneLoadComplete M3DSplashAnim",
            }, _events.Where(e => !e.Contains("Maker3DStart")));
        }

        [Fact]
        public void AKeySkipsTheSplash()
        {
            Boot();
            EngineLoop.Frames(2);
            // The key is pressed two frames after boot; within three more frames the splash
            // reports completion and its scene then unloads.
            Input.PressKey(KeyCode.Space);
            EngineLoop.Frames(3);
            Assert.Contains("ME_SplashScenePlayComplete ", _events);
            Assert.True(EngineLoop.RunUntil(() => !Loaded(Player.SplashOnlyScene.Name), 10));
        }

        [Fact]
        public void TheLoadingBarFollowsTheProgressAndHidesAfterTheLoad()
        {
            Boot();
            // Passing true includes inactive objects, which is needed because the loading canvas
            // starts hidden.
            var canvas = Object.FindObjectsOfType<CyneRa.PersistentScene.PersistentLoadingCanvasController>(true).Single().gameObject;
            var fill = Object.FindObjectsOfType<UnityEngine.UI.Image>(true).Single(i => i.name == "ProgressFill");
            Assert.False(canvas.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => canvas.activeSelf, 600));
            Assert.True(EngineLoop.RunUntil(() => fill.fillAmount >= 0.9f, 120));
            Assert.True(EngineLoop.RunUntil(() => _events.Contains("ME_SceneLoadComplete M3DSplashAnim"), 180));
            Assert.True(canvas.activeSelf);
            // The canvas is still shown when the load completes and is hidden within the following
            // 1.1 s.
            EngineLoop.RunFor(1.1f);
            Assert.False(canvas.activeSelf);
        }
    }
}
