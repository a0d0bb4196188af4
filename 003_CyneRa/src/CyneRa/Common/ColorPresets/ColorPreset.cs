/*
 * One parsed preset: a primary and secondary colour, plus replacements indexed by key-colour
 * position.
 */
using UnityEngine;

namespace CyneRa.Common.ColorPresets
{
    public class ColorPreset
    {
        public Color primary;
        public Color secondary;
        public Color[] replacements;
    }
}
