/*
 * Drives the gallery toggle button that switches between staff picks and the normal gallery. The
 * front icon and circle show the current mode and the behind ones show the other mode, with their
 * colours swapped to match. The highlight methods start and stop a particle effect and the scale
 * and rotation tweens on the front icon.
 */
using JetBrains.Annotations;
using UnityEngine;


namespace CyneRa.Legacy
{
	public class StaffPicksPanel : MonoBehaviour
	{
		[SerializeField]
		private Transform _buttonTransform = null;
		[SerializeField]
		private TweenScale _frontScaler = null;
		[SerializeField]
		private TweenRotation _frontRotator = null;
		[SerializeField, UsedImplicitly]
		private UI2DSprite _frontIcon = null;
		[SerializeField, UsedImplicitly]
		private UI2DSprite _behindIcon = null;
		[SerializeField, UsedImplicitly]
		private UISprite _frontInnerCircle = null;
		[SerializeField, UsedImplicitly]
		private UISprite _behindInnerCircle = null;
		[SerializeField]
		private Color _staffPicksIconBackgroundColour = Color.white;
		[SerializeField]
		private Color _normalGalleryIconBackgroundColour = Color.white;
		[SerializeField]
		private Sprite _staffPicksSprite = null;
		[SerializeField]
		private Sprite _normalGallerySprite = null;
		[SerializeField]
		private ParticleSystem _highlightParticleSystemPrefab = null;
		[System.NonSerialized]
		private ParticleSystem _highlightParticleSystem = null;

		private void Awake()
		{
			
		}

		/// <summary>
		/// Any mode other than the two handled leaves the icons and colours as they were.
		/// </summary>
		public void SetGalleryModeDisplay(GalleryTabBrowser.GalleryMode galleryMode)
		{
			switch (galleryMode)
			{
				case GalleryTabBrowser.GalleryMode.StaffPicks:
					_frontIcon.sprite2D = _staffPicksSprite;
					_behindIcon.sprite2D = _normalGallerySprite;
					_frontInnerCircle.color = _staffPicksIconBackgroundColour;
					_behindInnerCircle.color = _normalGalleryIconBackgroundColour;
					break;
				case GalleryTabBrowser.GalleryMode.Normal:
					_frontIcon.sprite2D = _normalGallerySprite;
					_behindIcon.sprite2D = _staffPicksSprite;
					_frontInnerCircle.color = _normalGalleryIconBackgroundColour;
					_behindInnerCircle.color = _staffPicksIconBackgroundColour;
					break;
				default:
					break;
			}
		}

		public void ShowGalleryToggleHighlight()
		{
			if (_highlightParticleSystem == null)
			{
				_highlightParticleSystem = Instantiate(_highlightParticleSystemPrefab, _buttonTransform);
			}

			_highlightParticleSystem.Play();

			_frontScaler.enabled = true;
			_frontRotator.enabled = true;
		}

		public void HideGalleryToggleHighlight()
		{
			// Hiding before any highlight has been shown skips the particles but still resets the
			// tweened transforms.
			if (_highlightParticleSystem != null)
			{
				_highlightParticleSystem.Stop();
			}

			// Scale and world rotation are reset before the tweens are disabled, so the icon is
			// not left frozen mid-animation.
			_frontScaler.transform.localScale = Vector3.one;
			_frontRotator.transform.rotation = Quaternion.identity;
			
			_frontScaler.enabled = false;
			_frontRotator.enabled = false;
		}
	}
}
