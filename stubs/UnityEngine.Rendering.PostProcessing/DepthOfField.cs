// Stand-in for UnityEngine.Rendering.PostProcessing.DepthOfField (Post Processing Stack v2): keeps the values set; rendering is inert.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter();
        public FloatParameter aperture = new FloatParameter();
        public FloatParameter focalLength = new FloatParameter();
        public KernelSizeParameter kernelSize = new KernelSizeParameter();
    }
}
