using UnityEngine;

namespace CyneRa.Legacy
{
    public enum PanelType
    { 
        regular,competition,
        // The callers name the regular finish panel complete: the same value.
        complete = regular
    }
}
