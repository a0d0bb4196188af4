// Stand-in for UnityEngine.Projector (Unity engine): keeps its material and size; not rendered.
namespace UnityEngine
{
    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public bool orthographic { get; set; }
    }
}
