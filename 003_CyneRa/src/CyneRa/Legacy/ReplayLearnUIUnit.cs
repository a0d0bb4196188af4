/*
 * Drives the on-screen learning box for step-by-step replays. The Next, Previous and Skip buttons
 * call into ReplayManager to move through steps. After each move, the step counter is rebuilt from
 * the replay canvas's undo-state count and the total step count. UpdateDescriptionLabel shows each
 * step's text and tweens the box between a compact right-hand layout and a wide layout, depending
 * on the step type or prompt. Author comments use an avatar that InitCommenter creates,
 * ShowComment brings on screen and HideComment or DestroyCommenter removes. Arabic text is shaped
 * and right-aligned, and original alignments are captured once so they can be restored after
 * leaving Arabic.
 */
using DataModel;
using DG.Tweening;
using ArabicSupport;
using MEC;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;

namespace CyneRa.Legacy
{
	public class ReplayLearnUIUnit : ReplayUIBase
	{
		[Header("Settings")]
		public bool boxOnScreenRight;
		public float commenterAvatarScale;

		[Header("Components")]
		public Transform feedbackElementsTransform;
		public ParticleSystem matchParticle;
		public Transform boxParent;
		public UIPanel feedbackPanel;
		public Transform boxPunchParent;
		public Animator descriptionLabelAnim;
		public GameObject boxTail;
		public UIWidget hubUIWidget;
		public MEButton nextButton;
		public MEButton commentNextButton;
		public MEButton previousButton;
		public TimerDisplay timerDisplay;
		public UIButton resetViewButton;
		public GameObject hintButtonCross;
		public UILabel stepDescriptionLabel;
		public UILabel stepCountLabel;
		public UILabel stepScoreLabel;
		public UILabel descriptionLabel;
		public Animator learnBoxAnimator;
		public AudioReader descriptionAudioReader;
		public PaletteColor paletteColour;
		public Renderer paletteColourRenderer;

		public GameObject descriptionPanel;
		public GameObject commentObject;
		public GameObject commenterObject { get; private set; }
		public UILabel commentAuthorLabel;
		public UIInput commentInput;
		public Collider commentCollider;
		public TypewriterEffect commentTypewriter;
		public Animator feedbackAnim;
		public Animator tryAgainAnim;
		public GameObject tryAgainInfoPanel;
		public UILabel splitPointLabel;
		public UISprite editorOverlay;
		public UISprite invisibleOverlay;
		public GameObject cameraButtonHighlight;
		public MEButton skipButton;

		public MECharacter authorCharacter;

		/// <summary>
		/// Last step type returned by ReplayManager's NextStep or PrevStep; left unchanged when
		/// those return null.
		/// </summary>
		private DataModel.UndoRedoType _displayedUndoRedoType;
		private NGUIText.Alignment originalDescriptionAlignment;
		private NGUIText.Alignment originalStepLabelAlignment;
		private Vector3 originalStepLabelPosition;
		private int originalStepLabelWidth;
		/// <summary>
		/// Guards InitOriginalValues so the label layout is captured only once, before any
		/// Arabic-specific change overwrites it.
		/// </summary>
		private bool initValuesFinished;
		/// <summary>
		/// True while the step label has been switched to right alignment for Arabic, so the
		/// original layout is restored only once when leaving Arabic.
		/// </summary>
		private bool stepArabicAlignmentSet;
		/// <summary>
		/// Records that the author label alignment was saved and replaced for Arabic; ShowComment
		/// restores the saved alignment when this is set outside Arabic.
		/// </summary>
		private bool hasBeenArabic;
		/// <summary>
		/// Holds the raw step text in Arabic mode, because descriptionLabel.text then holds shaped,
		/// wrapped text that can't be compared with ReplayActionInfo.text.
		/// </summary>
		private string unfixedArabicDescriptionText = "";
		private NGUIText.Alignment originalAuthorNameAlignment;
		/// <summary>
		/// Set while the commenter avatar plays its talking animation, cleared by CommentDone.
		/// </summary>
		private bool _talking;
		/// <summary>
		/// Parameters for FeedbackOn's DOTween punch: scale offset, duration in seconds and
		/// vibrato.
		/// </summary>
		public float punchMagnitude = 5;
		public float punchDuration = 1;
		public int punchVibrato = 90;

