// Stand-in for UnityEngine.Rendering.PostProcessing.Bloom (Post Processing Stack v2): keeps the values set; rendering is inert.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class Bloom : PostProcessEffectSettings
    {
        /// <summary>
        /// No starting values here; the package starts threshold at 1, diffusion 7.
        /// </summary>
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter threshold = new FloatParameter();
        public FloatParameter softKnee = new FloatParameter();
        public FloatParameter clamp = new FloatParameter();
        public FloatParameter diffusion = new FloatParameter();
        public FloatParameter anamorphicRatio = new FloatParameter();
        public ColorParameter color = new ColorParameter();
        public BoolParameter fastMode = new BoolParameter();
    }
}
