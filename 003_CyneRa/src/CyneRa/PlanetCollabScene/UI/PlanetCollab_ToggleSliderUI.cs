/*
 * Animated on/off switch. Each click flips a bool, fires the audio emitter, then tweens the handle
 * position, the bar fill and the handle colour over 0.4 s with OutQuart easing. Finally it raises
 * onToggle with the new state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using CyneRa.PlanetCollabScene.AudioSystem;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_ToggleSliderUI : MonoBehaviour, IPointerClickHandler
	{
		#region Serializable
		[SerializeField]
		private Image barFill;
		[SerializeField]
		private Graphic handleTarget;
		[SerializeField]
		private RectTransform handle;
		[SerializeField]
		private PlanetCollab_AudioEventEmitter _audioEmitter;
		#endregion

		#region Private Properties
		/// <summary>
		/// Handle colour captured in Start and restored when switched off.
		/// </summary>
		private Color startColour;
		#endregion

		#region Public Properties
		public Color onColor;
		#endregion

		#region Private Properties
		private Vector2 handleOffPos;
		private Vector2 handleOnPos;
		#endregion

		#region Public Properties
		public UnityEvent<bool> onToggle;
		#endregion

		#region Private Properties
		/// <summary>
		/// Starts false, so the first Toggle shows the on state.
		/// </summary>
		private bool toggleValue;
		#endregion

		#region Mono Methods
		private void Start()
		{
			handleOffPos = handle.anchoredPosition;
			// The on position mirrors the x to its absolute value; an off x of -40 gives an on x
			// of 40.
			handleOnPos = new Vector2(Mathf.Abs(handleOffPos.x), handleOffPos.y);
			startColour = handleTarget.color;
			// The bar always uses onColor; only its fill amount changes between 0 and 1.
			barFill.color = onColor;
		}


		public void OnPointerClick(PointerEventData eventData)
		{
			Toggle();
		}
		#endregion

		#region Private Methods
		private void Toggle()
		{
			toggleValue = !toggleValue;

			_audioEmitter.FireEvent();

			if (toggleValue)
			{
				ShowOn();
			}
			else
			{
				ShowOff();
			}
			
			if( onToggle != null )
			{
				onToggle.Invoke(toggleValue);
			}
		}

		private void ShowOn()
		{
			handle.DOAnchorPos(handleOnPos, 0.4f).SetEase(Ease.OutQuart);
			barFill.DOFillAmount(1f, 0.4f).SetEase(Ease.OutQuart);
			handleTarget.DOColor(onColor, 0.4f).SetEase(Ease.OutQuart);
		}

		private void ShowOff()
		{
			handle.DOAnchorPos(handleOffPos, 0.4f).SetEase(Ease.OutQuart);
			barFill.DOFillAmount(0f, 0.4f).SetEase(Ease.OutQuart);
			handleTarget.DOColor(startColour, 0.4f).SetEase(Ease.OutQuart);
		}
		#endregion

		#region Public Methods
		public void Init( bool b)
		{
			// The argument is ignored. After 0.2 s the state flips once from its current value, so
			// it ends on only if it was off.
			Invoke("Toggle", 0.2f);
		}
		#endregion
	}
}
