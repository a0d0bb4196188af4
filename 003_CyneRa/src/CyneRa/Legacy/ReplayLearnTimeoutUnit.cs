/*
 * Runs the timeout screen shown after a learn-mode replay stops. It scales in a path, walks the
 * hero avatar along it to a point set by the share of completed steps, then reveals buttons,
 * remaining-life dolls and a localized author comment. Each stage starts the next from a DOTween
 * completion callback or Invoke, in order: SetDisplay(true), TitleComplete, HelloAvatar,
 * MovePathAvatar, AvatarMoveFinished, TimeoutShowButtons. Spending a life runs a second chain that
 * ends in ReplayManager.UseLife. Several title fades share _panelAlpha, and _doneMove gates Update
 * so the continue button tracks the avatar only while the panel is settled.
 */
using System.Collections;
using ArabicSupport;
using DarkTonic.MasterAudio;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy {

public class ReplayLearnTimeoutUnit : ReplayUIBase
{
	public float dollSpinSpeed = 8f;

	/// <summary>
	/// Half-width of the path in the mover's local X units; AvatarMoving maps
	/// -avatarExtent..avatarExtent to 0..1 across the path blocks.
	/// </summary>
	public int avatarExtent = 255;

	public float avatarMoveTime = 1f;

	public GameObject rootPanel;

	public UISprite continueUnavailableSprite;

	public UISprite continueButtonShadow;

	public UILabel continueButtonLabel;

	public Collider continueButtonCollider;

	public Animator continueButtonAnimator;

	public Transform lifeDollsTransform;

	public Transform lifeDollsOrigin;

	public Transform lifeDollsShow;

	public GameObject[] lifeDolls;

	public ParticleSystem[] lifeDollParticles;

	public UILabel popupHeaderLabel;

	public UILabel bigHeaderLabel;

	public Transform pathTransform;

	public Transform avatarMoverTransform;

	public Transform avatarParentTransform;

	public Transform commenterTransform;

	public Camera pathCamera;

	public Transform pathOrigin;

	public Transform pathStart;

	public Transform currentPathStart;

	public Transform pathOverview;

	public Transform pathBlocksParent;

	public Transform background;

	public Transform spriteStrip;

	public UIPanel titlePanel;

	public UILabel authorNameLabel;

	public UILabel authorCommentLabel;

	public TypewriterEffect authorCommentTypewriter;

	public Transform buttonScaler;

	public GameObject avatarMask;

	public UIButton continueButton;

	public UIButton restartButton;

	public UIButton quitButton;

	/// <summary>
	/// Last block index that AvatarMoving coloured, so a material is set only when the index
	/// changes rather than on every tween update; -1 means none yet.
	/// </summary>
	private int _lastBlockIdx = -1;

	/// <summary>
	/// Local X the avatar mover heads to; it starts at -avatarExtent in InitUI and keeps the last
	/// run's target, so SetDisplay(true) places the avatar where it last stopped.
	/// </summary>
	private float _currentPathTarget;

	/// <summary>
	/// Shared value that every title fade tweens; SetPanelAlpha copies it to titlePanel.alpha on
	/// each update.
	/// </summary>
	private float _panelAlpha;

	/// <summary>
	/// When true, Update slides the continue button under the avatar; it is cleared while a life is
	/// being spent.
	/// </summary>
	private bool _doneMove;

	/// <summary>
	/// Records that Arabic alignment was applied, so the label's original alignment is saved once
	/// and restored once on switching back.
	/// </summary>
	private bool hasBeenArabic;

	private NGUIText.Alignment originalAuthorNameAlignment;

	public override void InitUI()
	{
		_currentPathTarget = -avatarExtent;
		// Tints children 1 through childCount-3 grey and leaves the first child and the last two
		// as they are; AvatarMoving recolours blocks lime as the avatar passes them.
		for (int i = 1; i < pathBlocksParent.childCount - 2; i++)
		{
			pathBlocksParent.GetChild(i).GetComponent<Renderer>().material.color = new Color(0.827451f, 0.827451f, 0.827451f);
		}
		ResetPanel();
		// ResetPanel has just moved the camera to the old currentPathStart; this resets that
		// anchor, and the next lines move the camera to pathOrigin instead.
		currentPathStart.position = pathStart.position;
		pathCamera.transform.parent = rootPanel.transform;
		pathCamera.transform.position = pathOrigin.position;
		pathCamera.transform.rotation = pathOrigin.rotation;
	}

	public override void SetDisplay(bool to)
	{
        // Restores normal animator speed, since AvatarMoving slows it toward 0 as the avatar nears
        // its target.
        ReferenceManagerSplash.Instance.editorHero.anim.speed = 1f;
        if (to)
		{
            avatarMoverTransform.transform.localPosition = new Vector3(_currentPathTarget, avatarMoverTransform.transform.localPosition.y, avatarMoverTransform.transform.localPosition.z);
            ReferenceManagerSplash.Instance.editorHero.transform.parent = avatarParentTransform;
            ReferenceManagerSplash.Instance.editorHero.transform.localPosition = Vector3.zero;
            ReferenceManagerSplash.Instance.editorHero.transform.localRotation = Quaternion.identity;
            ReferenceManagerSplash.Instance.editorHero.transform.localScale = Vector3.one;
            DesignManager.Instance.SetLayerRecursively(ReferenceManagerSplash.Instance.editorHero.gameObject, avatarParentTransform.gameObject.layer);
            ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
			for (int i = 0; i < lifeDolls.Length; i++)
			{
				// Dolls with an index below lives stay lit: with lives 2 and three dolls, dolls 0
				// and 1 are lime and spinning and doll 2 is pink.
				bool isSpent = i >= ReplayManager.Instance.lives;
				lifeDolls[i].GetComponentInChildren<Renderer>().material.color = (isSpent ? Colours.Instance.muskPink : Colours.Instance.lime);
				// Kills any earlier spin loop first; otherwise repeated displays would stack
				// rotations on the same doll.
				lifeDolls[i].transform.DOKill();
				lifeDolls[i].transform.localRotation = Quaternion.identity;
				if (!isSpent)
				{
					// The incremental, relative, endless loop adds dollSpinSpeed degrees every
					// second, which gives a steady spin.
					lifeDolls[i].transform.DOLocalRotate(new Vector3(0f, dollSpinSpeed, 0f), 1f).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear)
						.SetRelative();
				}
			}
			rootPanel.SetActive(true);
			// With no lives left the button idles instead of pulsing; UseLifeButtonClickListener
			// also ignores clicks in that case.
			string animationClip = ((ReplayManager.Instance.lives <= 0) ? "idle" : "pulse");
			continueButtonAnimator.Play(animationClip);
			DOTween.To(() => _panelAlpha, delegate(float x)
			{
				_panelAlpha = x;
			}, 1f, 0.33f).OnUpdate(SetPanelAlpha);
			// TitleComplete starts the reveal chain 1.5 s later, well after the 0.33 s fade-in has
			// finished.
			Invoke("TitleComplete", 1.5f);
		}
		else
		{
			// Killing these tweens also drops their OnComplete callbacks, so a hidden panel does
			// not carry on the chain.
			pathTransform.DOKill();
			avatarMoverTransform.DOKill();
			pathCamera.transform.DOKill();
			background.DOKill();
			spriteStrip.DOKill();
			buttonScaler.DOKill();
			lifeDollsTransform.DOKill();
            ReferenceManagerSplash.Instance.editorHero.transform.DOKill();
            ReferenceManagerSplash.Instance.editorHero.transform.parent = null;
            ReferenceManagerSplash.Instance.editorHero.transform.localScale = Vector3.one * 60f;
			rootPanel.SetActive(false);
		}
	}

	public void Update()
	{
		if (_doneMove)
		{
			// Projects the avatar through pathCamera to screen space, then back through the UI
			// camera into the button parent's space, and keeps only X so the button sits under the
			// avatar.
			Vector3 position = pathCamera.WorldToScreenPoint(avatarMoverTransform.position);
			Vector3 uiWorldPosition = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(position);
			float x = continueButton.transform.parent.InverseTransformPoint(uiWorldPosition).x;
			continueButton.transform.localPosition = new Vector3(x, continueButton.transform.localPosition.y, continueButton.transform.localPosition.z);
			// Pins the doll row to its origin every frame while the panel is settled.
			lifeDollsTransform.position = lifeDollsOrigin.position;
		}
	}

	public void ResetPanel()
	{
		rootPanel.SetActive(false);
		authorNameLabel.text = "";
		authorCommentLabel.text = "";
		quitButton.gameObject.SetActive(false);
		// These collapsed scales are where the reveal tweens start: buttons and strip at Y 0,
		// background at X 0, and path at Y and Z 0.
		buttonScaler.transform.localScale = new Vector3(1f, 0f, 1f);
		background.transform.localScale = new Vector3(0f, 1f, 1f);
		spriteStrip.transform.localScale = new Vector3(1f, 0f, 1f);
		spriteStrip.transform.localPosition = new Vector3(0f, -84f, 0f);
		avatarMask.SetActive(false);
		pathTransform.localScale = new Vector3(1f, 0f, 0f);
		pathCamera.transform.position = currentPathStart.position;
		pathCamera.transform.rotation = currentPathStart.rotation;
		lifeDollsTransform.position = lifeDollsOrigin.position;
		lifeDollsTransform.localScale = new Vector3(lifeDollsOrigin.localScale.x, 0f, lifeDollsOrigin.localScale.z);
		popupHeaderLabel.gameObject.SetActive(true);
		bigHeaderLabel.gameObject.SetActive(true);
		_doneMove = true;
	}

	private void SetPanelAlpha()
	{
		titlePanel.alpha = _panelAlpha;
	}

	private void TitleComplete()
	{
		// HelloAvatar runs once the path has grown to full size.
		pathTransform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetEase(Ease.InOutCubic).SetDelay(0.1f)
			.OnComplete(HelloAvatar);
		MasterAudio.PlaySoundAndForget("Expand");
		DOTween.To(() => _panelAlpha, delegate(float x)
		{
			_panelAlpha = x;
		}, 0f, 0.33f).OnUpdate(SetPanelAlpha);
	}

	private void HelloAvatar()
	{
        ReferenceManagerSplash.Instance.editorHero.anim.CrossFadeInFixedTime("victory", 0.44f);
        // MovePathAvatar starts when the turn finishes, 1.54 s after this call (0.66 s delay plus
        // 0.88 s).
        ReferenceManagerSplash.Instance.editorHero.transform.DOLocalRotate(new Vector3(0f, 244f, 0f), 0.88f).SetDelay(0.66f).OnComplete(MovePathAvatar);
	}

	private void MovePathAvatar()
	{
		// Parenting the camera to the mover makes it follow the avatar during the move;
		// AvatarMoveFinished parents it back to rootPanel.
		pathCamera.transform.parent = avatarMoverTransform;
		MasterAudio.PlaySoundAndForget("ProTrainingTimeoutCue");
		float completedShare = (float)ReplayManager.Instance.lastLearnResult.completedSteps / (float)ReplayManager.Instance.lastLearnResult.totalSteps;
		// Example: with avatarExtent 255 and 6 of 10 steps done, 255 * 0.6 - 127.5 = 25.5; targets
		// span -127.5 to 127.5.
		_currentPathTarget = (float)avatarExtent * completedShare - (float)avatarExtent / 2f;
		avatarMoverTransform.DOLocalMoveX(_currentPathTarget, avatarMoveTime).SetEase(Ease.OutCubic).OnComplete(AvatarMoveFinished)
			.SetDelay(0.1f)
			.OnUpdate(AvatarMoving);
        ReferenceManagerSplash.Instance.editorHero.anim.SetBool("in3d", value: true);
        ReferenceManagerSplash.Instance.editorHero.anim.CrossFadeInFixedTime("Idle", 0.25f);
        ReferenceManagerSplash.Instance.editorHero.anim.SetBool("move", value: true);
        ReferenceManagerSplash.Instance.editorHero.anim.SetFloat("velx", 1f);
        ReferenceManagerSplash.Instance.editorHero.anim.SetFloat("vely", 1f);
	}

	private void AvatarMoving()
	{
		// Maps mover X over the full -avatarExtent..avatarExtent span; at X 25.5 with extent 255,
		// progress is 280.5 / 510 = 0.55, and 20 children give block 11.
		float pathProgress = Mathf.InverseLerp(-avatarExtent, avatarExtent, avatarMoverTransform.localPosition.x);
		int blockIndex = Mathf.FloorToInt((float)pathBlocksParent.childCount * pathProgress);
		if (blockIndex != _lastBlockIdx)
		{
			// Block 0 is never recoloured here.
			if (blockIndex > 0)
			{
				pathBlocksParent.GetChild(blockIndex).GetComponent<Renderer>().material.color = Colours.Instance.lime;
			}
			_lastBlockIdx = blockIndex;
		}
		// InverseLerp clamps to 0..1, so the factor runs from 0 to 2 and animator speed falls from
		// 2 at the left end to 0 at the target.
		float slowdownFactor = Mathf.InverseLerp(-avatarExtent, _currentPathTarget, avatarMoverTransform.localPosition.x) * 2f;
        ReferenceManagerSplash.Instance.editorHero.anim.speed = 2f - slowdownFactor;
	}

	public void AvatarMoveFinished()
	{
		// Saves where the camera ended up, so the next ResetPanel puts the camera back at this
		// point.
		currentPathStart.position = pathCamera.transform.position;
		pathCamera.transform.parent = rootPanel.transform;
		pathCamera.transform.DOMove(pathOverview.position, 0.88f).SetEase(Ease.InOutCubic);
		pathCamera.transform.DOLocalRotate(Vector3.zero, 0.88f);
        ReferenceManagerSplash.Instance.editorHero.transform.DOLocalRotate(new Vector3(0f, 270f, 0f), 0.88f);
		// TimeoutShowButtons runs once the background has opened.
		background.DOScaleX(1f, 0.44f).SetEase(Ease.OutBack).OnComplete(TimeoutShowButtons);
		spriteStrip.DOScaleY(1f, 0.44f).SetEase(Ease.OutBack).SetDelay(0.36f);
		MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0f, "Woosh1");
		MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0.3f, "Woosh2");
	}

	private void TimeoutShowButtons()
	{
		quitButton.gameObject.SetActive(true);
		buttonScaler.DOScaleY(1f, 0.44f).SetEase(Ease.OutBack).SetDelay(0.33f);
		lifeDollsTransform.DOScaleY(1f, 0.44f).SetEase(Ease.OutBack).SetDelay(0.66f);
		MasterAudio.PlaySoundAndForget("SlideDownSmall", 1f, null, 0.3f);
		MasterAudio.PlaySoundAndForget("SlideUpSmall", 1f, null, 0.6f);
		avatarMask.SetActive(value: true);
		// The author's avatar is made only for a design with comments (ReplayerStartUIUnit).
		bool hasCommenter = ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject != null;
		if (hasCommenter)
		{
		MECharacter commenter = ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.GetComponent<MECharacter>();
		commenter.SetMaterialDepth(2002);
		ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.transform.localScale = Vector3.one * 0.45f;
		ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.transform.position = commenterTransform.position;
		ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.SetActive(value: true);
		}
		string textValue = LanguageManager.Instance.GetTextValue("ReplayUnitAuthorSays");
		string text = ReplayManager.Instance.ReplayerShapeCanvas.GetDesign().authorName;
		// For Arabic the name label is right-aligned and the phrase goes before the author name;
		// for other languages the phrase follows the name.
		if (ArabicFixer.IsCurrentLanguageArabic)
		{
			if (!hasBeenArabic)
			{
				originalAuthorNameAlignment = authorNameLabel.alignment;
				hasBeenArabic = true;
			}
			authorNameLabel.alignment = NGUIText.Alignment.Right;
			text = textValue + " " + text;
		}
		else
		{
			if (hasBeenArabic)
			{
				authorNameLabel.alignment = originalAuthorNameAlignment;
				hasBeenArabic = false;
			}
			text = text + " " + textValue;
		}
		authorNameLabel.text = text;
		// Restarts the typewriter so the new comment types out from its first character.
		authorCommentTypewriter.ResetToBeginning();
		float completedShare = (float)ReplayManager.Instance.lastLearnResult.completedSteps / (float)ReplayManager.Instance.lastLearnResult.totalSteps;
		// Chooses by share: 0.9 or more gives ReplayUnitProgress1, 0.5 or more Progress2, 0.25 or
		// more Progress3, and anything lower Progress4; 6 of 10 steps (0.6) gives Progress2.
		string translationKey = ((!(completedShare >= 0.9f)) ? ((!(completedShare >= 0.5f)) ? ((!(completedShare >= 0.25f)) ? "ReplayUnitProgress4" : "ReplayUnitProgress3") : "ReplayUnitProgress2") : "ReplayUnitProgress1");
		string progressComment = LanguageManager.Instance.GetTextValue(translationKey);
		if (ArabicFixer.IsCurrentLanguageArabic)
		{
			// Arabic text is reshaped into lines that fit the label width with its bitmap font and
			// Arabic font size.
			progressComment = ArabicFixer.GetCorrectMultiLineText(progressComment, authorCommentLabel.width, authorCommentLabel.bitmapFont, authorCommentLabel.ArabicFontSize);
		}
		authorCommentLabel.text = progressComment;
		if (hasCommenter)
		{
		ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.GetComponent<MECharacter>().anim.SetBool("in3d", value: true);
		ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.GetComponent<MECharacter>().PlayAnimation("Talking");
		}
		_doneMove = true;
	}

	public void UseLifeButtonClickListener()
	{
		// With no lives this click does nothing, which matches the idle button animation.
		if (ReplayManager.Instance.lives <= 0)
		{
			return;
		}
		// Stops Update from moving the continue button while the panel collapses.
		_doneMove = false;
		buttonScaler.DOScaleY(0f, 0.25f).SetEase(Ease.InOutCubic);
		pathTransform.DOScale(new Vector3(1f, 0f, 0f), 0.25f).SetEase(Ease.InOutCubic);
		if (ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject != null)
		{
		ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.SetActive(value: false);
		ReplayManager.Instance.ReplayerUIManager.GetLearnUI().commenterObject.transform.position = HeroEditor.Instance.avatarOnScreenTransform.position;
		}
		avatarMask.SetActive(value: false);
		quitButton.gameObject.SetActive(value: false);
		authorCommentLabel.text = "";
		authorNameLabel.text = "";
		popupHeaderLabel.gameObject.SetActive(value: false);
		background.DOScaleX(0f, 0.25f);
		bigHeaderLabel.gameObject.SetActive(value: false);
		// The title fades back in for the life-spending animation, and cUseLifeDoll fades it out
		// again.
		DOTween.To(() => _panelAlpha, delegate(float x)
		{
			_panelAlpha = x;
		}, 1f, 0.25f).OnUpdate(SetPanelAlpha);
		for (int i = 0; i < lifeDolls.Length; i++)
		{
			// Stops each doll's spin and turns it back to zero rotation before the row moves.
			lifeDolls[i].transform.DOKill();
			lifeDolls[i].transform.DOLocalRotate(Vector3.zero, 0.33f);
		}
		MasterAudio.PlaySoundAndForget("Woosh", 0.75f, null, 0f, "Woosh1");
		// The doll row moves and scales to lifeDollsShow, and UseLifeDoll runs when it arrives.
		lifeDollsTransform.DOMove(lifeDollsShow.position, 0.33f).SetEase(Ease.InOutCubic).OnComplete(UseLifeDoll);
		lifeDollsTransform.DOScale(lifeDollsShow.localScale.x, 0.33f);
	}

	private void UseLifeDoll()
	{
		StartCoroutine(cUseLifeDoll());
	}

	private IEnumerator cUseLifeDoll()
	{
		yield return new WaitForSeconds(0.5f);
		MasterAudio.PlaySoundAndForget("UseLife");
		// This class has not lowered lives yet, so lives - 1 is the highest-indexed lit doll; with
		// lives 2 that is doll 1.
		int spentLifeIndex = ReplayManager.Instance.lives - 1;
		lifeDollParticles[spentLifeIndex].Play();
		lifeDolls[spentLifeIndex].GetComponentInChildren<Renderer>().material.color = Colours.Instance.muskPink;
		yield return new WaitForSeconds(1.2f);
		MasterAudio.PlaySoundAndForget("Woosh", 0.66f, null, 0f, "Woosh2");
		lifeDollsTransform.DOScaleY(0f, 0.1f);
		DOTween.To(() => _panelAlpha, delegate(float x)
		{
			_panelAlpha = x;
		}, 0f, 0.1f).OnUpdate(SetPanelAlpha).OnComplete(ContinueTraining);
	}

	private void ContinueTraining()
	{
		ReplayManager.Instance.UseLife();
	}

	public void OnExitButtonClickListener()
	{
		LoginManager.Instance.OnBackButtonClicked();
	}

	public void OnRetryButtonClickListener()
	{
		ReplayManager.Instance.ResetLearnMode();
	}
}
}
