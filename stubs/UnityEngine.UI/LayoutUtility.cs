// Stand-in for UnityEngine.UI.LayoutUtility (Unity UI): there is no layout pass, so the preferred height is a LayoutElement's when set, else the rect's height.
namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        public static float GetPreferredHeight(RectTransform rect)
        {
            var element = rect.GetComponent<LayoutElement>();
            if (element != null && element.preferredHeight >= 0f) return element.preferredHeight;
            return rect.rect.height;
        }
    }
}
