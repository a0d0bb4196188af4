using System;

namespace CyneRa.Common
{
    /// <summary>
    /// When one LOD level shows: from a screen ratio (at or above) or a camera distance (at or
    /// below), depending on the culling strategy.
    /// </summary>
    [Serializable]
    public class LOD_Level_Settings
    {
        public float triggerScreenRatio;
        public float triggerDistance;
    }
}
