// Stand-in for VacuumShaders.TextureAdjustments.TextureAdjustments (VacuumShaders Texture Adjustments): RenderAll applies the adjustments in order to every pixel of a copy of the source.
using System.Collections.Generic;
using UnityEngine;

namespace VacuumShaders.TextureAdjustments
{
    public static class TextureAdjustments
    {
        public static void RenderAll(Texture2D source, ref Texture2D destination, AdjustmentBase[] adjustments)
        {
            if (source == null) return;
            if (destination == null || destination.width != source.width || destination.height != source.height)
                destination = new Texture2D(source.width, source.height);
            var pixels = source.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
                foreach (var a in adjustments)
                    if (a != null && a.enabled) pixels[i] = a.Apply(pixels[i]);
            destination.SetPixels(pixels);
            destination.Apply();
        }
    
        public static void RenderAll(Texture source, ref Texture2D destination, AdjustmentBase[] adjustments)
        {
            RenderAll(source as Texture2D, ref destination, adjustments);
        }

        public static void RenderAll(Texture source, ref Texture2D destination, List<AdjustmentBase> adjustments)
        {
            RenderAll(source as Texture2D, ref destination, adjustments.ToArray());
        }
    }
}
