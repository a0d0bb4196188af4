// Part of the Unity engine stand-in: the player loop. The Player and the tests call Frame() to run one frame:
// FixedUpdate and trigger messages, Start, Update, Invoke and coroutines, scene loads, LateUpdate, end of frame, pending destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class InvokeEntry { public MonoBehaviour Owner; public string Method; public float Time; public float Rate; }

        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> s_Destroys = new List<(Object, float)>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();

        /// <summary>Hooks for the timing packages' stand-ins, run in the matching phase of each frame.</summary>
        public static event Action OnUpdate, OnLateUpdate, OnEndOfFrame, OnFixedUpdate;

        /// <summary>Hooks for the packages' stand-ins that keep state of their own: Reset() drops it, as a new start of the player does.</summary>
        public static event Action OnReset;

        public const float DefaultDeltaTime = 1f / 60f;

        public static void Frames(int count, float deltaTime = DefaultDeltaTime) { for (int i = 0; i < count; i++) Frame(deltaTime); }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void RunFor(float seconds, float deltaTime = DefaultDeltaTime)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-5f) Frame(deltaTime);
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = DefaultDeltaTime)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame(deltaTime);
            }
            return condition();
        }

        public static void Frame(float deltaTime = DefaultDeltaTime)
        {
            // Web requests (UnityWebRequest, WWW) are answered in real time: while one is out, a frame waits for it up to the frame's
            // length, so game time runs no faster than real time then, as with the engine's frames (a frame longer than 1/20 s is a
            // test's leap over a long wait, and waits no more than that).
            if (Networking.WebTransport.InFlight > 0) System.Threading.SpinWait.SpinUntil(() => Networking.WebTransport.InFlight == 0, (int)(Math.Min(deltaTime, 0.05f) * 1000));
            UnitySynchronizationContext.Install();
            int fixedSteps = Time.Advance(deltaTime);
            for (int i = 0; i < fixedSteps; i++)
            {
                Send("FixedUpdate");
                OnFixedUpdate?.Invoke();
                TriggerContacts.Step();
            }
            RunStarts();
            Send("Update");
            Guard(OnUpdate);
            UnitySynchronizationContext.ExecuteTasks();
            RunInvokes();
            RunCoroutines(false);
            foreach (var op in s_Operations.ToList())
                if (Guard(op.Tick)) s_Operations.Remove(op);
            RunStarts();
            Send("LateUpdate");
            Guard(OnLateUpdate);
            RunDestroys();
            RunCoroutines(true);
            Guard(OnEndOfFrame);
            Input.EndFrame();
        }

        /// <summary>One OnGUI pass, as when the screen is drawn; returns the text of the labels drawn.</summary>
        public static List<string> DrawGUI()
        {
            GUI.s_Labels = new List<string>();
            try { Send("OnGUI"); return GUI.s_Labels; }
            finally { GUI.s_Labels = null; }
        }

        static void Guard(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
                try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        static bool Guard(Func<bool> f)
        {
            try { return f(); } catch (Exception e) { Debug.LogException(e); return true; }
        }

        static void Send(string message)
        {
            foreach (var mb in ActiveBehaviours(message).OrderBy(ExecutionOrder).ToList())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Lifecycle.Send(mb, message);
        }

        static readonly Dictionary<Type, int> s_ExecutionOrder = new Dictionary<Type, int>();

        /// <summary>A script's execution order, as Unity runs the messages: its DefaultExecutionOrder (else 0), lower first; equal orders keep the scene order.</summary>
        static int ExecutionOrder(MonoBehaviour mb)
        {
            var type = mb.GetType();
            if (!s_ExecutionOrder.TryGetValue(type, out int order))
                s_ExecutionOrder[type] = order = type.GetCustomAttributes(typeof(DefaultExecutionOrder), false).Cast<DefaultExecutionOrder>().Select(a => a.order).FirstOrDefault();
            return order;
        }

        /// <summary>The enabled behaviours of the active objects that have the message, in hierarchy order.</summary>
        static List<MonoBehaviour> ActiveBehaviours(string message)
        {
            var result = new List<MonoBehaviour>();
            foreach (var root in SceneManagement.SceneManager.AllRoots())
                foreach (var go in root.SelfAndDescendants(false))
                    foreach (var c in go.ComponentList)
                        if (c is MonoBehaviour mb && mb.enabled && Lifecycle.Has(mb, message)) result.Add(mb);
            return result;
        }

        internal static void QueueStart(MonoBehaviour mb) { if (!s_StartQueue.Contains(mb)) s_StartQueue.Add(mb); }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100 && s_StartQueue.Count > 0; guard++)
            {
                var batch = s_StartQueue.ToList();
                s_StartQueue.Clear();
                foreach (var mb in batch)
                {
                    if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    Lifecycle.Send(mb, "Start");
                }
            }
        }

        internal static void AddOperation(AsyncOperation op) { s_Operations.Add(op); }

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var co in s_Coroutines.Where(which).ToList()) { co.m_Done = true; s_Coroutines.Remove(co); }
        }

        static void Step(Coroutine co)
        {
            co.m_Waiting = null;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(top is CustomYieldInstruction)) { co.m_Stack.Push(nested); continue; }
                co.m_Waiting = y;
                co.m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.m_ResumeTime = Time.time + w.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true; s_Coroutines.Remove(co);
            // A coroutine waiting on this one goes on at once, in the same frame, as in Unity.
            foreach (var waiter in s_Coroutines.Where(w => w.m_Waiting == co).ToList()) if (!waiter.m_Done) Step(waiter);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var y = co.m_Waiting;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (co.m_YieldFrame >= Time.frameCount) return false;
            switch (y)
            {
                case WaitForSeconds _: return Time.time >= co.m_ResumeTime;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToList())
            {
                if (co.m_Done) continue;
                if (co.m_Owner != null && (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy)) { Finish(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
        }
        #endregion

        #region Invoke
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) { s_Invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method)); }

        internal static bool IsInvoking(MonoBehaviour owner, string method) { return s_Invokes.Any(i => i.Owner == owner && (method == null || i.Method == method)); }

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToList())
            {
                if (!s_Invokes.Contains(inv) || Time.time < inv.Time) continue;
                if (inv.Owner.m_Destroyed) { s_Invokes.Remove(inv); continue; }
                if (inv.Rate > 0) inv.Time += inv.Rate; else s_Invokes.Remove(inv);
                if (inv.Owner.isActiveAndEnabled || inv.Rate <= 0) Lifecycle.CallByName(inv.Owner, inv.Method, null);
            }
        }
        #endregion

        internal static void ScheduleDestroy(Object obj, float delay) { s_Destroys.Add((obj, Time.time + delay)); }

        static void RunDestroys()
        {
            foreach (var d in s_Destroys.Where(d => d.time <= Time.time + 1e-6f).ToList())
            {
                s_Destroys.Remove(d);
                if (d.obj) d.obj.DestroyNow();
            }
        }

        /// <summary>Drops the coroutines and invokes of a destroyed component.</summary>
        internal static void Forget(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            StopCoroutines(co => co.m_Owner == mb);
            CancelInvoke(mb, null);
            s_StartQueue.Remove(mb);
        }

        /// <summary>Starts over: destroys every object of every scene and clears time, input and the queues (tests call this between cases).</summary>
        public static void Reset()
        {
            // Objects made while others are destroyed (an OnDestroy asking for a singleton) are destroyed too.
            for (int round = 0; round < 10; round++)
            {
                var roots = SceneManagement.SceneManager.AllRoots().ToList();
                var assets = ScriptableObject.Live.ToList();
                if (roots.Count == 0 && assets.Count == 0) break;
                Lifecycle.DisableAll(roots);
                foreach (var root in roots) root.DestroyNow();
                foreach (var so in assets) so.DestroyNow();
            }
            SceneManagement.SceneManager.Reset();
            s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroys.Clear(); s_StartQueue.Clear(); s_Operations.Clear();
            UnitySynchronizationContext.Clear();
            OnReset?.Invoke();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Resources.Reset();
            // The window's size at a new start (a generator build sets its own).
            Screen.width = 1920; Screen.height = 1080;
        }
    }
}
