// Part of the DOTween stand-in (DOTween, asset store): the value arithmetic of one kind of tween (start, change, evaluate).
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    internal abstract class TweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct, IPlugOptions
    {
        /// <summary>The start value from the target's current value.</summary>
        public abstract T2 ToStartValue(TweenerCore<T1, T2, TPlugOptions> t, T1 current);

        public abstract T2 Add(T2 a, T2 b);

        public abstract T2 Subtract(T2 a, T2 b);

        /// <summary>SetRelative: the end value given is an offset from the start.</summary>
        public virtual void SetRelativeEndValue(TweenerCore<T1, T2, TPlugOptions> t) { t.endValue = Add(t.startValue, t.endValue); }

        public virtual void SetChangeValue(TweenerCore<T1, T2, TPlugOptions> t) { t.changeValue = Subtract(t.endValue, t.startValue); }

        /// <summary>The value at start + change * factor (factor may leave 0..1: overshooting eases, incremental loops).</summary>
        public abstract T1 Evaluate(TweenerCore<T1, T2, TPlugOptions> t, float factor);
    }
}
