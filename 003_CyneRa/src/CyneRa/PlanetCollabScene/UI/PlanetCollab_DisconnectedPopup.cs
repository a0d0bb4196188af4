/*
 * Disconnection popup that blocks player control while shown and, once disabled, switches the game
 * state to Exiting; it takes no data.
 */
using Custom.PriorityEventService;
using CyneRa.Common.EventNotifiedPopups;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_DisconnectedPopup : MonoBehaviour, IPopupData
	{
		private void OnEnable()
		{
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnTogglePlayerControl", false);
		}

		private void OnDisable()
		{
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData
			{
				CustomStringData = "PlanetGameState_Exiting"
			});
		}

		public void SetData(object dataObj)
		{
		}

		[Header("Components")]
		[SerializeField]
		private EventNotifier _externalEventNotifier;
	}
}
