/*
 * Animates a RectTransform's height with a DOTween tween on the private _value field. SetHeight
 * copies _value into sizeDelta.y on every update and keeps the width. The overloads forward with a
 * delay of 0 and a null callback. SetHeightManual keeps _value in step, so the next tween starts
 * from the manual height. For example, SetHeightManual(100) followed by ResizeHeight(300, d)
 * animates from 100 to 300.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class RectTransformResize : MonoBehaviour
    {
        public RectTransform rectTransform;

        private Tween _tween;
        private float _value;

        public void ResizeHeight(float newHeight, float duration)
        {
            ResizeHeight(newHeight, duration, 0, null);
        }

        public void ResizeHeight(float newHeight, float duration, float delay)
        {
            ResizeHeight(newHeight, duration, delay, null);
        }

        public void ResizeHeight(float newHeight, float duration, TweenCallback onComplete)
        {
            ResizeHeight(newHeight, duration, 0, onComplete);
        }

        /// <summary>
        /// A running tween is killed first so two tweens never write the height at once.
        /// SetUpdate(true) keeps the resize running when Time.timeScale is 0.
        /// </summary>
        public void ResizeHeight(float newHeight, float duration, float delay, TweenCallback onComplete)
        {
            if (_tween != null)
            {
                _tween.Kill();
            }

            _tween = DOTween.To(()  => _value, x => _value = x, newHeight,
                    duration).SetDelay(delay).OnUpdate(SetHeight)
                .SetUpdate(true).OnComplete(onComplete);
        }

        private void SetHeight()
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, _value);
        }

        public void SetHeightManual(float height)
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
            _value = height;
        }
    }
}
