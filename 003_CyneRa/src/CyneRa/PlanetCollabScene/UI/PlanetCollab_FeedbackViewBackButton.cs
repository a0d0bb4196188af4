/*
 * Back button on the feedback view that sends "JumpToDesignInspectView" on the external notifier
 * with no payload.
 */
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_FeedbackViewBackButton : PlanetCollab_UIBackButtonBase
    {
        protected override void OnBackButtonListener()
        {
            _externalEventNotifier.NotifyEvent("JumpToDesignInspectView", null);
        }

    }
}
