/*
 * Decides whether an entry's design needs its cover picture fetched before display. Enter gathers
 * the DesignInfo and entry reference from the blackboard and reports a failed completion if either
 * is missing. With no snapshot but a thumbnail URL, it marks the design as waiting and asks the
 * entry to request the picture; otherwise it moves straight to Active. HandleReplies checks a
 * (uid, status, texture) reply against both the entry's current uid and the design's uid, and a
 * match moves to Load with the reply attached.
 */
using System;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObjectState_Preload : DesignScrollViewObjectState_Base
	{
		public override string GetStateName
		{
			get
			{
				return "DesignScrollViewObjectState_Preload";
			}
		}

		public override void Enter(object dataObj)
		{
			base.Enter(dataObj);
			if (!this.CollectDesignInfo())
			{
				return;
			}
			this.InitPreloadProcess();
		}

		private bool CollectDesignInfo()
		{
			object designInfoData;
			if (!this._localDataBlackBoard.TryGetData("DesignScrollViewObjectFSM_DesignInfo", out designInfoData))
			{
				Debug.LogError("[DesignScrollViewObjectFSM]: scroll view transform not found...");
				this._localEventNotifier.NotifyEvent("OnStateComplete", false);
				return false;
			}
			object scrollViewObjectData;
			if (!this._localDataBlackBoard.TryGetData("DesignScrollViewObjectFSM_DesignScrollViewObjectReference", out scrollViewObjectData))
			{
				Debug.LogError("[DesignScrollViewObjectFSM]: temp scroll view object reference not found...");
				this._localEventNotifier.NotifyEvent("OnStateComplete", false);
				return false;
			}
			this._tempDesignInfoSave = (DesignInfo)designInfoData;
			this._tempDesignScrollViewObjectReference = (ScrollViewObjectBase)scrollViewObjectData;
			return true;
		}

		private void InitPreloadProcess()
		{
			if (!this.CollectDesignInfo())
			{
				return;
			}
			this.InitDesignScrollViewObjectProcess();
		}

		private void InitDesignScrollViewObjectProcess()
		{
			// Example: no snapshot and a non-empty thumbnailUrl leads to PreLoadInformation, while
			// an existing snapshot or an empty URL goes straight to Active.
			if (this._tempDesignInfoSave.GetThumbnailSnapshot() == null && !string.IsNullOrEmpty(this._tempDesignInfoSave.thumbnailUrl))
			{
				this._tempDesignInfoSave.waitingForResponse = true;
				// This state's GameObject is passed as the callback object for the reply.
				this._tempDesignScrollViewObjectReference.PreLoadInformation(this._tempDesignInfoSave, base.gameObject);
				return;
			}
			this._localEventNotifier.NotifyEvent("OnTryChangeState", "DesignScrollViewObjectState_Active");
		}

		private void HandleReplies(object data)
		{
			if (data == null)
			{
				return;
			}
			// Anything that is not a (string, int, Texture2D) tuple becomes null and is ignored.
			ValueTuple<string, int, Texture2D>? reply = data as ValueTuple<string, int, Texture2D>?;
			if (reply == null)
			{
				return;
			}
			string replyUid = reply.Value.Item1;
			int replyStatus = reply.Value.Item2;
			Texture2D replyTexture = reply.Value.Item3;
			Debug.Log(string.Format("textureSize: {0}", (replyTexture != null) ? replyTexture.texelSize.ToString() : "null"));
			// Any status other than 3 takes this path; a status of 3 is handled as a failed fetch
			// in the else branch.
			if (replyStatus != 3)
			{
				object designInfoData;
				if (!this._localDataBlackBoard.TryGetData("DesignScrollViewObjectFSM_DesignInfo", out designInfoData))
				{
					Debug.LogError("[DesignScrollViewObjectFSM]: design scroll view design info not found...");
					return;
				}
				DesignInfo designInfo = (DesignInfo)designInfoData;
				// Both uids must match the reply: the entry's uid catches a recycled entry, and
				// the blackboard design's uid catches a newer DesignInfo stored since the request.
				if (!this._tempDesignScrollViewObjectReference.IsCurrentUIDMatch(replyUid) || designInfo.globalUID != replyUid)
				{
					Debug.Log("[DesignScrollViewObjectFSM]: design scroll view object get wrong match data");
					return;
				}
				// Writes the design captured on Enter back onto the blackboard before the Load
				// state reads it.
				this._localDataBlackBoard.TryAddData("DesignScrollViewObjectFSM_DesignInfo", this._tempDesignInfoSave);
				// The raw reply travels with the state change in GenericData.
				this._localEventNotifier.NotifyEvent("OnTryChangeState", new CustomEventData
				{
					CustomStringData = "DesignScrollViewObjectState_Load",
					GenericData = data
				});
				return;
			}
			else
			{
				// A failed reply for a recycled item's earlier uid is dropped too.
				if (!this._tempDesignScrollViewObjectReference.IsCurrentUIDMatch(replyUid))
				{
					Debug.Log("[DesignScrollViewObjectFSM]: design scroll view object get wrong match data");
					return;
				}
				Debug.LogError("[DesignScrollViewObjectFSM]: design scroll view object get data from server failed...");
				// A failed fetch for the current uid ends the state with a false completion.
				this._localEventNotifier.NotifyEvent("OnStateComplete", false);
			}
		}

		public const string StateName = "DesignScrollViewObjectState_Preload";

		[InspectorReadOnly]
		[SerializeField]
		private DesignInfo _tempDesignInfoSave;

		[InspectorReadOnly]
		[SerializeField]
		private ScrollViewObjectBase _tempDesignScrollViewObjectReference;
	}
}
