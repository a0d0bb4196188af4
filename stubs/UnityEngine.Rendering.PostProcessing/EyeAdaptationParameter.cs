// Stand-in for UnityEngine.Rendering.PostProcessing.EyeAdaptationParameter (Post Processing Stack v2): a EyeAdaptation setting.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class EyeAdaptationParameter : ParameterOverride<EyeAdaptation> { }
}
