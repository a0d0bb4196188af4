/*
 * Holds a button's texture, label, button and scroll panel references. SetTexture shows an image
 * untinted and ends the loading indicator.
 */
using CyneRa.UI;
using UnityEngine;

namespace CyneRa.Common.Util
{
    public class OAuthButtonTemplate : MonoBehaviour
    {
        public UITexture texture;
        public UILabel displayText;
        public UIButton button;
        public UIPanel labelScrollerPanel;

        [SerializeField]
        private LoadingRotateUI loadingController;

        public void SetTexture(Texture2D tex)
        {
            texture.mainTexture = tex;
            texture.color = Color.white;
            loadingController.FinishLoading();
        }
    }
}
