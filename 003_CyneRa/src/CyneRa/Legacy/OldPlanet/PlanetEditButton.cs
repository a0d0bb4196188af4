/*
 * Switches a button between play and edit looks by tweening the circle text's scale and the image
 * colours, and by swapping the icon. Index 0 of each colour and sprite array is the play look and
 * index 1 the edit look, so each array needs at least two entries. Running tweens are killed
 * first, so a swap started mid-animation takes over.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy.OldPlanet
{
    public class PlanetEditButton : MonoBehaviour
    {
        public TextProOnACircle textProOnACircle;
        public float swapDuration;
        public Ease swapEase;
        public Image backgroundImage;
        public Image stripeImage;
        public Image iconImage;

        public float circleMaxRadius;
        public float circleMinRadius;
        
        public Color[] backgroundColours;
        public Color[] stripeColours;
        public Sprite[] iconImages;

        public void SwapToPlay()
        {
            KillTweens();
            textProOnACircle.gameObject.SetActive(true);
            // Scales back to 1 with swapEase after the circle text is shown.
            textProOnACircle.transform.DOScale(1, swapDuration).SetEase(swapEase);
            backgroundImage.DOColor(backgroundColours[0], swapDuration);
            stripeImage.DOColor(stripeColours[0], swapDuration);

            iconImage.sprite = iconImages[0];
        }

        public void SwapToEdit()
        {
            KillTweens();
            // Shrinks the circle text to a uniform scale of circleMinRadius using the default
            // ease; the text stays active.
            textProOnACircle.transform.DOScale(circleMinRadius, swapDuration);
            backgroundImage.DOColor(backgroundColours[1], swapDuration);
            stripeImage.DOColor(stripeColours[1], swapDuration);

            iconImage.sprite = iconImages[1];
        }

        private void DisableCircleText()
        {
            textProOnACircle.gameObject.SetActive(false);
        }

        private void KillTweens()
        {
            // Kills tweens on this transform, the circle text transform and the two images.
            transform.DOKill();
            textProOnACircle.transform.DOKill();
            backgroundImage.DOKill();
            stripeImage.DOKill();
        }
    }
}
