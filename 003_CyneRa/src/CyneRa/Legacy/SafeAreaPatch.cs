/*
 * Component holding per-side safe-area flags and an offset rate for the inspector; GetOffsetX
 * returns 0, so GetOffsetXWithRate yields 0 for any rate.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class SafeAreaPatch : MonoBehaviour
    {

        public bool updateLeft = false;
        public bool updateLeftTargetRight = false;
        public bool updateRight = false;
        public bool updateRightTargetLeft = false;
        public bool isDebug = false;

        public float offsetRate = 1;

        public static int GetOffsetX()
        {
            return 0;
        }

        public static float GetOffsetXWithRate(float offsetRate)
        {
            return GetOffsetX() * offsetRate;
        }

        public bool isUGUIViewPanel = false;
    }
}
