/*
 * Builds a small colour palette from a stream of pixels by bucketing each channel into coarse
 * ranges: red and green into eight ranges of 32 values each, blue into four ranges of 64. Prepare
 * must run before any AddColor, since it allocates the slot arrays, and Start must have filled
 * Factors before a translucent colour arrives. AddColor feeds per-channel running sums and a count
 * per combined cell. OnGetPalette ranks the cells by count and builds each colour from the channel
 * averages, and GetClosestColour maps any colour onto those same averages.
 */
using System;
using IEnumerableExtension = Custom.Tool.IEnumerableExtension;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class ColourQuantizer : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so each waking instance overwrites it.
		/// </summary>
		public static ColourQuantizer Instance;

		/// <summary>
		/// Lookup of i/255 for every byte value i, filled in Start; ConvertAlpha uses it as blend
		/// weights.
		/// </summary>
		private double[] Factors;

		private const int Alpha = -16777216;

		private ColourQuantizer.UniformColorSlot[] redSlots;

		private ColourQuantizer.UniformColorSlot[] greenSlots;

		private ColourQuantizer.UniformColorSlot[] blueSlots;

		/// <summary>
		/// Counts how often each packed RGB key from ConvertAlpha was added.
		/// </summary>
		protected Dictionary<int, short> UniqueColors = new Dictionary<int, short>();

		/// <summary>
		/// Running sum and count for one channel range. GetAverage uses integer division, so a sum
		/// of 301 over 2 pixels gives 150, and an empty slot gives 0.
		/// </summary>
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
					result = ((this.pixelCount == 1) ? this.value : (this.value / this.pixelCount));
				}
				return result;
			}
		}

		/// <summary>
		/// Hit count per combined cell index red + green*8 + blue*64, which allows 256 possible
		/// cells.
		/// </summary>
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
				int colorKey = key;
				short value = (short)(uniqueColors[colorKey] + 1);
				uniqueColors[colorKey] = value;
			}
			else
			{
				this.UniqueColors.Add(key, 1);
			}
			// Example: (200, 100, 130) lands in red slot 6, green slot 3 and blue slot 2, giving
			// cell 6 + 3*8 + 2*64 = 158.
			int redSlot = color.r >> 5;
			int greenSlot = color.g >> 5;
			int blueSlot = color.b >> 6;
			this.redSlots[redSlot].AddValue((int)color.r);
			this.greenSlots[greenSlot].AddValue((int)color.g);
			this.blueSlots[blueSlot].AddValue((int)color.b);
			int cellIndex = redSlot + greenSlot * this.redSlots.Length + blueSlot * this.redSlots.Length * this.greenSlots.Length;
			if (this.slotIndexCounts.ContainsKey(cellIndex))
			{
				Dictionary<int, int> cellCounts = this.slotIndexCounts;
				int cellKey = cellIndex;
				int value = cellCounts[cellKey] + 1;
				cellCounts[cellKey] = value;
				return;
			}
			this.slotIndexCounts.Add(cellIndex, 1);
		}

		public List<Color32> OnGetPalette(int colorCount)
		{
			List<Color32> palette = new List<Color32>();
			List<KeyValuePair<int, int>> sortedCells = IEnumerableExtension.ToList<KeyValuePair<int, int>>(this.slotIndexCounts);
			// Sorted by descending count, so the truncation below keeps the most used cells. Each
			// cell's colour comes from the per-channel slot averages, not from averages within the
			// cell.
			sortedCells.Sort((KeyValuePair<int, int> x, KeyValuePair<int, int> y) => y.Value.CompareTo(x.Value));
			foreach (KeyValuePair<int, int> cell in sortedCells)
			{
				// Reverses the packing: 158 / 64 = 2 for blue, 158 / 8 % 8 = 3 for green and 158 %
				// 8 = 6 for red. The averages come from every pixel in that channel range, so
				// cells that share a range also share that channel's value.
				int blueSlot = cell.Key / (this.redSlots.Length * this.greenSlots.Length);
				int greenSlot = cell.Key / this.redSlots.Length % this.greenSlots.Length;
				int redSlot = cell.Key % this.redSlots.Length;
				int redAverage = this.redSlots[redSlot].GetAverage();
				int greenAverage = this.greenSlots[greenSlot].GetAverage();
				int blueAverage = this.blueSlots[blueSlot].GetAverage();
				Color32 paletteColour = new Color32((byte)redAverage, (byte)greenAverage, (byte)blueAverage, byte.MaxValue);
				palette.Add(paletteColour);
			}
			// A colorCount above the number of cells leaves the palette shorter than requested.
			if (palette.Count > colorCount)
			{
				palette.RemoveRange(colorCount, palette.Count - colorCount);
			}
			return palette;
		}

		internal Color32 ConvertAlpha(Color32 color, out int argb)
		{
			Color32 result = color;
			// Translucent colours are blended over BackgroundColor with weights a/255 and
			// (255-a)/255 to form the key; opaque ones use their channels directly. Example: red 0
			// at alpha 128 over white gives (int)(255 * 127/255) = 127.
			if (color.a < 255)
			{
				double colourWeight = this.Factors[(int)color.a];
				double backgroundWeight = this.Factors[(int)(255 - color.a)];
				int red = (int)((double)color.r * colourWeight + (double)this.BackgroundColor.r * backgroundWeight);
				int green = (int)((double)color.g * colourWeight + (double)this.BackgroundColor.g * backgroundWeight);
				int blue = (int)((double)color.b * colourWeight + (double)this.BackgroundColor.b * backgroundWeight);
				argb = (red << 16 | green << 8 | blue);
				return result;
			}
			argb = ((int)color.r << 16 | (int)color.g << 8 | (int)color.b);
			return result;
		}

		/// <summary>
		/// Uses the same slot lookup as OnAddColor and needs Prepare first. A channel range that no
		/// colour fell into yields 0, and alpha is always full.
		/// </summary>
		public Color32 GetClosestColour(Color32 colour)
		{
			int redSlot = colour.r >> 5;
			int greenSlot = colour.g >> 5;
			int blueSlot = colour.b >> 6;
			int redAverage = this.redSlots[redSlot].GetAverage();
			int greenAverage = this.greenSlots[greenSlot].GetAverage();
			int blueAverage = this.blueSlots[blueSlot].GetAverage();
			return new Color32((byte)redAverage, (byte)greenAverage, (byte)blueAverage, byte.MaxValue);
		}
	}
}
