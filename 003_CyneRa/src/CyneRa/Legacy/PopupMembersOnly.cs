/*
 * Runs one membership popup made of several panels. SetPanel leaves only the panel of the
 * requested type active. OpenFrom picks the first panel from a caller tag, and the button handlers
 * read the active panel through GetOpenPanel to decide where to go next. Email and class-code
 * submissions go to SocialManager with the HandleSocialEvents object as the reply target.
 * ClassCodeResult and SendMemberEmailResult then switch panels or show an error. The _openedFrom
 * tag and the _sentEmail flag carry state between these calls and change how Back and Close
 * behave.
 */
using UnityEngine;
using SmartLocalization;
using System;
using System.Linq;
using ArabicSupport;
using DataModel;
using CyneRa.Utilities;
using CyneRa.Common.ExternalLink;

namespace CyneRa.Legacy
{
    public class PopupMembersOnly : MonoBehaviour
    {
        /// <summary>
        /// SetPanelByName parses these exact names, so renaming a value breaks any caller that
        /// passes the old name as text.
        /// </summary>
        public enum PanelType{ Open, AreYouInSchool, EnterEmail, Age, EnterClassCode, Sent, ToPromise, Edit, WarningRevoke, Complete, Item, ComingSoon }

        /// <summary>
        /// One inspector-configured entry in panels. Panel is a struct, so methods here work on
        /// copies, but the UI fields are references to the same scene objects, so setting label
        /// text through a copy still changes what is shown.
        /// </summary>
        [Serializable]
        public struct Panel
        {
            public PanelType panelType;
            public GameObject obj;

            public UILabel titleLabel;
            public UILabel messageLabel;

            /// <summary>
            /// Read by NextButtonPressed for the EnterEmail and EnterClassCode panels, and by
            /// ResendEmail from the EnterEmail entry.
            /// </summary>
            public UIInput input;

            /// <summary>
            /// SubmitEmail, ResendEmail and SendMemberEmailResult check this for null.
            /// SubmitClassCode and ClassCodeResult use it directly, so the panel active at those
            /// points needs one assigned.
            /// </summary>
            public GameObject loading;
        }

        /// <summary>
        /// Must not be empty, because GetOpenPanel falls back to panels[0] when no panel object is
        /// active.
        /// </summary>
        public Panel[] panels;

        /// <summary>
        /// UpdateItemPanel shows exactly one of these two buttons: the item button when an unlock
        /// id is given, and the next button otherwise.
        /// </summary>
        public GameObject completeNextButton;
        public GameObject completeItemButton;
    
        public UITexture giftItemTex;
        public UILabel giftItemTitleLabel;
        public UILabel giftItemSlotLabel;
        public UISprite giftItemSlotIcon;
        /// <summary>
        /// Matched to an unlock id by texture name in UpdateItemPanel. An id with no matching name
        /// leaves the gift texture null.
        /// </summary>
        public Texture2D[] itemTextures;
        /// <summary>
        /// Only the z component is used, to keep the status label's depth when SubmitEmail moves
        /// it.
        /// </summary>
        public Vector3 originalStatusPosition;

        /// <summary>
        /// Set by OpenFrom. BackButtonPressed calls StartsWith on it, so Back from an email or
        /// class-code panel needs OpenFrom to have run first.
        /// </summary>
        string _openedFrom;
        /// <summary>
        /// Becomes true after a valid email is sent. From then on, Close destroys the popup instead
        /// of diverting to ComingSoon.
        /// </summary>
        bool _sentEmail;

        /// <summary>
        /// Chooses the opening panel from a caller tag, and any unknown tag falls to Open. For
        /// example, "membership_update" with a non-empty unlock id goes to Complete with the item
        /// button showing. With an empty id it goes to ToPromise until hasPromised is true, and to
        /// Complete after that.
        /// </summary>
        public void OpenFrom(string from, string unlockUid = "")
        {
            _openedFrom = from;

            switch(from)
            {
                case "promise":
                    SetPanel(PanelType.ToPromise);
                    break;
                case "settingsEdit":
                    // The Edit panel shows the email currently on file, written before the panel
                    // is activated.
                    GetPanelOfType(PanelType.Edit).messageLabel.text = SocialManager.Instance.m_sEmail;
                    SetPanel(PanelType.Edit);
                    break;
                case "settingsAddSchool":
                    SetPanel(PanelType.EnterEmail);
                    break;
                case "membership_update":
                    // Runs before the panel is chosen, so the Complete panel already has the right
                    // button and gift details when shown.
                    UpdateItemPanel(unlockUid);

                    if(!string.IsNullOrEmpty(unlockUid))
                        SetPanel(PanelType.Complete);
                    else if(!SocialManager.Instance.hasPromised)
                        SetPanel(PanelType.ToPromise);
                    else
                        SetPanel(PanelType.Complete);

                    break;
                default:
                    SetPanel(PanelType.Open);
                    break;
            }
        }

