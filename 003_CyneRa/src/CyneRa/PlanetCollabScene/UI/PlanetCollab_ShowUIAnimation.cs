/*
 * Plays a show-in animation on a UI panel's CanvasGroup with DOTween, fading, scaling and sliding
 * at the same time, and can fade the panel out again. Awake records the panel's starting position,
 * scale and rotation. Killing a running animation, the end of a hide and disabling the panel all
 * restore that transform. The show sequence and the hide tween are cached so that a new call can
 * kill whichever one is running first.
 */
using UnityEngine;
using DG.Tweening;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_ShowUIAnimation : MonoBehaviour
	{
		[Header("Settings")]
		[Tooltip("Canvasgroup component at root of target UI panel")]
		public CanvasGroup targetTransform;
		public float duration = 0.3f;
		public Ease easingCurve = Ease.OutQuad;
		
		[Space(5)]
		public bool doFade = true;
		/// <summary>
		/// -1 means use duration. Awake replaces exactly -1, so any other negative value is kept.
		/// </summary>
		public float overrideFadeDuration = -1;

		[Space(5)]
		public bool doScale = true;
		public Vector3 scaleAmount = new Vector3(0.5f, 0.5f, 0.5f);
		public float overrideScaleDuration = -1;

		[Space(5)]
		public bool doPosition = true;
		public float bounceDistance = 50f;
		public PositionTweenType positionTweenType = PositionTweenType.Down;
		public float overridePositionDuration = -1;
	
		/// <summary>
		/// When true, the CanvasGroup component is disabled once the show sequence finishes.
		/// </summary>
		public bool disableCanvasGroupOnFinish = true;

		[Space(5)]
		public bool startOnEnable = false;

		private Sequence _cacheSequence;
		private Tween _cacheKillTween;
		private RectTransform _rt;
		private Vector3 _startPosition;
		private Vector3 _startScale;
		private Vector3 _startRotation;

		#region Unity Events
		private void OnEnable()
		{
			if (startOnEnable)
				StartAnimation();
		}

		/// <summary>
		/// Leaves the panel invisible at alpha 0 and back at its starting transform, ready for the
		/// next show.
		/// </summary>
		private void OnDisable()
		{
			KillSequence();

			targetTransform.enabled = true;
			targetTransform.alpha = 0;
			TransformReset();
		}

		private void Awake()
		{
			_rt = targetTransform.GetComponent<RectTransform>();
			_startPosition = targetTransform.transform.position;
			_startScale = targetTransform.transform.localScale;
			_startRotation = targetTransform.transform.eulerAngles;

			// If override duration is not set then we mirror the global duration
			if (overrideFadeDuration == -1)
				overrideFadeDuration = duration;

			if (overrideScaleDuration == -1)
				overrideScaleDuration = duration;

			if (overridePositionDuration == -1)
				overridePositionDuration = duration;
		}
		#endregion

		#region Methods
		public void StartAnimation()
		{
			KillSequence();
			KillTween();
			_cacheSequence = DOTween.Sequence();

			// All parts are inserted at time 0 so they run together, and the longest override
			// duration sets the sequence length.
			if (doFade)
				_cacheSequence.Insert(0, targetTransform.DOFade(1, overrideFadeDuration).SetEase(easingCurve));


			// From() makes the tween start at scaleAmount and end at the current scale.
			if (doScale)
				_cacheSequence.Insert(0, _rt.DOScale(scaleAmount, overrideScaleDuration).SetEase(easingCurve).From());


			// The slide also uses From(). With Down and bounceDistance 50 from anchored position
			// (0, 0), the panel starts at (0, -50) and moves up to (0, 0).
			if (doPosition)
				_cacheSequence.Insert(0, _rt.DOAnchorPos(_rt.anchoredPosition + (TranslatePositionTween(positionTweenType) * bounceDistance), overridePositionDuration).SetEase(easingCurve).From());


			_cacheSequence.OnComplete(()=> 
			{
				if (disableCanvasGroupOnFinish)
					targetTransform.enabled = false;
				_cacheSequence = null;
			});
			
			_cacheSequence.Play();
		}

		/// <summary>
		/// speed is the fade time in seconds. The show sequence is killed first, and when the fade
		/// completes the transform is reset while alpha stays at 0.
		/// </summary>
		public void FadeHide(float speed)
		{
			KillSequence();

			targetTransform.enabled = true;
			_cacheKillTween = targetTransform.DOFade(0, speed).SetEase(Ease.OutQuad).OnComplete(() => 
			{
				TransformReset();
				_cacheKillTween = null;
			});
		}

		private Vector2 TranslatePositionTween(PositionTweenType tween)
		{
			switch (tween)
			{
				case PositionTweenType.Up:
					return Vector2.up;
				case PositionTweenType.Down:
					return Vector2.down;
				case PositionTweenType.Left:
					return Vector2.left;
				case PositionTweenType.Right:
					return Vector2.right;
			}

			// Any other value gives no offset.
			return Vector2.zero;
		}

		private void KillSequence()
		{
			if (_cacheSequence != null)
			{
				_cacheSequence.Kill();
				_cacheSequence = null;
				TransformReset();
			}
		}

		private void KillTween()
		{
			if (_cacheKillTween != null)
			{
				_cacheKillTween.Kill();
				_cacheKillTween = null;
				TransformReset();
			}
		}

		/// <summary>
		/// Restores the world position, local scale and rotation recorded in Awake, and re-enables
		/// the CanvasGroup.
		/// </summary>
		private void TransformReset()
		{
			targetTransform.enabled = true;
			targetTransform.transform.position = _startPosition;
			targetTransform.transform.localScale = _startScale;
			targetTransform.transform.eulerAngles = _startRotation;
		}
		#endregion

		#region Seriailzed private
		public enum PositionTweenType
		{
			Up,
			Down,
			Left,
			Right
		};

		#endregion
	}
}
