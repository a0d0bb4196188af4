/*
 * Progress indicator made of a row of dot objects: setting sliderValue clamps the value to 0 to 1,
 * then lights a matching number of dots, and with useTween it pulses the newest lit dot through
 * iTween, which ScaleBack then returns to normal size. Awake hooks the optional cancel button to
 * onCancelClicked. ResetBar hides every dot, and DeleteMe stops the object's tweens before
 * destroying it.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class UploadProgressBar : MonoBehaviour
	{
		public delegate void CancelClickedDelegate();

		public UISlider slider;

		public GameObject[] loadingDots;

		public UILabel label;

		public UISprite backgroundOverlay;

		public GameObject cancelButton;

		private float _value;

		private float _lastValue;

		public bool useTween;

		public float sliderValue
		{
			get
			{
				return _value;
			}
			set
			{
				_value = Mathf.Clamp01(value);
				// Redraws only when the value has moved more than half of one dot's share since
				// the last redraw; with 4 dots the threshold is 0.125, so 0 to 0.1 redraws nothing
				// while 0 to 0.2 does.
				if (Mathf.Abs(_value - _lastValue) > 0.5f / (float)loadingDots.Length)
				{
					// With 4 dots, 0.3 gives floor(1.2)+1 = 2 lit dots, and 0 still lights one.
					int litDotCount = Mathf.FloorToInt(_value * (float)loadingDots.Length) + 1;
					for (int i = 0; i < loadingDots.Length; i++)
					{
						loadingDots[i].SetActive(i < litDotCount);
						if (useTween && i == litDotCount - 1)
						{
							iTween.ScaleTo(loadingDots[i], iTween.Hash("scale", Vector3.one * 1.3f, "time", 0.75f, "easetype", "easeOutBack", "oncomplete", "ScaleBack", "oncompleteparams", loadingDots[i], "oncompletetarget", base.gameObject));
						}
					}
					// Updated only on a redraw, so small steps add up until they cross the
					// threshold.
					_lastValue = _value;
				}
			}
		}

		public event CancelClickedDelegate onCancelClicked;

		public void Awake()
		{
			if (cancelButton != null)
			{
				UIEventListener.Get(cancelButton).onClick += OnCancelButtonClicked;
			}
		}

		private void ScaleBack(GameObject dot)
		{
			iTween.ScaleTo(dot, iTween.Hash("scale", Vector3.one, "time", 0.5f));
		}

		public void OnCancelButtonClicked(GameObject go)
		{
			if (this.onCancelClicked != null)
			{
				this.onCancelClicked();
			}
		}

		public void DeleteMe()
		{
			iTween.Stop(base.gameObject);
			// Moves the object up to its grandparent before destroying it, so the bar must have a
			// parent.
			base.gameObject.transform.parent = base.gameObject.transform.parent.parent;
			Object.DestroyImmediate(base.gameObject);
		}

		public void ResetBar()
		{
			// ResetBar may light dot 0 through the setter, but the loop below then hides every
			// dot.
			sliderValue = 0f;
			GameObject[] dots = loadingDots;
			foreach (GameObject dot in dots)
			{
				dot.SetActive(false);
			}
		}
	}
}
