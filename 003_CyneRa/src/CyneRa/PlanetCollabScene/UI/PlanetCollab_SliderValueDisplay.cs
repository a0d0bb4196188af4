/*
 * Mirrors the sibling Slider's value as integer-truncated text, refreshing on enable and on every
 * change, so 7.9 shows as 7.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
	[RequireComponent(typeof(Slider))]
	public class PlanetCollab_SliderValueDisplay : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _valueDisplayText;
		private Slider _slider;

		private void Awake()
		{
			_slider = GetComponent<Slider>();
			// Removing before adding keeps UpdateValue from being registered twice.
			_slider.onValueChanged.RemoveListener(UpdateValue);
			_slider.onValueChanged.AddListener(UpdateValue);
		}

		private void OnEnable()
		{
			_valueDisplayText.text = ((int)_slider.value).ToString();
		}

		private void UpdateValue(float f)
		{
			_valueDisplayText.text = ((int)f).ToString();
		}
	}
}
