// Stand-in for UnityEngine.Rendering.PostProcessing.FloatParameter (Post Processing Stack v2): a float setting.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float> { }
}
