// Stand-in for UnityEngine.Rendering.PostProcessing.GradingMode (Post Processing Stack v2): colour grading modes.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum GradingMode { LowDefinitionRange, HighDefinitionRange, External }
}
