/*
 * Base popup for the legacy screens. SetData is an empty hook that subclasses override to take
 * their data. The helper passes localised text to the text display's localisation component and
 * ignores null or empty text.
 */
namespace CyneRa.Legacy
{
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Doozy.Engine.UI;
    using UnityEngine.UI;
    using DG.Tweening;
    using ArabicSupport;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using TMPro;
    using DG.Tweening.Core;
    using DG.Tweening.Plugins.Options;
    using Doozy.Engine;

    public class UIPopupExtension : UIPopup
    {
        public virtual void SetData(object dataObj) { }

        protected static void SetLocalisedTextDisplay(TextMeshProUGUI textDisplay, string textLocalised)
        {
            if (string.IsNullOrEmpty(textLocalised)) return;
            textDisplay.GetComponent<global::SmartLocalization.Editor.LocalisedTextExtension>().SetLocalisedText(textLocalised);
        }
    }
}
