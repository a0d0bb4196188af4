/*
 * Routes server replies by their "request_type" string to per-request handlers, and holds the
 * handlers for user info and account settings. HandleReplies is the entry point: most handlers are
 * called directly, the iterator-based ones are started as coroutines, and a SaveDesign reply also
 * raises OnDesignSaveReplied. The handlers shown here read an integer "result" and take the
 * nonzero branch as success, while zero shows an info popup with the server's "msg" or a localized
 * fallback. State is shared through singletons: SocialManager holds login and policy state,
 * UserPopup and UserSettings show profile data, and LoginManager, DesignManager and PopupManager
 * drive the UI.
 */
using System;
using System.Collections.Generic;
using ArabicSupport;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Entry point for every reply: the cast of "request_type" throws if the key is missing or
        /// holds a non-string value, and an unknown type matches no case and is dropped with no
        /// default branch, so a new request type needs its own case here.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            switch((string)aData["request_type"])
            {
                case "GetUserInfo":
                    this.GetUserInfoReply(aData);
                    break;
                    
                case "SetUserInfo":
                    this.SetUserInfoReply(aData);
                    break;
                    
                case "SetEmail":
                    this.SetEmailReply(aData);
                    break;

                case "SetProfileSettings":
                    this.SetProfileSettingsReply(aData);
                    break;

                case "SetStudentInfo":
                    this.SetStudentInfoReply(aData);
                    break;

                case "SetNonStudentInfo":
                    this.SetNonStudentInfoReply(aData);
                    break;

                case "ChangePassword":
                    this.ChangePasswordReply(aData);
                    break;

                case "DeleteAccount":
                    this.DeleteAccountReply(aData);
                    break;

                case "SendParentPIN":
                    this.SendParentPINReply(aData);
                    break;

                case "SetParentPermissions":
                    this.SetParentPermissionsReply(aData);
                    break;

                case "GetParentPermissions":
                    this.GetParentPermissionsReply(aData);
                    break;

                // FollowUser and UnfollowUser share one handler, and the bool tells it which one
                // applies: true for follow, false for unfollow.
                case "FollowUser":
                    this.ChangeFollowUserReply(aData, true);
                    break;
                    
                case "UnfollowUser":
                    this.ChangeFollowUserReply(aData, false);
                    break;
                    
                case "AddLevel":
                    this.AddLevelReply(aData);
                    break;
                    
                case "SaveDesign":
                    this.SaveDesignReply(aData);
                    // SaveDesignReply runs before the event is raised, so subscribers see whatever
                    // state that handler has already updated; the null check covers the case where
                    // no one has subscribed.
                    if (OnDesignSaveReplied != null)
                    {
                        OnDesignSaveReplied(aData);	
                    }
                    break;
                    
                case "DeleteLevel":
                    this.DeleteLevelReply(aData);
                    break;

                case "DeleteMeshAndAssociatedDesign":
                    this.DeleteMeshAndAssociatedDesignReply(aData);
                    break;
                    
                case "PreviewDesign":
                    this.PreviewDesignReply(aData);
                    break;
                    
                case "GetDesignData":
                    this.GetDesignDataReply(aData);
                    break;

                // GetOwnedDesignsReply is an iterator, so calling it without StartCoroutine would
                // build the enumerator and run none of its body; the other StartCoroutine cases
                // below work the same way.
                case "GetOwnedDesigns":
                    StartCoroutine(this.GetOwnedDesignsReply(aData));
                    break;

                case "GetMatchingLevels":
                    StartCoroutine(this.GetMatchingLevelsReply(aData, true));
                    break;

                case "SearchCustomChallenges":
                    this.SearchCustomChallengesReply(aData, true);
                    break;

                case "GetCustomChallenge":
                    this.GetCustomChallengeReply(aData);
                    break;

                // GetClosestDesigns reuses the matching-levels handler with the same true flag, so
                // both replies are processed alike.
                case "GetClosestDesigns":
                    StartCoroutine(this.GetMatchingLevelsReply(aData, true));
                    break;
                    
                case "ShareDesign":
                    this.ShareDesignReply(aData);
                    break;
                    
                case "FavoriteDesign":
                    this.ChangeFavoritedLevelReply(aData, true);
                    break;
                    
                case "UnfavoriteDesign":
                    this.ChangeFavoritedLevelReply(aData, false);
                    break;
                    
                // AddComment and GetComments share GetCommentsReply, and the flag separates them:
                // true after adding a comment, false for a plain fetch.
                case "AddComment":
                    this.GetCommentsReply(aData, true);
                    break;

                case "UpdateComment":
                    this.UpdateCommentReply(aData);
                    break;

                case "DeleteComment":
                    this.DeleteCommentReply(aData);
                    break;

                case "GetComments":
                    this.GetCommentsReply(aData, false);
                    break;
                    
                case "RateComment":
                    this.RateCommentReply(aData);
                    break;
                    
                case "AddMesh":
                    this.AddMeshReply(aData);
                    break;

                case "EditMesh":
                    this.EditMeshReply(aData);
                    break;
                    
                case "DeleteMeshByName":
                    this.DeleteMeshReply(aData);
                    break;
                    
                case "GetMeshData":
                    this.GetMeshDataReply(aData);
                    break;

                case "GetMissingMeshes":
                    StartCoroutine(this.GetMissingMeshesReply(aData));
                    break;

                // The category, voxel-category and hero-category mesh queries, along with shape
                // packs, lucky dip and hero slots, all share GetBasicMeshInfoReply, so a change
                // there affects every one of them.
                case "GetMeshInfoForCategory":
                    this.GetBasicMeshInfoReply(aData);
                    break;
                    
                case "GetMeshInfoForVoxelCategory":
                    this.GetBasicMeshInfoReply(aData);
                    break;
                    
                case "GetMeshInfoForHeroCategory":
                    this.GetBasicMeshInfoReply(aData);
                    break;
                    
                case "GetMeshInfoOnLogin":
                    StartCoroutine(this.GetMeshInfoOnLoginReply(aData));
                    break;

                case "GetBasicMeshInfo":
                    this.GetBasicMeshInfoReply(aData);
                    break;
                    
                case "GetMeshTopDesignsAndRelated":
                    this.GetMeshTopDesignsAndRelatedReply(aData);
                    break;

                case "GetShapePacks":
                    this.GetBasicMeshInfoReply(aData);
                    break;

                case "GetMeshForLuckyDip":
                    this.GetBasicMeshInfoReply(aData);
                    break;

                case "GetMeshTags":
                    this.GetMeshTagsReply(aData);
                    break;
                    
                case "GetMatchingMeshes":
                    this.GetMatchingMeshesReply(aData);
                    break;
                    
                case "MakeMeshesPublic":
                    this.MakeMeshesPublicReply(aData);
                    break;
                    
                case "SendForgetPasswordLink":
                    this.SendForgetPasswordLinkReply(aData);
                    break;

                // ReportAbuse and SendQuestion both use SendMessageReply, so their replies are
                // handled identically.
                case "ReportAbuse":
                    this.SendMessageReply(aData);
                    break;

                case "SendQuestion":
                    this.SendMessageReply(aData);
                    break;

                case "GetUserName":
                    this.GetUserNameReply(aData);
                    break;

                case "ExportDesignToSTL":
                    this.ExportDesignToSTLReply(aData);
                    break;

                // VerifyCode, VerifyClassCode and AddQrCodeAtCheckpoint all share VerifyCodeReply.
                case "VerifyCode":
                    this.VerifyCodeReply(aData);
                    break;

                case "VerifyClassCode":
                    this.VerifyCodeReply(aData);
                    break;

                case "AddQrCodeAtCheckpoint":
                    this.VerifyCodeReply(aData);
                    break;

                case "SetCategory":
                    this.SetCategoryReply(aData);
                    break;

                case "AddDesignPhoto":
                    this.AddDesignPhotoReply(aData);
                    break;

                case "GetTestMeshId":
                    this.GetTestMeshIdReply(aData);
                    break;

                case "GetDesignToGenerateNonAzure":
                    this.GetDesignToGenerateNonAzureReply(aData);
                    break;

                case "UploadMeshForValidation":
                    this.UploadMeshForValidationReply(aData);
                    break;

                case "GetFavouriteUsers":
                    this.GetFavouriteUsersReply(aData);
                    break;

                case "AddUserChallenge":
                    this.AddUserChallengeReply(aData);
                    break;

                case "GetUserChallenges":
                    StartCoroutine(this.GetUserChallengesReply(aData));
                    break;

                case "CachePathChallenges":
                    CachePathChallengesReply(aData);
                    break;

                case "GetChallengePathsForUser":
                    GetChallengePathsForUserReply(aData);
                    break;

                case "GetPathChallenges":
                    this.GetPathChallengesReply(aData);
                    break;

                case "GetDailyChallengesToSave":
                    GetDailyChallengesToSaveReply(aData);
                    break;

                case "GetUserChallengeInfo":
                    this.GetUserChallengeInfoReply(aData);
                    break;

                case "SyncUserChallenge":
                    this.SyncUserChallengeReply(aData);
                    break;

                case "PurchaseDesign":
                    this.PurchaseDesignReply(aData);
                    break;

                case "GetMeshesToSync":
                    this.GetMeshesToSyncReply(aData);
                    break;

                case "GetUserLevelTitle":
                    this.GetUserLevelTitleReply(aData);
                    break;

                case "GetInitialHeroMeshUids":
                    this.GetInitialHeroMeshUidsReply(aData);
                    break;

                case "TestOfflineCredentials":
                    this.TestOfflineCredentialsReply(aData);
                    break;

                case "CheckTeacherPin":
                    this.CheckTeacherPinReply(aData);
                    break;

                case "GetHeroSlotMeshes":
                    this.GetBasicMeshInfoReply(aData);
                    break;

                case "RemoveMeshFromDrawer":
                    this.RemoveMeshFromDrawerReply(aData);
                    break;

                case "CheckSvgImportAllowed":
                    this.CheckSvgImportAllowedReply(aData);
                    break;

                case "EmailUserQuestion":
                    this.EmailUserQuestionReply(aData);
                    break;

                case "GetGroupNotifications":
                    this.GetGroupNotificationsReply(aData);
                    break;

                case "GetSelectedGroupNotificationInfo":
                    this.GetSelectedGroupNotificationInfoReply(aData);
                    break;

                case "ConsumeGroupNotificationReward":
                    this.ConsumeGroupNotificationRewardReply(aData);
                    break;

                case "GetUpdatedDialogue":
                    this.GetUpdatedDialogueReply(aData);
                    break;

                case "GetTextToSpeech":
                    this.GetTextToSpeechReply(aData);
                    break;

                case "GenerateStorageToken":
                    this.GenerateStorageTokenReply(aData);
                    break;

                case "GetAdvancedChallengeTags":
                    this.GetAdvancedChallengeTagsReply(aData);
                    break;

                case "UpdateWhoCanComment":
                    this.UpdateWhoCanCommentReply(aData);
                    break;

                case "SendMemberEmail":
                    this.SendMemberEmailReply(aData);
                    break;

                case "CompleteTODOTask":
                    this.CompleteTODOTaskReply(aData);
                    break;

                case "GetOnboardingTasks":
                    this.GetOnboardingTasksReply(aData);
                    break;

                case "CompleteOnboardingTasks":
                    this.CompleteOnboardingTasksReply(aData);
                    break;

                case "RefreshTODOTasks":
                    this.RefreshTODOTasksReply(aData);
                    break;

                case "AddCCMesh":
                    this.AddCCMeshReply(aData);
                    break;

                case "RemoveDesignFromPrintQueue":
                    this.RemoveDesignFromPrintQueueReply(aData);
                    break;
            }
        }

        /// <summary>
        /// Sends the profile data to one of two places: the UserPopup when it is showing the same
        /// user id, or otherwise the user's own settings panel. The reply is ignored when nobody is
        /// logged in or when "UserUID" is absent.
        /// </summary>
        private void GetUserInfoReply(Dictionary<string, object> aData)
        {
            if (!SocialManager.Instance.m_bIsLoggedIn)
                return;
            if (!aData.ContainsKey("UserUID"))
                return;
            // UserUID arrives as a string, and int.Parse throws on a non-numeric value before any
            // UI is touched.
            int id = int.Parse((string)aData["UserUID"]);
            // Picks the target by id. For example, if the popup's currentUserId is 42 and UserUID
            // is "42", the popup path runs; with any other id, or with no popup, control goes to
            // the settings-panel branch.
            if (UserPopup.Instance != null && UserPopup.Instance.currentUserId == id)
            {
                if ((int)aData["result"] != 0)
                {
                    string aDescriptionIn = (string)aData["Description"];
                    string location = (string)aData["Location"];
                    // When the reply has no UserName, the popup keeps the name its label already
                    // shows.
                    string aUsernameIn = aData.ContainsKey("UserName") ? (string)aData["UserName"] : UserPopup.Instance.userNameLabel.text;
                    DateTime accountCreationDate;
                    // The server time is treated as UTC and converted to local time. If parsing
                    // fails, DateTime.Now is used instead, so the "joined" text describes an
                    // elapsed time of about zero.
                    if (DateTime.TryParse((string)aData["AccountCreationDate"], out accountCreationDate))
                    {
                        accountCreationDate = DateTime.SpecifyKind(accountCreationDate, DateTimeKind.Utc);
                        accountCreationDate = accountCreationDate.ToLocalTime();
                    }
                    else
                        accountCreationDate = DateTime.Now;

                    string msg;
                    // In Arabic the relative timespan is placed before the localized "joined"
                    // text; every other language puts the text first.
                    if (ArabicFixer.IsCurrentLanguageArabic)
                        msg = DesignManager.Instance.GetRelativeTimespan(accountCreationDate, false) + " " + LanguageManager.Instance.GetTextValue("PopupUserJoined", true);
                    else
                        msg = LanguageManager.Instance.GetTextValue("PopupUserJoined", true) + " " + DesignManager.Instance.GetRelativeTimespan(accountCreationDate, false);
                    int aNumDesignsIn = (int)aData["Designs"];
                    // Views and Likes are read only when Designs is above zero, so the server may
                    // leave them out for a user with no designs. With Designs 0, both stay 0 and
                    // no lookup takes place.
                    int aViewsIn = aNumDesignsIn > 0 ? (int)aData["Views"] : 0;
                    int aLikesIn = aNumDesignsIn > 0 ? (int)aData["Likes"] : 0;
                    // Value types differ by key: Followers, LevelNum and tokens are strings passed
                    // to int.Parse, while Designs, Views, Likes and mentions are unboxed as int.
                    // If the server sends the other form, an InvalidCastException or
                    // FormatException is thrown.
                    int aNumFollowersIn = int.Parse((string)aData["Followers"]);
                    int aNumCommentsIn = aData.ContainsKey("Comments") ? (int)aData["Comments"] : 0;
                    // Any IsFollowedByMe value other than "0" counts as true, while Blocked is
                    // true only for the exact string "t".
                    bool aShowFollowButtonIn = (string)aData["IsFollowedByMe"] != "0";
                    bool aahasBeenBlocked = (string)aData["Blocked"] == "t";
                    string aCategoryTitleIn = (string)aData["LevelName"];
                    int aCategoryUidIn = int.Parse((string)aData["LevelNum"]);
                    int aTokensIn = int.Parse((string)aData["tokens"]);
                    int aMentionsIn = (int)aData["mentions"];
                    string aHeroUID = (string)aData["heroUID"];
                    // MaxValue is kept only when the key is missing, because the && skips
                    // TryParse. If the key is present but unparseable, TryParse writes
                    // DateTime.MinValue into heroUpdatedAt.
                    DateTime heroUpdatedAt = DateTime.MaxValue;
                    if (aData.ContainsKey("heroUpdatedAt") && DateTime.TryParse((string)aData["heroUpdatedAt"], out heroUpdatedAt))
                    {
                        heroUpdatedAt = DateTime.SpecifyKind(heroUpdatedAt, DateTimeKind.Utc);
                        heroUpdatedAt = heroUpdatedAt.ToLocalTime();
                    }

                    int gold = 0;
                    int silver = 0;
                    // Each medal whose lowercased status contains "winner" counts as gold, and
                    // every other medal counts as silver. For example, statuses "Winner",
                    // "runner-up" and "WINNER" give gold 2 and silver 1. A null or absent Medals
                    // leaves both counts at 0.
                    if (aData.ContainsKey("Medals") && aData["Medals"] != null)
                    {
                        Dictionary<string, object>[] aMedals = (Dictionary<string, object>[]) aData["Medals"];
                        foreach (Dictionary<string, object> aMedalData in  aMedals)
                        {
                            if (((string) aMedalData["status"]).ToLower().Contains("winner"))
                                gold++;
                            else
                                silver++;
                        }
                    }

                    UserPopup.Instance.FillUserData(aHeroUID, aUsernameIn, aDescriptionIn, aNumCommentsIn, aNumDesignsIn, aViewsIn,
                        aLikesIn, aNumFollowersIn, aShowFollowButtonIn, aahasBeenBlocked, aCategoryUidIn, aCategoryTitleIn,
                        msg, aTokensIn, aMentionsIn, gold, silver, heroUpdatedAt);
                }
                else
                {
                    // On failure the popup shows the server's "msg", which must be present here
                    // because there is no fallback text.
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17", true),
                        (string) aData["msg"], languageManager.GetTextValue("ButtonOk", true), null, "",
                        PopupType.message, "", "", false);
                }
            }
            else
            {
                // When the popup is not showing this user, the reply goes to the profile panel,
                // and it is discarded if that panel is inactive.
                if (!UserSettings.Instance.profileMasterPanel.activeSelf)
                    return;
                if ((int)aData["result"] != 0)
                {
                    // Comments and Downloads default to 0 when absent. Views and Likes are
                    // required on this path, unlike the popup path, and a missing key throws.
                    int aNumCommentsIn = aData.ContainsKey("Comments") ? (int)aData["Comments"] : 0;
                    int aNumDownloadsIn = aData.ContainsKey("Downloads") ? (int)aData["Downloads"] : 0;
                    int aViewsIn = (int)aData["Views"];
                    int aLikesIn = (int)aData["Likes"];
                    int aNumFollowersIn = int.Parse((string)aData["Followers"]);
                    int aMentions = (int)aData["mentions"];
                    UserSettings.Instance.FillUserData(aNumCommentsIn, aNumDownloadsIn, aViewsIn, aLikesIn,
                        aNumFollowersIn, aMentions);
                }
                else
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle17", true),
                        (string) aData["msg"], languageManager.GetTextValue("ButtonOk", true), null, "",
                        PopupType.message, "", "", false);
                }
            }
        }

        /// <summary>
        /// On success the login flow moves back one step; on failure a popup shows the server
        /// "msg", or PopupContent11 when there is none.
        /// </summary>
        private void SetUserInfoReply(Dictionary<string, object> aData)
        {
            if ((int)aData["result"] != 0)
            {
                LoginManager.Instance.OnBackButtonClicked();
            }
            else
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle19", true), !aData.ContainsKey("msg") ? languageManager.GetTextValue("PopupContent11", true) : (string)aData["msg"], languageManager.GetTextValue("ButtonOk", true), null, "", PopupType.message, "", "", false);
            }
            // Both loading indicators are hidden after either branch, so the UI does not stay
            // blocked after a failed update.
            DesignManager.Instance.HideLoadingIndicator();
            LoginManager.Instance.HideLoadingIndicator();
        }

        /// <summary>
        /// Follows the same success and failure pattern as SetUserInfoReply, with PopupTitle20 as
        /// the failure title.
        /// </summary>
        private void SetEmailReply(Dictionary<string, object> aData)
        {
            if ((int)aData["result"] != 0)
            {
                LoginManager.Instance.OnBackButtonClicked();
            }
            else
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle20", true), !aData.ContainsKey("msg") ? languageManager.GetTextValue("PopupContent11", true) : (string)aData["msg"], languageManager.GetTextValue("ButtonOk", true), null, "", PopupType.message, "", "", false);
            }
            DesignManager.Instance.HideLoadingIndicator();
            LoginManager.Instance.HideLoadingIndicator();
        }

        /// <summary>
        /// Only a failure has a visible effect here; on success nothing happens apart from hiding
        /// the loading indicators.
        /// </summary>
        private void SetProfileSettingsReply(Dictionary<string, object> aData)
        {
            if ((int)aData["result"] == 0)
            {
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle19", true), !aData.ContainsKey("msg") ? languageManager.GetTextValue("PopupContent11", true) : (string)aData["msg"], languageManager.GetTextValue("ButtonOk", true), null, "", PopupType.message, "", "", false);
            }
            DesignManager.Instance.HideLoadingIndicator();
            LoginManager.Instance.HideLoadingIndicator();
        }

        /// <summary>
        /// On success, applies the category, the sharing and viewing policies and any competition
        /// data, then finishes the login and stores the password hash if auto-login allows it. The
        /// loading indicators are hidden here only in the failure branch.
        /// </summary>
        private void SetStudentInfoReply(Dictionary<string, object> aData)
        {
            if ((int)aData["result"] != 0)
            {
                // CategoryUID and SharingPolicy arrive as strings, and int.Parse throws on a
                // non-numeric value before SocialManager state is changed.
                int aCategoryUidIn = int.Parse((string)aData["CategoryUID"]);
                UserSettings.Instance.UpdateUserCategorySettings(aCategoryUidIn);
                int sharingPolicy = int.Parse((string)aData["SharingPolicy"]);
                // The policy is cast only when it lies in [0, number of EnuPolicyScope names); any
                // other value falls back to Class. For example, with three names, "2" is cast,
                // while "5" or "-1" become Class. The viewing policy below uses the same rule.
                SocialManager.Instance.m_eSharingPolicy = sharingPolicy >= 0 && sharingPolicy < Enum.GetNames(typeof(EnuPolicyScope)).Length ? (EnuPolicyScope)sharingPolicy : EnuPolicyScope.Class;
                int viewingPolicy = int.Parse((string)aData["ViewingPolicy"]);
                SocialManager.Instance.m_eViewingPolicy = viewingPolicy >= 0 && viewingPolicy < Enum.GetNames(typeof(EnuPolicyScope)).Length ? (EnuPolicyScope)viewingPolicy : EnuPolicyScope.Class;

                // Competition data is applied only when the Competition singleton exists and the
                // reply carries "ValidCompetition"; otherwise it is skipped without error.
                if (Competition.Instance != null && aData.ContainsKey("ValidCompetition"))
                {
                    Dictionary<string, object> aPartsData = (Dictionary<string, object>)aData["ValidCompetition"];
                    Competition.Instance.SetCompetitionFromArray(aPartsData);
                }
                // Hashes the password currently in the login input and stores it before OnLoggedIn
                // runs and before anything is persisted, so both see the hash of the password just
                // entered.
                SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(LoginManager.Instance.passwordInputText);
                HandleSocialEvents.Instance.OnLoggedIn(true, false, 0);
                // When UpdateAutoLoginFlag returns false, an empty string overwrites any
                // previously stored hash; PlayerPrefs.Save then writes the change to storage right
                // away.
                bool storeCredentials = LoginManager.Instance.UpdateAutoLoginFlag();
                PlayerPrefs.SetString("PasswordHash", !storeCredentials ? "" : SocialManager.Instance.m_sPassword);
                PlayerPrefs.Save();
            }
            else
            {
                // The failure popup uses the server's "msg" with no fallback, so a reply without
                // that key throws here and the indicators below are not hidden.
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle19", true), (string)aData["msg"], languageManager.GetTextValue("ButtonOk", true), null, "", PopupType.message, "", "", false);
                DesignManager.Instance.HideLoadingIndicator();
                LoginManager.Instance.HideLoadingIndicator();
            }
        }
    }
}
