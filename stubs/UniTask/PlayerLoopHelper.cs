// Part of the stand-in for Cysharp UniTask (UniTask): runs UniTask's waits on the engine stand-in's frames (EngineLoop hooks) and marshals work back to the main thread.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class PlayerLoopHelper
    {
        static readonly object gate = new object();
        static readonly List<Func<bool>> update = new List<Func<bool>>();
        static readonly List<Func<bool>> lateUpdate = new List<Func<bool>>();
        static readonly List<Func<bool>> fixedUpdate = new List<Func<bool>>();
        static readonly Queue<Action> mainThreadQueue = new Queue<Action>();
        static int mainThreadId = -1;

        static PlayerLoopHelper()
        {
            EngineLoop.OnUpdate += () => Run(update, true);
            EngineLoop.OnLateUpdate += () => Run(lateUpdate, false);
            EngineLoop.OnFixedUpdate += () => Run(fixedUpdate, false);
            // A new start of the player has no waits left from before.
            EngineLoop.OnReset += () => { lock (gate) { update.Clear(); lateUpdate.Clear(); fixedUpdate.Clear(); mainThreadQueue.Clear(); } };
        }

        /// <summary>The thread that runs the frames (the first one to touch UniTask, until a frame runs).</summary>
        public static int MainThreadId { get { if (mainThreadId < 0) mainThreadId = Thread.CurrentThread.ManagedThreadId; return mainThreadId; } }
        public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == MainThreadId; } }

        static void Run(List<Func<bool>> list, bool drainQueue)
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            if (drainQueue)
            {
                while (true)
                {
                    Action a;
                    lock (gate) { if (mainThreadQueue.Count == 0) break; a = mainThreadQueue.Dequeue(); }
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            Func<bool>[] items;
            lock (gate) items = list.ToArray();
            foreach (var item in items)
            {
                bool keep;
                try { keep = item(); } catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) lock (gate) list.Remove(item);
            }
        }

        /// <summary>Adds a per-frame step; it runs each frame in the timing's phase until it returns false.</summary>
        public static void AddAction(PlayerLoopTiming timing, Func<bool> moveNext)
        {
            var list = timing <= PlayerLoopTiming.LastFixedUpdate ? fixedUpdate : timing >= PlayerLoopTiming.PreLateUpdate && timing <= PlayerLoopTiming.LastPostLateUpdate ? lateUpdate : update;
            lock (gate) list.Add(moveNext);
        }

        /// <summary>Runs the action on the main thread at the start of the next frame's update.</summary>
        public static void AddContinuation(Action continuation)
        {
            lock (gate) mainThreadQueue.Enqueue(continuation);
        }
    }
}
