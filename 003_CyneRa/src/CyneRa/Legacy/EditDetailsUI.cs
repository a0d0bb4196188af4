/*
 * Dialog for editing a design's title, description, cost and sharing flag. SetDesign fills the
 * inputs from a DesignInfo, shaping Arabic text for display and showing the not-for-sale marker
 * when the cost is −1. The cost buttons and input handlers keep the shown cost between −1 and 50
 * and not below the design's originalCost. Close compares each field with
 * DesignManager.Instance.selectedDesign, writes back and saves what changed, refreshes the gallery
 * views, then destroys the dialog. Cost −1 means not for sale and is shown by the notForSale
 * object, not as a number.
 */
using System;
using ArabicSupport;
using CyneRa.Legacy.MiniGameKit;
using UnityEngine;
using SmartLocalization;

namespace CyneRa.Legacy
{

    public class EditDetailsUI : MonoBehaviour
    {
        public UIInput titleInput, descriptionInput, costInput;
        public UIToggle privacyToggle;
        public GameObject notForSale;

        /// <summary>
        /// Set when the text was Arabic-shaped, so the next non-Arabic text restores the alignment
        /// captured on the first SetDesign.
        /// </summary>
        private bool titleAlignmentChanged;
        private bool descriptionAlignmentChanged;
        private NGUIText.Alignment originalTitleAlignment;
        private NGUIText.Alignment originalDescriptionAlignment;

        /// <summary>
        /// Makes sure the original alignments are captured only once, before any Arabic handling.
        /// </summary>
        private bool initAlignment;

        public void SetDesign(DesignInfo designInfo)
        {
            if (!initAlignment)
            {
                originalTitleAlignment = titleInput.label.alignment;
                originalDescriptionAlignment = descriptionInput.label.alignment;

                initAlignment = true;
            }

            var title = designInfo.title;
            var description = designInfo.description;

            if (ArabicFixer.HasArabicCharacters(title))
            {
                var beforeFixes = title;
                // The displayed value is the shaped text; the unshaped original is handed to
                // SL_NGUIInput so Close can save it instead of the shaped form.
                title = ArabicFixer.Fix(title, true);
                
                if (titleInput.GetComponent<SL_NGUIInput>())
                {
                    titleInput.GetComponent<SL_NGUIInput>().UpdateTextBeforeFixes(beforeFixes);
                    titleInput.GetComponent<SL_NGUIInput>().UpdateFixedText(title);
                }

                titleAlignmentChanged = true;
            }
            else if (titleAlignmentChanged)
            {
                titleInput.label.alignment = originalTitleAlignment;
                titleAlignmentChanged = false;
            }

            if (ArabicFixer.HasArabicCharacters(description))
            {
                var beforeFixes = description;
                description = ArabicFixer.Fix(description, true);
                
                if (descriptionInput.GetComponent<SL_NGUIInput>())
                {
                    descriptionInput.GetComponent<SL_NGUIInput>().UpdateTextBeforeFixes(beforeFixes);
                    descriptionInput.GetComponent<SL_NGUIInput>().UpdateFixedText(description);
                }

                descriptionAlignmentChanged = true;
            }
            else if (descriptionAlignmentChanged)
            {
                descriptionInput.label.alignment = originalDescriptionAlignment;
                descriptionAlignmentChanged = false;
            }

            titleInput.value = title;
            descriptionInput.value = description;

            // Remembers whether title or description started empty; Close uses it to report the
            // add-title-and-description objective once both are filled.
            _wasEmpty = string.IsNullOrEmpty(title) || string.IsNullOrEmpty(description);

            if (designInfo.cost == -1)
            {
                costInput.label.gameObject.SetActive(false);
                notForSale.SetActive(true);
            }
            else
            {
                notForSale.SetActive(false);
                costInput.label.gameObject.SetActive(true);
                costInput.value = designInfo.cost.ToString();
            }

            privacyToggle.Set(designInfo.isShared, false);

            // Adds the select and deselect handlers on every SetDesign call.
            costInput.onSelect.Add(new EventDelegate(CostInputSelected));
            costInput.onDeselect.Add(new EventDelegate(CostInputDeselected));
        }

        private bool _wasEmpty;

