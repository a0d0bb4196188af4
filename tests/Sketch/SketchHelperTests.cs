/*
 * Checks the helpers that turn sketch world values into the numbers the tool panels show and back,
 * and that read the panels' typed text as numbers or strings.
 */
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>The tool panels' number parsing and unit conversion (sketch world unit = 1 cm).</summary>
    public class SketchHelperTests
    {
        [Fact]
        public void DisplayValuesFollowTheCurrentUnit()
        {
            var before = DrawingManager.CurrentMeasurementUnit;
            // The unit is a static shared with other tests, so the finally block puts back
            // whatever value this test found.
            try
            {
                DrawingManager.CurrentMeasurementUnit = MeasurementUnit.Millimeter;
                // Millimetres show ten times the world value: 2.5 shows as 25, and 25 typed reads
                // back as 2.5.
                Assert.Equal(25f, ImperialUnitHelper.ToDisplayValue(2.5f), 3);
                Assert.Equal(2.5f, ImperialUnitHelper.FromDisplayValue(25f), 3);
                DrawingManager.CurrentMeasurementUnit = MeasurementUnit.Inch;
                Assert.Equal(1f, ImperialUnitHelper.ToDisplayValue(2.54f), 3);
                DrawingManager.CurrentMeasurementUnit = MeasurementUnit.Centimeter;
                // In centimetres the cubed conversion leaves a volume unchanged: 8 in, 8 out.
                Assert.Equal(8f, ImperialUnitHelper.ToDisplayValueCubed(8f), 3);
            }
            finally
            {
                DrawingManager.CurrentMeasurementUnit = before;
            }
        }

        [Fact]
        public void InputFieldsParseNumbersAndRejectJunk()
        {
            // Spaces around the text are ignored and a comma is read as the decimal point, so "
            // 1,5 " gives 1.5.
            Assert.True(InputHelper.TryGetFloatValue(" 1,5 ", out float value));
            Assert.Equal(1.5f, value);
            Assert.False(InputHelper.TryGetFloatValue("abc", out _));
            Assert.False(InputHelper.TryGetIntValue("", out _));
            Assert.False(InputHelper.TryGetValidString("   ", out _));
        }
    }
}
