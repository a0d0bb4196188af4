/*
 * Drives a dropdown-style picker. Clicking the trigger (this GameObject) hides it, shows
 * popupPanel and spawns one button per available PopupButton into buttonGrid: the current choice
 * comes first and the rest are tweened into columns of six. Which entries appear depends on the
 * popup kind. Scope popups build the list from social and school settings plus one button per
 * OAuth class, design-type popups filter by gallery type and tab, and messages popups build their
 * entries in Start from the notification groups. Picking an entry runs its own delegate and then
 * SetSelected, which copies the entry onto the header widgets and calls Close to destroy the
 * spawned buttons and restore the trigger.
 */
using System.Collections;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections.Generic;
using UnityEngine;
using CyneRa.Extensions;
using System;
using DarkTonic.MasterAudio;
using SmartLocalization;
using CyneRa.UI;

namespace CyneRa.Legacy {
    public class ButtonPopup : MonoBehaviour {
        /// <summary>
        /// When set, every spawned button first moves buttonGrid to where this trigger appears on
        /// screen, mapped through the popups camera.
        /// </summary>
        public Camera cam;
        /// <summary>
        /// Open checks these in this order; when none is set, every entry in popupButtons is shown
        /// unfiltered.
        /// </summary>
        public bool isScopePopup, isDesignTypePopup, isMessagesPopup;

        /// <summary>
        /// Every button GameObject spawned by the current Open, including the selected one; Close
        /// destroys them and empties the list.
        /// </summary>
        private List<GameObject> _buttons = new List<GameObject>();
        private List<GameObject> _heroPartButtons = new List<GameObject>();

        /// <summary>
        /// When true, OnClick does nothing and the owner must call Toggle, Open or Close itself.
        /// </summary>
        public bool manualTrigger;
        /// <summary>
        /// Set by Open and cleared by Close; Close does nothing while it is false.
        /// </summary>
        public bool _open { get; private set; }

        public PopupButton[] popupButtons;
        /// <summary>
        /// Horizontal spacing between columns of six buttons; gap is the vertical spacing between
        /// rows within a column.
        /// </summary>
        public float xGap = 220;
        public int gap;

        public GameObject popupButtonPrefab;
        /// <summary>
        /// Header widgets that show the current choice; SetSelected and RefreshSelectedIcon write
        /// to them.
        /// </summary>
        public UISprite selectedSprite, selectedBackground;
        public UILabel selectedLabel;

        public GameObject popupPanel;
        public GameObject buttonGrid;

        /// <summary>
        /// Executed after an OAuth class entry is picked; see SelectedOAuthClass.
        /// </summary>
        public EventDelegate onGoogleClassClick;

        /// <summary>
        /// Entry shown in the header and spawned first by Open; Open skips it when laying out the
        /// other entries.
        /// </summary>
        private PopupButton _selectedPopupButton;

        private bool _heroPartsShowing;

        private void Awake() {
            // Non-message popups default to their first configured entry. The messages popup
            // builds its entries in Start, so its default is set there.
            if (!isMessagesPopup && popupButtons.Length > 0) {
                _selectedPopupButton = popupButtons[0];
            }
        }

