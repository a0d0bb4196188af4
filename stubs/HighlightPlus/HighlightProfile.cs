// Stand-in for HighlightPlus.HighlightProfile (Highlight Plus): a saved set of effect settings, loaded into or saved from an effect.
using UnityEngine;

namespace HighlightPlus
{
    /// <summary>
    /// Load and Save copy only these seven settings to and from the effect, whereas the Highlight
    /// Plus profile carries many more, such as glow width.
    /// </summary>
    [CreateAssetMenu(menuName = "Highlight Plus Profile", fileName = "Highlight Plus Profile")]
    public class HighlightProfile : ScriptableObject
    {
        public float overlay;
        public Color overlayColor = Color.yellow;
        public float innerGlow;
        public Color innerGlowColor = Color.white;
        public float outline = 1f;
        public Color outlineColor = Color.black;
        public float glow = 1f;

        public void Load(HighlightEffect effect)
        {
            effect.overlay = overlay;
            effect.overlayColor = overlayColor;
            effect.innerGlow = innerGlow;
            effect.innerGlowColor = innerGlowColor;
            effect.outline = outline;
            effect.outlineColor = outlineColor;
            effect.glow = glow;
        }

        public void Save(HighlightEffect effect)
        {
            overlay = effect.overlay;
            overlayColor = effect.overlayColor;
            innerGlow = effect.innerGlow;
            innerGlowColor = effect.innerGlowColor;
            outline = effect.outline;
            outlineColor = effect.outlineColor;
            glow = effect.glow;
        }
    }
}
