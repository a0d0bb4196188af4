/*
 * Animates a UI target between its captured starting state and configured end values, by fading
 * its root canvas group, moving its transform with a DOTween tween, or both. Awake captures the
 * start position and alpha and resolves the -1 override durations, so it must run before ShowUI or
 * HideUI. ShowUI snaps back to the start state and then plays toward endLocalPos and endFadeValue,
 * while HideUI plays from the current state back toward the captured start. Each entry point kills
 * the previous move tween, and a new fade stops the previous fade coroutine, so only one of each
 * runs at a time. Completion actions fire from the move tween's callbacks, from the end of the
 * fade coroutine, or directly in InstantHide.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Custom.Tool
{
    public class FadeMoveTweener : UGUITweenGeneric
    {
        /// <summary>
        /// A value of -1 means "use duration"; Awake replaces it, so the fade and move can run at
        /// different speeds only when set to something else.
        /// </summary>
        public float overrideFadeDuration = -1;
        public float overrideTweenDuration = -1;
        
        [Tooltip("Tween or fade strategy.")]
        public TweenerType tweenerType = TweenerType.FadeAndMove;
        [Tooltip("Easing Curve")]
        public Ease easingCurve = Ease.OutQuad;
        [Header("Settings")] 
        [Tooltip("The local position of the target object when tween finished.")]
        public Vector3 endLocalPos = Vector3.zero;
        [Tooltip("The fade value of the target object when tween finished.")]
        public float endFadeValue = 0;
        [Tooltip("Tween animation duration.")]
        [SerializeField] private float duration;
        [Tooltip("The target object will be disabled when fade out.")]
        public bool hideAtTheEnd = false;

        // Add here if any assets/objects needs to perform when animation completed.
        public Action OnHideCompleted;
        public Action OnShowCompleted;
        public Action OnMoveFinished;
        public Action OnMoveBackToStartFinished;

        protected Vector3 _startLocalPos;
        protected float _startAlpha;
        protected Coroutine _alphaFadeCoroutine;
        protected Tween _moveTween;

        public float Duration
        {
            get
            {
                return duration;
            }

            // An override that still equals the current duration follows the new value, and one
            // set independently keeps its own; with duration 0.5, fade override 0.5 and tween
            // override 1, setting 0.8 gives a fade of 0.8 and a tween of 1.
            set
            {
                if(overrideFadeDuration == duration)
                    overrideFadeDuration = value;

                if(overrideTweenDuration == duration)
                    overrideTweenDuration = value;

                duration = value;
            }
        }

        private void Awake()
        {
            // The start position is captured once here; call UpdateStartLocalPos if layout moves
            // the target later.
            _startLocalPos = tweenTarget.transform.localPosition;
            _startAlpha = RootCanvasGroup.alpha;

            if (overrideFadeDuration == -1)
                overrideFadeDuration = duration;

            if (overrideTweenDuration == -1)
                overrideTweenDuration = duration;

        }

        public void UpdateStartLocalPos() => _startLocalPos = tweenTarget.transform.localPosition;

        public override void HideUI()
        {
            // Killing without completing stops the previous move where it is, and DOTween then
            // skips its OnComplete callback, so an interrupted show or hide fires no finish
            // action.
            if(_moveTween != null)
            {
                _moveTween.Kill(false);
                _moveTween = null;
            }

            switch (tweenerType)
            {
                case TweenerType.Fade:
                    FadeAlpha(false);
                    break;
                case TweenerType.Move:
                    // Only the Move strategy deactivates the target from the tween; for
                    // FadeAndMove, deactivation is left to the fade coroutine.
                    if(!hideAtTheEnd)
                        _moveTween = tweenTarget.transform.DOLocalMove(_startLocalPos, overrideTweenDuration, false).SetEase(easingCurve).OnComplete(() => OnMoveBackToStartFinished?.Invoke());
                    else
                        _moveTween = tweenTarget.transform.DOLocalMove(_startLocalPos, overrideTweenDuration, false).SetEase(easingCurve).OnComplete(() =>
                    {
                    tweenTarget.SetActive(false);
                    OnMoveBackToStartFinished?.Invoke();
                    });
                    break;
                case TweenerType.FadeAndMove:
                    FadeAlpha(false);
                    // This move has no completion callback; the fade coroutine fires
                    // OnHideCompleted or OnShowCompleted instead.
                    _moveTween = tweenTarget.transform.DOLocalMove(_startLocalPos, overrideTweenDuration, false).SetEase(easingCurve);
                    break;
                default:
                    break;
            }
        }

        public override void ShowUI()
        {
            if (_moveTween != null)
            {
                _moveTween.Kill(false);
                _moveTween = null;
            }

            // Snapping to the start state means a show always plays the full distance, even when
            // it interrupts a half-finished hide.
            ResetUI();
            switch (tweenerType)
            {
                case TweenerType.Fade:
                    FadeAlpha(true);
                    break;
                case TweenerType.Move:
                    _moveTween = tweenTarget.transform.DOLocalMove(endLocalPos, overrideTweenDuration, false).SetEase(easingCurve).OnComplete(() => { OnMoveFinished?.Invoke(); });
                    break;
                case TweenerType.FadeAndMove:
                    FadeAlpha(true);
                    _moveTween = tweenTarget.transform.DOLocalMove(endLocalPos, overrideTweenDuration, false).SetEase(easingCurve);
                    break;
                default:
                    break;
            }
        }

        public override void ResetUI()
        {
            RootCanvasGroup.alpha = _startAlpha;
            tweenTarget.transform.localPosition = _startLocalPos;
            if(!tweenTarget.activeSelf)
                tweenTarget.SetActive(true);
        }

        /// <summary>
        /// Stops both animations, sets alpha to 0, fires OnHideCompleted and deactivates the
        /// target, all in the same call.
        /// </summary>
        public override void InstantHide()
        {
            if (_moveTween != null)
            {
                _moveTween.Kill(false);
                _moveTween = null;
            }

            if (_alphaFadeCoroutine != null)
            {
                StopCoroutine(_alphaFadeCoroutine);
                _alphaFadeCoroutine = null;
                // A fade stopped mid-way never reaches its final line, so interactable is restored
                // here instead of staying false.
                RootCanvasGroup.interactable = true;
            }

            RootCanvasGroup.alpha = 0;
            OnHideCompleted?.Invoke();
            tweenTarget.SetActive(false);
        }

        protected void FadeAlpha(bool forward)
        {
            if (_alphaFadeCoroutine != null)
            {
                StopCoroutine(_alphaFadeCoroutine);
                _alphaFadeCoroutine = null;
            }

            _alphaFadeCoroutine = StartCoroutine(FadeAlphaIEnum(forward));
        }

        /// <summary>
        /// Blocks interaction during the fade; with a start alpha of 1, endFadeValue 0 and a 0.5 s
        /// duration, a forward fade gives alpha 0.5 after 0.25 s, and the clamp makes the last
        /// frame land exactly on the end value. A duration of zero or less skips the loop and
        /// leaves alpha unchanged.
        /// </summary>
        IEnumerator FadeAlphaIEnum(bool forward)
        {
            RootCanvasGroup.interactable = false;
            float tempTime = 0;
            while (tempTime < overrideFadeDuration)
            {
                tempTime += Time.deltaTime;
                if (forward)
                {
                    RootCanvasGroup.alpha = Mathf.Lerp(_startAlpha, endFadeValue, Mathf.Clamp01(tempTime / overrideFadeDuration));
                }
                else
                {
                    RootCanvasGroup.alpha = Mathf.Lerp(endFadeValue, _startAlpha, Mathf.Clamp01(tempTime / overrideFadeDuration));
                }
                yield return null;
            }

            if (!forward && hideAtTheEnd)
                tweenTarget.SetActive(false);

            // The completion checks look at the resulting alpha, not the direction: a forward fade
            // to an endFadeValue of 0 raises OnHideCompleted, and a value that ends between 0 and
            // 1 raises neither.
            if (RootCanvasGroup.alpha == 0)
                OnHideCompleted?.Invoke();

            if (RootCanvasGroup.alpha == 1)
                OnShowCompleted?.Invoke();

            RootCanvasGroup.interactable = true;
        }
    }
}
