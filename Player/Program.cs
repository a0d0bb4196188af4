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
    /// input lines on stdin: key NAME, click PATH, type PATH TEXT, wait SECONDS, show, quit.
    /// With --frames N it runs N frames as fast as it can and then ends.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int maxFrames = -1;
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--frames") maxFrames = int.Parse(args[i + 1]);

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Scenes.Register();
            SceneManager.LoadScene(Scenes.Persistent);

            var clock = Stopwatch.StartNew();
            float waitUntil = 0f;
            bool fast = maxFrames >= 0;
            while (!Application.QuitRequested && (maxFrames < 0 || Time.frameCount < maxFrames))
            {
                while (Time.time >= waitUntil && lines.TryTake(out var line))
                {
                    var result = Commands.Run(line);
                    if (result == Commands.Quit) return 0;
                    if (result > 0) waitUntil = Time.time + result;
                }
                EngineLoop.Frame();
                if (!fast)
                {
                    int sleep = (int)(Time.frameCount * 1000f / 60f - clock.ElapsedMilliseconds);
                    if (sleep > 0) Thread.Sleep(sleep);
                }
            }
            return 0;
        }
    }
}
