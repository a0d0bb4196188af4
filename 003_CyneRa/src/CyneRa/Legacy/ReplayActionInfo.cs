/*
 * Serializable record describing one replay step for display: its undo/redo type, shown text,
 * unshaped Arabic text, icon, colour, matcap and annotation flag.
 */
using UnityEngine;
using DataModel;
using ArabicSupport;
using SmartLocalization;

namespace CyneRa.Legacy
{
	[System.Serializable]
	public class ReplayActionInfo
	{
		public UndoRedoType undoRedoType;
		public string text;
		public string arabicUnfixedText;
		public string iconName;
		public Color colour;
		public int matcap;
		public bool isAnnotation;
	}
}
