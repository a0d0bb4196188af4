/*
 * Drives the print-check panel: it shows the progress of a check, then its score, and lists the
 * floating and unsupported shapes the check found, with buttons to find or delete them. Enabling
 * the panel hooks the print-check state machine's listeners onto the shape manager's selection and
 * delete events, and disabling it removes them again. The state machine pushes progress through
 * SetProgress and the finished result through SetPrintCheckResult, which stores the result in
 * _currentResult. The find, delete and count methods then compare the result's shape ids with the
 * shapes still present on the canvas. Each time the panel is enabled, it swaps fonts, alignments
 * and X positions for Arabic, Chinese or other languages.
 */
using System;
using SmartLocalization;
using ArabicSupport;
using System.Linq;
using JetBrains.Annotations;
using CyneRa.Common.ExternalLink;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Custom.Tool;

namespace CyneRa.PrintCheck
{
    /// <summary>
    /// The inspector wires its buttons to the public handlers. Most work goes through the
    /// ShapeManager and PrintCheckFSM singletons.
    /// </summary>
    public class PrintShopPanel : MonoBehaviour
    {
        [SerializeField] private MEButtonUGUI checkButton;
        [SerializeField] private GameObject uncheckedObject;
        [SerializeField] private GameObject uncheckedWaitingPanel;
        [SerializeField] private GameObject uncheckedFailedPanel;
        [SerializeField] private GameObject isCheckedObject;
        [SerializeField] private TextMeshProUGUI infoText;
        [SerializeField] private TextMeshProUGUI printScoreText;
        [SerializeField] private Image printScoreNeedle;
        [SerializeField] private Image progressFillImage;
        [SerializeField] private GameObject thinAreasPanel;
        [SerializeField] private TextMeshProUGUI thinAreasText;
        [SerializeField] private GameObject thinAreasWarning;
        [SerializeField] private GameObject cutOffPanel;
        [SerializeField] private TextMeshProUGUI cutOffText;
        [SerializeField] private GameObject cutOffInfoButton;
        [SerializeField] private GameObject cutOffWarning;
        [SerializeField] private GameObject floatingShapesPanel;
        [SerializeField] private TextMeshProUGUI floatingShapesText;
        [SerializeField] private GameObject floatingShapesCross;
        [SerializeField] private GameObject floatingShapesTick;
        [SerializeField] private MEButtonUGUI findFloatingShapeButton;
        [SerializeField] private MEButtonUGUI deleteAllButton;
        [SerializeField] private GameObject unsupportedShapesPanel;
        [SerializeField] private TextMeshProUGUI unsupportedShapesText;
        [SerializeField] private GameObject unsupportedShapesCross;
        [SerializeField] private GameObject unsupportedShapesTick;
        [SerializeField] private MEButtonUGUI findUnsupportedShapeButton;
        [SerializeField] private MEButtonUGUI deleteAllUnsupportedButton;
        [SerializeField] private MEButtonUGUI requestButton;
        [SerializeField] private TextMeshProUGUI questionMarkText;
        [SerializeField] private TextMeshProUGUI requestButtonText;

        /// <summary>
        /// X positions the right-to-left layout uses in place of the ones captured in Awake: one
        /// for row texts, one for the warning, cross and tick signs, and one for the cut-off help
        /// icon.
        /// </summary>
        [SerializeField] private float arTxtPosX;
        [SerializeField] private float arSignPosX;
        [SerializeField] private float arHelpIconPosX;

        /// <summary>
        /// The last result passed to SetPrintCheckResult. It stays null until the first one
        /// arrives, which the count methods check for before reading it.
        /// </summary>
        private PrintCheckResult _currentResult;
        /// <summary>
        /// Cursor into the floating shape ids for the next Find press, so repeated presses move
        /// through the list in turn; a new result resets it to 0.
        /// </summary>
        private int _findIndex;
        /// <summary>
        /// The same cursor as _findIndex, but for the unsupported shape ids.
        /// </summary>
        private int _findUnsupportedIndex;


        
        /// <summary>
        /// Fonts and layout captured in Awake, so a later enable in a non-Arabic language can
        /// restore what an earlier Arabic enable replaced.
        /// </summary>
        private TMP_FontAsset originalInfoFontAsset;
        private TMP_FontAsset originalRequestFontAsset;
        private TMP_FontAsset originalPrintScoreFontAsset;
        private TMP_FontAsset originalFloatingShapesFontAsset;