        private void Start() {
            if (isMessagesPopup) {
                // The array is sized to the full group count, so slot 0 stays reserved for "All"
                // and each kept group goes one slot up, into the room the skipped "Replies" group
                // leaves.
                popupButtons = new PopupButton[NotificationsManager.Instance.notificationGroupMetaInfos.Length];

                int j = 0;
                for (int i = 0; i < NotificationsManager.Instance.notificationGroupMetaInfos.Length; i++) {
                    // Indexing uses i, while j counts only the kept groups.
                    if (NotificationsManager.Instance.notificationGroupMetaInfos[i].name == "Replies") {
                        continue;
                    }

                    // Group buttons show "LabelMessages" in the header but their extendedLabelKey
                    // in the open list, because CreatePopupButton prefers the extended key while
                    // SetSelected uses labelKey only.
                    PopupButton messageTypePopupButton = new PopupButton();
                    messageTypePopupButton.title = NotificationsManager.Instance.notificationGroupMetaInfos[i].name;
                    messageTypePopupButton.labelKey = "LabelMessages";
                    messageTypePopupButton.extendedLabelKey = NotificationsManager.Instance.notificationGroupMetaInfos[i].labelKey;
                    messageTypePopupButton.iconName = NotificationsManager.Instance.notificationGroupMetaInfos[i].iconName;
                    messageTypePopupButton.innerColour = NotificationsManager.Instance.notificationGroupMetaInfos[i].backgroundColour;
                    // Clicking a group calls messageScroller.SelectedFilter with the group name as
                    // its single argument.
                    EventDelegate del = new EventDelegate();
                    del.Set(NotificationsManager.Instance.messageScroller, (nameof(InfiniteScrollMessages.SelectedFilter)));
                    del.parameters[0].value = messageTypePopupButton.title;
                    messageTypePopupButton.onClick = del;
                    popupButtons[j + 1] = messageTypePopupButton;
                    j++;
                }
                // The "All" entry fills reserved slot 0, passes "All" to the same filter and
                // becomes the initial selection.
                PopupButton everythingPopupButton = new PopupButton();
                everythingPopupButton.title = "All";
                everythingPopupButton.labelKey = "GalleryPanel15";
                everythingPopupButton.iconName = "MAK_64px_Message";
                everythingPopupButton.innerColour = new Color(43f / 255f, 171f / 255f, 227f / 255f);
                EventDelegate everythingDel = new EventDelegate();
                everythingDel.Set(NotificationsManager.Instance.messageScroller, (nameof(InfiniteScrollMessages.SelectedFilter)));
                everythingDel.parameters[0].value = "All";
                everythingPopupButton.onClick = everythingDel;
                popupButtons[0] = everythingPopupButton;
                _selectedPopupButton = popupButtons[0];
            }
        }

        /// <summary>
        /// Changes only the stored choice; the header widgets keep showing the old one until
        /// SetSelected or RefreshSelectedIcon runs.
        /// </summary>
        public void ResetSelected() {
            if (popupButtons.Length > 0) {
                _selectedPopupButton = popupButtons[0];
            }
        }

        public void OnClick() {
            if (!manualTrigger) {
                Toggle();
            }
        }

        public void Toggle() {
            if (_open) {
                Close();
            } else {
                Open();
            }
        }

