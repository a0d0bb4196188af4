// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessEffectSettings (Post Processing Stack v2): an effect's settings on a profile; rendering is inert.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = true };
    }
}