		public override void InitUI()
		{
			// A lambda wraps the listener because a method with an optional parameter can't
			// convert to a parameterless callback; both Next buttons therefore run with forceNext
			// false.
			EventDelegate.Set(nextButton.button.onClick, delegate
			{
				OnNextButtonClickListener();
			});
			EventDelegate.Set(commentNextButton.button.onClick, delegate
			{
				OnNextButtonClickListener();
			});
			EventDelegate.Set(previousButton.button.onClick, OnPreviousButtonClickListener);
			EventDelegate.Set(skipButton.button.onClick, OnSkipButtonClickListener);
			// The Skip button starts hidden and the step label starts filled in; the editor
			// overlay is stretched to the other UI camera with zero margins.
			ToggleSkipButton(false);
			UpdateTotalStepLabel();
			editorOverlay.SetAnchor(ReferenceManagerStart.Instance.otherUICamera.gameObject, 0, 0, 0, 0);
		}

		private void InitOriginalValues()
		{
			// The captured values are only correct while the labels still hold their non-Arabic
			// layout, so both update methods call this first.
			if (!initValuesFinished)
			{
				originalDescriptionAlignment = descriptionLabel.alignment;
				originalStepLabelAlignment = stepCountLabel.alignment;
				originalStepLabelPosition = stepCountLabel.transform.localPosition;
				originalStepLabelWidth = stepCountLabel.width;
				initValuesFinished = true;
			}
		}

		public override void SetDisplay(bool to)
		{
			hubUIWidget.gameObject.SetActive(to);
		}

		/// <summary>
		/// Toggles only the Next and Previous buttons between named states; the comment Next button
		/// keeps the state UpdateTotalStepLabel gives it.
		/// </summary>
		public void SetButtonsEnabled(bool on)
		{
			nextButton.SetState(on ? "next" : "disabled");
			previousButton.SetState(on ? "previous" : "disabled");
		}

		public void UpdateTotalStepLabel()
		{
			// The current step number is how many undo states the replay canvas holds. For
			// example, with 12 total steps and 3 undo states, English shows the localized prefix
			// followed by "3 / 12". Arabic shows "12 / 3" followed by the shaped label text, in
			// right-to-left order.
			InitOriginalValues();

			int totalStepAmount = ReplayManager.Instance.TotalReplayerStep;
			int currentStepNumber = ReplayManager.Instance.ReplayerShapeCanvas.undoStates.Count;

			if (ArabicFixer.IsCurrentLanguageArabic)
			{
				if (!stepArabicAlignmentSet)
				{
					stepCountLabel.alignment = NGUIText.Alignment.Right;
					stepArabicAlignmentSet = true;
				}
				stepCountLabel.text = totalStepAmount + " / " + currentStepNumber + ArabicFixer.Fix(" الخطوة: ", true);
			}
			else
			{
				// Undoes the Arabic layout, including the width that UpdateDescriptionLabel sets
				// on the step label in Arabic mode.
				if (stepArabicAlignmentSet)
				{
					stepCountLabel.transform.localPosition = originalStepLabelPosition;
					stepCountLabel.alignment = originalStepLabelAlignment;
					if (stepCountLabel.width != originalStepLabelWidth)
					{
						stepCountLabel.width = originalStepLabelWidth;
					}
					stepArabicAlignmentSet = false;
				}
				stepCountLabel.text = LanguageManager.Instance.GetTextValue("ReplayUnitStep") + currentStepNumber + " / " + totalStepAmount;
			}
			// The comment Next button is disabled when the replay has no steps, shows "done" on
			// the last step and "next" otherwise; Previous depends on HasPrevStep.
			commentNextButton.SetState(totalStepAmount == 0 ? "disabled" : ReplayManager.Instance.ReplayerShapeCanvas.undoStates.Count == ReplayManager.Instance.TotalReplayerStep ? "done" : "next");
			previousButton.SetState(ReplayManager.Instance.HasPrevStep() ? "previous" : "disabled");
		}

		public void UpdateScoreLabel(float score)
		{
			// Shows the raw float with an untranslated "Score: " prefix.
			stepScoreLabel.text = "Score: " + score;
		}

