/*
 * Holds a shared palette of named colours assigned on the component and exposes it through the
 * static Instance once Awake has run. Code that reads Instance before that Awake, or with no such
 * component in the scene, gets null. A second instance replaces the first when it wakes.
 */
using UnityEngine;

namespace CyneRa.Legacy {
    public class Colours : MonoBehaviour
    {
        public static Colours Instance;
        public Color muskPink;
        public Color muskPink50;
        public Color lime;
        public Color turquoise;
        public Color turquoise50;
        public Color turquoiseBright;
        public Color sunny;
        public Color kombiOrange;
        public Color warmRed;
        public Color hubbaBubba;

        public Color charcoal;
        public Color midGrey;
        public Color lightGrey;
        public Color veryLightGrey;
        public Color brightBlue;
        public Color brightLime;

        public Color spaceBackground;

        public Color cleverBlue;

        public Color brightBlueGuides;

        public Color learnOutline;

        public Color selectedShapeOutline;

        private void Awake()
        {
            Instance = this;
        }
    }
}
