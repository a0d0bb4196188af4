/*
 * Contour placement, around the visible parts or around the whole object shape.
 */
using UnityEngine;

namespace HighlightPlus {
    public enum ContourStyle {
        AroundVisibleParts,
        AroundObjectShape
    }
}