		public void UpdateDescriptionLabel(ReplayActionInfo rai)
		{
			// Skips all work when the requested text is already shown, so repeated calls don't
			// restart the change animation or the resize tweens. A null step shows "Begin" in the
			// wide layout.
			InitOriginalValues();

			string currentText;
			if (ArabicFixer.IsCurrentLanguageArabic)
			{
				currentText = unfixedArabicDescriptionText;
			}
			else
			{
				currentText = descriptionLabel.text;
			}
			if (rai != null && currentText == rai.text)
			{
				return;
			}
			var isArabic = false;
			var descriptionWithFixedArabic = "";
			if (rai != null)
			{
				descriptionWithFixedArabic = rai.text;
				// In Arabic mode the label text is assigned only at the end, after wrapping to the
				// width of the chosen layout.
				if (ArabicFixer.IsCurrentLanguageArabic)
				{
					isArabic = true;
					unfixedArabicDescriptionText = rai.text;
					descriptionLabel.textBeforeFixes = rai.arabicUnfixedText;
					descriptionLabel.alignment = NGUIText.Alignment.Right;
				}
				else
				{
					if (descriptionLabel.alignment != originalDescriptionAlignment)
					{
						descriptionLabel.alignment = originalDescriptionAlignment;
					}
					descriptionLabel.text = descriptionWithFixedArabic;
				}
			}
			else
			{
				descriptionLabel.text = "Begin";
			}

			descriptionAudioReader.Reset();
			learnBoxAnimator.Play("change");
			const float boxResizeTweenDuration = 0.3f;
			int descriptionLabelWidth;
			// The compact right-hand layout is chosen for non-annotation shape adds, colour
			// changes, the undo, group-confirm and confirm prompts, "Tap the selected..." texts,
			// and, while the precision tool is open, "Write..." or "Tap the button to open..."
			// texts. Every other step, and a null step, gets the wide layout.
			if (rai != null && (rai.undoRedoType == UndoRedoType.ShapeAdd && !rai.isAnnotation || rai.undoRedoType == UndoRedoType.ShapeColour || rai.text == LanguageManager.Instance.GetTextValue("PromptUndo") || rai.text == LanguageManager.Instance.GetTextValue("PromptGroupConfirm") || rai.text == LanguageManager.Instance.GetTextValue("PromptConfirm") || (rai.text != null && rai.text.StartsWith("Tap the selected")) || (PrecisionToolUIManager.Instance != null && PrecisionToolUIManager.Instance.IsPrecisionOpen && rai.text != null && (rai.text.StartsWith("Write") || rai.text.StartsWith("Tap the button to open")))))
			{
				// The editor's bottom-right corner is converted into boxParent's local space, and
				// each case adds a fixed offset. For example, the undo prompt moves the box to
				// that corner plus (-225, 164). The branches are tested in order, so the first
				// match sets the position.
				var worldToBoxLocalMat = boxParent.worldToLocalMatrix;
				var rightPivotOfMyUIPos = worldToBoxLocalMat.MultiplyPoint(ReferenceManagerSplash.Instance.editorBottomRight.position);
				if (rai.text == LanguageManager.Instance.GetTextValue("PromptUndo"))
				{
					boxPunchParent.transform.DOLocalMove(rightPivotOfMyUIPos + new Vector3(-225, 164, 0), boxResizeTweenDuration);
				}
				else if (PrecisionToolUIManager.Instance != null && PrecisionToolUIManager.Instance.IsPrecisionOpen && rai.text != null && rai.text.StartsWith("Tap the button to open"))
				{
					boxPunchParent.transform.DOLocalMove(rightPivotOfMyUIPos + new Vector3(-185, 634, 0), boxResizeTweenDuration);
				}
				else if(rai.text == LanguageManager.Instance.GetTextValue("PromptAddText"))
				{
					boxPunchParent.transform.DOLocalMove(rightPivotOfMyUIPos + new Vector3(-185, 350, 0), boxResizeTweenDuration);
				}
				else if (rai.undoRedoType == UndoRedoType.ShapeAdd || rai.text == LanguageManager.Instance.GetTextValue("PromptGroupConfirm") || PrecisionToolUIManager.Instance != null && PrecisionToolUIManager.Instance.IsPrecisionOpen && rai.text != null && rai.text.StartsWith("Write"))
				{
					boxPunchParent.transform.DOLocalMove(rightPivotOfMyUIPos + new Vector3(-185, 488, 0), boxResizeTweenDuration);
				}
				else if (rai.undoRedoType == UndoRedoType.ShapeColour || rai.text == LanguageManager.Instance.GetTextValue("PromptConfirm") || (rai.text != null && rai.text.StartsWith("Tap the selected")))
				{
					boxPunchParent.transform.DOLocalMove(rightPivotOfMyUIPos + new Vector3(-225, 276, 0), boxResizeTweenDuration);
				}
				// The compact box is 234 by 170, with a border 2 wider and a background 10 larger
				// each way. All resizes tween over 0.3 seconds with ease-in-out.
				TweenWidth.Begin(learnBoxAnimator.gameObject.GetComponent<UISprite>(), boxResizeTweenDuration, 234).method = UITweener.Method.EaseInOut;
				TweenHeight.Begin(learnBoxAnimator.gameObject.GetComponent<UISprite>(), boxResizeTweenDuration, 170).method = UITweener.Method.EaseInOut;
				var borderSprite = learnBoxAnimator.transform.Find("border").GetComponent<UISprite>();
				TweenWidth.Begin(borderSprite, boxResizeTweenDuration, 236).method = UITweener.Method.EaseInOut;
				TweenHeight.Begin(borderSprite, boxResizeTweenDuration, 170).method = UITweener.Method.EaseInOut;
				var backgroundSprite = learnBoxAnimator.transform.Find("Sprite").GetComponent<UISprite>();
				TweenWidth.Begin(backgroundSprite, boxResizeTweenDuration, 244).method = UITweener.Method.EaseInOut;
				TweenHeight.Begin(backgroundSprite, boxResizeTweenDuration, 178).method = UITweener.Method.EaseInOut;
				stepCountLabel.transform.DOLocalMove(new Vector3(-5, 30, 0), boxResizeTweenDuration);
				descriptionAudioReader.transform.localPosition = new Vector3(-118, 34, 0);
				descriptionLabel.transform.parent.parent.DOLocalMove(new Vector3(-42, 32, 0), boxResizeTweenDuration);
				var descriptionPanel = descriptionLabel.transform.parent.parent.GetComponent<UIPanel>();
				var descriptionCenter = descriptionLabel.transform.parent.parent.GetComponent<UIPanel>();
				descriptionLabel.transform.localPosition = new Vector3(-52, 12, 0);
				TweenWidth.Begin(descriptionLabel, boxResizeTweenDuration, 200).method = UITweener.Method.EaseInOut;
				// Stored so the Arabic wrapping below uses the target width rather than the width
				// partway through the tween.
				descriptionLabelWidth = 200;
				timerDisplay.transform.localPosition = new Vector3(0, -50, 0);
				// The feedback panel and match particle shape are shrunk to fit the compact box,
				// and the tail pointing at the editor is shown.
				feedbackPanel.SetRect(0, 0, 400, 168);
				feedbackElementsTransform.localPosition = new Vector2(14, 0);
				var shape = matchParticle.shape;
				shape.scale = new Vector3(0.6f, 0.6f, 1f);
				boxTail.SetActive(true);
				boxOnScreenRight = true;
			}
			else
			{
				// The wide layout parks the box at a fixed local position, 69 units along x, with
				// a 530 by 106 box and a 389-wide description.
				boxPunchParent.transform.DOLocalMove(new Vector3(69, 0, 0), boxResizeTweenDuration);
				TweenWidth.Begin(learnBoxAnimator.gameObject.GetComponent<UISprite>(), boxResizeTweenDuration, 530).method = UITweener.Method.EaseInOut;
				TweenHeight.Begin(learnBoxAnimator.gameObject.GetComponent<UISprite>(), boxResizeTweenDuration, 106).method = UITweener.Method.EaseInOut;
				var borderSprite = learnBoxAnimator.transform.Find("border").GetComponent<UISprite>();
				TweenWidth.Begin(borderSprite, boxResizeTweenDuration, 532).method = UITweener.Method.EaseInOut;
				TweenHeight.Begin(borderSprite, boxResizeTweenDuration, 106).method = UITweener.Method.EaseInOut;
				var backgroundSprite = learnBoxAnimator.transform.Find("Sprite").GetComponent<UISprite>();
				TweenWidth.Begin(backgroundSprite, boxResizeTweenDuration, 540).method = UITweener.Method.EaseInOut;
				TweenHeight.Begin(backgroundSprite, boxResizeTweenDuration, 110).method = UITweener.Method.EaseInOut;
				stepCountLabel.transform.DOLocalMove(new Vector3(-151, -8, 0), boxResizeTweenDuration);
				descriptionAudioReader.transform.localPosition = new Vector3(-266, -10, 0);
				descriptionLabel.transform.parent.parent.DOLocalMove(new Vector3(-42, -10, 0), boxResizeTweenDuration);
				var descriptionPanel = descriptionLabel.transform.parent.parent.GetComponent<UIPanel>();
				var descriptionCenter = descriptionLabel.transform.parent.parent.GetComponent<UIPanel>();
				descriptionLabel.transform.localPosition = new Vector3(-196, 14, 0);
				TweenWidth.Begin(descriptionLabel, boxResizeTweenDuration, 389).method = UITweener.Method.EaseInOut;
				descriptionLabelWidth = 389;
				timerDisplay.transform.localPosition = new Vector3(208, 0, 0);
				feedbackPanel.SetRect(0, 0, 600, 102);
				feedbackElementsTransform.localPosition = Vector2.zero;
				var shape = matchParticle.shape;
				shape.scale = new Vector3(1.38f, 0.28f, 1f);
				boxTail.SetActive(false);
				boxOnScreenRight = false;
			}
			if (isArabic)
			{
				// The step label gets the description width so its right alignment lines up with
				// the right-aligned description text.
				stepCountLabel.width = descriptionLabelWidth;
				descriptionWithFixedArabic = ArabicFixer.GetCorrectMultiLineText(descriptionWithFixedArabic, descriptionLabelWidth, descriptionLabel.bitmapFont, descriptionLabel.ArabicFontSize);
				descriptionLabel.text = descriptionWithFixedArabic;
			}
		}

