/*
 * Data for a message popup: texts plus optional callbacks, each run only if set.
 */
using System;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollabMessagePopupRequest
	{
		public string title;

		public string contentMsg;

		public Action toDoWhenOnStartDisplay;

		public Action toDoWhenDisplayed;

		public Action toDoWhenDisable;
	}
}
