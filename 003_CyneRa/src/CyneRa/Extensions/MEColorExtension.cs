/*
 * Scales a colour's red, green and blue channels by one plus a correction factor while keeping
 * alpha unchanged. With a factor of 0.5 the channels are multiplied by 1.5, and with -0.5 by 0.5.
 * A factor of zero returns the same channel values. Results are not clamped, so a positive factor
 * can push channels above 1.
 */
using UnityEngine;

namespace CyneRa.Extensions
{
    public static class MEColorExtension
    {
        public static Color ChangeColorBrightness(this Color color, float correctionFactor)
        {
            float red = color.r;
            float green = color.g;
            float blue = color.b;

            if (correctionFactor > 0)
            {
                correctionFactor = 1 + correctionFactor;
                
                red = red * correctionFactor;
                green = green * correctionFactor;
                blue = blue * correctionFactor;
            }
            else if (correctionFactor < 0)
            {
                red = red * (1 + correctionFactor);
                green = green * (1 + correctionFactor);
                blue = blue * (1 + correctionFactor);
            }

            return new Color(red, green, blue, color.a);
        }
    }
}