        /// <summary>
        /// Only the floating-shapes row and the cut-off help icon are sampled here, but the restore
        /// code applies these X values to the thin-areas, cut-off and unsupported rows too, so
        /// those rows keep the same default X.
        /// </summary>
        private float originalTxtPosX;
        private float originalSignPosX;
        private float originalHelpIconPosX;

        /// <summary>
        /// Filled again with localized text on each cut-off info press, just before the popup is
        /// shown.
        /// </summary>
        private string beCarefulTitle;
        private string beCarefulMsg;
        private TextAlignmentOptions originalTxtAlignment;



        /// <summary>
        /// Runs once, before any OnEnable has moved or restyled the texts, so the values it
        /// captures are the prefab defaults.
        /// </summary>
        private void Awake()
        {
            originalInfoFontAsset = infoText.font;
            originalRequestFontAsset = requestButtonText.font;
            originalPrintScoreFontAsset = printScoreText.font;
            originalFloatingShapesFontAsset = floatingShapesText.font;

            originalTxtPosX = floatingShapesText.transform.localPosition.x;
            originalSignPosX = floatingShapesTick.transform.localPosition.x;
            originalHelpIconPosX = cutOffInfoButton.transform.localPosition.x;

            originalTxtAlignment = floatingShapesText.alignment;
        }

