// Stand-in for UnityEngine.UI.BoxSlider (HSV Color Picker): a two-axis slider keeping its values; visuals are inert.
namespace UnityEngine.UI
{
    public class BoxSlider : Selectable
    {
        public float normalizedValue { get; set; }
        public float normalizedValueY { get; set; }

        public void UpdateVisuals() { }
    }
}
