// Stand-in for UnityEngine.Rendering.PostProcessing.ColorParameter (Post Processing Stack v2): a Color setting.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class ColorParameter : ParameterOverride<Color> { }
}