        /// <summary>
        /// Clears any selection and reports it before the state machine's listeners are attached,
        /// so they never see that change. It then turns on the check result display and lays the
        /// panel out for the current language.
        /// </summary>
        private void OnEnable()
        {
            if (ShapeManager.Instance && PrintCheckFSM.Instance)
            {
                ShapeManager.Instance.selectedShapes.Clear();
                ShapeManager.Instance.OnSelectionChanged();
                // C# event removal does nothing when the handler is not attached. Removing before
                // adding keeps a repeated enable from stacking a second copy of each listener.
                ShapeManager.Instance.OnSelectedShapesChanged -= PrintCheckFSM.Instance.OnSelectionChangedListener;
                ShapeManager.Instance.OnShapeDeleteComplete -= PrintCheckFSM.Instance.OnShapeDeleteCompleteListener;

                ShapeManager.Instance.OnSelectedShapesChanged += PrintCheckFSM.Instance.OnSelectionChangedListener;
                ShapeManager.Instance.OnShapeDeleteComplete += PrintCheckFSM.Instance.OnShapeDeleteCompleteListener;
            }

            if (PrintCheckFSM.Instance)
            {
                PrintCheckFSM.Instance.TogglePrintCheckResult(true);
            }

            // Sets up the info and request texts before the Arabic branch below rewrites them, so
            // the Arabic step works on the localized strings.
            if (UserSettings.Instance.IsSchoolUser)
            {
                ShowPrintShopOrderFunctionality();
            }
            else
            {
                HidePrintShopOrderFunctionality();
            }

            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                questionMarkText.alignment = TextAlignmentOptions.Left;
                infoText.font = FontManager.instance.ArabicTMPFont;
                requestButtonText.font = FontManager.instance.ArabicTMPFont;
                // Rewrites the already-set text for right-to-left display. The text's rect width
                // is passed truncated to an int, along with its font size.
                infoText.text = ArabicFixer.GetCorrectMultiLineTextTMP(infoText, infoText.text, (int)infoText.rectTransform.rect.width, infoText.fontSize);
                infoText.alignment = TextAlignmentOptions.TopRight;
                requestButtonText.text = ArabicFixer.GetCorrectMultiLineTextTMP(requestButtonText, requestButtonText.text, (int)requestButtonText.rectTransform.rect.width, requestButtonText.fontSize);

                // Each row's text is right-aligned and moved to arTxtPosX, and its signs move to
                // arSignPosX, which mirrors the default left-to-right layout.
                thinAreasText.alignment = TextAlignmentOptions.Right;
                thinAreasText.transform.localPosition = new Vector3(arTxtPosX, thinAreasText.transform.localPosition.y, thinAreasText.transform.localPosition.z);
                thinAreasWarning.transform.localPosition = new Vector3(arSignPosX, thinAreasWarning.transform.localPosition.y, thinAreasWarning.transform.localPosition.z);

                cutOffText.alignment = TextAlignmentOptions.Right;
                cutOffText.transform.localPosition = new Vector3(arTxtPosX, cutOffText.transform.localPosition.y, cutOffText.transform.localPosition.z);
                cutOffWarning.transform.localPosition = new Vector3(arSignPosX, cutOffWarning.transform.localPosition.y, cutOffWarning.transform.localPosition.z);
                cutOffInfoButton.transform.localPosition = new Vector3(arHelpIconPosX, cutOffInfoButton.transform.localPosition.y, cutOffInfoButton.transform.localPosition.z);
                // Swaps the help icon's glyph and font to match the Arabic layout; the else branch
                // puts back "?" and the default font.
                cutOffInfoButton.GetComponentInChildren<TextMeshProUGUI>().text = "؟";
                cutOffInfoButton.GetComponentInChildren<TextMeshProUGUI>().font = FontManager.instance.ArabicTMPFont;

                floatingShapesText.alignment = TextAlignmentOptions.Right;
                floatingShapesText.transform.localPosition = new Vector3(arTxtPosX, floatingShapesText.transform.localPosition.y, floatingShapesText.transform.localPosition.z);
                floatingShapesCross.transform.localPosition = new Vector3(arSignPosX, floatingShapesCross.transform.localPosition.y, floatingShapesCross.transform.localPosition.z);
                floatingShapesTick.transform.localPosition = new Vector3(arSignPosX, floatingShapesTick.transform.localPosition.y, floatingShapesTick.transform.localPosition.z);

                // Layouts without an unsupported-shapes row leave this field unassigned, so the
                // row is only touched when it exists.
                if (unsupportedShapesText != null)
                {
                    unsupportedShapesText.alignment = TextAlignmentOptions.Right;
                    unsupportedShapesText.transform.localPosition = new Vector3(arTxtPosX, unsupportedShapesText.transform.localPosition.y, unsupportedShapesText.transform.localPosition.z);
                    unsupportedShapesCross.transform.localPosition = new Vector3(arSignPosX, unsupportedShapesCross.transform.localPosition.y, unsupportedShapesCross.transform.localPosition.z);
                    unsupportedShapesTick.transform.localPosition = new Vector3(arSignPosX, unsupportedShapesTick.transform.localPosition.y, unsupportedShapesTick.transform.localPosition.z);
                }

            }
            else
            {
                // For Chinese, only the three fonts change and the method returns. The alignment
                // and position resets below are not run for Chinese.
                if (LanguageManager.Instance.IsCurrentLanguageTraditionalChinese || LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese)
                {
                    infoText.font = FontManager.instance.ChineseTMPFont;
                    requestButtonText.font = FontManager.instance.ChineseTMPFont;
                    cutOffInfoButton.GetComponentInChildren<TextMeshProUGUI>().font = FontManager.instance.ChineseTMPFont;
                    return;
                }

                // Ukrainian gets a bold Ukrainian font on the request button; other languages get
                // the captured original.
                requestButtonText.font = LanguageManager.Instance.IsCurrentLanguageUkrainian ? FontManager.instance.UkrainianBoldTMPFont : originalRequestFontAsset;

                questionMarkText.alignment = TextAlignmentOptions.Right;
                infoText.font = originalInfoFontAsset;
                infoText.alignment = TextAlignmentOptions.TopLeft;

                thinAreasText.alignment = originalTxtAlignment;
                thinAreasText.transform.localPosition = new Vector3(originalTxtPosX, thinAreasText.transform.localPosition.y, thinAreasText.transform.localPosition.z);
                thinAreasWarning.transform.localPosition = new Vector3(originalSignPosX, thinAreasWarning.transform.localPosition.y, thinAreasWarning.transform.localPosition.z);

                cutOffText.alignment = originalTxtAlignment;
                cutOffText.transform.localPosition = new Vector3(originalTxtPosX, cutOffText.transform.localPosition.y, cutOffText.transform.localPosition.z);
                cutOffWarning.transform.localPosition = new Vector3(originalSignPosX, cutOffWarning.transform.localPosition.y, cutOffWarning.transform.localPosition.z);
                cutOffInfoButton.transform.localPosition = new Vector3(originalHelpIconPosX, cutOffInfoButton.transform.localPosition.y, cutOffInfoButton.transform.localPosition.z);
                cutOffInfoButton.GetComponentInChildren<TextMeshProUGUI>().text = "?";
                cutOffInfoButton.GetComponentInChildren<TextMeshProUGUI>().font = originalFloatingShapesFontAsset;

                floatingShapesText.alignment = originalTxtAlignment;
                floatingShapesText.transform.localPosition = new Vector3(originalTxtPosX, floatingShapesText.transform.localPosition.y, floatingShapesText.transform.localPosition.z);
                floatingShapesCross.transform.localPosition = new Vector3(originalSignPosX, floatingShapesCross.transform.localPosition.y, floatingShapesCross.transform.localPosition.z);
                floatingShapesTick.transform.localPosition = new Vector3(originalSignPosX, floatingShapesTick.transform.localPosition.y, floatingShapesTick.transform.localPosition.z);

                if (unsupportedShapesText != null)
                {
                    unsupportedShapesText.alignment = originalTxtAlignment;
                    unsupportedShapesText.transform.localPosition = new Vector3(originalTxtPosX, unsupportedShapesText.transform.localPosition.y, unsupportedShapesText.transform.localPosition.z);
                    unsupportedShapesCross.transform.localPosition = new Vector3(originalSignPosX, unsupportedShapesCross.transform.localPosition.y, unsupportedShapesCross.transform.localPosition.z);
                    unsupportedShapesTick.transform.localPosition = new Vector3(originalSignPosX, unsupportedShapesTick.transform.localPosition.y, unsupportedShapesTick.transform.localPosition.z);
                }
            }
            
        }

