// Stand-in for VacuumShaders.TextureAdjustments.Adjust_ColorReplace (VacuumShaders Texture Adjustments): pixels within threshold of keyColor become targetColor (alpha kept).
using UnityEngine;

namespace VacuumShaders.TextureAdjustments
{
    public class Adjust_ColorReplace : AdjustmentBase
    {
        public Color keyColor = Color.white;
        public Color targetColor = Color.white;
        public float threshold;

        public Adjust_ColorReplace(bool enabled) { this.enabled = enabled; }

        public override Color Apply(Color pixel)
        {
            float d = Mathf.Abs(pixel.r - keyColor.r) + Mathf.Abs(pixel.g - keyColor.g) + Mathf.Abs(pixel.b - keyColor.b);
            return d <= threshold * 3f ? new Color(targetColor.r, targetColor.g, targetColor.b, pixel.a) : pixel;
        }
    }
}