        /// <summary>
        /// For UI events that pass the enum name as text. Enum.Parse here is case-sensitive and
        /// throws for a name not in PanelType.
        /// </summary>
        public void SetPanelByName(string panelTypeName)
        {
            PanelType panelType = (PanelType)Enum.Parse(typeof(PanelType), panelTypeName);
            SetPanel(panelType);
        }

        /// <summary>
        /// Activates the panel of the given type and deactivates all others. EnterClassCode gets
        /// its instruction text and neutral colour restored, which replaces any earlier error shown
        /// in warm red. ComingSoon gets the membership cutoff date inserted into its warning text.
        /// </summary>
        void SetPanel(PanelType panelType)
        {
            for(int i = 0; i < panels.Length; i++)
            {
                bool match = panels[i].panelType == panelType;
                panels[i].obj.SetActive(match);

                if(match && panelType == PanelType.EnterClassCode)
                {
                    panels[i].messageLabel.text = GetLocalizedText("PopupMembersClassCodeMessage", panels[i].messageLabel);
                    panels[i].messageLabel.color = Colours.Instance.midGrey;
                }
                else if(match && panelType == PanelType.ComingSoon)
                {
                    string date = SocialManager.Instance.MembershipCutoffDate.ToShortDateString();
                    // The <arg> placeholder becomes the cutoff date in the current culture's short
                    // date format.
                    panels[i].messageLabel.text = LanguageManager.Instance.GetTextValue("PopupMembersWarningMessage").Replace("<arg>", date);
                }
            }
        }

