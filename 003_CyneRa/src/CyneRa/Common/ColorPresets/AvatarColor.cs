/*
 * Holds one skin color and one hair color, set and read only through the paired methods. Both
 * private fields carry Unity's SerializeField mark.
 */
using UnityEngine;

namespace CyneRa.Common.ColorPresets
{
    public class AvatarColor
    {
        [SerializeField]
        private Color _skinColor;
        
        [SerializeField]
        private Color _hairColor;

        public void SetSkinColor(Color color)
        {
            _skinColor = color;
        }

        public void SetHairColor(Color color)
        {
            _hairColor = color;
        }
        
        public Color GetSkinColor()
        {
            return _skinColor;
        }

        public Color GetHairColor()
        {
            return _hairColor;
        }
    }
}
