/*
 * Error state for a design entry: entering it only writes a log line, and it adds no event
 * handling of its own.
 */
using Custom.Tool;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObjectState_Error : DesignScrollViewObjectState_Base
	{
		public override string GetStateName
		{
			get
			{
				return "DesignScrollViewObjectState_Error";
			}
		}

		public override void Enter(object dataObj)
		{
			base.Enter(dataObj);
			Debug.Log("[<color=blue>DesignScrollViewObjectFSM</color>]: <color=green>entering state - error</color>");
		}

		public const string StateName = "DesignScrollViewObjectState_Error";
	}
}
