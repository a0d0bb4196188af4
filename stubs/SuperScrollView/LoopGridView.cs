// Stand-in for SuperScrollView.LoopGridView (SuperScrollView): a recycling scroll grid. Layout is not computed: the items
// of the first ShownItemCountLimit indexes are asked from the callback (row and column from FixedColumnCount).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SuperScrollView
{
    public class LoopGridView : MonoBehaviour
    {
        [SerializeField] List<ItemPrefabConfData> mItemPrefabDataList = new List<ItemPrefabConfData>();
        [Tooltip("Items per row")]
        public int FixedColumnCount = 3;
        [Tooltip("Stand-in viewport: how many items are shown at most")]
        public int ShownItemCountLimit = 30;

        readonly List<LoopGridViewItem> m_Shown = new List<LoopGridViewItem>();
        readonly List<LoopGridViewItem> m_Pool = new List<LoopGridViewItem>();
        Func<LoopGridView, int, int, int, LoopGridViewItem> m_OnGetItemByRowColumn;

        public List<ItemPrefabConfData> ItemPrefabDataList => mItemPrefabDataList;
        public int ItemTotalCount { get; private set; }
        public int ShownItemCount => m_Shown.Count;
        public bool GridViewInited { get; private set; }
        public Transform ContainerTrans
        {
            get
            {
                var scroll = GetComponent<ScrollRect>();
                return scroll != null && scroll.content != null ? scroll.content : transform;
            }
        }

        /// <summary>
        /// settingParam and initParam are ignored here, while SuperScrollView applies them to the
        /// grid.
        /// </summary>
        public void InitGridView(int itemTotalCount, Func<LoopGridView, int, int, int, LoopGridViewItem> onGetItemByRowColumn, object settingParam = null, object initParam = null)
        {
            m_OnGetItemByRowColumn = onGetItemByRowColumn;
            GridViewInited = true;
            SetListItemCount(itemTotalCount, true);
        }

        /// <summary>
        /// bResetPos is ignored because nothing scrolls here, while in SuperScrollView true moves
        /// the content back to its start.
        /// </summary>
        public void SetListItemCount(int itemCount, bool bResetPos = true)
        {
            ItemTotalCount = itemCount;
            RefreshAllShownItem();
        }

        public void RefreshAllShownItem()
        {
            ClearAllShownItems();
            if (m_OnGetItemByRowColumn == null) return;
            int columns = Mathf.Max(1, FixedColumnCount);
            int count = Mathf.Min(ItemTotalCount, ShownItemCountLimit);
            // Items are neither positioned nor culled to the viewport here, so the first
            // ShownItemCountLimit indexes are always asked for; SuperScrollView fetches only the
            // items that overlap the viewport and places each by its row and column.
            for (int i = 0; i < count; i++)
            {
                int row = i / columns, column = i % columns;
                var item = m_OnGetItemByRowColumn(this, i, row, column);
                if (item == null) continue;
                item.ItemIndex = i;
                item.Row = row;
                item.Column = column;
                m_Shown.Add(item);
            }
        }

        public LoopGridViewItem GetShownItemByItemIndex(int itemIndex) => m_Shown.Find(i => i.ItemIndex == itemIndex);

        public void ClearAllShownItems()
        {
            foreach (var item in m_Shown)
            {
                if (item == null) continue;
                item.gameObject.SetActive(false);
                m_Pool.Add(item);
            }
            m_Shown.Clear();
        }

        public LoopGridViewItem NewListViewItem(string itemPrefabName)
        {
            var item = m_Pool.Find(i => i != null && i.ItemPrefabName == itemPrefabName);
            if (item != null)
            {
                m_Pool.Remove(item);
                item.gameObject.SetActive(true);
                return item;
            }
            var conf = mItemPrefabDataList.Find(d => d.mItemPrefab != null && d.mItemPrefab.name == itemPrefabName);
            if (conf == null)
            {
                Debug.LogError("LoopGridView: no item prefab named " + itemPrefabName);
                return null;
            }
            var go = Instantiate(conf.mItemPrefab, ContainerTrans);
            go.name = itemPrefabName;
            go.SetActive(true);
            item = go.GetComponent<LoopGridViewItem>() ?? go.AddComponent<LoopGridViewItem>();
            item.ItemPrefabName = itemPrefabName;
            item.ParentGridView = this;
            return item;
        }
    }
}
