// Stand-in for UnityEngine.Rendering.PostProcessing.AutoExposure (Post Processing Stack v2): keeps the values set; rendering is inert.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class AutoExposure : PostProcessEffectSettings
    {
        public Vector2Parameter filtering = new Vector2Parameter();
        public FloatParameter minLuminance = new FloatParameter();
        public FloatParameter maxLuminance = new FloatParameter();
        public EyeAdaptationParameter eyeAdaptation = new EyeAdaptationParameter();
        public FloatParameter keyValue = new FloatParameter();
        public FloatParameter speedUp = new FloatParameter();
        public FloatParameter speedDown = new FloatParameter();
    }
}
