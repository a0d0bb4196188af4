// Stand-in for UnityEngine.Rendering.PostProcessing.Vector2Parameter (Post Processing Stack v2): a Vector2 setting.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class Vector2Parameter : ParameterOverride<Vector2> { }
}
