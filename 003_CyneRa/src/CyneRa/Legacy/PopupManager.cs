/*
 * Creates, tracks and closes the app's modal popups. Most Show methods build a popup through
 * CreatePopup, which instantiates a prefab under ReferenceManagerSplash.Instance.popupHighRoot,
 * plays the open animation and sound, and moves it onto the popup camera's layer. The caller then
 * sets its z offset, panel depth and name, and records it in fields such as currentPopup,
 * currentInfoPopup or currentTextPopup. ShortcutPressed, ButtonPress and CloseAllPopups later read
 * those fields to press or close the right popup. Answers come back either by SendMessage to a
 * receiver GameObject and method name, or through button EventDelegates wired here. Awake must run
 * before any static helper, since they read Instance or instance.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using CyneRa.Common.Util;
using UnityEngine;
using SmartLocalization;
using CyneRa.Common;
using CyneRa.Common.ExternalLink;
using Custom.Tool;

namespace CyneRa.Legacy
{
    /// <summary>
    /// One instance per scene is expected: Awake overwrites the static reference without checking,
    /// so the last PopupManager to wake becomes the one every static helper uses.
    /// </summary>
    public class PopupManager : MonoBehaviour
    {
        /// <summary>
        /// Prefabs assigned in the inspector. Each Show method instantiates one of them, so one
        /// left unassigned only fails when its popup is first shown.
        /// </summary>
        public GameObject popupPromisePrefab;
        public GameObject popupInfoPrefab;
        public GameObject popupCreditsPrefab;
        public GameObject popupYesNoWithoutHeaderPrefab;
        public GameObject popupForEducatorsPrefab;
        public GameObject yesNoStudentPrefab;
        public GameObject popupInfoLicensePrefab;
        public GameObject popupCommentReplyPrefab;
        public GameObject popupReplayCommentPrefab;
        public GameObject setChallengeInfoPrefab;
        public GameObject popupInfo2RowPrefab;
        public GameObject reportDesignPrefab;
        public GameObject editDetailsPrefab;
        public GameObject sendSTLPrefab;
        public GameObject loadingIndicatorPrefab;
        public GameObject uploadProgressBarPrefab;
        public GameObject proxyDetailsPopupPrefab;
        public GameObject imageEditorPrefab;
        public GameObject replaceSubmissionPopupPrefab;
        public GameObject popupSchoolDetailsPrefab;
        public GameObject popupFeedbackPrefab;
        public GameObject popupEditMeshInfoPrefab;
        public GameObject popupGetStlPrefab;
        /// <summary>
        /// needKeyPopup, outOfDatePopup, syncUserPopup and emailInUsePopup are prefabs too, despite
        /// lacking the Prefab suffix; their Show methods instantiate them directly.
        /// </summary>
        public GameObject needKeyPopup;
        public GameObject outOfDatePopup;
        public GameObject uiMedalPrefab;
        public GameObject syncUserPopup;
        public GameObject emailInUsePopup;
        public GameObject userPopup;
        /// <summary>
        /// _challengePathSubmitPrefab, _shaperImportPrefab and _needUpdateForCoursePrefab are
        /// loaded from Resources the first time their Show method runs. They are then cached, so
        /// later calls skip the load.
        /// </summary>
        private GameObject _challengePathSubmitPrefab;
        private GameObject _learnHelpOptionsPrefab;
        private GameObject _shaperImportPrefab;
        private GameObject _needUpdateForCoursePrefab;
        public string currentPopupData;
        /// <summary>
        /// GetIconBackgroundColourFromType returns one of these two colours for every popup type
        /// except printslot.
        /// </summary>
        public Color alertIconBackgroundColor;
        public Color questionIconBackgroundColor;
        public Color orange;
        public Color purple;
        public Color green;
        public Color blue;
        public Color pink;
        public Color yellow;
        public Color red;
        /// <summary>
        /// Re-entrance guard for keyboard shortcuts. ShortcutPressed ignores presses while it is
        /// true. It is cleared at once for single-button popups, and otherwise by ButtonPress after
        /// its 0.25 s wait.
        /// </summary>
        public bool processingShortcut = false;

        /// <summary>
        /// Exposes currentPopup. CreatePopup is static and sets it through Instance for every
        /// prefab that carries a SimplePopup.
        /// </summary>
        public SimplePopup CurrentPopup
        {
            get => this.currentPopup;
            set
            {
                this.currentPopup = value;
            }
        }

        /// <summary>
        /// Applied as localScale when PerfManager reports a small screen, enlarging popups by 10%
        /// in x and y while z stays 1. It replaces the Vector3.one set during creation, so it must
        /// be applied last.
        /// </summary>
        public static Vector3 smallScreenPopupScale = new Vector3(1.1f, 1.1f, 1f);

        /// <summary>
        /// At most one info popup is tracked. ShowInfoPopup dismisses this one through its center
        /// button before building another, and UnsetCurrentInfoPopup clears it.
        /// </summary>
        private SimplePopup currentInfoPopup;
        /// <summary>
        /// The most recently shown SimplePopup, and the target of shortcuts and CloseAllPopups. It
        /// is overwritten rather than stacked, so after a second popup appears the first can no
        /// longer be reached through this field.
        /// </summary>
        private SimplePopup currentPopup;
        /// <summary>
        /// Fallback target for shortcuts when currentPopup is null. LicenseKeyAdded and
        /// CloseAllPopups also use it.
        /// </summary>
        public TextInputPopup currentTextPopup;
        public ReportPopup currentReportPopup;
        public PromisePopup currentPromisePopup;
        /// <summary>
        /// Created once and reused by later ShowMembersOnlyPopup calls until the object is
        /// destroyed.
        /// </summary>
        public PopupMembersOnly currentMembersOnlyPopup;
        public UserPopup currentUserPopup;
        public PopupSyncUser currentSyncUserPopup;

        private static PopupManager instance = null;
        public List<string> loadingHeroesForUserPopup = new List<string>();
        public List<string> loadingPartsForUserPopup = new List<string>();
        /// <summary>
        /// Stays null until some PopupManager's Awake has run.
        /// </summary>
        public static PopupManager Instance
        {
            get
            {
                return PopupManager.instance;
            }
        }

        private void Awake()
        {
            PopupManager.instance = this;
        }

        /// <summary>
        /// Turns a key press into a button press. Escape maps to the right button, any other
        /// shortcut to the left one, and a single-button popup's center button is clicked directly.
        /// For two-button popups the button's OnPressed runs now, and the click message follows
        /// from ButtonPress after a delay.
        /// </summary>
        public void ShortcutPressed(bool escape)
        {
            // When no SimplePopup is showing and the focused input field has submit handlers, a
            // non-escape key belongs to that field, so nothing is pressed.
            if (currentPopup == null && !escape && UIInput.selection != null && UIInput.selection.onSubmit.Count > 0)
            {
                return;
            }

            // With no popup at all there is no button to press.
            if (currentPopup == null && currentTextPopup == null)
            {
                return;
            }

            // A press that arrives during the 0.25 s wait of an earlier one is dropped.
            if (processingShortcut == true)
            {
                return;
            }

            processingShortcut = true;

            // Single-button popups skip the coroutine. The center click happens at once and the
            // guard is released here.
            if (currentPopup != null && currentPopup.singleButton == true)
            {
                currentPopup.OnCenterButtonClicked();
                processingShortcut = false;

                return;
            }

            // currentPopup wins over currentTextPopup. The earlier return guarantees at least one
            // of them is non-null on both branches.
            if (escape == true)
            {
                if (currentPopup != null)
                {
                    currentPopup.buttonRight.OnPressed();
                }
                else
                {
                    currentTextPopup.buttonRight.OnPressed();
                }

                StartCoroutine(ButtonPress(false));
            }
            else
            {
                if (currentPopup != null)
                {
                    currentPopup.buttonLeft.OnPressed();
                }
                else
                {
                    currentTextPopup.buttonLeft.OnPressed();
                }

                StartCoroutine(ButtonPress(true));
            }
        }

        /// <summary>
        /// After 0.25 s, sends OnLeftButtonClicked or OnRightButtonClicked to whichever popup is
        /// current at that moment. If a new popup replaced the pressed one during the wait, the new
        /// one gets the message.
        /// </summary>
        IEnumerator ButtonPress(bool left)
        {
            yield return new WaitForSeconds(0.25f);

            // The popup may have closed during the wait. The guard still has to be released here,
            // or every later shortcut would be ignored.
            if (currentPopup == null && currentTextPopup == null)
            {
                processingShortcut = false;
                yield break;
            }

            // Uses the same precedence as ShortcutPressed: the SimplePopup first, then the text
            // popup.
            GameObject currentPopupRef = (currentPopup != null) ? currentPopup.gameObject : currentTextPopup.gameObject;

            if (left == true)
            {
                // SendMessage defaults to requiring a receiver, so Unity logs an error if no
                // component on the popup has this method.
                currentPopupRef.SendMessage("OnLeftButtonClicked");
            }
            else
            {
                currentPopupRef.SendMessage("OnRightButtonClicked");
            }

            // Releasing the guard only after the message is sent keeps a second key press from
            // landing on the same popup twice.
            processingShortcut = false;
        }

        /// <summary>
        /// Clears the field only if it still points at the given popup. A popup that closes late
        /// therefore cannot erase a newer info popup.
        /// </summary>
        public void UnsetCurrentInfoPopup(SimplePopup infoPopup)
        {
            if (currentInfoPopup == infoPopup)
            {
                currentInfoPopup = null;
            }
        }

        /// <summary>
        /// Chooses the icon circle colour. warning, delete and clear_doodles get the alert colour
        /// and printslot gets Colours.Instance.brightBlue. Every other type, including the
        /// explicitly listed credits to enter_email cases, gets the question colour.
        /// </summary>
        private Color GetIconBackgroundColourFromType(PopupType pType)
        {
            switch (pType)
            {
                case PopupType.credits:
                case PopupType.message:
                case PopupType.get_design:
                case PopupType.upload_image:
                case PopupType.enter_email:
                    return questionIconBackgroundColor;

                case PopupType.warning:
                case PopupType.delete:
                case PopupType.clear_doodles:
                    return alertIconBackgroundColor;

                case PopupType.printslot:
                    return Colours.Instance.brightBlue;

                default:
                    return questionIconBackgroundColor;
            }
        }

        /// <summary>
        /// Chooses the icon sprite by name. For example, delete returns "MAK_Level UP_Alert" and
        /// upload_image returns "p-camera". Types not listed, credits among them, fall to
        /// "MAK_Level UP_Question", so the names must match sprites in the popup's atlas.
        /// </summary>
        private string GetSpriteNameFromType(PopupType pType)
        {
            switch (pType)
            {
                case PopupType.message:
                    return "MAK_Modal_Info";

                case PopupType.warning:
                case PopupType.delete:
                case PopupType.clear_doodles:
                    return "MAK_Level UP_Alert";

                case PopupType.get_design:
                    return "p-3dprinter";

                case PopupType.upload_image:
                    return "p-camera";

                case PopupType.enter_email:
                    return "p-email";

                case PopupType.printslot:
                    return "128px_Ticket";
                                          
                default:
                    return "MAK_Level UP_Question";
            }
        }

        /// <summary>
        /// Wraps doneCallback in a SendMessageReceiver and forwards its TargetGameObject and
        /// SendMessageReceiver.TargetMethodName to the GameObject overload. With no callback the
        /// receiver is null. messageLanguage is always passed as string.Empty.
        /// </summary>
        public GameObject ShowInfoPopup(string title, string message, string buttonLabel, Action doneCallback = null, PopupType popupStyle = PopupType.message, string url = "", bool worldUnlock = false)
        {
            return ShowInfoPopup(title, message, buttonLabel, doneCallback != null ? new SendMessageReceiver(doneCallback).TargetGameObject : null, SendMessageReceiver.TargetMethodName, popupStyle, string.Empty, url, worldUnlock);
        }

        /// <summary>
        /// Returns null without showing anything while SocialManager marks the session as image
        /// maker. In every other case it returns the new popup object. The messageLanguage
        /// parameter is not read in this body.
        /// </summary>
        [System.Obsolete("Prefer callback version.")]
        public GameObject ShowInfoPopup(string sTitle, string sMessage, string sButtonLabel, GameObject responseReceiver, string responseCallbackMethodName, PopupType pType = PopupType.message, string messageLanguage = "", string url = "", bool worldUnlock = false)
        {
            if (SocialManager.Instance.isImageMaker == true)
            {
                return null;
            }

            // Enforces one info popup at a time: the previous one is dismissed as if its center
            // button were clicked.
            if (currentInfoPopup != null)
            {
                currentInfoPopup.OnCenterButtonClicked();
            }

            // While the mesh import panel is open, its camera object is switched off before the
            // info popup appears.
            if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy == true)
            {
                MeshImporter.Instance.meshImportCameraObject.SetActive(false);
            }

            GameObject prefab;

            // Credits use their own prefab; every other type shares the standard info prefab.
            if (pType == PopupType.credits)
            {
                prefab = popupCreditsPrefab;
            }
            else
            {
                prefab = popupInfoPrefab;
            }

            GameObject popup = CreatePopup(prefab);
            // CreatePopup leaves localPosition at zero, so this puts the popup at z = -10 under
            // the high root.
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 10.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                // The same panel depth 10 is used by most Show methods. Text input and report
                // popups use 8, the upload bar 15 and the loading indicator 61.
                panel.depth = 10;
            }

            popup.name = "PopupInfo";
            // Both fields point at the new popup, so shortcuts and the one-info-popup rule both
            // see it.
            currentInfoPopup = currentPopup = popup.GetComponent<SimplePopup>();

            if (worldUnlock == true)
            {
                currentInfoPopup.worldUnlock = true;
            }

            // The default empty url leaves onClickUrl as the prefab has it.
            if (url != "")
            {
                currentInfoPopup.onClickUrl = url;
            }

            Color iconBackgroundColour = GetIconBackgroundColourFromType(pType);
            string iconSpriteName = GetSpriteNameFromType(pType);

            // Runs before ShowInfoPopup fills the content. A child widget at depth 3, for example,
            // ends at 53, above the panel's own depth of 10.
            RecursivelyChangeWidgetDepth(popup.transform, 50);
            currentInfoPopup.ShowInfoPopup(sTitle, sMessage, sButtonLabel, responseReceiver, responseCallbackMethodName, iconBackgroundColour, iconSpriteName);
            return popup;
        }

        /// <summary>
        /// Adds delta to the depth of every UIWidget below parent, depth first; parent's own widget
        /// is not changed. The change is cumulative: calling it twice with 50 raises each widget by
        /// 100.
        /// </summary>
        public void RecursivelyChangeWidgetDepth(Transform parent, int delta)
        {
            foreach (Transform child in parent)
            {
                UIWidget widget = child.GetComponent<UIWidget>();

                if (widget != null)
                {
                    widget.depth += delta;
                }

                RecursivelyChangeWidgetDepth(child, delta);
            }
        }

        /// <summary>
        /// Built by hand instead of through CreatePopup, so there is no open animation, no sound
        /// and no layer change. The small-screen scale is applied last.
        /// </summary>
        [System.Obsolete("Unused. Removed")]
        public void ShowReplaceSubmissionPopup(GameObject responseReceiver, string responseCallbackMethodName)
        {
            GameObject prefab = replaceSubmissionPopupPrefab;
            GameObject popup = GameObject.Instantiate(prefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
            // Assigning parent keeps the world transform from the origin instantiation, so the
            // local position, rotation and scale are reset right after.
            popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
            popup.transform.localPosition = Vector3.zero;
            popup.transform.localRotation = Quaternion.identity;
            popup.transform.localScale = Vector3.one;
            popup.name = prefab.name;

            this.currentPopup = popup.GetComponent<SimplePopup>() as SimplePopup;
            this.currentPopup.ShowReplaceSubmissionPopup(responseReceiver, responseCallbackMethodName);

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        /// <summary>
        /// Instantiate with a parent keeps the prefab's local transform values. The popup is
        /// tracked only in currentSyncUserPopup, so shortcuts and CloseAllPopups do not reach it.
        /// </summary>
        public void ShowSyncUserPopup()
        {
            GameObject prefab = syncUserPopup;
            GameObject popup = GameObject.Instantiate(prefab, ReferenceManagerSplash.Instance.popupHighRoot) as GameObject;
            popup.name = prefab.name;

            this.currentSyncUserPopup = popup.GetComponent<PopupSyncUser>();

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        [System.Obsolete("Unused. Delete.")]
        public void ShowEmailInUsePopup(string username)
        {
            GameObject prefab = emailInUsePopup;
            GameObject popup = GameObject.Instantiate(prefab, ReferenceManagerSplash.Instance.popupHighRoot) as GameObject;
            popup.name = prefab.name;

            this.currentInfoPopup = popup.GetComponent<SimplePopup>() as SimplePopup;
            this.currentInfoPopup.SetReceiver(this.gameObject, "LogOutFromCreate");

            var stringer = LanguageManager.Instance.GetTextValue("PopupEmailInfoText", true).Replace("<arg>", "[c][F27B7D]" + username + "[-][/c]");
            this.currentInfoPopup.messageLabel.text = stringer;

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        /// <summary>
        /// Bypasses CreatePopup but plays its scale-in animation and sound itself. No layer change
        /// is made, and the popup becomes currentPopup with the given SendMessage receiver.
        /// </summary>
        public void ShowNeedKeyPopup(GameObject responseReceiver, string responseCallbackMethodName)
        {
            GameObject prefab = needKeyPopup;
            GameObject popup = GameObject.Instantiate(prefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
            SimplePopup popupRef = popup.GetComponent<SimplePopup>() as SimplePopup;

            if (popupRef.popupRoot != null)
            {
                popupRef.popupRoot.transform.localScale = Vector3.zero;
                // popupRoot grows from zero over 0.35 s with an overshoot. iconRoot follows the
                // same path over 0.75 s with a bounce, so the icon settles after the frame.
                iTween.ScaleTo(popupRef.popupRoot, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBack"));
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Popup", 1f);
            }

            if (popupRef.iconRoot != null)
            {
                popupRef.iconRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(popupRef.iconRoot, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
            }

            popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
            popup.transform.localPosition = Vector3.zero;
            popup.transform.localRotation = Quaternion.identity;
            popup.transform.localScale = Vector3.one;
            popup.name = prefab.name;

            this.currentPopup = popupRef;
            this.currentPopup.SetReceiver(responseReceiver, responseCallbackMethodName);

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        /// <summary>
        /// Hand-built like ShowReplaceSubmissionPopup: no animation, no sound and no layer change.
        /// Answers go to the given receiver through SetReceiver.
        /// </summary>
        public void ShowOutOfDatePopup(GameObject responseReceiver, string responseCallbackMethodName)
        {
            GameObject prefab = outOfDatePopup;
            GameObject popup = GameObject.Instantiate(prefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
            popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
            popup.transform.localPosition = Vector3.zero;
            popup.transform.localRotation = Quaternion.identity;
            popup.transform.localScale = Vector3.one;
            popup.name = prefab.name;

            this.currentPopup = popup.GetComponent<SimplePopup>() as SimplePopup;
            this.currentPopup.SetReceiver(responseReceiver, responseCallbackMethodName);

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        /// <summary>
        /// Same z offset and panel depth as ShowInfoPopup, but it skips the image-maker check, the
        /// icon choice and the one-info-popup rule. Only currentPopup is updated.
        /// </summary>
        [System.Obsolete("Unused. Delete.")]
        public void ShowIncorrectPasswordPopup(string sTitle, string sMessage, string sButtonLabel, GameObject responseReceiverGameObject, string responseCallbackMethodName)
        {
            GameObject prefab = popupInfoPrefab;
            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 10.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 10;
            }

            popup.name = "PopupIncorrectPassword";
            currentPopup = popup.GetComponent<SimplePopup>();

            popup.GetComponent<SimplePopup>().ShowIncorrectPasswordPopup(sTitle, sMessage, sButtonLabel, responseReceiverGameObject, responseCallbackMethodName);
        }

        /// <summary>
        /// Registered as the info popup too, so a later ShowInfoPopup dismisses this edit popup
        /// through its center button.
        /// </summary>
        public void ShowEditMeshPopup(DataModelMesh dataModelMesh, GameObject responseReceiverGameObject, string responseCallbackMethodName)
        {
            GameObject prefab = popupEditMeshInfoPrefab;
            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 10.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 10;
            }

            popup.name = "PopupEditMesh";
            currentInfoPopup = currentPopup = popup.GetComponent<SimplePopup>();

            currentInfoPopup.ShowEditMeshPopup(dataModelMesh, responseReceiverGameObject, responseCallbackMethodName);

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        /// <summary>
        /// depth serves as both the z offset and the panel depth; depth 10, for example, gives z =
        /// -10 and panel depth 10.
        /// </summary>
        [System.Obsolete("Don't add new users to this, it is using send message internally.")]
        public void ShowYesNoPopup(string sTitle, string sMessage, string sButtonLabelYes, string sButtonLabelNo, GameObject responseReceiverGameObject, string responseCallbackMethodName, PopupType pType = PopupType.message, int depth = 10, bool showMaskedMakers = false, bool yesNoStudent = false)
        {
            // The student variant wins when yesNoStudent is true. Otherwise an empty sMessage
            // selects the headerless layout, and any other message selects the info prefab.
            GameObject prefab = (yesNoStudent) ? yesNoStudentPrefab : sMessage == string.Empty ? popupYesNoWithoutHeaderPrefab : popupInfoPrefab;
            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, depth);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = depth;
            }

            popup.name = "PopupYesNo";
            currentPopup = popup.GetComponent<SimplePopup>();

            Color iconBackgroundColour = GetIconBackgroundColourFromType(pType);
            string iconSpriteName = GetSpriteNameFromType(pType);
            // The final flag is true only for upload_image popups.
            popup.GetComponent<SimplePopup>().ShowYesNoPopup(sTitle, sMessage, sButtonLabelYes, sButtonLabelNo, responseReceiverGameObject, responseCallbackMethodName, iconBackgroundColour, iconSpriteName, pType == PopupType.upload_image);

            // ShowMaskedMakers is applied after the content is filled in by ShowYesNoPopup.
            if (showMaskedMakers)
            {
                popup.GetComponent<SimplePopup>().ShowMaskedMakers();
            }
        }

        /// <summary>
        /// The prefab must carry a TextInputPopup. It is stored as currentTextPopup with type
        /// SendSTLEmail. currentPopup is only what CreatePopup set, and that stays unchanged if the
        /// prefab has no SimplePopup.
        /// </summary>
        public void ShowGetStlPopup()
        {
            GameObject prefab = popupGetStlPrefab;
            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 10.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 10;
            }

            popup.name = "PopupGetStl";
            currentTextPopup = popup.GetComponent<TextInputPopup>();
            currentTextPopup.type = EnuTextInputPopupType.SendSTLEmail;

            // Scales popupRoot in from zero over 0.35 s. No sound is played on this path.
            if (currentTextPopup.popupRoot != null)
            {
                currentTextPopup.popupRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(currentTextPopup.popupRoot, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBack"));
            }

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        /// <summary>
        /// Shares the info prefab and its z and depth settings, but passes three button labels to
        /// SimplePopup.
        /// </summary>
        [System.Obsolete("Unused. Delete.")]
        public void ShowThreeButtonsPopup(string sTitle, string sMessage, string sLeftButtonLabel, string sCenterButtonLabel, string sRightButtonLabel, GameObject responseReceiver, string responseCallbackMethodName, PopupType pType = PopupType.message)
        {
            GameObject prefab = popupInfoPrefab;
            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 10.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 10;
            }

            popup.name = "ThreeButtonsPopup";
            currentPopup = popup.GetComponent<SimplePopup>();

            Color iconBackgroundColour = GetIconBackgroundColourFromType(pType);
            string iconSpriteName = GetSpriteNameFromType(pType);
            popup.GetComponent<SimplePopup>().ShowThreeButtonsPopup(sTitle, sMessage, sLeftButtonLabel, sCenterButtonLabel, sRightButtonLabel, responseReceiver, responseCallbackMethodName, iconBackgroundColour, iconSpriteName);
        }

        /// <summary>
        /// Uses the two-row info prefab for five buttons. No icon colour or sprite is chosen.
        /// </summary>
        [System.Obsolete("Unused. Delete")]
        public void ShowFiveButtonsPopup(string sTitle, string sMessage, string sLeftTopButtonLabel, string sCenterTopButtonLabel, string sRightTopButtonLabel, string sLeftBotButtonLabel, string sRightBotButtonLabel, GameObject responseReceiver, string responseCallbackMethodName)
        {
            GameObject prefab = popupInfo2RowPrefab;
            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 10.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 10;
            }

            popup.name = "FiveButtonsPopup";
            currentPopup = popup.GetComponent<SimplePopup>();

            popup.GetComponent<SimplePopup>().ShowFiveButtonsPopup(sTitle, sMessage, sLeftTopButtonLabel, sCenterTopButtonLabel, sRightTopButtonLabel, sLeftBotButtonLabel, sRightBotButtonLabel, responseReceiver, responseCallbackMethodName);
        }

        /// <summary>
        /// Picks the prefab and object name from eType. An eType with no case leaves prefab null,
        /// and instantiating a null prefab throws.
        /// </summary>
        public TextInputPopup ShowTextInputPopup(EnuTextInputPopupType eType, PopupType popupType = PopupType.message)
        {
            GameObject prefab = null;
            string popupName = "";

            switch (eType)
            {
                case EnuTextInputPopupType.SendSTLEmail:
                    prefab = sendSTLPrefab;
                    popupName = "SendSTLEmailPopup";
                    break;

                case EnuTextInputPopupType.SetProxyCredentials:
                    prefab = proxyDetailsPopupPrefab;
                    popupName = "ProxyDetailsPopup";
                    break;

                case EnuTextInputPopupType.SchoolDetails:
                    prefab = popupSchoolDetailsPrefab;
                    popupName = "SchoolDetailsPopup";
                    break;

                case EnuTextInputPopupType.Feedback:
                    prefab = popupFeedbackPrefab;
                    popupName = "FeedbackPopup";
                    break;

                case EnuTextInputPopupType.EnterKey:
                    prefab = popupInfoLicensePrefab;
                    popupName = "EnterKeyPopup";
                    break;

                case EnuTextInputPopupType.CommentReply:
                    prefab = popupCommentReplyPrefab;
                    popupName = "CommentReplyPopup";
                    break;

                case EnuTextInputPopupType.ReplayComment:
                    prefab = popupReplayCommentPrefab;
                    popupName = "ReplayCommentPopup";
                    break;

                case EnuTextInputPopupType.SetChallengeInfo:
                    prefab = setChallengeInfoPrefab;
                    popupName = "SetChallengeInfoPopup";
                    break;
            }

            GameObject popup = CreatePopup(prefab);
            // z = -8 and panel depth 8, two less than the info and yes/no popups.
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 8.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 8;
            }

            popup.name = popupName;

            TextInputPopup popupRef = popup.GetComponent<TextInputPopup>();
            // Both fields are set. If the prefab lacks a SimplePopup, currentPopup becomes null
            // and ShortcutPressed falls back to currentTextPopup.
            currentTextPopup = popupRef;
            currentPopup = popup.GetComponent<SimplePopup>();

            // popupType only sets the icon colour here; no sprite name is chosen.
            Color iconBackgroundColour = GetIconBackgroundColourFromType(popupType);

            if (popupRef.popupRoot != null)
            {
                popupRef.popupRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(popupRef.popupRoot, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBack"));
            }

            if (popupRef.iconRoot != null)
            {
                popupRef.iconRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(popupRef.iconRoot, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
            }

            popupRef.ShowTextInputPopup(eType, iconBackgroundColour);
            // The popup is returned so callers can configure it further.
            return popupRef;
        }

        /// <summary>
        /// Not tracked in any field, not scaled for small screens, not animated and not moved to
        /// the popup layer.
        /// </summary>
        public void ShowImageEditor()
        {
            GameObject prefab = imageEditorPrefab;
            GameObject popup = GameObject.Instantiate(prefab) as GameObject;
            popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
            popup.transform.localPosition = Vector3.zero;
            popup.transform.localRotation = Quaternion.identity;
            popup.transform.localScale = Vector3.one;
            popup.name = prefab.name;
        }

        /// <summary>
        /// Callers apply their own z offset, panel depth, name and tracking after this returns.
        /// Their changes must therefore come after the call.
        /// </summary>
        public static GameObject CreatePopup(GameObject prefab)
        {
            GameObject popup = GameObject.Instantiate(prefab) as GameObject;
            popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
            popup.transform.localPosition = Vector3.zero;
            popup.transform.localRotation = Quaternion.identity;
            popup.transform.localScale = Vector3.one;
            popup.name = prefab.name;

            var popupRef = popup.GetComponent<SimplePopup>();

            if (popupRef != null)
            {
                // Needs Instance to be set, so a PopupManager must have woken before any popup
                // with a SimplePopup is created.
                Instance.CurrentPopup = popup.GetComponent<SimplePopup>();

                if (popupRef.popupRoot != null)
                {
                    popupRef.popupRoot.transform.localScale = Vector3.zero;
                    iTween.ScaleTo(popupRef.popupRoot, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBack"));
                    DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Popup", 1f);
                }

                if (popupRef.iconRoot != null)
                {
                    popupRef.iconRoot.transform.localScale = Vector3.zero;
                    iTween.ScaleTo(popupRef.iconRoot, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
                }
            }

            // The popup and every descendant move to the popup camera's layer, so that camera
            // renders them.
            SetLayer(popup, ReferenceManagerSplash.Instance.popupsCamera.gameObject.layer);
            return popup;
        }

        /// <summary>
        /// The same "LoadingIconPopup" name must be used by HideUGUILoadingIndicator to remove this
        /// popup.
        /// </summary>
        public static void ShowUGUILoadingIndicator()
        {
            PopupGenerator.ShowViewPopup("LoadingIconPopup", null);
        }

        public static void HideUGUILoadingIndicator()
        {
            PopupGenerator.HidePopup("LoadingIconPopup", false);
        }

        /// <summary>
        /// Attaches the indicator to the given parent rather than the popup root, at z = -3 and
        /// panel depth 61. The parent's layer is copied to every part so the parent's camera
        /// renders it. Reads the prefab from the static instance.
        /// </summary>
        public static GameObject CreateLoadingIndicator(GameObject parent, bool showBackground = true)
        {
            GameObject loadingIndicator = GameObject.Instantiate(instance.loadingIndicatorPrefab) as GameObject;

            // The background is hidden only when the prefab has a LoadingIndicator component;
            // otherwise the flag has no effect.
            if (showBackground == false)
            {
                LoadingIndicator loadingIndicatorClass = loadingIndicator.GetComponent<LoadingIndicator>();

                if (loadingIndicatorClass != null)
                {
                    loadingIndicatorClass.background.gameObject.SetActive(false);
                }
            }

            loadingIndicator.transform.parent = parent.transform;
            loadingIndicator.transform.localPosition = new Vector3(0.0f, 0.0f, -3.0f);

            UIPanel panel = loadingIndicator.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 61;
            }

            loadingIndicator.transform.localRotation = Quaternion.identity;
            loadingIndicator.transform.localScale = Vector3.one;
            SetLayer(loadingIndicator, parent.layer);

            return loadingIndicator;
        }

        /// <summary>
        /// The cancel button is shown only when a delegate is given, and that delegate is added to
        /// onCancelClicked. Panel depth is 15 and z is -3 under parent, and the parent's layer is
        /// copied down.
        /// </summary>
        public static GameObject CreateUploadProgressBar(GameObject parent, string message, UploadProgressBar.CancelClickedDelegate cancelDelegate = null, UIWidget backgroundWidget = null)
        {
            GameObject progressBar = instance.uploadProgressBarPrefab;

            GameObject currentProgressBar = GameObject.Instantiate(progressBar) as GameObject;
            UploadProgressBar progressBarClass = currentProgressBar.GetComponent<UploadProgressBar>();

            if (cancelDelegate != null)
            {
                progressBarClass.cancelButton.SetActive(true);
                progressBarClass.onCancelClicked += cancelDelegate;
            }
            else
            {
                progressBarClass.cancelButton.SetActive(false);
            }

            progressBarClass.label.text = message;
            currentProgressBar.transform.parent = parent.transform;
            currentProgressBar.transform.localPosition = new Vector3(0.0f, 0.0f, -3.0f);

            UIPanel panel = currentProgressBar.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 15;
            }

            currentProgressBar.transform.localRotation = Quaternion.identity;
            currentProgressBar.transform.localScale = Vector3.one;

            // When a background widget is given, the overlay is anchored to it so it follows that
            // widget's bounds.
            if (backgroundWidget != null)
            {
                progressBarClass.backgroundOverlay.SetAnchor(backgroundWidget.transform);
            }

            SetLayer(currentProgressBar, parent.layer);

            return currentProgressBar;
        }

        /// <summary>
        /// Sets the layer on root and on every descendant, depth first.
        /// </summary>
        public static void SetLayer(GameObject root, int nLayer)
        {
            root.layer = nLayer;

            foreach (Transform child in root.transform)
            {
                SetLayer(child.gameObject, nLayer);
            }
        }
     
        /// <summary>
        /// Reached by name through SendMessage from the email-in-use popup. It logs out, then calls
        /// LoginButtonPressed.
        /// </summary>
        public void LogOutFromCreate()
        {
            LoginManager.Instance.LogOut();
            LoginManager.Instance.LoginButtonPressed();         
        }

        /// <summary>
        /// Assumes currentTextPopup is the key-entry popup. Destroy takes effect at the end of the
        /// frame, and ShowGetStlPopup then replaces currentTextPopup with the new popup.
        /// </summary>
        public void LicenseKeyAdded()
        {
            Destroy(currentTextPopup.gameObject);
            AnalyticsManager.Instance.LogEvent("User:ProductKey:Added", -1);
            ShowGetStlPopup();
        }

        /// <summary>
        /// First step of a chain driven by method names. A false answer opens a yes/no popup that
        /// replies to GetStlUseInSchool, which can in turn reply to IsEducatorPressed.
        /// </summary>
        [System.Obsolete("Not used. Delete.")]
        public void StlDownloadHaveProductKey(bool haveKey)
        {
            if (haveKey)
            {
                AnalyticsManager.Instance.LogEvent("Popups:GetStl:HaveKey", -1);
                LanguageManager lm = LanguageManager.Instance;
                ShowTextInputPopup(EnuTextInputPopupType.EnterKey);
            }
            else
            {
                AnalyticsManager.Instance.LogEvent("Popups:GetStl:HowGetStl", -1);
                LanguageManager lm = LanguageManager.Instance;
                // An empty message selects the headerless prefab. Empty button labels are passed
                // as they are.
                ShowYesNoPopup(lm.GetTextValue("PopupTitleUseAtSchool"), string.Empty, "", "", this.gameObject, "GetStlUseInSchool");
            }
        }

        [System.Obsolete("Not used. Delete.")]
        public void GetStlUseInSchool(bool inSchool)
        {
            // Logs 1 for yes and 0 for no.
            AnalyticsManager.Instance.LogEvent("Popups:GetStl:AmIInSchool", inSchool ? 1 : 0);
            LanguageManager lm = LanguageManager.Instance;

            if (inSchool)
            {
                // yesNoStudent is true, so the student prefab is used.
                ShowYesNoPopup(lm.GetTextValue("PopupTitleTeacherStudent"), "", "", "", this.gameObject, "IsEducatorPressed", PopupType.message, 10, false, true);
            }
            else
            {
                // A null receiver and an empty method name select the GameObject overload, so
                // dismissing this popup sends no response.
                ShowInfoPopup(lm.GetTextValue("PopupTitleNoSchool"), lm.GetTextValue("PopupContentNoSchool"), "", null, string.Empty);
            }
        }

        [System.Obsolete("Not used. Delete.")]
        public void IsEducatorPressed(bool educator)
        {
            AnalyticsManager.Instance.LogEvent("Popups:GetStl:IsEducator", educator ? 1 : 0);
            LanguageManager lm = LanguageManager.Instance;

            if (educator)
            {
                ShowForEducatorsPopup();
            }
            else
            {
                // Non-educators get the no-school content under the school details title.
                ShowInfoPopup(lm.GetTextValue("PopupTitleSchoolDetails"), lm.GetTextValue("PopupContentNoSchool"), "", null, string.Empty);
            }
        }

        /// <summary>
        /// CreatePopup already runs the scale-in; it is started again here, and the small-screen
        /// scale is applied last.
        /// </summary>
        [System.Obsolete("Not used. Delete.")]
        public void ShowForEducatorsPopup()
        {
            GameObject prefab = popupForEducatorsPrefab;
            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 10.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 10;
            }

            popup.name = "PopupForEducators";
            currentPopup = popup.GetComponent<SimplePopup>();

            if (currentPopup.popupRoot != null)
            {
                currentPopup.popupRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(currentPopup.popupRoot, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBack"));
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Popup", 1f);
            }

            if (currentPopup.iconRoot != null)
            {
                currentPopup.iconRoot.transform.localScale = Vector3.zero;
                iTween.ScaleTo(currentPopup.iconRoot, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
            }

            if (PerfManager.Instance.isSmallScreen == true)
            {
                popup.transform.localScale = smallScreenPopupScale;
            }
        }

        /// <summary>
        /// Uses z = -8 and panel depth 8 like the text input popups. It is stored in
        /// currentReportPopup, and ReportPopup sets itself up from eType and the asset ID.
        /// </summary>
        public ReportPopup ShowReportPopup(EnuReportPopupType eType, string currentAssetID)
        {
            GameObject prefab = reportDesignPrefab;
            string popupName = "ReportDesignPopup";

            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 8.0f);

            UIPanel panel = popup.GetComponent<UIPanel>();

            if (panel)
            {
                panel.depth = 8;
            }

            popup.name = popupName;

            ReportPopup popupRef = popup.GetComponent<ReportPopup>();
            currentReportPopup = popupRef;
            popupRef.ShowReportPopup(eType, currentAssetID);
            return popupRef;
        }

        /// <summary>
        /// Moved to z = -8, but the panel depth is left as in the prefab. It is not tracked in any
        /// field, and EditDetailsUI receives the design to show.
        /// </summary>
        public void ShowEditDetailsPopup(DesignInfo designInfo)
        {
            GameObject prefab = editDetailsPrefab;
            string popupName = "EditDetailsPopup";

            GameObject popup = CreatePopup(prefab);
            popup.transform.localPosition -= new Vector3(0.0f, 0.0f, 8.0f);
            popup.name = popupName;

            popup.GetComponent<EditDetailsUI>().SetDesign(designInfo);
        }

        /// <summary>
        /// The status string picks one of three layouts: "waiting", "complete", or any other value
        /// as the submit confirmation. Children are looked up by exact name with Find, so renaming
        /// one in the prefab makes Find return null and the chained call throw.
        /// </summary>
        public void ShowChallengePathSubmitPopup(string description, string status)
        {
            if (_challengePathSubmitPrefab == null)
            {
                _challengePathSubmitPrefab = Resources.Load("Prefabs/PopupChallengePathSubmit") as GameObject;
            }

            GameObject popup = CreatePopup(_challengePathSubmitPrefab);

            UILabel message = popup.transform.Find("Label (Message)").GetComponent<UILabel>();

            if (status == "waiting")    //Awaiting arrow for challenge object passed
            {
                popup.transform.Find("Button (Back)").gameObject.SetActive(false);
                popup.transform.Find("Button (Finish)").gameObject.SetActive(false);
                popup.transform.Find("Label (Title)").GetComponent<UILabel>().text = LanguageManager.Instance.GetTextValue("PopupTitleCantDelete");

                string tempMessageText = LanguageManager.Instance.GetTextValue("ChallengePathWaitingMessage");
                // For Arabic, the text is reflowed to the label's width and font. Otherwise it is
                // used unchanged.
                message.text = ArabicSupport.ArabicFixer.IsCurrentLanguageArabic ? ArabicSupport.ArabicFixer.GetCorrectMultiLineText(tempMessageText, message.width, message.bitmapFont, message.ArabicFontSize) : tempMessageText;

                popup.transform.Find("Button (Ok)").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                {
                    ClearActiveChallengeAndClose(popup);
                }));
            }
            else if (status == "complete")  //Feedback on challenge object when it passes
            {
                popup.transform.Find("Button (Back)").gameObject.SetActive(false);
                popup.transform.Find("Button (Finish)").gameObject.SetActive(false);
                popup.transform.Find("Label (Title)").GetComponent<UILabel>().text = LanguageManager.Instance.GetTextValue("ChallengePathPassedTitle");

                // An empty feedback string selects a separate message key that has no <arg> to
                // fill.
                string feedback = ChallengeManager.Instance.GetPathFeedback();

                if (feedback != string.Empty)
                {
                    string tempMessageText = LanguageManager.Instance.GetTextValue("ChallengePathPassedMessage").Replace("<arg>", feedback);
                    message.text = ArabicSupport.ArabicFixer.IsCurrentLanguageArabic ? ArabicSupport.ArabicFixer.GetCorrectMultiLineText(tempMessageText, message.width, message.bitmapFont, message.ArabicFontSize) : tempMessageText;
                }
                else
                {
                    string tempMessageText = LanguageManager.Instance.GetTextValue("ChallengePathPassedMessageNoFeedback");
                    message.text = ArabicSupport.ArabicFixer.IsCurrentLanguageArabic ? ArabicSupport.ArabicFixer.GetCorrectMultiLineText(tempMessageText, message.width, message.bitmapFont, message.ArabicFontSize) : tempMessageText;
                }

                popup.transform.Find("Button (Ok)").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                {
                    ClearActiveChallengeAndClose(popup);
                }));
            }
            else    //Grader says to pass
            {
                popup.transform.Find("Button (Ok)").gameObject.SetActive(false);

                popup.transform.Find("Button (Finish)").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                {
                    ChallengePathSubmitConfirmed(popup);
                }));

                popup.transform.Find("Button (Back)").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
                {
                    ClearActiveChallengeAndClose(popup);
                }));

                popup.transform.Find("Label (Title)").GetComponent<UILabel>().text = LanguageManager.Instance.GetTextValue("ChallengePathSubmitTitle");

                // Shaping with Fix must come before the "3D!" swap, because the swap works on the
                // shaped text. Line wrapping to the label width comes last.
                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
                {
                    description = ArabicSupport.ArabicFixer.Fix(description, true);

                    if (description.Contains("3D!"))
                    {
                        description = description.Replace("3D!", "!3D");
                    }

                    description = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(description, message.width, message.bitmapFont, message.ArabicFontSize);
                }

                message.text = description;
            }

            // The overlay is anchored to the popup camera's object.
            popup.transform.Find("overlay").GetComponent<UIWidget>().SetAnchor(ReferenceManagerSplash.Instance.popupsCamera.gameObject);
        }

        /// <summary>
        /// Used by the challenge popup's Back and Ok buttons. It drops the active challenge, then
        /// destroys the popup.
        /// </summary>
        public void ClearActiveChallengeAndClose(GameObject popup)
        {
            ChallengeManager.Instance.activeChallenge = null;
            ClosePopup(popup);
        }

        /// <summary>
        /// Order matters. The ID is read first, and the local record with status "waiting", the
        /// current local time and zero counters is created while activeChallenge is still set.
        /// CompleteActiveChallenge also runs before activeChallenge is nulled. The saved ID is then
        /// used to center the view.
        /// </summary>
        public void ChallengePathSubmitConfirmed(GameObject popup)
        {
            int currentChallengeObjID = ChallengeManager.Instance.activeChallenge.id;

            ChallengeManager.Instance.CreateLocalUserChallenge(ChallengeManager.Instance.activeChallenge, "", "waiting", DateTime.Now, 0, 0, 0, "", false);

            ChallengeManager.Instance.CompleteActiveChallenge();

            Destroy(popup);

            ChallengeManager.Instance.activeChallenge = null;

            ChallengeManager.Instance.CenterOnChallengeObject(currentChallengeObjID);
            ChallengeManager.Instance.ShowPathStatus();

            // A receiver with an empty method name selects the GameObject overload, so this
            // confirmation sends no response.
            ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitleGotIt"), LanguageManager.Instance.GetTextValue("PopupContentPathSubmit"), LanguageManager.Instance.GetTextValue("ButtonOk"), this.gameObject, "");
        }

        /// <summary>
        /// Design and SVG import are always offered. STL import is offered only in debug builds to
        /// teachers or admins. The visible buttons are then spread evenly across the popup.
        /// </summary>
        public void ShowShaperImportPopup()
        {
            if (_shaperImportPrefab == null)
            {
                _shaperImportPrefab = Resources.Load("Prefabs/PopupShaperImport") as GameObject;
            }

            GameObject popup = CreatePopup(_shaperImportPrefab);
            bool stlButtonAvailable = Debug.isDebugBuild && (SocialManager.Instance.isTeacher || SocialManager.Instance.isAdmin);
            var availableOptions = new List<Transform>();

            AddImportOption(availableOptions, popup, "Button (Design)", true, () => ShaperImportDesign(popup));
            AddImportOption(availableOptions, popup, "Button (STL)", stlButtonAvailable, () => ShaperImportSTL(popup));
            AddImportOption(availableOptions, popup, "Button (SVG)", true, () => ShaperImportSVG(popup));
            SpreadImportOptions(availableOptions);

            popup.transform.Find("Button (Close)").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
            {
                ClosePopup(popup);
            }));

            popup.transform.Find("overlay").GetComponent<UIWidget>().SetAnchor(ReferenceManagerSplash.Instance.popupsCamera.gameObject);
        }

        /// <summary>
        /// A button missing from the prefab is skipped silently. An unavailable one is hidden and
        /// left out of options, so the spacing counts only the visible buttons.
        /// </summary>
        private static void AddImportOption(List<Transform> options, GameObject popup, string name, bool available, EventDelegate.Callback onClick)
        {
            Transform button = popup.transform.Find(name);

            if (button == null)
            {
                return;
            }

            button.gameObject.SetActive(available);

            if (!available)
            {
                return;
            }

            button.GetComponent<UIButton>().onClick.Add(new EventDelegate(onClick));
            options.Add(button);
        }

        /// <summary>
        /// Spreads the options evenly over 194 units centred on x = 0 and keeps their y and z. With
        /// three options, i/2 - 0.5 gives -0.5, 0 and 0.5, which puts them at -97, 0 and 97. Two
        /// options sit at -97 and 97, one at 0, and an empty list changes nothing.
        /// </summary>
        private static void SpreadImportOptions(List<Transform> options)
        {
            const float spread = 194.0f;

            for (int i = 0; i < options.Count; i++)
            {
                Vector3 pos = options[i].localPosition;
                pos.x = options.Count <= 1 ? 0.0f : ((float)i / (options.Count - 1) - 0.5f) * spread;
                options[i].localPosition = pos;
            }
        }

        /// <summary>
        /// Opens the design browser, then closes the import popup.
        /// </summary>
        public void ShaperImportDesign(GameObject popup)
        {
            DesignManager.Instance.ShowDesignBrowser(true);
            ClosePopup(popup);
        }

        public void ShaperImportSTL(GameObject popup)
        {
            ShapeExplorer.Instance.ImportStlButtonPressed();
            ClosePopup(popup);
        }

        public void ShaperImportSVG(GameObject popup)
        {
            // The enumerator from ShowFileInput is started as a coroutine on MakerAssets.Instance,
            // so that component runs it.
            var fileInput = MakerAssets.Instance.ShowFileInput(FileInputType.Mesh);
            MakerAssets.Instance.StartCoroutine(fileInput);

            ClosePopup(popup);
        }

        /// <summary>
        /// Message, back button and link are found with FindDeepChild. The overlay uses plain Find,
        /// so it must be a direct child of the popup.
        /// </summary>
        public void ShowNeedNewVersionForCoursePopup(string challengeCourseName) //Here we show a popup then we show the app in the store
        {
            if (_needUpdateForCoursePrefab == null)
            {
                _needUpdateForCoursePrefab = Resources.Load("Prefabs/NeedUpdateForCourse") as GameObject;
            }

            GameObject popup = CreatePopup(_needUpdateForCoursePrefab);

            string messageText = LanguageManager.Instance.GetTextValue("PopupNeedUpdateForCourseMessage").Replace("<arg>", challengeCourseName);
            UILabel messageLabel = popup.transform.FindDeepChild("Label (Message)").GetComponent<UILabel>();

            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
            {
                messageText = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(messageText, messageLabel.width, messageLabel.bitmapFont, messageLabel.ArabicFontSize);
            }

            messageLabel.text = messageText;

            popup.transform.FindDeepChild("Button (Back)").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
            {
                CloseNeedNewVersionForCoursePopup(popup);
            }));

            popup.transform.FindDeepChild("Label (Link)").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
            {
                NeedNewVersionForCourseLinkClicked(popup);
            }));
            popup.transform.Find("Background (Overlay)").GetComponent<UIWidget>().SetAnchor(ReferenceManagerSplash.Instance.popupsCamera.gameObject);
        }

        public void CloseNeedNewVersionForCoursePopup(GameObject popup)   //We want to close the popup and return to the world of the course we were trying to open
        {
            ClosePopup(popup);
            ChallengeManager.Instance.WorldButtonPressed();
        }

        /// <summary>
        /// After opening the external link, it follows the same close path, so the view also
        /// returns to the world.
        /// </summary>
        private void NeedNewVersionForCourseLinkClicked(GameObject popup)
        {
            ExternalLink.OpenNeedNewVersionForCourseLink();
            CloseNeedNewVersionForCoursePopup(popup);
        }

        /// <summary>
        /// Built by hand but animated like CreatePopup. Its component is a PromisePopup rather than
        /// a SimplePopup, so currentPopup is not touched. currentPromisePopup is not assigned here,
        /// and there is no small-screen scaling.
        /// </summary>
        public void ShowPromisePopup()
        {
            GameObject prefab = popupPromisePrefab;
            GameObject popup = GameObject.Instantiate(prefab) as GameObject;
            popup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
            popup.transform.localPosition = Vector3.zero;
            popup.transform.localRotation = Quaternion.identity;
            popup.transform.localScale = Vector3.one;
            popup.name = prefab.name;

            PromisePopup popupRef = popup.GetComponent<PromisePopup>();

            if (popupRef != null)
            {
                if (popupRef.popupRoot != null)
                {
                    popupRef.popupRoot.transform.localScale = Vector3.zero;
                    iTween.ScaleTo(popupRef.popupRoot, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBack"));
                    DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Popup", 1f);
                }

                if (popupRef.iconRoot != null)
                {
                    popupRef.iconRoot.transform.localScale = Vector3.zero;
                    iTween.ScaleTo(popupRef.iconRoot, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
                }
            }

            SetLayer(popup, ReferenceManagerSplash.Instance.popupsCamera.gameObject.layer);
        }

        public void ShowMembersOnlyPopup(string from, string unlockUid = "")
        {
            // When offline, a connection-required info popup is shown instead, and the
            // members-only popup is not created.
            if (SocialManager.Instance.m_bIsConnectedToInternet == false)
            {
                LanguageManager localizationManager = LanguageManager.Instance;

                // The cast to GameObject selects the SendMessage overload with no receiver.
                ShowInfoPopup(localizationManager.GetTextValue("ConnectionRequiredTitle"), localizationManager.GetTextValue("ConnectionError"), "OK", (GameObject)null, "");

                return;
            }

            // Unity's null check is also true for a destroyed object, so a members-only popup
            // closed elsewhere is rebuilt here on the next call.
            if (currentMembersOnlyPopup == null)
            {
                GameObject prefab = Resources.Load("Prefabs/PopupMembersOnly") as GameObject;
                GameObject popup = GameObject.Instantiate(prefab, ReferenceManagerSplash.Instance.popupHighRoot) as GameObject;
                popup.transform.localPosition = Vector3.zero;
                popup.transform.localRotation = Quaternion.identity;
                popup.transform.localScale = Vector3.one;
                popup.name = prefab.name;

                currentMembersOnlyPopup = popup.GetComponent<PopupMembersOnly>();
            }

            currentMembersOnlyPopup.OpenFrom(from, unlockUid);
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, and no tracking field is cleared here.
        /// Fields that pointed at the popup then compare equal to null.
        /// </summary>
        public void ClosePopup(GameObject popup)
        {
            Destroy(popup);
        }

        /// <summary>
        /// Closes the user popup, then the text popup, then the current SimplePopup. Popups tracked
        /// elsewhere, such as the members-only, sync-user and report popups, are not closed here.
        /// </summary>
        public void CloseAllPopups()
        {
            if (currentUserPopup != null)
            {
                currentUserPopup.ClosePopup();
            }

            if (currentTextPopup != null)
            {
                ClosePopup(currentTextPopup.gameObject);
            }

            if (currentPopup != null)
            {
                currentPopup.Close();
            }
        }

    }

}
