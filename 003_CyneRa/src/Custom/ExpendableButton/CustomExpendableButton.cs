using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Custom.ExpendableButton
{
    /// <summary>
    /// Reusable toggling button that hosts a small set of vertical sub-buttons.
    ///
    /// Architecture:
    ///   - Sub-button fade tweens animate their OWN CanvasGroup, so the
    ///     <see cref="expandedContentCanvasGroup"/> stays at static alpha during expand.
    ///   - The expanded height is measured from the <see cref="VerticalLayoutGroup"/> on
    ///     <see cref="expandedContentRoot"/> and tweened through
    ///     <see cref="expandedContentLayoutElement"/>'s preferredHeight.
    ///   - Collapsing restores the icon, its layout slot and hides the expanded panel.
    /// </summary>
    public class CustomExpendableButton : MonoBehaviour
    {
        public enum State { Collapsed, Expanding, Expanded, Collapsing }

        [Header("Core Components")]
        [Tooltip("Button on the root that triggers expansion when collapsed.")]
        public Button rootButton;

        [Tooltip("Optional button shown while expanded (the brown collapse arrow). Clicking it collapses this expandable and raises OnHideButtonClicked so the toolbar can also close its side panel and drop the FSM back to its default state. Leave null on groups that should only be collapsible by switching to another group.")]
        public Button hideButton;

        [Tooltip("CanvasGroup wrapping the original icon shown in the collapsed state.")]
        public CanvasGroup iconCanvasGroup;

        [Tooltip("Optional. LayoutElement on the icon (or icon wrapper) whose preferredHeight is animated to 0 when expanding, so the sub-buttons fill the entire panel from the top. Leave null to keep the icon's layout slot visible (icon just fades). The inspector-serialized preferredHeight is captured at Awake as the natural collapsed height.")]
        public LayoutElement iconLayoutElement;

        [Tooltip("Sub-buttons shown after expansion. Order = top-to-bottom display order.")]
        public List<CustomExpendableButtonItem> subButtons = new List<CustomExpendableButtonItem>();

        [Tooltip("Root RectTransform of the panel that holds the sub-buttons.")]
        public RectTransform expandedContentRoot;

        [Tooltip("CanvasGroup on the expanded panel (used to block raycasts during animation).")]
        public CanvasGroup expandedContentCanvasGroup;

        [Tooltip("LayoutElement on the expanded panel whose preferredHeight is animated. If null, the panel still toggles via SetActive but the height will pop instead of animate.")]
        public LayoutElement expandedContentLayoutElement;

        [Header("Settings - Fade")]
        [Tooltip("Duration of the icon fade and of each sub-button fade segment.")]
        public float fadeDuration = 0.18f;

        [Tooltip("Stagger between consecutive sub-button fades, expressed as a fraction of fadeDuration.")]
        [Range(0.0f, 1.0f)]
        public float subButtonStaggerRatio = 0.35f;

        [Tooltip("Easing curve used by the fade tweens.")]
        public Ease fadeEase = Ease.OutQuad;

        [Header("Settings - Height")]
        [Tooltip("Duration of the panel height grow / shrink animation.")]
        public float heightDuration = 0.22f;

        [Tooltip("Easing curve used by the height tween.")]
        public Ease heightEase = Ease.OutCubic;

        [Header("Settings - Behavior")]
        [Tooltip("If true, clicking any sub-button automatically collapses back to the original button.")]
        public bool autoCollapseOnSubButtonClick = true;

        /// <summary>Fires when expansion completes.</summary>
        public Action OnExpanded;

        /// <summary>Fires when collapse completes.</summary>
        public Action OnCollapsed;

        /// <summary>Fires when any sub-button is clicked, with the clicked index.</summary>
        public Action<int> OnSubButtonClicked;

        /// <summary>Fires when the dedicated <see cref="hideButton"/> is clicked, after this expandable has started collapsing. Parent controllers can subscribe to close their side panel.</summary>
        public Action OnHideButtonClicked;

        protected State _state = State.Collapsed;
        protected Coroutine _stateCoroutine;
        protected Tween _iconTween;
        protected Tween _heightTween;
        protected Tween _iconHeightTween;

        // Captured at Awake from the iconLayoutElement's serialized preferredHeight, so we can
        // shrink the icon's layout slot to 0 during expand and restore it later.
        protected float _iconNaturalHeight;

        public State CurrentState { get { return _state; } }
        public bool IsExpanded { get { return _state == State.Expanded; } }
        public bool IsAnimating { get { return _state == State.Expanding || _state == State.Collapsing; } }

        #region Lifecycle

        protected virtual void Awake()
        {
            if (rootButton != null)
                rootButton.onClick.AddListener(OnRootButtonClicked);

            if (hideButton != null)
                hideButton.onClick.AddListener(OnHideButtonClickedInternal);

            // The serialized preferredHeight is read once, here, as the collapsed slot height; a
            // negative value is kept as is (-1 means unset in LayoutElement).
            if (iconLayoutElement != null)
                _iconNaturalHeight = iconLayoutElement.preferredHeight;

            for (int i = 0; i < subButtons.Count; i++)
            {
                if (subButtons[i] == null)
                    continue;

                // The list position becomes the index reported by OnSubButtonClicked, and null
                // entries keep their slot number.
                subButtons[i].Initialize(this, i);
            }

            // Every play session starts collapsed, whatever state the scene was saved in.
            ApplyCollapsedStateImmediate();
        }

        protected virtual void OnDestroy()
        {
            if (rootButton != null)
                rootButton.onClick.RemoveListener(OnRootButtonClicked);

            if (hideButton != null)
                hideButton.onClick.RemoveListener(OnHideButtonClickedInternal);

            // Tweens are killed so nothing keeps writing to destroyed components after teardown.
            StopAllAnimations();
        }

        protected virtual void OnHideButtonClickedInternal()
        {
            // Collapse starts before the event fires, so subscribers see the state as Collapsing
            // and not Expanded.
            ResetToInitial(instant: false);
            OnHideButtonClicked?.Invoke();
        }

        #endregion

        #region Public API

        /// <summary>Toggle between collapsed and expanded.</summary>
        public virtual void Toggle(bool instant = false)
        {
            // A collapsing control counts as closed here, so toggling mid-collapse reopens it from
            // where it is.
            if (_state == State.Collapsed || _state == State.Collapsing)
                Expand(instant);
            else
                ResetToInitial(instant);
        }

        public virtual void Expand(bool instant = false)
        {
            // Re-entering an expanded or expanding state is a no-op unless instant is set; in that
            // case it snaps to the final layout.
            if (_state == State.Expanded || _state == State.Expanding)
            {
                if (instant) ApplyExpandedStateImmediate();
                return;
            }

            // Kills any in-flight collapse first, so the expand routine reads the mid-flight
            // height and alphas as its starting point.
            StopAllAnimations();

            if (instant)
                ApplyExpandedStateImmediate();
            else
                _stateCoroutine = StartCoroutine(ExpandRoutine());
        }

        public virtual void ResetToInitial(bool instant = false)
        {
            // Same guard as Expand: a second collapse request leaves the running collapse alone
            // unless an instant snap is asked for.
            if (_state == State.Collapsed || _state == State.Collapsing)
            {
                if (instant) ApplyCollapsedStateImmediate();
                return;
            }

            StopAllAnimations();

            if (instant)
                ApplyCollapsedStateImmediate();
            else
                _stateCoroutine = StartCoroutine(CollapseRoutine());
        }

        public virtual void ApplyCollapsedStateImmediate()
        {
            // Stopping first keeps a running tween from overwriting the snapped values on its next
            // update.
            StopAllAnimations();

            if (iconCanvasGroup != null)
            {
                iconCanvasGroup.alpha = 1.0f;
                iconCanvasGroup.blocksRaycasts = true;
                iconCanvasGroup.interactable = true;
            }

            if (iconLayoutElement != null)
                iconLayoutElement.preferredHeight = _iconNaturalHeight;

            for (int i = 0; i < subButtons.Count; i++)
            {
                var item = subButtons[i];
                if (item == null) continue;

                item.SetAlphaImmediate(0.0f);
                if (item.highlight != null) item.highlight.SetActive(false);
            }

            if (expandedContentLayoutElement != null)
                expandedContentLayoutElement.preferredHeight = 0.0f;

            if (expandedContentCanvasGroup != null)
            {
                // The panel's own alpha always stays 1; visibility is carried by the item alphas
                // and by SetActive.
                expandedContentCanvasGroup.alpha = 1.0f;
                expandedContentCanvasGroup.blocksRaycasts = false;
            }

            if (expandedContentRoot != null && expandedContentRoot.gameObject.activeSelf)
                expandedContentRoot.gameObject.SetActive(false);

            if (rootButton != null)
                rootButton.interactable = true;

            _state = State.Collapsed;
            RebuildLayout();
        }

        public virtual void ApplyExpandedStateImmediate()
        {
            StopAllAnimations();

            if (expandedContentRoot != null && !expandedContentRoot.gameObject.activeSelf)
                expandedContentRoot.gameObject.SetActive(true);

            // Icon's layout slot would still reserve its home space (slot != graphic size),
            // so the panel's actual layout would be icon + sub-buttons. Zero the slot for
            // immediate icon hide so the panel reports just the sub-buttons.
            if (iconLayoutElement != null)
                iconLayoutElement.preferredHeight = 0.0f;

            float targetHeight = ComputeExpandedTargetHeight();

            if (expandedContentLayoutElement != null)
                expandedContentLayoutElement.preferredHeight = targetHeight;

            if (iconCanvasGroup != null)
            {
                iconCanvasGroup.alpha = 0.0f;
                iconCanvasGroup.blocksRaycasts = false;
                iconCanvasGroup.interactable = false;
            }

            for (int i = 0; i < subButtons.Count; i++)
            {
                var item = subButtons[i];
                if (item != null)
                    item.SetAlphaImmediate(1.0f);
            }

            if (expandedContentCanvasGroup != null)
            {
                expandedContentCanvasGroup.alpha = 1.0f;
                expandedContentCanvasGroup.blocksRaycasts = true;
            }

            if (rootButton != null)
                rootButton.interactable = false;

            _state = State.Expanded;
            RebuildLayout();
        }

        #endregion

        #region Internal hooks used by the item

        internal void NotifySubButtonClicked(int index)
        {
            OnSubButtonClicked?.Invoke(index);

            // This runs after the event, so listeners see the expanded state at the moment of the
            // click.
            if (autoCollapseOnSubButtonClick)
                ResetToInitial();
        }

        #endregion

        #region Expand / Collapse routines

        protected virtual void OnRootButtonClicked()
        {
            // While Collapsing, treat root click as "reopen" so the user can recover.
            if (_state == State.Collapsed || _state == State.Collapsing)
                Expand(instant: false);
        }

        protected virtual IEnumerator ExpandRoutine()
        {
            _state = State.Expanding;

            if (rootButton != null) rootButton.interactable = false;

            if (expandedContentRoot != null && !expandedContentRoot.gameObject.activeSelf)
                expandedContentRoot.gameObject.SetActive(true);

            if (expandedContentCanvasGroup != null)
            {
                expandedContentCanvasGroup.alpha = 1.0f;
                expandedContentCanvasGroup.blocksRaycasts = false;
            }

            // Measure the natural height explicitly from the child VLG and then drive it
            // via the LayoutElement.
            float targetHeight = ComputeExpandedTargetHeight();
            float currentHeight = expandedContentLayoutElement != null
                ? expandedContentLayoutElement.preferredHeight
                : 0.0f;

            // Scale durations by remaining distance: an in-flight rapid toggle only travels
            // a fraction of the panel height, so animating it over the full duration would
            // be perceptibly slower than the icon's own fade.
            float heightDur = targetHeight > 0.0001f && expandedContentLayoutElement != null
                ? heightDuration * Mathf.Clamp01((targetHeight - currentHeight) / targetHeight)
                : 0.0f;

            float iconAlpha = iconCanvasGroup != null ? iconCanvasGroup.alpha : 0.0f;
            // Icon fade time is proportional to the alpha still left to lose, so an icon already
            // at 0.5 fades in 0.09s instead of 0.18s.
            float iconFadeDur = fadeDuration * iconAlpha;

            // The icon fades out while the panel grows beneath it.
            if (iconCanvasGroup != null)
            {
                iconCanvasGroup.blocksRaycasts = false;
                iconCanvasGroup.interactable = false;

                if (iconFadeDur > 0.0001f)
                    _iconTween = iconCanvasGroup.DOFade(0.0f, iconFadeDur).SetEase(fadeEase);
                else
                    iconCanvasGroup.alpha = 0.0f;
            }

            if (expandedContentLayoutElement != null)
            {
                if (heightDur > 0.0001f)
                {
                    _heightTween = DOTween.To(
                            () => expandedContentLayoutElement.preferredHeight,
                            v => expandedContentLayoutElement.preferredHeight = v,
                            targetHeight,
                            heightDur)
                        .SetEase(heightEase);
                }
                else
                {
                    expandedContentLayoutElement.preferredHeight = targetHeight;
                }
            }

            // Shrink the icon's layout slot in parallel with the content growth.
            if (iconLayoutElement != null && Mathf.Abs(iconLayoutElement.preferredHeight) > 0.0001f)
            {
                if (heightDur > 0.0001f)
                {
                    _iconHeightTween = DOTween.To(
                            () => iconLayoutElement.preferredHeight,
                            v => iconLayoutElement.preferredHeight = v,
                            0.0f,
                            heightDur)
                        .SetEase(heightEase);
                }
                else
                {
                    iconLayoutElement.preferredHeight = 0.0f;
                }
            }

            // Sub-button fades use THEIR OWN CanvasGroups. Stagger by index; each item's
            // own duration scales by remaining alpha so a restart doesn't take fadeDuration
            // to recover from a near-complete retreat.
            float stagger = Mathf.Max(0.0f, fadeDuration * subButtonStaggerRatio);
            float maxSubEnd = 0.0f;

            for (int i = 0; i < subButtons.Count; i++)
            {
                var item = subButtons[i];
                if (item == null) continue;

                float currentAlpha = item.CurrentAlpha;
                float itemDur = fadeDuration * (1.0f - currentAlpha);
                if (itemDur < 0.0001f) continue;

                // With the defaults, stagger is 0.18 * 0.35 = 0.063s, so item 2 starts at 0.126s
                // and, from alpha 0, ends at 0.306s.
                float itemDelay = i * stagger;
                item.FadeIn(itemDur, fadeEase, delay: itemDelay);
                maxSubEnd = Mathf.Max(maxSubEnd, itemDelay + itemDur);
            }

            // Wait for the longest tween — content height OR sub-button stagger end — so we
            // don't fire OnExpanded before the last sub-button has actually become visible.
            float waitSeconds = Mathf.Max(heightDur, iconFadeDur);
            waitSeconds = Mathf.Max(waitSeconds, maxSubEnd);
            if (waitSeconds > 0.0f)
                yield return new WaitForSeconds(waitSeconds);

            if (expandedContentCanvasGroup != null)
                expandedContentCanvasGroup.blocksRaycasts = true;

            _state = State.Expanded;
            // Clearing the handle after completion keeps StopAllAnimations from stopping a
            // coroutine that has already finished.
            _stateCoroutine = null;
            OnExpanded?.Invoke();
        }

        protected virtual IEnumerator CollapseRoutine()
        {
            _state = State.Collapsing;

            if (expandedContentCanvasGroup != null)
                expandedContentCanvasGroup.blocksRaycasts = false;

            // Scale the duration with the actual remaining distance.
            float targetHeight = ComputeExpandedTargetHeight();
            float currentHeight = expandedContentLayoutElement != null
                ? expandedContentLayoutElement.preferredHeight
                : 0.0f;
            float heightDur = targetHeight > 0.0001f && expandedContentLayoutElement != null
                ? heightDuration * Mathf.Clamp01(currentHeight / targetHeight)
                : 0.0f;

            float iconAlpha = iconCanvasGroup != null ? iconCanvasGroup.alpha : 1.0f;
            // Icon fades back over the alpha it still lacks; an icon already fully visible snaps
            // and adds no wait.
            float iconFadeDur = fadeDuration * (1.0f - iconAlpha);

            // Reverse stagger: last sub-button retreats first. Each item's duration scales
            // with the alpha it still has.
            float stagger = Mathf.Max(0.0f, fadeDuration * subButtonStaggerRatio);
            float maxSubEnd = 0.0f;
            int retreatCount = 0;

            for (int i = subButtons.Count - 1; i >= 0; i--)
            {
                var item = subButtons[i];
                if (item == null) continue;

                float currentAlpha = item.CurrentAlpha;
                float itemDur = fadeDuration * currentAlpha;
                // Skip the highlight cleanup for items that never became visible (stale
                // FadeIn interrupted before showing anything) — those aren't retreating.
                if (itemDur < 0.0001f) continue;

                // The delay counts only the items that actually retreat, so skipped invisible
                // items leave no gap in the reverse stagger.
                float itemDelay = retreatCount * stagger;
                item.FadeOut(itemDur, fadeEase, delay: itemDelay);
                maxSubEnd = Mathf.Max(maxSubEnd, itemDelay + itemDur);
                retreatCount++;

                if (item.highlight != null)
                    item.highlight.SetActive(false);
            }

            // Drive panel height back to 0. Starting from the current preferredHeight (which
            // is already proportional to how open the panel was) so a mid-flight restart
            // shrinks from where it is, not from the originally targeted height.
            if (expandedContentLayoutElement != null)
            {
                if (heightDur > 0.0001f)
                {
                    _heightTween = DOTween.To(
                            () => expandedContentLayoutElement.preferredHeight,
                            v => expandedContentLayoutElement.preferredHeight = v,
                            0.0f,
                            heightDur)
                        .SetEase(heightEase);
                }
                else
                {
                    expandedContentLayoutElement.preferredHeight = 0.0f;
                }
            }

            // Restore the icon's layout slot in parallel with the panel shrink, then bring
            // the icon back via its own alpha.
            if (iconLayoutElement != null && Mathf.Abs(iconLayoutElement.preferredHeight - _iconNaturalHeight) > 0.0001f)
            {
                if (heightDur > 0.0001f)
                {
                    _iconHeightTween = DOTween.To(
                            () => iconLayoutElement.preferredHeight,
                            v => iconLayoutElement.preferredHeight = v,
                            _iconNaturalHeight,
                            heightDur)
                        .SetEase(heightEase);
                }
                else
                {
                    iconLayoutElement.preferredHeight = _iconNaturalHeight;
                }
            }

            if (iconCanvasGroup != null && iconFadeDur > 0.0001f)
                _iconTween = iconCanvasGroup.DOFade(1.0f, iconFadeDur).SetEase(fadeEase);
            else if (iconCanvasGroup != null)
                iconCanvasGroup.alpha = 1.0f;

            float waitSeconds = Mathf.Max(heightDur, iconFadeDur);
            waitSeconds = Mathf.Max(waitSeconds, maxSubEnd);
            if (waitSeconds > 0.0f)
                yield return new WaitForSeconds(waitSeconds);

            if (iconCanvasGroup != null)
            {
                iconCanvasGroup.blocksRaycasts = true;
                iconCanvasGroup.interactable = true;
            }

            // The panel is deactivated only after every fade has finished, so none of them is cut
            // off.
            if (expandedContentRoot != null)
                expandedContentRoot.gameObject.SetActive(false);

            if (rootButton != null) rootButton.interactable = true;

            _state = State.Collapsed;
            _stateCoroutine = null;
            OnCollapsed?.Invoke();
        }

        protected void StopAllAnimations()
        {
            if (_stateCoroutine != null)
            {
                StopCoroutine(_stateCoroutine);
                _stateCoroutine = null;
            }

            // Kill(false) leaves values where they are, and the next routine resumes from that
            // partial state.
            if (_iconTween != null) { _iconTween.Kill(false); _iconTween = null; }
            if (_heightTween != null) { _heightTween.Kill(false); _heightTween = null; }
            if (_iconHeightTween != null) { _iconHeightTween.Kill(false); _iconHeightTween = null; }

            for (int i = 0; i < subButtons.Count; i++)
            {
                if (subButtons[i] != null) subButtons[i].KillFade();
            }
        }

        #endregion

        #region Internal helpers

        /// <summary>
        /// Computes the natural height of the expanded content by measuring the panel's
        /// child VLG. If the content root has no VLG, we return 0.
        /// </summary>
        protected virtual float ComputeExpandedTargetHeight()
        {
            if (expandedContentRoot == null)
                return 0.0f;

            VerticalLayoutGroup layout = expandedContentRoot.GetComponent<VerticalLayoutGroup>();
            // Without a VerticalLayoutGroup the target is 0, so expand and collapse snap instead
            // of animating.
            if (layout == null)
                return 0.0f;

            // The layout inputs are recalculated right now, so the measurement does not wait for
            // the next canvas layout pass.
            layout.CalculateLayoutInputHorizontal();
            layout.CalculateLayoutInputVertical();

            return Mathf.Max(0.0f, layout.preferredHeight);
        }

        /// <summary>
        /// Force the surrounding layout to capture our new sizing immediately, so subsequent
        /// animations don't read pre-toggle values.
        /// </summary>
        protected void RebuildLayout()
        {
            // If the root is not a RectTransform, no rebuild happens.
            RectTransform rt = transform as RectTransform;
            if (rt != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }

        #endregion
    }
}
