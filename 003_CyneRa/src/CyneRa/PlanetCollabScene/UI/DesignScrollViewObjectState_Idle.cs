/*
 * Starting state for a design entry. It waits for the InitLoad event and answers by reporting the
 * state complete with success, which leaves the choice of the next state to the machine.
 */
using Custom.PriorityEventService;
using Custom.Tool;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObjectState_Idle : DesignScrollViewObjectState_Base
	{
		public override string GetStateName
		{
			get
			{
				return "DesignScrollViewObjectState_Idle";
			}
		}

		public override void Enter(object dataObj)
		{
			base.Enter(dataObj);
		}

		protected override void OnEventNotified(string eventName, object eventData)
		{
			base.OnEventNotified(eventName, eventData);
			// Null or empty event names are ignored after the base handler has run.
			if (string.IsNullOrEmpty(eventName))
			{
				return;
			}
			if (eventName == "DesignScrollViewObjectFSMEvent_InitLoad")
			{
				this.OnInitLoadListener();
			}
		}

		private void OnInitLoadListener()
		{
			this._localEventNotifier.NotifyEvent("OnStateComplete", true);
		}

		public const string StateName = "DesignScrollViewObjectState_Idle";
	}
}
