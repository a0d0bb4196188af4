/*
 * Popup shown after feedback is added. Its button returns the game to the UserFeedback state for
 * the stored design or, when no design was given, to the previous game state.
 */
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using Custom.PriorityEventService;
using CyneRa.Common.EventNotifiedPopups;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_FeedbackAddSuccessPopup : MonoBehaviour, IPopupData
	{
		private void Awake()
		{
			this.InitButtonListener(true);
		}

		private void OnDestroy()
		{
			this.InitButtonListener(false);
		}

		private void InitButtonListener(bool isAdd)
		{
			// Every listener is cleared before the optional re-add, so the button holds at most
			// this one handler.
			this._disableButton.onClick.RemoveAllListeners();
			if (isAdd)
			{
				this._disableButton.onClick.AddListener(new UnityAction(this.OnBackDesignInspectionView));
			}
		}

		private void OnBackDesignInspectionView()
		{
			if (this._tempDesignObject != null)
			{
				this._externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
				{
					CustomStringData = "PlanetGameState_UserFeedback",
					GenericData = this._tempDesignObject
				});
				return;
			}
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnChangePreviousGameState", null);
		}

		public void SetData(object dataObj)
		{
			if (dataObj == null)
			{
				return;
			}
			// Any argument that is not a PlanetDesignObject stores null, which sends the button to
			// the previous game state.
			this._tempDesignObject = (dataObj as PlanetDesignObject);
		}

		[SerializeField]
		private Button _disableButton;

		[SerializeField]
		private EventNotifier _externalEventNotifier;

		private PlanetDesignObject _tempDesignObject;
	}
}
