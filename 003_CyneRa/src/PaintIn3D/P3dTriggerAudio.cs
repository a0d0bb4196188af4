/*
 * Plays MasterAudio sounds for painting, choosing spray, eraser or sticker sounds from which
 * HeroEditor brush is active. Paint callbacks start the sounds, and Update fades loops out once
 * painting or the mouse button stops. All playback state is static, so every instance shares one
 * set of flags and timestamps. Spray strokes also play a rattle whose pitch rises with sudden
 * changes in mouse movement.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using CyneRa.Legacy;
using DarkTonic.MasterAudio;

namespace PaintIn3D
{
	public class P3dTriggerAudio : MonoBehaviour, IPaintHandler
	{
		private static float accelerationThreshold = 10;
		private static float accelerationMax = 100;
		private static float minRattleInterval = 0.1f;

		[SerializeField] private P3dPaintableTexture paintableTexture;
		/// <summary>The P3dPaintableTexture component that this script should modify.</summary>
		public P3dPaintableTexture PaintableTexture { set { paintableTexture = value; } get { return paintableTexture; } }

		//The updating of the paintable texture will trigger this
		//This should only actually paint if it's the paintable texture that i'm hooked up to
		public void HandlePaint(P3dPaintableTexture newPaintableTexture, bool preview)
		{
			// The first paint callback adopts the texture that raised it when none was assigned;
			// calls from other textures are then ignored.
			if (paintableTexture == null) paintableTexture = newPaintableTexture;

			if (paintableTexture == newPaintableTexture)
			{
				// The mouse loop starts once per stroke; the flag is set even with the sticker
				// brush active, so nothing starts again until UpdateSpraySounds clears it on
				// release.
				if (!_playingMouseLoop)
				{
					if (!HeroEditor.Instance.stickerBrush.gameObject.activeSelf)
					{
						if (HeroEditor.Instance.eraserBrush.gameObject.activeSelf)
						{
							MasterAudio.PlaySoundAndForget("EraserLoop");
						}
						else
						{
							PlaySpraySounds();
						}
					}
					_playingMouseLoop = true;
				}

				if (!_playingPaintLoop)
				{
					if (!HeroEditor.Instance.stickerBrush.gameObject.activeSelf && !HeroEditor.Instance.eraserBrush.gameObject.activeSelf)
					{
						MasterAudio.PlaySoundAndForget("SprayPaintLoop");
					}
					_playingPaintLoop = true;
				}

				if (HeroEditor.Instance.stickerBrush.gameObject.activeSelf)
				{
					// Sticker one-shots are limited to one per 0.05 s however often painting
					// fires.
					if (Time.time - _timeLastPaintOneshot > 0.05f)
					{
						MasterAudio.PlaySoundAndForget("Sticker");
						_timeLastPaintOneshot = Time.time;
					}
				}

				// Update reads this timestamp to fade the paint loop after 0.2 s without paint.
				_timeLastPaint = Time.time;
			}
		}

		/// <summary>
		/// Static, so shared by all instances.
		/// </summary>
		static bool _playingMouseLoop = false;
		static bool _playingPaintLoop = false;
		static float _timeLastPaint = 0;
		static float _timeLastPaintOneshot = 0;

	

		private void Update()
		{
			UpdateSpraySounds();

			if (Time.time - _timeLastPaint > 0.2f)
			{
				if (_playingPaintLoop)
				{
					if (!HeroEditor.Instance.stickerBrush.gameObject.activeSelf && !HeroEditor.Instance.eraserBrush.gameObject.activeSelf)
					{
						MasterAudio.FadeOutAllOfSound("SprayPaintLoop", 0.1f);
					}

					_playingPaintLoop = false;
				}
			}
			
		}


		// SPRAY MOUSE SOUNDS
		static Vector2 _lastMousePosition = Vector2.zero;
		/// <summary>
		/// Previous mouse position and movement, kept between calls to measure acceleration.
		/// </summary>
		static Vector2 _lastMouseDelta = Vector2.zero;
		static float _timeLastRattle = 0;

		static public void PlaySpraySounds()
		{
			MasterAudio.PlaySoundAndForget("SprayStart");
			MasterAudio.PlaySoundAndForget("SprayLoop");
			_playingMouseLoop = true;
		}

		static public void UpdateSpraySounds()
		{
			if (_playingMouseLoop)
			{
				if (!HeroEditor.Instance.stickerBrush.gameObject.activeSelf && !HeroEditor.Instance.eraserBrush.gameObject.activeSelf)
				{

					var mousePos = DesktopInputManager.Instance.LastMousePosition;
					var newMouseDelta = mousePos - _lastMousePosition;
					// Acceleration is the change between this call's mouse delta and the last one,
					// in the units of LastMousePosition.
					var acceleration = (newMouseDelta - _lastMouseDelta).magnitude;

					if (Time.time - _timeLastRattle > minRattleInterval)
					{
						if (acceleration > accelerationThreshold)
						{
							// Maps acceleration 10 to 100 onto pitch 0.5 to 1: for 55, InverseLerp
							// gives 0.5 and the pitch is 0.75; InverseLerp clamps, so 100 or more
							// gives 1.
							float pitch = Mathf.InverseLerp(accelerationThreshold, accelerationMax, acceleration);
							pitch = 0.5f + 0.5f * pitch;

						
							MasterAudio.PlaySoundAndForget("SprayPaintRattle", pitch);
							_timeLastRattle = Time.time;
						}
					}

					_lastMouseDelta = newMouseDelta;
					_lastMousePosition = mousePos;
				}
			}

			// Releasing the button ends the stroke: the eraser loop fades with a stop sound, or
			// the spray loop fades, and the flag clears so the next paint restarts the sounds.
			if (!DesktopInputManager.Instance.isMouse1Down)
			{
				if (_playingMouseLoop)
				{
					//Stop playing mouse loop
					if (!HeroEditor.Instance.stickerBrush.gameObject.activeSelf)
					{
						if (HeroEditor.Instance.eraserBrush.gameObject.activeSelf)
						{
							MasterAudio.FadeOutAllOfSound("EraserLoop", 0.1f);
							MasterAudio.PlaySoundAndForget("EraserStop");
						}
						else
						{
							MasterAudio.FadeOutAllOfSound("SprayLoop", 0.1f);
						}

					}
					_playingMouseLoop = false;
				}

			}
		}
	}
}