        public void Open() {
            // The panel is shown and this trigger hidden before any buttons spawn; Close reverses
            // both.
            popupPanel.gameObject.SetActive(true);
            gameObject.SetActive(false);

            // The current choice is spawned first and is never tweened, so it stays where it
            // spawns while the others move into their slots.
            _buttons.Add(CreatePopupButton(_selectedPopupButton));

            MasterAudio.PlaySoundAndForget("OpenPopup");

            List<PopupButton> activePopupButtons = new List<PopupButton>();
            // Scope entries come from the first matching case. Non-school users without OAuth
            // classes get world and mine. Class policy, or non-school users with OAuth classes,
            // get class and mine. School policy gets school, class and mine. All-schools or
            // worldwide policy gets world, school, class and mine.
            if (isScopePopup) {
                if (!UserSettings.Instance.IsSchoolUser && SocialManager.Instance.oAuthClasses.Count == 0) {
                    activePopupButtons.Add(GetButtonByTitle("world"));
                    activePopupButtons.Add(GetButtonByTitle("mine"));
                } else if (SocialManager.Instance.m_eViewingPolicy == EnuPolicyScope.Class || (!UserSettings.Instance.IsSchoolUser && SocialManager.Instance.oAuthClasses.Count > 0)) {
                    activePopupButtons.Add(GetButtonByTitle("class"));
                    activePopupButtons.Add(GetButtonByTitle("mine"));
                } else if (SocialManager.Instance.m_eViewingPolicy == EnuPolicyScope.School) {
                    activePopupButtons.Add(GetButtonByTitle("school"));
                    activePopupButtons.Add(GetButtonByTitle("class"));
                    activePopupButtons.Add(GetButtonByTitle("mine"));
                } else if (SocialManager.Instance.m_eViewingPolicy == EnuPolicyScope.AllSchools || SocialManager.Instance.m_eViewingPolicy == EnuPolicyScope.Worldwide) {
                    activePopupButtons.Add(GetButtonByTitle("world"));

                    activePopupButtons.Add(GetButtonByTitle("school"));
                    activePopupButtons.Add(GetButtonByTitle("class"));
                    activePopupButtons.Add(GetButtonByTitle("mine"));

                    // Under the uk-UA culture the "language" entry gets a fixed icon and custom
                    // label and is added; these edits change the shared entry in popupButtons, so
                    // they stay for later opens.
                    if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "uk-UA") {
                        var worldButton = GetButtonByTitle("language");
                        if (worldButton != null) {
                            worldButton.iconName = "UKR";
                            worldButton.customLabel = "Світ UKR";
                            activePopupButtons.Add(worldButton);
                        }
                    }
                }

                if (GetButtonByTitle("teacher") != null) {
                    if (UserSettings.Instance.IsSchoolUser || SocialManager.Instance.oAuthClasses.Count > 0) {
                        // school user or logged in against google classroom, so allow filtering by teacher
                        activePopupButtons.Add(GetButtonByTitle("teacher"));
                    }
                }

                // Each OAuth class gets a fresh entry, rebuilt on every Open and never stored in
                // popupButtons. Clever classes get cleverBlue and the rest white, the icon follows
                // the OAuth type, and a click calls SelectedOAuthClass with the entry itself.
                if (SocialManager.Instance.oAuthClasses.Count > 0) {
                    for (int i = 0; i < SocialManager.Instance.oAuthClasses.Count; i++) {
                        OAuthClass oAuthClass = SocialManager.Instance.oAuthClasses[i];
                        PopupButton oAuthClassPopupButton = new PopupButton();
                        oAuthClassPopupButton.oAuthClass = oAuthClass;
                        oAuthClassPopupButton.innerColour = oAuthClass.oAuthType == OAuthClass.OAuthType.Clever ? Colours.Instance.cleverBlue : Color.white;
                        oAuthClassPopupButton.iconName = oAuthClass.oAuthType == OAuthClass.OAuthType.Google ? "google-classroom64" : oAuthClass.oAuthType == OAuthClass.OAuthType.Clever ? "MAK_Log In Buttons_Clever" : "uaemoe";
                        oAuthClassPopupButton.title = oAuthClass.title;
                        oAuthClassPopupButton.customLabel = oAuthClass.title;
                        EventDelegate del = new EventDelegate();
                        del.Set(this, (nameof(SelectedOAuthClass)));
                        del.parameters[0].value = oAuthClassPopupButton;
                        oAuthClassPopupButton.onClick = del;
                        activePopupButtons.Add(oAuthClassPopupButton);
                    }
                }
            } else if (isDesignTypePopup) {
                // The outer test drops Users, Missions, Mazes and HeroParts from this popup.
                foreach (PopupButton popupButton in popupButtons) {
                    if (popupButton.title != "Users" && popupButton.title != "Missions" && popupButton.title != "Mazes" && popupButton.title != "HeroParts") {
                        // In the Rubix gallery, "all" (any case) is restyled. Printing appears
                        // only on the my-designs tab for a school user with a nonzero
                        // maxPrintSlots, Notes only on the my-designs tab, and titles containing
                        // "Hero" only when the title is HeroLook.
                        if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Rubix) {
                            if (popupButton.title.ToLower() == "all") {
                                popupButton.iconName = "MAK_64px_All_Rubix";
                                popupButton.extendedLabelKey = "LabelAllGalleryExtended";
                            }

                            if ((popupButton.title != "Printing" || (HomeMenu.Instance.myDesignsTab.isSelected && UserSettings.Instance.IsSchoolUser && PrintCheck.PrintCheckFSM.Instance.maxPrintSlots != 0)) && (popupButton.title != "Notes" || HomeMenu.Instance.myDesignsTab.isSelected) && (!popupButton.title.Contains("Hero") || popupButton.title == "HeroLook" || popupButton.title == "HeroParts")) {
                                activePopupButtons.Add(popupButton);
                            }
                        } else {
                            // Outside the Rubix gallery, only "all" and titles containing "Hero"
                            // are kept, with "all" restyled for this gallery.
                            if (popupButton.title.ToLower() == "all") {
                                popupButton.iconName = "MAK_64px_All_Hero";
                                popupButton.extendedLabelKey = "LabelAllHeroPartsExtended";
                            }

                            if (popupButton.title.ToLower() == "all" || (popupButton.title.Contains("Hero") && popupButton.title != "HeroParts")) {
                                activePopupButtons.Add(popupButton);
                            }
                        }
                    }
                }
            } else if (isMessagesPopup) {
                foreach (PopupButton popupButton in popupButtons) {
                    // While comments are banned, the Comments and Mentions groups are left out.
                    if (SocialManager.Instance.banComments && (popupButton.title == "Comments" || popupButton.title == "Mentions")) {
                        continue;
                    }

                    activePopupButtons.Add(popupButton);
                }
            } else {
                activePopupButtons.AddRange(popupButtons);
            }

