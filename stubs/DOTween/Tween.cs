// Stand-in for DG.Tweening.Tween (DOTween, asset store): the timing of a tween or sequence — delay, loops, direction,
// callbacks and kill — driven by TweenManager on the engine stand-in's frames.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        public bool isBackwards;
        public object id;
        public object target;
        public TweenCallback onStart, onUpdate, onComplete, onKill;

        internal bool m_Active = true, m_Playing = true, m_StartupDone, m_StartFired, m_IsComplete, m_AutoKill = true;
        internal bool m_Relative, m_IndependentUpdate;
        internal float m_Delay, m_ElapsedDelay, m_Duration, m_FullPosition;
        internal int m_Loops = 1, m_CompletedLoops, m_CreatedFrame;
        internal LoopType m_LoopType;
        internal Ease m_Ease;
        internal Sequence m_Parent;

        /// <summary>False once the tween has been killed.</summary>
        public bool active { get { return m_Active; } }

        /// <summary>Duration of all loops (infinite for infinite loops), without the delay.</summary>
        internal float TotalDuration
        {
            get
            {
                if (m_Duration <= 0f) return 0f;
                return m_Loops < 0 ? float.PositiveInfinity : m_Duration * m_Loops;
            }
        }

        /// <summary>Reads the start values (Tweener) or lays out the timeline (Sequence); false when the target is gone.</summary>
        internal abstract bool Startup();

        /// <summary>Applies the state at the given position of the given loop.</summary>
        internal abstract void Render(int loopIndex, float position);

        /// <summary>Called after a rewind, so callbacks at time 0 can fire again on the next play.</summary>
        internal virtual void OnRewound() { }

        internal bool IsTargetDestroyed()
        {
            return target is UnityEngine.Object o && o == null;
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        /// <summary>Runs the startup once and fires OnStart once; false if the tween died meanwhile.</summary>
        internal bool EnsureStarted()
        {
            if (!m_Active) return false;
            if (!m_StartupDone)
            {
                bool ok;
                try { ok = Startup(); }
                catch (Exception) { ok = false; }
                if (!ok) { KillSilently(); return false; }
                m_StartupDone = true;
            }
            if (!m_StartFired)
            {
                m_StartFired = true;
                Fire(onStart);
            }
            return m_Active;
        }

        /// <summary>One frame of a top-level tween: the delay first, then the timeline.</summary>
        internal void Advance(float dt)
        {
            if (m_IsComplete && !isBackwards) { m_Playing = false; return; }
            if (!isBackwards && m_ElapsedDelay < m_Delay)
            {
                m_ElapsedDelay += dt;
                if (m_ElapsedDelay < m_Delay) return;
                dt = m_ElapsedDelay - m_Delay;
                m_ElapsedDelay = m_Delay;
            }
            if (!EnsureStarted()) return;
            Goto(m_FullPosition + (isBackwards ? -dt : dt));
            if (m_Active && isBackwards && m_FullPosition <= 0f) m_Playing = false;
        }

        /// <summary>Moves to the given position over all loops, applies it and fires the callbacks (complete, autoKill).</summary>
        internal void Goto(float fullPosition)
        {
            if (!EnsureStarted()) return;
            float total = TotalDuration;
            if (float.IsNaN(fullPosition) || fullPosition < 0f) fullPosition = 0f;
            bool complete = fullPosition >= total;
            if (complete) fullPosition = total;
            m_FullPosition = fullPosition;

            int loopIndex;
            float position;
            if (m_Duration <= 0f)
            {
                m_CompletedLoops = Math.Max(1, m_Loops);
                loopIndex = m_CompletedLoops - 1;
                position = 0f;
            }
            else if (complete)
            {
                m_CompletedLoops = m_Loops;
                loopIndex = m_Loops - 1;
                position = m_Duration;
            }
            else
            {
                m_CompletedLoops = (int)(fullPosition / m_Duration);
                position = fullPosition - m_CompletedLoops * m_Duration;
                loopIndex = m_CompletedLoops;
            }

            try { Render(loopIndex, position); }
            catch (Exception e)
            {
                // Safe mode: a missing target or field ends the tween instead of breaking the frame.
                UnityEngine.Debug.LogWarning("DOTween: a tween's target or field is missing, the tween was killed (" + e.Message + ")");
                KillSilently();
                return;
            }
            if (!m_Active) return;

            Fire(onUpdate);
            if (!m_Active) return;

            if (!complete) { m_IsComplete = false; return; }
            if (m_IsComplete) return;
            m_IsComplete = true;
            if (m_Parent == null) m_Playing = false;
            Fire(onComplete);
            if (m_Active && m_AutoKill && m_Parent == null) DoKill();
        }

        /// <summary>Sends the tween to its end (no effect with infinite loops).</summary>
        internal void DoComplete()
        {
            if (!m_Active || m_Loops < 0) return;
            m_ElapsedDelay = m_Delay;
            isBackwards = false;
            Goto(TotalDuration);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!m_Active) return;
            if (m_StartupDone) Goto(0f);
            if (!m_Active) return;
            m_IsComplete = false;
            m_CompletedLoops = 0;
            if (includeDelay) m_ElapsedDelay = 0f;
            OnRewound();
        }

        internal void DoKill()
        {
            if (!m_Active) return;
            KillSilently();
            Fire(onKill);
        }

        internal virtual void KillSilently()
        {
            m_Active = false;
            m_Playing = false;
            TweenManager.Remove(this);
        }

        internal void SetPlaying(bool playing)
        {
            if (m_Active) m_Playing = playing;
        }

        /// <summary>Driven by the parent Sequence: time relative to this tween's slot (its delay included).</summary>
        internal void SetNestedTime(float time)
        {
            if (!m_Active) return;
            if (IsTargetDestroyed()) { m_Active = false; return; }
            time -= m_Delay;
            float total = TotalDuration;
            if (time < 0f)
            {
                if (!m_StartupDone || m_FullPosition <= 0f) return;
                time = 0f;
            }
            if (time > total) time = total;
            if (m_StartupDone && time == m_FullPosition && (m_IsComplete || time < total)) return;
            Goto(time);
        }

        /// <summary>Length of this tween inside a sequence: delay plus all loops (infinite loops count once).</summary>
        internal float NestedLength
        {
            get { return m_Delay + Math.Max(0f, m_Duration) * Math.Max(1, m_Loops); }
        }
    }
}
