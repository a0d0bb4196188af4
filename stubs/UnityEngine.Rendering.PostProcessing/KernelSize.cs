// Stand-in for UnityEngine.Rendering.PostProcessing.KernelSize (Post Processing Stack v2): depth of field blur sizes.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum KernelSize { Small, Medium, Large, VeryLarge }
}
