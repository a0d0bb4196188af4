/*
 * Unity component that holds one item type, set on each button object.
 */
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class MazeItemButton : MonoBehaviour
    {
        public ItemType itemType;
    }
}
