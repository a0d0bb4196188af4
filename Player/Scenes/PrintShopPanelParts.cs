using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The widgets of the editor's print shop panel (PrintShopPanel), as its prefab holds them: one child per
    /// serialized field, and on each of its theme buttons (MEButtonUGUI) the themes the panel switches between; each of its buttons but the request button runs its method, and its help, tips and report buttons theirs.
    /// </summary>
    public static class PrintShopPanelParts
    {
        static readonly string[] ButtonThemes = { "start", "cancel", "enabled", "disabled", "find", "findNext" };

        public static void Fill(Component panel)
        {
            if (panel == null) return;
            var buttonType = Find("CyneRa.Legacy.MEButtonUGUI");
            foreach (var field in panel.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                var child = MakeUI(field.Name, panel.transform);
                // (The cut-off info button shows its "?" in a label.)
                if (field.FieldType == typeof(GameObject)) { field.SetValue(panel, child); if (field.Name == "cutOffInfoButton") MakeUI("Label", child.transform).AddComponent<TextMeshProUGUI>(); }
                else if (field.FieldType == typeof(TextMeshProUGUI)) field.SetValue(panel, child.AddComponent<TextMeshProUGUI>());
                else if (field.FieldType == typeof(Image)) field.SetValue(panel, child.AddComponent<Image>());
                else if (buttonType != null && field.FieldType == buttonType) field.SetValue(panel, ThemeButton(child, buttonType));
                else UnityEngine.Object.Destroy(child);
            }
            // Each result panel holds its text, signs and buttons (shown and hidden with it), the unchecked object its waiting and failed
            // panels, the checked object the score, its needle and the result panels, the request button its text.
            foreach (var (holder, parts) in new[] { ("uncheckedObject", "uncheckedWaitingPanel uncheckedFailedPanel"), ("thinAreasPanel", "thinAreasText thinAreasWarning"),
                ("cutOffPanel", "cutOffText cutOffInfoButton cutOffWarning"), ("floatingShapesPanel", "floatingShapesText floatingShapesCross floatingShapesTick findFloatingShapeButton deleteAllButton"),
                ("unsupportedShapesPanel", "unsupportedShapesText unsupportedShapesCross unsupportedShapesTick findUnsupportedShapeButton deleteAllUnsupportedButton"),
                ("isCheckedObject", "printScoreText printScoreNeedle thinAreasPanel cutOffPanel floatingShapesPanel unsupportedShapesPanel"), ("requestButton", "requestButtonText") })
                foreach (var part in parts.Split(' '))
                    panel.transform.Find(part)?.SetParent(panel.transform.Find(holder), false);
            // Before any check only the waiting panel shows (SetDisplayState shows the checked object, ShowUncheckedError the failed panel).
            foreach (var hidden in new[] { "isCheckedObject", "uncheckedFailedPanel" }) ((GameObject)Get(panel, hidden)).SetActive(false);
            // Each button runs its method: the check, the floating and unsupported shapes' find and delete all, the cut-off info
            // (the request button, shown to school users only, is left as it was).
            foreach (var (button, method) in new[] { ("checkButton", "OnCheckButtonPressed"), ("findFloatingShapeButton", "OnFindButtonPressed"),
                ("deleteAllButton", "OnDeleteAllButtonPressed"), ("findUnsupportedShapeButton", "OnFindUnsupportedShapeButtonPressed"),
                ("deleteAllUnsupportedButton", "OnDeleteAllUnsupportedButtonPressed"), ("cutOffInfoButton", "OnCutOffInfoButtonPressed") })
            {
                var field = Get(panel, button);
                var go = field is Component component ? component.gameObject : field as GameObject;
                if (go != null) (go.GetComponent<Button>() ?? go.AddComponent<Button>()).onClick.AddListener(() => panel.GetType().GetMethod(method).Invoke(panel, null));
            }
            // Its help and tips buttons (each opens its page) and its report-a-problem button (the report popup).
            foreach (var (button, method) in new[] { ("helpButton", "OnHelpButtonPressed"), ("tipsButton", "OnTipsButtonPressed"), ("reportAProblemButton", "OnReportAProblemButtonPressed") })
                MakeUI(button, panel.transform).AddComponent<Button>().onClick.AddListener(() => panel.GetType().GetMethod(method).Invoke(panel, null));
        }

        static Component ThemeButton(GameObject go, Type buttonType)
        {
            go.AddComponent<Button>();
            var button = go.AddComponent(buttonType);
            Set(button, "label", MakeUI("Label", go.transform).AddComponent<TextMeshProUGUI>());
            var themeType = buttonType.GetNestedType("ColourTheme");
            var imageColourType = buttonType.GetNestedType("ImageColour");
            var themes = Array.CreateInstance(themeType, ButtonThemes.Length);
            for (int i = 0; i < ButtonThemes.Length; i++)
            {
                object theme = Activator.CreateInstance(themeType);
                themeType.GetField("name").SetValue(theme, ButtonThemes[i]);
                themeType.GetField("imageColours").SetValue(theme, Array.CreateInstance(imageColourType, 0));
                themeType.GetField("enableObjects").SetValue(theme, new GameObject[0]);
                themeType.GetField("interactable").SetValue(theme, ButtonThemes[i] != "disabled");
                themes.SetValue(theme, i);
            }
            Set(button, "colourThemes", themes);
            return button;
        }
    }
}
