// Stand-in for UnityEngine.EventSystems.RaycastResult (Unity UI): one object hit by a UI or physics raycast.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance { get; set; }
        public int index { get; set; }
        public Vector3 worldPosition { get; set; }
        public Vector3 worldNormal { get; set; }
        public Vector2 screenPosition { get; set; }
        public bool isValid { get { return module != null && gameObject != null; } }
    }
}
