// Stand-in for UnityEngine.UI.ContentSizeFitter (Unity UI): layout passes are inert.
namespace UnityEngine.UI
{
    public class ContentSizeFitter : MonoBehaviour
    {
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
}
