/*
 * Drives a three-choice picker inside the report popup. ReportPopup fills it through ShowOptions
 * with localization keys, sprite names and colour strings. A tap arrives in OnOptionSelect, which
 * highlights that row, arms the Next button and remembers which of Option1–Option3 was chosen.
 * OnNextButtonClick hides and resets the screen, writes that choice into ReportPopup.screenFlow at
 * the current index and asks ReportPopup to advance. One instance serves every options level, so
 * the reset before advancing lets the next ShowOptions start with nothing highlighted.
 */
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReportOptionsScreen : MonoBehaviour
    {
        /// <summary>
        /// The four option arrays are parallel and indexed 0–2; ShowOptions and the selection loops
        /// index them up to the length of the arrays they walk, which is three for every caller in
        /// ReportPopup.
        /// </summary>
        public GameObject[] optionsBackground = new GameObject[3];
        public UILabel[] optionsLabel = new UILabel[3];
        public UISprite[] optionsIcon = new UISprite[3];
        public UISprite[] optionsColor = new UISprite[3];
        public UILabel title;
        public UILabel message;

        public GameObject buttonNext;
        public UISprite buttonNextBg;
        public UISprite buttonNextIcon;

        public GameObject threeDotIcon;
        public GameObject optionThreeIcon;

        public GameObject thirdButton;
        private Color selectedColor;
        private Color defaultColor;
        private Color nextInnerColor;

        /// <summary>
        /// Holds 1–3 for the last tapped option and starts at 0; ResetScreen does not clear it, so
        /// it carries over to the next time this screen is shown.
        /// </summary>
        private int selected;
        void Awake()
        {
        }
        void Start()
        {
            Color hex;
            // Each colour is assigned only when its HTML string parses; otherwise the field keeps
            // default(Color).
            if (ColorUtility.TryParseHtmlString("#F27B7D", out hex))
            {
                selectedColor = hex;
            }

            if (ColorUtility.TryParseHtmlString("#A5A9AB", out hex))
            {
                defaultColor = hex;
            }

            if (ColorUtility.TryParseHtmlString("#96C93D", out hex))
            {
                nextInnerColor = hex;
            }
            
            // Next starts inert, with both its click and press-scale behaviours switched off until
            // OnOptionSelect turns them on.
            UIButton button = buttonNext.GetComponent<UIButton>();
            if (button.enabled)
            {
                button.enabled = false;
            }
            UIButtonScale buttonScipt = buttonNext.GetComponent<UIButtonScale>();
            if (buttonScipt.enabled)
            {
                buttonScipt.enabled = false;
            }
        }
        /// <summary>
        /// Reactivates the screen before filling it, then turns each key into display text through
        /// LanguageManager. Icons and colours are overwritten only for non-empty entries, so a null
        /// entry leaves what the prefab or an earlier call set.
        /// </summary>
        public void ShowOptions(string title, string message, string[] optionsLabel, string[] optionsIcon, string[] optionsColor, bool thirdButtonEnabled)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            LanguageManager _lm = LanguageManager.Instance;
            this.title.text = _lm.GetTextValue(title);
            this.message.text = _lm.GetTextValue(message);

            for (int i = 0; i < optionsLabel.Length; i++)
            {
                // The localized label is written only when the on-screen label already has text; a
                // row whose label is currently empty stays empty.
                if (!string.IsNullOrEmpty(this.optionsLabel[i].text))
                {
                    this.optionsLabel[i].text = _lm.GetTextValue(optionsLabel[i]);
                }
                if (!string.IsNullOrEmpty(optionsIcon[i]))
                {
                    this.optionsIcon[i].spriteName = optionsIcon[i];
                }

                Color hex;
                // An empty colour string, or one that fails to parse, leaves the sprite's current
                // colour.
                if (!string.IsNullOrEmpty(optionsColor[i]) && ColorUtility.TryParseHtmlString(optionsColor[i], out hex))
                {
                    this.optionsColor[i].color = hex;
                }
            }
            //For three options
            if (!string.IsNullOrEmpty(optionsIcon[2]))
            {
                if (threeDotIcon.activeSelf)
                {
                    threeDotIcon.SetActive(false);
                }
                if (!optionThreeIcon.activeSelf)
                {
                    optionThreeIcon.SetActive(true);
                }

                // Only this sprite name gets an explicit 48×48 size; every other icon keeps its
                // current dimensions.
                if (optionsIcon[2] == "MAK_Modal_Big M Token")
                {
                    this.optionsIcon[2].SetDimensions(48,48);
                }
            }
            // The third row is shown or hidden on each call; the Comment/Mission follow-up screen
            // passes false.
            thirdButton.SetActive(thirdButtonEnabled);
        }
        /// <summary>
        /// Called by the tapped row. Every background is hidden and every label greyed first, so
        /// afterwards only the passed background and label carry the highlight.
        /// </summary>
        public void OnOptionSelect(GameObject selectedOption, GameObject selectedbg, UILabel labelcolor)
        {
            for (int i = 0; i < optionsBackground.Length; i++)
            {
                if (optionsBackground[i].activeSelf)
                {
                    optionsBackground[i].SetActive(false);
                }
                optionsLabel[i].color = defaultColor;
            }
            selectedbg.SetActive(true);
            labelcolor.color = selectedColor;

            if (!buttonNext.GetComponent<UIButton>().enabled)
            {
                buttonNext.GetComponent<UIButton>().enabled = true;
            }
            if (!buttonNext.GetComponent<UIButtonScale>().enabled)
            {
                buttonNext.GetComponent<UIButtonScale>().enabled = true;
            }
            buttonNextBg.color = nextInnerColor;
            buttonNextIcon.spriteName = "MAK_Login Icons_Next 96x96";
            buttonNextIcon.width = 54;
            buttonNextIcon.height = 54;

            // The choice comes from the GameObject name; any name other than Option1–Option3
            // leaves the previous value of selected in place.
            if (selectedOption.name == "Option1")
            {
                selected = 1;
            }
            if (selectedOption.name == "Option2")
            {
                selected = 2;
            }
            if (selectedOption.name == "Option3")
            {
                selected = 3;
            }

            // The popup's textInput receives the localized text shown on the tapped label, not its
            // key.
            ReportPopup.Instance.textInput = labelcolor.text;
        }
        /// <summary>
        /// Undoes OnOptionSelect's visuals, disarms Next and gives it the grey icon at 64×64, then
        /// hides the screen.
        /// </summary>
        private void ResetScreen()
        {
            for (int i = 0; i < optionsBackground.Length; i++)
            {
                if (optionsBackground[i].activeSelf)
                {
                    optionsBackground[i].SetActive(false);
                }
                optionsLabel[i].color = defaultColor;
            }
            UIButton button = buttonNext.GetComponent<UIButton>();
            if (button.enabled)
            {
                button.enabled = false;
            }
            UIButtonScale buttonScipt = buttonNext.GetComponent<UIButtonScale>();
            if (buttonScipt.enabled)
            {
                buttonScipt.enabled = false;
            }
            buttonNextBg.color = defaultColor;
            buttonNextIcon.spriteName = "MAK_Challenges_Next 88px grey";
            buttonNextIcon.SetDimensions(64, 64);

            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
        public void OnNextButtonClick()
        {
            // Resetting comes first so the screen is hidden and neutral before ToNextScreen, which
            // may call ShowOptions on this same instance again.
            ResetScreen();
            // Cases 1–3 store the number they match. With selected still 0, nothing is written and
            // ToNextScreen reads whatever the entry already holds.
            switch (selected)
            {
                case 1:
                    ReportPopup.Instance.screenFlow[ReportPopup.Instance.screenFlowIndex] = 1;
                    break;
                case 2:
                    ReportPopup.Instance.screenFlow[ReportPopup.Instance.screenFlowIndex] = 2;
                    break;
                case 3:
                    ReportPopup.Instance.screenFlow[ReportPopup.Instance.screenFlowIndex] = 3;
                    break;
            }
            ReportPopup.Instance.ToNextScreen();
        }
    }
}