        /// <summary>
        /// Mirrors OnEnable. The listeners come off first, so the selection notification that
        /// follows is not passed to the state machine. Then the result display and the cut platform
        /// view are turned off.
        /// </summary>
        private void OnDisable()
        {
            if (ShapeManager.Instance && PrintCheckFSM.Instance)
            {
                ShapeManager.Instance.OnSelectedShapesChanged -= PrintCheckFSM.Instance.OnSelectionChangedListener;
                ShapeManager.Instance.OnShapeDeleteComplete -= PrintCheckFSM.Instance.OnShapeDeleteCompleteListener;
                ShapeManager.Instance.OnSelectionChanged();
            }

            if (PrintCheckFSM.Instance)
            {
                PrintCheckFSM.Instance.TogglePrintCheckResult(false);
            }

            HideCutPlatform();
        }

        /// <summary>
        /// Switches between the unchecked view, shown for every state except Complete, and the
        /// checked view. It resets the error panel to the waiting message and sets the check button
        /// to cancel or start, depending on whether a check is running.
        /// </summary>
        public void SetDisplayState(PrintCheckStateType state)
        {
            // The progress bar is cleared only on Not_Checked, so other unchecked states keep
            // whatever fill SetProgress last set.
            if (state == PrintCheckStateType.Not_Checked)
            {
                progressFillImage.fillAmount = 0f;
            }

            uncheckedObject.SetActive(state != PrintCheckStateType.Complete);
            isCheckedObject.SetActive(state == PrintCheckStateType.Complete);
            HideUncheckedError();
            checkButton.SetTheme(PrintCheckFSM.IsPrintCheckInProgress ? "cancel" : "start");
            requestButton.SetTheme("enabled");
        }

        /// <summary>
        /// Shows the failure panel in place of the waiting panel; HideUncheckedError, which
        /// SetDisplayState also calls, swaps them back.
        /// </summary>
        public void ShowUncheckedError()
        {
            uncheckedWaitingPanel.SetActive(false);
            uncheckedFailedPanel.SetActive(true);
        }

