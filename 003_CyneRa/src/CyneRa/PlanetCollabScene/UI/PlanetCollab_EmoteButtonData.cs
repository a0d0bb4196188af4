/*
 * Per-button emote settings: an emote type number plus normal and cooldown images.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    [System.Serializable]
    public class PlanetCollab_EmoteButtonData : MonoBehaviour
    {
        public int emoteType;
        public Image normalImage;
        public Image cooldownImage;
    }
}
