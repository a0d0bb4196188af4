// Stand-in for UnityEngine.UnitySynchronizationContext (Unity engine): an await begun on the main thread comes back to it; the posted continuations run each frame after Update.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    sealed class UnitySynchronizationContext : SynchronizationContext
    {
        static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> s_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        static readonly UnitySynchronizationContext s_Instance = new UnitySynchronizationContext();
        static int s_MainThread = -1;

        /// <summary>Makes the calling thread (the one that runs the frames) the main thread.</summary>
        internal static void Install()
        {
            if (Current == s_Instance) return;
            s_MainThread = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(s_Instance);
        }

        /// <summary>Runs the continuations posted before this call; those they post wait for the next frame.</summary>
        internal static void ExecuteTasks()
        {
            int count = s_Queue.Count;
            while (count-- > 0 && s_Queue.TryDequeue(out var work))
            {
                try { work.callback(work.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Clear()
        {
            while (s_Queue.TryDequeue(out _)) { }
        }

        public override void Post(SendOrPostCallback d, object state) { s_Queue.Enqueue((d, state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == s_MainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }
    }
}
