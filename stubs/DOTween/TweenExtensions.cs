// Stand-in for DG.Tweening.TweenExtensions (DOTween, asset store): controls and queries of a tween (play, pause, kill,
// complete, restart, direction, duration, state, WaitForCompletion). Null or killed tweens are ignored.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        static bool Usable(Tween t) { return t != null && t.m_Active; }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Usable(t)) t.SetPlaying(true);
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Usable(t)) t.SetPlaying(false);
            return t;
        }

        public static void TogglePause(this Tween t)
        {
            if (Usable(t)) t.SetPlaying(!t.m_Playing);
        }

        public static void PlayForward(this Tween t)
        {
            if (!Usable(t)) return;
            t.isBackwards = false;
            t.SetPlaying(true);
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!Usable(t)) return;
            t.isBackwards = true;
            t.SetPlaying(true);
        }

        public static void Flip(this Tween t)
        {
            if (Usable(t)) t.isBackwards = !t.isBackwards;
        }

        /// <summary>Kills the tween; with complete it first jumps to its end (firing OnComplete). A tween nested in a Sequence is left to it.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Usable(t) || t.m_Parent != null) return;
            if (complete) t.DoComplete();
            t.DoKill();
        }

        /// <summary>Sends the tween to its end (no effect with infinite loops).</summary>
        public static void Complete(this Tween t)
        {
            if (Usable(t) && t.m_Parent == null) t.DoComplete();
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (!Usable(t) || t.m_Parent != null) return;
            t.isBackwards = false;
            t.DoRewind(includeDelay);
            t.SetPlaying(true);
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            return includeLoops ? t.TotalDuration : t.m_Duration;
        }

        public static bool IsActive(this Tween t) { return Usable(t); }
        public static bool IsPlaying(this Tween t) { return Usable(t) && t.m_Playing && !t.m_IsComplete; }

        /// <summary>A yield instruction for Unity coroutines that waits until the tween is killed or complete.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            if (!Usable(t)) return null;
            return EngineLoop.StartCoroutine(null, WaitRoutine(t), "WaitForCompletion");
        }

        static IEnumerator WaitRoutine(Tween t)
        {
            while (t.m_Active && !t.m_IsComplete) yield return null;
        }
    }
}
