/*
 * Calls ForceInitialization on a list of MMShaker components assigned in the inspector once
 * PlanetEnvironmentFSM_OnComplete arrives, which the environment machine raises when construction
 * finishes. Other events only reach the base handler.
 */
using System.Collections.Generic;
using Custom.PriorityEventService;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.GameFeelSystem
{
    public class PlanetCollabMMShakerDelayInitializer : PlanetCollabEventBehaviour
    {
        [Header("")]
        [SerializeField] private List<MMShaker> _trackingShakers = new List<MMShaker>();

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);
            if (eventName == "PlanetEnvironmentFSM_OnComplete")
            {
                ForceInitializeTrackedShakers();
            }
        }

        private void ForceInitializeTrackedShakers()
        {
            if(_trackingShakers == null) return;
            if(_trackingShakers.Count == 0) return;

            // A null entry in the list throws when it is reached, and the shakers after it are
            // skipped.
            foreach (var trackingShaker in _trackingShakers)
            {
                trackingShaker.ForceInitialization();
            }
        }
    }
}
