/*
 * Plays one DOTween animation on this object's transform or canvas group, started from Awake,
 * Start or OnEnable according to trigger. RunTween picks the tween from tweenType: rotations loop
 * forever, adding value each loop, while MoveY and FadeIn run once toward value, optionally first
 * jumping to initialValue. With killOnDisable set, OnDisable completes and kills those tweens, so
 * a later OnEnable trigger starts from the finished state.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AutoTween : MonoBehaviour
    {
        public enum Trigger
        {
            Awake,
            Start,
            OnEnable,
        }

        public enum TweenType
        {
            RotateX,
            RotateY,
            RotateZ,
            ScaleX,
            ScaleY,
            ScaleZ,
            Scale,
            MoveY,
            FadeIn,
        }

        public Trigger trigger;
        public TweenType tweenType;
        public Ease ease;
        public float duration;
        /// <summary>
        /// Degrees added on each loop for rotations, the target local Y for MoveY, and the target
        /// alpha for FadeIn.
        /// </summary>
        public float value;
        public float delay;
        public bool killOnDisable;

        [UnityEngine.Tooltip("If you're fading in, a canvas group must be set")]
        public CanvasGroup canvasGroup;
        /// <summary>
        /// -1 is the "unset" marker: the current local Y or alpha is kept. Any other value is
        /// applied right before MoveY or FadeIn starts, so -1 itself can't be used as a start
        /// value.
        /// </summary>
        public float initialValue = -1;

        private void Awake()
        {
            // Destroy only takes effect at the end of the frame, so the component is also disabled
            // and Awake returns early; no trigger then reaches the null canvasGroup.
            if (tweenType == TweenType.FadeIn && canvasGroup == null)
            {
                Debug.LogError($"Auto tween on {transform.name} needs a canvasGroup (neccessary for FadeIn type tweens)");
                Destroy(this);
                enabled = false;
                return;
            }
            if (trigger == Trigger.Awake)
            {
                RunTween();
            }
        }

        private void Start()
        {
            if (trigger == Trigger.Start)
            {
                RunTween();
            }
        }

        private void OnEnable()
        {
            // Runs on every enable, not just the first, so each re-enable starts another tween.
            if (trigger == Trigger.OnEnable)
            { 
                RunTween(); 
            }
        }

        private void OnDisable()
        {
            if (killOnDisable)
            {
                // Kills tweens whose target is the transform or the canvas group and completes
                // them first.
                transform.DOKill(true);
                if (canvasGroup != null)
                {
                    canvasGroup.DOKill(true);
                }
            }
        }

        private void RunTween()
        {
            switch (tweenType)
            {
                case TweenType.RotateX:
                case TweenType.RotateY:
                case TweenType.RotateZ:
                    // Builds a unit axis from the chosen type: RotateY gives (0, 1, 0), so a value
                    // of 90 turns the object 90 degrees about local Y.
                    Vector3 eulers = new Vector3(tweenType == TweenType.RotateX ? 1 : 0, tweenType == TweenType.RotateY ? 1 : 0, tweenType == TweenType.RotateZ ? 1 : 0);
                    // SetRelative makes the angle an offset from the current rotation. With -1
                    // loops and LoopType.Incremental, it keeps adding the offset forever: 90, 180,
                    // 270 and so on.
                    transform.DOLocalRotate(eulers * value, duration).SetRelative().SetLoops(-1, LoopType.Incremental).SetEase(ease).SetDelay(delay);
                    break;

                case TweenType.MoveY:
                    // Only a non-default initialValue snaps the local Y before moving, keeping X
                    // and Z as they are.
                    if (initialValue != -1)
                    {
                        transform.localPosition = new Vector3(transform.localPosition.x, initialValue, transform.localPosition.z);
                    }
                    transform.DOLocalMoveY(value, duration).SetEase(ease).SetDelay(delay);
                    break;

                case TweenType.FadeIn:
                    if (initialValue != -1)
                    {
                        // Sets the starting alpha. For example, 0 with a value of 1 fades from
                        // invisible to fully opaque.
                        canvasGroup.alpha = initialValue;
                    }
                    canvasGroup.DOFade(value, duration).SetEase(ease).SetDelay(delay);
                    break;
            }
        }
    }
}
