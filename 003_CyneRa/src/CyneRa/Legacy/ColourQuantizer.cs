using System;
using IEnumerableExtension = Custom.Tool.IEnumerableExtension;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Builds a small palette by bucketing colours into 8 red, 8 green and 4 blue ranges, 256 cells
	/// in all. Call Prepare before AddColor, and Start must have run before any partly transparent
	/// colour is added.
	/// </summary>
	public class ColourQuantizer : MonoBehaviour
	{
		public static ColourQuantizer Instance;

		private double[] Factors;

		private const int Alpha = -16777216;

		private ColourQuantizer.UniformColorSlot[] redSlots;

		private ColourQuantizer.UniformColorSlot[] greenSlots;

		private ColourQuantizer.UniformColorSlot[] blueSlots;

		protected Dictionary<int, short> UniqueColors = new Dictionary<int, short>();

		public struct UniformColorSlot
		{
			private int value;

			private int pixelCount;

			public void AddValue(int component)
			{
				this.value += component;
				this.pixelCount++;
			}

			public int GetAverage()
			{
				int result = 0;
				if (this.pixelCount > 0)
				{
					// This is an integer average, so it rounds down. An empty slot returns 0.
					result = ((this.pixelCount == 1) ? this.value : (this.value / this.pixelCount));
				}
				return result;
			}
		}

		protected Dictionary<int, int> slotIndexCounts = new Dictionary<int, int>();

		private Color32 BackgroundColor = Color.white;

		private void Awake()
		{
			ColourQuantizer.Instance = this;
		}

		private void Start()
		{
			this.Factors = new double[256];
			for (int i = 0; i < 256; i++)
			{
				this.Factors[i] = (double)i / 255.0;
			}
		}

		public void Prepare()
		{
			this.UniqueColors.Clear();
			this.slotIndexCounts.Clear();
			this.redSlots = new ColourQuantizer.UniformColorSlot[8];
			this.greenSlots = new ColourQuantizer.UniformColorSlot[8];
			this.blueSlots = new ColourQuantizer.UniformColorSlot[4];
		}

		public void AddColor(Color32 color)
		{
			int key;
			color = this.ConvertAlpha(color, out key);
			this.OnAddColor(color, key);
		}

		protected void OnAddColor(Color32 color, int key)
		{
			if (this.UniqueColors.ContainsKey(key))
			{
				Dictionary<int, short> uniqueColors = this.UniqueColors;
				int key2 = key;
				// The count is a short, so it wraps past 32767 repeats of one colour.
				short value = (short)(uniqueColors[key2] + 1);
				uniqueColors[key2] = value;
			}
			else
			{
				this.UniqueColors.Add(key, 1);
			}
			// Top 3 bits select one of 8 red or green slots, and the top 2 bits select one of 4
			// blue slots. For example, r=200 falls in slot 6.
			int num = color.r >> 5;
			int num2 = color.g >> 5;
			int num3 = color.b >> 6;
			this.redSlots[num].AddValue((int)color.r);
			this.greenSlots[num2].AddValue((int)color.g);
			this.blueSlots[num3].AddValue((int)color.b);
			// Packs the cell as r + g*8 + b*64, giving a range of 0 to 255. OnGetPalette unpacks
			// it in the same order.
			int key3 = num + num2 * this.redSlots.Length + num3 * this.redSlots.Length * this.greenSlots.Length;
			if (this.slotIndexCounts.ContainsKey(key3))
			{
				Dictionary<int, int> dictionary = this.slotIndexCounts;
				int key2 = key3;
				int value = dictionary[key2] + 1;
				dictionary[key2] = value;
				return;
			}
			this.slotIndexCounts.Add(key3, 1);
		}

		public List<Color32> OnGetPalette(int colorCount)
		{
			List<Color32> list = new List<Color32>();
			List<KeyValuePair<int, int>> list2 = IEnumerableExtension.ToList<KeyValuePair<int, int>>(this.slotIndexCounts);
			// Sorted by descending count, so the truncation below keeps the most used cells. Each
			// cell's colour comes from the per-channel slot averages, not from averages within the
			// cell.
			list2.Sort((KeyValuePair<int, int> x, KeyValuePair<int, int> y) => y.Value.CompareTo(x.Value));
			foreach (KeyValuePair<int, int> keyValuePair in list2)
			{
				int num2 = keyValuePair.Key / (this.redSlots.Length * this.greenSlots.Length);
				int num3 = keyValuePair.Key / this.redSlots.Length % this.greenSlots.Length;
				int num4 = keyValuePair.Key % this.redSlots.Length;
				int average = this.redSlots[num4].GetAverage();
				int average2 = this.greenSlots[num3].GetAverage();
				int average3 = this.blueSlots[num2].GetAverage();
				Color32 item = new Color32((byte)average, (byte)average2, (byte)average3, byte.MaxValue);
				list.Add(item);
			}
			if (list.Count > colorCount)
			{
				list.RemoveRange(colorCount, list.Count - colorCount);
			}
			return list;
		}

		/// <summary>
		/// Partly transparent colours are blended over BackgroundColor for the key only. The
		/// returned colour is the input, unchanged.
		/// </summary>
		internal Color32 ConvertAlpha(Color32 color, out int argb)
		{
			Color32 result = color;
			if (color.a < 255)
			{
				double num = this.Factors[(int)color.a];
				double num2 = this.Factors[(int)(255 - color.a)];
				int num3 = (int)((double)color.r * num + (double)this.BackgroundColor.r * num2);
				int num4 = (int)((double)color.g * num + (double)this.BackgroundColor.g * num2);
				int num5 = (int)((double)color.b * num + (double)this.BackgroundColor.b * num2);
				argb = (num3 << 16 | num4 << 8 | num5);
				return result;
			}
			argb = ((int)color.r << 16 | (int)color.g << 8 | (int)color.b);
			return result;
		}

		/// <summary>
		/// Returns the per-channel slot averages for the colour's buckets. A channel whose slot got
		/// no pixels comes back as 0.
		/// </summary>
		public Color32 GetClosestColour(Color32 colour)
		{
			int num = colour.r >> 5;
			int num2 = colour.g >> 5;
			int num3 = colour.b >> 6;
			int average = this.redSlots[num].GetAverage();
			int average2 = this.greenSlots[num2].GetAverage();
			int average3 = this.blueSlots[num3].GetAverage();
			return new Color32((byte)average, (byte)average2, (byte)average3, byte.MaxValue);
		}
	}
}