		public void FeedbackOn()
		{
			// Punches the box scale and plays the match particle; repeated calls before the punch
			// ends start another tween on the same transform.
			boxPunchParent.DOPunchScale(Vector3.one * punchMagnitude, punchDuration, punchVibrato);
			matchParticle.Play();
		}

		public void CloseTryAgainInfoPanel()
		{
			// Marks the rewind prompt as seen so ReplayManager can avoid showing it again, then
			// restores the box's vertical scale over 0.66 seconds.
			ReplayManager.Instance.hasSeenRewindPrompt = true;
			tryAgainInfoPanel.SetActive(false);
			ReplayManager.Instance.ShowTryAgain(false);
			boxParent.DOScaleY(1, 0.66f);
		}

		public void ShowComment(string text)
		{
			// Returns silently when there is no replay manager, display or displayed design,
			// because the author name comes from the displayed design.
			if (!ReplayManager.Instance)
			{
				return;
			}
			if (!ReplayManager.Instance.display)
			{
				return;
			}
			if (ReplayManager.Instance.display.displayedDesign == null)
			{
				return;
			}

			descriptionPanel.SetActive(false);

			var commentLine = LanguageManager.Instance.GetTextValue("ReplayUnitAuthorSays");
			var authorName = ReplayManager.Instance.display.displayedDesign.authorName;
			var completeString = "";
			// The author phrase is "phrase name" in Arabic and "name phrase" otherwise. The
			// original alignment is saved the first time Arabic is seen, so it can be put back
			// later.
			if (ArabicFixer.IsCurrentLanguageArabic)
			{
				if (!hasBeenArabic)
				{
					originalAuthorNameAlignment = commentAuthorLabel.alignment;
					hasBeenArabic = true;
				}
				commentAuthorLabel.alignment = NGUIText.Alignment.Right;
				completeString = commentLine + " " + authorName;
			}
			else
			{
				if (hasBeenArabic)
				{
					commentAuthorLabel.alignment = originalAuthorNameAlignment;
					hasBeenArabic = false;
				}
				completeString = authorName + " " + commentLine;
			}
			commentAuthorLabel.text = completeString;
			commentInput.label.supportEncoding = true;
			var isAdmin = SocialManager.Instance.isAdmin;
			// The comment input can be clicked only by admins viewing a show replay; UpdateComment
			// writes edits back to the step.
			commentCollider.enabled = isAdmin && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay;
			commentObject.SetActive(true);
			// Arabic comment text is shaped and wrapped to the input label's width. The unshaped
			// text is kept on the typewriter.
			if (ArabicFixer.HasArabicCharacters(text))
			{
				commentTypewriter.unfixedText = text;
				text = ArabicFixer.Fix(text, true);
				text = ArabicFixer.GetCorrectMultiLineText(text, commentInput.label.width, commentInput.label.font, commentInput.label.ArabicFontSize);
			}
			// When the typewriter is active, the text is set first and the typing restarts from
			// the beginning. Otherwise it is reset first and then given the new value.
			if (commentTypewriter.gameObject.activeInHierarchy)
			{
				commentInput.value = text;
				commentInput.label.text = text;
				commentTypewriter.ResetToBeginning();
			}
			else
			{
				commentTypewriter.ResetToBeginning();
				commentInput.value = text;
			}
			// The avatar appears only if InitCommenter has already created it.
			if (commenterObject)
			{
				ShowCommenter();
			}
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay)
			{
				SetDisplay(true);
			}
		}

