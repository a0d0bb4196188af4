// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine): the runtime listeners of an event, called in the order added.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }
        protected void Remove(Delegate d) { int i = m_Listeners.LastIndexOf(d); if (i >= 0) m_Listeners.RemoveAt(i); }

        /// <summary>Calls each listener; an exception is logged and the rest still run, as in Unity.</summary>
        protected void Raise(Action<Delegate> call)
        {
            foreach (var d in m_Listeners.ToList())
            {
                try { call(d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public void RemoveAllListeners() { m_Listeners.Clear(); }
        public int GetPersistentEventCount() { return 0; }
    }
}
