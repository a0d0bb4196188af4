/*
 * Common base for the design entry states, returning its StateName constant so the machine can
 * treat any current state as this type.
 */
using Custom.Tool;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObjectState_Base : CustomEventStateGeneric
	{
		public override string GetStateName
		{
			get
			{
				return "DesignScrollViewObjectState_Base";
			}
		}

		public const string StateName = "DesignScrollViewObjectState_Base";
	}
}
