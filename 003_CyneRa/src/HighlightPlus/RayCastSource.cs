/*
 * Ray origin, mouse position or camera direction. Mouse position is the default.
 */
using UnityEngine;

namespace HighlightPlus {
    public enum RayCastSource {
        MousePosition,
        CameraDirection
    }
}