        /// <summary>
        /// Shows the ComingSoon panel instead of closing when four things hold: no email was sent,
        /// the user lacks full member privileges, membership is not mandatory, and ComingSoon is
        /// not already open. A second Close from ComingSoon then destroys the whole popup object.
        /// </summary>
        public void Close()
        {
            if (!_sentEmail && !SocialManager.Instance.CurrentUserHasFullMemberPrivileges && !SocialManager.Instance.MembershipMandatory && this.GetOpenPanel().panelType != PanelType.ComingSoon)
            {
                this.SetPanel(PanelType.ComingSoon);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Advances from whichever panel is active. AreYouInSchool, Age, Sent and ComingSoon have
        /// no case here, so Next does nothing on them.
        /// </summary>
        public void NextButtonPressed()
        {
            Panel panel = GetOpenPanel();

            switch(panel.panelType)
            {
                case PanelType.Open:
                    // Offline users get an info popup, and this popup closes through Close, which
                    // can still divert to ComingSoon.
                    if (!SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        LanguageManager languageManager = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("ConnectionStatusOffline"), languageManager.GetTextValue("PopupMembersOffline"), languageManager.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", false);
                        this.Close();
                        return;
                    }
                    SetPanel(PanelType.AreYouInSchool);
                    break;
                case PanelType.EnterClassCode:
                    // Input is trimmed, so a code of only spaces becomes empty and is ignored, and
                    // surrounding spaces do not fail the email check.
                    SubmitClassCode(panel.input.value.Trim());
                break;
                case PanelType.EnterEmail:
                    SubmitEmail(panel.input.value.Trim());
                break;
                case PanelType.ToPromise:
                    // The promise popup opens only for users who have not promised yet. This popup
                    // is destroyed either way.
                    if(!SocialManager.Instance.hasPromised)
                        PopupManager.Instance.ShowPromisePopup();
                    
                    Destroy(gameObject);

                break;
                case PanelType.Edit:
                    SetPanel(PanelType.EnterEmail);

                break;
                case PanelType.WarningRevoke:
                    // Revoking clears the temporary member level, demotes the user, blanks the
                    // status text and passes an empty address to SendMemberEmail before closing.
                    SocialManager.Instance.tempMemberLevel = 0;
                    SocialManager.Instance.MakeNonMember();

                    UserSettings.Instance.SetMemberStatus("");
                    SocialManager.Instance.SendMemberEmail("", HandleSocialEvents.Instance.gameObject);

                    Close();

                break;
                // Item and Complete both lead to ToPromise until the user has promised, and to
                // Close after that.
                case PanelType.Item:
                case PanelType.Complete:
                    if(!SocialManager.Instance.hasPromised)
                        SetPanel(PanelType.ToPromise);
                    else
                        Close();

                break;
            }
        }

        /// <summary>
        /// Goes back one step from the email, class-code and revoke panels, and other panels ignore
        /// Back. When opened from settings, Back goes to Edit if an email is on file. Otherwise it
        /// goes to AreYouInSchool for users without full privileges, and closes for users who have
        /// them.
        /// </summary>
        public void BackButtonPressed()
        {
            Panel openPanel = GetOpenPanel();
            switch(openPanel.panelType)
            {
                case PanelType.EnterEmail:
                case PanelType.EnterClassCode:
                    if(_openedFrom.StartsWith("settings"))
                    {
                        if(!string.IsNullOrEmpty(SocialManager.Instance.m_sEmail))
                            SetPanel(PanelType.Edit);
                        else if(!SocialManager.Instance.CurrentUserHasFullMemberPrivileges)
                            SetPanel(PanelType.AreYouInSchool);   
                        else
                            Close();
                    }
                    else
                        SetPanel(PanelType.AreYouInSchool);

                break;
                case PanelType.WarningRevoke:
                    SetPanel(PanelType.Edit);
                break;
            }
        }
        
        /// <summary>
        /// Fills the gift details for an unlock id: the texture by name, then the localized title,
        /// slot icon and slot name for each id the switch knows. An empty id only swaps the two
        /// buttons. An id the switch does not match leaves meshType at 0, and ClearSlotMeshes is
        /// still called with that value.
        /// </summary>
        void UpdateItemPanel(string unlockUid)
        {
            completeNextButton.SetActive(string.IsNullOrEmpty(unlockUid));
            completeItemButton.SetActive(!string.IsNullOrEmpty(unlockUid));

            if(!string.IsNullOrEmpty(unlockUid))
            {
                LanguageManager languageManager = LanguageManager.Instance;

                giftItemTex.mainTexture = itemTextures.Where(x => x.name == unlockUid).FirstOrDefault();

                MeshType meshType = 0;
                switch (unlockUid)
                {
                    case "2882de3f-1bae-42ff-8af6-a48c7ac74134":
                        giftItemTitleLabel.text = languageManager.GetTextValue("GiftItemPicklesHelmet");
                        giftItemSlotIcon.spriteName = HeroEditor.Instance.GetSpriteNameForHeroSlot((int)MeshType.hat2);
                        giftItemSlotLabel.text = HeroEditor.Instance.GetFriendlySlotName(MeshType.hat2);
                        meshType = MeshType.hat2;
                        break;
                    case "7027aa64-da7f-47c9-90da-830974296dc7":
                        giftItemTitleLabel.text = languageManager.GetTextValue("GiftItemRainbowGlasses");
                        giftItemSlotIcon.spriteName = HeroEditor.Instance.GetSpriteNameForHeroSlot((int)MeshType.glasses1);
                        giftItemSlotLabel.text = HeroEditor.Instance.GetFriendlySlotName(MeshType.glasses1);
                        meshType = MeshType.glasses1;
                        break;
                    case "fe2e1a05-7078-4a6a-9c98-74aa83486883":
                        giftItemTitleLabel.text = languageManager.GetTextValue("GiftItemPuppetFriend");
                        giftItemSlotIcon.spriteName = HeroEditor.Instance.GetSpriteNameForHeroSlot((int)MeshType.cpet1);
                        giftItemSlotLabel.text = HeroEditor.Instance.GetFriendlySlotName(MeshType.cpet1);
                        meshType = MeshType.cpet1;
                        break;
                }

                HeroEditor.Instance.ClearSlotMeshes(meshType);
            }
        }

        /// <summary>
        /// Gives the same result as Next on the Complete panel: ToPromise until promised, otherwise
        /// Close.
        /// </summary>
        public void CollectedItem()
        {
            if(!SocialManager.Instance.hasPromised)
                SetPanel(PanelType.ToPromise);
            else
                Close();
        }

        /// <summary>
        /// Builds the age message before activating the Age panel, so the text is already in place
        /// when the panel appears.
        /// </summary>
        public void ShowAgePopup()
        {
            Panel agePanel = GetPanelOfType(PanelType.Age);

            string messageText = LanguageManager.Instance.GetTextValue("PopupMembersAgeMessage", true, agePanel.messageLabel);
            agePanel.messageLabel.text = messageText;

            // If the user is Europe - change the messge from 13 yo to 16yo.
            if (SocialManager.Instance.cultureRegion == EnuCultureRegion.Europe)
            {
                agePanel.messageLabel.text = agePanel.messageLabel.text.Replace("13", "16");
            }

            SetPanel(PanelType.Age);
        }

        /// <summary>
        /// Only asks for confirmation. The actual revoke happens when Next is pressed on
        /// WarningRevoke.
        /// </summary>
        public void ClearEmailButtonPressed()
        {
            SetPanel(PanelType.WarningRevoke);
        }

        public void DidNotReceiveEmailPressed()
        {
            ExternalLink.OpenMemberEmailHelpLink();
        }
        #region Private Functions
        /// <summary>
        /// Returns the first panel whose object is active. With none active it returns panels[0],
        /// so callers always get an entry unless the array is empty, in which case it throws.
        /// </summary>
        Panel GetOpenPanel()
        {
            for(int i = 0; i < panels.Length; i++)
            {
                if(panels[i].obj.activeSelf)
                    return panels[i];
            }

            return panels[0];
        }

        /// <summary>
        /// Returns the first panel of that type. When no panel has the type, FirstOrDefault yields
        /// a default Panel whose fields are all null.
        /// </summary>
        Panel GetPanelOfType(PanelType panelType)
        {
            return panels.Where(x => x.panelType == panelType).FirstOrDefault();
        }

        /// <summary>
        /// An empty code is ignored with no feedback. Otherwise the open panel's spinner starts and
        /// verification is requested, with the reply directed to the HandleSocialEvents object.
        /// </summary>
        void SubmitClassCode(string code)
        {
            if(code == string.Empty)
                return;

            GetOpenPanel().loading.SetActive(true);
            SocialManager.Instance.VerifyClassCode(code, HandleSocialEvents.Instance.gameObject, true);
        }

        /// <summary>
        /// A valid address is sent and sets _sentEmail, while an invalid one only shows an error in
        /// warm red on the open panel. For a member-level-0 user who is not a school user, the
        /// settings status label first gets the pending text, a colour and a new position.
        /// </summary>
        void SubmitEmail(string email)
        {
            if(InputUtilities.IsEmailCorrect(email))
            {
                if (SocialManager.Instance.localUserInfo.memberLevel == 0 && !UserSettings.Instance.IsSchoolUser)
                {
                    string _memberStatus = LanguageManager.Instance.GetTextValue("SettingsMemberPending", false);
                    UserSettings.Instance.memberStatusLabel.color = ReferenceManagerSplash.Instance.colourSunny;
                    UserSettings.Instance.memberStatusLabel.pivot = UIWidget.Pivot.TopLeft;
                    // x and y are fixed values, and z comes from originalStatusPosition.
                    UserSettings.Instance.memberStatusLabel.transform.localPosition = new Vector3(22, -80, originalStatusPosition.z);
                    // For Arabic, the unshaped text is kept on the label, and the shown text is
                    // shaped and wrapped to the label's width.
                    if (ArabicFixer.IsCurrentLanguageArabic)
                    {
                        UserSettings.Instance.memberStatusLabel.arabicUnfixedText = _memberStatus;
                        string fixedText = ArabicFixer.Fix(_memberStatus, true);
                        UserSettings.Instance.memberStatusLabel.text = ArabicFixer.GetCorrectMultiLineText(fixedText, UserSettings.Instance.memberStatusLabel.width, UserSettings.Instance.memberStatusLabel.font, UserSettings.Instance.memberStatusLabel.fontSize);
                    }
                    else
                        UserSettings.Instance.memberStatusLabel.text = _memberStatus;
                }

                SocialManager.Instance.SendMemberEmail(email, HandleSocialEvents.Instance.gameObject);
                _sentEmail = true;

                Panel openPanel = GetOpenPanel();
                if (openPanel.loading != null)
                    openPanel.loading.SetActive(true);
            }
            else
            {
                GetOpenPanel().messageLabel.text = GetLocalizedText("CheckpointTeacherEmailSubHeaderError", GetOpenPanel().messageLabel);
                GetOpenPanel().messageLabel.color = Colours.Instance.warmRed;
            }
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Handles the class-code verification answer. On success, it shows Complete if there is an
        /// unlock id or the user has promised, and ToPromise otherwise. On failure it stops the
        /// spinner and shows an error in warm red. UpdateItemPanel runs in both cases.
        /// </summary>
        public void ClassCodeResult(bool success, string unlockUid = "")
        {   
            UpdateItemPanel(unlockUid);

            if(success)
            {
                if(!string.IsNullOrEmpty(unlockUid) || SocialManager.Instance.hasPromised)
                    SetPanel(PanelType.Complete);
                else if (!SocialManager.Instance.hasPromised)
                    SetPanel(PanelType.ToPromise);
            }
            else
            {
                GetOpenPanel().loading.SetActive(false);
                GetOpenPanel().messageLabel.text = GetLocalizedText("CheckpointEnterCodeSubHeaderError", GetOpenPanel().messageLabel);
                GetOpenPanel().messageLabel.color = Colours.Instance.warmRed;
            }
        }

        /// <summary>
        /// On success it switches to Sent. On failure it stops the spinner and shows a server
        /// error, checking each part for null because the open panel may not have it.
        /// </summary>
        public void SendMemberEmailResult(bool success)
        {
            if(success)
            {
                SetPanel(PanelType.Sent);
            }
            else
            {
                Panel panel = GetOpenPanel();
                if(panel.loading != null)
                    panel.loading.SetActive(false);

                if(panel.messageLabel != null)
                    panel.messageLabel.text = GetLocalizedText("PopupMembersServerFail", GetOpenPanel().messageLabel);
            }
        }

        /// <summary>
        /// Resends whatever address is still in the EnterEmail panel's input. SingleOrDefault
        /// throws if more than one panel has the EnterEmail type.
        /// </summary>
        public void ResendEmail()
        {
            Panel emailPanel = panels.Where(s => s.panelType == PanelType.EnterEmail).SingleOrDefault();
            string email = emailPanel.input.value.Trim();

            SubmitEmail(email);

            Panel openPanel = GetOpenPanel();
            if (openPanel.loading != null)
                openPanel.loading.SetActive(true);
        }

        /// <summary>
        /// Disables the message label's SL_NGUILabel component, if present, then sets the
        /// EnterEmail message for users entering their own email and shows that panel.
        /// </summary>
        public void Is13YearsOrOlder()
        {
            Panel emailPanel = GetPanelOfType(PanelType.EnterEmail);

            var sl_label = emailPanel.messageLabel.gameObject.GetComponent<SL_NGUILabel>();
            if (sl_label != null)
            {
                sl_label.enabled = false;
            }

            emailPanel.messageLabel.text = GetLocalizedText("PopupMembersEmailYours", emailPanel.messageLabel);

            SetPanel(PanelType.EnterEmail);
        }

        /// <summary>
        /// Same steps as Is13YearsOrOlder, differing only in the message key.
        /// </summary>
        public void IsUnder13YearsOld()
        {
            Panel emailPanel = GetPanelOfType(PanelType.EnterEmail);

            var sl_label = emailPanel.messageLabel.gameObject.GetComponent<SL_NGUILabel>();
            if (sl_label != null)
            {
                sl_label.enabled = false;
            }

            emailPanel.messageLabel.text = GetLocalizedText("PopupMembersEmailAdults", emailPanel.messageLabel);

            SetPanel(PanelType.EnterEmail);
        }

        public void WhyEmailPressed()
        {
            ExternalLink.OpenChildConsentHelpLink();
        }

        #endregion
        /// <summary>
        /// Looks up a key without the extra flag. For Arabic, it stores the raw text on the label
        /// and returns it shaped and wrapped to the label's width and Arabic font size. Other
        /// languages get the raw text.
        /// </summary>
        string GetLocalizedText(string key, UILabel label)
        {
            string title = LanguageManager.Instance.GetTextValue(key, false);
            if(ArabicFixer.IsCurrentLanguageArabic)
            {
                label.arabicUnfixedText = title;
                title = ArabicFixer.Fix(title, true);
                title = ArabicFixer.GetCorrectMultiLineText(title, label.width, label.font, label.ArabicFontSize);
            }

            return title;
        }
    }
}
