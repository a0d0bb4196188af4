/*
 * Option enums for highlight effects: edges, targets, glow, quality, visibility, texture space,
 * overlay and hit effects.
 */
using UnityEngine;

namespace HighlightPlus {

    public enum OutlineEdgeMode {
        Exterior,
        Any
    };

    public enum TargetOptions {
        Children,
        OnlyThisObject,
        RootToChildren,
        LayerInScene,
        LayerInChildren,
        Scripting
    };

    public enum GlowBlendMode {
        Additive,
        AlphaBlending
    };

    public enum GlowDitheringStyle {
        Pattern,
        Noise
    };

    /// <summary>
    /// Numbers follow declaration, not quality: Medium is 3, above Highest at 2. Compare members by
    /// name, not by value.
    /// </summary>
    public enum QualityLevel {
        Fastest,
        High,
        Highest,
        Medium
    }

    public enum Visibility {
        Normal,
        AlwaysOnTop,
        OnlyWhenOccluded
    }

    public enum InnerGlowBlendMode {
        Additive,
        AlphaBlending
    }

    public enum TextureUVSpace {
        Triplanar,
        ObjectSpace,
        ScreenSpace
    }

    /// <summary>
    /// The explicit values 0 and 10 leave a gap, so neither value follows from the other's
    /// position.
    /// </summary>
    public enum OverlayMode {
        WhenHighlighted = 0,
        Always = 10
    }

    public enum HitFxMode {
        Overlay,
        InnerGlow,
        LocalHit
    }



}
