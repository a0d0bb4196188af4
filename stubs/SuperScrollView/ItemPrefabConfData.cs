// Stand-in for SuperScrollView.ItemPrefabConfData (SuperScrollView): an item prefab a loop list or grid creates items from.
using System;
using UnityEngine;

namespace SuperScrollView
{
    [Serializable]
    public class ItemPrefabConfData
    {
        public GameObject mItemPrefab;
        public float mPadding;
        public int mInitCreateCount;
    }
}
