/*
 * Drives one modal popup whose behaviour is chosen by the type field. ShowTextInputPopup sets the
 * type and pre-fills the inputs, and the left, right and center button handlers then validate,
 * submit or cancel according to that type. The handlers close the popup by destroying its game
 * object, unless an input check or the connection check stops them. The same four inputs are
 * reused across types: for proxy credentials, textInput holds the user, emailInput the host,
 * thirdInput the port and fourthInput the password. InputSelected and InputDeselected slide
 * parentElement so the focused input sits at a fixed world height, then return it to the local
 * height stored in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ArabicSupport;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class TextInputPopup : MonoBehaviour, IPopupCenterButtonClickable, IPopupRightButtonClickable, IPopupLeftButtonClickable
	{
		/// <summary>
		/// Moved up and down by InputSelected and CheckDeselect; its local y at Awake is the rest
		/// height.
		/// </summary>
		public Transform parentElement;

		public GameObject popupRoot;

		public GameObject iconRoot;

		public UISprite icon;

		public UISprite iconBackground;

		public UILabel titleLabel;

		public UILabel messageLabel;

		public UIButtonSelectable buttonLeft;

		public UIButtonSelectable buttonRight;

		public UIButtonSelectable buttonCenter;

		public UIInput textInput;

		public GameObject emailArea;

		public Transform emailLabel;

		public UIInput emailInput;

		public UIInput thirdInput;

		public UIInput fourthInput;

		public TutorialBrowseObject exampleBrowseObject;

		public UIInput licenseInput;

		public UISprite licenseTick;

		public GameObject licenseLoadingIndicator;

		public GameObject licenseError;

		public Transform backgroundTransform;

		public Transform borderTransform;

		/// <summary>
		/// Optional button that the right and center handlers, and a completed left-button submit,
		/// deselect before closing.
		/// </summary>
		[HideInInspector]
		public UIButtonSelectable buttonToUncheck;

		/// <summary>
		/// Popup variant set by ShowTextInputPopup; every button handler branches on it.
		/// </summary>
		public EnuTextInputPopupType type;

		public GameObject maskedMakerFace;

		public GameObject maskedMakerSpeechBubble;

		public GameObject incorrectEmailError;

		public GameObject missingNameError;

		public GameObject missingSchoolError;

		/// <summary>
		/// Rest local y of parentElement, which CheckDeselect tweens back to; it keeps its
		/// serialized value if parentElement is unset.
		/// </summary>
		public float _localY;

		private void Awake()
		{
			if (parentElement)
			{
				_localY = parentElement.transform.localPosition.y;
			}
		}

		private void Start()
		{
			if ((bool)licenseLoadingIndicator)
			{
				// Spins the licence spinner endlessly, one full turn backwards about z every 7
				// seconds with linear easing.
				iTween.RotateBy(licenseLoadingIndicator, iTween.Hash("z", -1f, "time", 7f, "easetype", "linear", "looptype", "loop"));
			}
		}

		public void InputSelected(UIInput input)
		{
			// Offset that brings the input's world y to 0.5; for example, an input at y -1.2 gives
			// 1.7, so parentElement moves up by 1.7.
			float y = 0.5f - input.transform.position.y;
			float y2 = (parentElement.position + Vector3.up * y).y;
			// Stopping a running tween first keeps a slide-back from CheckDeselect from competing
			// with this move.
			iTween.Stop(parentElement.gameObject);
			iTween.MoveTo(parentElement.gameObject, iTween.Hash("y", y2, "time", 0.5f, "easetype", "easeOutBack"));
		}

		public void InputDeselected()
		{
			// Restarting by name cancels an earlier wait so only one slide-back is pending;
			// Unity's StopCoroutine by string only stops coroutines that were started by string.
			StopCoroutine("CheckDeselect");
			StartCoroutine("CheckDeselect");
		}

		private IEnumerator CheckDeselect()
		{
			// Holds the popup in place while the pointer is over any of the three buttons, so a
			// click on a button lands before the popup slides; it moves once the hover leaves.
			while (UICamera.hoveredObject != null && ((buttonLeft != null && UICamera.hoveredObject == buttonLeft.gameObject) || (buttonRight != null && UICamera.hoveredObject == buttonRight.gameObject) || (buttonCenter != null && UICamera.hoveredObject == buttonCenter.gameObject)))
			{
				yield return null;
			}
			iTween.Stop(parentElement.gameObject);
			// Uses islocal because _localY is a local coordinate, whereas InputSelected tweens in
			// world space.
			iTween.MoveTo(parentElement.gameObject, iTween.Hash("y", _localY, "time", 0.5f, "islocal", true, "easetype", "easeOutBack"));
		}

		public List<UIButtonSelectable> GetPopupButtons()
		{
			// Returns assigned buttons whose own active flag is set, in left, right, center order;
			// activeSelf ignores whether a parent is inactive.
			List<UIButtonSelectable> activeButtons = new List<UIButtonSelectable>();
			if (buttonLeft != null && buttonLeft.gameObject.activeSelf)
			{
				activeButtons.Add(buttonLeft);
			}
			if (buttonRight != null && buttonRight.gameObject.activeSelf)
			{
				activeButtons.Add(buttonRight);
			}
			if (buttonCenter != null && buttonCenter.gameObject.activeSelf)
			{
				activeButtons.Add(buttonCenter);
			}
			return activeButtons;
		}

		public void ShowTextInputPopup(EnuTextInputPopupType eType, Color backgroundColour)
		{
			// The proxy path returns early, so small-screen scaling, email pre-fill and the
			// challenge preview are skipped.
			if (eType == EnuTextInputPopupType.SetProxyCredentials)
			{
				type = EnuTextInputPopupType.SetProxyCredentials;
				textInput.value = ((PlayerPrefs.GetString("proxyDomain") != "") ? (PlayerPrefs.GetString("proxyDomain") + "\\") : "") + PlayerPrefs.GetString("proxyUsername");
				fourthInput.value = PlayerPrefs.GetString("proxyPassword");
				emailInput.value = PlayerPrefs.GetString("proxyHost");
				thirdInput.value = PlayerPrefs.GetString("proxyPort");
				return;
			}
			type = eType;
			// Pre-fills the address only for a logged-in, non-default account whose stored email
			// passes the same pattern used on submit.
			if (eType == EnuTextInputPopupType.SendSTLEmail && SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser && Regex.IsMatch(SocialManager.Instance.m_sEmail, "^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\\.)+(?:[A-Z]{2,}|museum)$", RegexOptions.IgnoreCase))
			{
				emailInput.value = SocialManager.Instance.m_sEmail;
			}
			// School details keep their normal scale on small screens.
			if (PerfManager.Instance.isSmallScreen && eType != EnuTextInputPopupType.SchoolDetails)
			{
				base.transform.localScale = PopupManager.smallScreenPopupScale;
			}
			if (eType == EnuTextInputPopupType.SetChallengeInfo)
			{
				// Live preview: typing in emailInput (the title) or textInput (the description)
				// refreshes the example browse object.
				EventDelegate.Add(emailInput.onChange, UpdateExampleTutorialObject);
				EventDelegate.Add(textInput.onChange, UpdateExampleTutorialObject);
				DesignInfo design = ReplayManager.Instance.ReplayerShapeCanvas.GetDesign();
				string authorName = design.authorName;
				// Arabic puts the author name before the localized label; other languages put it
				// after.
				if (ArabicFixer.IsCurrentLanguageArabic)
				{
					exampleBrowseObject.authorLabel.text = authorName + " " + LanguageManager.Instance.GetTextValue("DetailsPanel1");
				}
				else
				{
					exampleBrowseObject.authorLabel.text = LanguageManager.Instance.GetTextValue("DetailsPanel1") + " " + authorName;
				}
				if (design.snapshotThumbnail != null)
				{
					exampleBrowseObject.designTex.mainTexture = design.snapshotThumbnail;
				}
			}
		}

		public void UpdateExampleTutorialObject()
		{
			// Copies the title and description inputs into the preview labels.
			exampleBrowseObject.titleLabel.text = emailInput.value;
			exampleBrowseObject.descriptionLabel.text = textInput.value;
		}

		public void OnLeftButtonClicked()
		{
			// When offline, proxy settings are still saved and the popup closes; other types only
			// get a connection error, and the popup stays open.
			if (!SocialManager.IsConnectedToInternet)
			{
				if (type == EnuTextInputPopupType.SetProxyCredentials)
				{
					// Argument order is host, port, user field and password, matching the pre-fill
					// in ShowTextInputPopup.
					SocialManager.Instance.SetProxyInfo(true, emailInput.value, thirdInput.value, textInput.value, fourthInput.value);
					UnityEngine.Object.Destroy(base.gameObject);
				}
				else
				{
					LanguageManager languageManager = LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("ConnectionErrorTitle"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"), null);
				}
				return;
			}
			else
			{
				if (textInput != null)
				{
					// Trimmed value is written back so later checks and the submitted text carry
					// no outer spaces.
					textInput.value = textInput.value.Trim();
				}
				string email = "";
				// The email and message-length checks below apply to every type except proxy and
				// challenge.
				if (type != EnuTextInputPopupType.SetProxyCredentials && type != EnuTextInputPopupType.SetChallengeInfo)
				{
					// A logged-in, non-default account reuses its own address, except for STL
					// export, which mails to the typed address.
					if (SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser && type != EnuTextInputPopupType.SendSTLEmail)
					{
						email = SocialManager.Instance.m_sEmail;
					}
					else
					{
						email = emailInput.value.Trim();
						emailInput.value = email;
						if (email == "" || !Regex.IsMatch(email, "^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\\.)+(?:[A-Z]{2,}|museum)$", RegexOptions.IgnoreCase))
						{
							AnalyticsManager.Instance.LogEvent("Popup:Fail:Email", (int)type);
							ShowEmailError();
							return;
						}
					}
					// Types other than STL, feedback and school details need a trimmed message of
					// at least 5 characters, so "ok" is refused.
					if (type != EnuTextInputPopupType.SendSTLEmail && type != EnuTextInputPopupType.Feedback && type != EnuTextInputPopupType.SchoolDetails && textInput.value.Length < 5)
					{
						AnalyticsManager.Instance.LogEvent("Popup:Fail:Message", (int)type);
						LanguageManager languageManager = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle36"), languageManager.GetTextValue("PopupContent60"), languageManager.GetTextValue("ButtonOk"), null);
						return;
					}
				}
				// Types without a case here, such as ReportUser, go straight to the common close
				// below.
				switch (type)
				{
				case EnuTextInputPopupType.SetChallengeInfo:
				{
					// Both title and description are required; if either is blank, the method
					// returns with the popup still open.
					if (string.IsNullOrEmpty(emailInput.value.Trim()) || string.IsNullOrEmpty(textInput.value.Trim()))
					{
						return;
					}
					ShapeManager.Instance.ShowLoadingIndicator(false);
					DesignInfo design = ReplayManager.Instance.ReplayerShapeCanvas.GetDesign();
					SocialManager.Instance.AddUserChallenge(emailInput.value.Trim(), textInput.value.Trim(), (int)design.designType, design.globalUID, 12, HandleSocialEvents.Instance.gameObject, -1, thirdInput.value.Trim());
					// Marks the design as shared and saves that flag with its metadata.
					design.isShared = true;
					design.SaveMetadata(true);
					break;
				}
				case EnuTextInputPopupType.ReplayComment:
				{
					// A blank reply adds no replay step but still closes the popup.
					if (!string.IsNullOrEmpty(textInput.value.Trim()))
					{
						ReplayManager.Instance.InsertReplayStep(DataModel.UndoRedoType.ADD_COMMENT, textInput.value.Trim());
					}
					break;
				}
				case EnuTextInputPopupType.SendSTLEmail:
				{
					AnalyticsManager.Instance.LogEvent("Popups:GetSTL:ByEmail");
					// Downloads are counted only when a positive limit exists; the local counter
					// is bumped before the server call.
					if (SocialManager.Instance.stlLimit > 0)
					{
						SocialManager.Instance.stlDownloads++;
						SocialManager.Instance.IncrementStlDownloads(HandleSocialEvents.Instance.gameObject);
					}
					// Here email is always the typed address, because the logged-in branch above
					// excludes this type.
					SocialManager.Instance.ExportDesignToSTL(DesignManager.Instance.selectedDesign.globalUID, email, false, HandleSocialEvents.Instance.gameObject);
					LanguageManager languageManager = LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("DialogTitle12"), languageManager.GetTextValue("PopupContent18"), languageManager.GetTextValue("ButtonOk"), null);
					break;
				}
				case EnuTextInputPopupType.SchoolDetails:
				{
					// All three errors are hidden first, so only the first failing check shows, in
					// the order school, name, email.
					missingSchoolError.SetActive(value: false);
					missingNameError.SetActive(value: false);
					incorrectEmailError.SetActive(value: false);
					// For this type, textInput holds the school and thirdInput the name, judged by
					// which error each one raises.
					if (textInput.value.Trim() == string.Empty)
					{
						missingSchoolError.transform.localScale = Vector3.zero;
						missingSchoolError.SetActive(value: true);
						iTween.ScaleTo(missingSchoolError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
						return;
					}
					if (thirdInput.value.Trim() == string.Empty)
					{
						missingNameError.transform.localScale = Vector3.zero;
						missingNameError.SetActive(value: true);
						iTween.ScaleTo(missingNameError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
						return;
					}
					// The common check is skipped for logged-in accounts, so this always validates
					// the typed address that is submitted.
					email = emailInput.value.Trim();
					emailInput.value = email;
					if (!Regex.IsMatch(email, "^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\\.)+(?:[A-Z]{2,}|museum)$", RegexOptions.IgnoreCase))
					{
						incorrectEmailError.transform.localScale = Vector3.zero;
						incorrectEmailError.SetActive(value: true);
						iTween.ScaleTo(incorrectEmailError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
						return;
					}
					SocialManager.Instance.SendSchoolDetails(educator: false, thirdInput.value, email, textInput.value, string.Empty, HandleSocialEvents.Instance.gameObject);
					LanguageManager languageManager = LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("DialogTitle13"), languageManager.GetTextValue("QuestionSchoolDetailsReceived"), languageManager.GetTextValue("ButtonOk"), null);
					break;
				}
				case EnuTextInputPopupType.SetProxyCredentials:
					// Online saving also requests a new connection check, unlike the offline save
					// above.
					SocialManager.Instance.SetProxyInfo(true, emailInput.value, thirdInput.value, textInput.value, fourthInput.value, checkForNewConnection: true);
					break;
				case EnuTextInputPopupType.Feedback:
				{
					// Device description sent along with the feedback text and the captured output
					// log.
					string deviceInfo = "Device type: " + SystemInfo.deviceType.ToString() + " / name: " + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel.ToString() + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform.ToString();
					string outputLogData = SocialManager.Instance.GetOutputLogData();
					// Sent only when this flag says online; otherwise the text is dropped and the
					// popup still closes.
					if (SocialManager.Instance.m_bIsConnectedToInternet)
					{
						SocialManager.Instance.EmailUserQuestion(textInput.value, deviceInfo, outputLogData);
					}
					break;
				}
				case EnuTextInputPopupType.CommentReply:
				{
					string comment = textInput.value.Trim();
					// For Arabic text, the component's pre-fix text is sent instead of the
					// display-shaped value, when that component exists.
					if (ArabicFixer.HasArabicCharacters(comment) && textInput.GetComponent<SL_NGUIInput>())
					{
						comment = textInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
					}
					// Target is the open gallery design, or otherwise the part before the first
					// ':' of the selected notification's target id; for example, "abc:7" gives
					// "abc".
					string targetId = (DesignManager.Instance.selectedGalleryItemRoot.activeSelf ? DesignManager.Instance.selectedDesign.globalUID : NotificationsManager.Instance.messageScroller._selectedGroupNotification.targetId.Split(':')[0]);
					int parentCommentId = (DesignManager.Instance.selectedGalleryItemRoot.activeSelf ? SelectedGalleryItem.Instance.currentCommentParentId : NotificationsManager.Instance.messageScroller.replyingToCommentId);
					int replyId = 0;
					// Only the gallery view inserts the reply locally first and sends the returned
					// id; from notifications, replyId stays 0.
					if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
					{
						replyId = SelectedGalleryItem.Instance.commentList.AddCommentReply(comment, SelectedGalleryItem.Instance.currentCommentParentId);
					}
					// The timestamp is UTC and uses the invariant culture, so its format does not
					// vary with device locale.
					SocialManager.Instance.AddComment(targetId, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), comment, 0, HandleSocialEvents.Instance.gameObject, -1, "", parentCommentId, replyId);
					break;
				}
				}
			}
			// Each online left-button path that passes its checks reaches here, so the gallery's
			// extended comment box closes whatever the type.
			SelectedGalleryItem.Instance.CloseExtendedAddComment();
			if (buttonToUncheck != null)
			{
				buttonToUncheck.ChangeSelection(selected: false);
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}

		private void ShowEmailError()
		{
			// Stopping the previous scale tween lets repeated failures restart the pop-in from
			// zero.
			iTween.Stop(incorrectEmailError);
			incorrectEmailError.transform.localScale = Vector3.zero;
			incorrectEmailError.SetActive(value: true);
			iTween.ScaleTo(incorrectEmailError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
		}

		public void OnRightButtonClicked()
		{
			if (buttonToUncheck != null)
			{
				buttonToUncheck.ChangeSelection(selected: false);
			}
			if (type == EnuTextInputPopupType.SetProxyCredentials)
			{
				// Cancelling proxy entry abandons the pending connection test and data retrieval.
				SocialManager.Instance.initialConnectionTestInProgress = false;
				LoginManager.Instance.HideLoadingIndicator();
				HandleSocialEvents.Instance.CancelDataRetrieval(true);
			}
			else if (type == EnuTextInputPopupType.SendSTLEmail)
			{
				// Right button on the STL email popup starts the in-app export instead, handing it
				// RequestServerSTLGeneration.
				STLExportService.Instance.StartUserSTLExportProcess(DesignManager.Instance.selectedDesign, RequestServerSTLGeneration);
			}
			else if (type == EnuTextInputPopupType.ReportUser)
			{
				// Restores the user popup's panel and buttons.
				PopupManager.Instance.currentUserPopup.isoPanel.SetActive(value: true);
				PopupManager.Instance.currentUserPopup.buttonRoot.SetActive(value: true);
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}

		private void RequestServerSTLGeneration()
		{
			LanguageManager instance = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitleGettingStl"), instance.GetTextValue("PopupContentGettingStl"), instance.GetTextValue("ButtonOk"), null);
			// Passes an empty address with the true flag, unlike the email path, which passes the
			// typed address with false.
			SocialManager.Instance.ExportDesignToSTL(DesignManager.Instance.selectedDesign.globalUID, "", true, HandleSocialEvents.Instance.gameObject);
			// Brings the next notification poll forward to 10 seconds.
			NotificationsManager.Instance.NextNotificationPollInSeconds(10f);
			AnalyticsManager.Instance.LogEvent("Popups:GetSTL:InApp");
			// Same limit-gated download counting as the email path.
			if (SocialManager.Instance.stlLimit > 0)
			{
				SocialManager.Instance.stlDownloads++;
				SocialManager.Instance.IncrementStlDownloads(HandleSocialEvents.Instance.gameObject);
			}
		}

		public void OnCenterButtonClicked()
		{
			if (buttonToUncheck != null)
			{
				buttonToUncheck.ChangeSelection(selected: false);
			}
			// The center button only deselects and closes.
			UnityEngine.Object.Destroy(base.gameObject);
		}

		[Obsolete("Appears unused.")]
		public void NotInSchoolPressed()
		{
			LanguageManager instance = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitleNoSchool"), instance.GetTextValue("PopupContentNoSchool"), instance.GetTextValue("ButtonOk"), null, string.Empty);
			UnityEngine.Object.Destroy(base.gameObject);
		}

		public void UpdateLicenceSection()
		{
			// A refresh counts as a successful licence check; the tick is then hidden again for
			// users who are not school users.
			HideLicenceInputLoadingIndicator(hasSucceeded: true);
			if (!UserSettings.Instance.IsSchoolUser)
			{
				licenseTick.enabled = false;
			}
		}

		public void HideLicenceInputLoadingIndicator(bool hasSucceeded)
		{
			// A false result shows the error and hides the tick; a true result does the reverse
			// and notifies the popup manager.
			licenseLoadingIndicator.SetActive(value: false);
			licenseError.SetActive(!hasSucceeded);
			licenseTick.enabled = hasSucceeded;
			if (hasSucceeded)
			{
				PopupManager.Instance.LicenseKeyAdded();
			}
		}

		[Obsolete("Appears unused.")]
		public void LicenseInputChanged()
		{
			licenseError.SetActive(value: false);
		}

		[Obsolete("Appears unused.")]
		public void SubmitLicenceCode(UIInput licenseInput)
		{
			// A visible spinner means a check is running, so repeated submits are ignored.
			if (!licenseLoadingIndicator.activeSelf)
			{
				string text = licenseInput.value.Trim();
				if (!SocialManager.Instance.m_bIsConnectedToInternet)
				{
					PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), LanguageManager.Instance.GetTextValue("ButtonOk"), null);
				}
				else if (UserSettings.Instance.VerifyUnlockCode(text, licenseInput))
				{
					// A started verification hides the tick and shows the spinner, which also
					// blocks further submits through the check above.
					licenseTick.enabled = false;
					licenseLoadingIndicator.SetActive(value: true);
				}
			}
		}
	}
}
