/*
 * Popup reporting a design's complexity scores. SetData unpacks a (popup type, planet design uid,
 * DesignInfo, DesignComplexityInfo) tuple and rebuilds the UI. All panels are hidden, content
 * texts are localized with the shortened design title, score texts are localized with five scores,
 * and the popup type picks which panel to show. Player control is switched off while the popup is
 * enabled and back on when it is disabled. Type 1 is a notice that hides itself, type 2 asks the
 * user to confirm and reports the answer with the uid, and type 3 shows the threshold-only panel.
 */
using System;
using System.Collections.Generic;
using Doozy.Engine.UI;
using CyneRa.Common;
using Custom.PriorityEventService;
using CyneRa.Common.EventNotifiedPopups;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_DesignComplexityPopup : MonoBehaviour, IPopupData
	{
		private void OnEnable()
		{
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", false);
		}

		private void OnDisable()
		{
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", true);
		}

		public void SetData(object dataObj)
		{
			if (dataObj == null)
			{
				return;
			}
			ValueTuple<int, string, DesignInfo, DesignComplexityInfo>? receivedData = dataObj as ValueTuple<int, string, DesignInfo, DesignComplexityInfo>?;
			// Any payload that is not exactly this tuple type becomes null and is ignored, leaving
			// the previous data and UI in place.
			if (receivedData == null)
			{
				return;
			}
			ValueTuple<int, string, DesignInfo, DesignComplexityInfo>? popupData = receivedData;
			this._complexityPopupType = popupData.Value.Item1;
			this._planetDesignUid = popupData.Value.Item2;
			this._targetDesign = popupData.Value.Item3;
			this._complexityInfo = popupData.Value.Item4;
			this.InitUIElements();
		}

		private void InitUIElements()
		{
			this.HideAllPanels();
			// A null or empty title shows "Untitled". Titles longer than 10 characters are cut to
			// 10 plus an ellipsis: "Galaxy Garden Dome" (18) becomes "Galaxy Gar...", while a
			// title of exactly 10 stays whole.
			string text = string.IsNullOrEmpty(this._targetDesign.title) ? "Untitled" : this._targetDesign.title;
			int length = text.Length;
			if (length > 10)
			{
				text = text.Substring(0, 10) + "...";
			}
			foreach (TextMeshProUGUI contentText in this._contentTexts)
			{
				LocalizedTextExtension contentLocalizer = contentText.GetComponent<LocalizedTextExtension>();
				if (contentLocalizer)
				{
					// Each refresh starts again from the initial key, then formats it with the
					// title as the only argument, so a reused popup shows the current design.
					contentLocalizer.LocalisedKey = contentLocalizer.initialKey;
					contentLocalizer.SetFormatArgs(new string[]
					{
						text
					});
					contentLocalizer.GetCacheData();
					contentLocalizer.LocaliseAndFormatToCurrentLanguage();
				}
			}
			foreach (TextMeshProUGUI scoreText in this._scoreTexts)
			{
				LocalizedTextExtension scoreLocalizer = scoreText.GetComponent<LocalizedTextExtension>();
				if (scoreLocalizer)
				{
					scoreLocalizer.LocalisedKey = scoreLocalizer.initialKey;
					// Scores are passed in a fixed order (normal, text, drawn, boolean, then
					// total), which the localized template's placeholders must follow.
					scoreLocalizer.SetFormatArgs(new string[]
					{
						this._complexityInfo.normalShapeScore.ToString(),
						this._complexityInfo.textShapeScore.ToString(),
						this._complexityInfo.drawnShapeScore.ToString(),
						this._complexityInfo.booleanShapeScore.ToString(),
						this._complexityInfo.totalScore.ToString()
					});
					scoreLocalizer.GetCacheData();
					scoreLocalizer.LocaliseAndFormatToCurrentLanguage();
				}
			}
			switch (this._complexityPopupType)
			{
			case 1:
				this._notifactionPanel.SetActive(true);
				// Passes _autoCloseTime, 3 by default, to Hide so this notice closes by itself.
				this._targetPopup.Hide(this._autoCloseTime);
				return;
			case 2:
				this._userConfirmPanel.SetActive(true);
				// Listeners are cleared before each add, so a reused popup sends one answer per
				// click for the current uid.
				this._userConfirmYesBtn.onClick.RemoveAllListeners();
				this._userConfirmYesBtn.onClick.AddListener(delegate()
				{
					this.OnUserConfirmBtnClicked(0);
				});
				this._userConfirmNoBtn.onClick.RemoveAllListeners();
				this._userConfirmNoBtn.onClick.AddListener(delegate()
				{
					this.OnUserConfirmBtnClicked(1);
				});
				return;
			case 3:
				this._thresholdOnlyPanel.SetActive(true);
				return;
			default:
				return;
			}
		}

		private void OnUserConfirmBtnClicked(int btnIndex)
		{
			// Index 0 confirms with true and index 1 declines with false; both raise the same
			// event with the planet design uid, and other indices do nothing.
			switch (btnIndex)
			{
			case 0:
				this._externalEventNotifier.NotifyEvent("Event_OnUserConfirmDesign", new ValueTuple<string, bool>(this._planetDesignUid, true));
				return;
			case 1:
				this._externalEventNotifier.NotifyEvent("Event_OnUserConfirmDesign", new ValueTuple<string, bool>(this._planetDesignUid, false));
				return;
			default:
				return;
			}
		}

		private void HideAllPanels()
		{
			this._notifactionPanel.SetActive(false);
			this._userConfirmPanel.SetActive(false);
			this._thresholdOnlyPanel.SetActive(false);
		}

		[Header("Components")]
		[SerializeField]
		private EventNotifier _externalEventNotifier;

		[SerializeField]
		private List<TextMeshProUGUI> _contentTexts;

		[SerializeField]
		private List<TextMeshProUGUI> _scoreTexts;

		[SerializeField]
		private UIPopup _targetPopup;

		[SerializeField]
		private GameObject _notifactionPanel;

		[SerializeField]
		private GameObject _userConfirmPanel;

		[SerializeField]
		private GameObject _thresholdOnlyPanel;

		[SerializeField]
		private Button _userConfirmYesBtn;

		[SerializeField]
		private Button _userConfirmNoBtn;

		private int _complexityPopupType;

		private string _planetDesignUid;

		private DesignInfo _targetDesign;

		private DesignComplexityInfo _complexityInfo;

		private float _autoCloseTime = 3f;
	}
}
