// Stand-in for HSVPicker.HexColorField (HSV Color Picker): the picker's hex field (a TMP_InputField on its object); a colour typed
// there (#RGB, #RRGGBB, #RRGGBBAA, the # optional) becomes the picker's colour when the edit ends, and the field shows the picker's colour.
using TMPro;
using UnityEngine;

namespace HSVPicker
{
    public class HexColorField : MonoBehaviour
    {
        public ColorPicker hsvpicker;

        void Awake()
        {
            var field = GetComponent<TMP_InputField>();
            field.onEndEdit.AddListener(UpdateColor);
            hsvpicker.onValueChanged.AddListener(color => field.text = "#" + ColorUtility.ToHtmlStringRGB(color));
        }

        void UpdateColor(string hex)
        {
            if (ColorUtility.TryParseHtmlString(hex.StartsWith("#") ? hex : "#" + hex, out Color color)) hsvpicker.CurrentColor = color;
            else Debug.Log("hex value is in the wrong format, valid formats are: #RGB, #RGBA, #RRGGBB and #RRGGBBAA (# is optional)");
        }
    }
}
