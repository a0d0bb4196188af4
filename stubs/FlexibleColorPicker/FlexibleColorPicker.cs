// Stand-in for FlexibleColorPicker (outside colour-picker asset): keeps the picked colour and raises onColorChange when it changes; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

public class FlexibleColorPicker : MonoBehaviour
{
    public enum MainPickingMode
    {
        HS = 0,
        HV = 1,
        SH = 2,
        SV = 3,
        VH = 4,
        VS = 5
    }

    [Serializable]
    public class ColorUpdateEvent : UnityEvent<Color> { }

    public ColorUpdateEvent onColorChange = new ColorUpdateEvent();
    Color m_Color = Color.white;

    public MainPickingMode mode { get; private set; } = MainPickingMode.HS;

    public Color color
    {
        get => m_Color;
        set => SetColor(value);
    }

    public void ChangeMode(MainPickingMode newMode) { mode = newMode; }

    public void SetColor(Color newColor)
    {
        if (m_Color == newColor) return;
        m_Color = newColor;
        onColorChange.Invoke(m_Color);
    }

    /// <summary>Sets the colour from a hex string ("#RRGGBB" or "RRGGBBAA"); an unreadable string is ignored.</summary>
    public void SubmitColorAsHex(string hex)
    {
        if (string.IsNullOrEmpty(hex)) return;
        if (!hex.StartsWith("#")) hex = "#" + hex;
        if (ColorUtility.TryParseHtmlString(hex, out var parsed)) SetColor(parsed);
    }

    public void SubmitColorAsHex(Color c) { SetColor(c); }
}