        public void Close()
        {
            bool changed = false;

            var costText = costInput.value;

            int costValue;

            // Not for sale saves as −1; unparsable text keeps the stored cost; anything else is
            // clamped to −1..50, so "70" is saved as 50.
            if (notForSale.activeSelf)
            {
                costValue = -1;
            }
            else
            {
                if (!int.TryParse(costText, out costValue))
                {
                    costValue = DesignManager.Instance.selectedDesign.cost;
                }

                costValue = Mathf.Clamp(costValue, -1, 50);
            }

            if (DesignManager.Instance.selectedDesign.cost != costValue)
            {
                changed = true;
                DesignManager.Instance.selectedDesign.cost = costValue;
                // The mesh record with this design UID also gets the new cost, a fresh
                // modification date and saved metadata.
                DataModelMesh data = MeshManager.Instance.GetMeshDataWithDesignUid(DesignManager.Instance.selectedDesign.globalUID);
                if (data != null)
                {
                    data.cost = costValue;
                    data.modificationDate = DateTime.Now;
                    data.SaveMetadata(false);
                }                
            }

            // Counts as an edit only when the trimmed shown text differs from the stored title
            // and, where an SL_NGUIInput exists, its unshaped text differs too, so shaped Arabic
            // matching the stored title is not an edit.
            if (titleInput.value.Trim() != DesignManager.Instance.selectedDesign.title &&
                (!titleInput.GetComponent<SL_NGUIInput>() ||
                 titleInput.GetComponent<SL_NGUIInput>().textBeforeFixes.Trim() != DesignManager.Instance.selectedDesign.title))
            {
                changed = true;

                var title = titleInput.value.Trim();

                // For Arabic text the unshaped original is stored rather than the display-shaped
                // value.
                if (ArabicFixer.HasArabicCharacters(title) && titleInput.GetComponent<SL_NGUIInput>())
                {
                    title = titleInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
                }

                DesignManager.Instance.selectedDesign.title = title;
            }

            if (descriptionInput.value.Trim() != DesignManager.Instance.selectedDesign.description && 
                (!descriptionInput.GetComponent<SL_NGUIInput>() ||
                 descriptionInput.GetComponent<SL_NGUIInput>().textBeforeFixes.Trim() != DesignManager.Instance.selectedDesign.description))
            {
                changed = true;

                var description = descriptionInput.value.Trim();

                if (ArabicFixer.HasArabicCharacters(description) && descriptionInput.GetComponent<SL_NGUIInput>())
                {
                    description = descriptionInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
                }

                DesignManager.Instance.selectedDesign.description = description;
            }

            if (DesignManager.Instance.selectedDesign.isShared != privacyToggle.value)
            {
                DesignManager.Instance.selectedDesign.isShared = privacyToggle.value;

                // When online the new sharing state is sent right away; when offline the design is
                // marked unsynced and its metadata saved.
                if (SocialManager.IsConnectedToInternet)
                {
                    SocialManager.Instance.ShareDesign(DesignManager.Instance.selectedDesign.globalUID,
                        DesignManager.Instance.selectedDesign.isShared, HandleSocialEvents.Instance.gameObject);
                }
                else
                {
                    DesignManager.Instance.selectedDesign.isSynced = false;
                    DesignManager.Instance.selectedDesign.SaveMetadata(true);
                }

                changed = true;
            }

            if (changed)
            {

                // Reports the objective only when a field started empty and both are now
                // non-empty.
                if (_wasEmpty && !string.IsNullOrEmpty(DesignManager.Instance.selectedDesign.title) &&
                    !string.IsNullOrEmpty(DesignManager.Instance.selectedDesign.description))
                {
                    TODOList.Instance.DidTask(TODOList.Objective.AddTitleDescription, 1, DesignManager.Instance.selectedDesign.globalUID);
                }

                DesignManager.Instance.selectedDesign.modificationDate = DateTime.Now;

                HandleSocialEvents.Instance.SaveChanges(DesignManager.Instance.selectedDesign);
                
                //for Edit Details UI
                SelectedGalleryItem.Instance.UpdateInfo();

                var browserItem = DesignManager.Instance.GetBrowserItemByDesignUid(DesignManager.Instance.selectedDesign.globalUID);
                if (browserItem != null)
                {
                    browserItem.RefreshDesignInfo(true);
                }
            }

            // The dialog destroys itself on every close, whether or not anything changed.
            Destroy(gameObject);
        }

        public void CostInputSelected()
        {
            // Selecting the field while not for sale clears it and shows the number label, ready
            // for typing.
            if (notForSale.activeSelf)
            {
                notForSale.SetActive(false);
                costInput.label.gameObject.SetActive(true);
                costInput.value = "";
            }
        }

        public void CostInputSubmit()
        {
            var costText = costInput.value;

            // An empty entry falls back to the stored cost, or back to not for sale when the
            // stored cost is −1.
            if (costText == string.Empty)
            {
                if (DesignManager.Instance.selectedDesign.cost > -1)
                {
                    costInput.value = DesignManager.Instance.selectedDesign.cost.ToString();
                }
                else
                {
                    costInput.label.gameObject.SetActive(false);
                    notForSale.SetActive(true);
                }
            }
            else
            {
                if (int.TryParse(costText, out var costValue))
                {
                    // Values below originalCost are raised to it; with originalCost 5 an entry of
                    // 2 becomes 5. The upper limit is applied later, on deselect or close.
                    if (costValue < DesignManager.Instance.selectedDesign.originalCost)
                    {
                        costValue = DesignManager.Instance.selectedDesign.originalCost;
                        costInput.value = costValue.ToString();
                    }
                }
                else
                {
                    costInput.value = DesignManager.Instance.selectedDesign.cost.ToString();
                }
            }
            
        }

