/*
 * Each parser trims its text, rejects blank text and reads numbers with the invariant culture, so
 * results do not depend on the device's locale.
 */
using System.Globalization;

namespace Sketch.Helper
{
    /// <summary>Parses the text of the tool panels' input fields.</summary>
    public static class InputHelper
    {
        public static bool TryGetFloatValue(this string text, out float value)
        {
            value = 0f;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            // Commas become dots, so "1,5" reads as 1.5, but "1,000.5" becomes "1.000.5" and
            // fails.
            string trimmed = text.Trim().Replace(',', '.');
            if (!float.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;
            // NaN and infinity parse under the float style; they return false here, though value
            // keeps the parsed result.
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        public static bool TryGetIntValue(this string text, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            // Integer style only, so "2.5" fails.
            return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Trims the text; false when nothing is left.</summary>
        public static bool TryGetValidString(this string text, out string validString)
        {
            validString = text == null ? string.Empty : text.Trim();
            return validString.Length > 0;
        }
    }
}
