/*
 * Shows or hides an optional selection overlay; with none assigned, calls do nothing.
 */
using UnityEngine;

namespace Sketch.UI.Hierarchy
{
	public class HierarchyGroupWrapper : MonoBehaviour
	{
		[SerializeField] private GameObject _selectionOverlay;

		public void SetSelectionOverlayVisible(bool visible)
		{
			if (_selectionOverlay != null)
			{
				_selectionOverlay.SetActive(visible);
			}
		}
	}
}
