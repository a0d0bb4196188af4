// Stand-in for UnityEngine.Rendering.PostProcessing.ColorGrading (Post Processing Stack v2): keeps the values set; rendering is inert.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        /// <summary>
        /// No starting values here; the package starts gradingMode at HighDefinitionRange, the
        /// same-channel mixers at 100 and colorFilter white.
        /// </summary>
        public GradingModeParameter gradingMode = new GradingModeParameter();
        public FloatParameter temperature = new FloatParameter();
        public FloatParameter tint = new FloatParameter();
        public ColorParameter colorFilter = new ColorParameter();
        public FloatParameter hueShift = new FloatParameter();
        public FloatParameter saturation = new FloatParameter();
        public FloatParameter brightness = new FloatParameter();
        public FloatParameter contrast = new FloatParameter();
        public FloatParameter mixerRedOutRedIn = new FloatParameter();
        public FloatParameter mixerRedOutGreenIn = new FloatParameter();
        public FloatParameter mixerRedOutBlueIn = new FloatParameter();
        public FloatParameter mixerGreenOutRedIn = new FloatParameter();
        public FloatParameter mixerGreenOutGreenIn = new FloatParameter();
        public FloatParameter mixerGreenOutBlueIn = new FloatParameter();
        public FloatParameter mixerBlueOutRedIn = new FloatParameter();
        public FloatParameter mixerBlueOutGreenIn = new FloatParameter();
        public FloatParameter mixerBlueOutBlueIn = new FloatParameter();
    }
}
