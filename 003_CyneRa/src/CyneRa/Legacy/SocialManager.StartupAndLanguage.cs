/*
 * Sets up the shared networking and account object and supplies its startup, language and helper
 * routines. Awake gathers device details, applies connection defaults, registry values and
 * config-file settings in that order, builds every server URL from the resulting region and dev
 * flags, and then picks a UI language from the Windows culture and Unity's system language. Start
 * finishes setup that needs other singletons: generator asset roots, web pipe device info and the
 * staging indicator. Other parts of the partial class read the state set here, such as
 * activeRegion, the static connection flags and the URLs. The rest maps language names to codes
 * both ways, forwards logged exceptions, persists a local user list and parses proxy addresses.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using CyneRa.Common.ExternalLink;
using CyneRa.Settings;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace CyneRa.Legacy
{
    public partial class SocialManager : MonoBehaviour
    {
        public const int maxUsernameLength = 80;

        public delegate void OnAppStartedEvent();

        /// <summary>
        /// Raised once from Awake, after the region and connection settings are read but before
        /// SetServerUrls, so handlers see config values but not yet the final URLs.
        /// </summary>
        public event OnAppStartedEvent OnAppStarted;

        [Space(20)]
        public const string TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        public const float FloatPrecision = 10000f;
        public const float FloatBetterPrecision = 1000000f;

        [Header("~ Generator Options ~")]
        [UnityEngine.Tooltip("Enable to make build / editor a Generator")]
        public bool isImageMaker;
        [UnityEngine.Tooltip("Type of file the Generator generates")]
        public EnuProductType productCreatorType;
        public bool usePhpQueue;
        public bool forceVoxelExport;
        public bool attemptFailedGenerateRequests;

        /// <summary>
        /// Static so every SocialManager and any static helper share one choice of transport;
        /// GetCurrentConnection gives the unified client precedence over native requests.
        /// </summary>
        [HideInInspector] public static bool usingUnifiedHttpClient;
        [HideInInspector] public static bool wasSwitchedFromWWW;
        /// <summary>
        /// Set by SetDefaultConnection and cleared by the registry's DisableWebPipe value; only
        /// Windows non-generator builds start with it on.
        /// </summary>
        public static bool usingNativeRequest;

        static UploadProgressBar progressBar;

        UploadProgressBar downloadProgressBar;

        static int numberOfRunningUploads;

        bool waitingForExit;

        public bool useDev;

        bool isDevelopmentBuild;
        public EnuRegion simulatedRegion;
        public SimluatedOfflineType simulatedOfflineType;

        /// <summary>
        /// Filled in Awake from the length of one generated GUID, so other code can check
        /// GUID-sized strings without hard-coding a length.
        /// </summary>
        public static int GUID_LENGTH;

        public string latestVersion;

        [Space(20)]
        [Header("~ Device Information ~")]
        [UnityEngine.Tooltip("Will auto fill with current local device model info")]
        public string deviceModel;
        [UnityEngine.Tooltip("Will fill out with current local operating system info")]
        public string operatingSystem;
        static SocialManager m_pInstance;
        public UserInfo localUserInfo;
        [Header("~ Region Information ~")]
        [UnityEngine.Tooltip("Current detected region for user")]
        public EnuRegion activeRegion;
        public EnuCultureRegion cultureRegion;

        /// <summary>
        /// HandleLog only forwards exceptions while this is true.
        /// </summary>
        [HideInInspector] public bool m_bIsConnectedToInternet;
        [HideInInspector] public bool connectionAvailable;

        [Header("~ Proxy Settings ~")]
        public bool proxySetByRegistry;
        public bool proxySetByConfigFile;

        public bool proxyWorkaroundTried;
        public bool proxyIgnoreHTTPSTried;

        [Space]
        [Header("~ Connection Settings ~")]
        public float m_fLastQueryTime = 0.0f;
        public bool m_bShowConnectionFeedback = false;
        public bool m_bRetryingProxyConnection = false;
        public bool m_bUserInitiatedConnectionTest = false;
        public bool m_bAbortConnectionTest = false;
        public bool initialConnectionTestInProgress = false;
        public bool offlineFromLogin;

        public List<string> connectionTestURLs;

        [Space(20)]
        [Header("~ Storage Options ~")]
        public bool isCurrentlyGettingOwnedDesigns;
        // Download settings.
        public bool singleRequestMode = false;
        public bool requestInProgress = false;
        [HideInInspector] public bool switchingLanguageOnLogin = false;
        [HideInInspector] public bool cancelSTLUpload = false;

        public float timeToResumeGeneratingImages = 0.0f;

        public string queueSas;
        public string queueUrl;

        public string teacherPIN = "";
        public bool teacherPinChecked;

        public string storageAccount;
        public string storageContainer;
        public string storageToken;
        public float storageTokenExpiryTime = 0.0f;

        public int thirdPartyLoginAttempts;

        [Space(20)]
        public UserList userList;
        [HideInInspector] public int m_nUserID = 0;
        [HideInInspector] public int m_nDefaultUserID;
        [HideInInspector] public bool m_bLoggingInOutInProgress = false;
        [HideInInspector] public int tokens = 0;
        [HideInInspector] public bool isTeacher = false;
        [HideInInspector] public bool isAdmin = false;
        [HideInInspector] public bool hasPromised = false;
        [HideInInspector] public bool m_bGroupLoginActive;
        [HideInInspector] public bool m_bGroupLoginChosen;
        [HideInInspector] public List<StudentDetails> studentDetailsList;

        [HideInInspector] public string m_sApplicationName = "";

        [Header("~ Current User Checks ~")]
        public bool userHasLevelledUpBefore;
        public bool userHasCreatedFirstDesign;
        public bool userHasUsedFinishProcess;
        public bool worldAvailableForUser;
        public bool gameZoneAvailableForUser;
        public bool proTrainingTimerOnForUser;
        public bool newToTabbedUi;
        public bool doneCustomPartTutorial;
        public bool closedCustomPartPrompt;
        /// <summary>
        /// MembershipMandatory compares today's date against this; from this day on membership is
        /// required.
        /// </summary>
        public DateTime MembershipCutoffDate = new DateTime(2023, 10, 1);
        [NonSerialized]
        public int tempMemberLevel;
        public bool hasShownMemberPopup;
        
        //If the user has successfully logged in, this function will return true.
        public static bool IsLoggedIn
        {
            get
            {
                return Instance.m_bIsLoggedIn;
            }
        }

        /// <summary>
        /// School users get full privileges without a membership, but only once localUserInfo
        /// exists; before login this is false.
        /// </summary>
        public bool CurrentUserHasFullMemberPrivileges => localUserInfo != null && (IsFullMember || UserSettings.Instance.IsSchoolUser);

        /// <summary>
        /// Uses the local date with the time stripped, so it flips at local midnight on the cutoff
        /// day.
        /// </summary>
        public bool MembershipMandatory => DateTime.Now.Date >= MembershipCutoffDate;

        [Space(20)]
        [Header("~ STL Download Settings ~")]
        public int stlDownloads = 0;
        public int stlLimit;

        [Space(20)]
        [Header("~ Ban Options ~")]
        public bool banComments = false;
        public bool banAudio = false;

        [Space]
        [Header("~ Trial Settings ~")]
        public bool trialUser;

        /// <summary>
        /// Any positive memberLevel counts; MakeFullMember sets it to 1 and MakeNonMember back to
        /// 0.
        /// </summary>
        private bool IsFullMember
        {
            get
            {
                if (localUserInfo == null) return false;

                return localUserInfo.memberLevel > 0;
            }
        }

        [Space]
        [HideInInspector] public bool m_bCanExportKeychain;
        [HideInInspector] public bool m_bCanExportDoodler;
        [HideInInspector] public bool m_bCanExportAvatar;
        [HideInInspector] public bool m_bCanExportBlocker;
        [HideInInspector] public bool m_bCanExportToyDesigner;
        [HideInInspector] public bool m_bCanExportGears;
        [HideInInspector] public bool syncInProgress;

        [Space(20)]
        [Header("~ Login Options ~")]
        public bool m_bIsLoggedIn = false;

        private StagingServerIndicatorUI _stagingServerIndicatorUI;

        /// <summary>
        /// Created lazily on first access by loading the prefab and parenting it under the popups
        /// camera, so ReferenceManagerSplash must already exist; Start is the first caller.
        /// </summary>
        public StagingServerIndicatorUI StagingServerIndicatorUI
        {
            get
            {
                if (!_stagingServerIndicatorUI)
                {
                    var StagingServerIndicator = Resources.Load("Prefabs/StagingIndicator") as GameObject;
                    var newStagingIndicatorUI = NGUITools.AddChild(ReferenceManagerSplash.Instance.popupsCamera.gameObject, StagingServerIndicator);
                    _stagingServerIndicatorUI = newStagingIndicatorUI.GetComponent<StagingServerIndicatorUI>();
                }
                return _stagingServerIndicatorUI;
            }
        }
        /// <summary>
        /// Operator precedence groups the two password checks together: true for teachers, for
        /// OAuth users, or when the stored hash matches neither the default human nor the default
        /// user password taken from PlayerPrefs.
        /// </summary>
        public bool WasPasswordSet()
        {
            return isTeacher || !string.IsNullOrEmpty(oAuthUIDRef) || m_sPassword != GetMd5Hash(PlayerPrefs.GetString("DefaultHumanPassword")) && m_sPassword != GetMd5Hash(PlayerPrefs.GetString("DefaultUserPassword"));
        }

        public bool UsedThirdPartyLogin()
        {
            return !string.IsNullOrEmpty(oAuthUIDRef);
        }

        /// <summary>
        /// EN_GB is the fallback for unknown language names and non-US cultures; EN_US is chosen
        /// when the culture looks American.
        /// </summary>
        const string EN_US = "en-US", EN_UK = "en-UK", EN_GB = "en-GB", EN_AU = "en-AU", EN_NZ = "en-NZ";

        public int _connectCount;

        public List<UILabel> lblWords;

        float samplingRate;
        float position;
        bool _abortMesh;
        
        /// <summary>
        /// Windows-only API; on any other platform the call throws, which Awake catches and leaves
        /// cultureRegion at USA.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        static extern int GetUserDefaultLCID ();

        /// <summary>
        /// Reads the download list kept by the server-settings part of the class.
        /// </summary>
        public bool HasActiveMeshDownloads => _activeMeshDownloads.Count > 0;
        
        /// <summary>
        /// Returns the singular word only for exactly 1; 0, negatives and larger counts all take
        /// the plural. The leading space lets callers append it straight after the number.
        /// </summary>
        public string tokenLocalisation(int tokens)
        {
            string tokenInsert;

            if (tokens == 1)
            {
                tokenInsert = LanguageManager.Instance.GetTextValue("UserSettingsToken");

                return " " + tokenInsert;
            }
            else
            {
                string tokensInsert = LanguageManager.Instance.GetTextValue("UserSettingsTokens");

                return " " + tokensInsert;
            }
        }

        /// <summary>
        /// Same singular-for-one rule and leading space as tokenLocalisation, using the medal keys.
        /// </summary>
        public string medalsLocalisation(int medals)
        {
            string medalsInsert;

            if (medals == 1)
            {
                medalsInsert = LanguageManager.Instance.GetTextValue("UserSettingsMedal");

                return " " + medalsInsert;
            }
            else
            {
                string medalsInsert2 = LanguageManager.Instance.GetTextValue("UserSettingsMedals");

                return " " + medalsInsert2;
            }
        }

        /// <summary>
        /// Same singular-for-one rule and leading space as tokenLocalisation, using the award keys.
        /// </summary>
        public string awardsLocalisation(int awards)
        {
            string awardsInsert;

            if (awards == 1)
            {
                awardsInsert = LanguageManager.Instance.GetTextValue("UserSettingsAward");

                return " " + awardsInsert;
            }
            else
            {
                string awardsInsert2 = LanguageManager.Instance.GetTextValue("UserSettingsAwards");

                return " " + awardsInsert2;
            }
        }

        /// <summary>
        /// Same singular-for-one rule as the other count helpers; the space is added once after the
        /// choice.
        /// </summary>
        public string followersLocalisation(int followers)
        {
            string followerInsert = string.Empty;

            if (followers == 1)
            {
                followerInsert = LanguageManager.Instance.GetTextValue("SettingsFollower");
            }
            else
            {
                followerInsert = LanguageManager.Instance.GetTextValue("SettingsFollowers");
            }

            return " " + followerInsert;
        }

        public string insertTokenLocalisation => LanguageManager.Instance.GetTextValue("ShapeExplorerInsertToken");

        public string collectLocalisation => LanguageManager.Instance.GetTextValue("ShapeExplorerCollect");

        public string logoutLocalisation => LanguageManager.Instance.GetTextValue("ButtonLogOut");

        public string loginLocalisation => LanguageManager.Instance.GetTextValue("ButtonLogIn");

        public string creatorSinceLocalisation => LanguageManager.Instance.GetTextValue("UserSettingsCreatorSince") + " ";

        /// <summary>
        /// Region only matters when useDev is off; dev always targets appServerAddressDebug with
        /// the configured protocol. Every path ends with a trailing slash so serviceUrl can be
        /// appended. Called from Awake after the config file is read, so development and region
        /// lines in config.txt take effect here.
        /// </summary>
        public void SetServerUrls(bool useHttp = false)
        {
            if (useDev)
            {
                m_sApplicationServerAddress = protocol + appServerAddressDebug + "/";
                activeWebServerAddress = webServerAddress;
            }
            else
            {
                if (activeRegion == EnuRegion.UAEStaging)
                {
                    m_sApplicationServerAddress = "https://app-staging.example/";
                    activeWebServerAddress = webServerAddress;
                }
                else if (activeRegion == EnuRegion.APIStaging)
                {
                    m_sApplicationServerAddress = "https://api-staging.example/";
                    activeWebServerAddress = webServerAddress;
                }
                else if (activeRegion == EnuRegion.UAE)
                {
                    m_sApplicationServerAddress = protocol + "regional-app.example/";
                    activeWebServerAddress = "https://regional-web.example";
                }
                else if (activeRegion == EnuRegion.Staging)
                {
                    m_sApplicationServerAddress = "https://app-staging.example/";
                    activeWebServerAddress = webServerAddress;
                }
                else
                {
                    m_sApplicationServerAddress = protocol + appServerAddressLive + "/";
                    activeWebServerAddress = webServerAddress;
                }
            }

            // The servers are reached on this machine (LocalServer's setting), never at the addresses above.
            m_sApplicationServerAddress = LocalServer.Redirect(m_sApplicationServerAddress);
            activeWebServerAddress = LocalServer.Redirect(activeWebServerAddress);

            //Make HTTP version of this address - some older phones can't do https
            m_sApplicationServerAddressHttp = m_sApplicationServerAddress.Replace("https://", "http://");

            //If HTTPS not supported or used just use HTTP address
            if (useDev || useHttp)
            {
                m_sApplicationServerAddress = m_sApplicationServerAddressHttp;
            }

            // Every query URL derives from this, so it must be rebuilt whenever the server address
            // changes.
            m_sServiceUrl = m_sApplicationServerAddress + serviceUrl;
            // The app-open URL carries the device and last-user values from PlayerPrefs, with -1
            // meaning none stored; the proxy flag is appended only when the old preference equals
            // 1.
            m_sUrlFirstConnection = m_sServiceUrl + "?method=AppOpen&version=" + appVersion + "&deviceId=" +
                                    UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier) + "&deviceModel=" +
                                    UnityWebRequest.EscapeURL(deviceModel)
                                    + "&lastUserId=" + PlayerPrefs.GetInt("UserID", -1).ToString() + "&lastUnlockCodeId=" + PlayerPrefs.GetInt("LastUnlockCodeId", -1).ToString()
                                    + "&wasInUAE=" + PlayerPrefs.GetInt("IsInUAE", 0).ToString()
                                    + (PlayerPrefs.GetInt("proxyEnabledDeprecated", 0) == 1 ? "&proxy=1" : "")
                                    ;
            // The connection test hits the same query string with the method swapped from AppOpen
            // to Ping.
            m_sUrlConnectionTest = m_sUrlFirstConnection.Replace("AppOpen", "Ping");

            // Runs on every call, so changing the server addresses also re-requests the characters
            // and re-initialises the unified HTTP client.
            AppGetMECharacters(gameObject);

            UnifiedHttpClient.Init();
        }
        
        #region Language
        
        /// <summary>
        /// Display names map to culture codes; any unrecognised name falls back to en-GB. Nothing
        /// happens when the code already matches the loaded culture, and the server is told only
        /// when a user is logged in.
        /// </summary>
        public void SetLanguageByName(string languageName)
        {
            // Built through ArabicFixer so it equals the exact label GetCurrentLanguageName
            // produces for ar-AE.
            string arabicLangName = "Arabic (" + ArabicSupport.ArabicFixer.Fix("العربية") + ")";
            string languageCode = EN_GB;
            
            if (languageName == "English (UK)")
            {
                languageCode = EN_GB;
            }
            else if (languageName == "English (US)")
            {
                languageCode = EN_US;
            }
            else if (languageName == "Chinese (Simplified) (中文)")
            {
                languageCode = "zh-CHS";
            }
            else if (languageName == "Chinese (Traditional) (中文)")
            {
                languageCode = "zh-HK";
            }
            else if (languageName == "Japanese(日本人)" || languageName == "Japanese (日本人)")
            {
                languageCode = "ja-JP";
            }
            else if (languageName == "Korean (한국인)")
            {
                languageCode = "ko-KR";
            }
            else if (languageName == "Persian (ف)")
            {
                languageCode = "fa-IR";
            }
            else if (languageName == arabicLangName)
            {
                languageCode = "ar-AE";
            }
            else if (languageName == "Ukrainian (українська)")
            {
                languageCode = "uk-UA";
            }
            else if (languageName == "Spanish (Española)")
            {
                languageCode = "es";
            }
            
            if (languageCode != LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
            {
                LanguageManager.Instance.ChangeLanguage(languageCode);
                if (IsLoggedIn)
                {
                    Instance.SetLanguage(languageCode, HandleSocialEvents.Instance.gameObject);
                }
            }
        }

        /// <summary>
        /// Inverse of SetLanguageByName; a loaded culture with no entry, such as one set elsewhere,
        /// yields an empty string.
        /// </summary>
        public string GetCurrentLanguageName()
        {
            string arabicLangName = "Arabic (" + ArabicSupport.ArabicFixer.Fix("العربية") + ")";
            
            switch (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
            {
                case EN_GB:
                    return "English (UK)";
                case EN_US:
                    return "English (US)";
                case "zh-CHS":
                    return "Chinese (Simplified) (中文)";
                case "zh-HK":
                    return "Chinese (Traditional) (中文)";
                case "ja-JP":
                    return "Japanese (日本人)";
                case "ko-KR":
                    return "Korean (한국인)";
                case "fa-IR":
                    return "Persian (ف)";
                case "uk-UA":
                    return "Ukrainian (українська)";
                case "es":
                    return "Spanish (Española)";
                case "ar-AE":
                    return arabicLangName;
            }

            return "";
        }

        #endregion

        /// <summary>
        /// Only lowercase hex GUIDs match; the first one in the URL is returned, or null when there
        /// is none.
        /// </summary>
        public string GetUIDFromURL(string url)
        {
            //50da55ba-71e9-4ad9-9068-9fa82f2075c2
            Match guidMatch = Regex.Match(url, @"[0-9a-f]{8}-([0-9a-f]{4}-){3}[0-9a-f]{12}");
            if (guidMatch.Success)
            {
                return guidMatch.Value;
            }

            return null;
        }

        public static bool IsEmail(string text)
        {
            Regex theEmailPattern = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
            return theEmailPattern.Match(text).Success;
        }

        #region Components With Testing / Upgrading Requirements

        #region Authentication

        /// <summary>
        /// Changes only the local copy; nothing is sent to the server from here.
        /// </summary>
        public void MakeFullMember()
        {
            localUserInfo.memberLevel = 1;
        }

        public void MakeNonMember()
        {
            localUserInfo.memberLevel = 0;
        }
        #endregion

        #endregion
        #region  Log, Error and Crash Handling

        /// <summary>
        /// Subscribed to Unity's log in OnEnable, so it sees every message but acts only on
        /// exceptions while online.
        /// </summary>
        void HandleLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception && m_bIsConnectedToInternet == true)
            {
                string lastExceptionDate = PlayerPrefs.GetString("LastExceptionDate");
                DateTime dtTest;
                int numExceptionsOnDay = PlayerPrefs.GetInt("NumExceptionsOnDay", 0);
                bool alreadySentAnException = false;

                // The window is measured as elapsed time from the stored timestamp, so Days == 0
                // means under 24 hours since the first exception of the window.
                if (DateTime.TryParse(lastExceptionDate, out dtTest))
                {
                    //If lastExceptionDate == today, set alreadySentAnException to true
                    if ((DateTime.Now - dtTest).Days == 0)
                    {
                        alreadySentAnException = true;
                    }
                }

                // No more than 5 exceptions a day
                if (alreadySentAnException == true && numExceptionsOnDay > 5)
                {
                    return;
                }

                // A new window restarts the count at 1 and stamps the current time.
                if (!alreadySentAnException)
                {
                    PlayerPrefs.SetString("LastExceptionDate", DateTime.Now.ToString());
                    PlayerPrefs.SetInt("NumExceptionsOnDay", 1);
                }
                else
                {
                    PlayerPrefs.SetInt("NumExceptionsOnDay", numExceptionsOnDay + 1);
                }


                string deviceDetails = "Device type: " + SystemInfo.deviceType.ToString() + " / name: " +
                                       SystemInfo.deviceName + " / model: " + deviceModel +
                                       " / operating system: " + SystemInfo.operatingSystem +
                                       " / Application.platform: " + Application.platform.ToString();

                string output_log_data = GetOutputLogData();

                EmailExceptionDetails(condition, deviceDetails, stackTrace, output_log_data, null, false);
            }
        }

        /// <summary>
        /// Returns the player log as Base64 so it can travel in a form field, or an empty string
        /// for generators, a missing file or three failed reads.
        /// </summary>
        public string GetOutputLogData()
        {
            if (isImageMaker)
            {
                Debug.Log("Skipping output log data as this is a generator");
                return "";
            }

            string filePath = "";
            string output_log_data = "";

            filePath = Application.persistentDataPath + "/Player.log";

            if (filePath != "")
            {
                FileInfo m_FileInfo = new FileInfo(filePath);
                if (m_FileInfo.Exists)
                {
                    FileStream m_pStream = null;

                    int nTries = 0;

                    while (nTries++ < 3)
                    {
                        try
                        {
                            // ReadWrite sharing is needed because Unity keeps the log open for
                            // writing while the game runs.
                            m_pStream = m_FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                            byte[] bytes = new byte[m_FileInfo.Length];
                            m_pStream.Read(bytes, 0, bytes.Length);
                            m_pStream.Close();

                            output_log_data = Convert.ToBase64String(bytes);
                            break;
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("Exception " + ex.Message);

                            // Short pause before retrying a read that clashed with the logger.
                            System.Threading.Thread.Sleep(10);
                        }
                        finally
                        {
                            if (m_pStream != null)
                                m_pStream.Close();
                        }
                    }
                }
            }

            return output_log_data;
        }

        #endregion

        [UsedImplicitly]
        public void OpenCyneRaOnDeviceStore()
        {
            // The store link is always the Windows one; only the China flag varies.
            var platformType = RuntimePlatform.WindowsPlayer;
            var chineseLanguageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("zh");
            var chinaRegion = activeRegion == EnuRegion.China || activeRegion == EnuRegion.ChinaStaging;
            // A Chinese UI language alone is enough to use the China store, even outside the China
            // regions.
            var isForChinaRegion = chineseLanguageCode || chinaRegion;

            ExternalLink.OpenDeviceStoreLink(platformType, isForChinaRegion);
        }
        
        /// <summary>
        /// Cached after the first scene search; Unity's overloaded null check makes a destroyed
        /// instance trigger a fresh search.
        /// </summary>
        public static SocialManager Instance
        {
            get
            {
                if (m_pInstance == null)
                {
                    m_pInstance = FindObjectOfType(typeof(SocialManager)) as SocialManager;
                }

                return m_pInstance;
            }
        }

        public static bool IsDefaultUser
        {
            get
            {
                return false;
            }
        }

        //If the app is connected to the internet, this function will return true.
        public static bool IsConnectedToInternet
        {
            get
            {
                return Instance.m_bIsConnectedToInternet;
            }
        }

        /// <summary>
        /// Order matters: defaults first so the registry can turn the web pipe off, the config file
        /// after the registry so its region wins, and SetServerUrls last so it sees the final
        /// region and dev flags.
        /// </summary>
        void Awake()
        {
            deviceModel = SystemInfo.deviceModel.ToString();
            operatingSystem = SystemInfo.operatingSystem;

            // A PIN saved earlier is loaded before the registry and config can replace it.
            if (PlayerPrefs.HasKey("TeacherPin"))
                teacherPIN = PlayerPrefs.GetString("TeacherPin");

            SetDefaultConnection();
            SetRegistrySettings();
            StartNetworking();
            SetTextConfigSettings();

            appVersion = "v" + Application.version;
            originalVersionText = "v" + Application.version;

            // StartCoroutine runs the coroutine up to its first yield at once, so appVersion
            // already has the build number when the title and URLs are built below.
            StartCoroutine(AppendVersionNumber());

            NativeWindowControl.SetTitle($"{Application.productName} {appVersion}");

            OnAppStarted?.Invoke();

            SetServerUrls(false);

            GUID_LENGTH = GenerateGUID().Length;

            m_nDefaultUserID = PlayerPrefs.GetInt("DefaultUserID_3DPrinting", 0);

            m_sApplicationName = "CyneRa";
            
            m_bShouldCensorGirlCharacter = PlayerPrefs.GetInt("ShouldCensor", 0) == 1 ? true : false;

            cultureRegion = EnuCultureRegion.USA;

            try
            {
                var info = new CultureInfo(GetUserDefaultLCID());
                // The euro symbol means Europe; a dollar with month-first short dates means USA;
                // everything else, including other dollar cultures, is treated as Australia or UK.
                if (info.NumberFormat.CurrencySymbol == "€")
                {
                    cultureRegion = EnuCultureRegion.Europe;
                }
                else if (info.NumberFormat.CurrencySymbol == "$" && info.DateTimeFormat.ShortDatePattern == "M/d/yyyy")
                {
                    cultureRegion = EnuCultureRegion.USA;
                }
                else
                {
                    cultureRegion = EnuCultureRegion.AustraliaOrUK;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to interpret culture id - exception " + ex.Message);
            }

            // The culture guess only chooses between UK and US English; the system language switch
            // below overrides both code and region for the listed languages.
            string langCode = EN_GB;
            if (cultureRegion == EnuCultureRegion.USA)
            {
                langCode = EN_US;
            }

            switch (Application.systemLanguage)
            {
                // China
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                {
                    langCode = "zh-CHS";
                    cultureRegion = EnuCultureRegion.China;
                    break;
                }
                case SystemLanguage.ChineseTraditional:
                {
                    langCode = "zh-HK";
                    cultureRegion = EnuCultureRegion.China;
                    break;
                }
                case SystemLanguage.Arabic:
                {
                    langCode = "ar-AE";
                    cultureRegion = EnuCultureRegion.UAE;
                    break;
                }
                case SystemLanguage.Ukrainian:
                {
                    langCode = "uk-UA";
                    cultureRegion = EnuCultureRegion.Europe;
                    break;
                }
                case SystemLanguage.Faroese:
                {
                    langCode = "fa-IR";
                    break;
                }
            }

            LanguageManager.Instance.ChangeLanguage(langCode);

            StartCoroutine(InternetConnectionManager());
        }
        
        /// <summary>
        /// Runs after every Awake, so LoginManager and ReferenceManagerSplash can be relied on
        /// here.
        /// </summary>
        void Start()
        {
            LoginManager.Instance.OnLanguageChanged(LanguageManager.Instance);

            // Only generators set their own asset root; China and China staging share one host,
            // staging has its own, and every other region uses the plain-HTTP host.
            if (isImageMaker)
            {
                if (activeRegion == EnuRegion.China)
                {
                    m_sAssetRootUrl = "https://assets-cn.example/assets/";
                }
                else if (activeRegion == EnuRegion.ChinaStaging)
                {
                    m_sAssetRootUrl = "https://assets-cn.example/assets/";
                }
                else if (activeRegion != EnuRegion.Staging)
                {
                    m_sAssetRootUrl = "http://files.example/assets/";
                }
                else
                {
                    m_sAssetRootUrl = "https://assets-staging.example/assets/";
                }
                m_sAssetRootUrl = LocalServer.Redirect(m_sAssetRootUrl);
            }
            
            SetWebpipeDeviceInfo();

            StagingServerIndicatorUI.InitUI(activeRegion, ReferenceManagerSplash.Instance.popupsCamera, isDevelopmentBuild, useDev, m_sApplicationServerAddress);
        }

        #region OAuth

        /// <summary>
        /// Returns the first active entry in list order, or null when none is active.
        /// </summary>
        public OAuthClass GetActiveOAuthClass()
        {
            foreach (OAuthClass aClass in oAuthClasses)
            {
                if (aClass.isActive)
                {
                    return aClass;
                }
            }
            return null;
        }

        #endregion

        #region

        /// <summary>
        /// userId is the key; the three lists are parallel and grow together, and a repeated id is
        /// ignored without updating its name or picture.
        /// </summary>
        public void AddUserToList(int userId, string username, string heroUrl)
        {
            if (!userList.userIds.Contains(userId))
            {
                userList.userIds.Add(userId);
                userList.usernames.Add(username);
                userList.heroUrls.Add(heroUrl);
            }
        }

        /// <summary>
        /// Always replaces userList with a new empty object first, so a missing file leaves an
        /// empty list rather than the previous one.
        /// </summary>
        public void LoadUserList()
        {
            userList = ScriptableObject.CreateInstance(typeof(UserList)) as UserList;

            FileInfo m_pFileInfo = new FileInfo(MakerAssets.PATH_USER_LIST + "userList.json");

            if (m_pFileInfo.Exists)
            {
                // The loaded data is checked before use, since the parallel lists in the file may
                // not line up.
                JsonUtility.FromJsonOverwrite(File.ReadAllText(MakerAssets.PATH_USER_LIST + "userList.json"), userList);

                userList.CheckDataIntegrity();
            }
        }

        /// <summary>
        /// Writes nothing when the user-list path is empty; otherwise creates the folder as needed
        /// and overwrites the file.
        /// </summary>
        public void SaveUserList()
        {
            if (!String.IsNullOrEmpty(MakerAssets.PATH_USER_LIST))
            {
                DirectoryInfo m_pDirInfo = new DirectoryInfo(MakerAssets.PATH_USER_LIST);

                if (!m_pDirInfo.Exists)
                {
                    m_pDirInfo.Create();
                }

                string sJsonString = JsonUtility.ToJson(userList);

                File.WriteAllText(MakerAssets.PATH_USER_LIST + "userList.json", sJsonString);
            }
        }

        /// <summary>
        /// Reads build_info.json from StreamingAssets when present, and uses "0000" when no build
        /// number is known, so "v1.2" becomes "v1.2.0000".
        /// </summary>
        private IEnumerator AppendVersionNumber()
        {
            var buildInfoPath = Application.streamingAssetsPath + "/build_info.json";

            if (File.Exists(buildInfoPath))
            {
                StaticSettings.buildInfo = JsonUtility.FromJson<BuildInfo>(File.ReadAllText(buildInfoPath));
            }
            
            if (string.IsNullOrEmpty(StaticSettings.buildInfo.buildNumber))
            {
                StaticSettings.buildInfo.buildNumber = "0000";
            }

            appVersion = appVersion + "." + StaticSettings.buildInfo.buildNumber;
            originalVersionText = originalVersionText + "." + StaticSettings.buildInfo.buildNumber;

            yield return null;
        }        
        
        /// <summary>
        /// Paired with OnDisable so HandleLog is registered once while enabled and never runs on a
        /// disabled manager.
        /// </summary>
        void OnEnable()
        {
            Application.logMessageReceived += HandleLog;
        }

        void OnDisable()
        {
            Application.logMessageReceived -= HandleLog;
        }
        
        /// <summary>
        /// Reads the PE header of the calling assembly: offset 60 holds the header position, and
        /// the link time sits 8 bytes past it as seconds since the Unix epoch in UTC, converted
        /// here to local time.
        /// </summary>
        DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.ToLocalTime();
            return dt;
        }
        
        /// <summary>
        /// Fetches a proxy auto-config file and keeps the first proxy it names; pacFileAddress is
        /// cleared first, so a timeout, error, abort or empty file leaves it empty.
        /// </summary>
        IEnumerator GetAddressFromPacFile(string proxyAddress)
        {
            pacFileAddress = "";

            WWW www = new WWW(proxyAddress);

            float timer = 0.0f;

            bool timedOut = false;
            while (!www.isDone && !m_bAbortConnectionTest)
            {
                // Don't allow TIMEOUT check if you select skip offline mode
                if (timer > 10.0f)
                {
                    timedOut = true;
                    break;
                }
                else
                {
                    timer += Time.deltaTime;
                }

                yield return null;
            }

            if (timedOut == false && www.error == null && www.bytesDownloaded > 0)
            {
                // The last PROXY return in the script is used; 14 is the length of the searched
                // text, so the substring starts at the address. For example, return "PROXY
                // host:8080; DIRECT" yields host:8080 after the split and quote removal.
                int nPACStart = www.text.LastIndexOf("return \"PROXY ");

                if (nPACStart >= 0)
                {
                    pacFileAddress = www.text.Substring(nPACStart + 14);
                    string[] pacTokens = pacFileAddress.Split(';');
                    if (pacTokens != null && pacTokens.Length > 0)
                        pacFileAddress = pacTokens[0].Replace("\"", "");
                }
            }

            www.Dispose();

        }

        /// <summary>
        /// Splits on colons with empty parts dropped and takes the first two; a prefix ending in
        /// '=' is stripped from the host, so "http=host:8080" gives host "host" and port "8080".
        /// Both outputs stay empty for an empty address.
        /// </summary>
        void GetHostAndPortFromAddress(string httpAddress, out string proxyHost, out string proxyPort)
        {
            proxyHost = "";
            proxyPort = "";

            string[] delimiters = new string[] { ":" };
            string[] tokens = httpAddress.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length == 0)
                return;

            proxyHost = tokens[0];
            if (proxyHost.Contains("="))
                proxyHost = proxyHost.Substring(proxyHost.IndexOf("=") + 1);

            if (tokens.Length > 1)
                proxyPort = tokens[1];

        }
        #endregion
    }
}