        public void HideUncheckedError()
        {
            uncheckedWaitingPanel.SetActive(true);
            uncheckedFailedPanel.SetActive(false);
        }

        [UsedImplicitly]
        public void OnTipsButtonPressed()
        {
            ExternalLink.OpenPrintCheckTipsLink();
        }

        /// <summary>
        /// Applies a finished check: it refreshes the score, shows each issue row only when it
        /// applies, shows the cut platform and switches to the checked view.
        /// </summary>
        public void SetPrintCheckResult(PrintCheckResult result)
        {
            UpdatePrintScore(result);

            // This must come before UpdateFloatingShapeCounts below, because that method reads
            // _currentResult, not the parameter.
            _currentResult = result;
            // Font choice: Arabic first, then either Chinese, otherwise the original
            // floating-shapes font, which is also used for the thin-areas and cut-off texts.
            var currentLangFont = ArabicFixer.IsCurrentLanguageArabic ? FontManager.instance.ArabicTMPFont : LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese || LanguageManager.Instance.IsCurrentLanguageTraditionalChinese ? FontManager.instance.ChineseTMPFont : originalFloatingShapesFontAsset;

            // Uses the result's own printScore, while the gauge goes through the state machine.
            // With a score of 94 this row shows; with 95 it stays hidden.
            thinAreasPanel.SetActive(result.printScore < 95);
            thinAreasText.text = LanguageManager.Instance.GetTextValue("PrintCheckThinAreas");
            thinAreasText.font = currentLangFont;

            cutOffPanel.SetActive(result.platformCutStatus == PlatformCutState.OverlapRemoved);
            cutOffText.text = LanguageManager.Instance.GetTextValue("PrintCheckCutByPlatform");
            cutOffText.font = currentLangFont;

            // The row is hidden when the list is null or empty; the count step runs only when the
            // row is shown, so it never reads a null list here.
            floatingShapesPanel.SetActive(result.floatingShapeIds != null && result.floatingShapeIds.Count > 0);
            if (result.floatingShapeIds != null && result.floatingShapeIds.Count > 0)
            {
                UpdateFloatingShapeCounts();
                findFloatingShapeButton.SetTheme("find");
            }

            if (unsupportedShapesPanel != null)
            {
                // Despite its name, numItems is a bool: true when the result has at least one
                // unsupported shape id.
                var numItems = result.unsupportedShapeIds != null && result.unsupportedShapeIds.Count > 0;
                unsupportedShapesPanel.SetActive(numItems);
                if (numItems)
                {
                    UpdateUnsupportedShapeCounts();
                    findUnsupportedShapeButton.SetTheme("find");
                }
            }

            ShowCutPlatform();
            SetDisplayState(PrintCheckStateType.Complete);
            // Both find cursors restart at the first id of the new result.
            _findIndex = 0;
            _findUnsupportedIndex = 0;
        }

        /// <summary>
        /// Sets the gauge from the score the state machine reports for this result. A score of 95
        /// or above gives the green text, lime colour and a needle at -66 degrees. From 60 up to 95
        /// gives yellow, sunny and 0 degrees. Anything lower gives red, warmRed and 66 degrees. For
        /// example, 72 gives yellow with the needle at 0.
        /// </summary>
        private void UpdatePrintScore(PrintCheckResult result)
        {
            var currentLangFont = ArabicFixer.IsCurrentLanguageArabic ? FontManager.instance.ArabicTMPFont : LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese || LanguageManager.Instance.IsCurrentLanguageTraditionalChinese ? FontManager.instance.ChineseTMPFont : originalPrintScoreFontAsset;

            var printScore = PrintCheckFSM.Instance.GetCurrentPrintScore(result);
            var printScoreTextStr = printScore >= 95f ? LanguageManager.Instance.GetTextValue("PrintCheckGreen") : printScore >= 60f ? LanguageManager.Instance.GetTextValue("PrintCheckYellow") : LanguageManager.Instance.GetTextValue("PrintCheckRed");
            printScoreText.text = printScoreTextStr;
            printScoreText.font = currentLangFont;
            printScoreText.color = printScore >= 95f ? Colours.Instance.lime : printScore >= 60f ? Colours.Instance.sunny : Colours.Instance.warmRed;
            printScoreNeedle.transform.localEulerAngles = new Vector3(0, 0, printScore >= 95f ? -66f : printScore >= 60f ? 0f : 66f);
        }

