// Stand-in for HSVPicker.ColorPicker (HSV Color Picker): keeps the current colour; assigning one raises onValueChanged.
using UnityEngine;
using UnityEngine.Events;

namespace HSVPicker
{
    public class ColorPicker : MonoBehaviour
    {
        public class ColorChangedEvent : UnityEvent<Color> { }

        Color m_Color = Color.red;

        public ColorChangedEvent onValueChanged = new ColorChangedEvent();

        public Color CurrentColor
        {
            get => m_Color;
            set { if (m_Color == value) return; m_Color = value; onValueChanged.Invoke(value); }
        }

        public void AssignColor(Color color) { CurrentColor = color; }
    }
}
