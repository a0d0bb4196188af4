/*
 * Tests typing a size or turn into the label beside a selected cube and checking the result. Each
 * test opens a fresh editor, starts a new design, adds the shipped cube and sets the unit system
 * before typing.
 */
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J43: sizes and turns typed into the labels by the selection, in millimetres or inches.</summary>
    public class PrecisionToolTests
    {
        /// <summary>
        /// Sets the label's input text and submits it as pressing Enter would. Two frames then run
        /// so the change reaches the shape before the test asserts.
        /// </summary>
        static void Type(InSceneUIType label, string text)
        {
            var input = DimensionsManager.Instance.InSceneUIDictionary[label].uiInput;
            input.value = text;
            input.Submit();
            EngineLoop.Frames(2);
        }

        [Fact]
        public void AWidthTypedIntoTheSizeLabelResizesTheSelection()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            DimensionsManager.Instance.UsingImperialSystem = false;

            Type(InSceneUIType.Width, "75mm");

            // The world width is checked in millimetres, to one decimal place.
            Assert.Equal(75f, view.GetWorldBounds().size.x, 1);
        }

        [Fact]
        public void InImperialUnitsTheTypedSizeIsInInches()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            DimensionsManager.Instance.UsingImperialSystem = true;

            Type(InSceneUIType.Width, "2");

            // 2 inches × 25.4 = 50.8 mm of world width.
            Assert.Equal(50.8f, view.GetWorldBounds().size.x, 1);

            // A turn is in degrees in either unit.
            Type(InSceneUIType.Rotate, "30");

            Assert.Equal(30f, view.transform.localEulerAngles.z, 1);
        }

        [Fact]
        public void UnderACommaDecimalCultureATypedDecimalWidthIsReadAsTyped()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so "75.5" must still be
            // read as seventy-five and a half.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                EditorScenes.Open();
                EditorScenes.NewDesign();
                var view = EditorScenes.AddCube();
                DimensionsManager.Instance.UsingImperialSystem = false;

                Type(InSceneUIType.Width, "75.5mm");

                Assert.Equal(75.5f, view.GetWorldBounds().size.x, 1);
            }
            finally
            {
                // Restored in finally so later tests run under the original culture even if this
                // one fails.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ASizeThatIsNotANumberChangesNothing()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            var before = view.GetWorldBounds().size;

            Type(InSceneUIType.Width, "wide");

            // Unparsable text must leave the size exactly as it was.
            Assert.Equal(before, view.GetWorldBounds().size);
        }
    }
}
