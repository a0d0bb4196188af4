/*
 * Every conversion uses one factor for the current unit: lengths multiply by it, areas by its
 * square, volumes by its cube, and typed lengths divide by it.
 */
using Sketch.Core;

namespace Sketch.Helper
{
    /// <summary>
    /// Converts sketch world lengths (1 unit = 1 cm) to the values shown in the current measurement
    /// unit of DrawingManager, and typed values back.
    /// </summary>
    public static class ImperialUnitHelper
    {
        private const float CentimetersPerInch = 2.54f;

        private static float UnitFactor()
        {
            switch (DrawingManager.CurrentMeasurementUnit)
            {
                case MeasurementUnit.Centimeter:
                    return 1f;
                case MeasurementUnit.Inch:
                    return 1f / CentimetersPerInch;
                case MeasurementUnit.Millimeter:
                // Millimeter and any unlisted unit both use 10 per centimeter, so the factor is
                // never zero.
                default:
                    return 10f;
            }
        }

        public static float ToDisplayValue(this float worldValue)
        {
            return worldValue * UnitFactor();
        }

        public static float FromDisplayValue(this float displayValue)
        {
            return displayValue / UnitFactor();
        }

        /// <summary>
        /// Areas scale by the square, e.g. 2 cm² shows as 2 × 10 × 10 = 200 in millimeters.
        /// </summary>
        public static float ToDisplayValueSq(this float worldArea)
        {
            float f = UnitFactor();
            return worldArea * f * f;
        }

        public static float ToDisplayValueCubed(this float worldVolume)
        {
            float f = UnitFactor();
            return worldVolume * f * f * f;
        }
    }
}
