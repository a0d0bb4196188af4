/*
 * Detection choice between stencil and raycast. Stencil is the zero default.
 */
using UnityEngine;

namespace HighlightPlus {
    public enum DetectionMethod {
        Stencil,
        RayCast
    }
}
