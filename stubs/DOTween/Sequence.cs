// Stand-in for DG.Tweening.Sequence (DOTween, asset store): a timeline of nested tweens, intervals and callbacks, played
// as one tween; the nested tweens are driven by it (they leave the global list) and read their start values when reached.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public float Time;
            public int Order;
            public Tween Tween;
            public TweenCallback Callback;
        }

        readonly List<Entry> m_Entries = new List<Entry>();
        float m_LastInsertTime;
        float m_PreviousLocal = -1f;
        int m_RenderedLoop = -1;
        int m_NextOrder;
        bool m_Sorted = true;

        internal Sequence() { m_Ease = Ease.Linear; }

        bool CanChange(string what)
        {
            if (!m_Active) { UnityEngine.Debug.LogWarning("DOTween: " + what + " on a Sequence that was killed is ignored"); return false; }
            if (m_StartupDone) { UnityEngine.Debug.LogWarning("DOTween: " + what + " on a Sequence that has already started is ignored"); return false; }
            return true;
        }

        bool CanNest(Tween t)
        {
            if (t == null || !t.m_Active) { UnityEngine.Debug.LogWarning("DOTween: a null or killed tween can't be added to a Sequence"); return false; }
            if (t.m_Parent != null || t == this) { UnityEngine.Debug.LogWarning("DOTween: this tween is already nested in a Sequence"); return false; }
            if (t.m_StartFired) { UnityEngine.Debug.LogWarning("DOTween: a tween that has already started can't be added to a Sequence"); return false; }
            return true;
        }

        void AddEntry(float time, Tween t, TweenCallback callback)
        {
            m_Entries.Add(new Entry { Time = time, Order = m_NextOrder++, Tween = t, Callback = callback });
            m_Sorted = false;
            if (t == null) return;
            TweenManager.Remove(t);
            t.m_Parent = this;
            t.m_Playing = true;
            if (t.m_Loops < 0) t.m_Loops = 1;
        }

        internal Sequence DoInsert(float atPosition, Tween t)
        {
            if (!CanChange("Insert") || !CanNest(t)) return this;
            if (atPosition < 0f) atPosition = 0f;
            AddEntry(atPosition, t, null);
            m_LastInsertTime = atPosition;
            m_Duration = Math.Max(m_Duration, atPosition + t.NestedLength);
            return this;
        }

        internal Sequence DoAppend(Tween t) { return CanChange("Append") && CanNest(t) ? DoInsert(m_Duration, t) : this; }

        internal Sequence DoJoin(Tween t) { return CanChange("Join") && CanNest(t) ? DoInsert(m_LastInsertTime, t) : this; }

        internal Sequence DoPrepend(Tween t)
        {
            if (!CanChange("Prepend") || !CanNest(t)) return this;
            Shift(t.NestedLength);
            return DoInsert(0f, t);
        }

        internal Sequence DoAppendInterval(float interval)
        {
            if (!CanChange("AppendInterval")) return this;
            m_LastInsertTime = m_Duration;
            m_Duration += Math.Max(0f, interval);
            return this;
        }

        internal Sequence DoInsertCallback(float atPosition, TweenCallback callback)
        {
            if (!CanChange("InsertCallback") || callback == null) return this;
            if (atPosition < 0f) atPosition = 0f;
            AddEntry(atPosition, null, callback);
            m_LastInsertTime = atPosition;
            m_Duration = Math.Max(m_Duration, atPosition);
            return this;
        }

        internal Sequence DoAppendCallback(TweenCallback callback) { return DoInsertCallback(m_Duration, callback); }

        void Shift(float by)
        {
            foreach (var e in m_Entries) e.Time += by;
            m_Duration += by;
        }

        internal override bool Startup()
        {
            foreach (var e in m_Entries)
                if (e.Tween != null) m_Duration = Math.Max(m_Duration, e.Time + e.Tween.NestedLength);
            Sort();
            return true;
        }

        void Sort()
        {
            if (m_Sorted) return;
            m_Entries.Sort((a, b) => a.Time != b.Time ? a.Time.CompareTo(b.Time) : a.Order.CompareTo(b.Order));
            m_Sorted = true;
        }

        internal override void Render(int loopIndex, float position)
        {
            bool yoyoBack = m_LoopType == LoopType.Yoyo && (loopIndex & 1) == 1;
            float local = yoyoBack ? m_Duration - position : position;
            if (m_Ease != Ease.Linear && m_Duration > 0f) local = m_Duration * EaseManager.Evaluate(m_Ease, local / m_Duration);

            if (m_RenderedLoop >= 0 && loopIndex > m_RenderedLoop)
            {
                // Finish the loop that was playing, then begin the new one.
                bool previousBack = m_LoopType == LoopType.Yoyo && (m_RenderedLoop & 1) == 1;
                RenderSpan(m_PreviousLocal, previousBack ? 0f : m_Duration);
                if (!m_Active) return;
                if (m_LoopType != LoopType.Yoyo)
                {
                    RenderSpan(m_Duration, 0f);
                    m_PreviousLocal = -1f;
                }
            }
            m_RenderedLoop = loopIndex;
            RenderSpan(m_PreviousLocal, local);
            m_PreviousLocal = local;
        }

        void RenderSpan(float from, float to)
        {
            Sort();
            if (to >= from)
            {
                for (int i = 0; i < m_Entries.Count && m_Active; i++)
                {
                    var e = m_Entries[i];
                    if (e.Tween != null) e.Tween.SetNestedTime(to - e.Time);
                    else if (e.Time > from && e.Time <= to) Fire(e.Callback);
                }
            }
            else
            {
                for (int i = m_Entries.Count - 1; i >= 0 && m_Active; i--)
                {
                    var e = m_Entries[i];
                    if (e.Tween != null) e.Tween.SetNestedTime(to - e.Time);
                }
            }
        }

        internal override void OnRewound()
        {
            m_PreviousLocal = -1f;
            m_RenderedLoop = -1;
        }

        internal override void KillSilently()
        {
            base.KillSilently();
            foreach (var e in m_Entries)
                if (e.Tween != null && e.Tween.m_Active) e.Tween.KillSilently();
        }
    }
}
