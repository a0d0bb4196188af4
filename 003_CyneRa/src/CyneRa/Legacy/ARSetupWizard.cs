/*
 * Runs the on-screen steps that lead into AR placement of a design. Enabling the wizard hides the
 * next button and shields the tab buttons. If the AR mode is NoEditingAutoEnableWithTab, or the
 * disclaimer opt-out was saved earlier, enabling also jumps straight to plane detection.
 * OnNextButtonPressed starts detection from the UserPreparing state and otherwise exits.
 * OnPlaneDetected only updates the banner text, while OnDesignIsPlaced exits the first time it is
 * called. ExitSetupWizard either turns AR off or marks it Active, depending on whether a design
 * was placed, and then destroys the wizard.
 */
using DataModel;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
	public class ARSetupWizard : MonoBehaviour
	{
		public GameObject banner;

		public TextMeshProUGUI bannerText;

		public GameObject disclaimer;

		public Toggle disclaimerToggle;

		public MEButtonUGUI nextButton;

		public GameObject cameraPanningHolder;

		public bool hasDetectedPlane;

		public bool isDesignPlaced;

		[SerializeField]
		private TextMeshProUGUI titleTMP;

		[SerializeField]
		private TextMeshProUGUI notesTMP;

		private TMP_FontAsset originaltitleFont;

		private void OnEnable()
		{
			originaltitleFont = titleTMP.font;
			if (LanguageManager.Instance.IsCurrentLanguageUkrainian)
			{
				titleTMP.font = FontManager.instance.UkrainianBoldTMPFont;
			}
			nextButton.gameObject.SetActive(false);
			if (ARManager.Instance.arMode == ARManager.ARMode.NoEditingAutoEnableWithTab || PlayerPrefs.HasKey("DisableARDisclaimer"))
			{
				// Calling the next handler here skips the disclaimer step entirely, so the user
				// goes straight to the scanning banner.
				OnNextButtonPressed();
			}
			DesignManager.Instance.ToggleShieldOnTabButtons(active: true);
		}

		public void OnCancelButtonPressed()
		{
			ExitSetupWizard();
		}

		public void OnNextButtonPressed()
		{
			if (ARManager.Instance.arState == ARManager.ARState.UserPreparing)
			{
				if (disclaimerToggle.isOn)
				{
					// Saving this key makes later OnEnable calls skip the disclaimer.
					PlayerPrefs.SetInt("DisableARDisclaimer", 1);
				}
				disclaimer.SetActive(false);
				if (ARManager.Instance.arMode != ARManager.ARMode.NoEditingAutoEnableWithTab)
				{
					bannerText.text = LanguageManager.Instance.GetTextValue("ARBannerTextMove1");
				}
				else
				{
					bannerText.text = LanguageManager.Instance.GetTextValue("ARBannerTextMove2");
				}
				banner.SetActive(true);
				cameraPanningHolder.SetActive(true);
				nextButton.gameObject.SetActive(false);
				ARManager.Instance.StartDetectingPlanes();
			}
			else
			{
				ExitSetupWizard();
			}
		}

		public void OnPlaneDetected()
		{
			if (ARManager.Instance.arMode != ARManager.ARMode.NoEditingAutoEnableWithTab)
			{
				bannerText.text = LanguageManager.Instance.GetTextValue("ARBannerText1");
			}
			else
			{
				bannerText.text = LanguageManager.Instance.GetTextValue("ARBannerText2");
			}
			hasDetectedPlane = true;
			cameraPanningHolder.SetActive(false);
		}

		public void OnDesignIsPlaced()
		{
			// The guard makes sure only the first placement callback exits; the wizard object is
			// destroyed during that exit.
			if (!isDesignPlaced)
			{
				isDesignPlaced = true;
				ExitSetupWizard();
			}
		}

		public void ExitSetupWizard()
		{
			// The AR panel shield stays up only when the user left without placing a design.
			ReferenceManagerStart.Instance.arPanel.shield.SetActive(!isDesignPlaced);
			ReferenceManagerStart.Instance.arPanel.ResetScanIcon();
			DesignManager.Instance.ToggleShieldOnTabButtons(active: false);
			if (!isDesignPlaced)
			{
				// With nothing placed, AR is switched off and shapes hidden for AR are shown
				// again.
				ARManager.Instance.SetAREnabled(enabled: false);
				ShapeManager.Instance.ShowHiddenShapes();
			}
			else
			{
				ARManager.Instance.arState = ARManager.ARState.Active;
				ARManager.Instance.TurnOffPlaneDetection();
			}
			// The wizard is single-use, so any further callbacks would reach a destroyed object.
			Object.Destroy(base.gameObject);
		}
	}
}
