// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity UI): keeps its cell size and spacing; layout passes are inert.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }
}
