/*
 * Drives one NGUI popup window whose prefab can hold up to six buttons, labels, an icon, an
 * optional toggle and extra regions. A caller runs one of the Show methods, which fills in the
 * text, hides the controls that layout does not use and stores a receiver object plus a method
 * name. A later button handler reads which buttons are still active to pick the reply it sends to
 * that receiver through Unity SendMessage. Three-way layouts reply with a position string, and the
 * other layouts reply with true, false or no argument. Most handlers then clear PopupManager's
 * current popup and destroy this object.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using CyneRa.Common.ExternalLink;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class SimplePopup : MonoBehaviour, IPopupCenterButtonClickable, IPopupRightButtonClickable, IPopupLeftButtonClickable
	{

		/// <summary>
		/// Flags set by the Show methods: ShowInfoPopup sets singleButton to the opposite of
		/// withLicense, and ShowYesNoPopup sets yesNoButtons to true.
		/// </summary>
		public GameObject popupRoot;
		public GameObject iconRoot;
		public bool singleButton;
		public bool yesNoButtons;
		public UILabel titleLabel;
		public UILabel messageLabel;
		public UISprite icon;
		public UISprite iconBackground;
		public UIToggle toggle;
		public TweenColor tweenColour;
		/// <summary>
		/// Faces hidden in the prefab that ShowMaskedMakers pops in one by one.
		/// </summary>
		public GameObject[] maskedMakerFaces;

		public UIButtonSelectable buttonLeft;
		public UIButtonSelectable buttonRight;
		public UIButtonSelectable buttonCenter;

		public UIButtonSelectable buttonBottomLeft;
		public UIButtonSelectable buttonBottomRight;
		public UIButtonSelectable buttonBottomCenter;

		public BrowserItemClick currentSubmission;
		public BrowserItemClick newSubmission;

		public GameObject incorrectPasswordRegion;

		public UILabel clickLabel;

		public UILabel linkLabel;

		public UIInput titleInput;
		public UIInput descriptionInput;
		/// <summary>
		/// Set only by ShowEditMeshPopup; while it is non-null, the left button writes the edited
		/// title and description back into this mesh.
		/// </summary>
		private DataModelMesh _dataModelMesh;

		public UIInput licenseInput;
		public UISprite licenseTick;
		public GameObject licenseLoadingIndicator;
		public GameObject licenseError;
		public UISprite titleImage;
		public Transform borderTransform;
		public bool worldUnlock;

		/// <summary>
		/// Receiver and method name shared by every Show method and every click handler; a Show
		/// method or SetReceiver must run before a click, or no reply is sent.
		/// </summary>
		private GameObject _responseReceivingGameObject;
		private string _responseCallbackMethodName;
		/// <summary>
		/// Set by ShowInfoPopup so that Update calls AdjustBackgroundHeight on the next frame,
		/// which clears it again.
		/// </summary>
		private bool adjustRequired;

		private void Update()
		{
			if (adjustRequired)
			{
				AdjustBackgroundHeight();
			}
		}

		/// <summary>
		/// When worldUnlock is set, disabling or destroying the popup records the ReachLevel
		/// objective with the argument 3.
		/// </summary>
		private void OnDisable()
		{
			if (worldUnlock)
			{
				TODOList.Instance.DidTask(TODOList.Objective.ReachLevel, 3);
			}
		}

		/// <summary>
		/// Returns the assigned buttons whose own active flag is on, in the fixed order left,
		/// right, center, bottom left, bottom right, bottom center; activeSelf ignores whether a
		/// parent is hidden.
		/// </summary>
		public List<UIButtonSelectable> GetPopupButtons()
		{
			var popupButtons = new List<UIButtonSelectable>();

			if (buttonLeft != null && buttonLeft.gameObject.activeSelf)
			{
				popupButtons.Add(buttonLeft);
			}

			if (buttonRight != null && buttonRight.gameObject.activeSelf)
			{
				popupButtons.Add(buttonRight);
			}

			if (buttonCenter != null && buttonCenter.gameObject.activeSelf)
			{
				popupButtons.Add(buttonCenter);
			}

			if (buttonBottomLeft != null && buttonBottomLeft.gameObject.activeSelf)
			{
				popupButtons.Add(buttonBottomLeft);
			}

			if (buttonBottomRight != null && buttonBottomRight.gameObject.activeSelf)
			{
				popupButtons.Add(buttonBottomRight);
			}

			if (buttonBottomCenter != null && buttonBottomCenter.gameObject.activeSelf)
			{
				popupButtons.Add(buttonBottomCenter);
			}

			return popupButtons;
		}

		/// <summary>
		/// Single-button message: left and right buttons are hidden unless withLicense is true, and
		/// in that case they stay visible and singleButton becomes false.
		/// </summary>
		public void ShowInfoPopup(string sTitle, string sMessage, string sButtonLabel, GameObject pResponseReceiver, string responseCallbackMethodName, Color backgroundColour, string spriteName, bool withLicense = false)
		{
			
			if (buttonLeft && !withLicense)
			{
				buttonLeft.gameObject.SetActive(false);
			}

			if (buttonRight && !withLicense)
			{
				buttonRight.gameObject.SetActive(false);
			}

			if (incorrectPasswordRegion)
			{
				incorrectPasswordRegion.SetActive(false);
			}

			singleButton = !withLicense;

			titleLabel.text = sTitle;
		
			// Arabic reshaping runs per paragraph. Because empty entries are dropped, "a\n\n\n\nb"
			// splits into ["a","b"] and is rejoined as "a\n\nb", so a run of blank lines collapses
			// to one.
			var words = sMessage.Split(new string[] {"\n\n"}, StringSplitOptions.RemoveEmptyEntries);
			var newMessageText = "";
			for (var i = 0; i < words.Length; i++)
			{
				var text = words[i];
				if (ArabicSupport.ArabicFixer.HasArabicCharacters(text))
				{
					// Only paragraphs that contain Arabic characters are reflowed to the label
					// width and font; other paragraphs are copied unchanged.
					newMessageText += ArabicSupport.ArabicFixer.GetCorrectMultiLineText(text, messageLabel.width, messageLabel.font, messageLabel.ArabicFontSize);
				}
				else
				{
					newMessageText += text;
				}

				if (i < words.Length - 1)
				{
					newMessageText += "\n\n";
				}
			}
			
			messageLabel.text = newMessageText;

			if (icon)
			{
				icon.spriteName = spriteName;
				icon.MakePixelPerfect();
			}

			if (iconBackground)
			{
				iconBackground.color = backgroundColour;
			}

			adjustRequired = true;

			_responseCallbackMethodName = responseCallbackMethodName;
			_responseReceivingGameObject = pResponseReceiver;

			if (PerfManager.Instance.isSmallScreen)
			{
				transform.localScale = PopupManager.smallScreenPopupScale;
			}

			// Clears any focused text input and selects the center button, so keyboard or
			// controller input lands on it; buttonCenter must be assigned here.
			UIInput.selection = null;
			UICamera.selectedObject = buttonCenter.gameObject;
		}

		/// <summary>
		/// Fills the title and description inputs from the mesh's localised values; the left button
		/// saves them back later.
		/// </summary>
		public void ShowEditMeshPopup(DataModelMesh dataModelMesh, GameObject pResponseReceiver, string responseCallbackMethodName)
		{
			_dataModelMesh = dataModelMesh;
			titleInput.value = dataModelMesh.GetLocalisedName();
			descriptionInput.value = dataModelMesh.GetLocalisedDescription();
			
			_responseCallbackMethodName = responseCallbackMethodName;
			_responseReceivingGameObject = pResponseReceiver;
		}

		public void ShowYesNoPopup(string sTitle, string sMessage, string sButtonLabelYes, string sButtonLabelNo, GameObject pResponseReceiver, string responseCallbackMethodName, Color backgroundColour, string spriteName, bool displayToggle = false)
		{

			// Yes/no layout: only the center button is hidden, so left and right reply true and
			// false.
			if (buttonCenter)
			{
				buttonCenter.gameObject.SetActive(false);
			}

			if (incorrectPasswordRegion)
			{
				incorrectPasswordRegion.SetActive(false);
			}

			titleLabel.text = sTitle;

			if (messageLabel)
			{
				// Unlike ShowInfoPopup, this checks the current language and reflows the whole
				// message at once, using the label's bitmap font.
				if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
				{
					sMessage = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(sMessage, messageLabel.width, messageLabel.bitmapFont, messageLabel.ArabicFontSize);
				}

				messageLabel.text = sMessage;
			}

			if (icon)
			{
				icon.spriteName = spriteName;
				icon.MakePixelPerfect();
			}

			iconBackground.color = backgroundColour;
			// A visible toggle gates the left button: OnLeftButtonClicked refuses to close until
			// the toggle is ticked.
			if (displayToggle)
			{
				toggle.gameObject.SetActive(true);
			}

			yesNoButtons = true;

			_responseCallbackMethodName = responseCallbackMethodName;
			_responseReceivingGameObject = pResponseReceiver;

			if (PerfManager.Instance.isSmallScreen)
			{
				transform.localScale = PopupManager.smallScreenPopupScale;
			}
		}

		public void ShowReplaceSubmissionPopup(GameObject pResponseReceiver, string responseCallbackMethodName)
		{
			newSubmission.SetDesignInfo(DesignManager.Instance.selectedDesign);

			// Looks up the design already entered for the current competition by its design_id in
			// the owned designs, so the two cards can be shown side by side.
			var currentDesignId = Competition.Instance.currentCompetitionDetails.userSubmission.design_id;
			currentSubmission.SetDesignInfo(DesignManager.Instance.ownedDesigns[currentDesignId]);
			
			newSubmission.RefreshDesignInfo(false);
			currentSubmission.RefreshDesignInfo(false);

			//Fetch texture from online thumbnails if it doesn't exist in online thumbnail folder
			if (newSubmission.designInfo.GetThumbnailSnapshot() == null && newSubmission.designInfo.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
			{
				StartCoroutine(SocialManager.Instance.GetCoverPicture(newSubmission.designInfo, true, true, newSubmission.gameObject));
			}

			// A cover picture is fetched only when there is no snapshot, the URL is not empty and
			// the device is online; the coroutine runs on this popup.
			if (currentSubmission.designInfo.GetThumbnailSnapshot() == null && currentSubmission.designInfo.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
			{
				StartCoroutine(SocialManager.Instance.GetCoverPicture(currentSubmission.designInfo, true, true, currentSubmission.gameObject));
			}

			_responseCallbackMethodName = responseCallbackMethodName;
			_responseReceivingGameObject = pResponseReceiver;
		}

		public void ShowThreeButtonsPopup(string sTitle, string sMessage, string sLeftButtonLabel, string sCenterButtonLabel, string sRightButtonLabel, GameObject pResponseReceiver, string responseCallbackMethodName, Color backgroundColour, string spriteName)
		{

			incorrectPasswordRegion.SetActive(false);

			titleLabel.text = sTitle;
			messageLabel.text = sMessage;
			icon.spriteName = spriteName;
			icon.MakePixelPerfect();


			// Turns off every key binding on the center button, so in this three-choice layout no
			// bound key can press the middle choice.
			var keyBindings = buttonCenter.GetComponents<UIKeyBinding>();
			foreach (var keyBinding in keyBindings)
			{
				keyBinding.enabled = false;
			}

			_responseCallbackMethodName = responseCallbackMethodName;
			_responseReceivingGameObject = pResponseReceiver;

			if (PerfManager.Instance.isSmallScreen)
			{
				transform.localScale = PopupManager.smallScreenPopupScale;
			}
		}

		public void ShowFiveButtonsPopup(string sTitle, string sMessage, string sLeftTopButtonLabel, string sCenterTopButtonLabel, string sRightTopButtonLabel, string sLeftBotButtonLabel, string sRightBotButtonLabel, GameObject pResponseReceiver, string responseCallbackMethodName)
		{

			incorrectPasswordRegion.SetActive(false);

			// Five-button layout: the bottom center button is hidden and the remaining five are
			// narrowed.
			buttonBottomCenter.gameObject.SetActive(false);

			titleLabel.text = sTitle;
			messageLabel.text = sMessage;


			// Each button's collider and sprite lose 20 units of width, for example a 200-wide
			// sprite becomes 180. Side buttons also move 10 units outward, left ones left and
			// right ones right, while the center button stays put. Calling this twice on the same
			// instance would shrink the buttons again.
			var adjust = new Vector3(20.0f, 0.0f, 0.0f);
			(buttonLeft.GetComponent<Collider>() as BoxCollider).size = (buttonLeft.GetComponent<Collider>() as BoxCollider).size - adjust;
			var sprite = buttonLeft.GetComponentInChildren<UISprite>();
			sprite.SetDimensions(sprite.width - 20, sprite.height);
			buttonLeft.transform.localPosition = buttonLeft.transform.localPosition - new Vector3(10.0f, 0.0f, 0.0f);
			(buttonRight.GetComponent<Collider>() as BoxCollider).size = (buttonRight.GetComponent<Collider>() as BoxCollider).size - adjust;
			sprite = buttonRight.GetComponentInChildren<UISprite>();
			sprite.SetDimensions(sprite.width - 20, sprite.height);
			buttonRight.transform.localPosition = buttonRight.transform.localPosition + new Vector3(10.0f, 0.0f, 0.0f);
			(buttonCenter.GetComponent<Collider>() as BoxCollider).size = (buttonCenter.GetComponent<Collider>() as BoxCollider).size - adjust;
			sprite = buttonCenter.GetComponentInChildren<UISprite>();
			sprite.SetDimensions(sprite.width - 20, sprite.height);
			(buttonBottomLeft.GetComponent<Collider>() as BoxCollider).size = (buttonBottomLeft.GetComponent<Collider>() as BoxCollider).size - adjust;
			sprite = buttonBottomLeft.GetComponentInChildren<UISprite>();
			sprite.SetDimensions(sprite.width - 20, sprite.height);
			buttonBottomLeft.transform.localPosition = buttonBottomLeft.transform.localPosition - new Vector3(10.0f, 0.0f, 0.0f);
			(buttonBottomRight.GetComponent<Collider>() as BoxCollider).size = (buttonBottomRight.GetComponent<Collider>() as BoxCollider).size - adjust;
			sprite = buttonBottomRight.GetComponentInChildren<UISprite>();
			sprite.SetDimensions(sprite.width - 20, sprite.height);
			buttonBottomRight.transform.localPosition = buttonBottomRight.transform.localPosition + new Vector3(10.0f, 0.0f, 0.0f);

			_responseCallbackMethodName = responseCallbackMethodName;
			_responseReceivingGameObject = pResponseReceiver;
		}

		public void ShowIncorrectPasswordPopup(string sTitle, string sMessage, string sButtonLabel, GameObject responseReceiverGameObject, string responseCallbackMethodName)
		{
			// Reuses the info layout with the blue background and an empty sprite name, then shows
			// the extra region holding the reset-link text.
			ShowInfoPopup(sTitle, sMessage, sButtonLabel, responseReceiverGameObject, responseCallbackMethodName, PopupManager.Instance.blue, "");
			incorrectPasswordRegion.SetActive(true);

			// Copies the font size so that widths measured on linkLabel match the text drawn by
			// clickLabel.
			linkLabel.fontSize = clickLabel.fontSize;

			var languageManager = LanguageManager.Instance;
			clickLabel.text = languageManager.GetTextValue("PopupContent79");
			linkLabel.text = languageManager.GetTextValue("PopupContent80");

			// When the sentence contains the link phrase, linkLabel first gets only the text
			// before the phrase, and its width is used as an offset. For "Click here to reset"
			// with link "here", it is placed after the width of "Click ". The phrase in the
			// sentence is wrapped in a colour tag, and linkLabel then shows it underlined over
			// that spot.
			if (clickLabel.text.Contains(linkLabel.text))
			{
				var originalLinkText = linkLabel.text;
				linkLabel.text = clickLabel.text.Remove(clickLabel.text.IndexOf(linkLabel.text));
				linkLabel.transform.localPosition = clickLabel.transform.localPosition + new Vector3(linkLabel.width, 0.0f, 0.0f);
				clickLabel.text = clickLabel.text.Replace(originalLinkText, string.Format("[00000000]{0}[-]", originalLinkText));
				linkLabel.text = string.Format("[u]{0}[/u]", originalLinkText);
			}
			else
			{
				// When the phrase is not found, the whole sentence moves onto linkLabel, which
				// grows in height at clickLabel's width, and clickLabel is turned off.
				linkLabel.text = clickLabel.text;
				linkLabel.transform.localPosition = clickLabel.transform.localPosition;
				linkLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
				linkLabel.width = clickLabel.width;
				clickLabel.enabled = false;
			}

			// After fitting the collider to the text, it is enlarged by half the font size in
			// width and the full font size in height, for example 10 and 20 for size 20, to make
			// the link easier to tap.
			linkLabel.ResizeCollider();
			(linkLabel.GetComponent<Collider>() as BoxCollider).size += new Vector3(linkLabel.fontSize * 0.5f, linkLabel.fontSize, 0.0f);

			if (PerfManager.Instance.isSmallScreen)
			{
				transform.localScale = PopupManager.smallScreenPopupScale;
			}
		}

		public void ShowMaskedMakers()
		{
			if (maskedMakerFaces == null)
			{
				return;
			}

			// Each face starts at zero scale and is tweened to full scale over 0.75 seconds with a
			// bounce ease.
			foreach (var face in maskedMakerFaces)
			{
				face.transform.localScale = Vector3.zero;
				face.SetActive(true);
				iTween.ScaleTo(face, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
			}
		}

		private void AdjustBackgroundHeight()
		{
			adjustRequired = false;
		}

		public void SetReceiver(GameObject pResponseReceiver, string responseCallbackMethodName)
		{
			_responseCallbackMethodName = responseCallbackMethodName;
			_responseReceivingGameObject = pResponseReceiver;
		}

		/// <summary>
		/// Acts only on the object named PopupIncorrectPassword. When online, it requests a reset
		/// link for the typed username and closes. When offline, it opens a connection error popup
		/// and stays open.
		/// </summary>
		[UsedImplicitly]
		public void OnClick()
		{
			if (gameObject.name != "PopupIncorrectPassword")
			{
				return;
			}

			if (SocialManager.IsConnectedToInternet)
			{
				SocialManager.Instance.SendForgetPasswordLink(LoginManager.Instance.usernameInputText, HandleSocialEvents.Instance.gameObject);
				DesignManager.Instance.ShowLoadingIndicator(false);
				Destroy(gameObject);
			}
			else
			{
				var languageManager = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle70"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "");
			}
		}

		public void OnLeftButtonClicked()
		{
			// With the toggle shown but unticked, the colour tween replays as a hint and the popup
			// stays open with no reply.
			if (toggle != null && toggle.gameObject.activeSelf && !toggle.value)
			{
				tweenColour.ResetToBeginning();
				tweenColour.PlayForward();
				return;
			}

			if (_responseReceivingGameObject != null && _responseCallbackMethodName != "")
			{
				// If the right and center buttons are both active, this is a three-way layout and
				// "left" is sent; otherwise the reply is true.
				if (buttonRight.gameObject.activeSelf && buttonCenter != null && buttonCenter.gameObject.activeSelf)
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, "left");
				}
				else
				{
					if (_dataModelMesh != null)
					{
						_dataModelMesh.meshName = titleInput.value;
						_dataModelMesh.SetLocalisedName(titleInput.value);
						_dataModelMesh.SetLocalisedDescription(descriptionInput.value);
					}
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, true);
				}
			}
			// Unlike the other handlers, this clears the current popup only when that popup is
			// this one.
			if (PopupManager.Instance.CurrentPopup == this)
			{
				PopupManager.Instance.CurrentPopup = null;
			}
			Destroy(gameObject);
		
		}
		/// <summary>
		/// Link opened by OnPopupClicked; an empty value makes clicking the popup do nothing.
		/// </summary>
		public string onClickUrl = "";
		public void OnRightButtonClicked()
		{
			if (_responseReceivingGameObject != null && _responseCallbackMethodName != "")
			{
				// With left and center both active, "right" is sent; otherwise false.
				if (buttonLeft.gameObject.activeSelf && buttonCenter != null && buttonCenter.gameObject.activeSelf)
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, "right");
				}
				else
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, false);
				}
			}

			PopupManager.Instance.CurrentPopup = null;
			Destroy(gameObject);
		}

		public void OnCenterButtonClicked()
		{
			if (_responseReceivingGameObject != null && _responseCallbackMethodName != "")
			{
				// With both side buttons active, "center" is sent. Otherwise the info popup is
				// unregistered and the method is called with no argument, and DontRequireReceiver
				// means a missing method is ignored.
				if (buttonRight.gameObject.activeSelf && buttonLeft.gameObject.activeSelf)
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, "center");
				}
				else
				{
					PopupManager.Instance.UnsetCurrentInfoPopup(this);
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, SendMessageOptions.DontRequireReceiver);
				}
			}

			PopupManager.Instance.CurrentPopup = null;

			// Closing through the center button also re-enables the mesh camera while the importer
			// panel is open, and turns the create-account popup's colliders back on if it exists.
			if (MeshImporter.Instance.panel.activeSelf)
			{
				MeshImporter.Instance.ReenableMeshCamera();
			}

			if (LoginManager.Instance.popupCreateStudent)
			{
				LoginManager.Instance.popupCreateStudent.GetComponent<PopupCreateAccount>().EnableDisableColliders(true);
			}

            Destroy(gameObject);
		}

		public void OnBottomLeftButtonClicked()
		{
			if (_responseReceivingGameObject != null && _responseCallbackMethodName != "")
			{
				// The bottom buttons follow the same rule: position strings in the full layout,
				// otherwise true or false.
				if (buttonRight.gameObject.activeSelf && buttonCenter.gameObject.activeSelf)
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, "bottomLeft");
				}
				else
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, true);
				}
			}
			PopupManager.Instance.CurrentPopup = null;
			Destroy(gameObject);
		}

		public void OnBottomRightButtonClicked()
		{
			if (_responseReceivingGameObject != null && _responseCallbackMethodName != "")
			{
				if (buttonLeft.gameObject.activeSelf && buttonCenter.gameObject.activeSelf)
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, "bottomRight");
				}
				else
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, false);
				}
			}

			PopupManager.Instance.CurrentPopup = null;
			Destroy(gameObject);
		}

		public void OnBottomCenterButtonClicked()
		{
			if (_responseReceivingGameObject != null && _responseCallbackMethodName != "")
			{
				if (buttonRight.gameObject.activeSelf && buttonLeft.gameObject.activeSelf)
				{
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName, "bottomCenter");
				}
				else
				{
					// Here SendMessage is given no options, so Unity requires the receiver to have
					// the method.
					PopupManager.Instance.UnsetCurrentInfoPopup(this);
					_responseReceivingGameObject.SendMessage(_responseCallbackMethodName);
				}
			}

			PopupManager.Instance.CurrentPopup = null;
			Destroy(gameObject);
		}

		[UsedImplicitly]
		public void OnPopupClicked()
		{
			if (onClickUrl == "")
			{
				return;
			}
				
			OpenCurrentPopupLink();
			PopupManager.Instance.CurrentPopup = null;
			Destroy(gameObject);
		}

		/// <summary>
		/// Destroys the popup without replying or clearing PopupManager's current popup.
		/// </summary>
		public void Close()
		{
			Destroy(gameObject);
		}

		[Obsolete("Not used. Delete.")]
		[UsedImplicitly]
		public void FreeTrialButtonPressed()
		{
			AnalyticsManager.Instance.LogEvent("Popups:GetStl:GoToFreeTrial");
			Application.OpenURL("https://dash.vendor.example/get_trial?utm_source=get-stl&utm_medium=in-app&utm_campaign=me3d");
		}

		[Obsolete("Not used. Delete.")]
		[UsedImplicitly]
		public void JoinCommunityButtonPressed()
		{
			AnalyticsManager.Instance.LogEvent("Popups:GetStl:JoinCommunity");
			Application.OpenURL("http://vendor.example/join-now?utm_source=get-stl&utm_medium=in-app&utm_campaign=me3d");
		}

		private void OpenCurrentPopupLink()
		{
			// Logs only the part after the last slash: "a/b/page" logs "page", and a URL with no
			// slash logs in full because -1 + 1 is 0. The Uri constructor throws if the string is
			// not a valid absolute URI.
			var lastSlash = onClickUrl.LastIndexOf('/') + 1;
			AnalyticsManager.Instance.LogEvent("Popups:ClickedUrl:" + onClickUrl.Substring(lastSlash));
			ExternalLink.OpenPopupUri(new Uri(onClickUrl));
		}
	}

}
