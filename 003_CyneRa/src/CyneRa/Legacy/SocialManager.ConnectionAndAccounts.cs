/*
 * Keeps the client's connection state and sends its account requests to the service. A restartable
 * coroutine runs the first connection test, then either logs in the default user, tries automatic
 * login (local offline accounts first, then the server), or shows the login screen. It then opens
 * the start scene and retests the connection at intervals that depend on whether the last test
 * succeeded. Account methods build form posts that PerformQuery sends. PrepareReply turns each raw
 * response into a result dictionary and marks the reply complete, and Update then hands at most
 * one completed reply per frame to HandleReply.
 */
using System;
using System.Text;
using UnityEngine;
using Custom.PriorityEventService;
using CyneRa.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using CyneRa.Common;
using Newtonsoft.Json;
using SmartLocalization;
using static CyneRa.Utilities.DebugLogUtils;

namespace CyneRa.Legacy
{
	public partial class SocialManager : MonoBehaviour
	{
        /// <summary>
        /// Generation counter for InternetConnectionManager. Each start increments it and keeps its
        /// own copy, so an older instance finds a mismatch at its next check and exits, and only
        /// the newest instance keeps looping.
        /// </summary>
        private int connectionManagerRun;

        /// <summary>
        /// Runs the whole connection lifecycle. It waits for the first test and for LoginManager,
        /// picks the login path, requests the start scene, waits for ReferenceManagerStart,
        /// optionally waits for a steady frame rate before animating the login screen, and then
        /// loops on periodic connection tests for as long as it is the current generation.
        /// </summary>
        IEnumerator InternetConnectionManager()
        {
            // Saved so that later checks can tell whether a newer run has started while this one
            // was waiting.
            int run = ++connectionManagerRun;
            // Set before the test starts. The wait loop below depends on this flag being cleared
            // once the first test finishes.
            initialConnectionTestInProgress = true;
            m_bAbortConnectionTest = false;

            // The first test always uses the WWW path with the proxy preference off. SetProxyInfo
            // may change both settings later.
            _useWWW = true;
            PlayerPrefs.SetInt("proxyEnabled", 0);
            StartCoroutine(TestConnection(m_sUrlFirstConnection));

            // Also waits for LoginManager to start, because every branch below reads its fields
            // and calls its methods.
            while (initialConnectionTestInProgress || !LoginManager.Instance.hasStarted)
            {
                yield return null;
            }

            if (run != connectionManagerRun)
            {
                yield break;
            }

            // A missing preference counts as 0, so automatic login happens only when the
            // preference was stored as 1.
            bool bAutoLogIn = PlayerPrefs.GetInt("AutoLogin", 0) == 1;
            if (isImageMaker)
            {
                LoginManager.Instance.LoginDefaultUser();
            }
            else if (bAutoLogIn)
            {
                if (!string.IsNullOrEmpty(LoginManager.Instance.usernameInputText))
                {
                    // The localized label's "<arg>" placeholder is replaced by the typed username.
                    // A label of "Signing in as <arg>" with user "sam" becomes "Signing in as
                    // sam".
                    string AutoLoginText = LanguageManager.Instance.GetTextValue("AutoLoginLabel");
                    string Replaced = AutoLoginText.Replace("<arg>", LoginManager.Instance.usernameInputText);
                    LoginManager.Instance.autoLoginLabel.text = Replaced;
                    LoginManager.Instance.autoLoginLabel.gameObject.SetActive(true);
                }

                if (m_bIsConnectedToInternet)
                {
                    // Even when online, local accounts are tried first. With the argument true,
                    // only local users with a negative id can match, so server accounts still go
                    // through LoginUser below.
                    bool bLoggedIn = LogInOffline(true);

                    if (MakerAssets.showTimeStamps)
                    {
                        Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - login user request");
                    }

                    if (!bLoggedIn)
                    {
                        // Without a typed username, a login with an empty name is attempted only
                        // when both stored tokens are non-empty.
                        if (LoginManager.Instance.usernameInputText != "")
                        {
                            LoginUser(LoginManager.Instance.usernameInputText, LoginManager.Instance.gameObject);
                        }
                        else if (m_sClientSessionToken != "" && m_sSessionToken != "")
                        {
                            LoginUser("", LoginManager.Instance.gameObject);
                        }
                        else
                        {
                            DebugLogUtils.LogErrorRelease("username input shouldn't be empty during auto login");
                        }
                    }
                }
                else
                {
                    // With no connection, the user logs in offline under the stored UserID, which
                    // defaults to 0 when none was saved.
                    HandleSocialEvents.Instance.LoginOffline(LoginManager.Instance.usernameInputText, m_sPassword, PlayerPrefs.GetInt("UserID", 0));
                }
            }

            // The scene is requested through the event service rather than loaded here. The loop
            // below then waits until the scene's ReferenceManagerStart exists.
            CustomEventData eventData = new CustomEventData(new SceneChangeConfig("Maker3DStart", LoadSceneMode.Additive, false));
            ME_EventService.TriggerEvent("ME_TryOpenScene", eventData);

            while (ReferenceManagerStart.Instance == null)
            {
                yield return null;
            }

            if (!bAutoLogIn && !isImageMaker)
            {
                if (LoginManager.Instance.makersLogoTweener != null && LoginManager.Instance.mainPanelTweener != null)
                {
                    // The loop smooths the frame time with an exponential average that starts at 1
                    // second, then waits until the average drops below 0.15 s or 5 s have passed.
                    // At a steady 0.016 s per frame the average is 0.016 + 0.984·0.8ⁿ after n
                    // frames, which first falls below 0.15 at n = 9.
                    float testStart = Time.time;
                    float deltaTime = 1.0f;
                    float smoothingCoeff = 0.8f;
                    do
                    {
                        yield return null;
                        deltaTime = smoothingCoeff * deltaTime + (1.0f - smoothingCoeff) * Time.deltaTime;
                    }
                    while (deltaTime > 0.15f && Time.time - testStart < 5.0f);

                    // The tweeners are checked again because frames have passed since the first
                    // check, and either one may have been destroyed meanwhile.
                    if (LoginManager.Instance.makersLogoTweener != null)
                    {
                        LoginManager.Instance.makersLogoTweener.enabled = true;
                    }

                    if (LoginManager.Instance.mainPanelTweener != null)
                    {
                        LoginManager.Instance.mainPanelTweener.enabled = true;
                    }
                }

                // The login screen is treated as a fresh login when no UserID has ever been
                // stored.
                bool freshLogin = !PlayerPrefs.HasKey("UserID");
                LoginManager.Instance.ShowLoginScreen(freshLogin);
            }

            while (run == connectionManagerRun)
            {
                // Waits from the last query time for the interval that matches the current state.
                // Both intervals are fields, so an offline client can retest at a different rate
                // than an online one.
                while ((Time.time - m_fLastQueryTime) < (m_bIsConnectedToInternet ? m_nTestExistingInternetConnectionInterval : m_nTestMissingInternetConnectionInterval))
                {
                    yield return null;
                }

                if (run != connectionManagerRun)
                {
                    yield break;
                }

                // The timestamp is taken before the test, so the next interval counts from the
                // start of this test. Yielding on the started coroutine waits for the test to
                // finish before the loop checks its generation again.
                m_fLastQueryTime = Time.time;
                m_bAbortConnectionTest = false;
                yield return StartCoroutine(TestConnection(m_sUrlConnectionTest));
            }
        }

