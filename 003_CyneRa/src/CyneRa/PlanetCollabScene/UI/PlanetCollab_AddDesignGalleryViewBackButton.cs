/*
 * Makes the add-design gallery's back button ask the game to switch to the play state through the
 * external notifier.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AddDesignGalleryViewBackButton : PlanetCollab_UIBackButtonBase
    {
        protected override void OnBackButtonListener()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState",
                    new CustomEventData()
                    {
                        CustomStringData = "PlanetGameState_Play"
                    });
        }
    }
}
