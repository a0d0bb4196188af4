/*
 * Builds and posts the user, account and reporting requests of SocialManager to one service URL.
 * Each public method fills a WWWForm with its parameters and a "method" field, then starts the
 * PerformQuery coroutine with m_sServiceUrl, the form, a query name and the receiver GameObject.
 * Most authenticated calls share one credential block: m_sUsername, a "password" field holding the
 * raw m_sSessionToken, and a token from GetToken(false). LoginUser sets the session state the
 * other calls read, and LoginUser and LogoutUser both raise m_bLoggingInOutInProgress. No method
 * returns a value, so results reach the caller only through PerformQuery and the receiver.
 */
using UnityEngine;
using UnityEngine.Networking;

using System.Security.Cryptography;
using SmartLocalization;

using CyneRa;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace CyneRa.Legacy
{ 
	public partial class SocialManager : MonoBehaviour
	{
		/// <summary>
		/// Registers a device token for notifications. It uses the shared credential block and adds
		/// user_id only when m_bIsLoggedIn is set, so a logged-out call still posts username,
		/// session token and device token.
		/// </summary>
		public void AddNotificationDeviceToken(string sDeviceToken, GameObject pReceiver)
		{
			// GetToken(false) is the variant used by every call here except LoginUser, which
			// passes true and stores the result in m_sClientSessionToken.
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("deviceToken", sDeviceToken);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "AddNotificationDeviceToken");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddNotificationDeviceToken", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts a notification addressed to the userId argument, not to m_nUserID. The form
		/// carries no username, password or token fields, unlike most requests in this class.
		/// </summary>
		public void AddNotificationForUser(string notificationType, int userId, string notificationText, string notificationTextArgument, string targetId, string icon_url, string message, string message_argument, bool isLocalized, GameObject pReceiver = null)
		{
			WWWForm form = new WWWForm();

			form.AddField("type_of", notificationType);
			form.AddField("user_id", userId);
			form.AddField("text", notificationText);
			form.AddField("text_argument", notificationTextArgument);
			form.AddField("target_id", targetId);
			form.AddField("icon_url", icon_url);
			form.AddField("message", message);
			form.AddField("message_argument", message_argument);

			// is_localized is added only when true; when false the field is left out rather than
			// sent as 0.
			if (isLocalized)
			{
				form.AddField("is_localized", 1);
			}

			form.AddField("method", "AddNotificationForUser");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddNotificationForUser", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts a login in one of two credential modes, chosen by sUserName. A non-empty name gets
		/// a fresh client session token from GetToken(true) and a password of GetMd5Hash(client
		/// token + stored or override password). An empty name with both stored tokens non-empty
		/// logs in by user_id with GetMd5Hash(client token + session token) and useToken=1. With an
		/// empty name and either token empty, the form carries no credentials, yet the request is
		/// still sent.
		/// </summary>
		public void LoginUser(string sUserName, GameObject pReceiver, string sGroupLoginUsername = null, string clearPassword = "", string overridePassword = "", bool setUsername = true)
		{
			WWWForm form = new WWWForm();

			if (sUserName != "")
			{
				// With setUsername false the stored m_sUsername stays as it was, but the form
				// below still posts the sUserName argument.
				if (setUsername)
				{
					m_sUsername = sUserName;
				}

				m_sClientSessionToken = GetToken(true);
				string password = "";
				// An empty overridePassword selects the stored m_sPassword; for example
				// overridePassword "abc" hashes the new client token followed by "abc" instead.
				if (overridePassword == "")
				{
					password = GetMd5Hash(m_sClientSessionToken + m_sPassword);
				}
				else
				{
					password = GetMd5Hash(m_sClientSessionToken + overridePassword);
				}

				form.AddField("username", sUserName);
				form.AddField("password", password);

				if (sGroupLoginUsername != null)
				{
					form.AddField("groupUsername", sGroupLoginUsername);
				}
			}
			else if (m_sClientSessionToken != "" && m_sSessionToken != "")
			{
				// Try to log in with Client Session Token and Main Session Token.
				string password = GetMd5Hash(m_sClientSessionToken + m_sSessionToken);
				form.AddField("user_id", m_nUserID);
				form.AddField("password", password);
				form.AddField("useToken", 1);
			}

			// A forcedCompetitionId of -1 means no forced competition, so the field is omitted.
			if (Competition.Instance.forcedCompetitionId != -1)
			{
				form.AddField("forcedCompId", Competition.Instance.forcedCompetitionId);
			}

			// clearPassword defaults to "" and is posted only when a caller supplies one,
			// alongside the hashed password.
			if (clearPassword != string.Empty)
            {
				form.AddField("clearPassword", clearPassword);
            }
			form.AddField("version", appVersion);
			form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

			// The four device fields are passed through UnityWebRequest.EscapeURL before being
			// added to the form.
			form.AddField("deviceType", UnityWebRequest.EscapeURL(SystemInfo.deviceType.ToString()));
			form.AddField("deviceModel", UnityWebRequest.EscapeURL(deviceModel));
			form.AddField("deviceOS", UnityWebRequest.EscapeURL(SystemInfo.operatingSystem));
			form.AddField("deviceId", UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier));
			// In the token branch this is the client session token stored from an earlier login,
			// since only the named branch regenerates it.
			form.AddField("token", m_sClientSessionToken);
			form.AddField("method", "LoginUser");

			// The IgnoreHTTPS PlayerPrefs key must equal exactly 1 to add the flag; a missing key
			// reads as 0.
			if (PlayerPrefs.GetInt("IgnoreHTTPS", 0) == 1)
			{
				form.AddField("ignoreHTTPS", 1);
			}

			// Login-in-progress is flagged and runInBackground enabled before the coroutine
			// starts. PerformQuery here receives 60.0f and 0 instead of the 20.0f and 3 that most
			// calls use.
			m_bLoggingInOutInProgress = true;
			Application.runInBackground = true;

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "LoginUser", pReceiver, 60.0f, 0));
		}

		/// <summary>
		/// Posts a logout. Unlike the other authenticated calls, its password field is
		/// GetMd5Hash(token + m_sSessionToken) rather than the raw session token.
		/// </summary>
		public void LogoutUser(GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = GetMd5Hash(token + m_sSessionToken);

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);
			form.AddField("method", "LogoutUser");

			m_bLoggingInOutInProgress = true;
			Application.runInBackground = true;

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "LogoutUser", pReceiver, 20.0f, 3));
		}
		
		/// <summary>
		/// Sends exception details only when the user has opted in: a missing "sendExceptions" key
		/// or a value of 0 returns at once, and forceSend does not override this check.
		/// </summary>
		public void EmailExceptionDetails(string condition, string deviceInfo, string stackTrace, string encodedLogFile, GameObject pReceiver, bool forceSend = false)
		{
			if (PlayerPrefs.HasKey("sendExceptions") == false || PlayerPrefs.GetInt("sendExceptions") == 0)
			{
				return;
			}

			// lastQuery and lastResponse are appended to the trace, each set off by a blank line,
			// so the report carries the most recent request and reply.
			stackTrace = stackTrace + "\n\n" + lastQuery + "\n\n" + lastResponse;

			WWWForm form = new WWWForm();

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("device_info", deviceInfo);
			form.AddField("condition", condition);
			form.AddField("stack_trace", stackTrace);

			if (encodedLogFile != "")
			{
			    // && binds tighter than ||, so the log is attached when forceSend is true or when
			    // "sendExceptionLogs" exists and is non-zero. An empty encodedLogFile is never
			    // attached.
			    if (forceSend || PlayerPrefs.HasKey("sendExceptionLogs") && PlayerPrefs.GetInt("sendExceptionLogs") != 0)
			    {
				    form.AddField("output_log", encodedLogFile);
			    }
			}

			form.AddField("method", "EmailExceptionDetails");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "EmailExceptionDetails", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts crash data without any opt-in check or credentials, adding user_id only when
		/// logged in.
		/// </summary>
		public void EmailCrashReport(string deviceInfo, string data, bool isEncoded, GameObject pReceiver, bool isWebpipeLog = false)
		{
			WWWForm form = new WWWForm();

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("device_info", deviceInfo);
			form.AddField("output_data", data);
			// bool.ToString() posts "True" or "False" here, while most flags in this class post 1
			// or 0.
			form.AddField("is_encoded", isEncoded.ToString());
			form.AddField("method", "EmailCrashReport");

			if (isWebpipeLog)
			{
				// is_webpipe is posted only when set, with the string "True".
				form.AddField("is_webpipe", true.ToString());
			}

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "EmailCrashReport", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts a user question or feedback with the stored m_sEmail as reply address, using the
		/// shared credential block and optional flags.
		/// </summary>
		public void EmailUserQuestion(string question, string deviceInfo, string encodedLogFile = "", bool isFeedback = false, GameObject pReceiver = null, string expMessage = null, bool isPrintshop = false)
		{			
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("question", question);

			// exception is skipped for both null and empty expMessage.
			if (!string.IsNullOrEmpty(expMessage))
			{
				form.AddField("exception", expMessage);
			}

			if (isPrintshop)
			{
				form.AddField("printshop", 1);
			}

			form.AddField("email_address", m_sEmail);
			form.AddField("device_info", deviceInfo);

			if (isFeedback)
			{
				form.AddField("feedback", 1);
			}

			// A non-empty log adds logFile=1 together with the output_log data.
			if (encodedLogFile != "")
			{
				form.AddField("logFile", 1);
				form.AddField("output_log", encodedLogFile);
			}

			form.AddField("method", "EmailUserQuestion");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "EmailUserQuestion", pReceiver, 20.0f, 3));
		}

		public void GetTextToSpeech(string shortCode, string text, string languageCode, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("shortCode", shortCode);
			form.AddField("text", text);
			form.AddField("languageCode", languageCode);
			form.AddField("method", "GetTextToSpeech");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetTextToSpeech", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Uploads raw mesh bytes as a binary form part named "stl_data", with filename as both a
		/// text field and the part's file name. PerformQuery gets 60.0f here in place of the usual
		/// 20.0f.
		/// </summary>
		public void UploadMeshForValidation(string filename, byte[] fileData, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("filename", filename);
			form.AddBinaryData("stl_data", fileData, filename);
			form.AddField("method", "UploadMeshForValidation");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "UploadMeshForValidation", pReceiver, 60.0f, 3));
		}

		/// <summary>
		/// Posts only the method field, with no credentials or user id.
		/// </summary>
		public void GetBuyOptions(GameObject pReceiver)
		{
			WWWForm form = new WWWForm();
			
			form.AddField("method", "GetBuyOptions");
			
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetBuyOptions", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Updates display name and description through the SetUserInfo method; SetProfileSettings,
		/// SetStudentInfo and SetNonStudentInfo post the same method name with an option field.
		/// </summary>
		public void SetUserInfo(string sDisplayName, string sDescription, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("DisplayName", sDisplayName);
			form.AddField("Description", sDescription);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "SetUserInfo");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetUserInfo", pReceiver, 20.0f, 3));
		}

		public void SetOnboardingStep(int step, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("step", step);
			form.AddField("method", "SetOnboardingStep");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetOnboardingStep", pReceiver, 20.0f, 3));
		}

		public void SetUserCurriculum(int curriculum, GameObject pReceiver)
        {
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("curriculum", curriculum);
			form.AddField("method", "SetUserCurriculum");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetUserCurriculum", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts method SetUserInfo with option 3 and only a description. PerformQuery gets
		/// "SetProfileSettings" as its query name, so the query name differs from the form's method
		/// field.
		/// </summary>
		public void SetProfileSettings(string sDescription, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("option", 3);
			form.AddField("Description", sDescription);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "SetUserInfo");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetProfileSettings", pReceiver, 20.0f, 3));
		}

		public void SendMemberEmail(string sEmail, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("Email", sEmail);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "SendMemberEmail");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendMemberEmail", pReceiver, 20.0f, 3));
		}
		
		/// <summary>
		/// Posts user_id unconditionally, unlike the calls that check m_bIsLoggedIn, and adds
		/// ParentToken only when it is not empty.
		/// </summary>
		public void SendParentPIN(string parentToken, string parentPIN, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("user_id", m_nUserID);

			if (parentToken != "")
			{
				form.AddField("ParentToken", parentToken);
			}
			
			form.AddField("ParentPIN", parentPIN);

			form.AddField("method", "SendParentPIN");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendParentPIN", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// All three permissions are always posted as 1 or 0, so a false value is sent explicitly
		/// instead of being omitted.
		/// </summary>
		public void SetParentPermissions(string parentPIN, bool allowViewing, bool allowSharing, bool allowComments, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("user_id", m_nUserID);

			form.AddField("ParentPIN", parentPIN);
			form.AddField("AllowViewing", allowViewing ? 1 : 0);
			form.AddField("AllowSharing", allowSharing ? 1 : 0);
			form.AddField("AllowComments", allowComments ? 1 : 0);

			form.AddField("method", "SetParentPermissions");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetParentPermissions", pReceiver, 20.0f, 3));
		}

		public void GetParentPermissions(GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("user_id", m_nUserID);

			form.AddField("method", "GetParentPermissions");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetParentPermissions", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Carries only the credential block and method, with no user_id.
		/// </summary>
		public void IncrementStlDownloads(GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);
			form.AddField("method", "IncrementStlDownloads");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "IncrementStlDownloads", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts competition and design ids with credentials but no user_id.
		/// </summary>
		public void FetchCompetitionEntryDescription(int cId, string design_id, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("competition_id", cId);
			form.AddField("design_id", design_id);
			form.AddField("method", "FetchCompetitionEntryDescription");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "FetchCompetitionEntryDescription", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// id_to_replace is always posted, as "" by default; not_finalized is added only when true.
		/// </summary>
		public void SubmitDesignToCompetition(int cId, string design_id, string submission_description, string age_group, bool notFinalized, GameObject pReceiver, string id_to_replace = "")
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("competition_id", cId);
			form.AddField("design_id", design_id);
			form.AddField("description", submission_description);
			form.AddField("age_group", age_group);
			form.AddField("id_to_replace", id_to_replace);
			if (notFinalized)
			{
				form.AddField("not_finalized", 1);
			}
			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "SubmitDesignToCompetition");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SubmitDesignToCompetition", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// num_to_return passes entryCount through unchanged.
		/// </summary>
		public void GetCompetitionEntries(int cId, int entryCount, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("competition_id", cId);
			form.AddField("num_to_return", entryCount);

			form.AddField("method", "GetCompetitionEntries");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetCompetitionEntries", pReceiver, 20.0f, 3));
		}

		public void GetDesignCompetitionStatus(string designUID, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("design_id", designUID);

			form.AddField("method", "GetDesignCompetitionStatus");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignCompetitionStatus", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts the design id and limit under the method name "GetDesignHeirarchy", spelled as
		/// here.
		/// </summary>
		public void GetDesignHeirarchy(string designUid, int limit, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("designUid", designUid);

			form.AddField("limit", limit);

			form.AddField("method", "GetDesignHeirarchy");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignHeirarchy", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts method SetUserInfo with option 1, sending new password, display name, category id,
		/// the current language and appVersion. PerformQuery receives "SetStudentInfo" as its query
		/// name.
		/// </summary>
		public void SetStudentInfo(string sNewPassword, string sFullName, int nCategoryID, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("newPassword", sNewPassword);
			form.AddField("option", 1);

			form.AddField("DisplayName", sFullName);
			form.AddField("CategoryUID", nCategoryID);
			form.AddField("language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("version", appVersion);
			form.AddField("method", "SetUserInfo");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetStudentInfo", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts method SetUserInfo with option 2, sending new password, email and school name.
		/// PerformQuery receives "SetNonStudentInfo" as its query name.
		/// </summary>
		public void SetNonStudentInfo(string sNewPassword, string sEmail, string schoolName, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("newPassword", sNewPassword);
			form.AddField("option", 2);

			form.AddField("Email", sEmail);
			form.AddField("schoolName", schoolName);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "SetUserInfo");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetNonStudentInfo", pReceiver, 20.0f, 3));
		}

		public void UserHasLevelledUp(GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "UserHasLevelledUp");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserHasLevelledUp", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// pointsValue defaults to -1, which omits the field; any other value, 0 included, is
		/// posted. silent adds silent=1, and user_id is always sent.
		/// </summary>
		public void AwardPoints(string completionName, GameObject pReceiver = null, bool silent = false, int pointsValue = -1)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("user_id", m_nUserID);

			if (pointsValue != -1)
			{
				form.AddField("pointsValue", pointsValue);
			}

			if (silent)
			{
				form.AddField("silent", 1);
			}

			form.AddField("completionName", completionName);
			
			form.AddField("method", "AwardPoints");
			
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "AwardPoints", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts a token count with an unconditional user_id; RemoveTokensFromTeacherGroup below
		/// builds the same form and differs only in its method name.
		/// </summary>
		public void AwardTokens(int tokens, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("user_id", m_nUserID);

			form.AddField("tokens", tokens);

			form.AddField("method", "AwardTokens");
			
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "AwardTokens", pReceiver, 20.0f, 3));
		}

		public void RemoveTokensFromTeacherGroup(int tokens, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("user_id", m_nUserID);

			form.AddField("tokens", tokens);

			form.AddField("method", "RemoveTokensFromTeacherGroup");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "RemoveTokensFromTeacherGroup", pReceiver, 20.0f, 3));
		}

		public void UserCompletedTutorial(string tutorialName, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("tutorialName", tutorialName);

			form.AddField("method", "UserCompletedTutorial");
			
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserCompletedTutorial", pReceiver, 20.0f, 3));
		}

		public void UserCreatedFirstDesign(GameObject pReceiver = null)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "UserCreatedFirstDesign");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserCreatedFirstDesign", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts a named completion plus a design id; user_id is sent whether or not m_bIsLoggedIn
		/// is set.
		/// </summary>
		public void AddUserCompletionByName(string completionName, string designUID, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			form.AddField("user_id", m_nUserID);

			form.AddField("completionName", completionName);

			form.AddField("method", "AddUserCompletionByName");
			form.AddField("designUID", designUID);
			
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddUserCompletionByName", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Posts video type, id and watched seconds with the shared credential block.
		/// </summary>
		public void UserPlayedVideo(string videoType, int videoID, int watchedSeconds, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "UserPlayedVideo");
			form.AddField("videoType", videoType);
			form.AddField("videoID", videoID);
			form.AddField("watchedSeconds", watchedSeconds);
			
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserPlayedVideo", pReceiver, 20.0f, 3));
		}

		public void UserEditingDesign(bool duplicated, GameObject pReceiver = null)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			// duplicated is always sent as 1 or 0, so the server sees 0 when the flag is false.
			form.AddField("duplicated", (duplicated) ? 1 : 0);
			form.AddField("method", "UserEditingDesign");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserEditingDesign", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Credentials and user_id are included only when logged in, so a logged-out client sends
		/// just the language code and method.
		/// </summary>
		public void GetUserLevelTitle(string languageCode, GameObject pReceiver)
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

			form.AddField("languageCode", languageCode);
			form.AddField("method", "GetUserLevelTitle");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetUserLevelTitle", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// The target user id goes in UserUID as a string, separate from the caller's own user_id.
		/// guid is the one extra argument passed on to PerformQuery and defaults to "".
		/// </summary>
		public void GetUserInfo(int nUserID, GameObject pReceiver, string guid = "")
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

			form.AddField("UserUID", nUserID.ToString());

			form.AddField("method", "GetUserInfo");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetUserInfo", pReceiver, 20.0f, 3, guid));
		}

		/// <summary>
		/// Same credential handling as GetUserInfo; all three target values are posted as strings.
		/// </summary>
		public void GetUserName(int nUserID, string sItemID, int nItemType, GameObject pReceiver)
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

			form.AddField("UserUID", nUserID.ToString());
			form.AddField("ItemUID", sItemID);
			form.AddField("ItemType", nItemType.ToString());

			form.AddField("method", "GetUserName");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetUserName", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Each export permission is posted as "True" only when set; a false flag is omitted, not
		/// sent as "False". The method and query name are "SetExportFlag", singular.
		/// </summary>
		public void SetExportFlags(bool bExportKeychain, bool bExportDoodler, bool bExportAvatar, bool bExportBlocker, bool bExportToyDesigner, bool bExportGears, GameObject pReceiver)
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			if (bExportKeychain)
			{
				form.AddField("CanExportKeychain", "True");
			}

			if (bExportDoodler)
			{
				form.AddField("CanExportDoodler", "True");
			}

			if (bExportAvatar)
			{
				form.AddField("CanExportAvatar", "True");
			}

			if (bExportBlocker)
			{
				form.AddField("CanExportBlocker", "True");
			}

			if (bExportToyDesigner)
			{
				form.AddField("CanExportToyDesigner", "True");
			}

			if (bExportGears)
			{
				form.AddField("CanExportGears", "True");
			}

			form.AddField("method", "SetExportFlag");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetExportFlag", pReceiver, 20.0f, 3));
		}

		/// <summary>
		/// Takes no receiver and passes null to PerformQuery, so no GameObject is given for the
		/// response.
		/// </summary>
		public void ClearCodes()
		{
			string token = GetToken(false);
			string password = m_sSessionToken;

			WWWForm form = new WWWForm();
			form.AddField("username", m_sUsername);
			form.AddField("password", password);
			form.AddField("token", token);

			if (m_bIsLoggedIn)
			{
				form.AddField("user_id", m_nUserID);
			}

			form.AddField("method", "ClearCodes");

			StartCoroutine(PerformQuery(m_sServiceUrl, form, "ClearCodes", null, 20.0f, 3));
		}
    }
}
