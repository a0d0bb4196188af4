/*
 * Holds the serializable settings for one popup button, edited in the Inspector: title, icon name
 * and size, colour, label keys or custom label, click handler and OAuthClass.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    [System.Serializable]
    public class PopupButton
    {
        [HideInInspector]
        public bool active = true;
        public string title;
        public string iconName;
        public int iconWidth;
        public int iconHeight;
        public Color innerColour;
        public string labelKey;
        public string extendedLabelKey;
        public string customLabel;
        public EventDelegate onClick;
        public OAuthClass oAuthClass;
    }
}
