/*
 * Holds the server addresses, account and session details and download tracking state used by
 * SocialManager, and decides how web requests are sent and where they go. SetDefaultConnection
 * chooses the transport. SetRegistrySettings and SetTextConfigSettings then apply machine-level
 * overrides for region, teacher PIN, transport, development server and simulated offline failures.
 * SetDefaultConnection assigns usingNativeRequest unconditionally, so it must run before the
 * registry read, or the DisableWebPipe override is lost. Both readers write activeRegion, and
 * whichever runs last decides it. The query methods at the end build form posts and hand them to
 * the PerformQuery coroutine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.IO;

using Newtonsoft.Json;
using GardaZo;
using Debug = UnityEngine.Debug;
using CyneRa;
using CyneRa.Common;
using CyneRa.Utilities;
using Microsoft.Win32;
using SmartLocalization;

namespace CyneRa.Legacy
{

	public partial class SocialManager : MonoBehaviour {

    public WebPipeClient webPipe = new WebPipeClient();
    List<object> uploadRequests = new List<object>();

		[UnityEngine.Tooltip("EDITOR ONLY | Design UID used to test the generator on play")]
		public List<string> designsToTest = new List<string>();
		public bool doVoxelExport = true;

		[Space(20)]
		[Header("~ Dev Build Options ~")]
		public string serviceUrl = "gateway.php";			// serviceUrl used only if this is a debug build

		[Range(1,100)]
		public float simulatedOfflineFailChance = 100f;

		[Space(20)]
		[Header("~ External Web Links ~")]
        public string appServerAddressLive = "3d.appserver.example";			// Release.
		public string appServerAddressDebug = "203.0.113.10";		// Live production network development testing.
		public string webServerAddress = "https://www.website.example";			// This is a constant, just for linking to the Gallery on default private window
		public string protocol = "https://";							// Communication method to the above addresses.
		public string m_sApplicationServerAddress = "";
		string m_sApplicationServerAddressHttp = "";
		public string m_sAssetRootUrl = "";
		public string m_sServiceUrl = "";
		public string m_sUrlFirstConnection = "";
		public string m_sUrlConnectionTest = "";
        [UnityEngine.Tooltip("Address for webserver, but also just the base URL for our website for links to it.")]
		public string activeWebServerAddress = "";

		[Space(20)]
		[Header("~ App Information ~")]
		public string appVersion = "";
		public string originalVersionText = "";
		public string buildNumber = "";

		[Space(20)]
		string lastQuery = "";
		string lastResponse = "";
		MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
		RNGCryptoServiceProvider randGenerator = new RNGCryptoServiceProvider();

		[HideInInspector]
		public string m_sEmail = "";
		[HideInInspector]
		public string m_sUsername = "";
		[HideInInspector]
		public string m_sUserPictureUrl = "";
		[HideInInspector]
		public string m_sPassword = "";
		[HideInInspector]
		public string m_sPasswordClear = "";
		[HideInInspector]
		public string m_sSessionToken = "";
		[HideInInspector]
		public string m_sClientSessionToken = "";
		[HideInInspector]
		public string userEmail = "";			// This is a display only field for the user. Do not use, except for entered by text. Cynera doesn't require the user to create an email address.
		[HideInInspector]
		public List<OAuthClass> oAuthClasses = new List<OAuthClass>();
		[HideInInspector]
		public int curriculum = 1;
		[HideInInspector]
		public List<int> waitingMissions = new List<int>();
		[HideInInspector]
		public string oAuthService = string.Empty;
		[HideInInspector]
		public string oAuthUIDRef = string.Empty;
		[HideInInspector]
		public string userLinkedOAuthService = string.Empty;
		[HideInInspector]
		public string polarAccessToken = string.Empty;

		[HideInInspector]
		public string m_sGroupUsername = "";
		[HideInInspector]
		public string m_sGroupPassword = "";
		[HideInInspector]
		public EnuPolicyScope m_eSharingPolicy = EnuPolicyScope.Worldwide;
		[HideInInspector]
		public EnuPolicyScope m_eViewingPolicy = EnuPolicyScope.Worldwide;

		[Header("~ Censorship Settings ~")]
		public bool m_bShouldCensorGirlCharacter = true;   // PLA-1135: Censorship of Kante hero image.

		[HideInInspector]
		public bool _useWWW = true;
		public string pacFileAddress = "";
		public int m_nTestExistingInternetConnectionInterval = 30;
		public int m_nTestMissingInternetConnectionInterval = 5;
		public List<RequestWithImage> tempImages = new List<RequestWithImage>();
		/// <summary>
		/// Stores each texture upon download.
		/// </summary>
		public Dictionary<string, Texture2D> m_dRequestedTextures = new Dictionary<string, Texture2D>();
		List<ReplyToProcess> _repliesPending = new List<ReplyToProcess>();
		public Dictionary<string, string> imageUploads = new Dictionary<string, string>();
		string exceptionCondition = "";
		string exceptionStack = "";   // to send to server log
		List<string> _fetchingPictureUrls = new List<string>();				// picture urls that are currently being fetched
		Dictionary<string, float> _fetchingTimeouts = new Dictionary<string, float>();				// picture urls that are currently being fetched
		List<object> _activeMeshDownloads = new List<object>();
		List<object> _activeFileDownloads = new List<object>();
		int allowedErrorAttempts = 1;
		float largeUploadTimeout = 3600f;

		/// <summary>
		/// This runs as fire-and-forget, so callers cannot await it and must poll request.isDone.
		/// The helper's string flags are copied onto the request: error stays null when "status" is
		/// "true" and otherwise holds the "exp" text.
		/// </summary>
		public static async void DownloadFileUnifiedHttpAsync(string requestUri, string filePath, UnifiedHttpRequest request)
    {
        Dictionary<string, string> returnData = await UnifiedHttpClient.DownloadToFileAsync(requestUri, filePath);
        request.error = (returnData["status"] == "true" ? null : returnData["exp"]);
        request.isDone = returnData["isDone"] == "true";
    }

		/// <summary>
		/// Builds a display label for the active transport, and the unified client takes
		/// precedence. With both usingNativeRequest and usingUnifiedHttpClient true, the result is
		/// "Unified HttpClient". With neither set, it is "Unity WWW".
		/// </summary>
		string GetCurrentConnection()
		{
			string toReturn = usingNativeRequest ? "Native Web Request" : "Unity WWW";
			toReturn = usingUnifiedHttpClient ? "Unified HttpClient" : toReturn;
			return toReturn;
		}

		/// <summary>
		/// Resets to the default transport: the unified client is off, and the native web pipe is
		/// on only on Windows and only when this is not the image maker.
		/// </summary>
		void SetDefaultConnection()
		{
			usingUnifiedHttpClient = false;
			// The web pipe is a Windows helper program (StreamingAssets\\CyneRaWebPipe*.exe): elsewhere requests go through WWW.
			usingNativeRequest = !isImageMaker && OperatingSystem.IsWindows();
		}

		/// <summary>
		/// Values are lowercased before they are compared, so "UAE" and "uae" both match. An absent
		/// or unrecognised Region leaves activeRegion as it was; the text config instead resets it
		/// to Unspecified.
		/// </summary>
		void SetRegistrySettings()
		{
			RegistryKey key = Registry.LocalMachine?.OpenSubKey(@"Software\CyneRa\CyneRa"); // no registry off Windows: no key
			if (key != null)
			{
				var value = key.GetValue("Region");
				if (value != null && value.ToString().ToLower() == "uae")
				{
					activeRegion = EnuRegion.UAE;
				}
				else if (value != null && value.ToString().ToLower() == "uaestaging")
				{
					activeRegion = EnuRegion.UAEStaging;
				}
				else if (value != null && value.ToString().ToLower() == "apistaging")
				{
					activeRegion = EnuRegion.APIStaging;
				}
				else if (value != null && value.ToString().ToLower() == "staging")
				{
					activeRegion = EnuRegion.Staging;
				}
				else if (value != null && value.ToString().ToLower() == "usa")
				{
					activeRegion = EnuRegion.USA;
				}

				value = key.GetValue("TeacherPIN");
				if (value != null)
				{
					string pin = value.ToString();
					var date = key.GetValue("TeacherPINDate");
					// A stored PIN is applied only when its date is stored as well, and
					// UpdateTeacherPinIfNewer gets both as strings to decide whether the PIN
					// replaces the current one.
					if (date != null)
					{
						UpdateTeacherPinIfNewer(pin, date.ToString());
					}
				}

				value = key.GetValue("DisableWebPipe");
				// Only the value 1 turns the pipe off. This overrides the Windows default chosen
				// in SetDefaultConnection, so it has to run after that method.
				if(value != null && (int)value == 1)
				{
          Debug.Log("Disabling web pipe due to registry key DisableWebPipe");
					usingNativeRequest = false;
				}
				key.Close();
			}
			else
			{
        Debug.Log("No registry key found");
			}
		}

		void SetTextConfigSettings()
		{
			// The file is chosen by precedence, and the later checks win. The default is the copy
			// in StreamingAssets. A development copy two folders above the data folder replaces
			// it, and a copy in persistentDataPath replaces both. If the chosen path does not
			// exist, nothing is changed.
			string configPath = Application.streamingAssetsPath + "/config.txt";
			if (File.Exists(Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "config.txt"))
			{
				// Development config redirect to the data folder
				configPath = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "config.txt";
			}

			if (File.Exists(Application.persistentDataPath + "/config.txt"))
			{
				configPath = Application.persistentDataPath + "/config.txt";
			}

			if (File.Exists(configPath))
			{
				string[] configLines = File.ReadAllLines(configPath);
				for (int i = 0; i < configLines.Length; i++)
				{
					if (configLines[i].TrimStart().StartsWith("//"))
					{
						// Ignore this property, it has been commented out.
						continue;
					}

					// Lines without a colon are skipped. Property names are matched
					// case-insensitively, but values keep their case unless a branch lowercases
					// them.
					if (configLines[i].Contains(":"))
					{
						// Everything after the first colon is kept, so "queueurl:
						// host:8080" yields "host:8080".
						string property = configLines[i].Split(':')[0].Trim().ToLower();
						string value = configLines[i].Substring(configLines[i].IndexOf(':') + 1).Trim();
						// The region sets the curriculum as well: the China variants get 5, UAE,
						// UAEStaging and APIStaging get 4, and Staging and USA get 1. Any other
						// value resets the region to Unspecified with curriculum 1.
						if (property == "region")
						{
							if (value.ToLower() == "china")
							{
								activeRegion = EnuRegion.China;
								curriculum = 5;
							}
							else if (value.ToLower() == "chinastaging")
							{
								activeRegion = EnuRegion.ChinaStaging;
								curriculum = 5;
							}
							else if (value.ToLower() == "uae")
							{
								activeRegion = EnuRegion.UAE;
								curriculum = 4;
							}
							else if (value.ToLower() == "uaestaging")
							{
								activeRegion = EnuRegion.UAEStaging;
								curriculum = 4;
							}
							else if (value.ToLower() == "apistaging")
							{
								activeRegion = EnuRegion.APIStaging;
								curriculum = 4;
							}
							else if (value.ToLower() == "staging")
							{
								activeRegion = EnuRegion.Staging;
								curriculum = 1;
							}
							else if (value.ToLower() == "usa")
							{
								activeRegion = EnuRegion.USA;
								curriculum = 1;
							}
							else
							{
								activeRegion = EnuRegion.Unspecified;
								curriculum = 1;
							}
							Debug.Log("Region set " + activeRegion.ToString() + " from config file value " + value);
						}
						else if (property == "queuesas")
						{
							// decode it
							queueSas = Encoding.UTF8.GetString(System.Convert.FromBase64String(value));
						}
						else if (property == "queueurl")
						{
							queueUrl = "https://" + value + "/";
							Debug.Log("Queue URL set to " + queueUrl);
						}
						else if (property == "teacherpin")
						{
							teacherPIN = value;
							// The PIN is uppercased before hashing and the hash is uppercased too,
							// so "ab12" and "AB12" store the same value, and the plain PIN is not
							// kept.
							teacherPIN = GetMd5Hash(teacherPIN.ToUpper()).ToUpper();
							Debug.Log("Teacher PIN set");
						}
						else if (property == "connection")
						{
							// "unified" and "unity" both set _useWWW and differ only in the
							// unified flag. Any other value leaves all transport settings
							// unchanged, and none of them touches usingNativeRequest.
							if (value.ToLower() == "unified")
							{
								_useWWW = true;
								usingUnifiedHttpClient = true;
							}
							if (value.ToLower() == "unity")
							{
								_useWWW = true;
								usingUnifiedHttpClient = false;
							}
						}
						else if (property == "development")
						{
							// The key's presence alone enables development mode. A non-empty value
							// also replaces the debug server address, lowercased.
							useDev = true;
							isDevelopmentBuild = true;
							if (!string.IsNullOrEmpty(value))
							{
								appServerAddressDebug = value.ToLower();
							}
						}
						else if (property == "simulated_offline")
						{
							// Expected form is "scenario/percent". For example, "proxy/25" selects
							// ProxyFails with a 25 percent chance. An unknown scenario selects
							// None, and a non-integer rate sets the chance to 0.
							var failScenario = value.Split('/')[0].Trim();
							var failRate = value.Split('/')[1].Trim();

							switch (failScenario.ToLower())
							{
								case "both":
									simulatedOfflineType = SimluatedOfflineType.BothFail;
									break;
								case "connection_manager":
									simulatedOfflineType = SimluatedOfflineType.ConnectionManagerFails;
									break;
								case "perform_query":
									simulatedOfflineType = SimluatedOfflineType.PerformQueryFails;
									break;
								case "proxy":
									simulatedOfflineType = SimluatedOfflineType.ProxyFails;
									break;
								default:
									simulatedOfflineType = SimluatedOfflineType.None;
									break;
							}

							int percent;
							if (int.TryParse(failRate, out percent))
							{
								simulatedOfflineFailChance = (float)percent;
							}
							else
							{
								simulatedOfflineFailChance = 0;
							}
						}
					}
				}
			}
			else
			{
				Debug.Log("Config file not found at: " + configPath);
			}
		}

		public void GetMissingMeshes_Callback(bool bInGroups, string sDesignUID, string sMissingIDs)
		{
			// Requests made while bInGroups is true are dropped entirely, not deferred, so the
			// caller gets no query for them.
			if (bInGroups)
			{
				//don't want these perform queries to complete in groups as they are quite time consuming
				return;
			}

			WWWForm form = new WWWForm();
			form.AddField("DesignUID", sDesignUID);
			form.AddField("MeshIDs", sMissingIDs);
			form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			form.AddField("version", appVersion);
			form.AddField("method", "GetMissingMeshesCallBack");
			// The design UID travels both in the form and as the final PerformQuery argument. The
			// value 180 is raised to 100000 while ProductCreator.saveDefaultMeshData is set.
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetMissingMeshes", null, ProductCreator.saveDefaultMeshData ? 100000 : 180, 3, sDesignUID));
		}

		[Obsolete("All users now have advanced by default, so this call is not required.")]
		public void GetAdvanceModularPrivilegeStatus(GameObject pReceiver)
		{
			// Posts the user ID under the CheckAdvancedAccess method and passes pReceiver to
			// PerformQuery along with the query name.
			WWWForm form = new WWWForm();
			form.AddField("user_id", m_nUserID);
			form.AddField("method", "CheckAdvancedAccess");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "CheckAdvancedAccess", pReceiver, 20f, 3));
		}
	}

}
