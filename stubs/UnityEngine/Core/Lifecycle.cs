// Part of the Unity engine stand-in: sends the lifecycle messages (Awake, OnEnable, Start, OnDisable, OnDestroy) as the Unity player does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        /// <summary>While above zero (a scene being built), added components wait for the scene's activation.</summary>
        internal static int Suspended;
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            s_Methods[(type, name)] = m;
            return m;
        }

        internal static bool Has(object target, string name) { return Find(target.GetType(), name) != null; }

        /// <summary>Calls a message; an exception is logged and the caller goes on, as in the Unity player.</summary>
        internal static object Send(object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                // An IEnumerator returned by Awake or OnEnable is also run as a coroutine here,
                // while Unity does this only for Start, since Awake and OnEnable cannot be
                // coroutines there.
                if (result is IEnumerator routine && target is MonoBehaviour mb && (name == "Start" || name == "Awake" || name == "OnEnable"))
                    mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static object CallByName(object target, string name, object arg)
        {
            var m = Find(target.GetType(), name);
            if (m == null) { Debug.LogError("Method " + name + " not found on " + target); return null; }
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static bool InvokeByName(object target, string name, object arg)
        {
            if (Find(target.GetType(), name) == null) return false;
            Send(target, name, arg);
            return true;
        }

        static void Awake(MonoBehaviour mb) { mb.m_Awoken = true; Send(mb, "Awake"); }

        static void Enable(MonoBehaviour mb)
        {
            mb.m_EnableCalled = true;
            Send(mb, "OnEnable");
            if (!mb.m_Started) EngineLoop.QueueStart(mb);
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            Send(mb, "OnDisable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (Suspended > 0 || !(c is MonoBehaviour mb) || !mb.gameObject.activeInHierarchy) return;
            Awake(mb);
            if (mb.enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            // A navigation agent enabled again stands where its object is now (its path dropped), as Unity places it on enabling.
            if (b is AI.NavMeshAgent agent && agent.enabled) agent.Warp(agent.transform.position);
            if (Suspended > 0 || !(b is MonoBehaviour mb) || !mb.m_Awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) { if (!mb.m_EnableCalled) Enable(mb); }
            else Disable(mb);
        }

        /// <summary>Brings every active object under go up to date: Awake once, OnEnable when enabled.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var mb in go.ComponentList.OfType<MonoBehaviour>().ToList())
            {
                if (mb.m_Destroyed || !go.activeInHierarchy) continue;
                if (!mb.m_Awoken) Awake(mb);
                if (mb.enabled && !mb.m_EnableCalled && !mb.m_Destroyed && go.activeInHierarchy) Enable(mb);
            }
            foreach (var child in go.transform.Children.ToList()) Activate(child.gameObject);
        }

        /// <summary>After a scene build: what the builder hid or disabled in the scenes already loaded gets its OnDisable, as at once in Unity.</summary>
        internal static void Settle(GameObject go)
        {
            if (!go.activeInHierarchy) { Deactivate(go); return; }
            foreach (var mb in go.ComponentList.OfType<MonoBehaviour>().ToList())
                if (!mb.enabled) Disable(mb);
            foreach (var child in go.transform.Children.ToList()) Settle(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var mb in go.ComponentList.OfType<MonoBehaviour>().ToList())
            {
                Disable(mb);
                EngineLoop.StopCoroutines(c => c.m_Owner == mb);
            }
            foreach (var child in go.transform.Children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (Suspended > 0) return;
            if (nowActive) Activate(go);
            else Deactivate(go);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) g.m_Destroying = true;
            foreach (var g in all)
                foreach (var mb in g.ComponentList.OfType<MonoBehaviour>().ToList()) Disable(mb);
            foreach (var g in all)
                foreach (var mb in g.ComponentList.OfType<MonoBehaviour>().ToList())
                    if (mb.m_Awoken && !mb.m_Destroying) { mb.m_Destroying = true; Send(mb, "OnDestroy"); }
            var parent = go.transform.parent;
            if (parent != null) parent.Children.Remove(go.transform);
            else SceneManagement.SceneManager.RemoveRoot(go);
            foreach (var g in all)
            {
                g.m_Destroyed = true;
                foreach (var c in g.ComponentList) { c.m_Destroyed = true; EngineLoop.Forget(c); }
            }
        }

        /// <summary>The scenes' end (a start again): every behaviour under the roots has its OnDisable before any is destroyed, as in Unity.</summary>
        internal static void DisableAll(IEnumerable<GameObject> roots)
        {
            var all = new List<GameObject>();
            foreach (var root in roots) Collect(root, all);
            foreach (var g in all)
                foreach (var mb in g.ComponentList.OfType<MonoBehaviour>().ToList()) Disable(mb);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.Children) Collect(child.gameObject, all);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroying) return;
            c.m_Destroying = true;
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                if (mb.m_Awoken) Send(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
            c.gameObject?.ComponentList.Remove(c);
            EngineLoop.Forget(c);
        }
    }
}
