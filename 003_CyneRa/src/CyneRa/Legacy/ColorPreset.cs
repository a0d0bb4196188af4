/*
 * Groups a primary colour, a secondary colour and replacement colours in public fields.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class ColorPreset
	{
		public Color primary;
		public Color secondary;
		/// <summary>
		/// Stays null until assigned, and nothing here fixes its length.
		/// </summary>
		public Color[] replacements;
	}
}
