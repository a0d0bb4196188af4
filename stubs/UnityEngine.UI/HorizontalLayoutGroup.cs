// Stand-in for UnityEngine.UI.HorizontalLayoutGroup (Unity UI): keeps its spacing; layout passes are inert.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
    }
}
