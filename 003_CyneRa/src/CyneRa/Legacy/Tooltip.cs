/*
 * Shows a shared tooltip once the pointer has hovered this element for half a second. It fills the
 * title and an optional description from localisation keys and places the tooltip near the element
 * on screen. Every Tooltip writes to the same tooltip objects held by ReferenceManagerSplash,
 * choosing the title-only or with-description variant by whether descriptionKey is empty. Awake
 * hooks UIButton hover events to StartShow and Hide, Update runs the delay and hides on a mouse1
 * press, and OnDisable hides so the shared tooltip is not left showing.
 */
using UnityEngine;
using SmartLocalization;
using ArabicSupport;

namespace CyneRa.Legacy
{
	/// <summary>
	/// General use UI tooltip.
	/// </summary>

	public class Tooltip : MonoBehaviour
	{
		/// <summary>
		/// Hover delay in seconds, shared by all tooltips.
		/// </summary>
		static float toShow = 0.5f;

		//Which camera will we be calculating the screen position from.
		public enum TooltipCamera
		{
			popups,
			shapes,
			login
		}
		
		public enum ArgumentValue
		{
			None,
			Heart,
			Comments,
			Views,
			Mentions,
			Tokens,
			Followers,
			Medals,
			STLDownloads
		}

		public string titleKey;
		public string descriptionKey;
		public TooltipCamera tooltipCamera;
		public ArgumentValue titleArgumentValue;
		public Transform originOverride;

		private bool _showing;
		private bool _counting;
		private float _time;

		public void StartShow()
		{
			_time = toShow;
			_counting = true;
		}
		
		void Update()
		{
			if (_counting && !_showing)
			{
				_time -= Time.deltaTime;
				if (_time < 0)
				{
					Show();
				}
			}

			if (_showing)
			{
				if (DesktopInputManager.Instance.isMouse1Down)
				{
					Hide();
				}
			}
		}
		
