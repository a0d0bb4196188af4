// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine): the persistent calls a scene or prefab holds (a target
// object and a method name, copied with the object and pointed at the copy's target), then the runtime listeners, called
// in the order added.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> m_Listeners = new List<Delegate>();

        [Serializable]
        sealed class PersistentCall { public Object target; public string methodName; }

        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Stand-in only: a call the scene file holds (the inspector's target and method, no argument).</summary>
        public void AddPersistentListener(Object target, string methodName) { m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName }); }

        protected void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }
        protected void Remove(Delegate d) { int i = m_Listeners.LastIndexOf(d); if (i >= 0) m_Listeners.RemoveAt(i); }

        /// <summary>Calls each listener; an exception is logged and the rest still run, as in Unity.</summary>
        protected void Raise(Action<Delegate> call)
        {
            foreach (var p in m_PersistentCalls.ToList())
                if (p.target != null) Lifecycle.CallByName(p.target, p.methodName, null);
            foreach (var d in m_Listeners.ToList())
            {
                try { call(d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public void RemoveAllListeners() { m_Listeners.Clear(); }
        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
    }
}
