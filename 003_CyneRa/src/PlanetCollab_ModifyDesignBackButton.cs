/*
 * Back button that first sends the modify-design exit event and then runs the base back behaviour.
 */
using CyneRa.PlanetCollabScene.UI;

public class PlanetCollab_ModifyDesignBackButton : PlanetCollab_UIBackButtonBase
{
    protected override void OnBackButtonListener()
    {
        _externalEventNotifier.NotifyEvent("PlanetCollab_Planet_ModifyDesignExitAction", null);
        base.OnBackButtonListener();
    }
}
