/*
 * Coroutines on the SocialManager drive its network traffic: they probe connectivity, post method
 * calls to the application server, and fetch textures. Each one picks a transport in a fixed order
 * (native request, unified HTTP client, then WWW), polls it once per frame through IsRequestDone
 * and CheckNativeRequest until it finishes or a frame-time timer runs out, then disposes and
 * closes it. TestConnection keeps the shared online state and can turn on the unified client after
 * proxy errors, so later queries use it. PerformQuery queues a ReplyToProcess in _repliesPending
 * and passes its id to PrepareReply. The texture coroutines store results in m_dRequestedTextures
 * keyed by URL, and LoadTexture keeps a file cache under persistentDataPath.
 */
using System;
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyneRa.Legacy;
using CyneRa.Utilities;
using Newtonsoft.Json;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy {
	public partial class SocialManager : MonoBehaviour {

		/// <summary>
		/// Sends a GET probe to url and moves the shared online flags. Calls for the same URL are
		/// serialised through connectionTestURLs, and the URL is removed again at the end so any
		/// waiting call can go ahead.
		/// </summary>
		IEnumerator TestConnection(string url, bool newProxyDetails = false) {

			string connection = GetCurrentConnection();


			DebugLogUtils.LogRelease(connection + " - TestConnection starting to " + url + " - currently " + (m_bIsConnectedToInternet ? "Online" : "Offline"));

			var languageManager = LanguageManager.Instance;
			// A second call for a URL already in flight checks once a second. It quits as soon as
			// another test has set the online flag, so only one run does the follow-up work.
			while (connectionTestURLs.Contains(url)) {
				yield return new WaitForSeconds(1f);
				if (m_bIsConnectedToInternet) { yield break; } // connection already established from another query
			}
			connectionTestURLs.Add(url);

			bool justConnected = false;
			bool proxyEnabled = false;
			string responseString = string.Empty;

			if (_useWWW) {
				// Uses "&" when url already carries a query string and "?" otherwise. The tick
				// count gives each probe its own URL.
				string timedURL = url + (url.Contains("?") ? "&" : "?") + "t=" + DateTime.UtcNow.Ticks.ToString();
				object request;

				// The native request gets a fixed 20-second limit, which matches the polling limit
				// below.
				if (usingNativeRequest) {
					request = SendNativeRequest(timedURL, null, null, "GET", 20);
				} else if (usingUnifiedHttpClient) {
					request = SendUnifiedHttpRequest(timedURL);
				} else {
					request = new WWW(timedURL);
				}

				float timer = 0f;
				bool timedOut = false;

				// Sim offline test //
				string simulatedError = string.Empty;
				// Random.Range(0, 101) gives 0 to 100 inclusive. With simulatedOfflineFailChance
				// set to 30, values 0 to 29 fake a failure, which is 30 of 101 outcomes.
				if (simulatedOfflineType == SimluatedOfflineType.ConnectionManagerFails || simulatedOfflineType == SimluatedOfflineType.BothFail) {
					if (UnityEngine.Random.Range(0, 101) < simulatedOfflineFailChance) {
						timedOut = true; // fake failed reply
					}
				}

				// Sim proxy offline test //
				if (simulatedOfflineType == SimluatedOfflineType.ProxyFails && UnityEngine.Random.Range(0, 101) < simulatedOfflineFailChance && !usingUnifiedHttpClient) {
					timedOut = true; // fake failed reply
					// The fake proxy failure also injects an error text containing "proxy", which
					// the failure branch below matches to switch transport. It is skipped when the
					// unified client is already active.
					simulatedError = "Could not resolve proxy";
				}

				// A simulated failure sets timedOut beforehand, so the loop is skipped. The timer
				// adds Time.deltaTime, so the 20 seconds are frame time, and CheckNativeRequest
				// runs after every yield.
				while (!timedOut && !IsRequestDone(request) && !m_bAbortConnectionTest) {
					timer += Time.deltaTime;
					if (timer >= 20f) {
						timedOut = true;
						break;
					}
					yield return null;

					CheckNativeRequest(request);
				}

				// An abort takes priority over failure and success. Both the abort and failure
				// branches stamp m_fLastQueryTime, which the cleanup check at the end reads.
				if (m_bAbortConnectionTest) {
					m_fLastQueryTime = Time.time;
					DebugLogUtils.LogRelease(connection + " - TestConnection: Test aborted");
				} else if (timedOut || GetRequestFailed(request)) {
					m_fLastQueryTime = Time.time;
					string errorStr = GetRequestError(request);
					if (usingUnifiedHttpClient) {
						if (!wasSwitchedFromWWW) {
							usingUnifiedHttpClient = false;
							if (request is UnifiedHttpRequest) {
								UnifiedHttpRequest uhcRequest = request as UnifiedHttpRequest;
								if (uhcRequest != null) {
									string UHFResponseStr = "Null response";
									if (uhcRequest.responsedMessage != null) {
										UHFResponseStr = uhcRequest.responsedMessage.StatusCode.ToString();
									}

									DebugLogUtils.LogErrorRelease("UHC error " + UHFResponseStr);
								} else {
									DebugLogUtils.LogErrorRelease("UHR object is null");
								}
							}
						}
					} else {
						// Switch from WWW to UHC
						if (!string.IsNullOrEmpty(simulatedError)) {

							// Fake Proxy offline test
							errorStr += simulatedError;
						}

						// The match ignores case. For example, "Could not resolve proxy"
						// upper-cases to text containing "PROXY". Setting wasSwitchedFromWWW keeps
						// a later failure through the unified client from turning it back off.
						if (!string.IsNullOrEmpty(errorStr) && errorStr.ToUpper().Contains("PROXY")) {
							usingUnifiedHttpClient = true;
							wasSwitchedFromWWW = true;
							DebugLogUtils.LogRelease(connection + " switchs to UWR. Request faield due to a proxy issue");
						}
					}

					DebugLogUtils.LogRelease(connection + " - TestConnection to " + timedURL + (timedOut ? " timed out" : " error - " + errorStr));
					// Offline handling only runs when this is the only test in flight, so one
					// failed URL does not mark the app offline while another probe may still
					// succeed.
					if (connectionTestURLs.Count == 1) {

						// If the app was already offline, it goes through SetOfflineState and the
						// optional popup. If it was online, the three flags are cleared directly
						// instead.
						if (!m_bIsConnectedToInternet) {
							initialConnectionTestInProgress = false;
							SetOfflineState("TestConnection", errorStr);

							if (m_bShowConnectionFeedback) {
								PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionErrorTitle"), LanguageManager.Instance.GetTextValue("ConnectionErrorTryAgain"), "OK", null, "", PopupType.message);
							}
						} else {
							m_bIsConnectedToInternet = false;
							_connectCount = 0;
							connectionAvailable = false;
						}

						// The offline overlays are only shown while the login user panel is
						// visible. The UAE and staging regions also turn the online overlay off.
						if (LoginManager.Instance.loginUserPanel.activeSelf) {
							foreach (GameObject go in LoginManager.Instance.offlineOverlays) {
								go.SetActive(true);
							}
							if (activeRegion == EnuRegion.UAE || activeRegion == EnuRegion.UAEStaging || activeRegion == EnuRegion.APIStaging) {
								LoginManager.Instance.SetOnlineOverlayState(false);
							}
						} else if (LoginManager.Instance.usernamePanel.activeSelf) {

						}
					}
				} else {
					DebugLogUtils.LogRelease(connection + " - TestConnection successful! To " + timedURL);

					// The response text is kept only on success. Later it is parsed only for the
					// first-connection URL.
					responseString = OutputUtilities.CleanUnicode(GetResponseText(request));

					if (url != m_sApplicationServerAddress && url != m_sUrlFirstConnection) {
						yield return new WaitForSeconds(1f);
					}

					// justConnected marks only the change from offline to online. A successful
					// probe while already online changes no state beyond the cleanup at the end.
					if (!m_bIsConnectedToInternet) { // only just connected
						justConnected = true;
					}
				}

				CloseNativeRequest(request);
			} else {
				DebugLogUtils.LogErrorRelease("BestHTTP removed");
			}

			if (justConnected) {

				// After going offline from login, the first two reconnections only count up
				// _connectCount (0 to 1, then 1 to 2). m_bIsConnectedToInternet stays false, so
				// later probes can reach this branch again. The third success, or any success once
				// connectionAvailable is set, takes the else branch.
				if (offlineFromLogin) {

					if (_connectCount < 2 && !connectionAvailable) {
						_connectCount++;
					} else {
						// In the UAE regions, with a negative user id, or while the login camera
						// is active, the connection is only flagged as available (state 1).
						// Otherwise the stored user is logged in again, unless a login or logout
						// is already running.
						if (activeRegion == EnuRegion.UAE || activeRegion == EnuRegion.UAEStaging || activeRegion == EnuRegion.APIStaging || m_nUserID < 0 || ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf) {
							connectionAvailable = true;
							if (UserSettings.Instance != null) {
								UserSettings.Instance.SetConnectionState(1);
							}
						} else {
							if (!m_bLoggingInOutInProgress) {
								LoginUser(m_sUsername, LoginManager.Instance.gameObject);
							}
						}
					}
				} else {
					// On a normal reconnection, OnConnectionGained is raised except during the
					// initial test, and the settings get state 2. The popup only appears when
					// feedback was requested.
					m_bIsConnectedToInternet = true;
					if (!initialConnectionTestInProgress) {
						HandleSocialEvents.Instance.OnConnectionGained();
					}

					if (UserSettings.Instance != null) {
						UserSettings.Instance.SetConnectionState(2);

						if (proxyEnabled) {
							if (m_bShowConnectionFeedback) {
								PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionSuccessTitle"), LanguageManager.Instance.GetTextValue("ConnectionProxySuccess"), "OK", null, "", PopupType.message);
							}
						} else {
							if (m_bShowConnectionFeedback) {
								PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionSuccessTitle"), LanguageManager.Instance.GetTextValue("ConnectionSuccess"), "OK", null, "", PopupType.message);
							}
						}
					}

					// Only the first-connection URL's reply is read as a JSON object. If parsing
					// fails or the reply is not an object, an empty dictionary is used, so every
					// key check below is false and the more-options button is hidden.
					if (url == m_sUrlFirstConnection) {
						Dictionary<string, object> blob = null;
						try {
							blob = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(responseString) as Dictionary<string, object>;
						} catch (Exception e) {
						}
						if (blob == null) {
							blob = new Dictionary<string, object>();
						}

						// The key's presence is enough; its value is not read. Both create-new
						// buttons are greyed out, lose their click and scale behaviour, and get a
						// tooltip.
						if (blob.ContainsKey("create_locked") && LoginManager.Instance != null) {
							LoginManager.Instance.createNewButton[LoginManager.Instance.visibleIdx].GetComponent<UIButton>().enabled = false;
							LoginManager.Instance.createNewButton[LoginManager.Instance.visibleIdx].GetComponent<UIButtonScale>().enabled = false;

							foreach (MeshRenderer mr in LoginManager.Instance.createNewButton[LoginManager.Instance.visibleIdx].GetComponentsInChildren<MeshRenderer>()) {
								// All three channels take the shared material's blue value. For
								// example, a shared colour of (0.2, 0.4, 0.9) becomes (0.9, 0.9,
								// 0.9). Writing to mr.material gives each renderer its own
								// material instance.
								mr.material.color = new Color(mr.sharedMaterial.color.b, mr.sharedMaterial.color.b, mr.sharedMaterial.color.b);
							}
							foreach (UILabel label in LoginManager.Instance.createNewButton[LoginManager.Instance.visibleIdx].GetComponentsInChildren<UILabel>()) {
								label.color = new Color(0.65f, 0.65f, 0.65f);
							}
							LoginManager.Instance.createNewButton[LoginManager.Instance.visibleIdx].GetComponent<Tooltip>().enabled = true;

							LoginManager.Instance.createNewButtonOnLogin.GetComponent<UIButton>().enabled = false;
							LoginManager.Instance.createNewButtonOnLogin.GetComponent<UIButtonScale>().enabled = false;
							LoginManager.Instance.createNewButtonOnLogin.GetComponent<UISprite>().color = new Color(0.66f, 0.66f, 0.66f);
							foreach (UISprite sprite in LoginManager.Instance.createNewButtonOnLogin.GetComponentsInChildren<UISprite>()) {
								if (sprite.gameObject.name.Contains("Border"))
									sprite.color = new Color(0.82f, 0.82f, 0.82f);
							}
							foreach (UILabel label in LoginManager.Instance.createNewButtonOnLogin.GetComponentsInChildren<UILabel>()) {
								label.color = new Color(0.82f, 0.82f, 0.82f);
							}
							LoginManager.Instance.createNewButtonOnLogin.GetComponent<Tooltip>().enabled = true;
						}

						// The region flag is kept in PlayerPrefs as 0 or 1 under "IsInUAE". It is
						// written only when it changes, and the login buttons are reconfigured
						// only if the login screen was already requested.
						if (blob.ContainsKey("uae")) {
							bool uae = (bool)blob["uae"];
							bool wasUae = (PlayerPrefs.GetInt("IsInUAE", 0) == 1);
							if (uae != wasUae) {
								PlayerPrefs.SetInt("IsInUAE", uae ? 1 : 0);
								if (LoginManager.Instance != null) {
									if (LoginManager.Instance.loginScreenShowRequested) {
										// show screen has been requested, but buttons not configured yet
										LoginManager.Instance.ConfigureLoginButtons();
									}
								}
							}
						}

						// Each listed service, apart from "schoology", is added with its label
						// from oauth_labels and has its image requested. The button is shown only
						// when both keys are present.
						if (blob.ContainsKey("oauth_more_options")) {
							LoginManager.Instance.MoreOptionsDisableLocalisation();
							if (blob.ContainsKey("oauth_labels")) {
								Dictionary<string, object> oAuthLabelDict = (Dictionary<string, object>)blob["oauth_labels"];
								foreach (string serviceName in (Array)blob["oauth_more_options"]) {
									// TEMPORARILY REMOVE SCHOOLOGY AUTH #16507
									if (serviceName != "schoology") {
										LoginManager.Instance.moreOAuthServices.Add(serviceName);
										LoginManager.Instance.moreOAuthServicesLabels.Add(serviceName, oAuthLabelDict[serviceName] as string);
										LoginManager.Instance.RetrieveOAuthImage(serviceName);
									}
								}
								if (blob.ContainsKey("promote_sso")) {
									LoginManager.Instance.PromoSSOLabel = blob["promote_sso"] as string;
								}
								LoginManager.Instance.moreOptionsButton.SetActive(true);
								LoginManager.Instance.SetUpMoreOptionsButtons();
							} else {
								LoginManager.Instance.moreOptionsButton.SetActive(false);
							}
						} else {
							LoginManager.Instance.moreOptionsButton.SetActive(false);
						}
					}
				}
				// The initial-test flag is also cleared on the reconnect-from-login path, and not
				// only after a normal connection.
				initialConnectionTestInProgress = false;
			}

			// Because the abort branch stamps m_fLastQueryTime, this cleanup is skipped only when
			// the test was aborted while that time is still 0.
			if (!m_bAbortConnectionTest || m_fLastQueryTime != 0f) {
				if (m_bShowConnectionFeedback || m_bRetryingProxyConnection) {
                    LoginManager.Instance.HideLoadingIndicator();
					if (DesignManager.Instance != null) {
						DesignManager.Instance.HideLoadingIndicator();
					}
				}
				m_bShowConnectionFeedback = false;
				m_bRetryingProxyConnection = false;
			}

			// Removing the URL releases any call for the same URL that is waiting in the loop at
			// the top.
			connectionTestURLs.Remove(url);

			DebugLogUtils.LogRelease(connection + " - TestConnection completed - " + (m_bIsConnectedToInternet ? "Online" : "Offline"));

		}

        /// <summary>
        /// Posts sQuery to sUrl and retries until it connects or aborts. A normal finish queues a
        /// ReplyToProcess and hands its id to PrepareReply: on a new thread after success, or on
        /// this coroutine after an abort. Some early exits queue nothing.
        /// </summary>
        IEnumerator PerformQuery(string sUrl, WWWForm sQuery, string sMethod, GameObject pReceiver = null, float wwwTimeout = 20f, int retries = 3, string clientData = null, string extraUrlDebug = null)
        {

			string connection = GetCurrentConnection();

			if (sQuery != null) {
				// lastQuery keeps the decoded body of the most recent form sent.
				lastQuery = System.Text.Encoding.UTF8.GetString(sQuery.data);
			}

			// Adds a debug suffix. For example, appVersion "1.2", user 15 and method
			// "GetDesignData" give "?1.2-15-GetDesignData".
			sUrl += ("?" + appVersion + "-" + m_nUserID.ToString() + "-" + sMethod + (extraUrlDebug != null ? "-" + extraUrlDebug : ""));
			// This snapshot of the user id is compared each frame, so a request started for one
			// user is dropped if the user changes.
			int currentUserID = m_nUserID;
			int connectionAttempts = 0;
			bool connected = false;
			bool aborted = false;

			while (!connected && !aborted) {

				// While logged out, outside the image maker, only login methods and the four named
				// methods get through. The break leaves the loop before the aborted block, so no
				// reply is queued for the receiver.
				if (!isImageMaker && !m_bIsLoggedIn && !IsValidLoginMethod(sMethod) &&
					sMethod != "CheckTeacherPin" && sMethod != "EmailUserQuestion" && 
					sMethod != "AppGetMECharacters" && sMethod != "GetTextToSpeech") 
				{
					if (sMethod == "GetDesignData") {
						LanguageManager lm = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle42"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"), null, "", PopupType.message);
						DesignManager.Instance.LeaveEditor(forced: true); // the user did not ask to leave: the editor is left without confirming
						SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
						DesignManager.Instance.HideLoadingIndicator();
					}
					break;
				}

				// In single-request mode, the coroutine waits frame by frame until the shared
				// requestInProgress flag clears.
				if (singleRequestMode && requestInProgress) {
					// wait until the current request has finished
					yield return null;
				} else {
					requestInProgress = true;
					connectionAttempts += 1;

					// The same form is reused, so the fields pile up. A third attempt carries both
					// connectionAttempt2 and connectionAttempt3, each set to the Time.time of its
					// attempt.
					if (connectionAttempts > 1 || (isImageMaker && sMethod == "PreviewDesign")) {

						if (sQuery != null) {
							sQuery.AddField("connectionAttempt" + connectionAttempts.ToString(), Time.time.ToString());
						}
						DebugLogUtils.LogRelease(DateTime.Now.ToString("HH:mm:ss") + " - Retry " + (connectionAttempts - 1) + " - " + connection + " - PerformQuery: method " + sMethod + (sMethod == "PreviewDesign" && sQuery != null ? System.Text.Encoding.UTF8.GetString(sQuery.data) : ""));
					}

					m_fLastQueryTime = Time.time;

            		string id = "";
					if (_useWWW) {
						object request;
						if (usingNativeRequest) {
							request = SendNativeRequest(sUrl, sQuery?.headers, sQuery?.data, "POST", (int)wwwTimeout);
						} else if (usingUnifiedHttpClient) {
							request = SendUnifiedHttpRequest(sUrl, null, sQuery?.data, sQuery?.headers, "POST");
						} else {
							WWW www = new WWW(sUrl, sQuery);
							request = www;
						}

						// Upload methods start their progress tracking on the live request before
						// polling begins.
						if (sMethod == "AddLevelWithSnapshot" || sMethod == "AddTexture" || sMethod == "AddVideo" || sMethod == "AddDesignPhoto") {
							StartCoroutine(HandleUploadProgress(request, sMethod));
						} else if (sMethod == "UploadMeshForValidation") {
							MeshImporter.Instance.StartUploadProgress(request);
						}


						float timer = 0f;
						bool timedOut = false;

						// monitor response from the web server
						while (!IsRequestDone(request)) {

							// A cancelled mesh upload clears the cancel flag and the busy flag,
							// then ends without queuing any reply.
							if (cancelSTLUpload && sMethod == "UploadMeshForValidation") {
								DisposeRequest(request);
								cancelSTLUpload = false;
								requestInProgress = false;
								yield break;
							}

							// A user id of 0 and LogoutUser are exempt from the user-change check.
							// The yield break skips the reply queue.
							if (currentUserID != 0 && sMethod != "LogoutUser") {

								if (currentUserID != m_nUserID) {

									DebugLogUtils.LogRelease("Aborting method " + sMethod + " due to user changing from " + currentUserID + " to " + m_nUserID);
									aborted = true;
									DisposeRequest(request);
									CloseNativeRequest(request);
									requestInProgress = false;
									yield break;
								}
							}

							if (timer > wwwTimeout) {
								timedOut = true;
                                DebugLogUtils.LogRelease(System.DateTime.Now.ToString("HH:mm:ss") + " - " + connection + " - PerformQuery: Timeout for method " + sMethod);
								break;
							}

							timer += Time.deltaTime;
							yield return null;

							CheckNativeRequest(request);
						}

						// The reply for AddLevelWithSnapshot is filed under AddLevel, after
						// progress tracking started with the original name.
						if (sMethod == "AddLevelWithSnapshot") {
							sMethod = "AddLevel";
						}
						// Sim offline test //
						if ((simulatedOfflineType == SimluatedOfflineType.PerformQueryFails || simulatedOfflineType == SimluatedOfflineType.BothFail) &&
							UnityEngine.Random.Range(0, 101) < simulatedOfflineFailChance) {
							// A simulated failure aborts at once with no retry. Because id is
							// still empty, the aborted block queues a reply with a null text.
							DisposeRequest(request);
							aborted = true;
						} else if (timedOut) {
							DisposeRequest(request);
							// Each timeout doubles the limit for the next attempt, for example 20,
							// 40 then 80 seconds; with retries of -1 the limit stays fixed and
							// the request is retried without end.
							if (retries != -1) { // ignore time out for infinite retries
								wwwTimeout *= 2f;
							}

							// With retries of 3, timeouts on attempts 1 to 3 retry and a timeout
							// on attempt 4 aborts, so there are four attempts in total.
							if (retries == -1 || connectionAttempts <= retries) {
								yield return null;
							} else {
								aborted = true;
							}
						} else {
							string replyTxt = GetResponseText(request);

							// When the reply is exactly this text, single-request mode is turned
							// on, and nothing here turns it off. The query is retried after two
							// frames while the attempt count is below 5 or within retries.
							if (replyTxt == " {\"result\":0,\"msg\":\"you have to let us know which method you want to call\"}") {
								singleRequestMode = true;

								if (connectionAttempts < 5 || connectionAttempts <= retries) {
									yield return null;
									yield return null;
								} else {
									aborted = true;
								}
							} else {
								if (GetRequestError(request) != null) {

									DebugLogUtils.LogRelease(DateTime.Now.ToString("HH:mm:ss") + " - " + connection + " - Error for request " + sMethod + ": " + GetRequestError(request));

									// Error replies are retried up to allowedErrorAttempts. After
									// that, the reply is queued with its error flag set, and the
									// non-empty id stops the aborted block from queuing a second
									// entry.
									if (connectionAttempts <= allowedErrorAttempts) {
										yield return null;
									} else {
										aborted = true;

										id = GenerateGUID();
										ReplyToProcess rcrr = new ReplyToProcess(id, sMethod, replyTxt, pReceiver, clientData, request == null, GetRequestError(request)!=null);
										_repliesPending.Add(rcrr);
									}
								} else {
									// On success the entry is queued first, then PrepareReply runs
									// off the main thread with the same id.
									connected = true;

									id = GenerateGUID();
									ReplyToProcess rtp = new ReplyToProcess(id, sMethod, replyTxt, pReceiver, clientData, request == null, GetRequestError(request) != null);
									_repliesPending.Add(rtp);

									new System.Threading.Thread(() => {
											PrepareReply(id);
									}).Start();
								}
							}
						}

                        // Each attempt releases its request here, so a retry builds a fresh one.
                        DisposeRequest(request);

						CloseNativeRequest(request);
					} else {
						DebugLogUtils.LogErrorRelease("BestHTTP removed");
					}

					// If nothing was queued yet, an entry with a null reply and both flags set is
					// added. PrepareReply then runs right away on this coroutine.
					if (aborted) {
						if (id == "") {
							id = GenerateGUID();
							ReplyToProcess rAborted = new ReplyToProcess(id, sMethod, null, pReceiver, clientData, true, true);
							_repliesPending.Add(rAborted);
						}
						PrepareReply(id);
					}

					// Clearing the flag lets the next iteration, or a query waiting in
					// single-request mode, send.
					requestInProgress = false;
				}
			}
        }

        /// <summary>
        /// Serves a texture from the local copy under persistentDataPath, or downloads it. The
        /// result is stored in m_dRequestedTextures under the server URL, the same key
        /// DownloadTextureFromServer reads.
        /// </summary>
        public IEnumerator LoadTexture(string _filePath)
        {
            string server_address = activeWebServerAddress + "/";
            string full_image_name = server_address + _filePath;

            // _filePath needs to be the full path e.g library/textures/blocks/3/14/4/some-image1.jpg
            string _fullPath = Path.Combine(Application.persistentDataPath, _filePath);

            if (File.Exists(_fullPath))
            {
                //If the file is older than a day then download again.
                TimeSpan fileAge = DateTime.Today.Subtract(new FileInfo(_fullPath).LastWriteTime);
                // Age is measured from midnight today. A file written yesterday at 10:00 is 14
                // hours old and is reused. One written two days ago at 23:00 is 1 day 1 hour old
                // and is downloaded again.
                if (fileAge > TimeSpan.FromDays(1))
                {
                    //download again
                    yield return StartCoroutine(DownloadTextureFromServer(_filePath));
                }
                else
                {
                    // LoadImage resizes this 1x1 texture to the image's real size. Its success is
                    // not checked here.
                    Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                    texture.LoadImage(File.ReadAllBytes(_fullPath));

                    if (m_dRequestedTextures.ContainsKey(full_image_name))
                    {
                        m_dRequestedTextures[full_image_name] = texture;
                    }
                    else
                    {
                        m_dRequestedTextures.Add(full_image_name, texture);
                    }
                }
            }
            else
            {
                //download and write the file.
                yield return StartCoroutine(DownloadTextureFromServer(_filePath));
            }

            yield return null;
        }

        /// <summary>
        /// Fetches the texture through LoadTexturePerformQuery with the full URL, then saves it to
        /// the local mirror path.
        /// </summary>
        public IEnumerator DownloadTextureFromServer(string _filePath)
        {
            //If the texture doesn't exist then it should be downloaded from the server, added to this object, and written to the device.

            string server_address = activeWebServerAddress + "/";

            //full path with the server to grab the file
            string _slocation = server_address + _filePath;

            // _filePath needs to be the full path e.g library/textures/blocks/3/14/4/some-image1.jpg
            string _fullPath = Path.Combine(Application.persistentDataPath, _filePath);

            yield return StartCoroutine(LoadTexturePerformQuery(_slocation));

            // LoadTexturePerformQuery adds this key at its end on every path, so the lookup finds
            // it. The value is null when loading failed, in which case nothing is written.
            Texture2D accountTexture = m_dRequestedTextures[_slocation];

            if (accountTexture != null)
            {
                string folder = Path.GetDirectoryName(_fullPath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // Write the returned byte array to a file in the persistent data directory.
                File.WriteAllBytes(_fullPath, accountTexture.EncodeToJPG());
            }
            yield return null;
        }

        /// <summary>
        /// Fetches one texture, retrying failures after a second each, and stores it under
        /// sLocation even when it was read from a local file.
        /// </summary>
        public IEnumerator LoadTexturePerformQuery(string sLocation, string filePath = "", int retries = 2, bool useOnlyLocation = false, string cachePath = "")
        {

			string connection = GetCurrentConnection();

            Texture2D tex = null;

            int connectionAttempts = 0;
            bool connected = false;
            bool aborted = false;

            while (!connected && !aborted) {

                connectionAttempts += 1;

                string location = useOnlyLocation ? sLocation : (filePath == "") ? sLocation : "file://" + filePath;
                // Bare names are split into a folder named after their first three hex characters.
                // For example, "img/design/thumbnail/abcdef12.png" becomes
                // "img/design/thumbnail/abc/abcdef12.png". Paths that are already split are left
                // alone, because the "/" breaks the match, and the result is then prefixed with
                // m_sAssetRootUrl.
                if (!location.StartsWith("http") && !location.StartsWith("file")) {
                    // used for designer - selected gallery item thumbnail so we can just pass the file name

                    // replace img/design/thumbnail/xyz.png with img/design/thumbnail/xyz/xyz.png
                    location = Regex.Replace(location, "img/design/thumbnail/([a-f0-9][a-f0-9][a-f0-9])([a-f0-9]+)([a-f0-9].*)", "img/design/thumbnail/$1/$1$2$3", RegexOptions.IgnoreCase);

                    // replace img/design/xyz.png with img/design/xyz/xyz.png
                    location = Regex.Replace(location, "img/design/([a-f0-9][a-f0-9][a-f0-9])([a-f0-9]+)([a-f0-9].*)", "img/design/$1/$1$2$3", RegexOptions.IgnoreCase);

                    location = m_sAssetRootUrl + location;
                }

                if (connectionAttempts > 1) {
                    DebugLogUtils.LogRelease(DateTime.Now.ToString("HH:mm:ss") + " - Retry " + (connectionAttempts - 1) + " - " + connection + " - LoadTexturePerformQuery: " + location);
                }

                if (_useWWW) {
                    object request;
                    if (usingNativeRequest) {
                        request = SendNativeRequest(location, null, null, "GET", 20);
                    } else if (usingUnifiedHttpClient && location.StartsWith("http")) {
                        request = SendUnifiedHttpRequest(location);
                    } else {
                        WWW www = new WWW(location);
                        request = www;
                        yield return www;
                    }
                    float timer = 0f;
                    bool timedOut = false;
                    // The connection-test abort flag also ends this loop. Success is then decided
                    // by GetRequestFailed alone.
                    while (!IsRequestDone(request) && !m_bAbortConnectionTest) {
                        if (timer > 20f) {
                            timedOut = true;
                            break;
                        }
                        timer += Time.deltaTime;
                        yield return null;

                        CheckNativeRequest(request);
                    }

                    // Sim offline test //
                    if (simulatedOfflineType == SimluatedOfflineType.PerformQueryFails || simulatedOfflineType == SimluatedOfflineType.BothFail) {
                        if (UnityEngine.Random.Range(0, 101) < simulatedOfflineFailChance) {
                            timedOut = true;
                        }
                    }

                    if (timedOut || GetRequestFailed(request)) {
						string errorStr = GetRequestError(request);
                        DebugLogUtils.LogWarningRelease(connection + " - LoadTexturePerformQuery: Error reply for " + location + " - " + (errorStr != null ? errorStr : "Null Error"));

                        // With retries of 2, failures on attempts 1 to 3 retry after a second and
                        // attempt 4 gives up. Only name-resolution or connect errors mark the app
                        // offline.
                        if (connectionAttempts <= retries + 1) {
                            yield return new WaitForSeconds(1f);
                        } else {
                            if (request != null && errorStr != null) {

                                if (errorStr.Contains("remote_name_could_not_be_resolved") || errorStr.Contains("connect_to_the_remote_server")) {
                                    SetOfflineState("LoadTexturePerformQuery", errorStr);
                                }
                            }

                            aborted = true;
                        }
                    } else {

						// PVR data is handled only for a WWW request. Files with "thumb" in the
						// path are read as 256 square, others as 512. Only the bytes after the
						// first 67 are loaded, and only those bytes go to cachePath.
						if (sLocation.Contains(".pvr")) {
							WWW www = request as WWW;
							if (www != null) {
								int texSize = sLocation.Contains("thumb") ? 256 : 512;

								// Skip the file header
								int crunchHeaderSize = 67;
								int csize = www.bytesDownloaded - crunchHeaderSize;

								// Create Texture2D instance
								tex = new Texture2D(texSize, texSize, TextureFormat.PVRTC_RGB4, false, true);
								tex.name = "pvr " + sLocation;

								byte[] body = new byte[csize];
								System.Buffer.BlockCopy(www.bytes, crunchHeaderSize, body, 0, csize);

								// Fill the Texture2D instance with the raw data
								tex.LoadRawTextureData(body);

								// Apply
								tex.Apply();
								if (cachePath != "") {
									File.WriteAllBytes(cachePath, body);
									DebugLogUtils.LogRelease("Wrote cache " + cachePath);
								}
							} else {
								DebugLogUtils.LogErrorRelease("LoadTexturePerformQuery only impelement WWW/Unity Web Request for PVR files");
							}
						} else {
							// If the bytes cannot be decoded, the texture is destroyed and set to
							// null. connected is still set, so undecodable data is not retried.
							tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
							if (!tex.LoadImage(GetRequestBytes(request))) {
								Destroy(tex);
								tex = null;
							}
							if (tex != null) {
								tex.name = "image " + sLocation;
							} else {
								DebugLogUtils.LogWarningRelease(connection + " - LoadTexturePerformQuery: tex is null - location " + location);
							}
						}
                        connected = true;
                    }

                    DisposeRequest(request);
                    CloseNativeRequest(request);
                } else {
                    DebugLogUtils.LogErrorRelease("BestHTTP removed");
                }
            }

            // A null result is stored too, which keeps the key present for
            // DownloadTextureFromServer's lookup.
            if (m_dRequestedTextures.ContainsKey(sLocation)) {
                m_dRequestedTextures[sLocation] = tex;
            } else {
                m_dRequestedTextures.Add(sLocation, tex);
            }
        }
    }
}
