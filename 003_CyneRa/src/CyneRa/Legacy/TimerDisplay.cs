/*
 * Counts a float timer down each frame, drives a ring, a fill sprite and a number label from it,
 * and invokes a callback once when it reaches zero. StartTimer arms it, AddTime extends it up to
 * ReplayManager's learnMaxTime, SetTimerPaused stops or resumes counting, and Disable freezes it
 * greyed out until the next StartTimer. Counting halts while a text input is selected, the colour
 * picker is open or a shape progress bar exists.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using MEC;

namespace CyneRa.Legacy
{
	public class TimerDisplay : ReplayUIBase
	{
		public Transform timerParent;
		public UILabel timerLabel;
		public UISprite fillSprite;
		public UISprite ringSprite;
		public UILabel plusLabel;
		public Animator plusAnimator;
		public GameObject pausePanel;
		public float fadeDuration = 1.5f;
		public Color disableGrey;
		public float shakeStrength = 3f;
		public int shakeVibrato = 90;
		/// <summary>
		/// -1 means no own cap, so the countdown clamps to ReplayManager's learnMaxTime instead.
		/// </summary>
		public float maxTime = -1f;

		public float TimeRemaining
		{
			get
			{
				if (!_disabled)
				{
					// Reports 0 after Disable.
					return Mathf.Clamp(_timer, 0, ReplayManager.Instance.learnMaxTime);
				}
				
				return 0;
			}
		}

		private float _timer;
		private int _timerInSeconds;
		private bool _counting;
		private UnityAction _onExpire;
		private IEnumerator _fadeCoroutine;
		private float _previousTick;
		private float _highestTime;
		private bool _disabled;

		void Update()
		{
			if (_counting)
			{
				if ((UICamera.selectedObject != null && UICamera.selectedObject.GetComponent<UIInput>() != null) || MEColourPicker.IsColourPickerActive || ViewShape.progressBar != null)
				{
					if (!pausePanel.activeSelf)
					{
						pausePanel.SetActive(true);
					}
				}
				else
				{
					if (pausePanel.activeSelf)
					{
						pausePanel.SetActive(false);
					}

					_timer = Mathf.Clamp(_timer - Time.deltaTime, 0, (maxTime != -1f) ? maxTime : ReplayManager.Instance.learnMaxTime);
					// Rounded up, so 4.2 seconds shows as 5 and 0 appears only when the timer is
					// exactly zero.
					_timerInSeconds = Mathf.CeilToInt(_timer);
				}

				UpdateDisplay();

				// TimeExpired clears _counting, so the callback fires once per StartTimer.
				if (_timer == 0f)
				{
					TimeExpired();
				}
			}
		}

		public override void InitUI()
		{
			timerParent.gameObject.SetActive(true);
		}
		
		public void StartTimer(float time, UnityAction onExpire)
		{
			_timer = time;
			_previousTick = (int)time;
			_highestTime = time;
			timerLabel.text = time.ToString();
			fillSprite.fillAmount = 0;
			fillSprite.color = new Color(241 / 255f, 241 / 255f, 241 / 255f);
			_counting = true;
			_onExpire = onExpire;
			_disabled = false;
		}

		void UpdateDisplay()
		{
			timerParent.gameObject.SetActive(true);

			//Low timer shake
			if (_timerInSeconds != _previousTick)
			{
				if (_timerInSeconds < _previousTick)
				{
					// Shake grows as time runs out: at 5 seconds it is 0.75 of shakeStrength, and
					// from 20 seconds up it is zero.
					float shakeStrenghMult = 1f - Mathf.InverseLerp(0, 20, _timer);
					timerParent.DOShakePosition(0.5f, shakeStrength * shakeStrenghMult, shakeVibrato);
					// Volume is 0 at 10 seconds or more and rises to 1 at zero, for example 0.6 at
					// 4; the last three seconds use the high tick.
					float timerTickVol = 1 - Mathf.InverseLerp(0, 10, _timerInSeconds);
					MasterAudio.PlaySoundAndForget("TimerTick", timerTickVol, variationName: _timerInSeconds <= 3 ? "TickHigh" : "TickNormal");
				}

				// Fill is the share of the highest time that has been used: with a highest time of
				// 30 and 15 left, the fill is 0.5.
				float newFillAmount = 1 - Mathf.InverseLerp(0, _highestTime, _timer);
				fillSprite.fillAmount = newFillAmount;
				_previousTick = _timerInSeconds;
			}

			//Set number label text
			timerLabel.text = _timerInSeconds.ToString("00");

			//Colouring
			if (_timer <= 5)
			{
				ringSprite.color = Colours.Instance.warmRed;
				timerLabel.color = Colours.Instance.warmRed;
			}
			else if (_timer <= 10)
			{
				ringSprite.color = Colours.Instance.sunny;
				timerLabel.color = Colours.Instance.sunny;
			}
			else
			{
				ringSprite.color = Colours.Instance.lime;
				timerLabel.color = Colours.Instance.lime;
			}
		}

		void TimeExpired()
		{
			_counting = false;
			MasterAudio.PlaySoundAndForget("TimerTick", variationName: "Alarm");
			_onExpire?.Invoke();
		}
		
		public void AddTime(float time)
		{
			if (_disabled)
			{
				return;
			}
			
			_timer = Mathf.Clamp(_timer + time, 0f, ReplayManager.Instance.learnMaxTime);
			_timerInSeconds = Mathf.CeilToInt(_timer);
			plusLabel.text = "+" + time.ToString();
			if (ReplayManager.Instance.ReplayerUIManager.GetLearnUI().boxOnScreenRight)
			{
				plusAnimator.Play("riseRight");
			}
			else
			{
				plusAnimator.Play("rise");
			}
			// Raising the highest time keeps the fill ratio within zero to one after time is
			// added.
			if (_timer > _highestTime)
			{
				_highestTime = _timer;
			}
			UpdateDisplay();
		}
		
		public void SetTimerPaused(bool paused, bool showPausePanel = false)
		{
			if (_disabled)
			{
				return;
			}

			// Already in the requested state, so the pause panel is left as it is.
			if(_counting == !paused)
			{
				return;
			}
			_counting = !paused;
			pausePanel.SetActive(paused & showPausePanel);
		}
		
		public void Disable()
		{
			_counting = false;
			_disabled = true;
			fillSprite.color = disableGrey;
			timerLabel.color = disableGrey;
			timerLabel.text = "-";
			ringSprite.color = disableGrey;
		}

	}
}