        /// <summary>
        /// Sets the progress bar fill directly; the value is passed through unchanged.
        /// </summary>
        public void SetProgress(float value)
        {
            progressFillImage.fillAmount = value;
        }

        /// <summary>
        /// Starts a check on the current shape canvas. The results come back later through
        /// SetProgress and SetPrintCheckResult.
        /// </summary>
        public void OnCheckButtonPressed()
        {
            PrintCheckFSM.Instance.RunPrintCheck(ShapeManager.Instance.shapeCanvas);
        }

        /// <summary>
        /// Shows the platform cut grid and hides the base renderer and grid projector. It does
        /// nothing if either editor singleton is missing.
        /// </summary>
        public void ShowCutPlatform()
        {
            if (ReferenceManagerEditor.Instance == null || EditorPlatformHandler.Instance == null)
            {
                return;
            }

            EditorPlatformHandler.Instance.PlatformCutGrid.SetActive(true);
            ReferenceManagerEditor.Instance.baseInnerRenderer.enabled = false;
            ReferenceManagerEditor.Instance.baseGridProjector.enabled = false;
        }

        /// <summary>
        /// Undoes ShowCutPlatform. The grid projector comes back only if the workspace floor state
        /// is Grid.
        /// </summary>
        public void HideCutPlatform()
        {
            if (ReferenceManagerEditor.Instance == null || EditorPlatformHandler.Instance == null)
            {
                return;
            }

            EditorPlatformHandler.Instance.PlatformCutGrid.SetActive(false);
            ReferenceManagerEditor.Instance.baseInnerRenderer.enabled = true;
            ReferenceManagerEditor.Instance.baseGridProjector.enabled = DesignManager.Instance.workspace.platformState == WorkspacePanel.FloorState.Grid;
        }

        /// <summary>
        /// Focuses the next floating shape that still exists on the canvas, skipping deleted ids
        /// and wrapping at the end of the list. For example, with ids [a, b, c], b deleted and
        /// _findIndex at 1, the loop moves to 2 and focuses c. The cursor then wraps to 0, so the
        /// next press focuses a.
        /// </summary>
        public void OnFindButtonPressed()
        {
            // The loop below ends only when it reaches an id still in ShapesDict. The state
            // machine's count is checked first so that it does not start when the count is zero.
            if (PrintCheckFSM.Instance.GetCurrentFloatingShapeCount() == 0)
            {
                Debug.LogWarning("Pressed Find when there are zero floating shapes");
                return;
            }

            while (!ShapeManager.Instance.shapeCanvas.ShapesDict.ContainsKey(_currentResult.floatingShapeIds[_findIndex]))
            {
                _findIndex++;
                if (_findIndex >= _currentResult.floatingShapeIds.Count)
                {
                    _findIndex = 0;
                }
            }

            PrintCheckFSM.Instance.FocusShape(_currentResult.floatingShapeIds[_findIndex]);

            _findIndex++;
            if (_findIndex >= _currentResult.floatingShapeIds.Count)
            {
                _findIndex = 0;
            }

            // The list length counts deleted ids too, so the button shows "findNext" whenever the
            // result listed more than one shape.
            if (_currentResult.floatingShapeIds.Count > 1)
            {
                findFloatingShapeButton.SetTheme("findNext");
            }
        }

        /// <summary>
        /// Selects every floating shape from the result that is still on the canvas, deletes the
        /// selection in one call, then recounts. The recount turns the row to its tick state and
        /// disables its buttons if nothing remains.
        /// </summary>
        public void OnDeleteAllButtonPressed()
        {
            ShapeManager.Instance.selectedShapes.Clear();
            foreach (var kvp in _currentResult.floatingShapeIds)
            {
                if (ShapeManager.Instance.shapeCanvas.ShapesDict.ContainsKey(kvp))
                {
                    ShapeManager.Instance.selectedShapes.Add(ShapeManager.Instance.shapeCanvas.ShapesDict[kvp]);
                }
            }

            ShapeManager.Instance.OnSelectionChanged();
            ShapeManager.Instance.DeleteShape(true, false, true);

            UpdateFloatingShapeCounts();
        }

