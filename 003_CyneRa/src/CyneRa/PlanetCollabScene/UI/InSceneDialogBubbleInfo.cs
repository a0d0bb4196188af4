/*
 * Serializable record pairing a network id with an emote index.
 */
using System;

namespace CyneRa.PlanetCollabScene.UI
{
    [Serializable]
    public class InSceneDialogBubbleInfo
    {
        public int networkId;

        public int emoteIndex;
    }
}
