// Stand-in for MEC.Timing (More Effective Coroutines, asset store): runs IEnumerator<float> coroutines in the engine
// stand-in's Update phase (EngineLoop.OnUpdate). A coroutine's first step runs at once; a yielded float is the game time
// (Time.time) to resume at (WaitForOneFrame = 0: the next frame); WaitUntilDone yields NaN and hands its condition over.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public static class Timing
    {
        sealed class Routine
        {
            public int Key;
            public IEnumerator<float> Enumerator;
            public string Tag;
            public bool Paused, Done;
            public float ResumeTime;
            public Func<bool> WaitCondition;
            public int LastStepFrame = -1;
        }

        static readonly List<Routine> s_Routines = new List<Routine>();
        static readonly Dictionary<int, Routine> s_ByKey = new Dictionary<int, Routine>();
        static int s_NextKey;
        static int s_LastFrame;
        static Func<bool> s_PendingWait;

        /// <summary>Yield this to continue on the next frame.</summary>
        public const float WaitForOneFrame = 0f;

        static Timing() { EngineLoop.OnUpdate += Update; }

        #region Running
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            return Start(coroutine, null, null);
        }

        /// <summary>Runs the coroutine unless the one behind handle is still running: Abort keeps the running one (its
        /// handle is returned), Overwrite kills it first, Wait starts the new one once it has finished.</summary>
        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, CoroutineHandle handle, SingletonBehavior behaviorOnCollision)
        {
            if (!IsRunning(handle)) return RunCoroutine(coroutine);
            switch (behaviorOnCollision)
            {
                case SingletonBehavior.Abort:
                    return handle;
                case SingletonBehavior.Overwrite:
                    KillCoroutines(handle);
                    return RunCoroutine(coroutine);
                default:
                    return Start(coroutine, null, () => !IsRunning(handle));
            }
        }

        /// <summary>As above, for the coroutines running under tag; the new coroutine gets the tag.</summary>
        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, string tag, SingletonBehavior behaviorOnCollision)
        {
            var running = Running(tag);
            if (running.Count == 0) return Start(coroutine, tag, null);
            switch (behaviorOnCollision)
            {
                case SingletonBehavior.Abort:
                    return new CoroutineHandle(running[0].Key);
                case SingletonBehavior.Overwrite:
                    KillCoroutines(tag);
                    return Start(coroutine, tag, null);
                default:
                    return Start(coroutine, tag, () => running.TrueForAll(r => r.Done));
            }
        }

        static CoroutineHandle Start(IEnumerator<float> coroutine, string tag, Func<bool> startCondition)
        {
            CheckReset();
            if (coroutine == null) return default;
            var r = new Routine { Key = ++s_NextKey, Enumerator = coroutine, Tag = tag };
            s_Routines.Add(r);
            s_ByKey[r.Key] = r;
            if (startCondition == null) Step(r);
            else r.WaitCondition = startCondition;
            return new CoroutineHandle(r.Key);
        }

        static List<Routine> Running(string tag)
        {
            return s_Routines.FindAll(r => !r.Done && tag != null && r.Tag == tag);
        }

        public static bool IsRunning(CoroutineHandle handle)
        {
            return handle.m_Key != 0 && s_ByKey.TryGetValue(handle.m_Key, out var r) && !r.Done;
        }
        #endregion

        #region Kill, pause, resume
        public static int KillCoroutines()
        {
            int n = 0;
            foreach (var r in s_Routines.ToArray()) if (Finish(r)) n++;
            return n;
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            return s_ByKey.TryGetValue(handle.m_Key, out var r) && Finish(r) ? 1 : 0;
        }

        public static int KillCoroutines(string tag)
        {
            int n = 0;
            foreach (var r in Running(tag)) if (Finish(r)) n++;
            return n;
        }

        public static int PauseCoroutines(CoroutineHandle handle)
        {
            if (!s_ByKey.TryGetValue(handle.m_Key, out var r) || r.Done || r.Paused) return 0;
            r.Paused = true;
            return 1;
        }

        public static int ResumeCoroutines(CoroutineHandle handle)
        {
            if (!s_ByKey.TryGetValue(handle.m_Key, out var r) || r.Done || !r.Paused) return 0;
            r.Paused = false;
            return 1;
        }
        #endregion

        #region Waits
        /// <summary>The time to resume at: waitTime seconds of game time from now.</summary>
        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime)) waitTime = 0f;
            return Time.time + waitTime;
        }

        /// <summary>Waits until the other coroutine has finished or been killed.</summary>
        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            return Hold(() => !IsRunning(otherCoroutine));
        }

        /// <summary>Starts the coroutine and waits until it has finished.</summary>
        public static float WaitUntilDone(IEnumerator<float> newCoroutine)
        {
            var handle = RunCoroutine(newCoroutine);
            return Hold(() => !IsRunning(handle));
        }

        /// <summary>Waits until the async operation (scene load/unload...) is done.</summary>
        public static float WaitUntilDone(AsyncOperation operation)
        {
            return Hold(() => operation == null || operation.isDone);
        }

        /// <summary>Waits until the tween is complete or killed.</summary>
        public static float WaitUntilDone(DG.Tweening.Tween tween)
        {
            return Hold(() => tween == null || !tween.m_Active || tween.m_IsComplete);
        }

        static float Hold(Func<bool> condition)
        {
            s_PendingWait = condition;
            return float.NaN;
        }
        #endregion

        #region Scheduler
        /// <summary>Runs the coroutine up to its next yield; an exception is logged and ends it.</summary>
        static void Step(Routine r)
        {
            var outerPending = s_PendingWait;
            s_PendingWait = null;
            r.LastStepFrame = Time.frameCount;
            r.WaitCondition = null;
            r.ResumeTime = 0f;
            bool more;
            float yielded = 0f;
            try
            {
                more = r.Enumerator.MoveNext();
                if (more) yielded = r.Enumerator.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            var pending = s_PendingWait;
            s_PendingWait = outerPending;
            if (r.Done) return;
            if (!more) { Finish(r); return; }
            if (float.IsNaN(yielded)) r.WaitCondition = pending;
            else r.ResumeTime = yielded;
        }

        static bool Finish(Routine r)
        {
            if (r.Done) return false;
            r.Done = true;
            s_Routines.Remove(r);
            s_ByKey.Remove(r.Key);
            return true;
        }

        /// <summary>EngineLoop.Reset() starts time over: coroutines left from before are dropped.</summary>
        static void CheckReset()
        {
            if (Time.frameCount < s_LastFrame)
                foreach (var r in s_Routines.ToArray()) Finish(r);
            s_LastFrame = Time.frameCount;
        }

        static void Update()
        {
            CheckReset();
            foreach (var r in s_Routines.ToArray())
            {
                if (r.Done || r.Paused || r.LastStepFrame >= Time.frameCount) continue;
                if (r.WaitCondition != null)
                {
                    bool ready;
                    try { ready = r.WaitCondition(); }
                    catch (Exception e) { Debug.LogException(e); ready = true; }
                    if (!ready) continue;
                }
                else if (Time.time + 1e-5f < r.ResumeTime) continue;
                Step(r);
            }
        }
        #endregion
    }
}
