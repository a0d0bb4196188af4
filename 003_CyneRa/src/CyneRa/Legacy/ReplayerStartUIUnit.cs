/*
 * Runs the replay start page: it shows the design title and author, and its start button hands
 * control to the learn page. SetDisplay fills in the labels, fades the camera back in and prepares
 * the commenter on the learn page. The click handler runs a fixed sequence on ReplayManager that
 * sets the start and end indices, rewinds, loads and re-links shapes, and starts the timer. When
 * _startIdx is neither -1 nor 0, the replay begins partway through and takes extra rewind, unlock
 * and step calls.
 */
using ArabicSupport;
using TextFx;
using DarkTonic.MasterAudio;
using DataModel;
using SmartLocalization;
using TextFx;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReplayerStartUIUnit : ReplayUIBase
    {
        public UIWidget anchorRoot;

        public UIButton startButton;

        public TextFxNGUI designNameLabel;

        public TextFxNGUI authorNameLabel;

        public override void InitUI()
        {
            // InitUI must run before the page is used, or the start button has no click handler.
            EventDelegate.Set(startButton.onClick, OnStartButtonClicked);
        }

        public override void SetDisplay(bool to)
        {
            anchorRoot.gameObject.SetActive(to);

            if (to)
            {
                // set design name
                string designName = ReplayManager.Instance.display.displayedDesign.title.Trim();

                if (ChallengeManager.Instance.activeChallenge != null && !string.IsNullOrEmpty(ChallengeManager.Instance.activeChallenge.designNameLocalisation))
                {
                    designName = ChallengeManager.Instance.activeChallenge.designNameLocalisation;
                    if (ArabicFixer.IsCurrentLanguageArabic)
                    {
                        designName = ArabicFixer.Fix(designName);
                    }
                }

                // An empty title after trimming falls back to a localised placeholder.
                if (designName == string.Empty)
                {
                    designName = LanguageManager.Instance.GetTextValue("DetailsPanel31");
                }

                designNameLabel.SetText(designName);
                designNameLabel.AnimationManager.PlayAnimation(0);

                // set author name
                if (ArabicFixer.IsCurrentLanguageArabic)
                {
                    authorNameLabel.text = ReplayManager.Instance.display.displayedDesign.authorName + " " + LanguageManager.Instance.GetTextValue("LabelWith");

                }
                else
                {
                    authorNameLabel.text = LanguageManager.Instance.GetTextValue("LabelWith") + " " + ReplayManager.Instance.display.displayedDesign.authorName;

                }
                // fade the screen back in
                if (CameraFader.Instance.FadedOut)
                {
                    MasterAudio.PlaySoundAndForget("SlideIn");

                    CameraFader.Instance.FadeBackIn();
                }

                ReplayLearnUIUnit learnUiUnit = ReplayManager.Instance.ReplayerUIManager.replayerUIDictionary[ReplayerUIPage.LearnUI] as ReplayLearnUIUnit;
                
                // The commenter is prepared on the learn page before that page is shown, and only
                // when the replay has comments.
                if (ReplayManager.Instance.HasComments())
                {  
                    learnUiUnit.InitCommenter();
                }
            }
        }

        private void OnStartButtonClicked()
        {
            anchorRoot.gameObject.SetActive(false);
            ReplayManager.Instance.EditorShapeCamOrbit.StopConstantRotation();
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ResetView(null);

            // Start and end indices must be set first, because every later check reads _startIdx.
            ReplayManager.Instance.SetStartEndIndex();
            // rewind if return to the point halfway
            if (ReplayManager.Instance._startIdx != -1 && ReplayManager.Instance._startIdx != 0)
            {
                ReplayManager.Instance.RewindClonedDesign();
            }
            // load the previous and current state
            ReplayManager.Instance.LoadAndRewindSteps();
            
            // In a mid-replay start, shape links are unlocked only after the steps are loaded.
            if (ReplayManager.Instance._startIdx != -1 && ReplayManager.Instance._startIdx != 0)
            {
                ReplayManager.Instance.UnlockShapeLinks();
            }

            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;

            ShapeManager.Instance.ShowHideEditorSlidePanel(true);

            // show learnui 
            ReplayManager.Instance.ReplayerUIManager.SetReplayerUIPage(ReplayerUIPage.LearnUI, true);
            ReplayManager.Instance.ReplayerUIManager.GetLearnUI().descriptionPanel.SetActive(true);

            // The description label is filled only when a current replay state exists.
            if (ReplayManager.Instance.CurrentReplayerState != null)
            {
                ReplayActionInfo parsedInfo = ReplayManager.Instance.ParseEditorState(ReplayManager.Instance.CurrentReplayerState);
                ReplayManager.Instance.ReplayerUIManager.UpdateDescriptionLabel(parsedInfo);
            }

            // if there was a previous state, show all current shape
            if (ReplayManager.Instance._startIdx != -1 && ReplayManager.Instance._startIdx != 0)
            {
                ReplayManager.Instance.ForcePrevStep();
                ReplayManager.Instance.NextStep();
                ReplayManager.Instance.HideAllShapes(true, true);
            }

            if (ReplayManager.Instance.HasNextStep())
            {
                // when the replayer is on the first step of a replay
                // or when the replayer is the initial step of a "cut"-replay, the starter will glow to hint pressing the starter
                if (ReplayManager.Instance.CurrentStep == 0 || (ReplayManager.Instance._startIdx != -1 && ReplayManager.Instance.CurrentStep == ReplayManager.Instance._startIdx + 1))
                {
                    // if the pro-mode timer is on
                    if (SocialManager.Instance.proTrainingTimerOnForUser)
                    {
                        ReplayManager.Instance.ReplayerUIManager.GetLearnUI().timerDisplay.StartTimer(ReplayManager.Instance.learnStartTime, ReplayManager.Instance.TimerExpired);
                    }
                    else
                    {
                        ReplayManager.Instance.ReplayerUIManager.GetLearnUI().timerDisplay.Disable();
                    }

                    // The learn page's next button is pressed automatically only when _startIdx is
                    // -1; a replay started partway waits for the user.
                    if (ReplayManager.Instance._startIdx == -1)
                        ((ReplayLearnUIUnit)ReplayManager.Instance.ReplayerUIManager.replayerUIDictionary[ReplayerUIPage.LearnUI]).OnNextButtonClickListener();
                }
            }
        }
    }
}
