using System;
using UnityEngine;

namespace CyneRa.Common
{
    /// <summary>
    /// Options of one design display run, published on the blackboard as
    /// "DesignDisplayFSM_Settings".
    /// </summary>
    [Serializable]
    public class DesignDisplayFSMSettings
    {
        /// <summary>Build a standalone LOD object from the combined mesh.</summary>
        public bool standaloneLOD;
        /// <summary>Keep the combined mesh's origin where the design had it.</summary>
        public bool disableOriginShift;
        public LayerMask layer;
        public bool enableCollision;
        /// <summary>Combine the meshes again even when a result may exist.</summary>
        public bool forceRegenerate = true;
        /// <summary>Called once the display sequence has run to its end.</summary>
        public Action onSequenceCompleteAction;
    }
}
