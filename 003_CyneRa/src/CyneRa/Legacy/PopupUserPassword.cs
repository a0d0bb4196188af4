using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System;
using SmartLocalization;
using System.Collections.Generic;

namespace CyneRa.Legacy
{
	/**
	* Manages the pop-up where the user can change his/her password
	*
	**/
	public class PopupUserPassword : MonoBehaviour {
        public enum PopupType {
        	ASK,
        	CHANGE,
        	NEW
        }
        public PopupType popupType;
        public GameObject popupRoot;
        public GameObject iconRoot;
        public GameObject contentPanel;
        public GameObject loadPanel;
        public GameObject donePanel;
        public GameObject tick;
        public GameObject showLine;

        public UIInput currentPasswordInput;
        public UILabel currentPasswordLabel;
        public UIInput newPasswordInput;
        public UISprite passwordUIInputBorder;
        public GameObject passwordSubmitButton;
        public GameObject CancelButton;
        public Color passwordUIInputBorderColor;
        public GameObject errorMsg;
        private LoadingIndicator passwordInputLoadingIndicator;

        /// <summary>
		/// Inits the pop-up
		/// </summary>
        void Start (){
        	// The original border color is kept so it can be restored after it is turned red on a
        	// validation error.
        	if(passwordUIInputBorder != null) {
        		passwordUIInputBorderColor = passwordUIInputBorder.color;
        	}
        	// PopupType NEW is used to add a password to a non-password protected account server side (you still
        	// would have to send a valid password even though the server has none in case of such accounts)
        	if(popupType != PopupType.NEW) {
        		// the default password is sent in settings, if the password set matches the default password,
        		// ask the user to create a password given the default one doesn't count --> PopupType NEW
				if((SocialManager.Instance.m_sPassword == SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultHumanPassword")))
       						|| (SocialManager.Instance.m_sPassword == SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultUserPassword")))) {
	        		if (LanguageManager.Instance != null) {
                        currentPasswordInput.value = LanguageManager.Instance.GetTextValue("SettingsPanel22");
                    }
                    else {
                        currentPasswordInput.value = "None set";
                    }
                    // Toggles the input type and the show line so the placeholder text shows in
                    // plain characters instead of masked; calling it again would mask it back.
                    ShowHidePasswordButtonPressed(currentPasswordInput.label);
                    currentPasswordInput.gameObject.SetActive(true);
                    // Disabling the input and its collider keeps the placeholder from being
                    // edited, so SubmitPassword later reads back exactly the label text it
                    // compares against.
                    currentPasswordInput.enabled = false;
                    currentPasswordInput.GetComponent<BoxCollider>().enabled = false;
	        	}
	        	// Existing password for this account
	        	else {
        			if(currentPasswordInput) {
						currentPasswordInput.value = "";
						currentPasswordInput.enabled = true;
						currentPasswordInput.GetComponent<BoxCollider>().enabled = true;
						currentPasswordInput.gameObject.SetActive(true);
						currentPasswordLabel.enabled = true;
        			}
        		}
        	}
        	CancelButton.SetActive(true);
        	passwordSubmitButton.SetActive(true);
        	newPasswordInput.value = "";	
        	UserSettings.Instance.newPasswordInput = newPasswordInput;
        	UserSettings.Instance.currentPasswordInput = currentPasswordInput;
        }
        /// <summary>
		/// Called by the submit button
		/// </summary>
        public void SubmitPassword() {
			if(popupType == PopupType.ASK){
				LoginManager.Instance.OnSubmitStudentPassword(null);
				return;
			}
       		if(!SocialManager.IsLoggedIn) {
       			LanguageManager _lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(_lm.GetTextValue("PopupTitle76"), _lm.GetTextValue("PopupContent8"),
                    _lm.GetTextValue("ButtonOk"), null, "");
				return;
			}

			if (!SocialManager.IsConnectedToInternet)
			{
				LanguageManager _lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(_lm.GetTextValue ("PopupTitle76"), _lm.GetTextValue("ConnectionError"), 
                    _lm.GetTextValue("ButtonOk"), null, "");
				return;
			}

			// When there is no current password input, the placeholder label stands in for it,
			// which only passes the check below on accounts still using a default password.
			string defaultCurrentPasswordLabel = LanguageManager.Instance.GetTextValue("SettingsPanel22");
			string currentPassword= defaultCurrentPasswordLabel;
			if(currentPasswordInput) {
				currentPassword = currentPasswordInput.value;
			}
			string newPassword = newPasswordInput.value;
       		// Compares the password to the one stored if the account has one set
			if(popupType != PopupType.NEW) {
				// The placeholder text only passes here when the stored hash matches one of the
				// default passwords; typing the placeholder on a real account still falls through
				// to the ComparePassword check below.
				if(!(currentPassword == defaultCurrentPasswordLabel) || !SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultHumanPassword"))) {
					if(!(currentPassword == defaultCurrentPasswordLabel) || !SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultUserPassword"))) {
			       		// If current password fail, message
			       		if(!SocialManager.Instance.ComparePassword(currentPassword)) {
			       			// In group login the red border is the only feedback; no pop-up is
			       			// shown and the request is not sent.
			       			if(SocialManager.Instance.m_bGroupLoginChosen && passwordUIInputBorder != null) {
			       				passwordUIInputBorder.color = Color.red;
			       				return;
			       			}
							LanguageManager _lm = LanguageManager.Instance;
				        	PopupManager.Instance.ShowInfoPopup(_lm.GetTextValue ("PopupTitle76"), _lm.GetTextValue("PopupContent62"), 
                                _lm.GetTextValue("ButtonOk"), null, "");
				        	return;
					    }
					}
	        	}
			}
			// New password should be at least 4 characters long
			if(newPassword.Length < 4) {
				if(SocialManager.Instance.m_bGroupLoginChosen && passwordUIInputBorder != null) {
       				passwordUIInputBorder.color = Color.red;
       				return;
       			}
				string message = LanguageManager.Instance.GetTextValue("ErrorPasswordTooShort");
				errorMsg.GetComponentInChildren<UILabel> (true).text = message;
				errorMsg.SetActive(true);
				return;
			}

			// New password can't be the same as the username
			if (newPassword.ToLower ().Equals (SocialManager.Instance.m_sUsername.ToLower ())) {
				string message = LanguageManager.Instance.GetTextValue ("PasswordSameAsUsernameMsg");
				// Arabic text is reshaped to fit the label width before display, otherwise it
				// would render unjoined and left to right.
				if(ArabicSupport.ArabicFixer.IsCurrentLanguageArabic){
					UILabel pasUILabel = errorMsg.GetComponentInChildren<UILabel> (true);
					message = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(message, (int)pasUILabel.width, pasUILabel.font, pasUILabel.ArabicFontSize);
				}
				errorMsg.GetComponentInChildren<UILabel> (true).text = message;
				errorMsg.SetActive (true);
				return;
			}
			
       		// This flag is set before the request, so the pending state is already visible if the
       		// response arrives quickly.
       		UserSettings.Instance.isWaitingForServerResponse = true;
			contentPanel.SetActive(false);
			loadPanel.SetActive(true);
			AnalyticsManager.Instance.LogEvent("Profile:Settings:"+((popupType == PopupType.NEW)?"AddPassword":"ChangePassword"));
	        // The response goes to the HandleSocialEvents object, not to this pop-up;
	        // HidePasswordInputLoadingIndicator is expected to be called from there.
	        SocialManager.Instance.ChangePassword(newPassword, HandleSocialEvents.Instance.gameObject);
		}
		
		/// <summary>
		/// Hides the password input loading indicator.
		/// </summary>
		/// <param name="hasSucceeded">If the password was successfully changed</param>
		public void HidePasswordInputLoadingIndicator(bool hasSucceeded) {
			if(passwordInputLoadingIndicator) {
				passwordInputLoadingIndicator.DeleteMe();
				passwordInputLoadingIndicator = null;
			}

			// On failure the load panel is hidden and the content panel shown again; only
			// success switches to the done panel.
			if(hasSucceeded) {
				if(currentPasswordInput) {
					currentPasswordInput.value = "";
					currentPasswordInput.enabled = true;
					currentPasswordInput.gameObject.SetActive(true);
					currentPasswordLabel.enabled = true;
				}
				newPasswordInput.value = "";
				loadPanel.SetActive(false);
				donePanel.SetActive(true);
				// The tick scales up to full size over half a second as the done confirmation.
				iTween.ScaleTo(tick, iTween.Hash("scale", Vector3.one, "time", 0.5f ,"easetype", "easeOutBack"));
			}
			else {
				loadPanel.SetActive(false);
				contentPanel.SetActive(true);
			}
		}

		/// <summary>
		/// Callback called when the new or current passeword is changed
		/// </summary>
		public void OnPasswordChanged() {
			// The error is cleared only once the new password reaches the minimum length; the
			// username error stays until the next submit.
			if(errorMsg && errorMsg.activeSelf && newPasswordInput.value.Length >= 4) {
				errorMsg.SetActive(false);
			}
		}

		public IEnumerator DestroyPopup () {
			// The delay lets the done animation play before the pop-up is removed.
			yield return new WaitForSeconds(1.5f);
			Component.Destroy(gameObject);
		}

		public void ShowHidePasswordButtonPressed (UILabel label)
		{
			if(currentPasswordInput) {
				currentPasswordInput.inputType = currentPasswordInput.inputType == UIInput.InputType.Standard ? UIInput.InputType.Password : UIInput.InputType.Standard;
			}
			newPasswordInput.inputType = newPasswordInput.inputType == UIInput.InputType.Standard ? UIInput.InputType.Password : UIInput.InputType.Standard;
			showLine.SetActive (!showLine.activeSelf);
			if(currentPasswordInput) {
				currentPasswordInput.UpdateLabel();
			}
			newPasswordInput.UpdateLabel();
		}
	}
}
