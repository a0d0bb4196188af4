/*
 * A Unity component whose only content is one public boolean, isSelected.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class UIFixNestedEnableState : MonoBehaviour
    {
        public bool isSelected;
    }
}
