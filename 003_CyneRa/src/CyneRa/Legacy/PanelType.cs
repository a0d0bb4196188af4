using UnityEngine;

namespace CyneRa.Legacy
{
    public enum PanelType
    { 
        regular,competition
    }
}
