/*
 * Handles server replies for account settings, parental controls and design previews. Each reply
 * arrives as a string-keyed dictionary whose "result" entry, cast to int, is treated as success
 * when nonzero. The handlers update singleton managers such as UserSettings, LoginManager and
 * DesignManager and hide the loading indicators, and several show the reply's "msg" in an info
 * popup on failure. PreviewDesignReply builds a DesignInfo from a design payload, and
 * CompletePreviewDesignReply routes it to whichever screen or manager is waiting for it, or else
 * caches it. ParseOwnedDesigns and ParseDesigns convert design lists without stalling frames: the
 * first waits on a worker thread, the second time-slices on the main thread.
 */
using System;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using SmartLocalization;
using System.Threading;

namespace CyneRa.Legacy {
    public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler {

        /// <summary>
        /// On success the user is logged in, and m_sPassword is set from GetMd5Hash of the password
        /// still in the login input. That hash is kept in PlayerPrefs only when UpdateAutoLoginFlag
        /// returns true, and an empty string is stored otherwise. The success path returns before
        /// any loading indicator is hidden here. On failure the server message is shown and both
        /// indicators are hidden.
        /// </summary>
        void SetNonStudentInfoReply(Dictionary<string, object> aData) {
            if ((int) aData["result"] != 0) {
                SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(LoginManager.Instance.passwordInputText);
                Instance.OnLoggedIn(true);
                
                bool shouldAutoLogin = LoginManager.Instance.UpdateAutoLoginFlag();
                PlayerPrefs.SetString("PasswordHash", shouldAutoLogin ? SocialManager.Instance.m_sPassword : "");
                PlayerPrefs.Save();

                return;
            }
            var LM = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(LM.GetTextValue("PopupTitle19"), (string)aData["msg"], LM.GetTextValue("ButtonOk"), null, "");
            DesignManager.Instance.HideLoadingIndicator();
            LoginManager.Instance.HideLoadingIndicator();
        }
        
        /// <summary>
        /// Same result convention as above, but success calls OnLoggedIn(false) rather than true.
        /// The loading indicators of both managers are hidden whatever the outcome.
        /// </summary>
        void SetARUserAdditionalInfoReply(Dictionary<string, object> aData) {
            if ((int)aData["result"] != 0) {
                OnLoggedIn(false);
            }
            else {
                var LM = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(LM.GetTextValue("PopupTitle19"), (string)aData["msg"], LM.GetTextValue("ButtonOk"), null, "");
            }
            DesignManager.Instance.HideLoadingIndicator();
            LoginManager.Instance.HideLoadingIndicator();
        }
        
        /// <summary>
        /// When the challenge checkpoint screen is active, the reply goes to ChallengeManager alone
        /// and the settings popup is left untouched. Otherwise the current-password field is
        /// cleared, except for the NEW popup type and only if the field exists. The waiting flag is
        /// then dropped so settings can send again, and the popup's indicator is told whether the
        /// change succeeded.
        /// </summary>
        void ChangePasswordReply(Dictionary<string, object> aData) {
            if (ChallengeManager.Instance.checkpointRoot.activeSelf) {
                ChallengeManager.Instance.AddPasswordResponse(true);
                return;
            }
            if (
                UserSettings.Instance.popupPassword.popupType != PopupUserPassword.PopupType.NEW &&
                UserSettings.Instance.popupPassword.currentPasswordInput != null
            ) {
                UserSettings.Instance.popupPassword.currentPasswordInput.value = "";
            }
            DesignManager.Instance.HideLoadingIndicator();
            UserSettings.Instance.isWaitingForServerResponse = false;
            UserSettings.Instance.popupPassword.HidePasswordInputLoadingIndicator((int)aData["result"] != 0);


            // For the NEW popup type the settings button is relabelled. If the stored password
            // still matches either default password kept in PlayerPrefs, the button offers Add,
            // otherwise Change. The localized key and the visible text are both set, with the text
            // upper-cased.
            if (UserSettings.Instance.popupPassword.popupType == PopupUserPassword.PopupType.NEW) {
                SL_NGUILabel aButtonLabel = UserSettings.Instance.addChangePasswordButton.GetComponent<SL_NGUILabel>();
                if (aButtonLabel != null) {
                    if (SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultHumanPassword")) ||
                       SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultUserPassword"))) {
                        aButtonLabel.localizedKey = "SettingsPasswordAdd";
                        var aButtonTriLabel = LanguageManager.Instance.GetTextValue("SettingsPasswordAdd").ToUpper();
                        aButtonLabel.GetComponent<UILabel>().text = aButtonTriLabel;
                    }
                    else {
                        aButtonLabel.localizedKey = "SettingsPasswordChange";
                        var aButtonTriLabel = LanguageManager.Instance.GetTextValue("SettingsPasswordChange").ToUpper();
                        aButtonLabel.GetComponent<UILabel>().text = aButtonTriLabel;
                    }
                }
            }

            // On every non-checkpoint path, success or failure, the popup is destroyed and the
            // local user info is refreshed.
            StartCoroutine(UserSettings.Instance.popupPassword.DestroyPopup());
            MakerAssets.Instance.SetLocalUserInfo(false);
        }

        /// <summary>
        /// Each popup access is null-checked. A reply that arrives with no delete-account popup
        /// only resets the waiting flag.
        /// </summary>
        void DeleteAccountReply(Dictionary<string, object> aData) {
            if (UserSettings.Instance.popupDeleteAccount != null && UserSettings.Instance.popupDeleteAccount.passwordInput != null) {
                UserSettings.Instance.popupDeleteAccount.passwordInput.value = "";
            }
            UserSettings.Instance.isWaitingForServerResponse = false;
            if (UserSettings.Instance.popupDeleteAccount != null) {
                UserSettings.Instance.popupDeleteAccount.HidePasswordInputLoadingIndicator((int)aData["result"] != 0);
            }
        }

        /// <summary>
        /// A valid PIN reply carries the parent permissions, so they are applied before
        /// OnParentPINValid runs. A zero result only reports the PIN as invalid.
        /// </summary>
        void SendParentPINReply(Dictionary<string, object> aData) {
            if ((int)aData["result"] != 0) {
                UserSettings.Instance.UpdateParentPermissions(aData);
                UserSettings.Instance.OnParentPINValid();
                return;
            }
            UserSettings.Instance.OnParentPINInvalid();
        }
        
        /// <summary>
        /// Success is reported to UserSettings; failure shows the server message under the
        /// PopupTitle45 heading. The design loading indicator is hidden either way.
        /// </summary>
        void SetParentPermissionsReply(Dictionary<string, object> aData) {
            if ((int)aData["result"] != 0) {
                UserSettings.Instance.OnParentSettingsSaved();
            }
            else {
                var LM = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(LM.GetTextValue("PopupTitle45"), (string)aData["msg"], LM.GetTextValue("ButtonOk"), null, "");
            }
            DesignManager.Instance.HideLoadingIndicator();
        }

        /// <summary>
        /// A failed fetch is not reported: the permissions stay as they were and only the indicator
        /// is hidden.
        /// </summary>
        void GetParentPermissionsReply(Dictionary<string, object> aData) {
            if ((int)aData["result"] != 0) {
                UserSettings.Instance.UpdateParentPermissions(aData);
            }
            DesignManager.Instance.HideLoadingIndicator();
        }
        
        void ChangeFollowUserReply(Dictionary<string, object> aData, bool bIsFollowed) {
            if (aData.ContainsKey("UserUID")) {
            }
        }
        
        /// <summary>
        /// Success needs both a nonzero result and a Data entry; anything else falls to the failure
        /// path at the end. clientData is echoed back from the request and names the design on that
        /// failure path. Success and parse failure report DesignUID instead through
        /// OnPreviewDesignReplied.
        /// </summary>
        private void PreviewDesignReply(Dictionary<string, object> aData)
        {
            string clientData = "";
            if (aData.ContainsKey("clientData"))
            {
                clientData = (string) aData["clientData"];
            }

            if ((int) aData["result"] != 0 && aData.ContainsKey("Data"))
            {
                DesignInfo aDesign = null;
                byte[] aGameData = Convert.FromBase64String((string) aData["Data"]);
                string globalUID = (string) aData["DesignUID"];
                // A design already in DesignManager is filled in place only while it is marked
                // waitingForResponse. Otherwise a fresh DesignInfo is built and the cached one is
                // left unchanged. On a reused object, fields this reply does not set keep their
                // earlier values.
                aDesign = DesignManager.Instance.GetDesign(globalUID);
                if (aDesign == null || !aDesign.waitingForResponse)
                {
                    aDesign = new DesignInfo();
                }

                try
                {
                    // Type comes as a numeric string, cast to EnuDesignType, and picks the payload
                    // format. Hero and HeroLook hold hero data, Voxel holds items, and every other
                    // type holds shapes. Any exception here ends the method with a false callback;
                    // in image-maker mode the current design is skipped first.
                    aDesign.designType = (EnuDesignType) Int32.Parse((string) aData["Type"]);
                    if (aDesign.designType == EnuDesignType.Hero || aDesign.designType == EnuDesignType.HeroLook) {
                        aDesign.HeroDataFromByteArray(aGameData);
                    }
                    else if (aDesign.designType == EnuDesignType.Voxel) {
                        aDesign.ItemsFromGameData(aGameData);
                    }
                    else {
                        aDesign.ReadShapesFromByteArray(aGameData);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[{nameof(HandleSocialEvents)}]: parse DesignInfo data failed - [{e.Message}]");
                    if (SocialManager.Instance.isImageMaker) {
                        ProductCreator.Instance.SkipCurrentDesign("PreviewDesign", "Failed to parse DesignInfo data, data corrupted.", globalUID);
                    }
                    OnPreviewDesignReplied?.Invoke(globalUID, false);
                    return;
                }
                
                
                // In image-maker mode each pending generate request is inspected. Attempts arrive
                // as a string, so "6" parses to 6, exceeds 5 and skips the design unless
                // ProductCreator.attemptFailures is set. That skip does not stop this method,
                // which still fills in and completes the design. A request with mode "voxel" turns
                // on voxel export.
                if (SocialManager.Instance.isImageMaker) {
                    if (aData.ContainsKey("GenerateRequests")) {
                        var requests = (Dictionary<string, object>[])aData["GenerateRequests"];
                        if (requests != null) {
                            foreach (var requestO in requests) {
                                var request = (Dictionary<string, object>)requestO;
                                if (int.Parse((string)request["attempts"]) > 5) {
                                    if (!ProductCreator.attemptFailures) {
                                        ProductCreator.Instance.SkipCurrentDesign("PreviewDesign", "attempts for this design exceed threshold in PreviewDesignReply", globalUID);
                                    }
                                }
                                if (request.ContainsKey("mode")) {
                                    if ((string) request["mode"] == "voxel") {
                                        SocialManager.Instance.doVoxelExport = true;
                                    }
                                }
                            }
                        }
                    }
                }
                
                aDesign.isDataLoaded = true;
                aDesign.otherData = (string) aData["OtherData"];
                aDesign.globalUID = (string) aData["DesignUID"];
                aDesign.waitingForResponse = false;
                // ParentUID must be present in the reply, and an empty value leaves parentUID as
                // it was. The parent's title, author and language are read only when
                // ParentOwnerUID is present and not null. The owner id is parsed from a numeric
                // string.
                if ((string) aData["ParentUID"] != "")
                {
                    aDesign.parentUID = (string) aData["ParentUID"];
                    if (aDesign.parentUID != "00000000-0000-0000-0000-000000000000")
                    {
                        if (aData.ContainsKey("ParentOwnerUID") && aData["ParentOwnerUID"] != null)
                        {
                            aDesign.parentTitle = (string)aData["ParentDisplayName"];
                            aDesign.parentAuthorID = Int32.Parse((string)aData["ParentOwnerUID"]);
                            aDesign.parentAuthorName = (string)aData["ParentOwnerName"];
                            aDesign.parentLanguageCode = (string) aData["ParentLanguageCode"];
                        }
                    }
                }

                // Base-parent fields follow the same pattern, but here the key itself is optional.
                // Once the first test passes, BaseParentOwnerUID is indexed without a key check.
                if (aData.ContainsKey("BaseParentUID") && (string)aData["BaseParentUID"] != "")
                {
                    aDesign.baseParentUID = (string)aData["BaseParentUID"];
                    if (aDesign.baseParentUID != "00000000-0000-0000-0000-000000000000" && aData["BaseParentOwnerUID"] != null)
                    {
                        aDesign.baseParentAuthorID = Int32.Parse((string)aData["BaseParentOwnerUID"]);
                        aDesign.baseParentAuthorName = (string)aData["BaseParentOwnerName"];
                    }
                }

                aDesign.title = (string) aData["DisplayName"];
                aDesign.languageCode = (string) aData["language_code"];
                aDesign.snapshotUrl = (string) aData["PictureUrl"];
                aDesign.thumbnailUrl = (string) aData["ThumbnailUrl"];
                // Both image URLs are rewritten from .png to .jpg. Replace changes every
                // occurrence in the string, not only the extension.
                aDesign.snapshotUrl = aDesign.snapshotUrl.Replace(".png", ".jpg");
                aDesign.thumbnailUrl = aDesign.thumbnailUrl.Replace(".png", ".jpg");
                if (aData.ContainsKey("mesh_uid")) {
                    aDesign.meshUid = (string)aData["mesh_uid"];
                }
                if (aData.ContainsKey("CameraData"))
                {
                    aDesign.SetCameraData(Convert.FromBase64String((string)aData["CameraData"]));
                }
                
                aDesign.appVersion = aData.ContainsKey("AppVersion") ? (string) aData["AppVersion"] : "";
                
                // Challenge fields are read only when challenge_type is present. challenge_id and
                // challenge_title are each optional beneath it, and without challenge_id linkedId
                // keeps its previous value.
                if (aData.ContainsKey("challenge_type")) {
                    aDesign.challengeType = int.Parse((string)aData["challenge_type"]);
                    if (aData.ContainsKey("challenge_id")) {
                        aDesign.linkedId = int.Parse((string)aData["challenge_id"]);
                    }

                    if (aData.ContainsKey("challenge_title")) {
                        aDesign.linkedTitle = (string)aData["challenge_title"];
                    }
                }

                // Replay data is flagged only when the key exists and the design is either
                // unlinked (linkedId -1) or has a nonzero challenge type. The flag is true only
                // for the value "t". For example, linkedId 12 with challengeType 0 forces false
                // even when HasReplayData is "t".
                if (aData.ContainsKey("HasReplayData") && (aDesign.linkedId == -1 || aDesign.challengeType != 0))
                {
                    aDesign.hasReplayData = (string)aData["HasReplayData"] == "t";
                }
                else
                {
                    aDesign.hasReplayData = false;
                }
                aDesign.bgColor = (string) aData["bg_color"];
                // The owner id and the counts arrive as strings and go through Int32.Parse. Each
                // of these keys must be present and numeric, and these parses are not inside the
                // try block above.
                aDesign.authorID = Int32.Parse((string) aData["OwnerUID"]);
                aDesign.authorName = (string) aData["OwnerName"];
                aDesign.likes = Int32.Parse((string) aData["Likes"]);
                aDesign.authorPictureUrl = (string) aData["OwnerPictureUrl"];
                aDesign.views = Int32.Parse((string) aData["ViewCount"]);
                aDesign.comments = Int32.Parse((string) aData["Comments"]);
                aDesign.description = (string) aData["Description"];
                // Dates are parsed without a kind, stamped as UTC, then converted to local time.
                // For example, 12:00 in the reply becomes 14:00 on a device at UTC+2. An
                // unparsable value falls back to the current local time.
                if (DateTime.TryParse((string) aData["CreationDate"], out aDesign.creationDate))
                {
                    aDesign.creationDate = DateTime.SpecifyKind(aDesign.creationDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    aDesign.creationDate = DateTime.Now;
                }
                if (DateTime.TryParse((string) aData["ModificationDate"], out aDesign.modificationDate))
                {
                    aDesign.modificationDate = DateTime.SpecifyKind(aDesign.modificationDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    aDesign.modificationDate = DateTime.Now;
                }
                // Liked and favourite flags are true for any value other than "0". IsShared, like
                // IsCustomisable below, is true only for "t". Missing optional keys give false.
                aDesign.isLikedByMe = aData.ContainsKey("IsLikedByMe") && (string) aData["IsLikedByMe"] != "0";
                aDesign.isFavorited = aData.ContainsKey("IsFavorited") && (string) aData["IsFavorited"] != "0";
                aDesign.isShared = aData.ContainsKey("IsShared") && (string) aData["IsShared"] == "t";
                if (aData.ContainsKey("cost"))
                {
                    aDesign.cost = int.Parse((string)aData["cost"]);
                }

                // cost is parsed whenever its key exists, while original_cost also needs a
                // non-null value. Absent keys leave the previous values.
                if (aData.ContainsKey("original_cost") && aData["original_cost"] != null)
                {
                    aDesign.originalCost = int.Parse((string)aData["original_cost"]);
                }
                aDesign.isCustomisable = (string) aData["IsCustomisable"] == "t";
                aDesign.isSynced = true;

                // Import data is a JSON string that Json.NET deserializes into a list of
                // DesignImportData.
                if (aData.ContainsKey("design_import_data") && aData["design_import_data"] != null)
                {
                    string designImportData = (string)aData["design_import_data"];
                    aDesign.designImportData = JsonConvert.DeserializeObject<List<DataModel.DesignImportData>>(designImportData);
                }

                if (aData.ContainsKey("DesignTags") && aData["DesignTags"] != null)
                {
                    var tags = (Dictionary<string, object>[])aData["DesignTags"];
                    ExtractDesignTags(aDesign, tags);
                }

                // The mere presence of newPurchase, whatever its value, marks the reply as a
                // purchase for routing.
                CompletePreviewDesignReply(aDesign, aData.ContainsKey("newPurchase"), clientData);

                if (OnPreviewDesignReplied != null) OnPreviewDesignReplied(globalUID, true);
                return;
            }

            // load failed

            SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            // On failure the full-screen and shape loading indicators are hidden, and any design
            // queued to open after login is cleared.
            if (ShapeManager.Instance != null)
            {
                ShapeManager.Instance.HideLoadingIndicator();
            }
            if (LoginManager.Instance.designToLoadAfterLogin != "")
            {
                LoginManager.Instance.designToLoadAfterLogin = "";
            }
            // Interactive users see the server message, if there is one. In image-maker mode the
            // current product is skipped instead, with clientData as the design id and "unknown"
            // when there is no message.
            if (SocialManager.Instance.isImageMaker == false) {
                var LM = LanguageManager.Instance;
                if (aData.ContainsKey("msg") && aData["msg"] != null)
                    PopupManager.Instance.ShowInfoPopup(LM.GetTextValue("PopupTitle22"), (string) aData["msg"], LM.GetTextValue("ButtonOk"), null, "");
            } else {
                ProductCreator.Instance.SkipCurrentDesign("PreviewDesign", aData.ContainsKey("msg") ? (string)aData["msg"] : "unknown", clientData);
            }
            
            // A failed load during a match replay or show replay also triggers the login manager's
            // back action.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay)
            {
                LoginManager.Instance.OnBackButtonClicked();
            }

            if (OnPreviewDesignReplied != null)
            {
                OnPreviewDesignReplied(clientData, false);
            }
        }

        /// <summary>
        /// In image-maker mode, the design matching the current product request is registered, the
        /// editor is configured for its type and the design is loaded into ProductCreator. Every
        /// other design is saved first; then at most one branch below handles it, tested in order:
        /// purchase, competition, hero, hero-look avatar, user-popup parts, deep link or
        /// notification, and finally caching if the design is unknown. The hero-look wear check at
        /// the end runs after whichever branch ran.
        /// </summary>
        public void CompletePreviewDesignReply(DesignInfo design, bool newPurchase = false, string clientData = "") {
            if (SocialManager.Instance.isImageMaker && ProductCreator.Instance.currentProduct.request == design.globalUID) {
                DesignManager.Instance.AddPreviewedDesign(design, true);
                DesignManager.Instance.ConfigureEditor(design.designType, false);
                ProductCreator.Instance.LoadDesign(design.GetAnimationLength(), design);
            }
            else
            {
                design.Save(true, false);
                if (newPurchase) {
                    // A purchase is added to the owned designs only once. If SelectedGalleryItem
                    // is waiting to edit a parent id equal to this design's parentUID, the editor
                    // opens on the design and the pending id is cleared.
                    if (!DesignManager.Instance.ownedDesigns.ContainsKey(design.globalUID)) {
                        DesignManager.Instance.ownedDesigns.Add(design.globalUID, design);
                        if (design.parentUID != null && SelectedGalleryItem.Instance && SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID != "" && SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID == design.parentUID) {
                            DesignManager.Instance.selectedDesign = design;
                            DesignManager.Instance.StartGoToEditor("Edit", SelectedGalleryItem.Instance.editButton, false, EnuDesignType.NoModule, false);
                            SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID = string.Empty;
                        }
                    }
                    // My Designs is refreshed only when the owned list has finished loading, the
                    // My Designs view is active and no single gallery item is open.
                    if (!isWaitingForOwnedDesigns && ReferenceManagerStart.Instance != null 
                                                  && ReferenceManagerStart.Instance.isoMyDesigns.activeSelf 
                                                  && !DesignManager.Instance.selectedGalleryItemRoot.activeSelf) {
                        DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true, false, false);
                    }
                }
                else if (Competition.Instance != null && Competition.Instance.IsWaitingForDesign(design.globalUID))
                {
                    Competition.Instance.PreviewDesignReply(design);
                }
                else if (design.designType == EnuDesignType.Hero)
                {
                    // A hero design goes first to the avatar loader, if it is loading this id.
                    // Otherwise it goes to the user popup, if that is loading this hero.
                    // Otherwise, when logged in, only the heroData of an existing cached design is
                    // replaced, or the design is added to the cache.
                    if (MECharacterManager.Instance.IsLoadingAvatar(design.globalUID))
                    {
                        MECharacterManager.Instance.CharacterDataReceived(design, clientData);
                    }
                    else if (PopupManager.Instance.loadingHeroesForUserPopup.Contains(design.globalUID))
                    {
                        // The hero is shown only if the open popup still belongs to the design's
                        // author. HeroLoaded and the removal from the pending set happen
                        // regardless.
                        if (PopupManager.Instance.currentUserPopup != null && PopupManager.Instance.currentUserPopup.currentUserId == design.authorID)
                        {
                            HeroEditor.Instance.LoadHeroDataOnHero(PopupManager.Instance.currentUserPopup.hero, design.heroData, false);
                        }
                        if (PopupManager.Instance.currentUserPopup != null)
                        {
                            PopupManager.Instance.currentUserPopup.HeroLoaded();
                        }
                        PopupManager.Instance.loadingHeroesForUserPopup.Remove(design.globalUID);
                    }
                    else if (isLoggedIn)
                    {
                        DesignInfo aDesign = DesignManager.Instance.GetDesign(design.globalUID);
                        if (aDesign != null)
                        {
                            aDesign.heroData = design.heroData;
                        }
                        else
                        {
                            DesignManager.Instance.AddPreviewedDesign(design, true);
                        }
                    }
                }
                else if (design.designType == EnuDesignType.HeroLook && MECharacterManager.Instance.IsLoadingAvatar(design.globalUID))
                {
                    MECharacterManager.Instance.CharacterDataReceived(design, clientData);
                }
                else if (design.designType >= EnuDesignType.LoadedHero && PopupManager.Instance.loadingPartsForUserPopup.Contains(design.globalUID))
                {
                    PopupManager.Instance.loadingPartsForUserPopup.Remove(design.globalUID);
                    DesignManager.Instance.AddPreviewedDesign(design, true);
                }
                else if (LoginManager.Instance.designToLoadAfterLogin == design.globalUID 
                         || (DesignManager.Instance.selectedGalleryItemRoot.activeInHierarchy
                            && 
                               (SelectedGalleryItem.Instance.loadReason == SelectedGalleryItem.enuLoadReason.ChallengeTop5 || 
                               SelectedGalleryItem.Instance.loadReason == SelectedGalleryItem.enuLoadReason.Notification)))
                {
                    if (LoginManager.Instance.designToLoadAfterLogin != "" || SelectedGalleryItem.Instance.loadReason == SelectedGalleryItem.enuLoadReason.Notification) {
                        NotificationsManager.Instance.cameThroughNotification = true;
                    }
                    SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
                    // An already cached DesignInfo replaces the fresh one for the rest of the
                    // method, including the hero-look check below.
                    DesignInfo aDesign = DesignManager.Instance.GetDesign(design.globalUID);
                    if (aDesign != null) {
                        design = aDesign;
                    }
                    else {
                        DesignManager.Instance.AddPreviewedDesign(design, true);
                    }

                    if (SelectedGalleryItem.Instance.loadReason == SelectedGalleryItem.enuLoadReason.Parent) {
                        SelectedGalleryItem.Instance.OnParentTitleClicked(null);
                    }
                    else {
                        NotificationsManager.Instance.OpenTargetDesign(design, false);
                    }

                    // The after-login id is cleared on every path through this branch, so the
                    // queued design opens once.
                    LoginManager.Instance.designToLoadAfterLogin = "";
                }
                else if (DesignManager.Instance.GetDesign(design.globalUID) == null)
                {
                    DesignManager.Instance.AddPreviewedDesign(design, true);
                }
                

                // Whatever branch ran above, a design the editor is waiting on as a hero look is
                // set to be worn and becomes the selected design. If the My Designs tab is not
                // already selected, it is selected silently with the regular gallery.
                if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && DesignManager.Instance.waitingOnHeroLookUid == design.globalUID) {
                    HeroEditor.Instance.SetDesignUidToWear(design.globalUID);
                    DesignManager.Instance.selectedDesign = design;
                    if (!HomeMenu.Instance.myDesignsTab.isSelected) {
                        HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
                        DesignManager.Instance.SetGalleryType(DesignManager.GalleryType.Regular);    
                        DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true, false, false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Each challenge dictionary is parsed through ChallengeManager in server order. Whatever
        /// ParseChallenge returns is added, including null.
        /// </summary>
        private List<Challenge> ParseChallenges(Dictionary<string, object>[] challenges)
        {
            var resultList = new List<Challenge>();
            foreach (var challenge in challenges)
            {
                var parsedChallenge = ChallengeManager.Instance.ParseChallenge(challenge);
                resultList.Add(parsedChallenge);
            }
            return resultList;
        }

        /// <summary>
        /// Owned designs are parsed on a worker thread while this coroutine polls every 0.1
        /// seconds. Any previous worker that is still running is aborted before the new one starts.
        /// The loop ends only when _parsingOwnedDesigns is set false elsewhere, because this
        /// coroutine never clears it.
        /// </summary>
        IEnumerator ParseOwnedDesigns(Dictionary<string, object>[] aDesigns) {
            _parsingOwnedDesigns = true;
            if (_ownedDesignsThread != null && _ownedDesignsThread.IsAlive) { _ownedDesignsThread.Abort(); }
            _ownedDesignsThread = new Thread(() => { ProcessOwnedDesigns(aDesigns); });
            _ownedDesignsThread.Start();

            var wait = new WaitForSeconds(0.1f);
            while (_parsingOwnedDesigns) {
                yield return wait;
            }

            // If the user logged out during parsing, nothing is added, and the waiting flag and
            // loading labels are left as they are.
            if(!SocialManager.Instance.m_bIsLoggedIn)
            {
                yield break;
            }

            // Results go to DesignManager, and the shared buffer is cleared for the next run.
            // During an account sync the sync popup is told instead. Otherwise local designs are
            // synced to the server and the hero is reloaded.
            DesignManager.Instance.AddOwnedDesigns(_ownedDesigns);
            _ownedDesigns.Clear();
            if (PopupManager.Instance.currentSyncUserPopup != null && SocialManager.Instance.syncInProgress) {
                PopupManager.Instance.currentSyncUserPopup.GotOwnedDesignsAfterSync(true);
            } else {
                SyncLocalToServerDesign();
                StartCoroutine(UserSettings.Instance.LoadHero(true));
            }

            // The waiting flag is cleared before the labels are set from it, so both loading
            // labels are hidden. The My Designs refresh uses the same conditions as for a new
            // purchase.
            isWaitingForOwnedDesigns = false;
            if (DesignManager.Instance != null) {
                DesignManager.Instance.ownedDesignsLoadingLabel.SetActive(isWaitingForOwnedDesigns);
            }
            UserSettings.Instance.heroLoadingLabel.SetActive(isWaitingForOwnedDesigns);
            if (!isWaitingForOwnedDesigns && ReferenceManagerStart.Instance != null 
                                          && ReferenceManagerStart.Instance.isoMyDesigns.activeSelf 
                                          && !DesignManager.Instance.selectedGalleryItemRoot.activeSelf) {
                DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true, false, false);
            }
        }

        /// <summary>
        /// Designs are parsed on the main thread, yielding a frame whenever more than 10 ms of real
        /// time has passed since the last yield. With 1000 designs taking 0.05 ms each, that
        /// spreads the work over roughly five frames. Designs that ParseDesign returns as null are
        /// dropped. The callback runs once with the list, which may be empty.
        /// </summary>
        IEnumerator ParseDesigns(Dictionary<string, object>[] aDesigns, DesignListResultHandler callback) {
            var aParsedDesigns = new List<DesignInfo>();

            var lastTime = Time.realtimeSinceStartup;
            foreach (Dictionary<string, object> serverDesign in aDesigns) {
                if(Time.realtimeSinceStartup > lastTime + 0.01f)
                {
                    yield return null;
                    lastTime = Time.realtimeSinceStartup;
                }
                var aDesign = ParseDesign(serverDesign);
                if (aDesign != null) {
                    aParsedDesigns.Add(aDesign);
                }
            }

            callback(aParsedDesigns);
        }
    }
}
