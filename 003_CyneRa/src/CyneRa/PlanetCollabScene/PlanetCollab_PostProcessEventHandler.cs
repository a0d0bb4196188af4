/*
 * Replaces the profile of the PostProcessVolume on the same GameObject with the PostProcessProfile
 * carried by a profile-change event.
 */
using Custom.Observables;
using Custom.PriorityEventService;
using FishNet.Object;
using CyneRa.Common;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCollab_PostProcessEventHandler : PlanetCollabEventBehaviour
    {
        private PostProcessVolume _postProcessingVolume;

        protected override void Awake()
        {
            base.Awake();

            // Cached once; if the GameObject has no volume, later profile events are ignored.
            _postProcessingVolume = GetComponent<PostProcessVolume>();
        }

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);

            switch (eventName)
            {
                case "PlanetCollab_PostProcessing_ProfileChange":
                    // The event data is cast directly, so anything other than a PostProcessProfile
                    // or null throws; a null is assigned to the volume as is.
                    HandleAddressableProfile((PostProcessProfile)eventData);
                    break;
            }
        }

        private void HandleAddressableProfile(PostProcessProfile profile)
        {
            if (_postProcessingVolume == null)
                return;

            _postProcessingVolume.profile = profile;
        }
    }
}
