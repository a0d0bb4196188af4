/*
 * Runs a two-page account-deletion popup where the user moves past a first page, types a password
 * and submits it. DeleteAccount checks login and connectivity and shows an info popup if either
 * check fails. Otherwise it swaps the content for a load panel and sends the password, a log
 * message and a device description to SocialManager. HidePasswordInputLoadingIndicator takes the
 * outcome. On success it shows a done panel, animates a tick, then deletes local data, logs out
 * and destroys the popup. On failure it restores the content and flags the password as wrong.
 */
using System;
using System.Collections;
using DG.Tweening;
using CyneRa.Settings;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class PopupDeleteAccount : MonoBehaviour
	{
		public GameObject popupRoot;
		public GameObject contentPanel;
		public GameObject loadPanel;
		public GameObject donePanel;
		public UISprite overlayBackground;
		public GameObject pageOne;
		public GameObject pageTwo;
		public GameObject tick;
		public GameObject showLine;
		public UIInput passwordInput;
		public UISprite passwordBorder;
		public GameObject passwordIncorrect;
		public GameObject okButton;
		public UISprite okButtonInner;
		public GameObject cancelButton;
		private LoadingIndicator passwordInputLoadingIndicator;
		/// <summary>
		/// Both tints are set in Awake and used by Start and OnPasswordChanged to show whether the
		/// OK button is active.
		/// </summary>
		private Color disabledColor;
		private Color enabledColor;

		private void Awake()
		{
			this.disabledColor = MEColors.GetColor(MEColors.EnuMEColors.LightGrey, 1f);
			this.enabledColor = MEColors.GetColor(MEColors.EnuMEColors.Lime, 1f);
			// An alpha of 176/255 (about 0.69) dims the screen behind the popup while leaving it
			// faintly visible.
			this.overlayBackground.color = MEColors.GetColor(MEColors.EnuMEColors.Black, 176f / 255f);
			this.cancelButton.SetActive(true);
			this.passwordInput.value = "";
		}

		private void Start()
		{
			this.pageOne.SetActive(true);
			this.pageTwo.SetActive(false);
			this.passwordIncorrect.SetActive(false);
			this.passwordBorder.color = MEColors.GetColor(MEColors.EnuMEColors.MidGrey, 1f);
			// Start runs after Awake, so disabledColor is already set here; OK begins greyed to
			// match the empty password field.
			this.okButtonInner.color = this.disabledColor;
		}

		public void GoToPageTwo()
		{
			this.pageOne.SetActive(false);
			this.pageTwo.SetActive(true);
		}

		public void DeleteAccount()
		{
			// The password is copied and then cleared before any check, so the field ends up empty
			// on every path, including both early info popups.
			string value = this.passwordInput.value;
			this.passwordInput.value = "";
			if (!SocialManager.IsLoggedIn)
			{
				LanguageManager instance = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle76", true, null), instance.GetTextValue("PopupContent8", true, null), instance.GetTextValue("ButtonOk", true, null), null, "", PopupType.message, "", "", false);
			}
			else if (!SocialManager.IsConnectedToInternet)
			{
				LanguageManager instance = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle76", true, null), instance.GetTextValue("ConnectionError", true, null), instance.GetTextValue("ButtonOk", true, null), null, "", PopupType.message, "", "", false);
			}
			else
			{
				// The flag is raised before the request is sent.
				UserSettings.Instance.isWaitingForServerResponse = true;
				this.contentPanel.SetActive(false);
				this.loadPanel.SetActive(true);
				AnalyticsManager.Instance.LogEvent("Profile:Settings:DeleteAccount", -1f);
				string logMessage = "Account Deletion trigged by " + SocialManager.Instance.m_sUsername;
				string logDeviceInfo = string.Concat(new string[]
				{
					"Device type: ",
					SystemInfo.deviceType.ToString(),
					" / name: ",
					SystemInfo.deviceName,
					" / model: ",
					SystemInfo.deviceModel.ToString(),
					" / operating system: ",
					SystemInfo.operatingSystem,
					" / Application.platform: ",
                    Application.platform.ToString()
				});
				SocialManager.Instance.DeleteAccount(value, logMessage, logDeviceInfo, HandleSocialEvents.Instance.gameObject);
			}
		}

		public void HidePasswordInputLoadingIndicator(bool hasSucceeded)
		{
			if (this.passwordInputLoadingIndicator)
			{
				this.passwordInputLoadingIndicator.DeleteMe();
				this.passwordInputLoadingIndicator = null;
			}
			// The field is cleared again, so a failed attempt always asks for the password anew.
			this.passwordInput.value = "";
			this.loadPanel.SetActive(false);
			if (hasSucceeded)
			{
				this.donePanel.SetActive(true);
				this.overlayBackground.color = MEColors.GetColor(MEColors.EnuMEColors.Turquoise, 1f);
				Sequence s = DOTween.Sequence();
				// The tick scales to 1 over 0.5 s with an overshooting ease, then waits 3 s, so
				// the callback fires about 3.5 s after success.
				s.Append(this.tick.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack));
				s.AppendInterval(3f);
				s.AppendCallback(new TweenCallback(this.SuccessedTweenComplete));
				s.Play<Sequence>();
			}
			else
			{
				this.contentPanel.SetActive(true);
				this.passwordBorder.color = MEColors.GetColor(MEColors.EnuMEColors.WarmRed, 1f);
				this.passwordIncorrect.SetActive(true);
			}
		}

		private void SuccessedTweenComplete()
		{
			// DestroyPopup waits 0.5 s before destroying the popup, so the data deletion and
			// logout below run before it disappears.
			base.StartCoroutine(this.DestroyPopup());
			MakerAssets.Instance.DeleteLocalUserData();
			LoginManager.Instance.LogOut();
		}

		public void OnPasswordChanged()
		{
			if (string.IsNullOrEmpty(this.passwordInput.value))
			{
				// Disabling UIButtonScale only stops the press animation; the tint below gives the
				// visual cue.
				this.okButton.GetComponent<UIButtonScale>().enabled = false;
				this.okButtonInner.color = this.disabledColor;
			}
			else
			{
				this.okButton.GetComponent<UIButtonScale>().enabled = true;
				this.okButtonInner.color = this.enabledColor;
			}
		}

		private IEnumerator DestroyPopup()
		{
			yield return new WaitForSeconds(0.5f);
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}

		public void ShowHidePasswordButtonPressed()
		{
			// Standard becomes Password, and any other type becomes Standard; showLine is toggled
			// in step, and UpdateLabel redraws the text.
			this.passwordInput.inputType = ((this.passwordInput.inputType == UIInput.InputType.Standard) ? UIInput.InputType.Password : UIInput.InputType.Standard);
			this.showLine.SetActive(!this.showLine.activeSelf);
			this.passwordInput.UpdateLabel();
		}
	}
}
