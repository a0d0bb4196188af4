/*
 * Fixed palette of paired top and bottom home-screen background colours in five themes, each given
 * as RGB floats in the 0–1 range with alpha left at its default of 1.
 */
using UnityEngine;

namespace Sketch.Core 
{
    public static class HomeScreenBackgroundColour
    {
        /// <summary>
        /// Each getter builds a new Color value on every access, so callers can't change the
        /// palette through the result.
        /// </summary>
        public static Color BlueTop
        {
            get => new Color(0f, 0.6627451f, 0.8784314f);
        }

        public static Color WhiteTop
        {
            get => new Color(0.8784314f, 0.8901961f, 0.8980392f);
        }

        public static Color TealTop
        {
            get => new Color(0.5058824f, 0.78039217f, 0.77254903f);
        }

        public static Color YellowTop
        {
            get => new Color(1f, 0.85490197f, 0.5529412f);
        }

        public static Color TurquoiseTop
        {
            get => new Color(0f, 0.6784314f, 0.65882355f);
        }

        public static Color BlueBottom
        {
            get => new Color(0.4627451f, 0.74509805f, 0.8392157f);
        }

        public static Color WhiteBottom
        {
            get => new Color(0.64705884f, 0.6627451f, 0.67058825f);
        }

        public static Color TealBottom
        {
            get => new Color(0.0627451f, 0.68235296f, 0.65882355f);
        }

        public static Color YellowBottom
        {
            get => new Color(0.95686275f, 0.79607844f, 0.45490196f);
        }

        public static Color TurquoiseBottom
        {
            get => new Color(0.21568628f, 0.87058824f, 0.8509804f);
        }
    }
}
