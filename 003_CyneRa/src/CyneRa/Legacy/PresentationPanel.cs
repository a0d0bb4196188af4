/*
 * Runs the side panel that lists the current design's notes in presentation order. Enabling the
 * panel fills the list from the annotations manager, sorted by each note's stored order. Disabling
 * it destroys the list. Adds, deletes and drag reorders write the list position back into each
 * note's order value. The presentation buttons are passed to the annotations manager, which runs
 * the presentation. Audio, microphone and editing calls find the note row by shape ID.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections;
using UnityEngine;
using DataModel;
using CyneRa.Extensions;
using UnityEngine.UI.Extensions.ReorderableList;


namespace CyneRa.Legacy
{
    public class PresentationPanel : MonoBehaviour
    {
        public GameObject canvas;
        public Transform listParent;
        public GameObject uiNotePrefab;
        public MEButtonUGUI addNoteButton;
        public MEButtonUGUI presentButton;
        public MEButtonUGUI stopButton;
        public MEButtonUGUI presentNextButton;
        public MEButtonUGUI presentPreviousButton;
        public GameObject presentFillObject;
        public UnityEngine.UI.Image presentFillImage;
        public GameObject tabBadge;
        public UILabel tabCountLabel;

        /// <summary>
        /// Holds the UINote rows created by this panel, which are also the children of listParent;
        /// lookups by shape ID go through this list.
        /// </summary>
        private List<UINote> _uiNotes = new List<UINote>();

        /// <summary>
        /// Nothing is built unless a shape manager exists and the editor is on; OnDisable still
        /// clears whatever the list holds.
        /// </summary>
        void OnEnable()
        {
            if (ShapeManager.Instance == null || !ShapeManager.Instance.isEditorEnabled)
                return;

            AnnotationsManager.Instance.ShowNotes();

            // Next, previous and stop stay disabled until a presentation starts.
            presentNextButton.SetTheme("disabled");
            presentPreviousButton.SetTheme("disabled");
            stopButton.SetTheme("disabled");
            PopulatePresentationList();
        }

        void OnDisable()
        {
            if (ShapeManager.Instance == null)
                return;
            AnnotationsManager.Instance.HideNotes(false);
            ClearList();
        }

        /// <summary>
        /// Gives the new note the next order value: with three notes listed, it gets orderBy 3 and
        /// goes last.
        /// </summary>
        public void NewNoteAdded(DataModelShape dataModelShape)
        {
            var uiNote = Instantiate(uiNotePrefab, listParent).GetComponent<UINote>();
            dataModelShape.modelBase.orderBy = _uiNotes.Count;
            uiNote.SetData(dataModelShape);
            _uiNotes.Add(uiNote);
            UpdatePresentationButton();
            UpdateBadge();
        }

        public void NoteDeleted(int shapeId)
        {
            foreach (var uiNote in _uiNotes)
            {
                if (uiNote.shapeId == shapeId)
                {
                    // The break right after Remove matters, because carrying on with the foreach
                    // after changing the list would throw.
                    _uiNotes.Remove(uiNote);
                    Destroy(uiNote.gameObject);
                    break;
                }
            }
            UpdatePresentationButton();
            // Renumbers the remaining notes so their order values stay 0..n-1 with no gap.
            StartCoroutine(cUpdateNoteOrder());
        }

        void PopulatePresentationList()
        {
            var dataModelShapes = AnnotationsManager.Instance.GetCurrentAnnotationDataModelShapes();

            // They should be sorted however because the stores them out of order with IDs it can crash when they're sorted later.
            // Work around this and sort before looping

            System.Array.Sort(dataModelShapes, delegate (DataModelShape x, DataModelShape y) {
                return x.modelBase.orderBy.CompareTo(y.modelBase.orderBy);
            });

            for (var i = 0; i < dataModelShapes.Length; i++)
            {
                var uiNote = Instantiate(uiNotePrefab, listParent).GetComponent<UINote>();
                uiNote.SetData(dataModelShapes[i]);
                _uiNotes.Add(uiNote);
            }

            UpdatePresentationButton();
        }

        void ClearList()
        {
            // Walks backwards over every child of listParent and destroys it, including any child
            // that is not a tracked note.
            for (int i = listParent.childCount - 1; i >= 0; i--)
            {
                Destroy(listParent.GetChild(i).gameObject);
            }
            _uiNotes.Clear();
        }
        #region Public-Methods
        //for panel editor panel
        public void ShowMagnetUI()
        {
            // Enables snapping and shows the message popup, whose cancel button turns snapping off
            // again.
            ShapeManager.Instance.DeselectAllShapes();
            Custom.Tool.PopupGenerator.ShowViewPopup("EditorMessagePopup", null);
            ShapeManager.Instance.ToggleSnapping(true);
        }

        public void ToggleNoteVisibility()
        {
            if (AnnotationsManager.Instance.notesVisible)
            {
                AnnotationsManager.Instance.HideNotes(false);
            }
            else
            {
                AnnotationsManager.Instance.ShowNotes();
            }
        }

        /// <summary>
        /// A null note array counts as zero, which hides the badge and leaves the count label as it
        /// was.
        /// </summary>
        public void UpdateBadge(bool show = true)
        {
            var noteCount = AnnotationsManager.Instance.GetCurrentAnnotationDataModelShapes();
            var count = noteCount != null ? noteCount.Length : 0;
            tabBadge.SetActive(show && count > 0);

            if (noteCount != null)
                tabCountLabel.text = count.ToString();
        }

        public void UpdatePresentationButton()
        {
            // Present is enabled when listParent has at least one child.
            string theme = listParent.childCount > 0 ? "play" : "disabled";
            presentButton.SetTheme(theme);
        }

        public void PresentDesign()
        {
            // IDs are read in on-screen child order, so a drag reorder decides the presentation
            // order even before the order values are rewritten.
            var uiNoteIds = new List<int>();
            for (int i = 0; i < listParent.childCount; i++)
            {
                var currentUiNote = listParent.GetChild(i).GetComponent<UINote>();
                uiNoteIds.Add(currentUiNote.shapeId);
            }

            AnnotationsManager.Instance.PresentDesign(uiNoteIds, presentButton, stopButton, presentFillObject, presentFillImage, presentNextButton, presentPreviousButton, _uiNotes);
        }

        public void NextButtonPressed()
        {
            AnnotationsManager.Instance.NextPresentationStepButtonPressed();
        }

        public void PreviousButtonPressed()
        {
            AnnotationsManager.Instance.PreviousPresentationStepButtonPressed();
        }

        public void StopPresentationPressed()
        {
            AnnotationsManager.Instance.EndPresentation(true);
        }

        public void AddAudioClipToNote(int shapeId, AudioClip _audioClip)
        {
            foreach (var uiNote in _uiNotes)
            {
                if (uiNote.shapeId == shapeId)
                {
                    uiNote.audioClip = _audioClip;

                    return;
                }
            }
        }

        public void ShowHideMicrophoneIconInNote(int shapeId, bool show)
        {
            foreach (var uiNote in _uiNotes)
            {
                if (uiNote.shapeId == shapeId)
                {
                    uiNote.ShowHideMicIcon(show);

                    return;
                }
            }
        }

        public void DeleteAudioClipAndFile(int shapeId, string filePath)
        {
            DeleteAudioClip(shapeId);
            DeleteAudioFile(filePath);
        }

        public void DeleteAudioClip(int shapeId)
        {
            foreach (var uiNote in _uiNotes)
            {
                if (uiNote.shapeId == shapeId)
                {
                    uiNote.audioClip = null;

                    return;
                }
            }
        }
        
        public void DeleteAudioFile(string filename)
        {
            // The stored name has no extension: "note1" resolves to note1.wav under the persistent
            // data path, and a missing file is ignored.
            var filePath = System.IO.Path.Combine(Application.persistentDataPath, filename) + ".wav";

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Swaps the note's input field for its editing indicator; FinishedEditingNote swaps them
        /// back.
        /// </summary>
        public void EditingNote(int shapeId)
        {
            foreach (var uiNote in _uiNotes)
            {
                if (uiNote.shapeId == shapeId)
                {
                    uiNote.noteInput.gameObject.SetActive(false);
                    uiNote.editingObject.SetActive(true);

                    return;
                }
            }
        }

        public void FinishedEditingNote(int shapeId)
        {
            foreach (var uiNote in _uiNotes)
            {
                if (uiNote.shapeId == shapeId)
                {
                    uiNote.editingObject.SetActive(false);
                    uiNote.noteInput.gameObject.SetActive(true);

                    return;
                }
            }
        }



        /// <summary>
        /// Called by the reorderable list when a row is dropped.
        /// </summary>
        public void OnUINotesListReorder(ReorderableListEventStruct item)
        {
            StartCoroutine(cUpdateNoteOrder());
        }

        IEnumerator cUpdateNoteOrder()
        {
            //Give the UI a moment to catchup
            yield return null;
            // A dropped row's child index becomes its order value: moving the last of three rows
            // to the top gives it 0, and the other two 1 and 2.
            for (int i = 0; i < listParent.childCount; i++)
            {
                var note = listParent.GetChild(i).GetComponent<UINote>().GetNoteData();
                if (i != note.orderBy)
                {
                    note.orderBy = i;
                }
            }
        }

        #endregion

    }
}
