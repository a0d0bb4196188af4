// Stand-in for DG.Tweening.Core.TweenerCore<T1,T2,TPlugOptions> (DOTween, asset store): a tween of a value read and written
// through a getter and setter; the start value is read when the tween starts (after its delay).
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T2 startValue, endValue, changeValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal readonly TweenPlugin<T1, T2, TPlugOptions> m_Plugin;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2, TPlugOptions> plugin)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            m_Duration = duration;
            m_Plugin = plugin;
        }

        internal override bool Startup()
        {
            if (IsTargetDestroyed() || getter == null || setter == null) return false;
            startValue = m_Plugin.ToStartValue(this, getter());
            if (m_Relative) m_Plugin.SetRelativeEndValue(this);
            m_Plugin.SetChangeValue(this);
            return true;
        }

        internal override void Apply(float factor)
        {
            setter(m_Plugin.Evaluate(this, factor));
        }

        internal override void MakeFrom(bool isRelative)
        {
            if (m_StartupDone || !m_Active) return;
            T2 current = m_Plugin.ToStartValue(this, getter());
            startValue = isRelative ? m_Plugin.Add(current, endValue) : endValue;
            endValue = current;
            m_Relative = false;
            m_Plugin.SetChangeValue(this);
            m_StartupDone = true;
            setter(m_Plugin.Evaluate(this, 0f));
        }
    }
}