        /// <summary>
        /// Counts the result's floating shape ids that are still on the canvas and updates the
        /// row's text, sign and button themes. It then refreshes the unsupported row and the score
        /// gauge as well.
        /// </summary>
        public void UpdateFloatingShapeCounts()
        {
            if (_currentResult == null)
            {
                return;
            }

            var shapeCount = 0;
            foreach (var kvp in _currentResult.floatingShapeIds)
            {
                if (ShapeManager.Instance.shapeCanvas.ShapesDict.ContainsKey(kvp))
                {
                    shapeCount++;
                }
            }

            // A count of 1 uses the singular string; any other count, 0 included, fills the
            // "<num>" placeholder of the plural string. For example, 3 ids with 2 still present
            // gives the plural text with 2.
            floatingShapesText.text = shapeCount == 1 ? LanguageManager.Instance.GetTextValue("FloatingShapesSingle") : LanguageManager.Instance.GetTextValue("FloatingShapesMultiple").Replace("<num>", shapeCount.ToString());

            var currentLangFont = ArabicFixer.IsCurrentLanguageArabic ? FontManager.instance.ArabicTMPFont : LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese || LanguageManager.Instance.IsCurrentLanguageTraditionalChinese ? FontManager.instance.ChineseTMPFont : originalFloatingShapesFontAsset;
            floatingShapesText.font = currentLangFont;
            floatingShapesCross.SetActive(shapeCount > 0);
            floatingShapesTick.SetActive(shapeCount == 0);

            // At zero the find and delete buttons are disabled, so the find handler's zero-count
            // guard is a second line of defence.
            findFloatingShapeButton.SetTheme(shapeCount == 0 ? "disabled" : "find");
            deleteAllButton.SetTheme(shapeCount == 0 ? "disabled" : "enabled");


            UpdateUnsupportedShapeCounts();
            UpdatePrintScore(_currentResult);
        }


        /// <summary>
        /// The unsupported-shape version of OnFindButtonPressed, with the same skip, wrap and zero
        /// guard, using _findUnsupportedIndex.
        /// </summary>
        [UsedImplicitly]
        public void OnFindUnsupportedShapeButtonPressed()
        {
            if (PrintCheckFSM.Instance.GetCurrentUnsupportedShapeCount() == 0)
            {
                Debug.LogWarning("Pressed Find when there are zero unsupported shapes");
                return;
            }

            while (!ShapeManager.Instance.shapeCanvas.ShapesDict.ContainsKey(_currentResult.unsupportedShapeIds[_findUnsupportedIndex]))
            {
                _findUnsupportedIndex++;
                if (_findUnsupportedIndex >= _currentResult.unsupportedShapeIds.Count)
                {
                    _findUnsupportedIndex = 0;
                }
            }

            PrintCheckFSM.Instance.FocusShape(_currentResult.unsupportedShapeIds[_findUnsupportedIndex]);

            _findUnsupportedIndex++;
            if (_findUnsupportedIndex >= _currentResult.unsupportedShapeIds.Count)
            {
                _findUnsupportedIndex = 0;
            }

            if (_currentResult.unsupportedShapeIds.Count > 1)
            {
                findUnsupportedShapeButton.SetTheme("findNext");
            }
        }

        /// <summary>
        /// Unlike the floating-shapes delete, this recounts only the unsupported row; the score
        /// gauge is not refreshed here.
        /// </summary>
        [UsedImplicitly]
        public void OnDeleteAllUnsupportedButtonPressed()
        {
            ShapeManager.Instance.selectedShapes.Clear();
            foreach (var kvp in _currentResult.unsupportedShapeIds)
            {
                if (ShapeManager.Instance.shapeCanvas.ShapesDict.ContainsKey(kvp))
                {
                    ShapeManager.Instance.selectedShapes.Add(ShapeManager.Instance.shapeCanvas.ShapesDict[kvp]);
                }
            }

            ShapeManager.Instance.OnSelectionChanged();
            ShapeManager.Instance.DeleteShape(true, false, true);

            UpdateUnsupportedShapeCounts();
        }

