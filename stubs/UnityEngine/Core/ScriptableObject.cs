// Stand-in for UnityEngine.ScriptableObject (Unity engine): data objects made with CreateInstance, with Awake/OnEnable/OnDisable/OnDestroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> Live = new List<ScriptableObject>();
        static readonly List<ScriptableObject> s_Waiting = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type throws here from Activator, while Unity logs a warning and returns
            // null.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Created(so);
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in asm.GetTypes())
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }

        /// <summary>Registers a new instance; while a scene is being built its Awake/OnEnable wait until the build has set its fields.</summary>
        internal static void Created(ScriptableObject so)
        {
            Live.Add(so);
            if (Lifecycle.Suspended > 0) { s_Waiting.Add(so); return; }
            Lifecycle.Send(so, "Awake");
            Lifecycle.Send(so, "OnEnable");
        }

        internal static void WakeWaiting()
        {
            var waiting = s_Waiting.ToArray();
            s_Waiting.Clear();
            foreach (var so in waiting)
            {
                Cloner.FillDefaults(so);
                Lifecycle.Send(so, "Awake");
                Lifecycle.Send(so, "OnEnable");
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Lifecycle.Send(this, "OnDisable");
            Lifecycle.Send(this, "OnDestroy");
            Live.Remove(this);
            m_Destroyed = true;
        }
    }
}
