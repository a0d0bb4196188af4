/*
 * A tooltip popup whose SetData takes a string key and passes it, with its text field, to
 * SetLocalisedTextDisplay; non-string data reaches that call as null.
 */
using CyneRa.Legacy;
using TMPro;
using UnityEngine;

namespace Sketch.UI
{
    public class ToolTipViewPopupUI : UIPopupExtension
    {
        [Header("Additional Components")]
        [SerializeField] private TextMeshProUGUI _textMeshPro = default;

        public override void Awake()
        {
            base.Awake();
        }

        public override void SetData(object dataObj)
        {
            string headerKey = dataObj as string;
            SetLocalisedTextDisplay(_textMeshPro, headerKey);
        }
    }
}
