// Stand-in for DG.Tweening.Tweener (DOTween, asset store): a tween of one value; eases each loop's time and applies it.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal Tweener() { m_Ease = Ease.OutQuad; }

        internal override void Render(int loopIndex, float position)
        {
            float t = m_Duration > 0f ? position / m_Duration : 1f;
            if (m_LoopType == LoopType.Yoyo && (loopIndex & 1) == 1) t = 1f - t;
            float factor = EaseManager.Evaluate(m_Ease, t);
            if (m_LoopType == LoopType.Incremental) factor += loopIndex;
            Apply(factor);
        }

        /// <summary>Writes start + change * factor to the target.</summary>
        internal abstract void Apply(float factor);

        /// <summary>Turns the tween into a FROM tween: jumps to the given value now and tweens back to the current one.</summary>
        internal abstract void MakeFrom(bool isRelative);
    }
}