        /// <summary>
        /// Searches the local users for a case-insensitive username match. When mustBeOfflineUser
        /// is true, the match must also have a negative id. The stored password must equal
        /// m_sPassword exactly. The first full match switches the client into the offline state and
        /// returns true. An empty list or no match returns false and changes nothing.
        /// </summary>
        public bool LogInOffline(bool mustBeOfflineUser = true)
        {
            List<LocalUser> localUsers = MakerAssets.Instance.GetLocalUsers();
            for (int nUserIndex = 0; nUserIndex < localUsers.Count; ++nUserIndex)
            {
                if (LoginManager.Instance.usernameInputText.ToLower() == localUsers[nUserIndex].username.ToLower())
                {
                    if (!mustBeOfflineUser || localUsers[nUserIndex].id < 0)
                    {
                        if (m_sPassword == localUsers[nUserIndex].password)
                        {
                            m_bIsConnectedToInternet = false;
                            // Sets the connection count to 2 here, while SetOfflineState sets it
                            // to 0. Code elsewhere that reads _connectCount can therefore tell a
                            // chosen offline login from a lost connection.
                            _connectCount = 2;
                            offlineFromLogin = true;

                            UserSettings.Instance.SetConnectionState((int)ConnectionStates.OFFLINE);
                            HandleSocialEvents.Instance.LoginOffline(LoginManager.Instance.usernameInputText, m_sPassword, localUsers[nUserIndex].id);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears every connection flag and logs who asked and why. If a login or logout was in
        /// progress, it ends that through OnLoggedOut. The UI updates follow, and they run only
        /// once UserSettings exists; otherwise the method logs an error and returns before the
        /// offline overlays are shown.
        /// </summary>
        public void SetOfflineState(string calledFunction, string offlineReason)
        {
            DebugLogUtils.LogRelease($"{calledFunction} is setting offline state due to: {offlineReason}");
            m_bIsConnectedToInternet = false;
            _connectCount = 0;
            connectionAvailable = false;
            
            if (m_bLoggingInOutInProgress)
            {
                OnLoggedOut();
            }

            if (UserSettings.Instance == null)
            {
                Debug.LogError("UserSettings instance not set yet");
                return;
            }

            UserSettings.Instance.UpdateProfileOnlineStatus();
            // The challenge and home menu refreshes run only when ChallengeManager exists. The
            // hero editor drawers are cleared independently of that.
            if (ChallengeManager.Instance != null)
            {
                ChallengeManager.Instance.UpdateBuildingEnabledStates();
                ChallengeManager.Instance.ClosePopupTutorials();
                HomeMenu.Instance.SetUnlockableTabsEnabledState(true);
            }

            if(HeroEditor.Instance  != null)
            {
                HeroEditor.Instance.ClearDrawers();
            }

            foreach (GameObject offlineOverlay in LoginManager.Instance.offlineOverlays)
            { 
                offlineOverlay.SetActive(true); 
            }

            // Only the two UAE region values also switch the online overlay off.
            if (activeRegion == EnuRegion.UAE || activeRegion == EnuRegion.UAEStaging)
            {
                LoginManager.Instance.SetOnlineOverlayState(false);
            }
        }

        /// <summary>
        /// Offers a choice between going offline and trying again, unless the deprecated proxy
        /// preference is 1, in which case nothing is shown. The popup calls GoOfflineOrTryHTTP on
        /// this object, and currentPopupData tags the popup as the login connection error.
        /// </summary>
        public void ShowConnectionErrorInfoDuringLogin()
        {
            LanguageManager pLM = LanguageManager.Instance;

            if (PlayerPrefs.GetInt("proxyEnabledDeprecated", 0) != 1)
            {
                PopupManager.Instance.ShowYesNoPopup(
                pLM.GetTextValue("PopupTitle3"),
                pLM.GetTextValue("PopupContent82b"),
                pLM.GetTextValue("ButtonGoOffline"),
                pLM.GetTextValue("ButtonTryAgain"),
                gameObject,
                "GoOfflineOrTryHTTP",
                PopupType.message,
                10);
                PopupManager.Instance.currentPopupData = "ConnectionErrorInfoDuringLogin";
            }
        }

        /// <summary>
        /// Callback for the popup above. Trying again starts a new InternetConnectionManager, whose
        /// incremented generation makes any earlier instance exit at its next check. Going offline
        /// hides the loader, logs in the default user and shows an explanation.
        /// </summary>
        public void GoOfflineOrTryHTTP(bool tryAgain)
        {
            if (tryAgain)
            {
                StopCoroutine(InternetConnectionManager());
                StartCoroutine(InternetConnectionManager());
            }
            else
            {
                LoginManager.Instance.HideLoadingIndicator();
                LoginManager.Instance.LoginDefaultUser();

                LanguageManager pLM = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(pLM.GetTextValue("PopupTitleGoOffline"), pLM.GetTextValue("PopupContentGoOffline"), pLM.GetTextValue("ButtonOk"));
            }
        }

        /// <summary>
        /// Waits for GetAddressFromPacFile, which fills pacFileAddress, then splits that address
        /// into host and port. The original username, which may still include a domain, is passed
        /// back to SetProxyInfo, and that call splits it again.
        /// </summary>
        IEnumerator SetProxyInfoFromPacFile(string url, string username, string password, bool checkForNewConnection, bool showFeedback)
        {
            yield return StartCoroutine(GetAddressFromPacFile(url));

            string host = "";
            string port = "";
            GetHostAndPortFromAddress(pacFileAddress, out host, out port);

            SetProxyInfo(true, host, port, username, password, checkForNewConnection, showFeedback);
        }
        
        public void SetProxyInfo(
            bool enabled, string host, string port, string username, string password, 
            bool checkForNewConnection = true, bool showFeedback = true)
        {
            // An enabled proxy turns off the WWW path, so requests use the native path. The
            // proxyEnabled preference is written as 0 in both cases.
            _useWWW = !enabled;
            PlayerPrefs.SetInt("proxyEnabled", 0);

            if (enabled)
            {
                string domain = "";
                string loginUsername = username;
                
                // extract domain and user name from username if credentials are expressed as active_directory\\username
                string[] credentials = username.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                if (credentials.Length > 1)
                {
                    domain = credentials[0];
                    loginUsername = credentials[1];
                }

                // A PAC file address is resolved asynchronously first. The early return means
                // nothing is stored and no connection test starts until the coroutine calls back
                // into this method with the resolved host and port.
                if (host.EndsWith(".pac"))
                {
                    StartCoroutine(SetProxyInfoFromPacFile(host, username, password, checkForNewConnection, showFeedback));
                    return;
                }
                else
                {
                    PlayerPrefs.SetString("proxyUsername", loginUsername);
                    PlayerPrefs.SetString("proxyPassword", password);
                    PlayerPrefs.SetString("proxyDomain", domain);
                    PlayerPrefs.SetString("proxyHost", host);
                    PlayerPrefs.SetString("proxyPort", port);
                    PlayerPrefs.SetInt("proxyDetailsEnteredManually", 1);
                    // New manual proxy details reset the HTTPS-ignore preference and both fallback
                    // flags, so those fallbacks can be tried again with the new settings.
                    PlayerPrefs.SetInt("IgnoreHTTPS", 0);
                    proxyIgnoreHTTPSTried = false;
                    proxyWorkaroundTried = false;
                }
            }

            // Marks the client as disconnected and retrying, shows the loading indicator, and
            // starts a new test. The test's result decides the final state.
            if (checkForNewConnection)
            {
                m_bIsConnectedToInternet = false;
                m_bRetryingProxyConnection = true;

                LoginManager.Instance.ShowLoadingIndicator();
                m_bAbortConnectionTest = false;
                StartCoroutine(TestConnection(m_sUrlConnectionTest));
            }
        }

        /// <summary>
        /// Once ReferenceManagerStart exists, it hands the first completed reply that is not yet
        /// processing to HandleReply, so at most one reply is handled per frame. RestartNetworking
        /// runs on every frame regardless.
        /// </summary>
        void Update()
        {
            if (_repliesPending.Count > 0 && ReferenceManagerStart.Instance != null)
            {
                foreach (ReplyToProcess reply in _repliesPending)
                {
                    if (reply.complete && !reply.processing)
                    {
                        reply.processing = true;
                        HandleReply(reply.id);
                        break;
                    }
                }
            }

            RestartNetworking();
        }

        /// <summary>
        /// While uploads are running, the bar shows the smallest positive progress among requests
        /// that have no error. With uploads at 0.3, 0.7 and 0 the bar shows 0.3. The value 2 means
        /// no request qualified, and then the bar is left unchanged. When no uploads remain, the
        /// bar is destroyed and the request list is cleared.
        /// </summary>
        void LateUpdate()
        {
            if (progressBar != null)
            {
                if (numberOfRunningUploads > 0)
                {
                    float totalProgress = 2f;
                    foreach (object request in uploadRequests)
                    {
                        // A request may be a WWW or a NativeWebRequest. The native cast is tried
                        // in the else branch, and it is null for a WWW object.
                        WWW www = request as WWW;
                        if (www != null && www.error == null && www.uploadProgress > 0f && www.uploadProgress < totalProgress)
                        {
                            totalProgress = www.uploadProgress;
                        }
                        else
                        {
                            NativeWebRequest native = request as NativeWebRequest;
                            if (native != null && native.error == null && native.uploadProgress > 0f && native.uploadProgress < totalProgress)
                            {
                                totalProgress = native.uploadProgress;
                            }
                        }
                    }

                    if (totalProgress < 2f && totalProgress != progressBar.sliderValue)
                    {
                        progressBar.sliderValue = totalProgress;
                    }
                }
                else
                {
                    progressBar.DeleteMe();
                    progressBar = null;
                    numberOfRunningUploads = 0;
                    uploadRequests.Clear();
                }
            }
        }

        /// <summary>
        /// Finds the pending reply by id and stores its parsed result in aData. The four cases are
        /// a missing WWW object, an empty native response, a usable response, and an error
        /// response. If no reply has the id, the method logs and returns without marking anything
        /// complete.
        /// </summary>
        private void PrepareReply(string id)
	    {
			// find the reply
	        ReplyToProcess foundReply = null;
			for (int i = 0; i < _repliesPending.Count; i++)
			{
				var reply = _repliesPending[i];
                if (reply != null && reply.id == id)
                {
                    foundReply = reply;
                    break;
                }
            }

            if (foundReply == null)
            {
                Debug.LogError("Reply null in PrepareReply for id " + id);
                return;
            }

            foundReply.threadStarted = true;

            // do some processing on the www or native web request reply, put it in aData Dictionary
            if (_useWWW && foundReply.wwwIsNull)
            {
                foundReply.aData = new Dictionary<string, object>();
                foundReply.aData.Add("request_type", foundReply.sMethod);
                foundReply.aData.Add("timeout", true);
                foundReply.aData.Add("msg", "Request timed out");
                foundReply.aData.Add("msgKey", "ServerMessage104");
                foundReply.aData.Add("connectionError", true);
                foundReply.aData.Add("result", 0);
            }
            else if (!_useWWW && (foundReply.responseData == "" || foundReply.responseData == null))
            {
                foundReply.aData = new Dictionary<string, object>();
                foundReply.aData.Add("request_type", foundReply.sMethod);
                foundReply.aData.Add("timeout", true);
                foundReply.aData.Add("msg", "No network connection available.");
                foundReply.aData.Add("msgKey", "ConnectionError");
                foundReply.aData.Add("connectionError", true);
                foundReply.aData.Add("result", 0);
            }
            else if ((_useWWW && foundReply.wwwHasError == false) || !_useWWW)
            {
                try
                {
                    // An empty body, or this exact error text, leaves aData null, so the
                    // URL-encoded parse below runs. For that error text no pair contains "=", so
                    // the result holds only request_type and result 0.
                    if (string.IsNullOrEmpty(foundReply.responseData) || foundReply.responseData == " WWW ERROR: null error")
                    {
                        foundReply.aData = null;
                    }
                    else
                    {
                        string cleanedResponse = OutputUtilities.CleanUnicode(foundReply.responseData);
                        if (!string.IsNullOrEmpty(cleanedResponse))
                        {
                            foundReply.aData = new Dictionary<string, object>();
                            // The body is read as JSON. If its top level is not an object, the
                            // cast yields null and the URL-encoded parse below runs.
                            foundReply.aData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(cleanedResponse) as Dictionary<string, object>;
                        }
                    }
                }
                catch (Exception e)
                {
                    foundReply.exception = e;
                    foundReply.aData = null;
                }

                if (foundReply.aData == null)
                {
                    try
                    {
                        foundReply.aData = new Dictionary<string, object>();
                        if (foundReply.responseData != null)
                        {
                            // Parses "a=1&b=2" as {a:"1", b:"2"}. Pieces that do not have exactly
                            // one "=" are skipped. A repeated key makes Add throw, which is caught
                            // here, and the pairs added before the throw are kept.
                            string[] params1 = foundReply.responseData.Trim().Split('&');

                            foreach (string param in params1)
                            {
                                string[] param2 = param.Split('=');

                                if (param2.Length == 2)
                                {
                                    foundReply.aData.Add(param2[0], param2[1]);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        foundReply.exception = e;
                        Debug.LogError("Exception (url encoding attempt) " + e.Message);
                    }
                }

                if (foundReply.aData == null)
                {
                    foundReply.aData = new Dictionary<string, object>();
                    foundReply.aData.Add("request_type", foundReply.sMethod);
                    string message = "Null result from json decode - raw text: " + (foundReply.responseData != null ? foundReply.responseData : "null");
                    foundReply.aData.Add("msg", message);
                    foundReply.aData.Add("result", 0);
                }
                else
                {
                    // Uses the indexer, so any request_type sent by the server is overwritten with
                    // the method name of the local request.
                    foundReply.aData["request_type"] = foundReply.sMethod;

                    if (foundReply.aData.ContainsKey("result") == false)
                    {
                        // if no result, assume it failed
                        foundReply.aData.Add("result", 0);
                    }
                }
            }
            else
            {
                // A response with a WWW error always gets result 0. Lower-cased text that contains
                // any of the listed network phrases becomes a connection error with a localization
                // key. Any other text is passed on as the message after a prefix.
                foundReply.aData = new Dictionary<string, object>();
                foundReply.aData.Add("request_type", foundReply.sMethod);

                if (foundReply.responseData != null)
                {
                    string data = foundReply.responseData.ToLower();

                    if (data.Contains("bad gateway") || data.Contains("resolve destination host") ||
                        data.Contains("resolve host") || data.Contains("offline") || data.Contains("timed out") ||
                        data.Contains("no network connection") || data.Contains("connect to host") || data.Contains("no internet connection") ||
                        data.Contains("kcferrordomaincfnetwork") || data.Contains("remote_name_could_not_be_resolved") ||
                        data.Contains("connect_to_the_remote_server"))
                    {
                        foundReply.aData.Add("msg", "No network connection available.");
                        foundReply.aData.Add("msgKey", "ConnectionError");
                        foundReply.aData.Add("connectionError", true);
                    }
                    else
                    {
                        string message = "WWW error has occurred - ";
                        foundReply.aData.Add("msg", message + data);
                    }
                }
                else
                {
                    foundReply.aData.Add("msg", "Server response was empty");
                }

                foundReply.aData.Add("result", 0);
            }

            // Set only after aData is filled. Update selects replies by this flag.
            foundReply.complete = true;
        }

        public void ShowUploadProgressBar()
        {
            // Uses Unity's object check, so a destroyed bar also counts as missing and a new one
            // is created.
            if (!progressBar)
            {
                progressBar = PopupManager.CreateUploadProgressBar(ReferenceManagerSplash.Instance.popupsCamera.gameObject, LanguageManager.Instance.GetTextValue("PopupContent3"))
                                          .GetComponent<UploadProgressBar>();
                progressBar.sliderValue = 0f;
            }
        }

        /// <summary>
        /// With newToken, it hashes 24 random bytes into a new 32-character hex token and leaves
        /// the stored one unchanged. Otherwise it returns the current client session token, which
        /// may be empty.
        /// </summary>
        string GetToken(bool newToken = false, bool logEvents = true)
        {
            if (newToken)
            {
                byte[] data = new byte[24];
                randGenerator.GetBytes(data);
                return GetMd5Hash(data);
            }

            return m_sClientSessionToken;
        }

        public string GetMd5Hash(string input)
        {
            // A null input is logged and hashed as an empty string rather than throwing.
            if (input == null)
            {
                Debug.LogError("GetMd5Hash input is null");
                input = "";
            }
            
            return GetMd5Hash(Encoding.UTF8.GetBytes(input));
        }

        string GetMd5Hash(byte[] input)
        {
            // MD5 yields 16 bytes. Each byte is written as two lowercase hex digits, so 0x0A
            // becomes "0a" and the result is always 32 characters long.
            byte[] data = md5Hash.ComputeHash(input);

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        public string GenerateGUID()
        {
            return Guid.NewGuid().ToString();
        }

        public bool ComparePassword(string sPassword)
        {
            // The input is hashed first, because m_sPassword holds the MD5 hex of the password
            // rather than the clear text.
            sPassword = GetMd5Hash(sPassword);
            return sPassword == m_sPassword;
        }

        /// <summary>
        /// The local user folder name contains the username, the password hash and the user id, so
        /// a changed hash means renaming the folder. The rename uses the old hash, so it must
        /// happen before m_sPassword is updated, and before SetPaths rebuilds the paths. The clear
        /// password is then saved, Base64-encoded, as the secret in the local user info.
        /// </summary>
        public void PasswordUpdated(string newPassword)
        {
            string newPasswordHash = GetMd5Hash(newPassword);        

			if (newPasswordHash != m_sPassword)
			{
				// change folder to match new password
				System.IO.Directory.Move(
                    MakerAssets.PATH_ROOT + MakerAssets.Sanitise(m_sUsername, false) + "_" + m_sPassword + "_" + Instance.m_nUserID.ToString(), 
                    MakerAssets.PATH_ROOT + MakerAssets.Sanitise(m_sUsername, false) + "_" + newPasswordHash + "_" + Instance.m_nUserID.ToString());
				m_sPassword = newPasswordHash;
            }

            m_sPasswordClear = "";
            LoginManager.Instance.passwordInputText = newPassword;

            // Here a missing AutoLogin preference counts as enabled, while
            // InternetConnectionManager treats a missing one as disabled.
            if (PlayerPrefs.GetInt("AutoLogin", 1) == 1)
            {
			    PlayerPrefs.SetString("PasswordHash", m_sPassword);
			    PlayerPrefs.Save();
            }

            MakerAssets.Instance.SetPaths(false);
            if (localUserInfo != null)
            {
                localUserInfo.secret = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(newPassword));
                localUserInfo.Save();
            }
            else
            {
                MakerAssets.Instance.SetLocalUserInfo(true);
            }
        }

        /// <summary>
        /// Stores the hash locally but sends the clear password together with the email and display
        /// name. The logging-in flag is set and background running is enabled, so the request can
        /// finish while the app is not focused.
        /// </summary>
        public void CreateAccount(string sEmail, string sPassword, string sDisplayName, GameObject pReceiver)
        {
            m_sPassword = GetMd5Hash(sPassword);

            WWWForm pQuery = new WWWForm();
            pQuery.AddField("password", sPassword); // needed to prevent username enumeration	
            pQuery.AddField("email", sEmail);
            pQuery.AddField("displayname", sDisplayName);
            pQuery.AddField("method", "CreateAccount");

            m_bLoggingInOutInProgress = true;
            Application.runInBackground = true;
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "CreateAccount", pReceiver, 30.0f, 3));
        }

        /// <summary>
        /// Sends the device details URL-escaped, and adds the teacher email and the OAuth reference
        /// and service only when they are non-empty. A null group username creates an individual
        /// account: the clear password is sent along with a new token, which becomes the client
        /// session token.
        /// </summary>
        public void CreateAccountWithUsername(
            string sUsername,
            string sPassword,
            GameObject pReceiver,
            string sGroupLoginUsername = null,
            string sCategoryName = "")
        {
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", sUsername);
            pQuery.AddField("version", appVersion);
            pQuery.AddField("deviceType", UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.deviceType.ToString()));
            pQuery.AddField("deviceModel", UnityEngine.Networking.UnityWebRequest.EscapeURL(deviceModel));
            pQuery.AddField("deviceOS", UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.operatingSystem));
            pQuery.AddField("deviceId", UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier));
            pQuery.AddField("language_code", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

            if (!string.IsNullOrEmpty(userEmail))
            {
                pQuery.AddField("teacherEmail", userEmail);
            }

            if (!string.IsNullOrEmpty(oAuthUIDRef))
            {
                pQuery.AddField("uid_ref", oAuthUIDRef);
            }

            if (!string.IsNullOrEmpty(oAuthService))
            {
                pQuery.AddField("oauth_service", oAuthService);
            }

            if (sGroupLoginUsername == null)
            {
                pQuery.AddField("password", sPassword); // needed to prevent username enumeration

                m_sClientSessionToken = GetToken(true);

                pQuery.AddField("token", m_sClientSessionToken);
            }
            else
            {
                // group account creation
                string token = GetToken();

                // A group account sends the MD5 of the current token followed by the group
                // password, and never a clear password. A token "abc" with group password "pw"
                // sends MD5("abcpw").
                sPassword = GetMd5Hash(token + m_sGroupPassword);

                pQuery.AddField("password", sPassword); // needed to prevent username enumeration

                pQuery.AddField("token", token);
                pQuery.AddField("groupUsername", sGroupLoginUsername);
                pQuery.AddField("categoryName", sCategoryName);
            }

            pQuery.AddField("method", "CreateAccountWithUsername");
            
            m_bLoggingInOutInProgress = true;
            Application.runInBackground = true;
            
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "CreateAccountWithUsername", pReceiver, 60.0f, 0));
        }

        /// <summary>
        /// Sets m_sPassword to MD5 of the clear password, then creates a new client token.
        /// passwordToLogin is MD5 of the token followed by that hash, so it changes with every
        /// token. The clear password is sent as well, and the email doubles as the display name.
        /// </summary>
        public void LoginOrCreateUserWithEmail(string sEmail, string sPassword, GameObject pReceiver)
        {
            string pwHolder = sPassword;
			m_sPassword = GetMd5Hash(sPassword);

            // Generate salted password
            m_sClientSessionToken = GetToken(true);
            sPassword = GetMd5Hash(m_sClientSessionToken + m_sPassword); // password is mix of md5 hash, not clear

            WWWForm pQuery = new WWWForm();
            pQuery.AddField("email", sEmail);
            pQuery.AddField("password", pwHolder);
            pQuery.AddField("passwordToLogin", sPassword);
            pQuery.AddField("displayname", sEmail);
            pQuery.AddField("token", m_sClientSessionToken);

            pQuery.AddField("method", "LoginOrCreateUser");

            m_bLoggingInOutInProgress = true;
            
            Application.runInBackground = true;
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "LoginOrCreateUser", pReceiver, 60.0f, 0));
        }
		