		public void UpdateComment()
		{
			// Only TextSend steps take the edited comment. The trimmed text replaces the step's
			// text, and alteredSteps marks that the replay has changed.
			if (ReplayManager.Instance.CurrentReplayerState.actionType == UndoRedoType.TextSend)
			{
				ReplayManager.Instance.CurrentReplayerState.text = commentInput.value.Trim();
				ReplayManager.Instance.alteredSteps = true;
			}
		}

		public void InitCommenter()
		{
			// Returns early if the avatar already exists, so repeated calls keep one avatar. It
			// spawns at the off-screen position with the on-screen rotation, and its character is
			// loaded from the displayed design's author id and name.
			if (commenterObject != null)
			{
				return;
			}
			commenterObject = Instantiate(HeroEditor.Instance.genericHeroPrefab, HeroEditor.Instance.avatarOffScreenTransform.transform.position,
				HeroEditor.Instance.avatarOnScreenTransform.rotation);
			commenterObject.transform.localScale = Vector3.one * commenterAvatarScale;
			authorCharacter = commenterObject.GetComponent<MECharacter>();
			authorCharacter.userId = ReplayManager.Instance.display.displayedDesign.authorID;
			authorCharacter.username = ReplayManager.Instance.display.displayedDesign.authorName;
			authorCharacter.loadType = MECharacter.LoadType.UserId;
			authorCharacter.InitCharacter();
			if (authorCharacter.auraTransform != null)
			{
				authorCharacter.auraTransform.gameObject.SetActive(false);
			}
		}

