// Part of the DOTween stand-in (DOTween, asset store): the list of playing tweens, advanced in the engine stand-in's
// Update phase (EngineLoop.OnUpdate) by Time.deltaTime, or Time.unscaledDeltaTime for SetUpdate(true).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static bool s_Hooked;
        static int s_LastFrame;

        internal static void Add(Tween t)
        {
            CheckReset();
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineLoop.OnUpdate += Update;
            }
            t.m_CreatedFrame = Time.frameCount;
            s_Tweens.Add(t);
        }

        internal static void Remove(Tween t) { s_Tweens.Remove(t); }

        /// <summary>EngineLoop.Reset() starts time over: tweens left from before are dropped without callbacks.</summary>
        static void CheckReset()
        {
            if (Time.frameCount < s_LastFrame)
            {
                foreach (var t in s_Tweens.ToArray()) t.KillSilently();
                s_Tweens.Clear();
            }
            s_LastFrame = Time.frameCount;
        }

        static void Update()
        {
            CheckReset();
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active || t.m_Parent != null) continue;
                // A tween starts on the first update after the frame it was created in.
                if (t.m_CreatedFrame >= Time.frameCount) continue;
                // Safe mode: a tween whose target was destroyed is killed silently.
                if (t.IsTargetDestroyed()) { t.KillSilently(); continue; }
                if (!t.m_Playing) continue;
                float dt = (t.m_IndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale;
                try { t.Advance(dt); }
                catch (Exception e) { Debug.LogException(e); t.KillSilently(); }
            }
        }

        /// <summary>Runs the action on every top-level tween whose target or id is targetOrId (or that is targetOrId); returns how many.</summary>
        internal static int ForEach(object targetOrId, Action<Tween> action)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active || t.m_Parent != null) continue;
                if (ReferenceEquals(t, targetOrId) || Matches(t.target, targetOrId) || Matches(t.id, targetOrId))
                {
                    action(t);
                    count++;
                }
            }
            return count;
        }

        internal static int ForAll(Action<Tween> action)
        {
            int count = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active || t.m_Parent != null) continue;
                action(t);
                count++;
            }
            return count;
        }

        static bool Matches(object value, object targetOrId)
        {
            if (value == null) return false;
            if (ReferenceEquals(value, targetOrId)) return true;
            return !(value is UnityEngine.Object) && value.Equals(targetOrId);
        }
    }
}
