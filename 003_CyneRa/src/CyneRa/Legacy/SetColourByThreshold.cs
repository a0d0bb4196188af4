/*
 * Picks one of two colours for a target widget, or a material when no widget is set, by comparing
 * the mean RGB brightness of a renderer's material, or else of a widget, against a threshold.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class SetColourByThreshold : MonoBehaviour
    {
        public Renderer source;
        public UIWidget sourceWidget;
        public UIWidget target;
        public Material targetMat;

        public float threshold = 0.5f;
        public Color colorAbove = Color.black;
        public Color colorBelow = Color.white;

        public void SetSource(Renderer newSource)
        {
            if (newSource == null) return;
            source = newSource;
            SetFromSource();
        }


        public void SetFromSource()
        {
            float r = 0;

            if (source != null)
            {
                r = (source.material.color.r + source.material.color.g + source.material.color.b) / 3f;
            }
            else
            {
                r = (sourceWidget.color.r + sourceWidget.color.g + sourceWidget.color.b) / 3f;
            }

            // A mean of (0.9, 0.6, 0.3) is 0.6, above the default 0.5, so colorAbove is used,
            // while a mean equal to the threshold gets colorBelow.
            if (r > threshold)
            {
                if (target) target.color = colorAbove;
                else targetMat.color = colorAbove;
            }
            else
            {
                if (target) target.color = colorBelow;
                else targetMat.color = colorBelow;
            }
        }

    }
}
