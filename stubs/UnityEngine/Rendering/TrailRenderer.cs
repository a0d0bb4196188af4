// Stand-in for UnityEngine.TrailRenderer (Unity engine): keeps the values set; rendering is inert.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool emitting { get; set; } = true;

        public void Clear() { }
    }
}
