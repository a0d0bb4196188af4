using UnityEngine;

namespace Player
{
    /// <summary>
    /// What the project's settings files hold and the scripts rely on: the user layers the code names (TagManager).
    /// The settings are not in the source, so the layers take the user slots from 8 in the order below.
    /// </summary>
    public static class ProjectSettings
    {
        static readonly string[] s_UserLayers =
        {
            "3DScene", "Shapes", "Hero", "Popups", "UILayer", "ImportedMeshManipulation", "ManipulationControls", "ColorScrollLayer",
            "Carousel", "UIBars", "PopupLoadDrawerItems", "MoviePlayer", "ImportedMesh", "Stingers", "ShapeExplorer", "SelectFileLayer",
            "SaveOptionLayer", "DropDown", "CarouselMenu"
        };

        public static void Apply()
        {
            for (int i = 0; i < s_UserLayers.Length; i++) LayerMask.SetLayerName(8 + i, s_UserLayers[i]);
        }
    }
}