		public void ShowCommenter()
		{
			// Requires commenterObject to exist. DOKill stops any move still running, such as
			// HideComment's slide away, so the two moves don't fight over the position.
			if (!commenterObject.activeSelf)
			{
				commenterObject.SetActive(true);
			}
			commenterObject.transform.DOKill();
			HeroEditor.Instance.commenterLight.enabled = true;
			commenterObject.transform.DOMove(HeroEditor.Instance.avatarOnScreenTransform.position, 1).SetEase(Ease.OutQuad);
			ShapeManager.Instance.ShowOrHidePanelShields(true, false);
			// The talking animation and voice start only when this UI object is active. Spaces are
			// removed from the username before it is compared with specific author names.
			if (gameObject.activeSelf)
			{
				commenterObject.GetComponent<MECharacter>().PlayAnimation("Talking");
				_talking = true;

				var author = commenterObject.GetComponent<MECharacter>().username.Replace(" ", "");

				var delay = 0.1f;
				if (author == "HungryHank")
				{
					delay = 0.2f;
				} 
				else if (author == "BigBuilder" || author == "BlibBlob")
				{
					delay = 0f;
				}
					
				// CharacterVoice takes no start delay, so the delay chosen above is not applied.
				CharacterVoice.SpeakWhileTyping(commenterObject, commentTypewriter, author, false);
			}
		}

