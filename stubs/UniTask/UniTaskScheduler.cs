// Stand-in support for Cysharp.Threading.Tasks (UniTask): completes frame and time waits from the engine's update loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskScheduler
    {
        static readonly List<Func<bool>> s_Waits = new List<Func<bool>>();
        static bool s_Hooked;
        static float s_LastTime;

        public static bool PropagateOperationCanceledException { get; set; }

        /// <summary>Polls done once per frame (after this frame) until it returns true.</summary>
        internal static void AddWait(Func<bool> done)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineLoop.OnUpdate += Tick;
            }
            s_Waits.Add(done);
        }

        static void Tick()
        {
            // A restarted engine (EngineLoop.Reset) drops the waits of the old run.
            if (Time.time < s_LastTime) s_Waits.Clear();
            s_LastTime = Time.time;
            foreach (var wait in s_Waits.ToArray())
            {
                bool finished;
                try { finished = wait(); }
                catch (Exception e) { Debug.LogException(e); finished = true; }
                if (finished) s_Waits.Remove(wait);
            }
        }
    }
}
