// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween, asset store): the chained settings of a tween (ease, delay,
// loops, callbacks, update type, target, id, relative, autoKill, From) and the Sequence builders. Null tweens are ignored.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.m_Ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.m_StartFired) t.m_Delay = Mathf.Max(0f, delay);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || t.m_StartFired) return t;
            if (loops == 0) loops = 1;
            if (loops < 0) loops = t.m_Parent != null ? 1 : -1;
            t.m_Loops = loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || t.m_StartFired) return t;
            t.m_LoopType = loopType;
            return t.SetLoops(loops);
        }

        /// <summary>SetUpdate(true): the tween runs on unscaled time, so it keeps going while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null) t.m_IndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null) t.id = id;
            return t;
        }

        /// <summary>The end value is taken as an offset from the start value.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t != null && !t.m_StartupDone) t.m_Relative = isRelative;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null) t.m_AutoKill = autoKillOnCompletion;
            return t;
        }

        /// <summary>Makes a FROM tween: the target jumps now to the given value and tweens back to its current one.</summary>
        public static T From<T>(this T t, bool isRelative = false) where T : Tweener
        {
            if (t != null) t.MakeFrom(isRelative || t.m_Relative);
            return t;
        }

        /// <summary>Links the tween to a GameObject: it is killed when the object is destroyed (KillOnDestroy, and always on destroy as DOTween does).</summary>
        public static T SetLink<T>(this T t, UnityEngine.GameObject gameObject, LinkBehaviour behaviour = LinkBehaviour.KillOnDestroy) where T : Tween
        {
            if (t == null || gameObject == null) return t;
            var link = gameObject.GetComponent<DOTweenLink>() ?? gameObject.AddComponent<DOTweenLink>();
            link.Add(t, behaviour);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { return s?.DoAppend(t); }
        public static Sequence Prepend(this Sequence s, Tween t) { return s?.DoPrepend(t); }
        public static Sequence Join(this Sequence s, Tween t) { return s?.DoJoin(t); }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { return s?.DoInsert(atPosition, t); }
        public static Sequence AppendInterval(this Sequence s, float interval) { return s?.DoAppendInterval(interval); }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { return s?.DoAppendCallback(callback); }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { return s?.DoInsertCallback(atPosition, callback); }
    }
}
