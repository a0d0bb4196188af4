/*
 * Color mode, one single color or a gradient. SingleColor is the default.
 */
using UnityEngine;

namespace HighlightPlus {
    public enum ColorStyle {
        SingleColor,
        Gradient
    }

}
