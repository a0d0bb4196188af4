// Stand-in for UnityEngine.Rendering.PostProcessing.GradingModeParameter (Post Processing Stack v2): a GradingMode setting.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class GradingModeParameter : ParameterOverride<GradingMode> { }
}
