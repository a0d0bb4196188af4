/*
 * Lays out the module buttons in a row, 230 apart around the focused one, and wraps the ends so
 * that a focused first or last button has the button from the other end beside it. Each frame, it
 * shrinks every button's background by its distance from the centre.
 */
using UnityEngine;


namespace CyneRa.Legacy
{
	public class Swiper : MonoBehaviour
	{
		public GameObject[] moduleButtons;
		private Transform[] buttonBackgrounds;
		public int moduleWithFocus;
		private float maxYScale;
		public float minYScale;

		private float gapBetweenModules = 230f;

		void Awake ()
		{
			buttonBackgrounds = new Transform[moduleButtons.Length];
			for (int i = 0; i < moduleButtons.Length; i++) {
				buttonBackgrounds [i] = moduleButtons [i].transform.Find ("Background");
			}
			// The first background's starting y scale counts as full size for every button.
			maxYScale = buttonBackgrounds [0].localScale.y;
			InitialSetPositions ();
		}

		void InitialSetPositions ()
		{
			for (int i = 0; i < moduleButtons.Length; i++) {
				float xPos = 0f;
				if (i > moduleWithFocus) {
					xPos = (i - moduleWithFocus) * gapBetweenModules;
				} else if (i < moduleWithFocus) {
					xPos = -(moduleWithFocus - i) * gapBetweenModules;
				}

				// With five buttons and focus 0, button 4 goes to -230 instead of 920.
				if (moduleWithFocus == 0 && i == moduleButtons.Length - 1) {
					xPos = -gapBetweenModules;
				} else if (moduleWithFocus == moduleButtons.Length - 1 && i == 0) {
					xPos = gapBetweenModules;
				}
				moduleButtons [i].transform.localPosition = new Vector3 (xPos, 0f, 0f);
			}
		}

		void Update ()
		{
			for (int i = 0; i < moduleButtons.Length; i++) {
				float distance = moduleButtons [i].transform.localPosition.x;
				if (distance < 0f) {
					distance = -distance;
				}
				Vector3 scale = buttonBackgrounds [i].localScale;
				// Both axes use the y limits; e.g. with full scale 200, a button at 230 gets 200 -
				// 230 / 1.5 ≈ 46.7, floored at minYScale.
				scale.y = Mathf.Max (minYScale, maxYScale - distance / 1.5f);
				scale.x = Mathf.Max (minYScale, maxYScale - distance / 1.5f);
				buttonBackgrounds [i].localScale = scale;
			}
		}
	}
}
