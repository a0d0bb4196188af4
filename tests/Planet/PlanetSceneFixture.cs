using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Planet
{
    /// <summary>
    /// The planet scene as the Player builds it ("Maker3D_PlanetCollabScene", loaded additively as the module loader
    /// does), with a fresh data folder, the environment storage on this machine (a file:// folder the test fills),
    /// and a record of the events on the planet's notifier.
    /// </summary>
    sealed class PlanetSceneFixture
    {
        public Player.PlanetCollabScene.Parts Parts;
        public string Storage;
        public readonly List<(string Name, object Data)> Events = new List<(string, object)>();

        public EventNotifier External => Parts.External;
        public DataBlackboard Board => Parts.Board;

        /// <summary>Resets the engine, runs the setup (e.g. the FishNet module's lobby server coming up), then loads the scene.</summary>
        public static PlanetSceneFixture Load(Action setup = null)
        {
            EngineLoop.Reset();
            setup?.Invoke();
            var fixture = new PlanetSceneFixture();
            string root = Path.Combine(Path.GetTempPath(), "planet-tests-" + Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = Path.Combine(root, "data");
            Directory.CreateDirectory(Application.persistentDataPath);
            fixture.Storage = Path.Combine(root, "storage");
            Directory.CreateDirectory(Path.Combine(fixture.Storage, "Config"));
            Player.PlanetCollabScene.EnvironmentStorageUrl = new Uri(fixture.Storage + "/").AbsoluteUri;

            // The persistent scene's event system, which the planet's input manager swaps for its own.
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.PlanetCollabScene.Name, LoadSceneMode.Additive);
            EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Player.PlanetCollabScene.Name).isLoaded, 10);
            EngineLoop.Frames(2);
            fixture.Parts = Player.PlanetCollabScene.Last;
            fixture.External.OnEventNotified += (name, data) => fixture.Events.Add((name, data));
            return fixture;
        }

        public bool Saw(string eventName) => Events.Exists(e => e.Name == eventName);

        public void WriteEnvironmentConfig(string key, string json)
        {
            File.WriteAllText(Path.Combine(Storage, "Config", key + "_Config.json"), json);
        }

        public static T Get<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static T Set<T>(T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
