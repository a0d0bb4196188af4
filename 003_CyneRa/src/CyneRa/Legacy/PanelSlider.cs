/*
 * Slides a panel between a showing and a hidden local position with DOTween, and tracks a
 * SlideState that callers query through IsVisible and WillBeVisible. Start must run first. It
 * takes the current position as one end and, if the other end is zero, offsets it along x by the
 * width of slidePanel3D's bounds. Every finished slide re-enables colour colliders for SlidePanel
 * objects and clears the shared bottomPanelVisible flag.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PanelSlider : MonoBehaviour
    {
        //0.25f doesn't look far enough in and 0.75f looks too far in
        public static float duration = 0.6f;

        public bool initiallyShowing = false;
        public Vector3 targetLocalPositionShowing;
        public Vector3 targetLocalPositionHidden;
        public SlideState currentState;
        public Collider panelCollider;
        [SerializeField] private GameObject hideButton;
        public static bool bottomPanelVisible = false;

        public bool IsVisible
        {
            // Still true during SlidingOut, unlike WillBeVisible.
            get { return currentState == SlideState.SlidingIn || currentState == SlideState.Showing || currentState == SlideState.SlidingOut; }
        }

        public bool WillBeVisible
        {
            get { return (currentState == SlideState.SlidingIn || currentState == SlideState.Showing); }
        }

        private void Start()
        {
            if (initiallyShowing == true)
            {
                // A panel that starts shown hides by moving one panel width toward +x.
                targetLocalPositionShowing = transform.localPosition;
                if (targetLocalPositionHidden == Vector3.zero) targetLocalPositionHidden = transform.localPosition + new Vector3(NGUIMath.CalculateRelativeWidgetBounds(ReferenceManagerStart.Instance.slidePanel3D.transform).size.x, 0, 0);
            }
            else
            {
                targetLocalPositionHidden = transform.localPosition;
                // The showing end is derived only when it was not set in the inspector.
                if (targetLocalPositionShowing == Vector3.zero) targetLocalPositionShowing = transform.localPosition - new Vector3(NGUIMath.CalculateRelativeWidgetBounds(ReferenceManagerStart.Instance.slidePanel3D.transform).size.x, 0, 0);
            }
        }

        public void Show()
        {
            // Completing a running tween fires its OnComplete. Calling Show during a slide-out
            // runs SlidOut, which sets Hidden and deactivates the object, so SetActive must come
            // after this line; a fresh slide-in then starts.
            transform.DOKill(true);
            gameObject.SetActive(true);
            if (currentState != SlideState.SlidingIn && currentState != SlideState.Showing)
            {
                currentState = SlideState.SlidingIn;
                transform.DOLocalMove(targetLocalPositionShowing, duration, false).SetEase(Ease.OutBounce).OnComplete(SlidIn);
            }
        }

        public void Hide()
        {
            // A running slide-in is completed through SlidIn first, so the slide-out starts from
            // Showing; a hidden panel is left untouched.
            transform.DOKill(true);
            if (currentState == SlideState.SlidingIn || currentState == SlideState.Showing)
            {
                currentState = SlideState.SlidingOut;
                transform.DOLocalMove(targetLocalPositionHidden, duration, false).SetEase(Ease.OutBack).OnComplete(SlidOut);
            }
        }

        public void SetVisible(bool visible)
        {
            if (visible) Show();
            else Hide();
        }

        private void SlidIn()
        {
            currentState = SlideState.Showing;
            PanelSlideFinished();
        }

        private void SlidOut()
        {
            currentState = SlideState.Hidden;
            PanelSlideFinished();
            gameObject.SetActive(false);
        }

        public void StartSliding()
        {
            if (hideButton != null)
            {
                // Registers this panel when it is about to open, and clears the registration only
                // if it still points here.
                if (!WillBeVisible)
                {
                    GenericEventHandler.Instance.visiblePanel = this;
                }
                else if (GenericEventHandler.Instance.visiblePanel == this)
                {
                    GenericEventHandler.Instance.visiblePanel = null;
                }
            }
            // Hidden or SlidingOut opens the panel; SlidingIn or Showing closes it.
            if (currentState == SlideState.Hidden || currentState == SlideState.SlidingOut) Show();
            else Hide();
        }

        private void PanelSlideFinished()
        {
            if (gameObject.name.Contains("SlidePanel")) ReferenceManagerStart.Instance.SetColourColliderState(true);
            bottomPanelVisible = false;
        }

        public void ForceHide()
        {
            // Hides through the hide button's own OnClick handlers, and only while that button is
            // active in the hierarchy.
            if (hideButton != null && hideButton.activeInHierarchy)
            {
                hideButton.SendMessage("OnClick");
            }
        }
    }
}
