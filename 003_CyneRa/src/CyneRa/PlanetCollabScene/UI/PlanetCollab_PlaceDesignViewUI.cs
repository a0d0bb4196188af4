/*
 * A planet view that adds nothing to `PlanetCollab_BaseViewUI`'s notifiers and hooks.
 */
namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_PlaceDesignViewUI : PlanetCollab_BaseViewUI
    {
    }
}
