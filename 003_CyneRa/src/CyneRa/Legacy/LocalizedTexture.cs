/*
 * Sets a renderer material's main texture to match the loaded language. Awake takes the material
 * at materialTexIdx, Start subscribes to language changes and applies the current language once,
 * and OnDestroy unsubscribes only if a LanguageManager still exists.
 */
using SmartLocalization;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class LocalizedTexture : MonoBehaviour 
    {
        // Public
        public TextureInfo[] textureInfos;
        public int materialTexIdx = 0;

        // Private
        Material _mat;
        bool _init = false;
        
        void Awake()
        {
            _mat = GetComponent<Renderer>().materials[materialTexIdx];
        }
        
        void Start()
        {
            LanguageManager.Instance.OnChangeLanguage += LanguageUpdated;
            if (!_init)
            {
                LanguageUpdated(LanguageManager.Instance);
            }
        }

        void OnDestroy()
        {
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= LanguageUpdated;
            }
        }

        void LanguageUpdated(LanguageManager languageManager)
        {
            // Uses the first two letters of the culture code; anything outside en, zh, ar, uk and
            // es falls back to "en", e.g. "es-ES" gives "es" and "fr-FR" gives "en".
            string shortCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0,2);
            if (!((shortCode.ToLower() == "en") || (shortCode.ToLower() == "zh") || (shortCode.ToLower() == "ar") || (shortCode.ToLower() == "uk") || (shortCode.ToLower() == "es")))
            {
                shortCode = "en";
            }
            var textureInfo = new TextureInfo();
            // Takes the first entry with an exactly equal code; with none, the result is a default
            // struct whose path is null.
            textureInfo = textureInfos.Where(x => x.languageCode == shortCode).FirstOrDefault();
            _mat.mainTexture = Resources.Load<Texture2D>(textureInfo.resourcesPath);
            _init = true;
        }

        [System.Serializable]
        public struct TextureInfo
        {
            public string languageCode;
            public string resourcesPath;
        }
    }
}
