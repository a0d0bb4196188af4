/*
 * State entered with the cover-picture reply as its enter data. It stores the reply's texture on
 * the blackboard DesignInfo, clears the waiting flag and reports success. It reports failure when
 * no DesignInfo is on the blackboard.
 */
using System;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObjectState_Load : DesignScrollViewObjectState_Base
	{
		public override string GetStateName
		{
			get
			{
				return "DesignScrollViewObjectState_Load";
			}
		}

		public override void Enter(object dataObj)
		{
			base.Enter(dataObj);
			this.CheckLoaded(dataObj);
		}

		private void CheckLoaded(object dataObj)
		{
			// The enter data is expected as a (uid, status, texture) tuple, and Item3 is read only
			// once a DesignInfo has been found.
			ValueTuple<string, int, Texture2D>? reply = dataObj as ValueTuple<string, int, Texture2D>?;
			object designInfoData;
			if (this._localDataBlackBoard.TryGetData("DesignScrollViewObjectFSM_DesignInfo", out designInfoData))
			{
				DesignInfo designInfo = designInfoData as DesignInfo;
				if (designInfo != null)
				{
					designInfo.waitingForResponse = false;
					designInfo.snapshotTexture = reply.Value.Item3;
					this._localEventNotifier.NotifyEvent("OnStateComplete", true);
					return;
				}
			}
			this._localEventNotifier.NotifyEvent("OnStateComplete", false);
		}

		public const string StateName = "DesignScrollViewObjectState_Load";

		[InspectorReadOnly]
		[SerializeField]
		private Transform _runTimeTempScrollViewObjectTemplateRoot;

		[InspectorReadOnly]
		[SerializeField]
		private ScrollViewObjectBase _tempDesignScrollViewObjectReference;
	}
}
