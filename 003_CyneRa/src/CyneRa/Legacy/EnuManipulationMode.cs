/*
 * Manipulation modes. Both is declared first, so it is the zero default.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public enum EnuManipulationMode
    {
        Both,
        Attachment,
        RovingControls,
        None
    }
}
