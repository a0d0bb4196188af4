// Stand-in for Battlehub.RTCommon.IOCContainer (Battlehub Runtime Editor): services by type; a registered instance wins over a fallback.
using System;
using System.Collections.Generic;

namespace Battlehub.RTCommon
{
    public class IOCContainer
    {
        readonly Dictionary<Type, object> m_Registered = new Dictionary<Type, object>();
        readonly Dictionary<Type, object> m_Fallbacks = new Dictionary<Type, object>();

        public void Register<T>(T instance) { m_Registered[typeof(T)] = instance; }

        public void Unregister<T>(T instance)
        {
            if (m_Registered.TryGetValue(typeof(T), out var current) && Equals(current, instance)) m_Registered.Remove(typeof(T));
        }

        public void RegisterFallback<T>(T instance) { m_Fallbacks[typeof(T)] = instance; }

        public void UnregisterFallback<T>(T instance)
        {
            if (m_Fallbacks.TryGetValue(typeof(T), out var current) && Equals(current, instance)) m_Fallbacks.Remove(typeof(T));
        }

        public T Resolve<T>()
        {
            if (m_Registered.TryGetValue(typeof(T), out var instance) && !IsDestroyed(instance)) return (T)instance;
            if (m_Fallbacks.TryGetValue(typeof(T), out instance) && !IsDestroyed(instance)) return (T)instance;
            return default;
        }

        public void Clear()
        {
            m_Registered.Clear();
            m_Fallbacks.Clear();
        }

        static bool IsDestroyed(object o) => o is UnityEngine.Object u && u == null;
    }
}
