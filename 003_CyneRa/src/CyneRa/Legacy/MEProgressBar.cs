/*
 * Animates a progress bar with DOTween. FillBar tweens the fill fraction _fillTarget; UpdateFill
 * turns it into a sprite width and a numeric label on each update; EndFill plays a particle and
 * runs the stored callback. SetWidgetAlpha fades faderWidget the same way through _widgetAlpha,
 * and ResetBar collapses the bar to empty and transparent.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class MEProgressBar : MonoBehaviour
	{
		public Transform root;
		public Transform barRoot;
		public float maxWidth;
		public UISprite fillSprite;
		public UILabel valueLabel;
		public int maxValue;
		public UIWidget faderWidget;

		public ParticleSystem fillCompleteParticle;

		private float _fillTarget;
		private float _widgetAlpha = 1f;

		private UnityEngine.Events.UnityAction _onComplete;
		private Tweener _fadeTween;
		private Tweener _fillTween;

		public void FillBar(float target, float duration, UnityEngine.Events.UnityAction onComplete = null)
		{
			if (_fillTween != null)
			{
				// Killing without completing skips EndFill, so a replaced fill does not fire the
				// old callback.
				_fillTween.Kill(false);
			}
			_fillTween = DOTween.To(() => _fillTarget, x => _fillTarget = x, target, duration).OnUpdate(UpdateFill).SetEase(Ease.OutCubic).OnComplete(EndFill);
			_onComplete = onComplete;
		}

		private void UpdateFill()
		{
			// For _fillTarget 0.5, maxWidth 300 and maxValue 7, the width is 150 and the label
			// shows 3, the floor of 3.5.
			fillSprite.width = Mathf.RoundToInt(_fillTarget * maxWidth);
			if (!fillSprite.gameObject.activeSelf)
			{
				fillSprite.gameObject.SetActive(true);
			}
			int value = Mathf.FloorToInt(_fillTarget * maxValue);
			valueLabel.text = value.ToString();
		}

		private void EndFill()
		{
			fillCompleteParticle.Play();
			if (_onComplete != null)
			{
				_onComplete();
			}
		}

		public void SetWidgetAlpha(float target, float duration = 0.33f)
		{
			if (_fadeTween != null)
			{
				_fadeTween.Kill(false);
			}
			// A zero duration applies the alpha at once, with no tween.
			if (duration == 0f)
			{
				faderWidget.alpha = target;
				_widgetAlpha = target;
				return;
			}
			_fadeTween = DOTween.To(() => _widgetAlpha, x => _widgetAlpha = x, target, 0.33f).OnUpdate(SetWidgetAlpha);
		}

		private void SetWidgetAlpha()
		{
			faderWidget.alpha = _widgetAlpha;
		}

		public void ResetBar()
		{
			if (_fillTween != null)
			{
				_fillTween.Kill(false);
			}
			SetWidgetAlpha(0f, 0f);
			barRoot.localPosition = Vector2.zero;
			fillSprite.width = 0;
			fillSprite.gameObject.SetActive(false);
			_fillTarget = 0f;
			_widgetAlpha = 0f;
			// A Y scale of 0 flattens the bar while the object stays active.
			root.localScale = new Vector3(1f,0f,1f);
			gameObject.SetActive(true);
		}
	}
}
