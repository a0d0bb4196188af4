/*
 * Identifies which canvas is in use. None is the zero default.
 */
using UnityEngine;


namespace CyneRa.Legacy
{
    public enum CanvasType
    {
        None,
        ShaperCanvas,
        ReplayerCanvas,
        AdvancedModuleCanvas,
    };
}
