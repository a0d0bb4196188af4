/*
 * Static event hub. Any code can subscribe to the five events, and any code can raise them through
 * the matching static methods without holding an instance. Handlers stay on these static events
 * until they are removed, regardless of any instance's lifetime.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EventDelegatemanager : MonoBehaviour
    {
        public delegate void ShapeSelectAndDeselectHander();
        public static event ShapeSelectAndDeselectHander onSelectAndDeselect;
        public static void ShapeSelectAndDeselect()
        {
            // With no subscribers the event is null, so this check turns raising it into a no-op
            // instead of a NullReferenceException.
            if (onSelectAndDeselect != null)
                onSelectAndDeselect();
        }

        public delegate void FontChangeHandeler(string fontName);
        public static event FontChangeHandeler onFontChange;
        public static void FontChange(string fontName)
        {
            // Passes fontName unchanged to every subscriber, in the order they subscribed.
            if (onFontChange != null)
                onFontChange(fontName);

        }

        public delegate void PopInAndOutTextPanelHandeler();
        public static event PopInAndOutTextPanelHandeler onPopInAndOutTextPanel;
        public static void PopInAndOutTextPanel()
        {
            if (onPopInAndOutTextPanel != null)
                onPopInAndOutTextPanel();
        }

        public delegate void TextChangeHandeler(string MeshUniqueID);
        public static event TextChangeHandeler onTextChange;
        public static void TextChange(string MeshUniqueID)
        {
            if (onTextChange != null)
                onTextChange(MeshUniqueID);
        }

        public delegate void PanelScrollHandeler(GameObject g, bool isSlideIn);
        public static event PanelScrollHandeler onPanelScroller;
        public static void PanelScroller(GameObject g, bool isSlideIN)
        {
            if (onPanelScroller != null)
                onPanelScroller(g, isSlideIN);

        }
    }
}
