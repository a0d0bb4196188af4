/*
 * Drives the login screen's list of extra sign-in services and the new-user sign-up flow.
 * SetUpMoreOptionsButtons rebuilds one button per configured service from a template and wires
 * each to a login handler by key. RetrieveOAuthImage downloads icons in a coroutine that caches
 * them and updates any button already spawned for that key, so buttons and icons can arrive in
 * either order. Sign-up moves from the login-or-new panel through hero creation in the editor,
 * class choice and a real-name and grade form; teachers skip that form and go straight to
 * OnCreatedUser's welcome sequence. Most panel fields are arrays indexed by visibleIdx, and each
 * step reads and writes the variant at that index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyneRa.Common.Util;
using CyneRa.Legacy;
using CyneRa.Utilities;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.XR.ARFoundation;
using JetBrains.Annotations;
using DarkTonic.MasterAudio;
using DataModel;
using CyneRa.Common;
using CyneRa.Common.ExternalLink;
using Newtonsoft.Json.Linq;
using SmartLocalization;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace CyneRa.Legacy
{
	public partial class LoginManager : MonoBehaviour, IAndroidDeepLinking, IMessageReplyHandler
	{
		/// <summary>
		/// Hides the public login panel and shows the desktop section before building the buttons,
		/// and sets a flag recording that the list was opened from this entry point.
		/// </summary>
		public void MoreOptionsUAEButtonPressed()
		{
			moreOptionsUAEPressed = true;
			loginUAEPublic.SetActive(false);
			loginDesktopSection.SetActive(true);
			SetUpMoreOptionsButtons();
			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
		}

		public void SetUpMoreOptionsButtons()
		{
			// Buttons from an earlier call are destroyed first so repeated calls do not stack
			// copies. The dictionary must be cleared too, because Add below throws on a key that
			// is already present.
			foreach (KeyValuePair<string, OAuthButtonTemplate> entry in moreOAuthServicesSpawnedButtons)
			{
				Destroy(entry.Value.gameObject);
			}
			moreOAuthServicesSpawnedButtons.Clear();
			// The promo button is a clone of one list button placed under its own anchor, so it is
			// destroyed and rebuilt together with the list.
			if(_promoSSOButton != null)
			{
				Destroy(_promoSSOButton.gameObject);
			}
			// Each button moves down 62 units per position: the first stays at the template
			// position, and the third ends up 124 units below it.
			Vector3 offset = new Vector3(0,62,0);
			int count = 0;
			foreach (string service in moreOAuthServices)
			{
				var button = Instantiate(oAuthButtonTemplate, moreOptionsPanel.transform);
				moreOAuthServicesSpawnedButtons.Add(service, button);
				// Every service in the list needs an entry in the labels dictionary, because the
				// indexer throws on a missing key.
				button.displayText.text = moreOAuthServicesLabels[service];
				button.labelScrollerPanel.depth = 10;
				// The icon may not be downloaded yet. In that case GetOAuthImageFromBlob applies
				// the texture to this button once the download finishes.
				if (moreOAuthServicesIcons.ContainsKey(service))
				{
					button.SetTexture(moreOAuthServicesIcons[service]);
				}
				// Keys without a case get a button with no click handler. EventDelegate binds by
				// method name, so the handler methods must keep exactly these names.
				switch (service)
				{
					case "uaemoe":
						button.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "LoginWithUAEMOE"));
						break;
					case "uaeese":
						button.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "LoginWithUAEESE"));
						break;
					case "sadept":
						button.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "LoginWithSADoE"));
						break;
					case "nswdept":
						button.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "LoginWithMicrosoft"));
						break;
				}
				RectTransform rect = button.GetComponent<RectTransform>();
				// count is still the zero-based index here because it is only incremented after
				// the move.
				rect.localPosition -= (offset * count);
				count++;

				button.gameObject.SetActive(true);

				// The clone is made after SetActive, so the copy starts out active. It is then
				// reset to its anchor's origin.
				if (service == _promoSSOLabel)
				{
					_promoSSOButton = Instantiate(button, _promoSSOAnchor.transform);
					_promoSSOButton.GetComponent<RectTransform>().localPosition = Vector3.zero;
				}
			}
			// Set only after the loop, so it marks that the list has been fully built at least
			// once.
			moreOAuthSetup = true;
		}
		public void RetrieveOAuthImage(string key)
		{
			// The key is used both as the icon's file name and as the dictionary key that
			// GetOAuthImageFromBlob uses to find the matching button.
			string url = "https://assets.example/assets/sso/" + key + ".png";
			StartCoroutine(GetOAuthImageFromBlob(url, key));
		}

		/// <summary>
		/// Polls the request every frame instead of waiting on it, so the download can be given up
		/// after more than 15 seconds of summed frame time. Time.deltaTime is scaled time, so a
		/// time scale of zero stops this timer.
		/// </summary>
		public IEnumerator GetOAuthImageFromBlob(string url, string key)
		{
			UnityWebRequest request;
			request = UnityWebRequestTexture.GetTexture(url);
			request.SendWebRequest();
			float timer = 0;
			bool timedOut = false;
			while (!request.isDone)
			{
				if(timer > 15)
				{
					timedOut = true;
					break;
				}
				timer += Time.deltaTime;
				Debug.Log("Download OAuth Icon Progress: " + request.downloadProgress.ToString());
				yield return null;
			}
			// A timeout or any of the three error results only logs the error. No icon is cached,
			// so the buttons keep whatever texture they already had.
			if (timedOut || request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.DataProcessingError)
			{
				Debug.LogError("ERROR GETTING OAUTH ICON " + url + " Error: " + request.error);


			}
			else
			{
				Texture2D texture = DownloadHandlerTexture.GetContent(request);
				// Caching the texture lets later SetUpMoreOptionsButtons calls apply it to new
				// buttons right away.
				moreOAuthServicesIcons.Add(key, texture);
				if (moreOAuthServicesSpawnedButtons.ContainsKey(key))
				{
					moreOAuthServicesSpawnedButtons[key].SetTexture(texture);
				}
				if(key == _promoSSOLabel && _promoSSOButton != null)
				{
					_promoSSOButton.SetTexture(texture);
				}
			}
			// Dispose runs on both the error and success paths, releasing the request's native
			// resources.
			request.Dispose();
		}


		/// <summary>
		/// Destroys only the SL_NGUILabel components, not the label objects. Passing true to
		/// GetComponentsInChildren also reaches children that are inactive.
		/// </summary>
		public void MoreOptionsDisableLocalisation()
		{
			var labels = moreOptionsPanel.GetComponentsInChildren<SL_NGUILabel>(true);
			foreach (var label in labels)
			{
				Destroy(label);
			}
		}

		/// <summary>
		/// The regular login buttons stay hidden while the list is shown.
		/// CloseMoreOptionsButtonPressed turns them back on and hides the panel.
		/// </summary>
		public void MoreOptionsButtonPressed()
		{
			foreach (var loginButton in loginButtons)
			{
				loginButton.SetActive(false);
			}

			SetUpMoreOptionsButtons();
			moreOptionsPanel.SetActive(true);
		}

		public void CloseMoreOptionsButtonPressed()
		{
			foreach (var loginButton in loginButtons)
			{
				loginButton.SetActive(true);
			}

			moreOptionsPanel.SetActive(false);
		}
		[UsedImplicitly]
		public void GoogleAccountsLogoutButtonPressed()
		{
			CyneRa.Utilities.WebViewUtilities.OpenURL("https://accounts.google.com/logout");
		}

		public void OpenPanel(GameObject panel)
		{
			panel.SetActive(true);
		}

		public void FillLoadingCube()
		{
		}
		
		/// <summary>
		/// Restores the last stored user from PlayerPrefs. A stored id of 0, which is also the
		/// default when no id is stored, means there is no user and clears the username.
		/// </summary>
		public void LoginDefaultUser()
		{
			ShowLoadingIndicator();
			SocialManager.Instance.m_nUserID = PlayerPrefs.GetInt("UserID", 0);
			if(SocialManager.Instance.m_nUserID != 0)
			{
				SocialManager.Instance.m_sUsername = PlayerPrefs.GetString("Username", "");
			}
			else
			{
				SocialManager.Instance.m_nUserID = 0;
				SocialManager.Instance.m_sUsername = "";
			}
			// OnLoggedIn runs in both cases, including when the user id is 0.
			HandleSocialEvents.Instance.OnLoggedIn();
		}

		public void OnCreateNewUserButtonPressed()
		{
			if (_usernameSuggested)
			{
				ResetSubmitUsernameButton();
			}

			HideErrors();
			loginUserPanel.SetActive(false);
			teacherPasswordPanel[visibleIdx].SetActive(false);
			loginOrNewPanel.SetActive(false);
			createNewUserPanel.SetActive(true);
			// Carries over whatever was typed into the existing-username field of the visible
			// variant.
			newUsernameStep1[visibleIdx].value = existingUsernameInputStep1[visibleIdx].value;
		}

		public void HideErrors()
		{
			loginPasswordError.SetActive(false);
			loginUsernameError.SetActive(false);
		}

		public void LoginButtonPressed()
		{
			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);

			loginOrNewPanel.SetActive(false);
			// The offline overlay reflects the connection flag at the moment the panel opens.
			offlineOverlays[visibleIdx].SetActive(!SocialManager.Instance.m_bIsConnectedToInternet);
			ConfigureLoginButtons();
			OpenPanel(loginUserPanel);
			
			AnalyticsManager.Instance.LogEvent("User:Login:PressLogin");
		}

		public void CreateNewButtonPressed()
		{
			loginUserPanel.SetActive(false);
			loginOrNewPanel.SetActive(false);
			OpenPanel(letsCreatePanel);
			// Clears the preview hero and moves the camera to the lets-create pose for the visible
			// layout.
			ReferenceManagerSplash.Instance.editorHero.Clear();
			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[visibleIdx].position;
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[visibleIdx].rotation;
			
			AnalyticsManager.Instance.LogEvent("User:Create:CreateNewPressed");
		}
		
		public void BackToLoginOrNewPanel()
		{
			// _tempHero exists only after StartMakeHeroButtonPressed. Resetting the editor's hero
			// and dropping the reference makes the next attempt build a fresh DesignInfo.
			if (_tempHero != null)
			{
				HeroEditor.Instance.ResetHero(false, true);
				_tempHero = null;
			}
			HideErrors();
			loginUserPanel.SetActive(false);
			teacherPasswordPanel[visibleIdx].SetActive(false);
			letsCreatePanel.SetActive(false);
			Transform[] positions = ReferenceManagerSplash.Instance.home3DSceneTransformLoginOrNew;
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = positions[visibleIdx].position;
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = positions[visibleIdx].rotation;
			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
			// Going back also ends the social session through OnLoggedOut.
			SocialManager.Instance.OnLoggedOut();
		}

		public void StartMakeHeroButtonPressed()
		{
			// Schedules CreateNewAvatarTimeout by name to run five seconds later through Unity's
			// Invoke.
			Invoke("CreateNewAvatarTimeout", 5);
			// The temp hero is reused across repeated presses, so its GUID and dates stay the same
			// until BackToLoginOrNewPanel drops it.
			if (_tempHero == null)
			{
				_tempHero = new DesignInfo
				{
					designType = EnuDesignType.Hero,
					appVersion = SocialManager.Instance.appVersion,
					cameraPosition = DesignInfo.defaultHeroCameraPosition,
					cameraRotation = DesignInfo.defaultHeroCameraRotation,
					cameraFOV = DesignInfo.defaultHeroCameraFOV,
					heroData = new DataModel.DataModelHero(),
					modificationDate = DateTime.Now,
					creationDate = DateTime.Now,
					hotScore = DateTime.Now,
					lastChange = DateTime.Now.Ticks,
					globalUID = SocialManager.Instance.GenerateGUID(),
					neverSaved = true,
					isShared = false,
					isDataLoaded = true
				};
			}

			ShowLoadingIndicator();
			HandleSocialEvents.Instance.isFetchingInitialHeroMeshUids = true;
			SocialManager.Instance.GetInitialHeroMeshUids(HandleSocialEvents.Instance.gameObject);
			// Started by name, so it can also be stopped by name with StopCoroutine.
			StartCoroutine("EditTempHero");
			AnalyticsManager.Instance.LogEvent("User:Create:StartHeroPressed");
		}
		public void CreateNewAvatarTimeout()
		{
			// Runs only when no tutorial is active. It mails the output log with device details
			// only when log data exists and the device is online, and it logs an error either way.
			if (PopupTutorials.Instance.ActiveTutorial == null)
			{
				var bytes = SocialManager.Instance.GetOutputLogData();
				if (!string.IsNullOrEmpty(bytes) && SocialManager.Instance.m_bIsConnectedToInternet)
				{
					var deviceInfo = "Device type: " + SystemInfo.deviceType + " / name: " + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform;
					SocialManager.Instance.EmailUserQuestion("CreateNewAvatarTimeout", deviceInfo, bytes, false, HandleSocialEvents.Instance.gameObject);
				}

				Debug.LogError("BROKEN?");
			}
		}

		IEnumerator EditTempHero()
		{
			// When ShapeManager has no instance, the editor scene is loaded first, and this
			// coroutine waits for it through a coroutine run on MakerAssets.
			if (ShapeManager.Instance == null)
			{
				yield return MakerAssets.Instance.StartCoroutine(LoadEditorScene());
			}
			
			MakerAssets.Instance.SetPaths(true);
			MeshManager.Instance.RemoveNonDefaultMeshes();
			HeroEditor.Instance.PopulateDefaultHeroMeshes(false);
			HideLoadingIndicator();
			ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);
			DesignManager.Instance.selectedDesign = _tempHero;
			// Waits frame by frame until local meshes are loaded, then opens the editor with the
			// temp hero as the selected design.
			while (MakerAssets.Instance.isLoadingLocalMeshes)
			{
				yield return null;
			}
			DesignManager.Instance.StartGoToEditor("Edit", SelectedGalleryItem.Instance.editButton, false, EnuDesignType.NoModule, false);
		}

		public void OpenUsernamePanel()
		{
			letsCreatePanel.SetActive(false);
			ResetUsernamePanel();
			_originalUsername = string.Empty;
			OpenPanel(usernamePanel);
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[visibleIdx].position;
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformLetsCreate[visibleIdx].rotation;
		}

		public void ResetUsernamePanel()
		{
			usernameQuestionSprite[visibleIdx].SetActive(false);
			newUsernameInput[visibleIdx].value = string.Empty;
			usernameHeaderLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginUsernameHeaderNormal");
			// The header colour is RGB (0, 173, 168) out of 255, the same value the real-name
			// headers use in their normal state.
			usernameHeaderLabel[visibleIdx].color = new Color(0, 173f / 255f, 168f / 255f);
			usernameSubHeaderLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginUsernameSubHeaderNormal");
		}

		[UsedImplicitly]
		public void ViewPrivacyPolicy()
		{
			ExternalLink.OpenPrivacyPolicyLink();
		}

		public void ResetRealNamePanel(string realName = "")
		{
			// While a challenge checkpoint is active, the checkpoint's copy of the form is reset
			// instead and the method returns. Only that path prefills realName, setting it both on
			// the input and in textBeforeFixes.
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointRealNameLoadingIndicator[visibleIdx].SetActive(false);
				ChallengeManager.Instance.checkpointRealNameInput[visibleIdx].value = realName;
				ChallengeManager.Instance.checkpointRealNameInput[visibleIdx].gameObject.GetComponent<SL_NGUIInput>().textBeforeFixes = realName;
				ChallengeManager.Instance.checkpointRealNameGradePopup[visibleIdx].value = ChallengeManager.Instance.checkpointRealNameGradePopup[visibleIdx].defaultItem;
				ChallengeManager.Instance.checkpointRealNameHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("RealNameHeader");
				ChallengeManager.Instance.checkpointRealNameHeader[visibleIdx].color = new Color(0, 173f / 255f, 168f / 255f);
				ChallengeManager.Instance.checkpointRealNameSubHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("RealNameSubHeader");
				// RGB (207, 211, 211) is the neutral border colour; SubmitRealName switches to
				// (239, 55, 66) for fields that fail validation.
				ChallengeManager.Instance.checkpointRealNameInputBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
				ChallengeManager.Instance.checkpointRealNameGradeBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
				return;
			}
			
			realNameLoadingIndicator[visibleIdx].SetActive(false);
			realNameInput[visibleIdx].value = string.Empty;
			realNameGradePopup[visibleIdx].value = realNameGradePopup[visibleIdx].defaultItem;
			realNameHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("RealNameHeader");
			realNameHeader[visibleIdx].color = new Color(0, 173f / 255f, 168f / 255f);
			realNameSubHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("RealNameSubHeader");
			realNameInputBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
			realNameGradeBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
		}

		public void SubmitRealName()
		{
			// Both branches apply the same rules, one to the checkpoint form and one to the login
			// form. Both fields are checked before returning, so both borders are updated in a
			// single pass.
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				bool error = false;
				if (ChallengeManager.Instance.checkpointRealNameInput[visibleIdx].value.Trim() == string.Empty)
				{
					ChallengeManager.Instance.checkpointRealNameInputBorder[visibleIdx].color = new Color(239f / 255f, 55f / 255f, 66f / 255f);
					error = true;
				}
				else
				{
					ChallengeManager.Instance.checkpointRealNameInputBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
				}
				// A null selection, or the popup's default item, counts as no grade chosen.
				if (ChallengeManager.Instance.checkpointRealNameGradePopup[visibleIdx].value == null || ChallengeManager.Instance.checkpointRealNameGradePopup[visibleIdx].value == ChallengeManager.Instance.checkpointRealNameGradePopup[visibleIdx].defaultItem)
				{
					ChallengeManager.Instance.checkpointRealNameGradeBorder[visibleIdx].color = new Color(239f / 255f, 55f / 255f, 66f / 255f);
					error = true;
				}
				else
				{
					ChallengeManager.Instance.checkpointRealNameGradeBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
				}

				if (error)
				{
					ChallengeManager.Instance.checkpointRealNameHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
					ChallengeManager.Instance.checkpointRealNameSubHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("RealNameError");
					ChallengeManager.Instance.checkpointRealNameHeader[visibleIdx].color = new Color(239f / 255f, 55f / 255f, 66f / 255f);
					// On any error the preview hero crossfades to its defeated animation over 0.25
					// seconds, and nothing is submitted.
					ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>().CrossFade("defeated", .25f);
					return;
				}

				// The name that is sent is the trimmed textBeforeFixes of the input's
				// SL_NGUIInput, while the emptiness check above reads the input's value.
				string realname = ChallengeManager.Instance.checkpointRealNameInput[visibleIdx].gameObject.GetComponent<SL_NGUIInput>().textBeforeFixes.Trim();
				string grade = ChallengeManager.Instance.checkpointRealNameGradePopup[visibleIdx].value;

				ChallengeManager.Instance.checkpointRealNameLoadingIndicator[visibleIdx].SetActive(true);
				SocialManager.Instance.SubmitRealNameAndGrade(realname, grade, gameObject);

				// In the checkpoint path the local user info is refreshed and saved with the new
				// name.
				MakerAssets.Instance.SetLocalUserInfo(false);
				SocialManager.Instance.localUserInfo.realname = realname;
				SocialManager.Instance.localUserInfo.Save();

				AnalyticsManager.Instance.LogEvent("Checkpoint:RealName:Submit");
				return;
			}

			{
				bool error = false;
				if (realNameInput[visibleIdx].value.Trim() == string.Empty)
				{
					realNameInputBorder[visibleIdx].color = new Color(239f / 255f, 55f / 255f, 66f / 255f);
					error = true;
				}
				else
				{
					realNameInputBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
				}
				if (realNameGradePopup[visibleIdx].value == null || realNameGradePopup[visibleIdx].value == realNameGradePopup[visibleIdx].defaultItem)
				{
					realNameGradeBorder[visibleIdx].color = new Color(239f / 255f, 55f / 255f, 66f / 255f);
					error = true;
				}
				else
				{
					realNameGradeBorder[visibleIdx].color = new Color(207f / 255f, 211f / 255f, 211f / 255f);
				}

				if (error)
				{
					realNameHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
					realNameSubHeader[visibleIdx].text = LanguageManager.Instance.GetTextValue("RealNameError");
					realNameHeader[visibleIdx].color = new Color(239f / 255f, 55f / 255f, 66f / 255f);
					ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>().CrossFade("defeated", .25f);
					return;
				}

				string realname = realNameInput[visibleIdx].gameObject.GetComponent<SL_NGUIInput>().textBeforeFixes.Trim();
				string grade = realNameGradePopup[visibleIdx].value;

				realNameLoadingIndicator[visibleIdx].SetActive(true);
				SocialManager.Instance.SubmitRealNameAndGrade(realname, grade, gameObject);

				// In the login path the local user info is only updated in memory, and it is
				// created first if it is missing.
				if (SocialManager.Instance.localUserInfo == null)
				{
					SocialManager.Instance.localUserInfo = new UserInfo();
				}

				SocialManager.Instance.localUserInfo.realname = realname;
				AnalyticsManager.Instance.LogEvent("Login:RealName:Submit");
			}
		}

		/// <summary>
		/// Maps 1 to K-2 and 2 to 3-4. Any other value, including 0 or a negative number, gives
		/// 5-8.
		/// </summary>
		public static string GetGradeFromCurriculum(int curric)
		{
			if (curric == 1) return "K-2";
			else if (curric == 2) return "3-4";
			else return "5-8";
		}

		public void BackFromRealName()
		{
			realNamePanel.SetActive(false);
			classChoicePanel.SetActive(true);
		}

		public void WelcomeNextButtonPressed()
		{
			// Stops the welcome music that OnCreatedUser started. Online, the login screen is
			// hidden with newUser set; offline, the stored username, password and id are used for
			// an offline login.
			MasterAudio.StopAllOfSound("WelcomeLoop");
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				StartCoroutine(HideLoginScreen(newUser: true));
			}
			else
			{
				HandleSocialEvents.Instance.LoginOffline(SocialManager.Instance.m_sUsername, SocialManager.Instance.m_sPassword, SocialManager.Instance.m_nUserID);
			}
		}

		public void BackToMakingHeroPressed()
		{
			// Re-enters the editor with the same temp hero, so editing continues on the design
			// created in StartMakeHeroButtonPressed.
			ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);
			DesignManager.Instance.selectedDesign = _tempHero;
			DesignManager.Instance.StartGoToEditor("Edit", SelectedGalleryItem.Instance.editButton, false, EnuDesignType.NoModule, false);
		}

		[UsedImplicitly] public void NotInSchoolPressed()
		{
			ipDetectedPanel.SetActive(false);
			ChallengeManager.Instance.OpenCheckpointOfType(true, false);
			AnalyticsManager.Instance.LogEvent("User:Create:NotInDetectedIp");
		}
		public void YesInSchoolPressed()
		{
			ipDetectedPanel.SetActive(false);
			classChoicePanel.SetActive(true);
			AnalyticsManager.Instance.LogEvent("User:Create:YesInDetectedIp");
		}

		public void BackToIpDetectedPanel()
		{
			// Leaving class choice undoes a school setup: the category settings are reset to zero
			// and empty values, and the stored codes are cleared.
			if (UserSettings.Instance.IsSchoolUser)
			{
				UserSettings.Instance.UpdateUserCategorySettings(0, "", 0);
				SocialManager.Instance.ClearCodes();
			}
			classChoicePanel.SetActive(false);
			ipDetectedPanel.SetActive(true);
		}

		public void ClassCodeNextButtonPressed()
		{
			// Verifies the friendly code of the first class whose title equals the popup's
			// selected text. When no title matches, nothing is sent, but the loading indicator is
			// still shown.
			foreach (var detectedClass in _detectedClasses)
			{
				if (detectedClass.title == classChoicePopup[visibleIdx].value)
				{
					SocialManager.Instance.VerifyClassCode(detectedClass.friendlyCode, HandleSocialEvents.Instance.gameObject);
					break;
				}
			}
			classChoiceLoading[visibleIdx].SetActive(true);
			AnalyticsManager.Instance.LogEvent("User:Create:SetClass");
		}

		public void ChooseClassResponse(bool success)
		{
			classChoiceLoading[visibleIdx].SetActive(false);
			classChoicePanel.SetActive(false);
			
			// Teachers go straight to the welcome sequence, while everyone else gets a cleared
			// real-name form.
			if (SocialManager.Instance.isTeacher)
			{
				OnCreatedUser();
			}
			else
			{
				ResetRealNamePanel();
				realNamePanel.SetActive(true);
			}
		}
		private void ResetSubmitUsernameButton()
		{
			_usernameSuggested = false;
		}
		
		public void OnCreatedUser()
		{
			// The camera moves and rotates to the welcome pose over one second. Its orthographic
			// size goes to 44 through AdjustCameraOrthoSize, which iTween calls by name on each
			// update.
			iTween.MoveTo(ReferenceManagerSplash.Instance.home3DSceneCamera.gameObject, iTween.Hash("position", ReferenceManagerSplash.Instance.home3DSceneTransformWelcomeHero.transform.position, "time", 1f, "easetype", "easeInOutCubic"));
			iTween.RotateTo(ReferenceManagerSplash.Instance.home3DSceneCamera.gameObject, iTween.Hash("rotation", ReferenceManagerSplash.Instance.home3DSceneTransformWelcomeHero.transform, "time", 1f, "easetype", "easeInOutCubic"));
			iTween.ValueTo(gameObject, iTween.Hash("from", ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize, "to", 44f, "time", 1f, "easetype", "easeInOutCubic", "onupdate", "AdjustCameraOrthoSize", "onupdatetarget", gameObject));

			ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>().Play("chickenDance");

			MasterAudio.PlaySoundAndForget("SlideIn");
			MasterAudio.PlaySoundAndForget("WelcomeLoop");

			// Resets the per-user tutorial flags and cached lists so the new account starts fresh.
			creatingUser = false;
			SocialManager.Instance.doneCustomPartTutorial = false;
			SocialManager.Instance.closedCustomPartPrompt = false;
			HandleSocialEvents.Instance.ClearLists();

			ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
			loginOrNewPanel.SetActive(false);
			loginStep1.SetActive(true);
			ChallengeManager.Instance.checkpointRoot.SetActive(false);
			
			MakerAssets.Instance.SetLocalUserInfo();
			SocialManager.Instance.LoadUserList();

			createdUserThisSession = true;
			HideErrors();
			loginUserPanel.SetActive(false);
			// The next button is hidden here and shown later by the ShowWelcomeNextButton
			// coroutine. For example, the username Sam is shown as "Sam!".
			welcomeUserNextButton[visibleIdx].gameObject.SetActive(false);
			welcomeUsernameLabel[visibleIdx].text = SocialManager.Instance.m_sUsername + "!";
			welcomeUserPanel.SetActive(true);
			
			StartCoroutine("ShowWelcomeNextButton");
			AnalyticsManager.Instance.LogEvent("User:Create:Complete");
		}

		public void OnBackToLoginButtonPressed()
		{
			createNewUserPanel.SetActive(false);
			loginStep3a.SetActive(false);
			offlineOverlays[visibleIdx].SetActive(!SocialManager.Instance.m_bIsConnectedToInternet);
			loginUserPanel.SetActive(true);
			// Restores the default camera pose and an orthographic size of 60, replacing the 44
			// set in OnCreatedUser.
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.position;
			ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = ReferenceManagerSplash.Instance.home3DSceneTransformDefault.rotation;
			ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = 60f;
			// Any logged-in session is ended on the way back to the login panel.
			if (SocialManager.IsLoggedIn)
			{
				LogOut();
			}
		}
		public void ReceiveLaunchLoginData(string uri)
		{
			var data = GetUriData(uri);
			// AutoLogin defaults to 1, so auto-login is on unless the preference has been set to
			// another value.
			ProcessUriData(data,PlayerPrefs.GetInt("AutoLogin", 1) == 1);
		}
		string GetUriData(string uri)
		{
			// Returns null for an empty uri, or when the scheme marker is missing or nothing
			// follows it.
			if (!string.IsNullOrEmpty(uri))
			{
				var prefixWithSchema = GetURISubstring(uri, "cynera://");
				if (prefixWithSchema != "")
				{
					return prefixWithSchema;
				}
			}

			return null;
		}
		string GetURISubstring(string uri, string marker)
		{
			var output = "";
			if (!string.IsNullOrEmpty(uri))
			{
				// Only the part between the first and second occurrence of marker is kept. For
				// example, "x" + marker + "a" + marker + "b" gives "a".
				var result = uri.Split(new string[] { marker }, StringSplitOptions.None);
				// Fewer than two parts means the marker never appears in the uri, so the empty
				// string is returned.
				if (result.Length > 1)
				{
					output = result[1];
				}
			}

			return output;
		}

	}
}