        /// <summary>
        /// Does nothing before the first result or when the layout has no unsupported row.
        /// Otherwise it counts the unsupported ids still on the canvas and updates that row, the
        /// same way the floating row is updated.
        /// </summary>
        public void UpdateUnsupportedShapeCounts()
        {
            if (_currentResult == null)
            {
                return;
            }

            if (unsupportedShapesPanel == null)
            {
                return;
            }

            var shapeCount = 0;
            foreach (var kvp in _currentResult.unsupportedShapeIds)
            {
                if (ShapeManager.Instance.shapeCanvas.ShapesDict.ContainsKey(kvp))
                {
                    shapeCount++;
                }
            }

            unsupportedShapesText.text = shapeCount == 1 ? LanguageManager.Instance.GetTextValue("UnsupportedShapesSingle") : LanguageManager.Instance.GetTextValue("UnsupportedShapesMultiple").Replace("<num>", shapeCount.ToString());

            var currentLangFont = ArabicFixer.IsCurrentLanguageArabic ? FontManager.instance.ArabicTMPFont : LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese || LanguageManager.Instance.IsCurrentLanguageTraditionalChinese ? FontManager.instance.ChineseTMPFont : originalFloatingShapesFontAsset;
            unsupportedShapesText.font = currentLangFont;
            unsupportedShapesCross.SetActive(shapeCount > 0);
            unsupportedShapesTick.SetActive(shapeCount == 0);

            findUnsupportedShapeButton.SetTheme(shapeCount == 0 ? "disabled" : "find");
            deleteAllUnsupportedButton.SetTheme(shapeCount == 0 ? "disabled" : "enabled");
        }

        /// <summary>
        /// Only school users get the request button and the school info text; OnEnable picks this
        /// method or HidePrintShopOrderFunctionality.
        /// </summary>
        private void ShowPrintShopOrderFunctionality()
        {
            requestButton.gameObject.SetActive(true);
            infoText.gameObject.SetActive(true);
            infoText.text = LanguageManager.Instance.GetTextValue("PrintshopSchoolInfo");
            requestButtonText.text = LanguageManager.Instance.GetTextValue("PrintshopRequestButton");
        }

        private void HidePrintShopOrderFunctionality()
        {
            requestButton.gameObject.SetActive(false);
            infoText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Checks run in order: a school user already at or above maxPrintSlots gets the no-slots
        /// popup, and a current score below 95 gets the warning popup. Only when both checks pass
        /// is the print requested.
        /// </summary>
        public void OnRequestPrintButtonPressed()
        {
            if (UserSettings.Instance.IsSchoolUser && DesignManager.Instance.GetUserPrintSlotCount() >= PrintCheckFSM.Instance.maxPrintSlots)
            {
                PopupGenerator.QueuePopupWithData("PrintCheckNoSlotsPopup");
                return;
            }

            if (PrintCheckFSM.Instance.GetCurrentPrintScore() < 95)
            {
                PopupGenerator.QueuePopupWithData("PrintCheckWarningPopup");
                return;
            }

            PrintCheckFSM.Instance.RequestPrint();
        }

        /// <summary>
        /// Shows an info popup with the localized cut-off warning title and message.
        /// </summary>
        public void OnCutOffInfoButtonPressed()
        {
            beCarefulTitle = LanguageManager.Instance.GetTextValue("PrintCheckBeCareful");
            beCarefulMsg = LanguageManager.Instance.GetTextValue("PrintCheckBeCarefulMsg");
            PopupManager.Instance.ShowInfoPopup(beCarefulTitle, beCarefulMsg, "", null, "", PopupType.message, "", "", false);
        }

        [UsedImplicitly]
        public void OnHelpButtonPressed()
        {
            ExternalLink.OpenPrintCheckHelpLink();
        }

        /// <summary>
        /// Opens the report popup set to the print shop problem type.
        /// </summary>
        public void OnReportAProblemButtonPressed()
        {
            PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportPrintShopProblem, null);
        }
    }
}
