// Stand-in for DG.Tweening.DOTween (DOTween, asset store): creates tweens and sequences (they autoplay from the next
// frame of the engine stand-in) and kills or completes them by target or id.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        { return ApplyTo(getter, setter, endValue, duration, TweenPlugins.Float); }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        { return ApplyTo(getter, setter, endValue, duration, TweenPlugins.Int); }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        { return ApplyTo(getter, setter, endValue, duration, TweenPlugins.Vector2); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        { return ApplyTo(getter, setter, endValue, duration, TweenPlugins.Vector3); }

        public static TweenerCore<Vector4, Vector4, VectorOptions> To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
        { return ApplyTo(getter, setter, endValue, duration, TweenPlugins.Vector4); }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        { return ApplyTo(getter, setter, endValue, duration, TweenPlugins.Color); }

        /// <summary>A rotation tweened through euler angles to endValue.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        { return ApplyTo(getter, setter, endValue, duration, TweenPlugins.Euler); }

        /// <summary>A virtual tween: a float from startValue to endValue handed to the setter each update.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float value = startValue;
            return To(() => value, x => { value = x; setter(x); }, endValue, duration);
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        /// <summary>Kills the tweens with this target or id (or this tween itself); with complete, they first jump to their end.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.ForEach(targetOrId, t => t.Kill(complete));
        }

        public static int KillAll(bool complete = false)
        {
            return TweenManager.ForAll(t => t.Kill(complete));
        }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            return TweenManager.ForEach(targetOrId, t => t.DoComplete());
        }

        internal static TweenerCore<T1, T2, TPlugOptions> ApplyTo<T1, T2, TPlugOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            TweenPlugin<T1, T2, TPlugOptions> plugin) where TPlugOptions : struct, IPlugOptions
        {
            var t = new TweenerCore<T1, T2, TPlugOptions>(getter, setter, endValue, duration, plugin);
            TweenManager.Add(t);
            return t;
        }

        /// <summary>A 0..1 progress tween on a target; onStartup runs when the tween starts (reads the start state) and
        /// returns what to apply for each progress value. Used by shakes, punches, jumps and paths.</summary>
        internal static TweenerCore<float, float, FloatOptions> Progress(object target, float duration, Func<Action<float>> onStartup)
        {
            Action<float> apply = null;
            var t = To(() => { apply = onStartup(); return 0f; }, p => apply?.Invoke(p), 1f, duration);
            t.target = target;
            t.m_Ease = Ease.Linear;
            return t;
        }
    }
}
