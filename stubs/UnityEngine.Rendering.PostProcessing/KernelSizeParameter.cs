// Stand-in for UnityEngine.Rendering.PostProcessing.KernelSizeParameter (Post Processing Stack v2): a KernelSize setting.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }
}
