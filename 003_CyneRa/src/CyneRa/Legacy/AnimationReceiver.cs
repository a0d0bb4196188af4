/*
 * Two end-of-animation handlers that hide the shared highlight on SelectedGalleryItem and clear
 * its texture; one also removes the my-designs tab's UIPanel, the other turns off hero-only mode
 * on HomeMenu.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AnimationReceiver : MonoBehaviour
    {
        public void MyDesignsAnimationFinished()
        {
            UIPanel myDesignsDefaultPanel = HomeMenu.Instance.myDesignsTab.gameObject.GetComponent<UIPanel>();
            // GetComponent returns null when the tab has no UIPanel, so the panel is destroyed
            // only if present.
            if(myDesignsDefaultPanel != null)
            {
                Destroy(myDesignsDefaultPanel);
            }

            SelectedGalleryItem.Instance.myDesignsHighlight.SetActive(false);
            SelectedGalleryItem.Instance.myDesignsHighlightTexture.mainTexture = null;
        }
        public void MyDesignsToHeroAnimationFinished()
        {
            SelectedGalleryItem.Instance.myDesignsHighlight.SetActive(false);
            SelectedGalleryItem.Instance.myDesignsHighlightTexture.mainTexture = null;
            // Passing false turns hero-only mode off.
            HomeMenu.Instance.ToggleHeroOnly(false);
        }
    }
}
