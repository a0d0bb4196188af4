using TMPro;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Sizes a bubble to its text: each frame the RectTransform takes the text's rect size plus
    /// padding, kept between minSize and maxSize.
    /// </summary>
    public class TMPResizer : MonoBehaviour
    {
        public TMP_Text text;
        public Vector2 padding;
        public Vector2 minSize = new Vector2(4f, 1f);
        public Vector2 maxSize = new Vector2(12f, 8f);

        private void LateUpdate()
        {
            var rect = transform as RectTransform;
            if (text == null || rect == null)
            {
                return;
            }

            var textRect = text.transform as RectTransform;
            var size = (textRect != null ? textRect.sizeDelta : Vector2.zero) + padding;
            rect.sizeDelta = new Vector2(Mathf.Clamp(size.x, minSize.x, maxSize.x), Mathf.Clamp(size.y, minSize.y, maxSize.y));
        }
    }
}
