/*
 * Sets a RectTransform's edge offsets from its anchors by giving left, top, right and bottom
 * insets.
 */
using UnityEngine;

namespace CyneRa.Extensions
{
    public static class UIExtensions
    {
        public static void SetRect(this RectTransform trs, float left, float top, float right, float bottom)
        {
            trs.offsetMin = new Vector2(left, bottom);
            // Both values are negated so that positive right and top values move those edges
            // inward.
            trs.offsetMax = new Vector2(-right, -top);
        }
    }
}
