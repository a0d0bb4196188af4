// Stand-in for DG.Tweening.DOVirtual (DOTween, asset store): tweens that only hand their value to a callback.
using System;

namespace DG.Tweening
{
    public static class DOVirtual
    {
        /// <summary>Tweens a float from "from" to "to", calling onVirtualUpdate with each new value.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x =>
            {
                value = x;
                try { onVirtualUpdate?.Invoke(x); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }, to, duration);
        }
    }
}
