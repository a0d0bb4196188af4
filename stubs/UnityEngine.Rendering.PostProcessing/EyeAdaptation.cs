// Stand-in for UnityEngine.Rendering.PostProcessing.EyeAdaptation (Post Processing Stack v2): auto exposure adaptation types.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum EyeAdaptation { Progressive, Fixed }
}
