// Stand-in for VacuumShaders.TextureAdjustments.Adjust_Grayscale (VacuumShaders Texture Adjustments): turns pixels grey by luminance (alpha kept).
using UnityEngine;

namespace VacuumShaders.TextureAdjustments
{
    [System.Serializable]
    public class Adjust_Grayscale : AdjustmentBase
    {
        public Adjust_Grayscale() { }
        public Adjust_Grayscale(bool enabled) { this.enabled = enabled; }

        public override Color Apply(Color pixel)
        {
            float g = pixel.grayscale;
            return new Color(g, g, g, pixel.a);
        }
    }
}
