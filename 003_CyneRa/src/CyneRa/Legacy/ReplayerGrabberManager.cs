/*
 * Drives replay playback from UI actions: showing the replay page, play and pause, camera spin,
 * reset and jumping to a given step. Each method reads or writes flags on the shared ReplayManager
 * singleton and then mirrors the new state onto the ReplayerUIManager buttons. Nothing is stored
 * in this component, so callers can call the methods in any order. Admin mode changes what opening
 * the page does: an admin's running replay is paused, while for anyone else a stopped replay is
 * started.
 */
using HighlightPlus;
using TMPro;
using UnityEngine;
using DataModel;
using SpaceGraphicsToolkit;

namespace CyneRa.Legacy
{
    public class ReplayerGrabberManager : MonoBehaviour
    {
        public int setTo;
        public void InitReplayerGrabber()
        {
            // The replay page is shown before the play state is changed, so the play and pause
            // button that ToggleReplay updates belongs to the visible page.
            ReplayManager.Instance.ReplayerUIManager.SetReplayerUIPage(ReplayerUIPage.ReplayUI, true);
            
            // if the UI was adminmode and was playing, pause it
            if (ReplayManager.Instance.adminMode && ReplayManager.Instance.IsPlaying)
            {
                // In admin mode only a running replay is affected; an admin whose replay is
                // stopped keeps it stopped.
                ToggleReplay();
                return;
            }

            // if the UI is not in admin mode, and isn't playing, start playing
            if (!ReplayManager.Instance.adminMode && !ReplayManager.Instance.IsPlaying)
            {
                // For anyone else a replay that is already running is left running, and a stopped
                // one is started through ToggleReplay so the button is updated as well.
                ToggleReplay();
            }
        }
        
        /// <summary>
        /// Only sets the flag; unlike ToggleReplay it neither resets at the end nor updates the
        /// play and pause button.
        /// </summary>
        public void SetPlayPauseReplayer(bool to)
        {
            ReplayManager.Instance.IsPlaying = to;
        }

        public void ToggleReplay()
        {
            ReplayManager.Instance.IsPlaying = !ReplayManager.Instance.IsPlaying;

            // Turning play on with no step left would have nothing to play, so the replayer is
            // reset first; pausing never resets.
            if (ReplayManager.Instance.IsPlaying && !ReplayManager.Instance.HasNextStep())
            {
                ResetReplayer();
            }
            ReplayManager.Instance.ReplayerUIManager.SetPlayPauseButton(ReplayManager.Instance.IsPlaying);
        }

        public void ToggleSpin()
        {
            ReplayManager.Instance.isSpinEnabled = !ReplayManager.Instance.isSpinEnabled;
            
            if (ReplayManager.Instance.isSpinEnabled)
            {
                ReplayManager.Instance.EditorShapeCamOrbit.ActivateConstantRotation();
            }
            else
            {
                ReplayManager.Instance.EditorShapeCamOrbit.StopConstantRotation();
            }
            
            ReplayManager.Instance.ReplayerUIManager.SetSpinButton(ReplayManager.Instance.isSpinEnabled);
        }

        /// <summary>
        /// Reapplies the current spin flag to the camera orbit and button without flipping it,
        /// whereas ToggleSpin inverts the flag first.
        /// </summary>
        public void SetSpin()
        {
            if (ReplayManager.Instance.isSpinEnabled)
            {
                ReplayManager.Instance.EditorShapeCamOrbit.ActivateConstantRotation();
            }
            else
            {
                ReplayManager.Instance.EditorShapeCamOrbit.StopConstantRotation();
            }
            ReplayManager.Instance.ReplayerUIManager.SetSpinButton(ReplayManager.Instance.isSpinEnabled);
        }

        public void ResetReplayer()
        {
            ReplayManager.Instance.ResetReplayer();
        }

        public void SetReplayerStepTo(int stepIndex)
        {
            // set the player to not playing
            ReplayManager.Instance.IsPlaying = false;
            // Playback is paused and the button updated even when stepIndex is out of range and no
            // stepping follows.
            ReplayManager.Instance.ReplayerUIManager.SetPlayPauseButton(ReplayManager.Instance.IsPlaying);
            
            // Both ends are inclusive, so stepIndex may equal TotalReplayerStep; any other value
            // leaves the current step unchanged.
            if (stepIndex >= 0 && stepIndex <= ReplayManager.Instance.TotalReplayerStep)
            {
                // positive if the given step index is smaller than the current step
                int stepDifference = ReplayManager.Instance.CurrentStep - stepIndex;
                // The target is reached one step at a time. For example, current step 5 and target
                // 2 give a difference of 3 and three PrevStep calls, while target 7 gives -2 and
                // two NextStep calls.
                if (stepDifference > 0)
                {
                    for (int i = 0 ; i < stepDifference; i++)
                    {
                        // go backwards
                        ReplayManager.Instance.PrevStep(false, false, false);
                    }
                }
                else if (stepDifference < 0)
                {
                    for (int i = 0; i < Mathf.Abs(stepDifference); i++)
                    {
                        // go forwards
                        ReplayManager.Instance.NextStep(false);
                    }
                }
            }
        }
    }
}
