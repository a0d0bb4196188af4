/*
 * Bundles the settings for one pattern operation into a copyable value, with a factory for
 * mode-dependent defaults and a property that reports whether any axis flag is set.
 */
using UnityEngine;

namespace Sketch.Core.FSM
{
    public struct PatternRequest
    {
        public PatternMode Mode;
        public int Count;
        public float Spacing;
        public Vector3 CenterPosition;
        public float PlaneRotationDegrees;
        public bool XAxisEnabled;
        public bool YAxisEnabled;
        public bool ZAxisEnabled;

        public bool HasAnyAxisEnabled => XAxisEnabled || YAxisEnabled || ZAxisEnabled;

        /// <summary>
        /// Count starts at 3 for Circular and 5 for any other mode; only the X axis starts enabled,
        /// centered at the world origin.
        /// </summary>
        public static PatternRequest CreateDefault(PatternMode mode)
        {
            return new PatternRequest
            {
                Mode = mode,
                Count = mode == PatternMode.Circular ? 3 : 5,
                Spacing = float.MinValue,
                PlaneRotationDegrees = 0f,
                CenterPosition = Vector3.zero,
                XAxisEnabled = true,
                YAxisEnabled = false,
                ZAxisEnabled = false
            };
        }
    }
}
