using UnityEngine;

namespace CyneRa.Legacy
{
    public enum PanelType
    { 
        regular,competition,
        // Values the callers use that were missing:
        complete
    }
}
