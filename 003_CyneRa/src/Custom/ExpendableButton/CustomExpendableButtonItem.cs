using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Custom.ExpendableButton
{
    /// <summary>
    /// Visual representation of a single sub-button displayed after expansion.
    /// Owns its own CanvasGroup and animates fades independently from the parent panel,
    /// so the container can drive height-only animations and each item can stagger its own fade.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class CustomExpendableButtonItem : MonoBehaviour
    {
        [Header("Components")]
        public Button button;
        public GameObject highlight;
        public CanvasGroup canvasGroup;

        [Header("Optional")]
        [Tooltip("Invoked after the parent controller's OnSubButtonClicked event. Use to wire up gameplay actions in the inspector without subscribing in code.")]
        public UnityEvent onItemClicked;

        /// <summary>Index assigned by the parent controller. Read-only.</summary>
        public int Index { get { return _index; } }

        /// <summary>Owner controller. Read-only.</summary>
        public CustomExpendableButton Owner { get { return _owner; } }

        /// <summary>Current alpha of the item's own CanvasGroup.</summary>
        public float CurrentAlpha { get { return canvasGroup != null ? canvasGroup.alpha : 0.0f; } }

        protected int _index = -1;
        protected CustomExpendableButton _owner;
        protected Tween _fadeTween;

        protected virtual void Reset()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (button == null) button = GetComponent<Button>();
        }

        protected virtual void OnDestroy()
        {
            KillFade();

            if (button != null)
                button.onClick.RemoveListener(HandleClick);
        }

        internal void Initialize(CustomExpendableButton owner, int index)
        {
            _owner = owner;
            _index = index;

            if (canvasGroup == null)
                canvasGroup = GetComponent<CanvasGroup>();

            if (button != null)
            {
                // Removing the listener first keeps a repeated Initialize from registering
                // HandleClick twice.
                button.onClick.RemoveListener(HandleClick);
                button.onClick.AddListener(HandleClick);
            }
        }

        #region Visual state helpers

        /// <summary>Snap to a target alpha. 0 disables raycasts; 1 enables them.</summary>
        public void SetAlphaImmediate(float alpha)
        {
            KillFade();

            if (canvasGroup == null) return;

            canvasGroup.alpha = alpha;

            // Only an essentially full alpha enables input; partial values leave the item
            // unclickable.
            bool visible = alpha > 0.99f;
            canvasGroup.blocksRaycasts = visible;
            canvasGroup.interactable = visible;
        }

        /// <summary>
        /// Fade this item's CanvasGroup from current alpha to fully visible.
        /// Optional delay enables staggered animations across multiple items.
        /// </summary>
        public void FadeIn(float duration, Ease ease, float delay = 0.0f)
        {
            if (canvasGroup == null) return;

            KillFade();

            // Input stays off for the whole fade, delay included, and the OnComplete callback
            // re-enables it. A killed fade never runs OnComplete.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;

            TweenerCore<float, float, FloatOptions> tween = canvasGroup.DOFade(1.0f, duration).SetEase(ease).OnComplete(() =>
            {
                // The CanvasGroup can be destroyed while the tween is still pending.
                if (canvasGroup == null) return;

                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            });

            // The delay is applied only when positive, so a zero delay starts the fade at once.
            if (delay > 0.0f) tween.SetDelay(delay);

            _fadeTween = tween;
        }

        /// <summary>
        /// Fade this item's CanvasGroup to fully transparent.
        /// Optional delay enables staggered animations across multiple items.
        /// </summary>
        public void FadeOut(float duration, Ease ease, float delay = 0.0f)
        {
            if (canvasGroup == null) return;

            KillFade();

            // Input goes off immediately, and no completion callback turns it back on.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;

            TweenerCore<float, float, FloatOptions> tween = canvasGroup.DOFade(0.0f, duration).SetEase(ease);
            if (delay > 0.0f) tween.SetDelay(delay);

            _fadeTween = tween;
        }

        public void KillFade()
        {
            if (_fadeTween != null)
            {
                // Killing without completing skips FadeIn's OnComplete, so an interrupted item
                // keeps input disabled.
                _fadeTween.Kill(complete: false);
                _fadeTween = null;
            }
        }

        #endregion

        #region Callbacks

        protected virtual void HandleClick()
        {
            if (_owner != null)
                _owner.NotifySubButtonClicked(_index);
            // The owner is notified before the inspector event, which may already have started the
            // collapse.
            onItemClicked?.Invoke();
        }

        #endregion
    }
}
