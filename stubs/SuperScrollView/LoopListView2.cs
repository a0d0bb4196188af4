// Stand-in for SuperScrollView.LoopListView2 (SuperScrollView): a recycling scroll list. Layout is not computed: the
// items of the first ShownItemCountLimit indexes are asked from the callback and kept under the content transform.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SuperScrollView
{
    public class LoopListView2 : MonoBehaviour
    {
        [SerializeField] List<ItemPrefabConfData> mItemPrefabDataList = new List<ItemPrefabConfData>();
        [Tooltip("Stand-in viewport: how many items are shown at most")]
        public int ShownItemCountLimit = 20;

        readonly List<LoopListViewItem2> m_Shown = new List<LoopListViewItem2>();
        readonly List<LoopListViewItem2> m_Pool = new List<LoopListViewItem2>();
        Func<LoopListView2, int, LoopListViewItem2> m_OnGetItemByIndex;

        public List<ItemPrefabConfData> ItemPrefabDataList => mItemPrefabDataList;
        public int ItemTotalCount { get; private set; }
        public int ShownItemCount => m_Shown.Count;
        public bool ListViewInited { get; private set; }
        public Transform ContainerTrans
        {
            get
            {
                var scroll = GetComponent<ScrollRect>();
                return scroll != null && scroll.content != null ? scroll.content : transform;
            }
        }

        /// <summary>
        /// initParam is ignored here, while SuperScrollView applies it to the list.
        /// </summary>
        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex, object initParam = null)
        {
            m_OnGetItemByIndex = onGetItemByIndex;
            ListViewInited = true;
            SetListItemCount(itemTotalCount, true);
        }

        /// <summary>
        /// resetPos is ignored here, while SuperScrollView moves the list back to its first item
        /// when it is true.
        /// </summary>
        public void SetListItemCount(int itemCount, bool resetPos = true)
        {
            ItemTotalCount = itemCount;
            RefreshAllShownItem();
        }

        public void RefreshAllShownItem()
        {
            RecycleAll();
            if (m_OnGetItemByIndex == null) return;
            int count = ItemTotalCount < 0 ? ShownItemCountLimit : Mathf.Min(ItemTotalCount, ShownItemCountLimit);
            for (int i = 0; i < count; i++)
            {
                var item = m_OnGetItemByIndex(this, i);
                if (item == null) continue;
                item.ItemIndex = i;
                m_Shown.Add(item);
            }
        }

        public LoopListViewItem2 GetShownItemByIndex(int index) => index >= 0 && index < m_Shown.Count ? m_Shown[index] : null;

        public LoopListViewItem2 GetShownItemByItemIndex(int itemIndex) => m_Shown.Find(i => i.ItemIndex == itemIndex);

        public ItemPosStruct GetFirstShownItemIndexAndOffset()
        {
            // The offset is always 0 here; SuperScrollView gives the first shown item's distance
            // from the viewport edge.
            return new ItemPosStruct { mItemIndex = m_Shown.Count > 0 ? m_Shown[0].ItemIndex : 0, mItemOffset = 0f };
        }

        /// <summary>
        /// Has an empty body, so the list does not move; in SuperScrollView this scrolls the list
        /// so that the given item sits at the given offset.
        /// </summary>
        public void MovePanelToItemIndex(int itemIndex, float offset) { }

        public LoopListViewItem2 NewListViewItem(string itemPrefabName)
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
                Debug.LogError("LoopListView2: no item prefab named " + itemPrefabName);
                return null;
            }
            var go = Instantiate(conf.mItemPrefab, ContainerTrans);
            go.name = itemPrefabName;
            go.SetActive(true);
            item = go.GetComponent<LoopListViewItem2>() ?? go.AddComponent<LoopListViewItem2>();
            item.ItemPrefabName = itemPrefabName;
            item.ParentListView = this;
            return item;
        }

        void RecycleAll()
        {
            foreach (var item in m_Shown)
            {
                if (item == null) continue;
                item.gameObject.SetActive(false);
                m_Pool.Add(item);
            }
            m_Shown.Clear();
        }
    }
}
