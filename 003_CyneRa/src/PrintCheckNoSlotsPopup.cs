/*
 * Popup whose Awake fills a localized message with the maximum print slot count, and whose cancel
 * handler leaves the editor for the My Designs tab filtered to "Printing".
 */
using TMPro;
using UnityEngine;
using CyneRa.Legacy;
using CyneRa.PrintCheck;
using SmartLocalization;

public class PrintCheckNoSlotsPopup : MonoBehaviour {
    public TextMeshProUGUI headerText;
    public TextMeshProUGUI bodyText;

    private void Awake() {
        var font = bodyText.font;
        // "<arg>" becomes the slot count, and "<design>" becomes one lower-cased localized word
        // when the count is 1 and another otherwise.
        bodyText.text = LanguageManager.Instance.GetTextValue("PopupNoPrintSlotsBody").Replace("<arg>", PrintCheckFSM.Instance.maxPrintSlots.ToString()).Replace("<design>", PrintCheckFSM.Instance.maxPrintSlots == 1 ? LanguageManager.Instance.GetTextValue("LoginStepGroupOneDesign").ToLower() : LanguageManager.Instance.GetTextValue("DetailsPanel24").ToLower());
        // Swaps in the asset FontManager returns for the original font, before the Arabic wrapping
        // below measures text with it.
        var correctedFont = FontManager.instance.GetFontAsset(font);
        bodyText.font = correctedFont;

        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
            bodyText.text = ArabicSupport.ArabicFixer.Fix(bodyText.text, true);
            // Shapes the text first, then splits it into lines that fit the rect width at the
            // current font size.
            bodyText.text = ArabicSupport.ArabicFixer.GetCorrectMultiLineTextTMP(bodyText, bodyText.text, (int)bodyText.rectTransform.rect.width, bodyText.fontSize);
        }
    }

    public void OnCancelRequestButtonPressed() {
        if (!HomeMenu.Instance.myDesignsTab.isSelected) {
            HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
        }
        DesignManager.Instance.selectedDesign = null;
        DesignManager.Instance.searchTypeOptions.SetSelectedByTitle("Printing");
        GallerySearch.Instance.selectedMyDesignsType = "Printing";
        DesignManager.Instance.galleryRoot.SetActive(false);
        DesignManager.Instance.LeaveEditor();
    }
}
