using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The start: registers the scenes, loads the persistent scene and runs frames at 60 per second, reading
    /// input lines on stdin (key, click, type, mouse, down, up, scroll, hold, file, wait, show, quit: see the README).
    /// With --frames N it runs N frames as fast as it can and then ends; --scene NAME starts from that scene.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int maxFrames = -1;
            string firstScene = Scenes.Persistent;
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--frames") maxFrames = int.Parse(args[i + 1]);
                else if (args[i] == "--scene") firstScene = args[i + 1];
                else if (args[i] == "--generator") LoginScene.Generator = args[i + 1];
            // A generator build's scene holds one of the product types; the Player refuses any other name.
            if (LoginScene.Generator != null && !Enum.GetNames(typeof(CyneRa.Legacy.EnuProductType)).Contains(LoginScene.Generator, StringComparer.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("[Player] --generator " + LoginScene.Generator + ": no such product type (" + string.Join(", ", Enum.GetNames(typeof(CyneRa.Legacy.EnuProductType))) + ")");
                return 2;
            }

            // As Unity's player: an exception that escapes a worker thread (an async void request's) is logged and the player goes on.
            System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(exception => { UnityEngine.Debug.LogException(exception); return true; });

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Scenes.Register();
            Trace();
            // The servers the app reaches, started beside it on this machine (stand-ins); --offline starts none.
            // A development build (Unity's build option): the code's development-only parts (the editor's STL import) are on.
            UnityEngine.Debug.isDebugBuild = args.Contains("--development");
            // An AR device (AR Foundation's stand-in): AR is available and its session finds the floor.
            if (args.Contains("--ar-device")) UnityEngine.XR.ARFoundation.ARSession.SetAvailability(UnityEngine.XR.ARFoundation.ARSessionState.Ready);
            // A second user's Player (CYNERA_SERVER_ADDRESS names the first one's app server) starts none: its FishNet clients
            // reach the first one's lobby (on its port) and rooms; the Player's own servers serve other processes too.
            bool joined = !args.Contains("--offline") && Environment.GetEnvironmentVariable("CYNERA_SERVER_ADDRESS") != null;
            using var server = args.Contains("--offline") || joined ? null : AppServer.Server.Start();
            if (server != null) Console.WriteLine("[Player] app server stand-in at " + (CyneRa.Legacy.LocalServer.Address = server.Address));
            // Its planets name the lobby this Player starts (CYNERA_LOBBY_PORT).
            if (server != null) server.Store.planets.ForEach(p => p.lobbyPort = FishNetScenes.LobbyPort);
            FishNet.Transporting.LoopbackNetwork.JoinOtherProcesses = joined;
            if (joined) Console.WriteLine("[Player] joined to the servers of another Player: app server at " + CyneRa.Legacy.LocalServer.Address + ", FishNet lobby on port " + FishNetScenes.LobbyPort);
            FishNet.Transporting.LoopbackNetwork.ServeOtherProcesses = server != null;
            if (server != null) FishNetScenes.StartLobby();
            SceneManager.LoadScene(firstScene);

            var clock = Stopwatch.StartNew();
            float waitUntil = 0f;
            bool fast = maxFrames >= 0;
            while (!Application.QuitRequested && (maxFrames < 0 || Time.frameCount < maxFrames))
            {
                // Waits count the player's own time, which runs on while the app stops its game time (timeScale 0, a pause).
                while (Time.unscaledTime >= waitUntil && lines.TryTake(out var line))
                {
                    var result = Commands.Run(line);
                    // As closing the window: the app's quit runs; one it holds (uploads) ends when the app quits itself.
                    if (result == Commands.Quit) { Application.Quit(); if (Application.QuitRequested) return 0; }
                    if (result > 0) waitUntil = Time.unscaledTime + result;
                }
                Commands.Tick();
                EngineLoop.Frame();
                if (!fast)
                {
                    int sleep = (int)(Time.frameCount * 1000f / 60f - clock.ElapsedMilliseconds);
                    if (sleep > 0) Thread.Sleep(sleep);
                }
            }
            return 0;
        }

        /// <summary>Prints the scene loads and the persistent scene's loading events, so a person can follow the start.</summary>
        static void Trace()
        {
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[Player] scene loaded: " + scene.name + " (" + mode + ")");
            SceneManager.sceneUnloaded += scene => Console.WriteLine("[Player] scene unloaded: " + scene.name);
            foreach (var name in new[] { "ME_TryOpenScene", "ME_ShowLoadProgressScreen", "ME_SceneLoadingProgressChange", "ME_SceneLoadComplete", "ME_SplashScenePlayComplete", "ME_TryUnloadScene", "ME_UnloadSceneComplete" })
                CyneRa.Utilities.ME_EventService.AddListener(name, (Custom.PriorityEventService.CustomEventData data) =>
                    Console.WriteLine("[Player] " + name + " " + (data == null ? "" : data.CustomStringData ?? (data.GenericData as CyneRa.Common.SceneChangeConfig)?.sceneName)
                        + (name == "ME_SceneLoadingProgressChange" ? " " + data.CustomFloatData.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : "")));
        }
    }
}
