/*
 * Animates the blur material's _Radius when a blur-setting event arrives. True tweens it to 10 and
 * false to 0, over 0.25 seconds with InOutCubic easing, always starting from the current radius.
 */
using Custom.PriorityEventService;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCollab_BlurEventHandler : PlanetCollabEventBehaviour
    {
        [SerializeField] private Material _blurMaterial;

        private Tweener _cachedTween;

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
                return;

            switch (eventName)
            {
                case "PlanetCollab_BlurSettingChange":
                    // The event data must be a boxed bool, or the cast throws.
                    HandlerBlurSettingsChange((bool)eventData);
                    break;
            }
        }

        private void HandlerBlurSettingsChange(bool b)
        {
            // Killing the running tween first means a toggle in mid-animation continues from the
            // partial radius rather than jumping.
            CheckTweenCache();

            if (!b)
            {
                _cachedTween = DOTween.To((x) =>
                {
                    _blurMaterial.SetFloat("_Radius", x);
                }, _blurMaterial.GetFloat("_Radius"), 0, 0.25f).SetEase(Ease.InOutCubic).OnComplete(() =>
                {
                    // Clearing the reference on completion keeps CheckTweenCache from killing a
                    // tween that has already finished.
                    _cachedTween = null;
                });
            }
            else
            {
                _cachedTween = DOTween.To((x) =>
               {
                   _blurMaterial.SetFloat("_Radius", x);
               }, _blurMaterial.GetFloat("_Radius"), 10, 0.25f).SetEase(Ease.InOutCubic).OnComplete(() =>
               {
                   _cachedTween = null;
               });
            }
        }

        private void CheckTweenCache()
        {
            if (_cachedTween != null)
            {
                _cachedTween.Kill();
                _cachedTween = null;
            }
        }
    }
}
