/*
 * Builds POST requests for a remote social and challenge service and dispatches them, alongside
 * two calls that stop an in-progress design or mesh load. Each request method fills a WWWForm and
 * starts the shared PerformQuery coroutine. The same method name is sent as the "method" form
 * field and as PerformQuery's query name, usually with a receiver GameObject for the reply.
 * Credentials come from shared class state: m_sUsername, m_nUserID, the session token and
 * GetToken(false). Some methods attach them only when m_bIsLoggedIn is set, so anonymous requests
 * stay possible. Every method returns as soon as the coroutine starts, so replies arrive later
 * through PerformQuery, never as a return value.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using SmartLocalization;

namespace CyneRa.Legacy
{
    public partial class SocialManager : MonoBehaviour
    {
        /// <summary>
        /// Stops a design load and returns the home screen to the gallery the load came from.
        /// Raising _abortMesh and clearing gettingMeshesForDesign come first, so any mesh download
        /// still running can see the cancel before the UI is rebuilt.
        /// </summary>
        public void CancelLoadDesign()
        {
            _abortMesh = true;

            DesignManager.Instance.gettingMeshesForDesign = false;

            // The source gallery is found by reference comparison: the load counts as coming from
            // My Designs only when the current gallery is the very same object as buttonMyDesigns.
            // Any other gallery takes the else branch.
            bool isMyDesigns = (DesignManager.Instance.currentGallery == DesignManager.Instance.buttonMyDesigns);
            EventManager.EnableHomeScreenCameras(true, isMyDesigns, false);
            if (isMyDesigns)
            {
                // The tab is selected and opened only when it is not already selected, and the
                // free design panel is hidden with it. This avoids reopening a tab the user is
                // already on.
                if (!HomeMenu.Instance.myDesignsTab.isSelected)
                {
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
                    HomeMenu.Instance.OpenTab(HomeMenu.Instance.myDesignsTab);
                    ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
                }
                // The flag passed here is true only when a design is selected and that design has
                // replay data. With no selection it is false, and no property is read from the
                // null design.
                DesignManager.Instance.ShowSelectedGalleryItem((DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.hasReplayData));
                ReferenceManagerStart.Instance.speechBubbleMyDesigns.SaySomething("SelectDesign");
            }
            else
            {
                // Leaving a non-My-Designs gallery always clears designFromGallery, even when no
                // design is selected and nothing else is restored.
                DesignManager.Instance.designFromGallery = false;
                if (DesignManager.Instance.selectedDesign != null)
                {
                    if (!HomeMenu.Instance.galleryTab.isSelected)
                    {
                        HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                        HomeMenu.Instance.OpenTab(HomeMenu.Instance.galleryTab);
                        ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
                    }

                    EventManager.EnableHomeScreenCameras(true, false, false);
                    DesignManager.Instance.ShowSelectedGalleryItem((DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.hasReplayData));
                }
            }
        }

        /// <summary>
        /// Only raises the shared _abortMesh flag. Unlike CancelLoadDesign, it leaves
        /// gettingMeshesForDesign and the home screen UI as they are.
        /// </summary>
        public void CancelMeshImport()
        {
            _abortMesh = true;
        }

        /// <summary>
        /// Sends user_id unconditionally, even when m_bIsLoggedIn is false, unlike MakeMeshesPublic
        /// and the notification calls. No other payload is sent, so the server acts on the account
        /// identity alone.
        /// </summary>
        public void SavedFreePrintVoucher(GameObject pReceiver)
        {
            WWWForm form = new WWWForm();            
            string token = GetToken(false);  
            // The "password" form field carries the stored session token, not a typed password.
            // Every credentialed request in this class follows the same pattern.
            string password = m_sSessionToken;            
            
            form.AddField("username", m_sUsername);
            form.AddField("user_id", m_nUserID);
            
            form.AddField("password", password);
            form.AddField("token", token);
            
            
            form.AddField("method", "SavedFreePrintVoucher");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SavedFreePrintVoucher", pReceiver));
        }

        /// <summary>
        /// sMeshIDs is forwarded as one string under "MeshIDs" with no splitting or checks here, so
        /// the caller must format the list the way the server expects.
        /// </summary>
        public void MakeMeshesPublic(string sMeshIDs, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField("username", m_sUsername);
            if(m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);

            form.AddField("password", password);
            form.AddField("token", token);
            form.AddField("MeshIDs", sMeshIDs);
            form.AddField("method", "MakeMeshesPublic");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "MakeMeshesPublic", pReceiver));
        }

        /// <summary>
        /// Sends username, token and session token, but no user_id. The mesh is named under the key
        /// "MeshUID", although the parameter is sMeshID.
        /// </summary>
        public void IncrementMeshUseCount(string sMeshID, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField("username", m_sUsername);

            form.AddField("password", password);
            form.AddField("token", token);
            form.AddField("MeshUID", sMeshID);
            form.AddField("method", "IncrementMeshUseCount");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "IncrementMeshUseCount", pReceiver));
        }

        /// <summary>
        /// limit is passed through unchecked. The current culture's language code is added, so
        /// localized text in the reply follows the loaded language.
        /// </summary>
        public void GetFavouriteUsers(int limit, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);
            form.AddField("user_id", m_nUserID);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField("limit", limit);
            form.AddField("method", "GetFavouriteUsers");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetFavouriteUsers", pReceiver));
        }

        /// <summary>
        /// Optional values use sentinels: bestTimeMs at its default of -1 and an empty or null tags
        /// string are both left out of the form. For example, bestTimeMs 45000 with tags "" sends
        /// bestTimeMs=45000 and no tags field.
        /// </summary>
        public void AddUserChallenge(string title, string description, int module, string templateDesignUID, int challengeType, GameObject pReceiver, int bestTimeMs = -1, string tags = "")
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField("username", m_sUsername);
            
            form.AddField("password", password);
            form.AddField("token", token);
            form.AddField("user_id", m_nUserID);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField("title", title);
            form.AddField("description", description);
            // module and challengeType are plain ints here and are sent without range checks.
            form.AddField("module", module);
            form.AddField("templateDesignUID", templateDesignUID);
            form.AddField("challengeType", challengeType);
            if (bestTimeMs != -1)
                form.AddField("bestTimeMs", bestTimeMs);
            if (!string.IsNullOrEmpty(tags))
                form.AddField("tags", tags);
            
            form.AddField("method", "AddUserChallenge");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddUserChallenge", pReceiver));
        }

        /// <summary>
        /// The request needs nothing beyond the standard identity and language fields; the server
        /// picks the training lab challenge itself.
        /// </summary>
        public void GetTrainingLabChallenge(GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);            
            form.AddField("user_id", m_nUserID);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField("method", "GetTrainingLabChallenge");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetTrainingLabChallenge", pReceiver));
        }

        /// <summary>
        /// Fetches one challenge by id with the user's credentials and language code. The id is not
        /// checked here.
        /// </summary>
        public void GetCustomChallenge(int challengeId, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);            
            form.AddField("user_id", m_nUserID);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField("challengeId", challengeId);
            
            form.AddField("method", "GetCustomChallenge");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetCustomChallenge", pReceiver));
        }

        /// <summary>
        /// Exactly one recipient field is sent. recipientId -1 means "address by name", so
        /// recipientName is used instead. For example, (17, "anything") sends only recipientId=17,
        /// while (-1, "sam") sends only recipientName=sam.
        /// </summary>
        public void SendChallengeToUser(int recipientId, string recipientName, int challengeId, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);            
            form.AddField("user_id", m_nUserID);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            
            if(recipientId != -1)
                form.AddField("recipientId", recipientId);
            else
                form.AddField("recipientName", recipientName);
            
            form.AddField("challengeId", challengeId);
            
            form.AddField("method", "SendChallengeToUser");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendChallengeToUser", pReceiver));
        }

        /// <summary>
        /// Credentials are attached only when logged in, so a guest can still list challenge paths.
        /// limit and offset page through results. For example, limit 20 with offset 40 asks for the
        /// third page of twenty.
        /// </summary>
        public void GetChallengePathsForUser(int limit, int offset, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            if (m_bIsLoggedIn)
            {
                string token = GetToken(false);
                string password = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", password);
                form.AddField("token", token);
                form.AddField("user_id", m_nUserID);

            }

            form.AddField("limit", limit);
            form.AddField("offset", offset);
            form.AddField("version", appVersion);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField("method", "GetChallengePathsForUser");
            // This call and SearchCustomChallenges pass retries: 2 to PerformQuery. The other
            // calls rely on its default.
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetChallengePathsForUser", pReceiver, retries: 2));
        }
        
        /// <summary>
        /// Credentials are optional here as well, so guests can search. Filters with sentinel
        /// values are left out of the form: blank keywords, liked=false, authorId -1 and an empty
        /// tag. requestInfo never enters the form; it travels as PerformQuery's clientData.
        /// </summary>
        public void SearchCustomChallenges(string keywords, int authorId, int maxResults, Challenge.ChallengeType challengeType, int offset, string sort, string scope, string status, bool liked, string requestInfo, GameObject pReceiver, string tag = "")
        {
            WWWForm form = new WWWForm();
            if (m_bIsLoggedIn)
            {
                string token = GetToken(false);
                string password = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", password);
                form.AddField("token", token);
                form.AddField("user_id", m_nUserID);

            }
            // keywords must not be null, since Trim is called on it. Whitespace-only input is
            // dropped, but non-blank input is sent untrimmed. For example, "  cars " is sent as "
            // cars ", while "   " adds no keywords field.
            if(keywords.Trim() != String.Empty)
                form.AddField("keywords", keywords);

            form.AddField("limit", maxResults);
            // The enum is sent as its underlying int value, so the server must share the enum's
            // numbering.
            form.AddField("challengeType", (int)challengeType);
            form.AddField("offset", offset);
            form.AddField("sort", sort);
            form.AddField("scope", scope);

            // Class scope adds the active OAuth class id under a key chosen by provider: Google
            // gives googleClassId, any other type gives cleverClassId. With no active class, no
            // class field is added, though scope is still "class".
            if (scope == "class")
            {
                OAuthClass oAuthClass = GetActiveOAuthClass();

                if (oAuthClass != null)
                {
                    form.AddField(oAuthClass.oAuthType == OAuthClass.OAuthType.Google ? "googleClassId" : "cleverClassId", oAuthClass.id);
                }
            }

            form.AddField("status", status);
            if (liked)
                form.AddField("liked", 1);
            if(authorId != -1)
                form.AddField("authorId", authorId);

            // The viewing policy is read from class state at call time and sent as its int value.
            // A later change to m_eViewingPolicy does not affect a request already built.
            form.AddField("ViewingPolicy", (int)m_eViewingPolicy);
            form.AddField("version", appVersion);
            form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            if(!string.IsNullOrEmpty(tag))
                form.AddField("tag", tag);
            form.AddField("method", "SearchCustomChallenges");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SearchCustomChallenges", pReceiver, retries: 2, clientData: requestInfo));
        }

        /// <summary>
        /// Guests may call this, since credentials are attached only when logged in. stars is sent
        /// as given, with no range check here.
        /// </summary>
        public void RateChallenge(int challengeId, int stars, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            if (m_bIsLoggedIn)
            {
                string token = GetToken(false);
                string password = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", password);
                form.AddField("token", token);
                form.AddField("user_id", m_nUserID);
            }
            form.AddField("challengeId", challengeId);
            form.AddField("stars", stars);
            form.AddField("method", "RateChallenge");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "RateChallenge", pReceiver));
        }

        /// <summary>
        /// challengeType here is the int value of the ChallengeLocation enum, not
        /// Challenge.ChallengeType. The curriculum value comes from class state.
        /// </summary>
        public void GetUserChallengeInfo (ChallengeManager.ChallengeLocation challengeLocation, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("version", appVersion);
            form.AddField ("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField ("challengeType", (int)challengeLocation);
            form.AddField ("curriculum", curriculum);
            form.AddField ("method", "GetUserChallengeInfo");

            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetUserChallengeInfo", pReceiver));
        }

        /// <summary>
        /// Sends only the standard identity, version and language fields. Which daily challenges
        /// come back is decided by the server.
        /// </summary>
        public void GetDailyChallengesToSave (GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
 
            string token = GetToken (false);
            string password = m_sSessionToken;
 
            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("version", appVersion);
            form.AddField ("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField ("method", "GetDailyChallengesToSave");
 
            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetDailyChallengesToSave", pReceiver));
        }

        /// <summary>
        /// page -1 and designUID "" are sentinels that leave those fields out. For example, (10,
        /// loc, r) sends perPage=10 with no page, while page 2 with designUID "abc" adds both. The
        /// two Debug.Log calls only trace the language and location sent.
        /// </summary>
        public void GetUserChallenges (int perPage, ChallengeManager.ChallengeLocation challengeLocation, GameObject pReceiver, int page = -1, string designUID = "")
        {
            WWWForm form = new WWWForm();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("version", appVersion);
            form.AddField("perPage", perPage);
            if (page != -1)
            {
                form.AddField("page", page);
            }

            if (designUID != "")
            {
                form.AddField("designUID", designUID);
            }

            Debug.Log ("Language Code Loaded "+LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField ("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

            form.AddField ("challengeType", (int)challengeLocation);
            form.AddField ("method", "GetUserChallenges");
            Debug.Log ("Request Challenges from Server: "+m_sServiceUrl + " " +LanguageManager.Instance.CurrentlyLoadedCulture.languageCode + " " +((int)challengeLocation).ToString());
            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetUserChallenges", pReceiver));
        }

        /// <summary>
        /// Sends the curriculum path id with the standard identity, version and language fields.
        /// Unlike GetPathChallenges, nothing is carried through as clientData.
        /// </summary>
        public void CachePathChallenges(int curriculumPathId, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("version", appVersion);
            form.AddField ("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField ("curriculumPathId", curriculumPathId);

            form.AddField ("method", "CachePathChallenges");
            StartCoroutine (PerformQuery (m_sServiceUrl, form, "CachePathChallenges", pReceiver));
        }

        /// <summary>
        /// The course id goes out as selectedCourseId. lookingForId is never sent to the server: it
        /// is handed to PerformQuery as clientData, as text or as null when it is -1. For example,
        /// 42 becomes clientData "42".
        /// </summary>
        public void GetPathChallenges(int courseId, GameObject pReceiver, int lookingForId = -1)
        {
            WWWForm form = new WWWForm();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("version", appVersion);
            form.AddField ("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField("selectedCourseId", courseId);
            form.AddField ("method", "GetPathChallenges");
            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetPathChallenges", pReceiver, clientData: lookingForId != -1 ? lookingForId.ToString() : null));
        }

        /// <summary>
        /// The challenge id is sent under "challengeID", with a capital ID, unlike the
        /// "challengeId" key used by the challenge calls above.
        /// </summary>
        public void GetQuizData(int challengeID, GameObject receiver)
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken (false);
            string password = m_sSessionToken;
            
            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("challengeID", challengeID);
            form.AddField ("method", "GetQuizData");
            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetQuizData", receiver));

        }

        /// <summary>
        /// An answer can be given three ways, and each is sent only when present: answerID unless
        /// it is -1, answerIDString and answerInput unless null or empty. answerInput is sent under
        /// the key "answerText". sessionUID and questionID are always sent.
        /// </summary>
        public void SubmitQuizAnswer(string sessionUID, int answerID, string answerIDString, string answerInput, int questionID, GameObject receiver)
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken (false);
            string password = m_sSessionToken;
            
            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("sessionUID", sessionUID);
            if (answerID != -1)
                form.AddField("answerID", answerID);
            
            if (!string.IsNullOrEmpty(answerIDString))
                form.AddField("answerIDString", answerIDString);
            
            if(!string.IsNullOrEmpty(answerInput))
                form.AddField("answerText", answerInput);
            
            form.AddField("questionID", questionID);
            form.AddField ("method", "SubmitQuizAnswer");
            StartCoroutine (PerformQuery (m_sServiceUrl, form, "SubmitQuizAnswer", receiver));
        }

        /// <summary>
        /// modifiedUTC is formatted with the class's TimestampFormat, so the server can compare it
        /// with its own copy of the dialogue file. The caller should pass a UTC value, since no
        /// conversion happens here.
        /// </summary>
        public void GetUpdatedDialogue (string dialogueFileName, DateTime modifiedUTC, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("user_id", m_nUserID);
            form.AddField("version", appVersion);
            form.AddField ("dialogueFileName", dialogueFileName);
            form.AddField ("modifiedUTC", modifiedUTC.ToString (TimestampFormat));
            // This request names the language field "languageCode"; the other requests here use
            // "language".
            form.AddField ("languageCode", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            form.AddField ("method", "GetUpdatedDialogue");

            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetUpdatedDialogue", pReceiver));
        }

        /// <summary>
        /// Reports can be made while logged out. Empty email, message or asset id are left out.
        /// AssetType is sent only with a non-empty AssetUID. For example, sAssetID "" drops both
        /// fields whatever nAssetType is.
        /// </summary>
        public void ReportAbuse(int nType, string sEmail, string sMessage, string sAssetID, int nAssetType, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            if (m_bIsLoggedIn)
            {
                string token = GetToken(false);
                string password = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", password);
                form.AddField("token", token);
                form.AddField("user_id", m_nUserID);

            }
            form.AddField("type", nType);
            if(!String.IsNullOrEmpty(sEmail))
                form.AddField("email", sEmail);
            if (!String.IsNullOrEmpty(sMessage))
                form.AddField("message", sMessage);
            if (!String.IsNullOrEmpty(sAssetID))
            {
                form.AddField("AssetUID", sAssetID);
                form.AddField("AssetType", nAssetType);
            }
            form.AddField("method", "ReportAbuse");
            StartCoroutine(PerformQuery(m_sServiceUrl, form, "ReportAbuse", pReceiver));
        }

        /// <summary>
        /// When logged in, credentials replace the email and no user_id is sent. When logged out,
        /// only the email identifies the sender. A sDesignID of exactly "" leaves DesignUID out.
        /// </summary>
        public void SendQuestion(int nType, string sEmail, string sMessage, string sDesignID, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            if (m_bIsLoggedIn)
            {
                string token = GetToken(false);
                string password = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", password);
                form.AddField("token", token);

            }
            else
            {
                form.AddField("email", sEmail);
            }

            form.AddField("type", nType);
            // The message is always sent, even when empty, unlike ReportAbuse, which drops an
            // empty message.
            form.AddField("message", sMessage);
            if (sDesignID != "")
            {
                form.AddField("DesignUID", sDesignID);
            }

            form.AddField("method", "SendQuestion");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendQuestion", pReceiver));
        }

        /// <summary>
        /// Subject and message are always sent. Credentials are attached only when logged in.
        /// </summary>
        public void SendNotification(string sSubject, string sMessage, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();

            if (m_bIsLoggedIn)
            {
                string token = GetToken(false);
                string password = m_sSessionToken;

                form.AddField("username", m_sUsername);
                form.AddField("password", password);
                form.AddField("token", token);
                form.AddField("user_id", m_nUserID);

            }
            form.AddField("subject", sSubject);
            form.AddField("message", sMessage);
            form.AddField("method", "SendNotification");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendNotification", pReceiver));
        }

        /// <summary>
        /// username, token and session token are always sent, but user_id only when logged in.
        /// banComments is class state and adds a flag of 1 only when set; when unset, the field is
        /// absent rather than 0.
        /// </summary>
        public void CheckGroupNotifications (GameObject pReceiver)
        {
            WWWForm form = new WWWForm ();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField ("password", password);
            form.AddField ("token", token);
            if (banComments)
            {
                form.AddField ("banComments", 1);
            }
            form.AddField ("method", "CheckGroupNotifications");

            StartCoroutine (PerformQuery (m_sServiceUrl, form, "CheckGroupNotifications", pReceiver));
        }

        /// <summary>
        /// Pages through one group's notifications with offset and limit. For example, offset 0
        /// with limit 25 asks for the first 25. The same banComments flag as
        /// CheckGroupNotifications is applied.
        /// </summary>
        public void GetGroupNotifications (int groupNum, int offset, int limit, GameObject pReceiver)
        {
            WWWForm form = new WWWForm ();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("version", appVersion);
            form.AddField ("groupNum", groupNum);
            form.AddField ("offset", offset);
            form.AddField ("limit", limit);
            if (banComments)
            {
                form.AddField ("banComments", 1);
            }
            form.AddField ("method", "GetGroupNotifications");

            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetGroupNotifications", pReceiver));
        }

        /// <summary>
        /// rewardType and groupNotificationId are passed through unchecked. Whether a reward can be
        /// consumed again is left to the server.
        /// </summary>
        public void ConsumeGroupNotificationReward (int groupNotificationId, int rewardType, GameObject pReceiver)
        {
            WWWForm form = new WWWForm ();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("rewardType", rewardType);
            form.AddField ("groupNotificationId", groupNotificationId);
            form.AddField ("method", "ConsumeGroupNotificationReward");

            StartCoroutine (PerformQuery (m_sServiceUrl, form, "ConsumeGroupNotificationReward", pReceiver));
        }

        /// <summary>
        /// pReceiver defaults to null, so callers can mark a notification read without asking for a
        /// reply.
        /// </summary>
        public void MarkGroupNotificationAsRead (int groupNotificationId, GameObject pReceiver = null)
        {
            WWWForm form = new WWWForm ();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("version", appVersion);
            form.AddField ("groupNotificationId", groupNotificationId);
            form.AddField ("method", "MarkGroupNotificationAsRead");

            StartCoroutine (PerformQuery (m_sServiceUrl, form, "MarkGroupNotificationAsRead", pReceiver));
        }

        /// <summary>
        /// targetId is a string and groupType names the group kind. findMostRecent adds a flag of 1
        /// only when true. offset and limit page the results as in GetGroupNotifications.
        /// </summary>
        public void GetSelectedGroupNotificationInfo(string groupType, string targetId, int offset, int limit, bool findMostRecent, GameObject pReceiver)
        {
            WWWForm form = new WWWForm ();

            string token = GetToken (false);
            string password = m_sSessionToken;

            form.AddField ("username", m_sUsername);

            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("version", appVersion);
            form.AddField ("groupType", groupType);
            form.AddField ("targetId", targetId);
            form.AddField ("offset", offset);
            form.AddField ("limit", limit);
            if (findMostRecent)
            {
                form.AddField ("findMostRecent", 1);
            }
            form.AddField ("method", "GetSelectedGroupNotificationInfo");

            StartCoroutine (PerformQuery (m_sServiceUrl, form, "GetSelectedGroupNotificationInfo", pReceiver));
        }

        /// <summary>
        /// No receiver is passed to PerformQuery, so the reply goes to no GameObject. viewed is
        /// always sent, as 1 or 0.
        /// </summary>
        public void CloseInAppNotification(int notification_id, bool wasViewed = false)
        {
            string token = GetToken(false);
            string password = m_sSessionToken;

            WWWForm form = new WWWForm();

            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);
            if(m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);

            form.AddField("notification_id", notification_id);
            form.AddField("viewed", wasViewed ? 1 : 0);
            form.AddField("method", "CloseInAppNotification");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "CloseInAppNotification"));
        }

        public void CloseNewsForUser(int[] idsToClose)
        {
            string token = GetToken(false);
            string password = m_sSessionToken;

            WWWForm form = new WWWForm();

            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);
            if(m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);

            // The ids are joined into one comma-separated string. For example, {3, 8, 15} becomes
            // "3,8,15", and an empty array becomes "". A null array makes Select throw
            // ArgumentNullException before any request is started.
            string csvIdsToClose = String.Join(",", idsToClose.Select(p => p.ToString()).ToArray());
            
            form.AddField("idsToClose", csvIdsToClose);
            form.AddField("method", "CloseNewsForUser");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "CloseNewsForUser"));
        }

        /// <summary>
        /// Sends a constant user_promised=1, so the request can only set the flag, never clear it.
        /// No receiver gets the reply.
        /// </summary>
        public void UserPromised()
        {
            string token = GetToken(false);
            string password = m_sSessionToken;

            WWWForm form = new WWWForm();

            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);
            
            if(m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            
            form.AddField("user_promised", 1);
            form.AddField("method", "UserPromised");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserPromised"));

        }

        public void UpdateWaitingMissions()
        {
            string token = GetToken(false);
            string password = m_sSessionToken;

            // The shared waitingMissions collection is read once, when the request is built, and
            // joined into a CSV string. For example, missions 2 and 5 give "2,5". Changes after
            // this line are not sent until the next call.
            string csvMissions = String.Join(",", waitingMissions.Select(p => p.ToString()).ToArray());

            WWWForm form = new WWWForm();

            form.AddField("username", m_sUsername);
            form.AddField("password", password);
            form.AddField("token", token);

            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);

            form.AddField("waiting_missions", csvMissions);
            form.AddField("method", "UpdateWaitingMissions");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "UpdateWaitingMissions"));
        }

        /// <summary>
        /// The only request here with no identity fields: just the method name is sent, so it works
        /// before login. No receiver is passed.
        /// </summary>
        public void GetShouldCensor()
        {
            WWWForm form = new WWWForm();

            form.AddField("method", "GetShouldCensor");

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetShouldCensor"));
        }

        /// <summary>
        /// educator adds a flag of 1 only when true. extraNotes is dropped only when it equals
        /// string.Empty. Contact name, email and school name are always sent.
        /// </summary>
        public void SendSchoolDetails(bool educator, string contactName, string contactEmail, string schoolName, string extraNotes, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken (false);
            string password = m_sSessionToken;
            
            form.AddField ("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("version", appVersion);

            form.AddField("method", "SendSchoolDetails");
            if (educator)
                form.AddField("educator", 1);
            
            form.AddField("contact_name", contactName);
            form.AddField("contact_email", contactEmail);
            form.AddField("school_name", schoolName);
            if (extraNotes != string.Empty)
                form.AddField("extra_notes", extraNotes);

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendSchoolDetails", pReceiver));
        }

        /// <summary>
        /// Description and DesignUID are always sent, even when empty. user_id is attached only
        /// when logged in, while the token fields always go out.
        /// </summary>
        public void ShareOnActivityFeed(string description, string designUID, GameObject pReceiver)
        {
            WWWForm form = new WWWForm();
            
            string token = GetToken(false);
            string password = m_sSessionToken;
            
            form.AddField ("username", m_sUsername);
            if (m_bIsLoggedIn)
                form.AddField("user_id", m_nUserID);
            form.AddField ("password", password);
            form.AddField ("token", token);
            form.AddField ("version", appVersion);

            form.AddField("method", "ShareOnActivityFeed");
            form.AddField("Description", description);
            form.AddField("DesignUID", designUID);

            StartCoroutine(PerformQuery(m_sServiceUrl, form, "ShareOnActivityFeed", pReceiver));
        }
    }
}
