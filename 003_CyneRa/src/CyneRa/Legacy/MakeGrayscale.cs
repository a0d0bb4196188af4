/*
 * Shows a grayscale version of this renderer's texture. originalTexture keeps the source,
 * RenderAll writes the result into adjustedTexture, and the shared material shows one or the
 * other. Start builds the one-entry adjustments list, so SetTexture re-renders only after Start.
 * SetEnabled saves the current texture when switching on and restores it when switching off.
 */
using UnityEngine;
using VacuumShaders.TextureAdjustments;
using VacuumShaders.TextureAdjustments;
using System.Collections.Generic;

namespace CyneRa.Legacy
{
    public class MakeGrayscale : MonoBehaviour
    {
        public Adjust_Grayscale grayscale;

        public Texture originalTexture;
        public Texture2D adjustedTexture;

        public List<AdjustmentBase> adjustments;

        public bool wasEnabled;

        void Start()
        {
            adjustments = new List<AdjustmentBase>();
            adjustments.Add(grayscale);

            if(grayscale.isEnabled)
            {
                UpdateTexture();
            }
        }

        public void SetTexture(Texture2D newTexture)
        {
            // sharedMaterial is the material asset itself, so every renderer using it shows the
            // change.
            gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = newTexture;
            originalTexture = newTexture;
            if(grayscale.isEnabled && adjustments != null)
            {
                UpdateTexture();
            }
        }

        public void SetEnabled(bool enabled)
        {
            // Acts only on a change, so enabling twice does not overwrite originalTexture with the
            // already gray texture.
            if(enabled != grayscale.isEnabled)
            {
                if(enabled)
                {
                    originalTexture = gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture;
                    UpdateTexture();
                }
                else
                {
                    gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = originalTexture;
                }
            }
            grayscale.isEnabled = enabled;
        }

        void UpdateTexture()
        {
            // adjustedTexture is passed by ref, so RenderAll can create or replace it.
            TextureAdjustments.RenderAll(originalTexture, ref adjustedTexture, adjustments);
            gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = adjustedTexture;
        }
    }
}
