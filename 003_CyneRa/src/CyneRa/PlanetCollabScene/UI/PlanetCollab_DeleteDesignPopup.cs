/*
 * Confirmation popup for deleting a placed design. SetData stores the design's GameObject. The
 * confirm button then finds its PlanetDesignObject, starts its removal, announces the removal,
 * returns the game state to Play and hides the popup.
 */
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using Custom.PriorityEventService;
using CyneRa.Common.EventNotifiedPopups;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_DeleteDesignPopup : MonoBehaviour, IPopupData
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
			// Clearing every listener first means that with isAdd false this only clears, and with
			// true the button holds this one handler.
			this._confirmDeleteButton.onClick.RemoveAllListeners();
			if (isAdd)
			{
				this._confirmDeleteButton.onClick.AddListener(new UnityAction(this.OnConfirmDeleteDesign));
			}
		}

		private void OnConfirmDeleteDesign()
		{
			// If SetData has not supplied a GameObject, the click does nothing.
			if (this._tempDesignObject == null)
			{
				return;
			}
			this._tempPlanetDesignInfoObject = this._tempDesignObject.GetComponentInChildren<PlanetDesignObject>();
			// A PlanetDesignObject must exist on the object or a child, since the result is used
			// without a check.
			this._tempPlanetDesignInfoObject.InitRemoveAndDisposingProcess();
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerRemoveDesign", this._tempPlanetDesignInfoObject.transform);
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
			{
				CustomStringData = "PlanetGameState_Play"
			});
			this._popupEventNotifier.NotifyEvent("EventNotifiedPopupEvent_HidePopup", new CustomEventData());
		}

		public void SetData(object dataObj)
		{
			if (dataObj == null)
			{
				return;
			}
			// A non-GameObject argument leaves the field null, which turns the confirm click into
			// a no-op.
			this._tempDesignObject = (dataObj as GameObject);
		}

		[SerializeField]
		private Button _confirmDeleteButton;

		[SerializeField]
		private EventNotifier _externalEventNotifier;

		[SerializeField]
		private EventNotifier _popupEventNotifier;

		private GameObject _tempDesignObject;

		private PlanetDesignObject _tempPlanetDesignInfoObject;
	}
}
