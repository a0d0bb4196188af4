/*
 * Handles server replies about designs, custom challenges, meshes and password resets for the
 * HandleSocialEvents component. ParseDesign turns one server design dictionary into a DesignInfo,
 * reusing the instance DesignManager already holds for that UID, and the challenge and search
 * handlers call it for each entry they receive. Most handlers treat a non-zero aData["result"] as
 * success, then update the DesignManager, ChallengeManager, MeshManager and UI singletons, or show
 * a localized popup on failure. GetOwnedDesignsReply and GetMatchingLevelsReply are coroutines,
 * and the first one polls each frame until local designs have finished loading before it acts.
 * Shared state includes the class fields isWaitingForOwnedDesigns, meshesToShare,
 * _addMeshCallsInProgress and the OnDesignDataReceived event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataModel;
using Newtonsoft.Json;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Returns null only when the cached design is marked deleted. Otherwise it returns the
        /// cached DesignInfo, updated in place, or a new one. A settled cached design keeps its
        /// identity fields and may only drop stale content. An unknown design, or one still waiting
        /// for a response, gets its identity fields from the server. The keys read with a plain
        /// indexer (DesignUID, OwnerName, Likes, cost, bg_color and others) must be present,
        /// because indexing an absent key throws KeyNotFoundException.
        /// </summary>
        private DesignInfo ParseDesign(Dictionary<string, object> serverDesign)
        {
            // This UID is the lookup key in DesignManager, and it is copied into globalUID when
            // the design is new.
            string globalUID = (string) serverDesign["DesignUID"];
            bool isNewDesign = false;

            DesignInfo designFromServer = DesignManager.Instance.GetDesign(globalUID);
            // A cached design with a request still pending is not refreshed here. It falls to the
            // else branch and is rebuilt from the server fields like a new design.
            if (designFromServer != null && designFromServer.waitingForResponse == false)
            {
                if (designFromServer.isDeleted)
                    return null;

                // Staleness matters only when content bytes have already been loaded. An unloaded
                // design has nothing to discard.
                if (designFromServer.isDataLoaded)
                {
                    // If parsing fails, TryParse sets the out value to DateTime.MinValue, not to
                    // the Now default. The 30-second test below is then false, and only the
                    // empty-content test can clear the data.
                    DateTime modificationDate = DateTime.Now;
                    if (DateTime.TryParse((string) serverDesign["ModificationDate"], out modificationDate))
                    {
                        // The server date is read as UTC and converted to local time so it can be
                        // compared with the cached modificationDate, which is stored the same way.
                        modificationDate = DateTime.SpecifyKind(modificationDate, DateTimeKind.Utc).ToLocalTime();
                    }

                    // Content is discarded when every content field is empty, or when the server
                    // copy is at least 30 seconds newer. Example: cached 10:00:00 and server
                    // 10:00:30 gives 10:00:30 <= 10:00:30, so the content is cleared. A server
                    // time of 10:00:29 keeps it.
                    if ((designFromServer.shapeList.Count == 0 &&
                         designFromServer.doodleData == null &&
                         designFromServer.otherData == "" &&
                         designFromServer.heroData == null) || designFromServer.modificationDate.AddSeconds(30) <= modificationDate)
                    {
                        // With isDataLoaded false the content counts as not fetched, and
                        // GetDesignDataReply sets the flag back to true when new data arrives.
                        designFromServer.isDataLoaded = false;
                        designFromServer.shapeList.Clear();
                        designFromServer.doodleData = null;
                        designFromServer.otherData = "";
                        designFromServer.heroData = null;
                    }
                }
            }
            else
            {
                // isNewDesign forces the title to be taken from the server in the title check
                // further down.
                isNewDesign = true;
                if (designFromServer == null)
                {
                    designFromServer = new DesignInfo();
                }
                else if (designFromServer.waitingForResponse)
                {
                    // A design that was waiting for a response has its snapshot thumbnail dropped.
                    // The URL checks further down do not refill it.
                    designFromServer.snapshotThumbnail = null;
                }

                designFromServer.isDataLoaded = false;
                designFromServer.globalUID = globalUID;
                // OwnerUID arrives as a string, and int.Parse throws if it is not a whole number.
                designFromServer.authorID = int.Parse((string) serverDesign["OwnerUID"]);
                designFromServer.authorName = (string) serverDesign["OwnerName"];

                if (serverDesign.ContainsKey("OwnerPictureUrl") == true)
                {
                    designFromServer.authorPictureUrl = (string) serverDesign["OwnerPictureUrl"];
                }
                else
                {
                    designFromServer.authorPictureUrl = "";
                }

                // Only other users are added to SocialManager's user list, with their name and
                // picture URL. The signed-in user is skipped.
                if (designFromServer.authorID != SocialManager.Instance.m_nUserID)
                {
                    SocialManager.Instance.AddUserToList(designFromServer.authorID, designFromServer.authorName,
                        designFromServer.authorPictureUrl);
                }

                // The cast accepts any integer, so a type number with no matching EnuDesignType
                // member still becomes the design type.
                designFromServer.designType = (EnuDesignType) int.Parse((string) serverDesign["Type"]);

                // TryParse writes straight into the field. On failure the field is left at
                // DateTime.MinValue, and on success it is converted from UTC to local time.
                if (DateTime.TryParse((string) serverDesign["CreationDate"], out designFromServer.creationDate))
                {
                    designFromServer.creationDate = DateTime.SpecifyKind(designFromServer.creationDate, DateTimeKind.Utc).ToLocalTime();
                }

                if (DateTime.TryParse((string) serverDesign["ModificationDate"], out designFromServer.modificationDate))
                {
                    designFromServer.modificationDate =
                        DateTime.SpecifyKind(designFromServer.modificationDate, DateTimeKind.Utc).ToLocalTime();
                }

                // A null value also passes this != "" test, since null differs from "". The null
                // check that follows then turns it into "", so parentUID never ends up null.
                if ((string) serverDesign["ParentUID"] != "")
                {
                    designFromServer.parentUID = (string) serverDesign["ParentUID"];
                    if (designFromServer.parentUID == null)
                        designFromServer.parentUID = "";
                }
                else
                {
                    designFromServer.parentUID = "";
                }

                // The challenge link is set only for a positive challenge_id with a challenge_type
                // present, and challenge_title must then exist too. Otherwise challengeType,
                // linkedId and linkedTitle keep their previous values.
                if (serverDesign.ContainsKey("challenge_id") == true && serverDesign["challenge_id"] != null && int.Parse((string) serverDesign["challenge_id"]) > 0 &&
                    serverDesign.ContainsKey("challenge_type") == true && serverDesign["challenge_type"] != null)
                {
                    designFromServer.challengeType = int.Parse((string) serverDesign["challenge_type"]);
                    designFromServer.linkedId = int.Parse((string) serverDesign["challenge_id"]);
                    designFromServer.linkedTitle = (string) serverDesign["challenge_title"];
                }
            }

            // The server title and isSynced = true are applied when the author is another user (a
            // non-zero ID other than the current user), when the design is new, or when content is
            // unloaded and the title already matches. Otherwise the signed-in user's cached design
            // keeps its local title.
            if (((designFromServer.authorID == 0 || designFromServer.authorID == SocialManager.Instance.m_nUserID) == false) || isNewDesign || (designFromServer.isDataLoaded == false && designFromServer.title == (string) serverDesign["DisplayName"]))
            {
                designFromServer.isSynced = true;
                designFromServer.title = (string) serverDesign["DisplayName"];
            }

            // URLs are filled only while empty, so a URL already cached is kept. Replace changes
            // every ".png" to ".jpg", for example "x/a.png" becomes "x/a.jpg".
            if (designFromServer.snapshotUrl == "")
            {
                designFromServer.snapshotUrl = (string) serverDesign["PictureUrl"];
                designFromServer.snapshotUrl = designFromServer.snapshotUrl.Replace(".png", ".jpg");
            }

            if (designFromServer.thumbnailUrl == "")
            {
                designFromServer.thumbnailUrl = (string) serverDesign["ThumbnailUrl"];
                designFromServer.thumbnailUrl = designFromServer.thumbnailUrl.Replace(".png", ".jpg");
            }

            // A missing key, an empty value or a null value all leave baseParentUID as "".
            if (serverDesign.ContainsKey("base_parent_uid") == true && (string) serverDesign["base_parent_uid"] != "")
            {
                designFromServer.baseParentUID = (string) serverDesign["base_parent_uid"];
                if (designFromServer.baseParentUID == null)
                    designFromServer.baseParentUID = "";
                else if (designFromServer.baseParentUID !=
                         "00000000-0000-0000-0000-000000000000") // Null guid for no parent
                {
                    // When base_author_id is present but null, the base parent link is cleared.
                    // Otherwise its ID is parsed and base_username must be present.
                    if (serverDesign.ContainsKey("base_author_id") == true)
                    {
                        if ((string) serverDesign["base_author_id"] == null)
                        {
                            designFromServer.baseParentUID = "";
                        }
                        else
                        {
                            designFromServer.baseParentAuthorID = int.Parse((string) serverDesign["base_author_id"]);
                            designFromServer.baseParentAuthorName = (string) serverDesign["base_username"];
                        }
                    }
                }
            }
            else
            {
                designFromServer.baseParentUID = "";
            }

            // These counts and cost are required keys holding numeric strings. int.Parse throws on
            // anything else.
            designFromServer.likes = int.Parse((string) serverDesign["Likes"]);
            designFromServer.views = int.Parse((string) serverDesign["ViewCount"]);
            designFromServer.comments = int.Parse((string) serverDesign["Comments"]);
            designFromServer.description = (string) serverDesign["Description"];
            designFromServer.languageCode = (string) serverDesign["language_code"];
            designFromServer.cost = int.Parse((string) serverDesign["cost"]);
            // Only the presence of the key counts, not its value.
            designFromServer.isInPrintQueue = serverDesign.ContainsKey("isInPrintQueue");
            // A present, non-null value counts as annotated only when it parses to 1. For example,
            // "2" gives false.
            designFromServer.isAnnotated = serverDesign.ContainsKey("annotated") && serverDesign["annotated"] != null
                ? int.Parse((string)serverDesign["annotated"]) == 1
                : false;
            designFromServer.originalCost = serverDesign.ContainsKey("original_cost") && serverDesign["original_cost"] != null ?
                int.Parse((string)serverDesign["original_cost"]) :
                0;
            // Replay data needs HasReplayData equal to "t" plus either linkedId -1 or a non-zero
            // challengeType. Those values come from the cache or the challenge fields above,
            // because the competition fields further down are set only after this check.
            designFromServer.hasReplayData = (designFromServer.linkedId == -1 || designFromServer.challengeType != 0) && serverDesign.ContainsKey("HasReplayData") && (string) serverDesign["HasReplayData"] == "t";
            designFromServer.bgColor = (string) serverDesign["bg_color"];
            // Only the string "t" means read-only. A missing or null value gives false.
            designFromServer.readOnly = (serverDesign.ContainsKey("read_only") && serverDesign["read_only"] != null) ? 
                (string)serverDesign["read_only"] == "t" :
                false;

            // "0" means false and any other string means true. If the key is absent, the previous
            // value is kept.
            if (serverDesign.ContainsKey("IsLikedByMe") == true)
            {
                designFromServer.isLikedByMe = (string) serverDesign["IsLikedByMe"] != "0";
            }

            if (serverDesign.ContainsKey("IsFavorited") == true)
            {
                designFromServer.isFavorited = (string) serverDesign["IsFavorited"] != "0";
            }

            // A missing IsShared key counts as shared. Only the value "t" marks a present key as
            // shared.
            if (serverDesign.ContainsKey("IsShared") == true)
            {
                designFromServer.isShared = (string) serverDesign["IsShared"] == "t";
            }
            else
            {
                designFromServer.isShared = true;
            }

            if (serverDesign.ContainsKey("IsCustomisable") == true)
            {
                designFromServer.isCustomisable = (string) serverDesign["IsCustomisable"] == "t";
            }

            // A competition entry takes precedence over winner_status. If neither key is present,
            // linkedStatus keeps its cached value.
            if (serverDesign.ContainsKey("is_competition_entry") == true)
            {
                designFromServer.linkedStatus = "entry";
            }
            else if (serverDesign.ContainsKey("winner_status") == true)
            {
                designFromServer.linkedStatus = (string) serverDesign["winner_status"];
            }

            // challenge_status is used only as a fallback, while linkedStatus is still the empty
            // string.
            if (designFromServer.linkedStatus == string.Empty &&
                serverDesign.ContainsKey("challenge_status") && serverDesign["challenge_status"] != null)
            {
                designFromServer.linkedStatus = (string) serverDesign["challenge_status"];
            }

            if (serverDesign.ContainsKey("edit_count") == true)
            {
                // edit_count and edit_time are optional, but when present they must parse, or
                // Parse throws.
                designFromServer.editCount = int.Parse((string) serverDesign["edit_count"]);
            }

            if (serverDesign.ContainsKey("edit_time") == true)
            {
                designFromServer.editingTime = float.Parse((string) serverDesign["edit_time"]);
            }

            if (serverDesign.ContainsKey("has_imported_data") == true)
            {
                designFromServer.hasImportedData = (string) serverDesign["has_imported_data"] == "t";
            }

            // hot_score is a timestamp. If it parses, it is converted from UTC to local time. If
            // it does not, it becomes the current local time.
            if (serverDesign.ContainsKey("hot_score") == true)
            {
                if (DateTime.TryParse((string) serverDesign["hot_score"], out designFromServer.hotScore))
                {
                    designFromServer.hotScore = DateTime.SpecifyKind(designFromServer.hotScore, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    designFromServer.hotScore = DateTime.Now;
                }
            }

            if (serverDesign.ContainsKey("mesh_uid") == true && serverDesign["mesh_uid"] != null)
            {
                designFromServer.meshUid = (string)serverDesign["mesh_uid"];
            }

            // A competition overrides any challenge link set earlier, with challengeType -1
            // marking it as a competition.
            if (serverDesign.ContainsKey("competition_id") == true)
            {
                designFromServer.challengeType = -1;
                designFromServer.linkedId = int.Parse((string) serverDesign["competition_id"]);
                designFromServer.linkedTitle = (string) serverDesign["competition_title"];
            }

            // The lock flag can arrive as the string "t" or as a bool. A value of any other type
            // leaves locked unchanged. Without the key, a linkedStatus of "fail" or "pass" locks
            // the design and anything else unlocks it.
            if (serverDesign.ContainsKey("competition_locked") == true && serverDesign["competition_locked"] != null)
            {
                if (serverDesign["competition_locked"] is string)
                    designFromServer.locked = (string) serverDesign["competition_locked"] == "t";
                else if (serverDesign["competition_locked"] is bool)
                    designFromServer.locked = (bool) serverDesign["competition_locked"];
            }
            else if (designFromServer.linkedStatus == "fail" || designFromServer.linkedStatus == "pass")
            {
                designFromServer.locked = true;
            }
            else
            {
                designFromServer.locked = false;
            }

            // The value is a JSON array parsed by Newtonsoft.Json, which throws on malformed JSON.
            if (serverDesign.ContainsKey("design_import_data") == true && serverDesign["design_import_data"] != null)
            {
                string importData = (string) serverDesign["design_import_data"];
                designFromServer.designImportData = JsonConvert.DeserializeObject<List<DesignImportData>>(importData);
            }

            // The tags must be an array of dictionaries, or the cast throws. They are handed to
            // ExtractDesignTags together with the design.
            if (serverDesign.ContainsKey("DesignTags") == true && serverDesign["DesignTags"] != null)
            {
                Dictionary<string, object>[] tagsArr = ((Dictionary<string, object>[]) serverDesign["DesignTags"]);
                ExtractDesignTags(designFromServer, tagsArr);
            }

            // The same instance DesignManager returned is handed back when one existed, so callers
            // and the manager share it.
            return designFromServer;
        }

        /// <summary>
        /// The reply is not processed until MakerAssets has finished loading local designs. It
        /// checks once per frame with yield return null.
        /// </summary>
        IEnumerator GetOwnedDesignsReply(Dictionary<string, object> aData)
        {           
            while (MakerAssets.Instance.isLoadingLocalDesigns)
                yield return null;

            bool noDesigns = false;
            // On success the whole list goes to the ParseOwnedDesigns coroutine. The rest of this
            // method handles only the failure or no-designs path.
            if ((int) aData["result"] != 0)
            {
                Dictionary<string, object>[] designList = (Dictionary<string, object>[]) aData["designs"];
                StartCoroutine(ParseOwnedDesigns(designList));
            }
            else
            {
                // A no_designs key marks an account with no designs, not an error. Any other
                // failure is logged with the result code.
                if (aData.ContainsKey("no_designs"))
                    noDesigns = true;
                else
                    Debug.LogError("A server error probably occured at HandleSocialEvents->GetOwnedDesignsReply. aData['result']= "+aData["result"].ToString());

                // During a user sync with its popup open, the popup handles the outcome. Otherwise
                // local designs are synced to the server and the hero is loaded.
                if (PopupManager.Instance.currentSyncUserPopup != null && SocialManager.Instance.syncInProgress == true)
                {
                    PopupManager.Instance.currentSyncUserPopup.GotOwnedDesignsAfterSync(noDesigns);
                }
                else
                {
                    SyncLocalToServerDesign();
                    
                    StartCoroutine(UserSettings.Instance.LoadHero(noDesigns));
                }

                // The loading labels stay visible only after a real error. For an account with no
                // designs they are hidden.
                isWaitingForOwnedDesigns = !noDesigns;
                if (DesignManager.Instance != null)
                {
                    DesignManager.Instance.ownedDesignsLoadingLabel.SetActive(isWaitingForOwnedDesigns);
                }

                UserSettings.Instance.heroLoadingLabel.SetActive(isWaitingForOwnedDesigns);
                // When loading is over and the My Designs view is shown with no gallery item open,
                // the gallery is switched to My Designs.
                if (!isWaitingForOwnedDesigns && ReferenceManagerStart.Instance != null && ReferenceManagerStart.Instance.isoMyDesigns.activeSelf && DesignManager.Instance.selectedGalleryItemRoot.activeSelf == false)
                {
                    DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true, false, false);
                }
            }
        }
                
        /// <summary>
        /// Parses the first entry of the challenge array as the challenge. For game types it also
        /// parses entries of the same array as designs, so those entries must carry the design keys
        /// that ParseDesign reads.
        /// </summary>
        void GetCustomChallengeReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] != 0)
            {
                Dictionary<string, object>[] challengeList = (Dictionary<string, object>[]) aData["challenge"];
                Challenge challenge = ChallengeManager.Instance.ParseChallenge(challengeList[0]);
                // The practice challenge is stored for onboarding, and the curriculum map is
                // refreshed only when it is the current, visible location. No browser selection
                // follows.
                if(challenge.id == Onboarding.Instance.practiceChallengeId)
                {
                    Onboarding.Instance.dummyCurriculumChallenge = challenge;
                    if (ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.curriculumChallenges && ChallengeManager.Instance.challengeMap.activeInHierarchy)
                        ChallengeManager.Instance.FillChallenges(-1, "", -1, false);
                    return;
                }

                if (challenge.challengeType == Challenge.ChallengeType.maze ||
                    challenge.challengeType == Challenge.ChallengeType.captureTheFlag ||
                    challenge.challengeType == Challenge.ChallengeType.towerDefence ||
                    challenge.challengeType == Challenge.ChallengeType.crazyCostumes ||
                    challenge.challengeType == Challenge.ChallengeType.gameKit)
                {
                    // The first design that is not deleted becomes the notification design. If all
                    // of them are deleted, designFromNotification is left unchanged.
                    foreach (var t in challengeList)
                    {
                        var designData = ParseDesign(t);
                        if (designData != null)
                        {
                            DesignManager.Instance.designFromNotification = designData;
                            break;
                        }
                    }
                    // The challenge tab is reconfigured and the game maker is reset to its first
                    // game in the Inactive state before GameBrowser selects the challenge.
                    ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.gameSelectedGame;
                    ChallengeManager.Instance.ConfigureChallengeTab(false, false, false, ChallengeManager.ChallengeLocation.navigationMap);
                    GameMaker.Instance.SetGame(GameMaker.Instance.games[0], GameState.Inactive);

                    GameBrowser.Instance.SelectGameIfWaiting(challenge);
                    return;
                }
                
                if (challenge.challengeType == Challenge.ChallengeType.blockDrop)
                {
                    Debug.LogError("TODO: got a custom challenge reply for a block drop challenge....");
                    return;
                }

                // All remaining challenge types go to ChallengeBrowser.
                ChallengeBrowser.Instance.SelectChallengeIfWaiting(challenge);
            }
            else
            {
                Debug.LogWarning("couldn't get user challenge on notification...");
                // On failure the reply must carry challengeId as a numeric string. For the
                // practice challenge, the default practice challenge is restored and the map is
                // refreshed.
                int challengeId = int.Parse((string)aData["challengeId"]);
                if (challengeId == Onboarding.Instance.practiceChallengeId)
                {
                    Onboarding.Instance.SetDefaultPracticeChallenge();
                    if (ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.curriculumChallenges && ChallengeManager.Instance.challengeMap.activeInHierarchy)
                        ChallengeManager.Instance.FillChallenges(-1, "", -1, false);
                }

            }
        }

        /// <summary>
        /// Handles one page of a custom challenge search. The page is applied only if its
        /// clientData matches the search options the target scroller currently has, so out-of-date
        /// replies are dropped.
        /// </summary>
        void SearchCustomChallengesReply(Dictionary<string, object> aData, bool isSearchResult)
        {
            var challengeType = 0;
            if (aData.ContainsKey("challengeType"))
            {
                challengeType = int.Parse((string)aData["challengeType"]);
            }

            // Types numbered at or above maze count as games. This choice also decides which
            // browser's isSearchRequestRunning flag is cleared at the end.
            var isGame = challengeType >= (int) Challenge.ChallengeType.maze;
            
            // Without clientData, or with none of the browsers or locations active, nothing is
            // added and only the running flag below is cleared.
            if (aData.ContainsKey("clientData") == true)
            {
                string searchOptions = (string) aData["clientData"];
                if (ChallengeBrowser.Instance.browserPanel.activeSelf ||
                    GameBrowser.Instance.browserPanel.activeSelf ||
                    ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.videoRoom ||
                    ChallengeManager.Instance.currentLocation ==
                    ChallengeManager.ChallengeLocation.advancedChallenges)
                {
                    List<Challenge> newChallengeList = new List<Challenge>();

                    if (aData.ContainsKey("connectionError") == false)
                    {               
                        Dictionary<string, object>[] challengeList = null;

                        // A failed result leaves the list empty. If the options still match, an
                        // empty page is passed on at the given offset.
                        if ((int) aData["result"] != 0)
                        {
                            challengeList = aData["challenges"] as Dictionary<string, object>[];
                            if (challengeList != null)
                            {
                                newChallengeList = ParseChallenges(challengeList);
                            }
                        }
                        
                        string currentSearchOptions;
                        // The scroller whose current options are compared is chosen by type:
                        // video, advanced, games (maze and above) or missions.
                        switch ((Challenge.ChallengeType)challengeType)
                        {
                            case  Challenge.ChallengeType.video:
                                currentSearchOptions = ChallengeManager.Instance.videoScroller.GetCurrentSearchOptions();
                                break;
                            case  Challenge.ChallengeType.advanced:
                                currentSearchOptions = ChallengeManager.Instance.advancedScroller.GetCurrentSearchOptions();
                                break;
                            default:
                                if (isGame)
                                    currentSearchOptions = GameBrowser.Instance.gameScroller.GetCurrentSearchOptions();
                                else
                                    currentSearchOptions = ChallengeBrowser.Instance.missionScroller.GetCurrentSearchOptions();
                                break;
                        }
                        
                        // Only a reply that was requested with the scroller's current options is
                        // applied. A reply for an older search is ignored.
                        if (searchOptions == currentSearchOptions)
                        {
                            if (aData.ContainsKey("offset"))
                            {
                                // The offset may arrive as an int or as a numeric string.
                                int offset = aData["offset"].GetType() == typeof(int) ? (int) aData["offset"] : int.Parse((string) aData["offset"]);
                                var finalList = newChallengeList.ConvertAll(x => (ISearchable)x);

                                // Game types other than planet go to the game, video or advanced
                                // scrollers. The video and advanced branches here apply only when
                                // those types also fall at or above maze. Everything else goes to
                                // the mission scroller.
                                if (isGame && challengeType != (int) Challenge.ChallengeType.planet)
                                {
                                    if (challengeType == (int) Challenge.ChallengeType.maze)
                                    {
                                        if ((int) aData["result"] != 0)
                                        {
                                            // For maze games the same entries are also parsed as
                                            // designs by the ParseDesigns coroutine, and the
                                            // resulting designs are added to DesignManager's
                                            // results at the same offset. The scroller receives
                                            // the challenges right away.
                                            StartCoroutine(ParseDesigns(challengeList, results =>
                                            {
                                                DesignManager.Instance.AddSearchResults(results, offset, false);
                                            }));
                                        }
                                        
                                        GameBrowser.Instance.gameScroller.AddSearchResults(finalList, offset);
                                    }
                                    else if ((Challenge.ChallengeType)challengeType == Challenge.ChallengeType.video)
                                    {
                                        ChallengeManager.Instance.videoScroller.AddSearchResults(finalList, offset);
                                    }
                                    else if ((Challenge.ChallengeType)challengeType == Challenge.ChallengeType.advanced)
                                    {
                                        ChallengeManager.Instance.advancedScroller.AddSearchResults(finalList, offset);
                                    }
                                }
                                else
                                {
                                    ChallengeBrowser.Instance.missionScroller.AddSearchResults(finalList, offset);
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Connection error");
                    }
                }
            }

            // The running flag is cleared on every path, including dropped and failed replies, so
            // a new search can start.
            if (isGame)
            {
                GameBrowser.Instance.isSearchRequestRunning = false;
            }
            else
            {
                ChallengeBrowser.Instance.isSearchRequestRunning = false;
            }
        }

        /// <summary>
        /// Reply to GetMatchingLevels and GetClosestDesigns: one page of a design search. The designs of the reply are
        /// parsed (a deleted one is left out) and handed on by the request's clientData to the gallery, a template
        /// browser or a challenge (GetMatchingLevelsInternal). A failed reply hands on an empty page.
        /// </summary>
        IEnumerator GetMatchingLevelsReply(Dictionary<string, object> aData, bool isSearchResult)
        {
            List<DesignInfo> matchingDesigns = new List<DesignInfo>();
            // The reply counts as a success only with no connectionError, a non-zero result and a
            // designs array. Any other reply gives an empty list.
            if (!aData.ContainsKey("connectionError") && aData.ContainsKey("result") && (int)aData["result"] != 0 && aData.ContainsKey("designs"))
            {
                Dictionary<string, object>[] designList = aData["designs"] as Dictionary<string, object>[];
                if (designList != null)
                {
                    foreach (Dictionary<string, object> serverDesign in designList)
                    {
                        DesignInfo design = ParseDesign(serverDesign);
                        if (design != null)
                        {
                            matchingDesigns.Add(design);
                        }
                    }
                }
            }

            // Without clientData, or with no DesignManager, the page is not handed on.
            string requestInfo = aData.ContainsKey("clientData") ? aData["clientData"] as string : null;
            if (string.IsNullOrEmpty(requestInfo) || DesignManager.Instance == null)
            {
                yield break;
            }

            // The gallery name is part of the request key that GetMatchingLevelsInternal checks,
            // and it is empty when no gallery is open.
            string currentGalleryName = DesignManager.Instance.currentGallery != null ? DesignManager.Instance.currentGallery.name : "";
            GetMatchingLevelsInternal(matchingDesigns, requestInfo, aData, currentGalleryName);
        }

        /// <summary>
        /// Routes a page by the prefix of its request key. "challenge" keys skip the offset check,
        /// and a key ending in "top5" fills the top designs. Other keys need an offset. "template"
        /// keys go to TemplateBrowser. All other keys must equal the gallery name, a space and the
        /// current search options, for example "Featured new", or the page is dropped.
        /// </summary>
        void GetMatchingLevelsInternal(List<DesignInfo> aMatchingDesigns, string requestInfo, Dictionary<string, object> aData, string currentGalleryName)
        {
            if (requestInfo.StartsWith("challenge"))
            {
                if (requestInfo.EndsWith("top5"))
                    ChallengeBrowser.Instance.FillTopDesigns(aMatchingDesigns);
                else
                    ChallengeManager.Instance.FillChallengeGallery(aMatchingDesigns);

                return;
            }

            if (!aData.ContainsKey("offset"))
                return;

            int offset = aData["offset"].GetType() == typeof(int) ? (int) aData["offset"] : int.Parse((string) aData["offset"]);

            if (requestInfo.StartsWith("template"))
            {
                TemplateBrowser.Instance.AddSearchResults(aMatchingDesigns, offset);
                return;
            }
            // The gallery's current options are read without the my-designs filter, in the same
            // form as the request key.
            bool showMyDesigns = false;
            string currentSearchOptions = GallerySearch.Instance.GetCurrentSearchOptions(showMyDesigns);
            if (requestInfo != currentGalleryName + " " + currentSearchOptions)
                return;

            DesignManager.Instance.AddSearchResults(aMatchingDesigns, offset, true);
                
            // Date is marked as UTC without local conversion, and it is stored only when a gallery
            // page was accepted.
            if (aData.ContainsKey("Date"))
            {
                if (DateTime.TryParse((string) aData["Date"], out GallerySearch.Instance.currentSearchDate))
                {
                    GallerySearch.Instance.currentSearchDate =
                        DateTime.SpecifyKind(GallerySearch.Instance.currentSearchDate, DateTimeKind.Utc);
                }
            }
        }

        /// <summary>
        /// Loads the content bytes of a design DesignManager already holds. The base64 payload in
        /// "encode" is read as hero data, voxel items or shapes, depending on designType. Any
        /// exception from those readers turns the reply into a failure.
        /// </summary>
        void GetDesignDataReply(Dictionary<string, object> aData)
        {
            // The loading indicator is hidden first, so it is cleared on both the success and the
            // failure paths.
            DesignManager.Instance.HideLoadingIndicator();

            bool succeeded = true;

            if ((int) aData["result"] != 0 && aData.ContainsKey("DesignUID"))
            {
                string designUID = (string) aData["DesignUID"];
                DesignInfo designWithData = DesignManager.Instance.GetDesign(designUID);
                if (designWithData != null)
                {
                    var data = Convert.FromBase64String((string) aData["encode"]);

                    try
                    {
                        if (designWithData.designType == EnuDesignType.Hero || designWithData.designType == EnuDesignType.HeroLook)
                        {
                            designWithData.HeroDataFromByteArray(data);
                        }
                        else if (designWithData.designType == EnuDesignType.Voxel)
                        {
                            designWithData.ItemsFromGameData(data);
                        }
                        else
                        {
                            designWithData.ReadShapesFromByteArray(data);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("[HandleSocialEvents]: failed to parse DesignInfo data - " + e.Message);
                        succeeded = false;
                    }

                    // The design is marked as loaded and saved only after the bytes were read
                    // without error, so a partial read does not become a loaded design.
                    if (succeeded)
                    {
                        designWithData.isDataLoaded = true;
                        designWithData.otherData = (string) aData["OtherData"];
                        if (aData.ContainsKey("CameraData") && aData["CameraData"] != null)
                        {
                            // Camera data is optional and also base64 encoded.
                            designWithData.SetCameraData(Convert.FromBase64String((string)aData["CameraData"]));
                        }
                        designWithData.appVersion = aData.ContainsKey("AppVersion") ? (string) aData["AppVersion"] : "";
                        designWithData.Save(true, false);

                        GameObject receiver = aData["receiver"] as GameObject;
                        // The design is retried on its receiver only if a receiver GameObject came
                        // with the request and no mesh fetch for a design is in progress.
                        if (receiver && !DesignManager.Instance.gettingMeshesForDesign)
                        {
                            DesignManager.Instance.RetryLoadingDesign(receiver, designWithData);
                        }

                        OnDesignDataReceived?.Invoke(true, designWithData);
                    }
                }
                else
                {
                    succeeded = false;
                }
            }
            else
            {
                succeeded = false;
            }

            // On failure the reply's keys are logged. A popup is shown only while online. The
            // editor is left unless running as the image maker, all loading indicators are hidden,
            // and listeners get false with a null design.
            if (!succeeded)
            {
                Debug.LogError("GetDesignDataReply fail");
                foreach (var key in aData)
                {
                    Debug.LogError("Key: " + key.Key);
                }

                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    LanguageManager languageManager = LanguageManager.Instance;
                    string errorMessage = "";
                    if (aData.ContainsKey("msg") == true)
                    {
                        errorMessage = (string)aData["msg"];
                        // One fixed server message is swapped for the localized
                        // DownloadLatestVersion text. Other server messages are shown as they are.
                        if (errorMessage.Equals("This design was created with a newer version of CyneRa. Please download the latest version to see this design."))
                        {
                            errorMessage = languageManager.GetTextValue("DownloadLatestVersion");
                        }
                    }
                    else
                    {
                        errorMessage = languageManager.GetTextValue("PopupContent11");
                    }

                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle25"),
                        errorMessage,
                        languageManager.GetTextValue("ButtonOk"));
                }

                if (!SocialManager.Instance.isImageMaker)
                    DesignManager.Instance.LeaveEditor(false, false, true, false);
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
                DesignManager.Instance.HideLoadingIndicator();
                ShapeManager.Instance.HideLoadingIndicator();
                
                OnDesignDataReceived?.Invoke(false, null);
            }

            // HeroEditor receives every reply, whether it succeeded or failed.
            HeroEditor.Instance.DesignInfoReceived(aData);
        }

        /// <summary>
        /// The LevelUID must be a key of ownedDesigns, because the indexer throws otherwise. The
        /// local copy is deleted unless the reply both failed and reports a connection error. For
        /// example, result 0 with no connectionError still deletes it.
        /// </summary>
        void DeleteLevelReply(Dictionary<string, object> aData)
        {
            if (aData.ContainsKey("LevelUID"))
            {
                string deletedLevelGlobalUID = (string) aData["LevelUID"];
                DesignInfo designInfo = DesignManager.Instance.ownedDesigns[deletedLevelGlobalUID];

                if ((int) aData["result"] != 0 || aData.ContainsKey("connectionError") == false)
                {
                    DesignManager.Instance.DeleteDesign(designInfo);
                    ChallengeManager.Instance.RemoveDesignFromAnyChallenges(deletedLevelGlobalUID);
                }
            }
        }

        /// <summary>
        /// The owned design is removed locally whatever the result. The mesh is removed only on
        /// success, and only if MeshManager still knows it.
        /// </summary>
        void DeleteMeshAndAssociatedDesignReply(Dictionary<string, object> aData)
        {
            if (aData.ContainsKey("DesignUID"))
            {
                string designUID = (string) aData["DesignUID"];
                if (DesignManager.Instance.ownedDesigns.ContainsKey(designUID))
                {
                    var design = DesignManager.Instance.ownedDesigns[designUID];
                    if (design != null)
                        DesignManager.Instance.DeleteDesign(design);
                    ChallengeManager.Instance.RemoveDesignFromAnyChallenges(designUID);
                }
            }

            if ((int) aData["result"] != 0)
            {
                string deletedMeshUID = (string) aData["MeshUID"];

                if (MeshManager.Instance.GetMeshData(deletedMeshUID) != null)
                {
                    // The mesh is removed from the pending share set, the mesh manager and the
                    // local assets, so it is not shared or uploaded again.
                    meshesToShare.Remove(deletedMeshUID);
                    MeshManager.Instance.RemoveMesh(deletedMeshUID);
                    MakerAssets.Instance.DeleteMesh(deletedMeshUID);
                }
            }
        }

        /// <summary>
        /// A blocked upload deletes the local design, and that design must then be in ownedDesigns.
        /// Otherwise an owned design is marked as synced and its metadata is saved. Both success
        /// cases show the save icon.
        /// </summary>
        void AddLevelReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] != 0)
            {
                string uploadedLevelGlobalUID = (string) aData["DesignUID"];
                if (aData.ContainsKey("blocked"))
                {
                    DesignManager.Instance.DeleteDesign(DesignManager.Instance.ownedDesigns[uploadedLevelGlobalUID]);
                }
                else
                {
                    if (DesignManager.Instance.ownedDesigns.ContainsKey(uploadedLevelGlobalUID))
                    {
                        DesignInfo uploadedLevel = DesignManager.Instance.ownedDesigns[uploadedLevelGlobalUID];
                        uploadedLevel.isSynced = true;
                        uploadedLevel.SaveMetadata(true);
                    }
                }

                if (ShapeManager.Instance != null)
                {
	                ShapeManager.Instance.ShowSaveIcon();
                }
            }
            else
            {
                // A failure caused by a lost connection shows no popup. Other failures show the
                // server message or a generic one.
                if (aData.ContainsKey("connectionError") == false)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle26"),
                        aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"));
                }
            }
        }

        /// <summary>
        /// Handles a successful design save by updating the user picture, the password reminder,
        /// the print queue, the sync flag and pending meshes, in that order. On failure, a popup is
        /// shown unless the connection was lost.
        /// </summary>
        void SaveDesignReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] != 0)
            {
                if (!aData.ContainsKey("DesignUID"))
                {
                    return;
                }
                    
                string uploadedDesignGlobalUID = (string) aData["DesignUID"];
                var effortScore = 0;
                
                if (aData.ContainsKey("effortScore") && aData["effortScore"] != null)
                {
                    // effortScore must arrive as a boxed int, and it is also logged as an
                    // analytics event.
                    effortScore = (int) aData["effortScore"];
                    AnalyticsManager.Instance.LogEvent("User:Design:EffortScore", effortScore);
                }
                
                DesignInfo uploadedDesign = DesignManager.Instance.GetDesign(uploadedDesignGlobalUID);

                if (uploadedDesign != null)
                {
                    if (aData.ContainsKey("userPictureUrl"))
                    {
                        // The returned picture URL is stored only while the user has none. Under
                        // group login it is also copied to the student info.
                        if (SocialManager.Instance.m_sUserPictureUrl == null ||
                            SocialManager.Instance.m_sUserPictureUrl == string.Empty)
                        {
                            string pictureUrl = (string) aData["userPictureUrl"];
                            SocialManager.Instance.m_sUserPictureUrl = pictureUrl;

                            if (SocialManager.Instance.m_bGroupLoginActive)
                            {
                                LoginManager.Instance.SetStudentInfoPictureUrl(SocialManager.Instance.m_nUserID,
                                    pictureUrl);
                            }
                        }
                    }

                    if (uploadedDesign.designType != EnuDesignType.Hero)
                    {
                        // The set-password reminder needs a non-hero design, no password set and
                        // an effort score of at least 10. It appears at most once every 30
                        // minutes: if the last one was at 10:00, a save at 10:20 shows nothing and
                        // one at 10:31 shows it. Duration makes a clock set back count the same
                        // way.
                        if (SocialManager.Instance.WasPasswordSet() == false && effortScore >= 10)
                        {
                            if (DateTime.Now.Subtract(NotificationsManager.Instance.lastSetPasswordNotification).Duration() >= TimeSpan.FromMinutes(30))
                            {
                                string message = LanguageManager.Instance.GetTextValue("NotificationSetPassword");
                                NotificationsManager.Instance.AddInAppNotification(-99, "set_password", "", message);
                                NotificationsManager.Instance.lastSetPasswordNotification = DateTime.Now;
                            }
                        }
                    }

                    if(aData.ContainsKey("printSlotResult"))
                        AddDesignToPrintQueueReply((int) aData["printSlotResult"], uploadedDesignGlobalUID);

                    // The design is marked as synced and saved only after the print queue result
                    // has been handled.
                    uploadedDesign.isSynced = true;
                    uploadedDesign.SaveMetadata(true);

                    if (ShapeManager.Instance != null)
	                {
		                ShapeManager.Instance.ShowSaveIcon();
	                }

                    //Checking for unsynced meshes here
                    CheckForUnsyncedMeshes();
                }
            }
            else
            {
                if (aData.ContainsKey("connectionError") == false)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    string alertMessage = aData.ContainsKey("msg") ? (string) aData["msg"] : lm.GetTextValue("PopupContent11");

                    // One fixed server message is replaced with the localized avatar save error.
                    // Other messages are shown as they are.
                    if (alertMessage.Equals("Design not shared - you're not a member!"))
                    {
                        alertMessage = lm.GetTextValue("PopupSaveAvatarError");
                    }

                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle27"),
                        alertMessage,
                        lm.GetTextValue("ButtonOk"));
                }
            }
        }

        /// <summary>
        /// Runs only while no AddMesh calls are in flight. Each mesh that is not on the server, not
        /// text and not generated is then passed to AddMesh.
        /// </summary>
        void CheckForUnsyncedMeshes()
        {
            if (_addMeshCallsInProgress == 0)
            {
                foreach(var dataModelMesh in MeshManager.Instance.Meshes)
                {
                    if (dataModelMesh.Value.isOnServer == false && dataModelMesh.Value.isText == false && !dataModelMesh.Value.isGenerated)
                    {
                        AddMesh(dataModelMesh.Value);
                    }
                }
            }
        }

        /// <summary>
        /// The selected design takes precedence, and the DesignUID lookup is used only when nothing
        /// is selected. If neither gives a design, a successful reply is ignored, but the failure
        /// popup is still shown.
        /// </summary>
        void AddDesignPhotoReply(Dictionary<string, object> aData)
        {
            DesignInfo design = DesignManager.Instance.selectedDesign;
            if (design == null)
            {
                if (aData.ContainsKey("DesignUID"))
                {
                    string uploadedDesignGlobalUID = (string) aData["DesignUID"];
                    design = DesignManager.Instance.GetDesign(uploadedDesignGlobalUID);
                }
            }

            if ((int) aData["result"] != 0)
            {
                if (design != null)
                {
                    // The photo fields are required, and the two IDs must be numeric strings.
                    int photoUID = int.Parse((string) aData["DesignPhotoUID"]);
                    int userUID = int.Parse((string) aData["UserUID"]);
                    string photoUrl = (string) aData["PhotoUrl"];
                    string photoThumbnailUrl = (string) aData["ThumbnailUrl"];
                    PhotoInfo pi = new PhotoInfo(photoUID, userUID, photoUrl, photoThumbnailUrl);
                    design.photoList.Add(pi);

                    //if we're in editshape then we still have a reference to the texture, get the thumb
                    if (DesignManager.Instance.selectedDesign == design && design.currentPhotoTexture != null)
                    {
                        // A 128-size thumbnail is made from the texture still held by the editor.
                        // The full texture then moves to the photo, and the design's own reference
                        // is cleared.
                        design.CreateThumbnail(ref design.currentPhotoTexture, ref pi.photoThumbnail, 128);
                        pi.photoHiRes = design.currentPhotoTexture;
                        design.currentPhotoTexture = null;
                    }

                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle28"),
                        lm.GetTextValue("PopupContent15"), lm.GetTextValue("ButtonOk"));
                }
            }
            else
            {
                if (design != null)
                {
                    // On failure the held texture is released, and the popup is shown even when
                    // the connection was lost.
                    design.currentPhotoTexture = null;
                }

                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle29"),
                    aData.ContainsKey("msg") ? (string) aData["msg"] : lm.GetTextValue("PopupContent11"),
                    lm.GetTextValue("ButtonOk"));
            }
        }

        /// <summary>
        /// Here a zero result carries the message to show. Its text is chosen in order: a localized
        /// msgKey, then msg, then a generic text. For the UAE regions, a message containing "ask
        /// your teacher" opens the teacher password panel instead. Any other result shows
        /// PopupContent16.
        /// </summary>
        void SendForgetPasswordLinkReply(Dictionary<string, object> aData)
        {
            if ((int) aData["result"] == 0)
            {
                if (aData.ContainsKey("msg") && ((string) aData["msg"]).Contains("ask your teacher") &&
                    (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging))
                {
                    LoginManager.Instance.ShowTeacherPasswordPanel("ForgotPasswordOnline");
                }
                else
                {
                    LanguageManager lm = LanguageManager.Instance;
                    MaskedMakers.Instance.SaySomething(lm.GetTextValue("PopupTitleStlDownload"),
                        aData.ContainsKey("msgKey") ? lm.GetTextValue((string)aData["msgKey"]) :
                        aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"));
                }
            }
            else
            {
                LanguageManager lm = LanguageManager.Instance;
                MaskedMakers.Instance.SaySomething(lm.GetTextValue("FinishOkay"),
                    lm.GetTextValue("PopupContent16"));
            }

            // Every reply ends the reset flow and hides the loading indicator, whatever the
            // outcome.
            LoginManager.Instance.PasswordResetDone();
            DesignManager.Instance.HideLoadingIndicator();
        }
    }
}
