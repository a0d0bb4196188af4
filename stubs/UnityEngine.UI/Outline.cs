// Stand-in for UnityEngine.UI.Outline (Unity UI): keeps its effect colour and distance; nothing is drawn.
namespace UnityEngine.UI
{
    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
