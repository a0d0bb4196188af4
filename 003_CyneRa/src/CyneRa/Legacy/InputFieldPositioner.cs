using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Each frame, fits a UI RectTransform over the screen-space box between two world markers.
	/// </summary>
	public class InputFieldPositioner : MonoBehaviour
	{
		public Transform topLeft;

		public Transform bottomRight;

		public Camera cam;

		public RectTransform targetRectTransform;

		private void Update()
		{
			Vector3 vector = cam.WorldToScreenPoint(topLeft.position);
			Vector3 vector2 = cam.WorldToScreenPoint(bottomRight.position);
			targetRectTransform.anchoredPosition = new Vector2(Mathf.Round(0.5f * (vector2.x + vector.x)), Mathf.Round(0.5f * (vector.y + vector2.y)));
			// Adds 6 pixels of width. With a top-left of (100, 400) and a bottom-right of (300,
			// 350), the result is centre (200, 375) and size (206, 50).
			targetRectTransform.sizeDelta = new Vector2(Mathf.Round(vector2.x - vector.x) + 6f, Mathf.Round(vector.y - vector2.y));
		}
	}
}