        public void DesignCostPlusPressed()
        {
            var costValue = GetSelectedCost();

            // 50 is the ceiling; from not for sale (−1), plus moves to 0.
            if (costValue == 50)
            {
                return;
            }

            if (costValue == -1)
            {
                costValue = 0;
            }
            else
            {
                costValue += 1;
            }

            costInput.label.gameObject.SetActive(costValue > -1);
            notForSale.SetActive(costValue == -1);
            if (costValue > -1) costInput.value = costValue.ToString();
        }

        public void DesignCostMinusPressed()
        {
            var costValue = GetSelectedCost();
            // Minus stops at 0 or at originalCost; from not for sale it jumps to the top price of
            // 50.
            if (costValue == 0 || costValue == DesignManager.Instance.selectedDesign.originalCost)
            {
                return;
            }

            if (costValue == -1)
            {
                costValue = 50;
            }
            else
            {
                costValue -= 1;
            }

            costInput.label.gameObject.SetActive(costValue > -1);
            notForSale.SetActive(costValue == -1);
            if (costValue > -1) costInput.value = costValue.ToString();
        }

        public void CostInputDeselected()
        {
            // UIInput.current is the input that raised the deselect event.
            if (!int.TryParse(UIInput.current.value, out var costValue))
            {
                if (DesignManager.Instance.selectedDesign.cost > -1)
                {
                    costInput.value = DesignManager.Instance.selectedDesign.cost.ToString();
                }
                else
                {
                    costInput.label.gameObject.SetActive(false);
                    notForSale.SetActive(true);
                }
            }
            else
            {
                // Clamps to originalCost..50 and leaves not-for-sale mode; with originalCost 3 an
                // entry of 1 becomes 3.
                costValue = Mathf.Clamp(costValue, DesignManager.Instance.selectedDesign.originalCost, 50);
                costInput.value = costValue.ToString();
                notForSale.SetActive(false);
                costInput.label.gameObject.SetActive(true);
            }
        }

        public void SetDesignNotForSale()
        {
            // Has no effect when not for sale is already shown.
            if (!notForSale.activeSelf)
            {
                costInput.label.gameObject.SetActive(false);
                notForSale.SetActive(true);
            }
        }

        public int GetSelectedCost()
        {
            // Not for sale reads as −1; otherwise the field is parsed, falling back to the stored
            // cost, and clamped to −1..50.
            if (notForSale.activeSelf)
            {
                return -1;
            }
            
            if (!int.TryParse(costInput.value, out var costValue))
            {
                costValue = DesignManager.Instance.selectedDesign.cost;
            }

            return Mathf.Clamp(costValue, -1, 50);
        }
        
        public void PublicButtonPressed()
        {
            if(!SocialManager.Instance.CurrentUserHasFullMemberPrivileges)
            {
                PopupManager.Instance.ShowMembersOnlyPopup("designShare");
                // Non-members see the members-only popup, but when membership is not mandatory the
                // toggle is still set to public.
                if (!SocialManager.Instance.MembershipMandatory) privacyToggle.Set(true);
                return;
            }

            // A blocked sharing policy shows the parent-blocked popup and leaves the toggle
            // unchanged.
            if (SocialManager.Instance.m_eSharingPolicy == EnuPolicyScope.Blocked)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleParentBlocked"), lm.GetTextValue("PopupContentParentBlocked"),
                    lm.GetTextValue("ButtonOk"), null, "", PopupType.message);
                return;
            }

            privacyToggle.Set(true);
        }

        public void PrivateButtonPressed()
        {
            privacyToggle.Set(false);
        }

        public void PrivacyToggled() 
        {
            // Runs checks only when the toggle turns public, turning it back to private if
            // membership is mandatory and missing or sharing is blocked.
            if (privacyToggle.value)
            {
                if (!SocialManager.Instance.CurrentUserHasFullMemberPrivileges)
                {
                    if (SocialManager.Instance.MembershipMandatory) PrivateButtonPressed();
                    PopupManager.Instance.ShowMembersOnlyPopup("designShare");
                    return;
                }

                if (SocialManager.Instance.m_eSharingPolicy == EnuPolicyScope.Blocked)
                {
                    PrivateButtonPressed();
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleParentBlocked"), lm.GetTextValue("PopupContentParentBlocked"),
                        lm.GetTextValue("ButtonOk"), null, "", PopupType.message);
                }
            }
        }
    }

}
