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
                default:
                    return 10f;
            }
        }

        public static float ToDisplayValue(float worldValue)
        {
            return worldValue * UnitFactor();
        }

        public static float FromDisplayValue(float displayValue)
        {
            return displayValue / UnitFactor();
        }

        public static float ToDisplayValueSq(float worldArea)
        {
            float f = UnitFactor();
            return worldArea * f * f;
        }

        public static float ToDisplayValueCubed(float worldVolume)
        {
            float f = UnitFactor();
            return worldVolume * f * f * f;
        }
    }
}
