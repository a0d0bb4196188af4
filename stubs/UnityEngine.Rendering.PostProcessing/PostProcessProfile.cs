// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessProfile (Post Processing Stack v2): the effect settings of a volume.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>
        /// Adding a type already present appends a duplicate here, whereas the library throws
        /// InvalidOperationException.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            var effect = ScriptableObject.CreateInstance<T>();
            settings.Add(effect);
            return effect;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings => settings.Exists(s => s is T);

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.Find(s => s is T) as T;
            return outSetting != null;
        }
    }
}
