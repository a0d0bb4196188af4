/*
 * Context-menu command that raises ME_OnDisposingSubmodule through the static event service,
 * passing a SubModuleConfigs named PlanetCollabModuleLoader with a null second argument inside
 * CustomEventData.
 */
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.Test
{
	public class PlanetUnloadEventSender : MonoBehaviour
	{
		[ContextMenu("Send Unload Event")]
		public void SendUnloadPlanetModuleEventMsg()
		{
			SubModuleConfigs data = new SubModuleConfigs("PlanetCollabModuleLoader", null);
			ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(data));
		}
	}
}
