/*
 * Shows and hides a target Transform by tweening its scale with DOTween. Showing snaps it back to
 * the scale cached at Start, activates it and grows it to a uniform end scale, while hiding
 * shrinks it back to that cached scale. Each entry point kills the current tween first, so only
 * one runs at a time, and completion is reported through the forward and reverse callbacks. Hiding
 * can also deactivate the target or destroy this component's GameObject, with deactivation taking
 * precedence when both are set.
 */
using DG.Tweening;
using UnityEngine;

namespace Custom.Tool
{
    public class GameObjectScaleTweener : MonoBehaviour, ICustomTweener
    {
        [Header("Components")]
        [SerializeField] private Transform _tweenTarget;

        [Tooltip("Easing Curve")]
        [SerializeField] private Ease _easingCurve = Ease.OutQuad;
        [Header("Settings")]
        [Tooltip("The fade value of the target object when tween finished.")]
        [SerializeField] private float _endScaleValue;
        [Tooltip("Tween animation duration.")]
        [SerializeField] private float _duration;
        [SerializeField] private bool _playAtStart;
        [SerializeField] private bool _disableOnHide;
        [SerializeField] private bool _destroyOnHide;

        public GameObject TweenTarget
        {
            get => _tweenTarget.gameObject;
            set => _tweenTarget = value.transform;
        }

        /// <summary>
        /// Cached in Start; until then it is Vector3.zero, which ResetUI and the tweens would use
        /// as the rest scale.
        /// </summary>
        private Vector3 _originalScale;
        protected Tween _internalTweener;

        public System.Action<GameObjectScaleTweener> OnForwardTweenFinished;
        public System.Action<GameObjectScaleTweener> OnReverseTweenFinished;

        private void Start()
        {
            CacheOriginalSettings();

            if (_playAtStart)
            {
                ShowUI();
            }
        }

        private void CacheOriginalSettings()
        {
            this._originalScale = this._tweenTarget.localScale;
        }

        private void DisposeInternalTweener()
        {
            if (this._internalTweener == null)
                return;

            // Killing without completing means the old tween's OnComplete, and so its finished
            // callback, never runs.
            this._internalTweener.Kill(complete: false);
            this._internalTweener = null;
        }

        public void HideUI()
        {
            DisposeInternalTweener();

            if (_disableOnHide)
            {
                this._internalTweener = this._tweenTarget.transform
                    .DOScale( this._originalScale, this._duration)
                    .SetEase(this._easingCurve)
                    .OnComplete(() =>
                    {
                        // The target is deactivated before listeners are told, so they see it
                        // already inactive.
                        this._tweenTarget.gameObject.SetActive( false );

                        this.OnReverseTweenFinished?.Invoke( this );                       
                    });

                return;
            }

            if (_destroyOnHide)
            {
                this._internalTweener = _tweenTarget.transform
                    .DOScale(this._originalScale, this._duration)
                    .SetEase(this._easingCurve)
                    .OnComplete(() =>
                    {
                        // Listeners run before Destroy, which Unity defers to the end of the
                        // frame; it removes this component's GameObject, which need not be the
                        // tween target.
                        this.OnReverseTweenFinished?.Invoke(this);

                        Destroy(this.gameObject);
                    });

                return;
            }

            this._internalTweener = this._tweenTarget.transform
                .DOScale(this._originalScale, this._duration)
                .SetEase(this._easingCurve)
                .OnComplete(() =>
                {
                    this.OnReverseTweenFinished?.Invoke( this );
                });
        }

        /// <summary>
        /// Jumps straight to the hidden state, then reports it through OnReverseTweenFinished like
        /// the animated path.
        /// </summary>
        public void InstantHide()
        {
            DisposeInternalTweener();
            ResetUI();

            if (_disableOnHide)
            {
                this._tweenTarget.gameObject.SetActive( false );
            }
            else
            {
                if (_destroyOnHide)
                {
                    Destroy(this.gameObject);
                }
            }

            this.OnReverseTweenFinished?.Invoke( this );           
        }

        public void ResetUI()
        {
            this._tweenTarget.localScale = this._originalScale;
        }

        public void ShowUI()
        {
            DisposeInternalTweener();
            // Resetting first makes each show start from the cached scale, even when a hide was
            // cut off mid-tween.
            ResetUI();
            this._tweenTarget.gameObject.SetActive( true );

            this._internalTweener = this._tweenTarget.transform
                .DOScale( this._endScaleValue, this._duration )
                .SetEase( this._easingCurve )
                .OnComplete(() => {

                    this.OnForwardTweenFinished?.Invoke(this);
                });
        }
    }
}
