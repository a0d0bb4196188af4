/*
 * Shows the data source's items in a recycling SuperScrollView list laid out three to a row. Start
 * gets the total count, rounds it up to whole rows and hands the row count and the row builder to
 * the list view. The builder fills the three slots of each row it is given and hides any slot past
 * the end or with no data. dataSource must be set before Start runs.
 */
using UnityEngine;
using SuperScrollView;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    public class InfiniteScrollUGUI : MonoBehaviour
    {
        public LoopListView2 loopListView;
        public IDataSource dataSource;
        const int mItemCountPerRow = 3;
        int mListItemTotalCount = 0;

        // Start is called before the first frame update
        void Start()
        {
            mListItemTotalCount = dataSource.TotalItemCount;
            // Rounds up by hand: 7 items give 7 / 3 = 2 full rows, and the remainder 1 adds a
            // third row.
            int rowCount = mListItemTotalCount / mItemCountPerRow;
            if (mListItemTotalCount % mItemCountPerRow > 0)
            {
                rowCount++;
            }
            loopListView.InitListView(rowCount, OnGetItemByIndex);
        }

        /// <summary>
        /// Loads the scene named "Menu" by name, so that scene must be in the build.
        /// </summary>
        void OnBackBtnClicked()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        }


        /// <summary>
        /// Clamps the count to the range from 0 to the source's total, then resizes and redraws the
        /// visible rows. For example, -4 becomes 0 rows.
        /// </summary>
        void SetListItemTotalCount(int count)
        {
            mListItemTotalCount = count;
            if (mListItemTotalCount < 0)
            {
                mListItemTotalCount = 0;
            }
            if (mListItemTotalCount > dataSource.TotalItemCount)
            {
                mListItemTotalCount = dataSource.TotalItemCount;
            }
            int rowCount = mListItemTotalCount / mItemCountPerRow;
            if (mListItemTotalCount % mItemCountPerRow > 0)
            {
                rowCount++;
            }
            loopListView.SetListItemCount(rowCount, false);
            loopListView.RefreshAllShownItem();
        }

        /// <summary>
        /// index is a row index. Slot i shows item index * 3 + i, so with 7 items row 2 shows item
        /// 6 and hides its two other slots.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0)
            {
                return null;
            }
            LoopListViewItem2 item = listView.NewListViewItem(dataSource.itemPrefabName);
            ListItemRow itemScript = item.GetComponent<ListItemRow>();
            // The flag lives on the item object, so Init runs once per object even when the list
            // view hands the same object out again.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }
            // The row prefab's mItemList must hold at least three slots, one per column.
            for (int i = 0; i < mItemCountPerRow; ++i)
            {
                int itemIdx = index * mItemCountPerRow + i;
                if (itemIdx >= mListItemTotalCount)
                {
                    itemScript.mItemList[i].gameObject.SetActive(false);
                    continue;
                }
                MEItemData itemData = dataSource.GetItemDataByIndex(itemIdx);
                if (itemData == null)
                {
                    itemScript.mItemList[i].gameObject.SetActive(false);
                    continue;
                }
                itemScript.mItemList[i].gameObject.SetActive(true);
                itemScript.mItemList[i].SetItemData(itemData, itemIdx);
            }
            return item;
        }

    }
}
