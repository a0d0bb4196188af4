/*
 * Static helpers around Doozy's UIPopup. Each Queue method fetches a popup by name, fills its text
 * or data, sets a queue rank and shows it through UIPopupManager with queueing on, while
 * ShowViewPopup shows it without queueing. Text goes through the LocalisedTextExtension on each
 * label or button text, except in ShowToast, which sets TextMeshPro text directly. Labels and
 * buttons are addressed by index in popup.Data, so prefabs must order them title, message and
 * confirm, cancel, close. A null from UIPopup.GetPopup makes each method return null or do
 * nothing.
 */
using Doozy.Engine.UI;
using CyneRa.Legacy;
using SmartLocalization.Editor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Custom.Tool
{
    public static class PopupGenerator
    {
        #region StaticProperties

        public static bool IsPopupDisplaying => UIPopup.AnyPopupVisible;

        #endregion

        #region StaticMethods

        public static void HideCurrentPopup(bool instantAction = false)
        {
            // Does nothing when there is no last shown popup; otherwise hides that popup,
            // instantly if asked.
            UIPopup currentPopupUI = UIPopup.LastShownPopup;

            if (currentPopupUI)
            {
                currentPopupUI.Hide(instantAction);
            }
        }

        public static void HidePopup(string popupName, bool instant = false)
        {
            UIPopup.HidePopup(popupName, instant);
        }

        /// <summary>
        /// Scans the visible popups in order, comparing names with exact, case-sensitive equality.
        /// </summary>
        public static bool IsPopupOpened(string popupPrefabName)
        {
            foreach (UIPopup popupObj in UIPopup.VisiblePopups)
            {
                if (popupObj.PopupName == popupPrefabName)
                {
                    return true;
                }
            }

            return false;
        }

        public static UIPopup QueuePopupWithData(string prefabTypeName, object data = null, int queueRank = 0)
        {
            UIPopup popupUi = UIPopup.GetPopup(prefabTypeName);

            if (popupUi == null)
            {
                return null;
            }

            // Data reaches only popups whose prefab carries UIPopupExtension. For any other popup
            // the data argument is dropped and the plain popup is queued.
            UIPopupExtension uiPopupExtension = popupUi.GetComponent<UIPopupExtension>();

            if (uiPopupExtension == null)
            {
                popupUi.QueueRank = queueRank;
                popupUi.AddToPopupQueue = true;
                UIPopupManager.ShowPopup(popupUi, popupUi.AddToPopupQueue);
                return popupUi;
            }

            uiPopupExtension.SetData(data);
            uiPopupExtension.QueueRank = queueRank;
            uiPopupExtension.AddToPopupQueue = true;
            UIPopupManager.ShowPopup(uiPopupExtension, uiPopupExtension.AddToPopupQueue);
            // The extension is returned in place of the plain component, so callers get the object
            // that received the data.
            return uiPopupExtension;
        }

        public static UIPopup QueuePopup(string prefabTypeName, string titleTextLocalised, string messageTextLocalised,
            int queueRank = 0)
        {
            UIPopup popupUi = UIPopup.GetPopup(prefabTypeName);

            if (popupUi == null)
            {
                return null;
            }

            // Expects at least two labels, with index 0 as the title and index 1 as the message.
            TextMeshProUGUI titleTextDisplay = GetLabelTextDisplayAt(popupUi, 0);
            TextMeshProUGUI messageTextDisplay = GetLabelTextDisplayAt(popupUi, 1);

            // Apply localized text to UI text displays.
            SetDisplayedText(titleTextDisplay, titleTextLocalised);
            SetDisplayedText(messageTextDisplay, messageTextLocalised);


            popupUi.QueueRank = queueRank;
            popupUi.AddToPopupQueue = true;
            UIPopupManager.ShowPopup(popupUi, popupUi.AddToPopupQueue);
            return popupUi;
        }

        public static UIPopup QueuePopup(string prefabTypeName, int queueRank = 0)
        {
            UIPopup popupUi = UIPopup.GetPopup(prefabTypeName);

            if (popupUi == null)
            {
                return null;
            }

            popupUi.QueueRank = queueRank;
            popupUi.AddToPopupQueue = true;
            UIPopupManager.ShowPopup(popupUi, popupUi.AddToPopupQueue);
            return popupUi;
        }

        public static UIPopup QueueUniversalConfirmPopup(string prefabTypeName,
            string titleLocalised, string messageLocalised,
            string confirmLocalised, string cancelLocalised,
            UnityAction confirmAction, UnityAction cancelAction, UnityAction closeAction,
            int queueRank = 0)
        {
            // A null or empty name falls back to the UniversalConfirmPopup prefab.
            if (string.IsNullOrEmpty(prefabTypeName))
            {
                prefabTypeName = "UniversalConfirmPopup";
            }

            UIPopup popup = UIPopup.GetPopup(prefabTypeName);

            if (popup == null)
            {
                return null;
            }

            TextMeshProUGUI titleTextDisplay = GetLabelTextDisplayAt(popup, 0);
            TextMeshProUGUI messageTextDisplay = GetLabelTextDisplayAt(popup, 1);
            TextMeshProUGUI confirmTextDisplay = GetButtonTextDisplayAt(popup, 0);
            TextMeshProUGUI cancelTextDisplay = GetButtonTextDisplayAt(popup, 1);

            // Apply localized text to UI text displays.
            SetDisplayedText(titleTextDisplay, titleLocalised);
            SetDisplayedText(messageTextDisplay, messageLocalised);
            SetDisplayedText(confirmTextDisplay, confirmLocalised);
            SetDisplayedText(cancelTextDisplay, cancelLocalised);

            // Assign button actions
            UnityAction[] actions = new[] { confirmAction, cancelAction, closeAction };

            // Actions pair with buttons by index: confirm to button 0, cancel to 1 and close to 2.
            // Extra buttons or actions are ignored, and a null action leaves its button without a
            // listener from this method.
            var buttons = popup.Data.Buttons;

            for (int i = 0; i < buttons.Count && i < actions.Length; i++)
            {
                // The local is declared inside the loop, so each lambda captures its own action
                // and not the last one.
                UnityAction action = actions[i];
                if (action == null)
                {
                    continue;
                }

                buttons[i].Button.onClick.AddListener(() =>
                {
                    // Hide is called before the action runs.
                    popup.Hide(false);
                    action?.Invoke();
                });
            }

            // Overlay clicks are enabled to hide this popup, unlike in the other queue methods
            // here.
            popup.HideOnClickOverlay = true;
            popup.QueueRank = queueRank;
            popup.AddToPopupQueue = true;
            UIPopupManager.ShowPopup(popup, popup.AddToPopupQueue);
            return popup;
        }

        public static UIPopup ShowViewPopup(string prefabTypeName, object data = null)
        {
            UIPopup popupUi = UIPopup.GetPopup(prefabTypeName);

            if (popupUi == null)
            {
                return null;
            }

            UIPopupExtension uiPopupExtension = popupUi.GetComponent<UIPopupExtension>();

            if (uiPopupExtension != null)
            {
                uiPopupExtension.SetData(data);
                // The false second argument keeps the popup out of the queue, matching how the
                // queue methods pass AddToPopupQueue.
                UIPopupManager.ShowPopup(uiPopupExtension, false, false);
                return uiPopupExtension;
            }

            UIPopupManager.ShowPopup(popupUi, false, false);
            return popupUi;
        }


        public static void ShowToast(string messageText)
        {
            UIPopup popupUi = UIPopup.GetPopup("ToastPopup");

            if (popupUi == null)
            {
                return;
            }

            // Sets the raw string on the first label and bypasses LocalisedTextExtension, whereas
            // ShowSketchToast goes through it.
            popupUi.Data.Labels[0].GetComponent<TextMeshProUGUI>().text = messageText;
            popupUi.QueueRank = 99;
            popupUi.AddToPopupQueue = true;
            UIPopupManager.ShowPopup(popupUi, popupUi.AddToPopupQueue);
        }

        public static void ShowSketchToast(string messageTextLocalised)
        {
            UIPopup popupUi = UIPopup.GetPopup("SketchToastPopup");

            if (popupUi == null)
            {
                return;
            }

            popupUi.Data.Labels[0]
                .GetComponent<LocalisedTextExtension>()
                .SetLocalisedText(messageTextLocalised);

            popupUi.QueueRank = 99;
            popupUi.AddToPopupQueue = true;
            UIPopupManager.ShowPopup(popupUi, popupUi.AddToPopupQueue);
        }


        public static UICanvas GetPopupCanvas()
        {
            // Looks up the canvas registered under the name PopupCanvas.
            return UICanvas.GetUICanvas("PopupCanvas");
        }

        #endregion

        #region PrivateMethods

        private static TextMeshProUGUI GetLabelTextDisplayAt(UIPopup popup, int index)
        {
            return popup.Data.Labels[index].GetComponent<TextMeshProUGUI>();
        }

        private static TextMeshProUGUI GetButtonTextDisplayAt(UIPopup popup, int index)
        {
            // Takes the first TextMeshProUGUI found on the button or its children.
            return popup.Data.Buttons[index].GetComponentInChildren<TextMeshProUGUI>();
        }

        private static void SetDisplayedText(TextMeshProUGUI textDisplay, string textLocalised)
        {
            // Only an exactly empty string keeps the prefab's text; null is still passed on to
            // SetLocalisedText.
            if (textLocalised == string.Empty)
            {
                return;
            }

            // The TextMeshProUGUI is used only to reach the LocalisedTextExtension on the same
            // object, and that component sets the text.
            textDisplay.GetComponent<LocalisedTextExtension>().SetLocalisedText(textLocalised);
        }

        #endregion
    }
}