		public void Show()
		{

			// A stored "Tooltips" value of 1 suppresses every tooltip.
			if (PlayerPrefs.GetInt("Tooltips", 0) == 1)
			{
				return;
			}

			if (_showing)
			{
				return;
			}
			ReferenceManagerSplash.Instance.tooltipWithDescription.SetActive(descriptionKey != "");
			ReferenceManagerSplash.Instance.tooltipTitleOnly.SetActive(descriptionKey == "");

			string titleString = LanguageManager.Instance.GetTextValue(titleKey);
			if (titleArgumentValue != ArgumentValue.None)
			{
				// The title's <arg> receives the user's matching count; Views, and any value
				// without its own branch, falls through to the view count.
				titleString = titleString.Replace("<arg>", titleArgumentValue == ArgumentValue.Comments ? UserSettings.Instance.userCommentCount.ToString() : titleArgumentValue == ArgumentValue.Followers ? UserSettings.Instance.userFollowerCount.ToString() : titleArgumentValue == ArgumentValue.Heart ? UserSettings.Instance.userKarma.ToString() : titleArgumentValue == ArgumentValue.Medals ? UserSettings.Instance.userMedalCount.ToString() : titleArgumentValue == ArgumentValue.Mentions ? UserSettings.Instance.userMentionCount.ToString() : titleArgumentValue == ArgumentValue.STLDownloads ? UserSettings.Instance.userSTLDownloadCount.ToString() : titleArgumentValue == ArgumentValue.Tokens ? SocialManager.Instance.tokens.ToString() : UserSettings.Instance.userViewCount.ToString());
			}

			if (!string.IsNullOrEmpty(titleString))
			{
				// Capitalises only the first character.
				titleString = titleString.Substring(0, 1).ToUpper() + titleString.Substring(1);
			}

			if (descriptionKey != "")
			{
				ReferenceManagerSplash.Instance.tooltipWithDescriptionTitleLabel.text = titleString;
				string descriptionString = LanguageManager.Instance.GetTextValue(descriptionKey);

				UILabel descriptionLabel = ReferenceManagerSplash.Instance.tooltipDescriptionLabel;
				if (ArabicFixer.IsCurrentLanguageArabic)
				{
					ReferenceManagerSplash.Instance.tooltipWithDescriptionTitleLabel.pivot = UIWidget.Pivot.Right;
					descriptionLabel.pivot = UIWidget.Pivot.Right;
					descriptionString = ArabicFixer.GetCorrectMultiLineText(descriptionString, descriptionLabel.width, descriptionLabel.bitmapFont, descriptionLabel.ArabicFontSize);
				}
				else
				{
					ReferenceManagerSplash.Instance.tooltipWithDescriptionTitleLabel.pivot = UIWidget.Pivot.Left;
					descriptionLabel.pivot = UIWidget.Pivot.Left;
				}

				descriptionLabel.text = descriptionString;
			}
			else
			{
				ReferenceManagerSplash.Instance.tooltipOnlyTitleLabel.text = titleString;
			}

			Transform t = originOverride != null ? originOverride : transform;
			
			Vector3 screenPosition = GetCamera().WorldToScreenPoint(t.position);
			// Scales pixels to a 768-unit screen height: on a 1536-pixel-high screen mult is 0.5,
			// so a screen point at 1000 becomes 500.
			float mult = 768f / Screen.height;
			screenPosition *= mult;
			screenPosition = new Vector3(screenPosition.x + ReferenceManagerSplash.Instance.tooltipOffset.x, screenPosition.y + ReferenceManagerSplash.Instance.tooltipOffset.y, 0);
			ReferenceManagerSplash.Instance.tooltip.transform.localPosition = screenPosition;
			ReferenceManagerSplash.Instance.tooltip.SetActive(true);

			Vector2 tooltipSize = descriptionKey == "" ? ReferenceManagerSplash.Instance.tooltipTitleOnlyBackgroundSprite.localSize : ReferenceManagerSplash.Instance.tooltipWithDescriptionBackgroundSprite.localSize;

			// The position is treated as the tooltip's centre, so half its size must fit on each
			// side. On a 1366-wide screen with a 200-wide tooltip, x 1300 is pulled to 1266 and x
			// 50 is pushed to 100.
			float overlap = (Screen.width * mult) - (tooltipSize.x / 2) - screenPosition.x;
			if (overlap < 0)
			{
				screenPosition.x = screenPosition.x + overlap;
			}
			else
			{
				overlap = (tooltipSize.x / 2 - screenPosition.x);
				if (overlap > 0)
				{
					screenPosition.x = screenPosition.x + overlap;
				}
			}
			

			// Same clamp for the top and bottom edges.
			overlap = (Screen.height * mult) - (tooltipSize.y / 2) - screenPosition.y;
			if(overlap < 0)
			{
				screenPosition.y = screenPosition.y + overlap;
			} else {
				overlap = (tooltipSize.y / 2 - screenPosition.y);
				if(overlap > 0)
				{
					screenPosition.y = screenPosition.y + overlap;
				}
			}

			// Set again after clamping, since the first assignment placed the tooltip before its
			// size was read.
			ReferenceManagerSplash.Instance.tooltip.transform.localPosition = screenPosition;

			_showing = true;
		}
		
		public void Hide()
		{
			if (ReferenceManagerSplash.Instance.tooltip != null)
			{
				ReferenceManagerSplash.Instance.tooltip.SetActive(false);
			}
			_showing = false;
			_counting = false;
		}

		Camera GetCamera()
		{
			switch (tooltipCamera)
			{
				case TooltipCamera.popups:
					return ReferenceManagerSplash.Instance.popupsCamera;
				case TooltipCamera.shapes:
					return ReferenceManagerSplash.Instance.editorShapesCamera;
				default:
					// Any value other than popups and shapes, including login, uses the login
					// camera.
					return ReferenceManagerSplash.Instance.loginScreenCamera;
			}
		}

		void Awake()
		{
			UIButton button = GetComponent<UIButton>();
			if (button)
			{
				// Without a UIButton, nothing in this component starts the hover delay; showing
				// then depends on other callers of StartShow or Show.
				button.onHoverIn.Add(new EventDelegate(StartShow));
				button.onHoverOut.Add(new EventDelegate(Hide));
			}
		}

		void OnDisable()
		{
			if (_showing) Hide();
		}
	}
}