            // activeIndex counts only the buttons actually placed, so skipped or inactive entries
            // leave no gaps.
            int activeIndex = 0;
            for (int i = 0; i < activePopupButtons.Count; i++) {
                PopupButton popupButton = activePopupButtons[i];
                // The selected entry was already spawned first, and entries turned off through
                // SetActiveState are not shown.
                if (popupButton == _selectedPopupButton || !popupButton.active) {
                    continue;
                }

                GameObject popupButtonObject = CreatePopupButton(popupButton);
                _buttons.Add(popupButtonObject);

                // Buttons fill columns of six from the top. For example, activeIndex 7 gives row 1
                // and index 2, so with xGap 220 the button lands at x 220, y -2 * gap. Because
                // index starts at 1, the first row of each column sits one gap below y 0.
                int row = Mathf.FloorToInt(activeIndex / 6f);
                int index = (activeIndex % 6) + 1;
                float endX = row * xGap;
                float endY = -(index * gap);
                // Each button tweens for half a second, in buttonGrid's local space, to its slot.
                iTween.MoveTo(popupButtonObject, iTween.Hash("position", new Vector3(endX, endY, 0), "islocal", true, "time", 0.5f, "easetype", "easeOutCubic"));
                activeIndex++;
            }

            _open = true;
        }

        /// <summary>
        /// Only calls Close.
        /// </summary>
        public void ToggleHeroPartButtons() {
            Close();
        }

        private Transform GetHeroPartParentButton() {
            foreach (GameObject buttonObject in _buttons) {
                if (buttonObject.name == "HeroParts") {
                    return buttonObject.transform;
                }
            }

            return null;
        }

        /// <summary>
        /// Spawns one prefab instance under buttonGrid for an entry and wires it up: its name is
        /// set to the title, and it gets its icon, inner colour and label. When spawnParent is
        /// passed, the new button is placed at that transform's world position.
        /// </summary>
        private GameObject CreatePopupButton(PopupButton popupButton, Transform spawnParent = null) {
            if (cam != null) {
                // The grid is moved on every spawn, so the popup follows the trigger's current
                // screen position.
                Vector3 buttonScreenPosition = cam.WorldToScreenPoint(transform.position);
                Vector3 newButtonGridPosition = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(buttonScreenPosition);

                buttonGrid.transform.position = newButtonGridPosition;
            }
            GameObject newButtonObject = NGUITools.AddChild(buttonGrid.gameObject, popupButtonPrefab);
            newButtonObject.name = popupButton.title;

            if (spawnParent != null) {
                newButtonObject.transform.position = spawnParent.position;
            }
            
            UISprite iconSprite = newButtonObject.transform.Find("icon").GetComponent<UISprite>();
            iconSprite.spriteName = popupButton.iconName;
            iconSprite.MakePixelPerfect();
            // An explicit iconWidth wins; otherwise pixel-perfect icons wider than 64 are set to
            // 64 by 64.
            if (popupButton.iconWidth > 0) {
                iconSprite.width = popupButton.iconWidth;
                iconSprite.height = popupButton.iconHeight;
            } else if (iconSprite.width > 64) {
                iconSprite.width = 64;
                iconSprite.height = 64;
            }

            if (popupButton.iconName == "MAK_Challenge - Green Flag 80px" ||
                popupButton.iconName == "MAK_Finish Buttons_Finish Flag") {
                    // localPosition returns a copy of the Vector3, so it is edited and then
                    // written back. The two flag icons are raised by 3 for "ready", 3.7 for "all"
                    // and 2.4 otherwise.
                    var iconLocalPosition = newButtonObject.transform.Find("icon")
                        .GetComponent<Transform>().localPosition;
                    if (newButtonObject.name == "ready") {
                        iconLocalPosition.y += 3f;
                    } else if (newButtonObject.name == "all") {
                        iconLocalPosition.y += 3.7f;
                    } else {
                        iconLocalPosition.y += 2.4f;
                    }
                    newButtonObject.transform.Find("icon")
                        .GetComponent<Transform>().localPosition = iconLocalPosition;
            }

            newButtonObject.transform.Find("inner").GetComponent<UISprite>().color = popupButton.innerColour;
            // Label priority: customLabel, then extendedLabelKey if non-empty, then labelKey; the
            // last two are looked up through LanguageManager.
            if (!string.IsNullOrEmpty(popupButton.customLabel)) {
                newButtonObject.transform.Find("label").GetComponent<UILabel>().text = popupButton.customLabel;
            } else {
                string l = popupButton.extendedLabelKey != null && popupButton.extendedLabelKey != string.Empty ? popupButton.extendedLabelKey : popupButton.labelKey;
                string label = LanguageManager.Instance.GetTextValue(l);
                newButtonObject.transform.Find("label").GetComponent<UILabel>().text = label;
            }
            ApplyLocalisedFont(newButtonObject.transform.Find("label").GetComponent<UILabel>());

            // The entry's own delegate is added first, so it runs before SetSelected.
            newButtonObject.GetComponent<UIButton>().onClick.Add(popupButton.onClick);

            // Users, Missions, Mazes and HeroParts buttons run only their own delegate, so
            // clicking them neither changes the header nor closes the popup.
            if (popupButton.title != "HeroParts" && popupButton.title != "Missions" && popupButton.title != "Mazes" && popupButton.title != "Users") {
                EventDelegate del = new EventDelegate();
                del.Set(this, nameof(SetSelected));
                del.parameters[0].value = popupButton;
                newButtonObject.GetComponent<UIButton>().onClick.Add(del);
            }

            return newButtonObject;
        }

        /// <summary>
        /// Loaded once and shared by every ButtonPopup; if the load returns null, it is tried again
        /// on the next call.
        /// </summary>
        private static UnityEngine.Font s_simplifiedChineseFont;
        private const string SimplifiedChineseFontResourcePath = "Fonts/Chinese/NotoSansSC-Regular";

        /// <summary>
        /// Acts only while Simplified Chinese is current; for other languages the label's font is
        /// left untouched.
        /// </summary>
        private void ApplyLocalisedFont(UILabel label) {
            if (label == null) {
                return;
            }

            if (!LanguageManager.HasInstance || !LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese) {
                return;
            }

            if (s_simplifiedChineseFont == null) {
                s_simplifiedChineseFont = Resources.Load<UnityEngine.Font>(SimplifiedChineseFontResourcePath);
            }

            if (s_simplifiedChineseFont != null && label.trueTypeFont != s_simplifiedChineseFont) {
                label.trueTypeFont = s_simplifiedChineseFont;
            }
        }

        /// <summary>
        /// Returns the first entry whose title matches exactly (case-sensitive), or null.
        /// </summary>
        private PopupButton GetButtonByTitle(string title) {
            foreach (PopupButton popupButton in popupButtons) {
                if (popupButton.title == title) {
                    return popupButton;
                }
            }

            return null;
        }

        private Coroutine _setSelectedCoroutine;

        /// <summary>
        /// For a messages popup whose entries Start has not built yet, the call is deferred to a
        /// coroutine. A newer request cancels the pending one, so only the latest title is applied.
        /// </summary>
        public void SetSelectedByTitle(string title) {
            if (isMessagesPopup && (popupButtons == null || popupButtons.Length == 0)) {
                if (_setSelectedCoroutine != null) {
                    StopCoroutine(_setSelectedCoroutine);
                }
                _setSelectedCoroutine = StartCoroutine(SetSelectedCoroutine(title));
            } else {
                foreach (PopupButton popupButton in popupButtons) {
                    // Matches case-insensitively, or any "top..." title to the first "top..."
                    // entry, or ignoring spaces in the entry title, so "mydesigns" selects "My
                    // Designs". Only the first match is used; with no match the selection is
                    // unchanged.
                    if (popupButton.title.ToLower() == title.ToLower() || (title.StartsWith("top") && popupButton.title.StartsWith("top")) || title.ToLower() == popupButton.title.Replace(" ", "").ToLower()) {
                        SetSelected(popupButton);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Polls every 0.1 s until Start has filled the array, then retries through the normal
        /// path.
        /// </summary>
        private IEnumerator SetSelectedCoroutine(string title) {
            while (popupButtons.Length == 0) {
                yield return new WaitForSeconds(0.1f);
            }

            SetSelectedByTitle(title);
        }

        /// <summary>
        /// Passes the class title (stored in customLabel) to DesignManager and runs
        /// onGoogleClassClick. The entry's title is not excluded, so SetSelected follows and closes
        /// the popup.
        /// </summary>
        public void SelectedOAuthClass(PopupButton popupButton) {
            DesignManager.Instance.SelectOAuthClass(popupButton.customLabel);
            onGoogleClassClick.Execute();
        }

        /// <summary>
        /// Stores the choice and mirrors it on the header: icon (capped at 62 unless iconWidth is
        /// set), inner colour, and customLabel or the labelKey text. It ends with Close, which does
        /// nothing when the popup is not open, so it also works for preselecting.
        /// </summary>
        public void SetSelected(PopupButton popupButton) {
            _selectedPopupButton = popupButton;

            // The "all" icon is chosen again from the current gallery type, because the gallery
            // may have switched since the entry was last styled.
            if (isDesignTypePopup && popupButton.title.ToLower() == "all") {
                if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Rubix) {
                    popupButton.iconName = "MAK_64px_All_Rubix";
                } else {
                    popupButton.iconName = "MAK_64px_All_Hero";
                }
            }

            selectedSprite.spriteName = popupButton.iconName;
            selectedSprite.MakePixelPerfect();
            if (popupButton.iconWidth > 0) {
                selectedSprite.width = popupButton.iconWidth;
                selectedSprite.height = popupButton.iconHeight;
            } else if (selectedSprite.width > 62) {
                selectedSprite.width = 62;
                selectedSprite.height = 62;
            }

            selectedBackground.color = popupButton.innerColour;
            if (string.IsNullOrEmpty(popupButton.customLabel)) {
                selectedLabel.text = LanguageManager.Instance.GetTextValue(popupButton.labelKey);
            } else {
                selectedLabel.text = popupButton.customLabel;
            }
            ApplyLocalisedFont(selectedLabel);

            Close();
        }

        /// <summary>
        /// Hidden entries stay in popupButtons but Open skips them; only the first entry with
        /// exactly that title changes.
        /// </summary>
        public void SetActiveState(string title, bool active) {
            foreach (PopupButton popupButton in popupButtons) {
                if (popupButton.title == title) {
                    popupButton.active = active;
                    break;
                }
            }
        }

        public void Close() {
            if (_open) {
                // Destroys every spawned button, then clears the list so the next Open starts
                // empty.
                for (int i = _buttons.Count - 1; i >= 0; i--) {
                    Destroy(_buttons[i]);
                }

                _buttons.Clear();
                popupPanel.gameObject.SetActive(false);
                gameObject.SetActive(true);
                _heroPartsShowing = false;
                _open = false;
            }
        }
        
        private Coroutine _refreshSelectedCoroutine;

        /// <summary>
        /// Refreshes only the messages popup, and only its icon and colour, not its label. If Start
        /// has not picked a selection yet, a polling coroutine retries, replacing any earlier one.
        /// </summary>
        public void RefreshSelectedIcon() {
            if (isMessagesPopup) {
                if (_selectedPopupButton == null) {
                    if (_refreshSelectedCoroutine != null) {
                        StopCoroutine(_refreshSelectedCoroutine);
                    }
                    _refreshSelectedCoroutine = StartCoroutine(RefreshSelectedIconWhenInitialised());
                } else {
                    selectedSprite.spriteName = _selectedPopupButton.iconName;
                    selectedBackground.color = _selectedPopupButton.innerColour;
                    selectedSprite.MakePixelPerfect();
                    if (_selectedPopupButton.iconWidth > 0) {
                        selectedSprite.width = _selectedPopupButton.iconWidth;
                        selectedSprite.height = _selectedPopupButton.iconHeight;
                    } else if (selectedSprite.width > 62) {
                        selectedSprite.width = 62;
                        selectedSprite.height = 62;
                    }
                }
            }
        }

        /// <summary>
        /// Checks every 0.1 s until a selection exists.
        /// </summary>
        private IEnumerator RefreshSelectedIconWhenInitialised() {
            while (_selectedPopupButton == null) {
                yield return new WaitForSeconds(0.1f);
            }

            RefreshSelectedIcon();
        }
    }
}