		public void CommentDone()
		{
			_talking = false;
		}

		public void HideComment()
		{
			// Slides the avatar off screen over one second. Only match replays bring the
			// description panel back and hide the panel shields; show replays leave the
			// description hidden.
			CommentDone();
			HeroEditor.Instance.commenterLight.enabled = false;
			commentObject.SetActive(false);
			if (commenterObject)
			{
				commenterObject.transform.DOMove(HeroEditor.Instance.avatarOffScreenTransform.transform.position, 1);
			}
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
			{
				descriptionPanel.SetActive(true);
				ShapeManager.Instance.ShowOrHidePanelShields(false, false);
			}
		}

		/// <summary>
		/// Destroys the avatar object. InitCommenter only checks commenterObject for null.
		/// </summary>
		public void DestroyCommenter()
		{
			if (commenterObject)
			{
				Destroy(commenterObject);
			}
		}

		public void ShowSplitLabel(bool start)
		{
			// Hides the step description and shows the split-point label; the UI is forced visible
			// only for show replays.
			descriptionPanel.SetActive(false);
			splitPointLabel.gameObject.SetActive(true);
			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay)
			{
				SetDisplay(true);
			}
		}

		public void HideSplitLabel()
		{
			// Does nothing unless the split label is visible, so calling it after every step is
			// harmless.
			if (splitPointLabel.gameObject.activeSelf)
			{
				splitPointLabel.gameObject.SetActive(false);
				if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
				{
					descriptionPanel.SetActive(true);
					ShapeManager.Instance.ShowOrHidePanelShields(false, false);
				}
			}
		}

		public void ToggleSkipButton(bool to)
		{
			skipButton.gameObject.SetActive(to);
		}

		public void OnNextButtonClickListener(bool forceNext = false)
		{
			// Ignored while a special mode is active. The replay's animation lock blocks it too,
			// unless forceNext is passed.
			if (SpecialModeUIController.Instance != null && SpecialModeUIController.Instance.IsSpecialModeActive)
			{
				return;
			}

			if (ReplayManager.Instance.AnimationLock && !forceNext)
			{
				return;
			}

			// On the last step (undo states equal the total), Next hides any comment and shows the
			// finish screen, returning before the label update and the "next" animation.
			if (ReplayManager.Instance.ReplayerShapeCanvas.undoStates.Count == ReplayManager.Instance.TotalReplayerStep)
			{
				HideComment();
				ReplayManager.Instance.ShowFinish();
				return;
			}
			else
			{
				var goTo = ReplayManager.Instance.NextStep();
				if (goTo != null)
				{
					_displayedUndoRedoType = goTo.Value;
				}
			}
			descriptionLabelAnim.Play("next");
			UpdateTotalStepLabel();
		}

		private void OnPreviousButtonClickListener()
		{
			// The step label is refreshed even when the animation lock blocks the move back.
			if (!ReplayManager.Instance.AnimationLock)
			{
				var goTo = ReplayManager.Instance.PrevStep();
				if (goTo != null)
				{
					_displayedUndoRedoType = goTo.Value;
				}
				descriptionLabelAnim.Play("previous");
			}
			UpdateTotalStepLabel();
		}

		private void OnSkipButtonClickListener()
		{
			ReplayManager.Instance.ManualAdvance();
		}

		private void OnAutoCameraButtonClickListener()
		{
			ReplayManager.Instance.SetCameraToAuthorView();
		}

		public void SetPaletteColor(Color c, int matcap)
		{
			// Renderer.material gives this renderer its own material instance, so the colour and
			// matcap change only this swatch.
			paletteColourRenderer.material.color = c;
			paletteColour.matcap = matcap;
			DesignManager.Instance.customColour.SetMaterialMatcap(paletteColourRenderer.material, matcap);
		}

		public void OnDeleteCurrentStepClicked()
		{
			ReplayManager.Instance.DeleteCurrentStep();
		}
	}
}
