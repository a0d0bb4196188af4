// Stand-in for Febucci.UI.TextAnimatorPlayer (Text Animator): a typewriter for a TMP text; the whole text shows at once (the letter-by-letter reveal is not animated).
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimatorPlayer : MonoBehaviour
    {
        public string textShown { get; private set; } = "";

        public void ShowText(string text)
        {
            textShown = text ?? "";
            var tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null) tmp.text = textShown;
        }

        public void StartShowingText() { }

        /// <summary>Seconds the typewriter takes to show the text: none, as the whole text shows at once.</summary>
        public float GetTotalWaitTime(string text) { return 0f; }

        public void StopShowingText() { }

        /// <summary>Shows the whole text now (it already is).</summary>
        public void SkipTypewriter() { ShowText(textShown); }
    }
}
