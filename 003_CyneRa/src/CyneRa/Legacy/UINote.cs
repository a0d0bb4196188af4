/*
 * Shows one note in the presentation list: its colour, its text or a localised hint, an optional
 * audio clip and a progress fill for the presentation step. SetData binds the row to a note's
 * model and takes any recorded clip from the matching world note. Every frame, Update puts the
 * saved text back in the input and picks the font and alignment from Arabic content.
 * StartProgress, PauseProgress, ResumeProgress and StopProgress drive the fill tween and start the
 * clip.
 */
using System.Linq;
using ArabicSupport;
using DataModel;
using DG.Tweening;
using CyneRa.Extensions;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    public class UINote : MonoBehaviour
    {

        [SerializeField] private GameObject microphoneIcon;
        public Image fleshImage;
        public TMP_Text noteHeader;
        public TMP_InputField noteInput;
        public GameObject isRunningObject;
        public Image isRunningFillImage;
        public GameObject editingObject;
        public int shapeId;
        public AudioClip audioClip;

        /// <summary>
        /// The note's model; GetNoteData hands this same object to the panel, which writes orderBy
        /// into it.
        /// </summary>
        private DataModelShapeBase _noteData;
        private Color _colour;
        private Tweener _progressTweener;
        /// <summary>
        /// Set once the caret is found, so the deep child search stops after it succeeds.
        /// </summary>
        private bool _caretRaycastCleared;

        private TMP_FontAsset originalFontAsset;

        /// <summary>
        /// The field's own font is kept so it can be put back after Arabic text is removed.
        /// </summary>
        void Awake()
        {
            originalFontAsset = noteInput.fontAsset;
        }

        public void SetData(DataModelShape dataModelShape)
        {
            shapeId = dataModelShape.modelBase.shapeID;
            _noteData = dataModelShape.modelBase;
            // The row's colour comes from the first keyframe's primary colour, so the note needs
            // at least one keyframe.
            _colour = dataModelShape.modelBase.keyframes[0].colorPrimary.SerializableColorToColor32();
            fleshImage.color = _colour;

            // Only school users get clips; the scan goes through every shape on the canvas for the
            // annotation whose world note has this shape ID and a clip.
            if (UserSettings.Instance.IsSchoolUser)
            {
                //AudioClips are stored in the UIWorldNote so assign them here
                foreach (var shape in ShapeManager.Instance.shapeCanvas.ShapesDict)
                {
                    var shapePiece = shape.Value;
                    var viewShape = shapePiece.GetComponent<ViewShape>();

                    if (viewShape != null && viewShape.dataModelShape.modelBase.isAnnotation)
                    {
                        var note = shapePiece.GetComponent<NoteShape>();
                        if (note != null && note.uIWorldNote != null && note.uIWorldNote.audioClip != null && note.uIWorldNote.ShapeID == shapeId)
                        {
                            audioClip = note.uIWorldNote.audioClip;
                            ShowHideMicIcon(true);
                        }
                    }
                }
            }

            string defaultText = LanguageManager.Instance.GetTextValue(KeyReference.Instance.finish_adding_a_note);
            noteInput.text = string.IsNullOrEmpty(_noteData.text) ? defaultText : _noteData.text;
            // Right alignment is used when the text contains any Arabic character, left alignment
            // otherwise.
            noteInput.textComponent.alignment = noteInput.text.Count() > 0 && ArabicFixer.HasArabicCharacters(noteInput.text) ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
        }

        public void Update()
        {
            // Move raycast disable out of CP since it's also used in the A3 editor.
            if (!_caretRaycastCleared) {
                // The caret is only found once it exists under the input, which can be some frames
                // after this row is created.
                Transform caret = noteInput.transform.FindDeepChild("Caret");
                if (caret != null) {
                    caret.GetComponent<TMP_SelectionCaret >().raycastTarget = false;
                    _caretRaycastCleared = true;
                }
            }
            
            // Switches fonts each frame, so the input shows the Arabic font as soon as Arabic
            // appears and goes back to the original font when it is gone.
            if (ArabicFixer.HasArabicCharacters(noteInput.text))
            {
                noteInput.fontAsset = FontManager.instance.ArabicTMPFont;
            }
            else
            {
                noteInput.fontAsset = originalFontAsset;
            }
            // Every frame the input is set back to the saved text (or the hint when it is empty), so
            // only changes written to the model stay.
            string shownText = string.IsNullOrEmpty(_noteData.text) ? LanguageManager.Instance.GetTextValue(KeyReference.Instance.finish_adding_a_note) : _noteData.text;
            if(noteInput.text != shownText)
            {
                noteInput.text = shownText; 
            }
            noteInput.textComponent.alignment = noteInput.text.Count() > 0 && ArabicFixer.HasArabicCharacters(noteInput.text) ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
        }

        public void Select()
        {
            AnnotationsManager.Instance.MoveCameraToNote(shapeId, AnnotationsManager.Instance.OnCameraMoveToNoteComplete);
        }

        public void StartProgress(float duration)
        {
            isRunningFillImage.fillAmount = 0;
            isRunningObject.SetActive(true);

            PlayAudio();

            // The fill rises linearly from 0 to 1; for a 4 s step it is at 0.5 after 2 s, and then
            // FillComplete hides the progress object.
            _progressTweener = DOVirtual.Float(0, 1, duration, UpdateFillAmount).SetEase(Ease.Linear).OnComplete(FillComplete);
        }
        
        private void PlayAudio()
        {
            // The clip plays on the home scene camera's AudioSource, 0.5 s after the current audio
            // DSP time, and not at all when audio is banned.
            if (audioClip && !SocialManager.Instance.banAudio){
                ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>().clip = audioClip;
                ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>().PlayScheduled(AudioSettings.dspTime + 0.5f);
            }
        }

        public void PauseProgress()
        {
            // Null when no progress has started or after StopProgress, so these calls do nothing
            // then.
            _progressTweener?.Pause();
        }

        public void ResumeProgress()
        {
            _progressTweener?.Play();
        }

        void UpdateFillAmount(float value)
        {
            isRunningFillImage.fillAmount = value;
        }

        void FillComplete()
        {
            isRunningObject.SetActive(false);
        }

        /// <summary>
        /// The tween is killed and dropped, so later pause or resume calls do nothing until
        /// StartProgress runs again.
        /// </summary>
        public void StopProgress()
        {
            _progressTweener?.Kill();
            _progressTweener = null;

            isRunningObject.SetActive(false);
        }

        public DataModelShapeBase GetNoteData()
        {
            return _noteData;
        }

        public void ShowHideMicIcon(bool show)
        {
            // While audio is banned the icon is left as it is, whatever is requested.
            if(!SocialManager.Instance.banAudio){
                microphoneIcon.SetActive(show);
            }
        }
    }
}
