// Stand-in for UnityEngine.Rendering.PostProcessing.BoolParameter (Post Processing Stack v2): a bool setting.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool> { }
}
