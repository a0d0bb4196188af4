/*
 * Back button for the place-design view. It resets the grid system mode, then sends the Doozy
 * `ShowAddDesignGalleryView` game event instead of the base previous-state event.
 */
using Doozy.Engine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_PlaceDesignViewBackButton : PlanetCollab_UIBackButtonBase
    {
        protected override void OnBackButtonListener()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_ResetCurrentGridSystemMode");
            GameEventMessage.SendEvent("ShowAddDesignGalleryView");
        }
    }
}
