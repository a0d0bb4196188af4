/*
 * Drives the end-of-training score card: it turns a summed step score and a mistake count into an
 * accuracy score, a mistake score and a total percentage, then shows them in a timed chain of
 * animations. Opening the card fades the title in, and a delayed invoke fades it out and calls
 * ShowBreakdown, whose background tween calls StartScoreSequence. That fills the two bars and
 * calls CombineScores, whose coroutine swaps them for the total bar. The shared _open flag stops
 * this chain once the card is closed, because SetDisplay(false) cancels the pending invokes but
 * does not kill tweens already running. UpdateTotalScore must run before the chain reaches the
 * bars, since they read the values it stores.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class ReplayLearnCompleteUnit : ReplayUIBase
	{
		public GameObject			rootPanel;
		public Transform			centerTransform;
		public UIPanel				titlePanel;
		public Transform			titleScaler;
		public Transform			background;
		public Transform			spriteStrip;
		public UISprite				vignetteSprite;
		public Transform			tiledLineTransform;
		public Transform			avatarSpawnTransform;
		public Transform			avatarTargetTransform;
		public ParticleSystem		totalExplodeParticle;
		public Transform			buttonTransform;
		public ParticleSystem[]		totalBarSparkleParticles;
		public MEProgressBar		accuracyBar;
		public MEProgressBar		timeBar;
		public MEProgressBar		totalBar;
		public GameObject			buttonParent;
		public UIButton				finishButton;
		public UIButton				keepGoingButton;
		public UIButton				helpButton;
		public float				barShakeStrength	= 1f;
		public float				strikeAPoseDelay	= 2.5f;

		private int			_accuracy;
		private int			_mistakeScore;
		/// <summary>
		/// Caps the mistake score and is also the divisor for the second bar's fill, so that bar is
		/// full only at zero mistakes.
		/// </summary>
		private int			_maxMistakes			= 50;
		private int			_totalAsPercentage;
		/// <summary>
		/// These three values are driven by DOTween and copied onto widgets in the OnUpdate
		/// callbacks, because the widget colour and alpha properties cannot be tweened directly
		/// here.
		/// </summary>
		private float		_panelAlpha;
		private float		_vignetteAlpha;
		private float		_spriteStripColourProgress;
		/// <summary>
		/// Black acts as a "not yet captured" marker; if the sprite's real colour is black, capture
		/// simply runs again on the next InitUI.
		/// </summary>
		private Color		_initialSpriteStripColour	= Color.black;
		private bool		_open;

		public override void InitUI()
		{
			//buttons
			EventDelegate.Set(finishButton.onClick, OnFinishButtonClickListener);
			EventDelegate.Set(keepGoingButton.onClick, OnKeepGoingButtonClickListener);
			if (_initialSpriteStripColour == Color.black)
			{
				_initialSpriteStripColour = spriteStrip.GetComponent<UISprite>().color;
			}

			ResetPanel();
		}

		public void ResetPanel()
		{
			// Stops a pose still pending from an earlier run so it cannot fire on a freshly reset
			// card.
			CancelInvoke("StrikeAPose");

			rootPanel.SetActive(false);
			background.transform.localScale		= new Vector3(0, 1, 1);
			spriteStrip.transform.localScale		= new Vector3(1, 0, 1);
			titlePanel.alpha					= 0;
			buttonTransform.localScale			= new Vector3(1, 0, 1);

			Color tc = vignetteSprite.color;
			tc.a = 0;
			vignetteSprite.color = tc;
			_vignetteAlpha = 0;
			_panelAlpha = 0;
			_spriteStripColourProgress = 0;
			// Only restore the colour once a real one has been captured, so the strip is not
			// painted black.
			if (_initialSpriteStripColour != Color.black)
			{
				spriteStrip.GetComponent<UISprite>().color = _initialSpriteStripColour;
			}
			tiledLineTransform.localScale		= new Vector3(1, 0, 1);
			for(int i = 0; i < totalBarSparkleParticles.Length; i++)
			{
				totalBarSparkleParticles[i].Stop();
			}

			totalBar.gameObject.SetActive(false);
			accuracyBar.ResetBar();
			timeBar.ResetBar();

			helpButton.transform.localScale = Vector3.zero;
		}

		public void UpdateTotalScore(float score, int mistakes)
		{
			// Maps the average step score onto 0–100, where an average of 90 or lower gives 0 and
			// 100 or higher gives 100; e.g. 950 points over 10 values averages 95, giving 10 × 5 =
			// 50.
			_accuracy = Mathf.RoundToInt(Mathf.Clamp(10 * (score / ReplayManager.Instance.ReplayerScoreManager.GetNumScoreValues() - 90), 0, 100));
			// Each mistake costs 2 of the 50 points, e.g. 10 mistakes give 30, and 25 or more give
			// 0.
			_mistakeScore = Mathf.Clamp(_maxMistakes - (mistakes * 2), 0, _maxMistakes);
			Debug.LogFormat("score: accuracy = {0}, mistakeScore = {1} (user made {2} mistakes)", _accuracy, _mistakeScore, mistakes);
		}

		public int GetScoreAsPercentage()
		{
			// Accuracy is halved onto 0–50 and added to the 0–50 mistake score, so the result
			// stays within 0–100; e.g. accuracy 50 and mistake score 30 give 25 + 30 = 55.
			return Mathf.RoundToInt((_accuracy / 100f * 50) + _mistakeScore);
		}

		public override void SetDisplay(bool to)
		{
			if (to)
			{
				// The aura is hidden while the card is up and turned back on when it closes.
				ReferenceManagerSplash.Instance.editorHero.auraTransform.gameObject.SetActive(false);
				rootPanel.SetActive(true);
				accuracyBar.ResetBar();
				timeBar.ResetBar();

				titleScaler.transform.localScale = Vector3.zero;
				DOTween.To(() => _panelAlpha, x => _panelAlpha = x, 1, .33f).OnUpdate(SetPanelAlpha);
				titleScaler.transform.DOScale(1, .44f).SetEase(Ease.OutBounce);
				// TitleComplete and StrikeAPose are invoked by name, so renaming those methods
				// silently stops them from firing.
				Invoke("TitleComplete", 1.5f);

				MasterAudio.PlaySoundAndForget("ProTrainingCompleteCard");

				_open = true;
			}
			else
			{
				// Undoes the reparenting done in ShowBreakdown by detaching the hero from the
				// spawn point and giving it a scale of 60.
				ReferenceManagerSplash.Instance.editorHero.transform.parent = null;
				ReferenceManagerSplash.Instance.editorHero.transform.localScale = Vector3.one * 60;
				ReferenceManagerSplash.Instance.editorHero.auraTransform.gameObject.SetActive(true);
				CancelInvoke("TitleComplete");
				CancelInvoke("StrikeAPose");
				rootPanel.SetActive(false);

				_open = false;
			}
		}

		private void SetPanelAlpha()
		{
			titlePanel.alpha = _panelAlpha;
		}

		private void TitleComplete()
		{
			// The card may have closed during the 1.5 second delay, and continuing would restart
			// the breakdown on a hidden panel.
			if(!_open)
				return;

			DOTween.To(() => _panelAlpha, x => _panelAlpha = x, 0, .33f).OnUpdate(SetPanelAlpha).OnComplete(ShowBreakdown);
		}

		private void ShowBreakdown()
		{
			if(!_open)
				return;

			background.DOScaleX(1, .44f).SetEase(Ease.OutBounce).OnComplete(StartScoreSequence);
			spriteStrip.DOScaleY(1, .44f).SetEase(Ease.OutBack).SetDelay(.36f);

			MasterAudio.PlaySoundAndForget("Woosh", 1, null, 0, "Woosh1");
			MasterAudio.PlaySoundAndForget("Woosh", 1, null, .3f, "Woosh2");

			ReferenceManagerSplash.Instance.editorHero.transform.parent = avatarSpawnTransform;
			ReferenceManagerSplash.Instance.editorHero.transform.localPosition = Vector3.zero;
			ReferenceManagerSplash.Instance.editorHero.transform.localRotation = Quaternion.identity;
			ReferenceManagerSplash.Instance.editorHero.transform.localScale = Vector3.one;
			// Moves the hero onto the spawn point's layer so that it is drawn with the rest of the
			// card.
			DesignManager.Instance.SetLayerRecursively(ReferenceManagerSplash.Instance.editorHero.gameObject, avatarSpawnTransform.gameObject.layer);
			ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);

			ReferenceManagerSplash.Instance.editorHero.transform.DOMoveY(avatarTargetTransform.position.y, .5f).SetEase(Ease.OutCubic);
			ReferenceManagerSplash.Instance.editorHero.anim.Play("lookUp");

		}

		private void StartScoreSequence()
		{
			Sequence acSequence = DOTween.Sequence();
			acSequence.AppendCallback(() => { accuracyBar.SetWidgetAlpha(1); }).
				Join(accuracyBar.root.DOScaleY(1, .15f).SetEase(Ease.OutBounce)).
				AppendCallback(() => { accuracyBar.FillBar((float)_accuracy / 100, .85f, AccuracyDone); });

			Sequence tmSequence = DOTween.Sequence();
			tmSequence.AppendCallback(() => { timeBar.SetWidgetAlpha(1); }).
				Join(timeBar.root.DOScaleY(1, .15f).SetEase(Ease.OutBounce)).
				AppendCallback(() => { timeBar.FillBar((float)_mistakeScore / _maxMistakes, .85f, TimeDone); });

			Sequence fullSequence = DOTween.Sequence();
			// Order: the accuracy bar scales in over 0.15 s and starts filling, then 1.4 s pass,
			// then the time bar does the same, and 1.7 s later CombineScores runs.
			fullSequence.Join(acSequence).AppendInterval(1.4f).Append(tmSequence).AppendInterval(1.7f).AppendCallback(CombineScores);
			fullSequence.Play();

			MasterAudio.PlaySoundAndForget("ProTrainingEndCue", 1, null, .15f);
		}

		private void AccuracyDone()
		{
			accuracyBar.barRoot.DOShakePosition(1, barShakeStrength, 10, 90, false, true);
		}

		private void TimeDone()
		{
			timeBar.barRoot.DOShakePosition(1, barShakeStrength, 10, 90, false, true);
		}

		private void CombineScores()
		{
			// StartCoroutine cannot run on an inactive object, and the sequence can still finish
			// after the card has been closed.
			if(!gameObject.activeInHierarchy)
			{
				return;
			}

			StartCoroutine(cCombineScores());
		}

		private IEnumerator cCombineScores()
		{
			yield return new WaitForSeconds(1);
			accuracyBar.barRoot.DOMoveY(centerTransform.position.y, 0.33f).SetEase(Ease.InBack);
			timeBar.barRoot.DOMoveY(centerTransform.position.y, 0.33f).SetEase(Ease.InBack);

			yield return new WaitForSeconds(0.3f);
			totalExplodeParticle.Play();
			// The sparkle count uses the raw sum (0–150), not the percentage; e.g. accuracy 50
			// plus mistake score 30 gives 80, which is over 75 and shows one sparkle.
			float evalTotal = _accuracy + _mistakeScore;
			_totalAsPercentage = GetScoreAsPercentage();
			float normailsedTotal = (_totalAsPercentage) / 100f;
			// The total bar is not animated: its width is set at once, e.g. 55% of a maxWidth of
			// 400 gives 220.
			totalBar.fillSprite.width = Mathf.RoundToInt(normailsedTotal * totalBar.maxWidth);
			totalBar.valueLabel.text = _totalAsPercentage.ToString() + "%";
			accuracyBar.gameObject.SetActive(false);
			timeBar.gameObject.SetActive(false);
			totalBar.gameObject.SetActive(true);
			int sparkeCount = evalTotal > 110 ? 3 : evalTotal > 90 ? 2 : evalTotal > 75 ? 1 : 0;
			for(int i = 0; i < totalBarSparkleParticles.Length; i++)
			{
				// Sparkle objects beyond the count are deactivated, and only the first one is told
				// to play.
				totalBarSparkleParticles[i].gameObject.SetActive(i < sparkeCount);
			}
			if(sparkeCount > 0)
			{
				totalBarSparkleParticles[0].Play();
			}
			DOTween.To(() => _spriteStripColourProgress, x => _spriteStripColourProgress = x, 1, .33f).OnUpdate(UpdateSpriteStripColour);
			DOTween.To(() => _vignetteAlpha, x => _vignetteAlpha = x, 1, .33f).OnUpdate(UpdateVignetteAlpha);
			tiledLineTransform.DOScaleY(1, .88f).SetEase(Ease.OutCubic).SetDelay(.5f);
			buttonTransform.DOScaleY(1, .33f).SetEase(Ease.OutBack).SetDelay(.5f);
			helpButton.transform.DOScale(1, .33f).SetEase(Ease.OutBack).SetDelay(1f);

			ReferenceManagerSplash.Instance.editorHero.anim.CrossFadeInFixedTime("chickenDance", .5f);
			Invoke("StrikeAPose", strikeAPoseDelay );

			// Reports the final 0–100 percentage to the objective tracker once per completed run.
			TODOList.Instance.DidTask(TODOList.Objective.ProTrainingScore, _totalAsPercentage);
		}

		private void StrikeAPose()
		{
			ReferenceManagerSplash.Instance.editorHero.anim.CrossFadeInFixedTime("triumph", .2f);
		}

		private void UpdateSpriteStripColour()
		{
			Color c = Color.Lerp(_initialSpriteStripColour, Colours.Instance.hubbaBubba, _spriteStripColourProgress);
			spriteStrip.GetComponent<UISprite>().color = c;
		}

		private void UpdateVignetteAlpha()
		{
			Color c = vignetteSprite.color;
			c.a = _vignetteAlpha;
			vignetteSprite.color = c;
		}

		private void OnFinishButtonClickListener()
		{
			// Clearing the handler makes repeated taps call FinishAndExit only once; InitUI sets
			// the handler again.
			finishButton.onClick.Clear();
			ReplayManager.Instance.FinishAndExit();
		}

		private void OnKeepGoingButtonClickListener()
		{
			// Ends the replay and brings back the editor panel, the editor viewport corner and the
			// training shields, so that editing can go on.
			ReplayManager.Instance.EndReplay(true);
			ShapeManager.Instance.ShowHideEditorSlidePanel(true);
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
			ReferenceManagerStart.Instance.shapePanelManager.proTrainingShields.SetActive(false);
		}

		public void OnHelpButtonClicked()
		{
            var lm = SmartLocalization.LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ProTrainingScoreHeader", true),  lm.GetTextValue("ProTrainingScoreDescription", true), lm.GetTextValue("ButtonOk", true));
		}
	}
}
