// Stand-in for Obvious.Soap.ScriptableEvent<T> (Soap asset): an event asset; Raise calls its listeners and OnRaised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obvious.Soap
{
    public abstract class ScriptableEvent<T> : ScriptableObject
    {
        readonly List<EventListenerGeneric<T>> m_Listeners = new List<EventListenerGeneric<T>>();

        public event Action<T> OnRaised;

        public virtual void Raise(T param)
        {
            foreach (var listener in m_Listeners.ToArray())
                listener.OnEventRaised(this, param);
            OnRaised?.Invoke(param);
        }

        public void RegisterListener(EventListenerGeneric<T> listener)
        {
            if (!m_Listeners.Contains(listener)) m_Listeners.Add(listener);
        }

        public void UnregisterListener(EventListenerGeneric<T> listener)
        {
            m_Listeners.Remove(listener);
        }
    }
}
