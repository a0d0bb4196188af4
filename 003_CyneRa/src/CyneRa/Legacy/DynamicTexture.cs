/*
 * Loads a texture from Resources by path each time the object is enabled and shows it on the
 * UITexture, then releases it on disable.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class DynamicTexture : MonoBehaviour
    {
        public string texturePath;
        private UITexture _uiTexture;
        private Object _asset;

        private void OnEnable()
        {
            if (_uiTexture == null)
            {
                _uiTexture = this.GetComponent<UITexture>();
            }

            _asset = Resources.Load(texturePath);
            _uiTexture.mainTexture = _asset as Texture2D;
        }

        private void OnDisable()
        {
            // Cleared before unloading so the UITexture no longer refers to the released asset.
            _uiTexture.mainTexture = null;
            Resources.UnloadAsset(_asset);
        }
    }
}
