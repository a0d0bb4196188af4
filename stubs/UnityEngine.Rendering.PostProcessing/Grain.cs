// Stand-in for UnityEngine.Rendering.PostProcessing.Grain (Post Processing Stack v2): keeps the values set; rendering is inert.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class Grain : PostProcessEffectSettings
    {
        public BoolParameter colored = new BoolParameter();
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter size = new FloatParameter();
        public FloatParameter lumContrib = new FloatParameter();
    }
}
