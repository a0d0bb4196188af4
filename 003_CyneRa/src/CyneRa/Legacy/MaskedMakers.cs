/*
 * Shows and hides a pair of character models, one male and one female, loaded from Resources and
 * parented under maskedMakerParent. Awake publishes the component as the static Instance.
 * ComeOnDown creates the pair only when none exists and Leave destroys it, so AreVisible, which
 * tests the male object, follows that cycle. Other helpers show a localized info popup, reveal a
 * tapping-finger hint after a delay, and move a completion-screen model off screen before an
 * iTween callback destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy
{

public class MaskedMakers : MonoBehaviour
{
	public static MaskedMakers Instance;
    private GameObject _boyObject;
    private GameObject _girlObject;
    public Transform maskedMakerParent;

    public GameObject maskedMakerLight;
    public float constantZValue;
    public Transform boyOnScreenPosition;
    public Transform boyOffScreenPosition;
    public Transform girlOnScreenPosition;
    public Transform girlOffScreenPosition;
    public Transform approachCameraTransform;
    public GameObject leftSpeechBubble;
    public UILabel[] leftSpeechLabel;
    public UIButton skipButton;
    public GameObject tappingFingerObject;
    public Vector3 tappingHandSignalLocalPosition;
    private Vector3 _origTappingFingerLocalPosition;
    public GameObject maskedMakersTitleObject;
    public Light homeSceneLight;
    public Color homeSceneLightColor;

    private bool _awaitingLastStep;
    /// <summary>
    /// Starts at -1 and is read only through CurrentIntroIndex.
    /// </summary>
    private int _newUserTutorialStepIndex = -1;

    public Color activeProgressDotColour;

    public GameObject newUserProgressDotSpritesRoot;
    public UISprite[] newUserProgressDotSprites;

    private Animator _boyAnimator;
    private Animator _girlAnimator;
    private TweenPosition _boyTweenPosition;
    private TweenPosition _girlTweenPosition;

    private GameObject _completeMaker;

    public bool AreVisible
    {
        get
        {
            return _boyObject != null;
        }
    }

    public int CurrentIntroIndex
    {
        get
        {
            return _newUserTutorialStepIndex;
        }
    }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // Captured once so that ShowTappingFinger can put the finger back on this spot each time
        // it is shown.
        _origTappingFingerLocalPosition = tappingFingerObject.transform.localPosition;
    }

    /// <summary>
    /// Spawns each model at its off-screen position with its on-screen rotation and caches the
    /// first Animator found in its children. It does not check for existing models; ComeOnDown
    /// calls it only when the male object is null.
    /// </summary>
    public void Creation()
    {
        _boyObject = Instantiate(Resources.Load("masked_makers/masked_maker_male") as GameObject, boyOffScreenPosition.position, boyOnScreenPosition.rotation);
        _boyObject.transform.parent = maskedMakerParent;
        _boyAnimator = _boyObject.GetComponentInChildren<Animator>();

        _girlObject = Instantiate(Resources.Load("masked_makers/masked_maker_female") as GameObject, girlOffScreenPosition.position, girlOnScreenPosition.rotation);
        _girlObject.transform.parent = maskedMakerParent;
        _girlAnimator = _girlObject.GetComponentInChildren<Animator>();

    }

    public void ComeOnDown()
    {
		if (_boyObject == null)
		{
			Creation();

			maskedMakerLight.SetActive(true);

			// The models snap straight to the on-screen markers' local positions, relative to the
			// new parent, so no walk-in plays here.
			if (_boyObject)
				_boyObject.transform.localPosition = boyOnScreenPosition.localPosition;
			if (_girlObject)
				_girlObject.transform.localPosition = girlOnScreenPosition.localPosition;
		}
    }

    public void Leave()
    {
        if (_boyObject)
        {
            Destroy(_boyObject);
            // Destroy takes effect at the end of the frame, so the fields are cleared now. This
            // makes AreVisible false at once and lets ComeOnDown recreate the pair straight away.
            _boyObject = null;
        }
        if (_girlObject)
        {
            Destroy(_girlObject);
            _girlObject = null;
        }
    }

    public void FinishedWalk(GameObject spriteObject)
    {
        // The return skips the female check once the male has matched; any other object is
        // ignored.
        if (spriteObject == _boyObject && _boyAnimator != null)
        {
            _boyAnimator.Play("Nod Head");
            return;
        }
        if (spriteObject == _girlObject && _girlAnimator != null)
        {
            _girlAnimator.Play("Wave Hand");
        }
    }

    /// <summary>
    /// Both animators must exist, so Creation has to have run first.
    /// </summary>
    void HasResumedPositionOnScreen()
    {
        _girlAnimator.Play("Relax");
        _boyAnimator.Play("Relax");
    }

    public void SaySomething(string header, string text, bool clearExisting = false)
    {
        // Null or empty text shows nothing. The OK button label comes from the localized ButtonOk
        // key.
        if (String.IsNullOrEmpty(text))
            return;



        LanguageManager lm = LanguageManager.Instance;

        string message = text;

        PopupManager.Instance.ShowInfoPopup(header, message, lm.GetTextValue("ButtonOk"));
    }

    IEnumerator ShowTappingFinger()
    {
        yield return new WaitForSeconds(3.5f);
		tappingFingerObject.transform.localPosition = _origTappingFingerLocalPosition;
		tappingFingerObject.SetActive(true);
    }		
	
    public void ShowMaskedMakersOnCompleteScreen()
    {
    }

    public void HideMaskedMakersOnCompleteScreen(bool instant = false)
    {
        if (_completeMaker == null)
            return;

        if (instant)
        {
            Destroy(_completeMaker);
        }
        else
        {
            // Moves the model to the challenge off-screen point in 0.5 seconds. iTween then calls
            // DestroyMakerFromComplete by name on this GameObject, so that method's name must stay
            // the same.
            iTween.MoveTo(_completeMaker, iTween.Hash("position", ChallengeManager.Instance.maskedMakerOffscreenTransform.position, "time", 0.5f, "easetype", "linear", "oncomplete", "DestroyMakerFromComplete", "oncompletetarget", gameObject));
        }
    }

    private void DestroyMakerFromComplete()
    {
        Destroy(_completeMaker);
    }

}
}
