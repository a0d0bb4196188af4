/*
 * Plays the animated results panel shown at the end of a challenge run, and lets a failed run be
 * skipped. OnEnable collapses every element, sets the pass-or-fail finish button, and fades the
 * title in. The shared _panelAlpha value is tweened and copied into the title panel each frame by
 * SetPanelAlpha. After 1.5 seconds, TitleComplete fades the title out. Its completion starts
 * TitlePanelFadedOut, which expands the background, strip, lines, buttons and badges on staggered
 * delays, and the end of the background tween calls ShowPolaroid. SkipButtonPressed marks the
 * active challenge complete and leaves the editor.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using CyneRa.Extensions;
using SmartLocalization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
    public class PanelExpander : MonoBehaviour
    {
        public GameObject rootPanel;
        public UIPanel titlePanel;
        public Transform titleScaler;
        public Transform scoreTransform;
        public GameObject newRecordObject;
        public GameObject yourBestObject;
        public UILabel yourBestLabel;
        public UILabel finishButtonLabelFail;
        public UILabel finishButtonLabelPass;
        public GameObject finishButtonShield;
        public Animator finishButtonAnimator;
        public UILabel scoreLabel;
        public GameObject rootPanelOverlay;
        public Transform background;
        public Transform spriteStrip;
        public Transform polaroidParent;
        public Transform tiledLineTransform;
        public Transform buttonTransform;
        public UIButton finishButton;
        public UIButton retryButton;
        public Transform skipHinge;

        #region Private Variables

        /// <summary>
        /// A tween target shared by the fade-in and the fade-out. It only reaches titlePanel
        /// through SetPanelAlpha.
        /// </summary>
        private float _panelAlpha;

        #endregion

        #region Mono

        private void Awake()
        {
            if (rootPanelOverlay != null)
                rootPanelOverlay.SetActive(false);
        }

        private void OnEnable()
        {
            Reset();
            // Reset runs first so each showing of the panel starts from the collapsed state, even
            // when it is re-enabled part-way through an earlier sequence.
            scoreLabel.text = PopupTutorials.Instance.score.ToString();

            // A run passes if the score is 1 or more.
            bool pass = PopupTutorials.Instance.score >= 1 || ChallengeManager.Instance.activeChallenge.Status ==
                "complete";

            // The shield is shown only on a fail. On a pass, the button plays its "pulse" state
            // instead of "idle".
            finishButtonShield.SetActive(!pass);
            finishButtonLabelPass.gameObject.SetActive(pass);
            finishButtonLabelFail.gameObject.SetActive(!pass);

            string animationName = pass ? "pulse" : "idle";
            finishButtonAnimator.Play(animationName);

            titleScaler.transform.localScale = Vector3.zero;

            // Fades the title in over 0.33 seconds, from the zero alpha set in Reset to 1.
            DOTween.To(() => _panelAlpha, x => _panelAlpha = x, 1f, 0.33f).OnUpdate(SetPanelAlpha);
            titleScaler.transform.DOScale(1f, 0.44f).SetEase(Ease.OutBounce);

            // This is called by method name, so renaming TitleComplete would quietly stop the rest
            // of the sequence. The 1.5 seconds is measured from enable.
            Invoke("TitleComplete", 1.5f);

            // A new record needs room for its badge. The polaroid sits 24 units higher and the
            // score 16 units lower than in the normal layout.
            if (PopupTutorials.Instance.gotNewRecord)
            {
                polaroidParent.transform.localPosition = new Vector2(0f, -170f);
                scoreTransform.localPosition = new Vector2(0f, 16f);
            }
            else
            {
                polaroidParent.transform.localPosition = new Vector2(0f, -194f);
                scoreTransform.localPosition = new Vector2(0f, 32f);
            }
        }

        #endregion

        #region Animation

        /// <summary>
        /// Each element is squashed to zero on the axis its later tween expands, so the tweens in
        /// TitlePanelFadedOut grow them back to 1.
        /// </summary>
        private void Reset()
        {
            if (rootPanelOverlay != null)
                rootPanelOverlay.SetActive(false);

            background.transform.localScale = new Vector3(0f, 1f, 1f);
            spriteStrip.transform.localScale = new Vector3(1f, 0f, 1f);
            titlePanel.alpha = 0f;
            buttonTransform.localScale = new Vector3(1f, 0f, 1f);
            _panelAlpha = 0f;
            tiledLineTransform.localScale = new Vector3(1f, 0f, 1f);
            polaroidParent.transform.localScale = Vector3.zero;
            newRecordObject.transform.localScale = new Vector3(0f, 1f, 1f);
            yourBestObject.transform.localScale = new Vector3(0f, 1f, 1f);
            newRecordObject.SetActive(false);
            yourBestObject.SetActive(false);
            // The skip hinge starts rotated 90 degrees. It swings in only on a failed run.
            skipHinge.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        }

        private void SetPanelAlpha()
        {
            titlePanel.alpha = _panelAlpha;
        }

        private void TitleComplete()
        {
            DOTween.To(() => _panelAlpha, x => _panelAlpha = x, 0f, 0.33f).OnUpdate(SetPanelAlpha).OnComplete(TitlePanelFadedOut);
        }

        private void TitlePanelFadedOut()
        {
            // The sound delays of 0, 0.30, 0.72 and 0.85 seconds roughly follow the tween delays
            // below, which are 0, 0.36, 0.5 and 0.75.
            MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0.00f, "Woosh1");
            MasterAudio.PlaySoundAndForget("Woosh", 1f, null, 0.30f, "Woosh2");
            MasterAudio.PlaySoundAndForget("SlideUpSmall", 1f, null, 0.72f);
            MasterAudio.PlaySoundAndForget("CatchTheRabbitCue", 1f, null, 0.85f);

            background.DOScaleX(1f, 0.44f).SetEase(Ease.OutBounce).OnComplete(ShowPolaroid);

            spriteStrip.DOScaleY(1f, 0.44f).SetEase(Ease.OutBack).SetDelay(0.36f);

            tiledLineTransform.DOScaleY(1f, 0.88f).SetEase(Ease.OutCubic).SetDelay(0.5f);

            buttonTransform.DOScaleY(1f, 0.33f).SetEase(Ease.OutBack).SetDelay(0.75f);

            // The same pass test as OnEnable. The skip control swings to 3 degrees only when the
            // run failed.
            if (!(PopupTutorials.Instance.score >= 1 ||
                  ChallengeManager.Instance.activeChallenge.Status == "complete"))
            {
                skipHinge.DOLocalRotate(new Vector3(0f, 0f, 3f), 0.66f, RotateMode.Fast)
                    .SetEase(Ease.OutBack).SetDelay(1.33f);
            }

            if (PopupTutorials.Instance.gotNewRecord)
            {
                // The new-record badge also requires a score above zero. If gotNewRecord is set
                // while the score is 0, neither badge appears.
                if (PopupTutorials.Instance.score > 0)
                {
                    newRecordObject.SetActive(true);
                    newRecordObject.transform.DOScaleX(1f, 0.44f).SetEase(Ease.OutBack).SetDelay(0.88f);
                }
            }
            else
            {
                yourBestObject.SetActive(true);

                yourBestLabel.text =
                    LanguageManager.Instance.GetTextValue("CatchTheRabbitYourBest")
                        .Replace("<arg>", ChallengeManager.Instance.activeChallenge.bestScore.ToString());
                // The badge is sized after the text is set, so printedSize reflects the new label.
                // For example, a printed width of 120 gives a sprite width of 170.
                yourBestObject.GetComponent<UISprite>().width = (int)yourBestLabel.printedSize.x + 50;

                yourBestObject.transform.DOScaleX(1f, 0.44f).SetEase(Ease.OutBack).SetDelay(0.88f);
            }

            if (rootPanelOverlay != null)
                rootPanelOverlay.SetActive(true);
        }

        private void ShowPolaroid()
        {
            polaroidParent.DOScale(0.9f, 0.88f).SetEase(Ease.OutBack);
        }

        #endregion

        public void SkipButtonPressed()
        {
            //This marks the challenge as complete, and passed
            SocialManager.Instance.UpdateUserChallenge(string.Empty, "complete",
                ChallengeManager.Instance.activeChallenge.id, null);
            // The same "complete" status is written through both SocialManager and MakerAssets.
            MakerAssets.Instance.UpdateUserChallenge(ChallengeManager.Instance.activeChallenge, SocialManager.Instance.m_nUserID, string.Empty, "complete", null);

            //This is done because updating the wrapobject directly this way will never regain focus, 
            //so we won't be able to see the trophy count incrementing as we return to designs.
            ChallengeManager.Instance.activeChallenge.newlyCompleted = true;
            var pathCardBase
                =
                ChallengeManager.Instance.GetPathCardById(ChallengeManager.Instance.activeChallenge.id);
            // The path card is refreshed only when one exists for the challenge id.
            if (pathCardBase != null)
                pathCardBase.ConfigureToStatus(ShapeManager.Instance.isEditorEnabled);

            DesignManager.Instance.LeaveEditor();
        }
    }
}
