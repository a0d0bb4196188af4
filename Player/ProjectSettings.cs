using UnityEngine;

namespace Player
{
    /// <summary>
    /// What the project's settings files hold and the scripts rely on: the user layers the code names (TagManager).
    /// The settings are not in the source, so the layers take the user slots from 8 in the order below (Hero at 25, the layer
    /// the player's rocket shows its design on, Rocketship.cs:99, whose clicks the hub's camera takes on the Hero layer).
    /// </summary>
    public static class ProjectSettings
    {
        static readonly string[] s_UserLayers =
        {
            "3DScene", "Shapes", "DropDown", "Popups", "UILayer", "ImportedMeshManipulation", "ManipulationControls", "ColorScrollLayer",
            "Carousel", "UIBars", "PopupLoadDrawerItems", "MoviePlayer", "ImportedMesh", "Stingers", "ShapeExplorer", "SelectFileLayer",
            "SaveOptionLayer", "Hero", "CarouselMenu"
        };

        public static void Apply()
        {
            for (int i = 0; i < s_UserLayers.Length; i++) LayerMask.SetLayerName(8 + i, s_UserLayers[i]);
        }
    }
}
