// Stand-in for VacuumShaders.TextureAdjustments.Adjust_HueSaturateLightness (VacuumShaders Texture Adjustments): shifts hue (0..1 turn), saturation and lightness (percent) of the selected pixels.
using UnityEngine;

namespace VacuumShaders.TextureAdjustments
{
    public class Adjust_HueSaturateLightness : AdjustmentBase
    {
        public enum SELECTION_TYPE { ALL, COLOR_MATCH, ColorCustom = COLOR_MATCH }

        public SELECTION_TYPE selectionType = SELECTION_TYPE.ALL;
        public Color keyColor = Color.white;
        public float threshold;
        public float hue;
        public float saturation;
        public float lightness;

        public Adjust_HueSaturateLightness(bool enabled) { this.enabled = enabled; }

        public Adjust_HueSaturateLightness(Adjust_HueSaturateLightness source)
        {
            enabled = source.enabled; selectionType = source.selectionType; keyColor = source.keyColor;
            threshold = source.threshold; hue = source.hue; saturation = source.saturation; lightness = source.lightness;
        }

        public override Color Apply(Color pixel)
        {
            if (selectionType == SELECTION_TYPE.COLOR_MATCH)
            {
                float d = Mathf.Abs(pixel.r - keyColor.r) + Mathf.Abs(pixel.g - keyColor.g) + Mathf.Abs(pixel.b - keyColor.b);
                if (d > threshold * 3f) return pixel;
            }
            Color.RGBToHSV(pixel, out float h, out float s, out float v);
            h = Mathf.Repeat(h + hue, 1f);
            s = Mathf.Clamp01(s + saturation / 100f);
            v = Mathf.Clamp01(v + lightness / 100f);
            var c = Color.HSVToRGB(h, s, v);
            c.a = pixel.a;
            return c;
        }
    }
}
