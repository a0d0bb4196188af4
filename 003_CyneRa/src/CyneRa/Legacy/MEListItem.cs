/*
 * Base list row that keeps its data index, which stays -1 until SetItemData assigns one.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class MEListItem : MonoBehaviour
    {
        protected int itemDataIndex = -1;

        public virtual void Init() {
            
        }
        
        public virtual void SetItemData(object data, int itemIndex) {
            itemDataIndex = itemIndex;
        }
    }
}
