// Stand-in for UnityEngine.CanvasGroup (Unity UI module): keeps alpha, interactable, blocksRaycasts and ignoreParentGroups; draws nothing.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
