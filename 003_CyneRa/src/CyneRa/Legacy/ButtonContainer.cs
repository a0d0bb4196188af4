using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    /// <summary>
    /// A picture button's parts: the image that shows a downloaded picture and the loading
    /// indicator shown until it arrives (SocialManager.GetCoverPicture fills it).
    /// </summary>
    public class ButtonContainer : MonoBehaviour
    {
        public RawImage iconImage;
        public GameObject loading;
    }
}
