/*
 * Main replay control bar. It wires the buttons and sliders to ReplayManager and its grabber
 * manager, and maps a speed slider to a step time multiplier. It keeps a progress slider in step
 * with playback, and dragging that slider seeks to a step. The admin buttons insert special steps,
 * comments or splits. Each of these first pauses a playing replay through ToggleReplay, so the
 * change lands on the step where playback stopped.
 */
using DG.Tweening;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReplayUIUnit : ReplayUIBase
    {
        public UIWidget replayWidget;
        public MEButton playPauseButton;
        public MEButton spinButton;
        public UISlider replaySlider;
        public UIButton speedButton;
        public UISlider speedSlider;
        public GameObject speedPopup;
        public GameObject adminButtons;

        public UIButton resetViewButton;
        public UIButton updateViewButton;
        public UIButton addCommentButton;
        public UIButton addColourChangeButton;
        public UIButton setStartButton;
        public UIButton saveButton;
        public UIButton deselectShapesButton;
        public UIButton closeShapeMenuButton;
        public UIButton deleteStepButton;
        public UIButton removeCommentHighlightButton;
        public UIButton nextStepButton;
        public UIButton previousStepButton;

        public UILabel usernameLabel;

        public override void InitUI()
        {
            // EventDelegate.Set replaces any delegates already on the list, so calling InitUI
            // again does not stack handlers.
            EventDelegate.Set(playPauseButton.button.onClick, ToggleReplay);
            EventDelegate.Set(spinButton.button.onClick, ToggleSpin);
            EventDelegate.Set(addCommentButton.onClick, AddComment);
            EventDelegate.Set(setStartButton.onClick, AddSplit);
            EventDelegate.Set(saveButton.onClick, SaveAdvancedTutorial);
            EventDelegate.Set(resetViewButton.onClick, ReplayManager.Instance.SetCameraToAuthorView);
            EventDelegate.Set(updateViewButton.onClick, ReplayManager.Instance.UpdateViewPoint);
            EventDelegate.Set(deleteStepButton.onClick, ReplayManager.Instance.DeleteCurrentStep);
            EventDelegate.Set(addColourChangeButton.onClick, AddChangeColourStep);
            EventDelegate.Set(deselectShapesButton.onClick, AddDeselectShapesStep);
            EventDelegate.Set(closeShapeMenuButton.onClick, AddCloseShapeMenuStep);
            EventDelegate.Set(removeCommentHighlightButton.onClick, RemoveCommentHighlight);
            EventDelegate.Set(nextStepButton.onClick, NextStep);
            EventDelegate.Set(previousStepButton.onClick, PreviousStep);

            // Removing the handler before adding it keeps exactly one subscription on the slider
            // if InitUI runs more than once.
            speedSlider.onDragFinished -= UpdateSpeedSlider;
            speedSlider.onDragFinished += UpdateSpeedSlider;
            // Sets the slider from the current multiplier with the inverse mapping, so the slider
            // opens at the current speed.
            speedSlider.value = GetSpeedSliderValue(ReplayManager.Instance.StepTimeMultiplier);

            EventDelegate.Set(replaySlider.onChange, ReplaySliderOnChange);
            replaySlider.onDragFinished -= ReplaySliderSetStepIndex;
            replaySlider.onDragFinished += ReplaySliderSetStepIndex;
            replaySlider.value = 0;

            // Only an admin-mode replay with spin enabled toggles spin here. Every other case
            // calls SetSpin.
            if (ReplayManager.Instance.adminMode && ReplayManager.Instance.isSpinEnabled)
            {
                ReplayManager.Instance.ReplayerGrabberManager.ToggleSpin();
            }
            else
            {
                ReplayManager.Instance.ReplayerGrabberManager.SetSpin();
            }

            replayWidget.SetAnchor(ReferenceManagerStart.Instance.otherUICamera.gameObject, 0, 1, 0, 1);

            // The admin buttons need both an admin user and admin mode.
            adminButtons.SetActive(SocialManager.Instance.isAdmin && ReplayManager.Instance.adminMode);
        }

        public override void SetDisplay(bool to)
        {
            replayWidget.gameObject.SetActive(to);
        }

        /// <summary>
        /// Maps slider 0..1 to a multiplier from 2.1 down to 0.1. For example, 0 gives 2.1, 0.25
        /// gives 2.1 - 2*0.5 = 1.1, and 1 gives 0.1. Moving the slider right lowers the multiplier.
        /// </summary>
        public static float GetStepTimeMultiplier(float sliderValue)
        {
            return 2.1f - 2f * Mathf.Sqrt(sliderValue);
        }

        /// <summary>
        /// Inverse of GetStepTimeMultiplier for multipliers from 0.1 to 2.1. For example, 1.1 gives
        /// a = 0.5*(2.1-1.1) = 0.5, and squaring that returns 0.25.
        /// </summary>
        public static float GetSpeedSliderValue(float stepTimeMultiplier)
        {
            float a = (0.5f * (2.1f - stepTimeMultiplier));
            return a * a;
        }

        public void UpdateUsername(string username)
        {
            usernameLabel.text = username;
        }

        /// <summary>
        /// Runs only on drag finish, so the multiplier changes and one analytics event is logged
        /// per drag.
        /// </summary>
        public void UpdateSpeedSlider()
        {
            ReplayManager.Instance.StepTimeMultiplier = GetStepTimeMultiplier(speedSlider.value);
            AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) + ":Button:SpeedSlider", speedSlider.value);
        }

        public void ToggleReplay()
        {
            ReplayManager.Instance.ReplayerGrabberManager.ToggleReplay();
            AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) + ":Button:ReplayToggle", -1);
        }

        public void ToggleSpin()
        {
            ReplayManager.Instance.ReplayerGrabberManager.ToggleSpin();
            AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) + ":Button:ReplaySpin", -1);
        }

        /// <summary>
        /// Places the slider at the time played so far, capped at the end of the current step. For
        /// example, with StepTime 2, CurrentStep 3, AnimationTime 0.5 and 10 steps, the time is 6 +
        /// 0.5 = 6.5 against a total of 20, giving 0.325. If AnimationTime were 3, the time would
        /// clamp to 8 and give 0.4.
        /// </summary>
        public void UpdateReplaySlider()
        {
            var previousStepEnd = ReplayManager.Instance.CurrentStep * ReplayManager.Instance.StepTime;
            var currentStepEnd = (ReplayManager.Instance.CurrentStep + 1) * ReplayManager.Instance.StepTime;
            var total = ReplayManager.Instance.TotalReplayerStep * ReplayManager.Instance.StepTime;

            currentStepEnd = Mathf.Clamp(currentStepEnd, 0, total);
            var animationTime = previousStepEnd + ReplayManager.Instance.AnimationTime;
            animationTime = Mathf.Clamp(animationTime, 0, currentStepEnd);
            // A TotalReplayerStep of 0 makes total 0, so the slider stays at the start.
            replaySlider.value = total > 0f ? animationTime / total : 0f;
        }

        /// <summary>
        /// Seeks only while the user drags. Values set by UpdateReplaySlider also raise onChange,
        /// but they do not trigger a seek.
        /// </summary>
        public void ReplaySliderOnChange()
        {
            if (replaySlider.isDragged)
            {
                ReplaySliderSetStepIndex();
            }
        }

        /// <summary>
        /// Turns the slider value into the nearest step index. For example, 10 steps at 0.34 gives
        /// 3. It also clears watchedFromBeginning because playback was skipped.
        /// </summary>
        public void ReplaySliderSetStepIndex()
        {
            int stepIndex = Mathf.RoundToInt(ReplayManager.Instance.TotalReplayerStep * replaySlider.value);
            ReplayManager.Instance.ReplayerGrabberManager.SetReplayerStepTo(stepIndex);
            ReplayManager.Instance.watchedFromBeginning = false;
        }

        void ToggleSpeedPopup()
        {
            speedPopup.SetActive(!speedPopup.activeSelf);
        }

        /// <summary>
        /// Pausing through ToggleReplay also logs a ReplayToggle analytics event before the comment
        /// popup opens.
        /// </summary>
        void AddComment()
        {
            if (ReplayManager.Instance.IsPlaying)
            {
                ToggleReplay();
            }

            PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.ReplayComment, PopupType.message);
        }

        void AddSplit()
        {
            if (ReplayManager.Instance.IsPlaying)
            {
                ToggleReplay();
            }

            ReplayManager.Instance.InsertReplayStep(UndoRedoType.ReplaySplit, string.Empty);
        }

        void SaveAdvancedTutorial()
        {
            PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.SetChallengeInfo, PopupType.message);
        }

        void AddChangeColourStep()
        {
            if (ReplayManager.Instance.IsPlaying)
            {
                ToggleReplay();
            }

            ReplayManager.Instance.InsertColourReplayStep();
        }

        void AddDeselectShapesStep()
        {
            if (ReplayManager.Instance.IsPlaying)
            {
                ToggleReplay();
            }

            ReplayManager.Instance.InsertReplayStep(UndoRedoType.DeselectShapes, string.Empty);
        }

        void AddCloseShapeMenuStep()
        {
            if (ReplayManager.Instance.IsPlaying)
            {
                ToggleReplay();
            }

            ReplayManager.Instance.InsertReplayStep(UndoRedoType.CloseShapeMenu, string.Empty);
        }

        void RemoveCommentHighlight()
        {
            if (ReplayManager.Instance.IsPlaying)
            {
                ToggleReplay();
            }

            ReplayManager.Instance.ClearCommentCameraData();
        }


        /// <summary>
        /// Moves one step forward, then refreshes the slider and puts the camera back on the
        /// author's view.
        /// </summary>
        void NextStep()
        {
            ReplayManager.Instance.ReplayerGrabberManager.SetReplayerStepTo(ReplayManager.Instance.CurrentStep + 1);
            UpdateReplaySlider();
            ReplayManager.Instance.SetCameraToAuthorView();
        }

        void PreviousStep()
        {
            ReplayManager.Instance.ReplayerGrabberManager.SetReplayerStepTo(ReplayManager.Instance.CurrentStep - 1);
            UpdateReplaySlider();
            ReplayManager.Instance.SetCameraToAuthorView();
        }
    }
}
