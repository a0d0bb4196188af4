/*
 * Final state that applies a DesignInfo to the entry. On Enter, it reads the entry reference and
 * the DesignInfo from the blackboard and switches to Error if either is missing. It then raises an
 * Update event with the design. Its own handler turns that event into loading image on, Init,
 * SetItemData and loading image off, in that order.
 */
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObjectState_Active : DesignScrollViewObjectState_Base
	{
		public override string GetStateName
		{
			get
			{
				return "DesignScrollViewObjectState_Active";
			}
		}

		public override void Enter(object dataObj)
		{
			base.Enter(dataObj);
			if (!this.CollectDesignInfo())
			{
				return;
			}
			this._localEventNotifier.NotifyEvent("DesignScrollViewObjectFSMEvent_Update", this._tempDesignInfoSave);
		}

		private bool CollectDesignInfo()
		{
			object scrollViewObjectData;
			if (!this._localDataBlackBoard.TryGetData("DesignScrollViewObjectFSM_DesignScrollViewObjectReference", out scrollViewObjectData))
			{
				Debug.LogError("[DesignScrollViewObjectFSM]: temp scroll view object reference not found...");
				// Either missing key sends the machine to Error instead of reporting completion.
				this._localEventNotifier.NotifyEvent("OnTryChangeState", "DesignScrollViewObjectState_Error");
				return false;
			}
			object designInfoData;
			if (!this._localDataBlackBoard.TryGetData("DesignScrollViewObjectFSM_DesignInfo", out designInfoData))
			{
				Debug.LogError("[DesignScrollViewObjectFSM]: temp design info save not found...");
				this._localEventNotifier.NotifyEvent("OnTryChangeState", "DesignScrollViewObjectState_Error");
				return false;
			}
			this._tempDesignScrollViewObjectReference = (ScrollViewObjectBase)scrollViewObjectData;
			this._tempDesignInfoSave = (DesignInfo)designInfoData;
			return true;
		}

		protected override void OnEventNotified(string eventName, object eventData)
		{
			base.OnEventNotified(eventName, eventData);
			if (string.IsNullOrEmpty(eventName))
			{
				return;
			}
			if (eventName == "DesignScrollViewObjectFSMEvent_Update")
			{
				// A null payload passes the cast and is dropped in UpdateScrollViewObject.
				this.UpdateScrollViewObject((DesignInfo)eventData);
			}
		}

		private void UpdateScrollViewObject(DesignInfo eventData)
		{
			if (eventData == null)
			{
				return;
			}
			this._tempDesignScrollViewObjectReference.ActivateLoadingImage();
			// Init runs before SetItemData so the uid and click listener are in place before the
			// visuals change.
			this._tempDesignScrollViewObjectReference.Init(eventData);
			this._tempDesignScrollViewObjectReference.SetItemData(eventData);
			this._tempDesignScrollViewObjectReference.DeactivateLoadingImage();
		}

		public const string StateName = "DesignScrollViewObjectState_Active";

		[InspectorReadOnly]
		[SerializeField]
		private DesignInfo _tempDesignInfoSave;

		[InspectorReadOnly]
		[SerializeField]
		private ScrollViewObjectBase _tempDesignScrollViewObjectReference;
	}
}
