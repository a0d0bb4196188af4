/*
 * Flips ShapeManager's proportional-scale option when clicked and animates the flip transform to
 * match: 180 degrees about Y when the option becomes on and 0 when it becomes off, eased over
 * duration seconds. Set snaps the rotation to the current option without animating. Both stop
 * running tweens first.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ResizeSwap : MonoBehaviour
    {
        public Transform flip;
        public float duration = 0.5f;
        public Transform swapButtonTrans;
        public UISprite[] validHelpButtons;

        public void Clicked()
        {
            var current = ShapeManager.Instance.GetOptionScaleProportional();

            ShapeManager.Instance.SetScaleMode(!current, true);
            StopTweens();

            var vec3 = Vector3.up * (!current ? 180f : 0f);
            flip.DOLocalRotate(vec3, duration).SetEase(Ease.OutCubic);
        }

        public void Set()
        {
            StopTweens();
            var current = ShapeManager.Instance.GetOptionScaleProportional();
            var vec3 = Vector3.up * (current ? 180f : 0f);

            flip.transform.localEulerAngles = vec3;
        }

        public void StopTweens()
        {
            flip.DOKill();
        }
    }
}
