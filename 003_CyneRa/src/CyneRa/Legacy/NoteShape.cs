/*
 * Drives the world-space note attached to an annotation shape. It shows and hides the note with
 * scale tweens, or does so instantly. It chooses which edit buttons to show from the design's edit
 * rights, presentation mode and note ownership, and it passes typewriter control to the note.
 * While a presentation runs, the end of the show tween starts the typing.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


namespace CyneRa.Legacy
{
    public class NoteShape : MonoBehaviour
    {
        public UIWorldNote uIWorldNote;
        public float showDuration = .33f;
        public float hideDuration = .22f;
        public float xDelay = .13f;

        public enum NoteEditableState
        {
            Unset,
            NoEditing,
            DeleteOnly,
            AllEditable
        }

        /// <summary>
        /// Starts as Unset, which UpdateEditableState never picks, so the first call always applies
        /// the buttons.
        /// </summary>
        public NoteEditableState _editableState;

        /// <summary>
        /// Any running tween is stopped first, so a hide that is still in progress cannot shrink
        /// the note again.
        /// </summary>
        public void ShowNote()
        {
            uIWorldNote.scaleTransform.transform.DOKill();

            if (!uIWorldNote.gameObject.activeSelf)
            {
                // An inactive note starts at zero width and height, so it grows out of nothing
                // instead of popping in at full size.
                uIWorldNote.scaleTransform.transform.localScale = new Vector3(0, 0, 1);
                uIWorldNote.gameObject.SetActive(true);
            }

            UpdateEditableState();

            if (AnnotationsManager.Instance.isPresenting)
            {
                // The label is emptied so the typewriter started from StartTyping writes the text
                // from the start.
                uIWorldNote.noteLabel.text = string.Empty;
            }

            // Height grows first and width follows after xDelay; with the defaults, typing starts
            // at 0.33 s and the width finishes at 0.46 s.
            uIWorldNote.scaleTransform.transform.DOScaleY(1, showDuration).SetEase(Ease.OutBack).OnComplete(StartTyping);
            uIWorldNote.scaleTransform.transform.DOScaleX(1, showDuration).SetEase(Ease.OutBack).SetDelay(xDelay);
        }

        public void UpdateEditableState()
        {
            // Presenting or a design that is not editable gives NoEditing; otherwise another
            // user's note gives DeleteOnly and the user's own note gives AllEditable.
            var desired = NoteEditableState.Unset;
            bool isOwnedNote = uIWorldNote.viewShape.dataModelShape.modelBase.userID == SocialManager.Instance.m_nUserID;
            if (!DesignManager.Instance.ShouldBeEditable() || AnnotationsManager.Instance.isPresenting)
            {
                desired = NoteEditableState.NoEditing;
            }
            else if (!isOwnedNote)
            {
                desired = NoteEditableState.DeleteOnly;
            }
            else
            {
                desired = NoteEditableState.AllEditable;
            }

            if (desired == _editableState)
            {
                return;
            } //Don't update if no need...

            foreach (GameObject button in uIWorldNote.editButtons)
            {
                // In DeleteOnly only the delete button stays visible; AllEditable shows every edit
                // button.
                var active = desired == NoteEditableState.AllEditable
                 || (desired == NoteEditableState.DeleteOnly && button == uIWorldNote.deleteButton);
                if (button == uIWorldNote.recAudioButton.gameObject)
                {
                    // The record button also needs audio to be allowed, no running presentation,
                    // and a school user.
                    active &= !SocialManager.Instance.banAudio && !AnnotationsManager.Instance.isPresenting && UserSettings.Instance.IsSchoolUser;
                }
                button.SetActive(active);
            }
            uIWorldNote.noteInput.interactable = desired == NoteEditableState.AllEditable;
            _editableState = desired;
        }

        /// <summary>
        /// Adds the text's typing time, the pause after the text is complete and the camera tween
        /// time, giving the full length of one presentation step.
        /// </summary>
        public float GetTypewriterTime()
        {
            return uIWorldNote.typewriter.GetTotalWaitTime(uIWorldNote.viewShape.dataModelShape.modelBase.text) + AnnotationsManager.Instance.delayOnCompleteText + ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().tweenTime;
        }

        public float GetTypewriterTimeWithoutDelays()
        {
            return uIWorldNote.typewriter.GetTotalWaitTime(uIWorldNote.viewShape.dataModelShape.modelBase.text);
        }

        public void StartTyping()
        {
            if (AnnotationsManager.Instance.isPresenting)
            {
                uIWorldNote.PresentText();
            }
        }

        public void PauseTypewriter()
        {
            uIWorldNote.typewriter.StopShowingText();
        }

        public void ResumeTypewriter()
        {
            uIWorldNote.typewriter.StartShowingText();
        }

        public void SkipTypewriter()
        {
            uIWorldNote.typewriter.SkipTypewriter();
        }

        public void ShowNoteInstant()
        {
            uIWorldNote.scaleTransform.transform.localScale = Vector3.one;
            uIWorldNote.UpdatePosition();
            uIWorldNote.gameObject.SetActive(true);
        }

        public void HideNoteInstant()
        {
            // Hiding is skipped while audio is recording, so the recording controls stay on
            // screen.
            if (uIWorldNote.IsRecordingAudio) return;
            uIWorldNote.gameObject.SetActive(false);
        }

        public void HideNote()
        {
            if (uIWorldNote.IsRecordingAudio) return;

            // A stop-recording press skips exactly one hide and clears the flag so the next hide
            // goes ahead.
            if (uIWorldNote.buttonStopRecPressed)
            {
                uIWorldNote.buttonStopRecPressed = false;
                return;
            }

            uIWorldNote.scaleTransform.transform.DOKill();
            // The note shrinks to zero but stays active; HideNoteInstant and DisableNote
            // deactivate it.
            uIWorldNote.scaleTransform.transform.DOScaleY(0, showDuration).SetEase(Ease.OutQuad);
            uIWorldNote.scaleTransform.transform.DOScaleX(0, showDuration).SetEase(Ease.OutQuad).SetDelay(xDelay);
        }

        /// <summary>
        /// Stops tweens before deactivating, so a pending show cannot finish on a hidden object.
        /// </summary>
        public void DisableNote()
        {
            uIWorldNote.scaleTransform.transform.DOKill();
            uIWorldNote.gameObject.SetActive(false);
        }
    }
}
