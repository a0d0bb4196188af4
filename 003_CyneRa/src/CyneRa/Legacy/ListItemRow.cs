using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// One row of a UGUI list (InfiniteScrollUGUI): its item slots, set up once when the row is
    /// first handed out.
    /// </summary>
    public class ListItemRow : MonoBehaviour
    {
        public List<MEListItem> mItemList = new List<MEListItem>();

        public void Init()
        {
            foreach (MEListItem item in mItemList)
            {
                item.Init();
            }
        }
    }
}
