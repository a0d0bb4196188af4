/*
 * Each frame, projects two world-space markers through a camera and centres and sizes a
 * RectTransform between their screen points, rounded to whole pixels and widened by 6.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class InputFieldPositioner : MonoBehaviour
	{
		public Transform topLeft;

		public Transform bottomRight;

		public Camera cam;

		public RectTransform targetRectTransform;

		private void Update()
		{
			Vector3 topLeftOnScreen = cam.WorldToScreenPoint(topLeft.position);
			Vector3 bottomRightOnScreen = cam.WorldToScreenPoint(bottomRight.position);
			targetRectTransform.anchoredPosition = new Vector2(Mathf.Round(0.5f * (bottomRightOnScreen.x + topLeftOnScreen.x)), Mathf.Round(0.5f * (topLeftOnScreen.y + bottomRightOnScreen.y)));
			// Example: topLeft at screen (100, 300) and bottomRight at (300, 200) give position
			// (200, 250) and size (206, 100).
			targetRectTransform.sizeDelta = new Vector2(Mathf.Round(bottomRightOnScreen.x - topLeftOnScreen.x) + 6f, Mathf.Round(topLeftOnScreen.y - bottomRightOnScreen.y));
		}
	}
}