		/// <summary>
		/// Requests that need a login send the server session token in the "password" field and the
		/// client token in "token".
		/// </summary>
		public void GetInitialHeroMeshUids(GameObject pReceiver)
        {
            string sessionToken = m_sSessionToken;
		
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", m_sClientSessionToken);

            pQuery.AddField("method", "GetInitialHeroMeshUids");
            
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "GetInitialHeroMeshUids", pReceiver));
        }

        public void GetRandomUsername(string original, GameObject pReceiver)
        {
            string sessionToken = m_sSessionToken;
		
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", m_sClientSessionToken);
            pQuery.AddField("original", original);

            pQuery.AddField("method", "GetRandomUsername");
            
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "GetRandomUsername", pReceiver));
        }

        public void LoginWithQR(string qrString, GameObject pReceiver)
        {
            // Reuses the current client token instead of creating one, so any existing session
            // pairing is kept.
            string token = GetToken();
            string sessionToken = m_sSessionToken;
        
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", token);
            pQuery.AddField("qrString", qrString);
            pQuery.AddField("method", "LoginWithQR");
            
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "LoginWithQR", pReceiver, 60.0f, 0));
        }

        public void AddQrCodeAtCheckpoint(string qrString, GameObject pReceiver)
        {
            string token = GetToken();
            string sessionToken = m_sSessionToken;
        
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", m_sUsername);
            // The user id is added only when logged in. This also holds for ChangePassword,
            // DeleteAccount and ChangeUsername.
            if (m_bIsLoggedIn)
            {
                pQuery.AddField("user_id", m_nUserID);
            }
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", token);
            pQuery.AddField("qrString", qrString);
            pQuery.AddField("deviceId", UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier));
            pQuery.AddField("method", "AddQrCodeAtCheckpoint");
            
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "AddQrCodeAtCheckpoint", pReceiver, 60.0f, 0));
        }

        /// <summary>
        /// A checkpoint request comes from a user who is already logged in online. It keeps the
        /// current token and sends the existing user id. Any other request gets a new token, and a
        /// new one is also made if the kept token is empty. The new GUID reference is stored so
        /// that CreateAccountWithUsername can send it later. The login flag is sent unless this is
        /// a checkpoint outside a login process.
        /// </summary>
        public void LoginWithOAuth2(string method, string authorizationCode, string accessToken, string oAuthServiceIn, bool isLogInProcess, string redirectMethod = null)
        {
            bool bIsCheckpoint = IsLoggedIn && !offlineFromLogin;
            m_sClientSessionToken = GetToken(!bIsCheckpoint);

			if (string.IsNullOrEmpty(m_sClientSessionToken))
			{
				m_sClientSessionToken = GetToken(true);
			}

            oAuthUIDRef = GenerateGUID();
            oAuthService = oAuthServiceIn;

            WWWForm pQuery = new WWWForm();
            pQuery.AddField("uid_ref", oAuthUIDRef);
            pQuery.AddField("token", m_sClientSessionToken);

            if (bIsCheckpoint)
            {
                pQuery.AddField("checkpoint", 1);
                pQuery.AddField("existingUserId", m_nUserID);
            }

            if (isLogInProcess || !bIsCheckpoint)
            {
                pQuery.AddField("login", 1);
            }

            if (!string.IsNullOrEmpty(authorizationCode))
            {
                pQuery.AddField("authorization_code", authorizationCode);
            }

            if (!string.IsNullOrEmpty(accessToken))
            {
                pQuery.AddField("access_token", accessToken);
            }

            if (!string.IsNullOrEmpty(oAuthService))
            {
                pQuery.AddField("oauth_service", oAuthService);
            }

            if (!string.IsNullOrEmpty(redirectMethod))
            {
                pQuery.AddField("redirect_method", redirectMethod);
            }

            pQuery.AddField("version", appVersion);
            pQuery.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            pQuery.AddField("deviceType", UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.deviceType.ToString()));
            pQuery.AddField("deviceModel", UnityEngine.Networking.UnityWebRequest.EscapeURL(deviceModel));
            pQuery.AddField("deviceOS", UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.operatingSystem));
            pQuery.AddField("deviceId", UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier));

            pQuery.AddField("method", method);

            // Automatic login is switched on before the reply arrives. The reply always goes to
            // LoginManager, with a 120 s timeout.
            PlayerPrefs.SetInt("AutoLogin", 1);

            m_bLoggingInOutInProgress = true;

            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, method, LoginManager.Instance.gameObject, 120.0f, 0));
        }

        public void PolarPreLogin(GameObject pReceiver)
        {
            // The third-party login attempt counter is reset each time the pre-login request is
            // sent.
            thirdPartyLoginAttempts = 0;
            
            string token = GetToken();
            string sessionToken = m_sSessionToken;
            
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", m_sUsername);
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", token);
            pQuery.AddField("method", "PolarPreLogin");
            
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "PolarPreLogin", pReceiver, 60.0f, 0));
        }

        public void UnlinkPolarAccount(GameObject pReceiver)
        {
            string token = GetToken();
            string sessionToken = m_sSessionToken;
            
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", m_sUsername);
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", token);
            pQuery.AddField("user_id", m_nUserID);
            pQuery.AddField("method", "UnlinkPolarAccount");

            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "UnlinkPolarAccount", pReceiver));
        }

        /// <summary>
        /// Produces "METHOD&amp;" + escaped URL + "&amp;" + escaped "k1=v1&amp;k2=v2". Parameters
        /// follow the dictionary's enumeration order, and their keys and values are not escaped one
        /// by one before joining.
        /// </summary>
        string MakeBaseString(string url, string method, Dictionary<string, string> oauth_config)
        {
            string encodedRequest = string.Concat(method, "&", UnityEngine.Networking.UnityWebRequest.EscapeURL(url), "&");

            List<string> parameters = new List<string>();
            foreach (KeyValuePair<string, string> param in oauth_config)
                parameters.Add(string.Concat(param.Key, "=", param.Value));

            return encodedRequest + UnityEngine.Networking.UnityWebRequest.EscapeURL(string.Join("&", parameters.ToArray()));
        }

        /// <summary>
        /// Sends only the username, with no token or session, so it works before login.
        /// </summary>
        public void SendForgetPasswordLink(string sUsername, GameObject pReceiver)
        {            
            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", sUsername);

            pQuery.AddField("method", "SendForgetPasswordLink");
            
            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "SendForgetPasswordLink", pReceiver));
        }

        public void ChangePassword(string sNewPassword, GameObject pReceiver)
        {            
            string token = GetToken(false);
            string sessionToken = m_sSessionToken;
            // The new clear password is kept in m_sPasswordClear until PasswordUpdated clears it.
            m_sPasswordClear = sNewPassword;

            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", m_sUsername);
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", token);
            pQuery.AddField("newPassword", sNewPassword); 
            if (m_bIsLoggedIn)
            {
                pQuery.AddField("user_id", m_nUserID);
            }
            pQuery.AddField("method", "ChangePassword");

            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "ChangePassword", pReceiver));
        }

        /// <summary>
        /// Sends the password the user retyped, the question and the device details, along with the
        /// account's stored email, so the server can check and record the deletion.
        /// </summary>
        public void DeleteAccount(string inputPassword,
            string question,
            string deviceInfo,
            GameObject pReceiver)
        {
            string token = GetToken(false);
            string sessionToken = m_sSessionToken;

            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", m_sUsername);
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", token);
            pQuery.AddField("inputPassword", inputPassword);
            if (m_bIsLoggedIn)
            {
                pQuery.AddField("user_id", m_nUserID);
            }
            pQuery.AddField("question", question);
            pQuery.AddField("email_address", m_sEmail);
            pQuery.AddField("device_info", deviceInfo);
            pQuery.AddField("method", "DeleteAccount");

            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "DeleteAccount", pReceiver));
        }

        /// <summary>
        /// The current username identifies the account, and the new one is sent separately. This
        /// method does not change m_sUsername locally.
        /// </summary>
        public void ChangeUsername(string newUsername, GameObject pReceiver)
        {
            string token = GetToken(false);
            string sessionToken = m_sSessionToken;

            WWWForm pQuery = new WWWForm();
            pQuery.AddField("username", m_sUsername);
            pQuery.AddField("password", sessionToken);
            pQuery.AddField("token", token);
            pQuery.AddField("newUsername", newUsername);
            if (m_bIsLoggedIn)
            {
                pQuery.AddField("user_id", m_nUserID);
            }
            pQuery.AddField("method", "ChangeUsername");

            StartCoroutine(PerformQuery(m_sServiceUrl, pQuery, "ChangeUsername", pReceiver));
        }
    }
}
