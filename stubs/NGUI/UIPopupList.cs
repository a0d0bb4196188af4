// Stand-in for NGUI's UIPopupList (NGUI): a list of items and the chosen value; choosing runs onChange with UIPopupList.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public bool isAnimated = true;
    public bool isLocalized = false;
    public int backgroundWidth = 0;

    [SerializeField] protected string mSelectedItem;
    protected object mSelectedData;

    public string value
    {
        get { return mSelectedItem; }
        set { Set(value, true); }
    }

    public object data { get { return mSelectedData; } }

    /// <summary>
    /// Always false here; NGUI gives true while the popup is open.
    /// </summary>
    public bool isOpen { get { return false; } }

    public void Set(string value, bool notify = true)
    {
        if (mSelectedItem == value) return;
        mSelectedItem = value;
        int i = value == null ? -1 : items.IndexOf(value);
        mSelectedData = i >= 0 && i < itemData.Count ? itemData[i] : null;
        if (notify && current == null)
        {
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }

    public void Clear() { items.Clear(); itemData.Clear(); }
    public void AddItem(string text) { items.Add(text); itemData.Add(text); }
    public void AddItem(string text, object data) { items.Add(text); itemData.Add(data); }
    public void RemoveItem(string text) { int i = items.IndexOf(text); if (i >= 0) { items.RemoveAt(i); if (i < itemData.Count) itemData.RemoveAt(i); } }
    /// <summary>
    /// Both do nothing here; NGUI's Show opens the popup and Close shuts it.
    /// </summary>
    public void Close() { }
    public void Show() { }
}
