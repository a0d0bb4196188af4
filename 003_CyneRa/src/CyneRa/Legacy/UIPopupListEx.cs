using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// The project's drop-down list for NGUI screens: items with optional data, the chosen value,
	/// and onChange run with UIPopupListEx.current set when the value changes. SetValueSilently
	/// changes the value without running onChange.
	/// </summary>
	public class UIPopupListEx : MonoBehaviour
	{
		public static UIPopupListEx current;

		public List<string> items = new List<string>();
		public List<object> itemData = new List<object>();
		public List<EventDelegate> onChange = new List<EventDelegate>();
		public string defaultItem = "";
		public bool isLocalized = false;
		public float popupHeight = 0f;
		public UILabel textLabel;

		[SerializeField] string mSelectedItem;
		object mSelectedData;

		public string value
		{
			get { return mSelectedItem; }
			set { Set(value, true); }
		}

		public object data { get { return mSelectedData; } }

		public void SetValueSilently(string newValue)
		{
			Set(newValue, false);
		}

		void Set(string newValue, bool notify)
		{
			if (mSelectedItem == newValue)
				return;

			mSelectedItem = newValue;
			int index = newValue == null ? -1 : items.IndexOf(newValue);
			mSelectedData = index >= 0 && index < itemData.Count ? itemData[index] : null;

			if (textLabel != null)
				textLabel.text = newValue;

			if (notify && current == null)
			{
				current = this;
				try
				{
					EventDelegate.Execute(onChange);
				}
				finally
				{
					current = null;
				}
			}
		}

		public void AddItem(string text)
		{
			AddItem(text, null);
		}

		public void AddItem(string text, object data)
		{
			items.Add(text);
			itemData.Add(data);
		}

		public void Clear()
		{
			items.Clear();
			itemData.Clear();
		}
	}
}
