// Stand-in for UnityEngine.UI.VerticalLayoutGroup (Unity UI): measures its children's preferred height; children are not moved.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
        public float preferredHeight { get; private set; }

        public virtual void CalculateLayoutInputHorizontal() { }

        /// <summary>Sums the active children's heights (a LayoutElement's preferredHeight when set, else the rect height) and the spacing between them into preferredHeight.</summary>
        public virtual void CalculateLayoutInputVertical()
        {
            float height = 0f;
            int count = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                var element = child.GetComponent<LayoutElement>();
                var rect = child as RectTransform;
                height += element != null && element.preferredHeight >= 0f ? element.preferredHeight : rect != null ? rect.rect.height : 0f;
                count++;
            }
            preferredHeight = height + spacing * Mathf.Max(0, count - 1);
        }
        public virtual void SetLayoutVertical() { }
    }
}
