// Stand-in for UnityEngine.UI.VerticalLayoutGroup (Unity UI): layout passes are inert.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutVertical() { }
    }
}
