using System;
using System.Collections;
using System.IO;
using System.Linq;

using ArabicSupport;
using DG.Tweening;
using DarkTonic.MasterAudio;
using CyneRa.Legacy.OldPlanet;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Speech-bubble note attached to a shape. It holds the note's text, edits it and records,
    /// loads, normalises and plays its audio. File paths derive from the design UID and the shape
    /// id, so those must be set before any audio work.
    /// </summary>
    public class UIWorldNote : MonoBehaviour
    {
        public Canvas canvas;
        public Transform scaleTransform;
        public TMPResizer bubbleResizer;
        public TMPro.TextMeshProUGUI usernameLabel;
        public TMPro.TextMeshProUGUI noteLabel;
        private TMPro.TMP_FontAsset originalFontAsset;
        public Febucci.UI.TextAnimatorPlayer typewriter;
        public MEButtonUGUI faceCameraButton;
        public MEButtonUGUI editTextButton;
        public GameObject recAudioButton;

        private DateTime startRecTime;

        public string DesignUID { get { return designUID; } }
        public int ShapeID { get { return shapeID; } }
        public string AudioID { get { return audioID; } }
        public string FullFilePath { get { return fullFilePath; } }

        /// <summary>
        /// The effective limit is the larger of this and the typewriter time (see GetMaxTime), so a
        /// long text allows a longer recording than this value.
        /// </summary>
        [SerializeField] private float maxRecordingTime = 30; // maximum recording time allowed (seconds)

        private int shapeID = -1; // id of the note in the design
        private string audioID = ""; // name of file of the note's audio file (used as both a Resource file and AWS file)
        private string fullFilePath = ""; // full path of where the audio file is saved after recording (inc the extension)
        private string designUID = ""; // UID of the design this note is in
        private string url = ""; // url path if loading audio file from server

        #region OLD STUFF

        public GameObject[] backFaces;
        public GameObject[] editButtons;
        public GameObject deleteButton;
        public TMPro.TMP_InputField noteInput;

        private Vector3 _rotationOffset = new Vector3(-90, 0, 0);
        private Transform _target;
        private GameObject _shapeObject;
        private bool _backFacesVisible;
        public bool IsRecordingAudio { get { return isRecordingAudio; } } // returns whether this note is recording audio
        public ViewShape viewShape; // public so the MicrophoneInExcessDialog can set UIWorldNote.ViewShape
        public AudioClip audioClip;
        public float clipDuration;
        private bool isRecordingAudio;

        public bool isClipUploadedToServer; // set to true when audio clip has been uploaded AWS

        #endregion

        #region RECORDING

        [SerializeField]
        private GameObject startRecordIcon;
        [SerializeField]
        private GameObject stopRecordIcon;
        [SerializeField]
        private Image backgroundRecButton;

        [SerializeField]
        private Image noteFillImage;
        [SerializeField]
        private GameObject noteTailFillObject;
        [SerializeField]
        private GameObject noteTailWhiteObject;

        private Tweener _recProgressTweener;

        #endregion

        #region CAMPAIGN

        public bool buttonStopRecPressed = false;

        #endregion

        private void Awake()
        {
            noteInput.onSelect.AddListener(SwitchToDoneIcon);
            noteInput.onDeselect.AddListener(SwitchToEditIcon);
            noteInput.onSubmit.AddListener(SwitchToEditIcon);

            // Captured before any Arabic text swaps the label font, so UpdateNoteLabel can restore
            // the Latin font afterwards.
            originalFontAsset = noteInput.fontAsset;
        }

        private void Start()
        {
            // Runs again on every SetNoteData call. SetNoteData must have set viewShape before
            // Start, or this dereferences null.
            InitValues();

            UpdateRecordingAvailability();
        }

        private void OnEnable()
        {
            // hide edit note and audio recording buttons when in a replay
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
            {
                HideEditButtons();
            }
        }

        public void OnHide()
        {
            if (isRecordingAudio)
            {
                ToggleRecordingAudio();
            }
        }

        private void Update()
        {
            // follow the target
            if (_target != null && _target.gameObject.activeSelf)
            {
                UpdatePosition();
            }

            // A dot product of zero or less means the note's forward points away from the camera's
            // forward, so the back faces are shown. For example, a note facing the camera gives -1
            // and shows them.
            float dotProduct = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, transform.forward);
            ToggleBackfaces(dotProduct <= 0);


            // stop recording automatically once the maximum time is reached
            if (isRecordingAudio)
            {
                // This uses the same limit as the fill tween in ShowRecordUI, so the auto-stop and
                // the full progress bar line up.
                float t = GetMaxTime();
                if (DateTime.Now.Subtract(startRecTime) >= TimeSpan.FromSeconds(t))
                {
                    // Passing false keeps the shape's selection unchanged and leaves
                    // buttonStopRecPressed false, telling an automatic stop apart from a user
                    // press.
                    ToggleRecordingAudio(false);
                }
            }
        }

        /// <summary>
        /// Returns max(maxRecordingTime, typewriter time). With a 30 s limit and 42 s of typing,
        /// the result is 42.
        /// </summary>
        private float GetMaxTime()
        {
            float tt = viewShape.noteShape.GetTypewriterTime();
            if (maxRecordingTime > tt)
            {
                return maxRecordingTime;
            }
            else
            {
                return tt;
            }
        }

        /// <summary>
        /// Needs viewShape set. If designUID stays empty, audioID and fullFilePath keep their
        /// previous values and only an error is logged.
        /// </summary>
        private void InitValues()
        {
            // Get the design's UID using the shape's id (should exist, however do a check to be safe just incase)
            if (ReplayManager.Instance.ShapeIsFromLearnCanvas(this.viewShape))
            {
                designUID = ReplayManager.Instance.ReplayerShapeCanvas.designDisplay.displayedDesign.globalUID;
            }
            else if (ShapeManager.Instance.GetDesign() != null)
            {
                designUID = ShapeManager.Instance.GetDesign().globalUID;
            }

            shapeID = viewShape.dataModelShape.modelBase.shapeID;

            // setting the audio file paths by using the UID and shape id of the shape that contains this note - WARNING: the name of this file HAS to match previously recorded file names of older notes!
            if (!string.IsNullOrEmpty(designUID))
            {
                // The path is the first three characters of the UID, then the UID, then the shape
                // id. A UID of "abc123" and shape 7 give "abc/abc123/7". A UID shorter than 3
                // characters throws here.
                string fileName = designUID.Substring(0, 3) + "/" + designUID + "/" + shapeID;
                // A stored audioID takes priority, so notes whose id was saved under an older
                // scheme keep pointing at their existing files.
                audioID = (string.IsNullOrEmpty(viewShape.dataModelShape.modelBase.audioID)) ? fileName : viewShape.dataModelShape.modelBase.audioID; // fix to avoid breaking previous designs
                // This path is relative and has no extension. Callers combine it with
                // persistentDataPath and append ".ogg" or ".wav".
                fullFilePath = "AudioFiles/" + audioID;
            }
            else
            {
                Debug.LogError("DesignUID not found in UIWorldNote for shape " + viewShape.gameObject.name);
            }
        }

        private void SwitchToEditIcon(string s)
        {
            editTextButton.SetTheme("edit");

            ReferenceManagerStart.Instance.presentationPanel.FinishedEditingNote(viewShape.dataModelShape.modelBase.shapeID);
        }

        private void SwitchToDoneIcon(string s)
        {
            editTextButton.SetTheme("done");
            ReferenceManagerStart.Instance.presentationPanel.EditingNote(viewShape.dataModelShape.modelBase.shapeID);
        }

        public void UpdatePosition()
        {
            if (_target == null)
            {
                return;
            }

            transform.position = _target.position;
            // The -90° X offset is applied in the target's local frame after its rotation.
            // Changing the multiplication order would rotate about world X instead.
            transform.rotation = _target.rotation * Quaternion.Euler(_rotationOffset);
        }

        public void SetNoteData(GameObject shapeObject, ViewShape viewShape)
        {
            this.viewShape = viewShape;

            _shapeObject = shapeObject;
            usernameLabel.text = this.viewShape.dataModelShape.modelBase.username;
            // Null text becomes empty, so noteInput and later Trim/Count calls never see null.
            noteLabel.text = string.IsNullOrEmpty(this.viewShape.dataModelShape.modelBase.text) ? string.Empty : this.viewShape.dataModelShape.modelBase.text;
            noteInput.text = noteLabel.text;
            isClipUploadedToServer = viewShape.dataModelShape.modelBase.isAudioUploaded;

            InitValues();

            faceCameraButton.SetTheme(this.viewShape.dataModelShape.modelBase.facesCamera ? "faceCamera" : "default");
        }

        public void SetAudioClip(AudioClip clip)
        {
            audioClip = clip;
            // Writes to the relative fullFilePath, which must already be set by InitValues. The
            // file is saved before the mic icon refreshes.
            SavWav.Save(fullFilePath, clip, false);

            UpdateRecordingAvailability();
        }

        private void GetAudioClip()
        {
            string fullPath = Path.Combine(Application.persistentDataPath, FullFilePath);
            string oggFile = fullPath + ".ogg";  // use .ogg if possible
            string wavFile = fullPath + ".wav";    // otherwise use .wav

            // .ogg wins whenever it exists. A .wav left beside it is deleted, so later loads take
            // one path only.
            if (File.Exists(oggFile))
            {
                StartCoroutine(GetOggFile(oggFile));

                if (File.Exists(wavFile))    // .ogg file might have replaced the wav file
                    File.Delete(wavFile);

            } else if (File.Exists(wavFile)) // no .ogg file so use wav file instead
            {
                GetWavFile(wavFile);

            }
            else
            {
                url = "audio/notes/" + AudioID + ".ogg";
                Debug.LogWarning("no local audio file detected. should load from server - " + url);
                string localPath = Path.Combine(Application.persistentDataPath, fullFilePath);

                // This fetch does not set audioClip here. The clip only appears if something else
                // later loads the downloaded file.
                SocialManager.Instance.GetFile(designUID, url, localPath, false, false, false, false, null, null, true);
            }
        }

        private void GetWavFile(string filePath)
        {
            try
            {
                Wav wav = new Wav(filePath);
                // The clip is created as mono from the left channel only, whatever channel count
                // the file has.
                audioClip = AudioClip.Create(ShapeID.ToString(), wav.SampleCount, 1, wav.Frequency, false);
                audioClip.SetData(wav.LeftChannel, 0);

                ReferenceManagerStart.Instance.presentationPanel.AddAudioClipToNote(ShapeID, audioClip);
                UpdateRecordingAvailability();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        // gets .ogg file from local storage then converts it to an AudioClip
        private IEnumerator GetOggFile(string filePath)
        {
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.OGGVORBIS))
            {
                ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = false;
                
                yield return www.SendWebRequest();

                // The using block disposes the request, but the returned AudioClip is kept in
                // audioClip.
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    DownloadHandlerAudioClip dlHandler = (DownloadHandlerAudioClip)www.downloadHandler;

                    if (dlHandler.isDone)
                    {
                        audioClip = dlHandler.audioClip;

                        if (audioClip != null)
                        {
                            ReferenceManagerStart.Instance.presentationPanel.AddAudioClipToNote(ShapeID, audioClip);
                            UpdateRecordingAvailability();
                        }
                        else
                        {
                            Debug.LogWarning("Couldn't find a valid AudioClip.");
                        }
                    }
                }
            }
        }

        public void SetTarget(Transform target)
        {
            this._target = target;
        }

        public void PresentText()
        {
            // skip if no text or audio clip
            if (string.IsNullOrEmpty(viewShape.dataModelShape.modelBase.text) && (audioClip == null || SocialManager.Instance.banAudio))
            {
                AnnotationsManager.Instance.NextPresentationStep();
                return;
            }

            if (!string.IsNullOrEmpty(viewShape.dataModelShape.modelBase.text))
            {
                // run typewriter on the note
                typewriter.ShowText(viewShape.dataModelShape.modelBase.text);
                typewriter.StartShowingText();
            }

            // then play audio that's attached to the note
            // code based on ShapeManager's OnAudioPlayed
            AnnotationsManager.Instance.PlayAudio(viewShape, audioClip);
        }

        // called after note has been shown
        public void TextPresented()
        {
            AnnotationsManager.Instance.NextPresentationStep();
        }

        public void SetNoteText(string text)
        {
            noteLabel.text = text;
            noteInput.text = noteLabel.text;
        }

        public void UpdateNoteText() {
            // The input text is checked here, but the trimmed label text is what gets stored and
            // pushed to undo.
            noteLabel.alignment = (noteInput.text.Count() > 0 && ArabicFixer.HasArabicCharacters(noteInput.text)) ? TMPro.TextAlignmentOptions.TopRight : TMPro.TextAlignmentOptions.TopLeft;
            string newText = noteLabel.text.Trim();
            viewShape.dataModelShape.modelBase.text = newText;
            ShapeManager.Instance.AddToUndo(_shapeObject, DataModel.UndoRedoType.note_text);
        }

        public void UpdateNoteLabel()
        {
            if (ArabicFixer.HasArabicCharacters(noteInput.text))
            {
                noteLabel.font = FontManager.instance.ArabicTMPFont;
                noteLabel.alignment = TMPro.TextAlignmentOptions.TopRight;
                noteInput.textComponent.alignment = TMPro.TextAlignmentOptions.TopRight;
            }
            else
            {
                noteLabel.font = originalFontAsset;
                noteLabel.alignment = TMPro.TextAlignmentOptions.TopLeft;
                noteInput.textComponent.alignment = TMPro.TextAlignmentOptions.TopLeft;
            }

            // When the field is not focused, a trailing newline counts as a submit. It is stripped
            // instead of being copied to the label. The Remove reassigns text and can fire this
            // method again, which then takes the else branch.
            if (!noteInput.isFocused && noteInput.text.EndsWith("\n"))
            {
                noteInput.text = noteInput.text.Remove(noteInput.text.Length - 1);
                MasterAudio.PlaySoundAndForget("InputReturn");
            }
            else
            {
                noteLabel.text = noteInput.text;
                MasterAudio.PlaySoundAndForget("Input");
            }
        }

        public void DeleteNote()
        {
            // The shape is deleted first, then the local file, then the server copy, all keyed by
            // IDs cached on this note.
            ShapeManager.Instance.DeleteShape(true, false, true);
            DeleteLocalAudioFile();
            SocialManager.Instance.DeleteNoteAudio(DesignUID, AudioID);
        }
        
        public void ToggleFaceCamera()
        {
            viewShape.dataModelShape.modelBase.facesCamera = !viewShape.dataModelShape.modelBase.facesCamera;
            faceCameraButton.SetTheme(viewShape.dataModelShape.modelBase.facesCamera ? "faceCamera" : "default");

            // When face-camera is turned off, the current world rotation is baked in as the snap
            // rotation, so the note stays where it was facing.
            if (!viewShape.dataModelShape.modelBase.facesCamera)
            {
                viewShape.SetSnapRotation(_shapeObject.transform.rotation, ShapeManager.Instance.CurrentTime);
                viewShape.dataModelShape.SetRotation(ShapeManager.Instance.CurrentTime, 0);
            }
        }

        public void ToggleBackfaces(bool visible)
        {
            // The early return skips redundant SetActive calls, since Update runs this every
            // frame.
            if (_backFacesVisible == visible)
            {
                return;
            }

            for (int i = 0; i < backFaces.Length; i++)
            {
                backFaces[i].SetActive(visible);
            }

            _backFacesVisible = visible;
        }

        public void HideEditButtons(GameObject buttonToShow = null)
        {
            foreach (GameObject button in editButtons)
            {
                // Every edit button except buttonToShow is hidden. A null argument hides them all.
                button.SetActive(button == buttonToShow);
            }
            noteInput.interactable = false;
        }

        public void ShowEditButtons()
        {
            foreach (GameObject button in editButtons)
            {
                button.SetActive(true);
            }
        }

        public void EditButtonPressed()
        {
            if (!noteInput.isFocused)
            {
                StartEditText();
            }
        }

        private void StartEditText()
        {
            noteInput.Select();
        }


        private void NormaliseAudio(AudioClip clip)
        {
            if (clip == null)
            {
                Debug.LogError("NormaliseAudio called on null clip");
                return;
            }

            // GetData and SetData use interleaved samples, so the buffer needs samples × channels
            // floats.
            int sampleCount = clip.samples * clip.channels;
            float[] data = new float[sampleCount];
            clip.GetData(data, 0);

            // find the highest 'peak' amplitude value in each direction
            // (the absolute values won't be mirrored)
            float max = Mathf.Infinity;
            // The names are swapped: max tracks the lowest sample and min tracks the highest.
            float min = -1 * Mathf.Infinity;
            for (int i = 0; i < sampleCount; i++)
            {
                if (data[i] < max) { max = data[i]; }
                if (data[i] > min) { min = data[i]; }
            }

            // which direction has the highest amplitude?
            float absMax = (min > -max) ? min : -max;

            // ignore really low sounds, which sometimes happens when just pressing the record button
            if (absMax <= 0.005f) { return; }
            
            // For absMax 0.4, mult is about 2.4975, so the peak reaches 0.999 and no sample goes
            // past ±1.
            float mult = 0.999f / absMax; // what to multiple every sample with to bring the absMax up to 0.999

            for (int i = 0; i < sampleCount; i++)
            {
                data[i] = data[i] * mult;
            }

            clip.SetData(data, 0);
        }

        #region CAMPAIGN

        public IEnumerator SetButtonPressedFalse()
        {
            // The flag stays visible for 0.3 s so other code can tell that the stop came from a
            // button.
            yield return new WaitForSeconds(0.3f);
            buttonStopRecPressed = false;
        }

        #endregion

        public void ToggleRecordingAudio(bool btnPressed = true)
        {
            buttonStopRecPressed = btnPressed;
            // Each call starts its own reset coroutine, so two quick toggles can clear the flag
            // early.
            StartCoroutine(SetButtonPressedFalse());

            // Pressing the record button selects the note's shape first. An automatic stop from
            // Update does not.
            if (btnPressed && !viewShape.Selected)
            {
                viewShape.Selected = true;
                viewShape.OnSelected();
                ShapeManager.Instance.SelectOrDeselectShape(viewShape.gameObject, false, false, true);
            }
            
            // start/stop recording toggle
            isRecordingAudio = !isRecordingAudio;

            // show & hide recording icons for start and end states
            stopRecordIcon.SetActive(isRecordingAudio);
            startRecordIcon.SetActive(!isRecordingAudio);

            if (isRecordingAudio)
            {
                ReferenceManagerSplash.Instance.micInput.shouldAutoRecord = false;
                ReferenceManagerSplash.Instance.micInput.enabled = true;
                
                // Buffer length uses GetMaxTime rounded up, so it covers the whole allowed
                // recording time, including a longer typewriter time.
                ReferenceManagerSplash.Instance.micInput.clipDuration = (int)Mathf.Ceil(GetMaxTime());
                // This value is overwritten in ShowRecordUI once the mic actually starts, so the
                // timeout counts from the real recording start.
                startRecTime = DateTime.Now;
                StartCoroutine(ReferenceManagerSplash.Instance.micInput.StartRecording(ShowRecordUI));

                // HitFunnel Event
                SocialManager.Instance.HitFunnelEvent("Notes:Record", null, true);
            }
            else
            {
                // STOP RECORDING

                ReferenceManagerSplash.Instance.micInput.StopRecording();
                ReferenceManagerSplash.Instance.micInput.enabled = false;

                // Measured wall-clock time, not sample length.
                clipDuration = (float)DateTime.Now.Subtract(startRecTime).TotalSeconds; // note that this is not exactly matching viewShape.NoteShape.GetTypewriterTime(), though SHOULD be near enough (so far can't tell any difference)

                // This keeps the same reference as micInput.ClipRecord, so NormaliseAudio changes
                // both in place.
                audioClip = ReferenceManagerSplash.Instance.micInput.ClipRecord; // setting the recorded UIWorldNote audio clip to the recorded audio clip (any changes should update both the same as micInput.ClipRecord & audioClip are referencing the same data)
                
                viewShape.dataModelShape.modelBase.audioID = audioID;
                
                NormaliseAudio(audioClip);
                isClipUploadedToServer = false; // Not yet uploaded to server

                // ADD CLIP TO PRESENTATION PANEL
                ReferenceManagerStart.Instance.presentationPanel.AddAudioClipToNote(ShapeID, audioClip);

                // Delete old ogg file
                string oldOggFile = Path.Combine(Application.persistentDataPath, fullFilePath) + ".ogg";
                // The old .ogg is deleted so that GetAudioClip, which prefers .ogg, won't load the
                // previous recording over this one.
                if (File.Exists(oldOggFile))
                {
                    File.Delete(oldOggFile);
                }

                // Stopping before completion kills the tween so that it no longer writes to a
                // hidden image.
                if (_recProgressTweener != null)
                {
                    _recProgressTweener.Kill();
                    _recProgressTweener = null;
                }
                noteFillImage.gameObject.SetActive(false);
                noteTailWhiteObject.SetActive(true);
                noteTailFillObject.SetActive(false);
                
                // show microphone icon
                UpdateRecordingAvailability();
            }
        }

        private void ShowRecordUI()
        {
            startRecTime = DateTime.Now;

            noteFillImage.fillAmount = 0;
            noteFillImage.gameObject.SetActive(true);
            noteTailFillObject.SetActive(true);
            noteTailWhiteObject.SetActive(false);

            float m = GetMaxTime();
            _recProgressTweener = DOVirtual.Float(0, 1, m, UpdateFillAmount).SetEase(Ease.Linear).OnComplete(FillComplete);
        }

        private void UpdateFillAmount(float value)
        {
            noteFillImage.fillAmount = value;
        }

        private void FillComplete()
        {
            noteFillImage.gameObject.SetActive(false);
        }

        // ICON TO SHOW IF NOTE HAS ATTACHED AUDIO
        public void UpdateRecordingAvailability()
        {
            // The icon shows whether a clip is loaded in memory, not whether a file exists.
            ReferenceManagerStart.Instance.presentationPanel.ShowHideMicrophoneIconInNote(viewShape.dataModelShape.modelBase.shapeID, audioClip != null);
        }

        // just deletes the local note audio file, doesn't delete it from the server (just overwrite it with another file later)
        public void DeleteLocalAudioFile()
        {
            // remove clip from presentationPanel, and delete file at path
            audioClip = null;
            ReferenceManagerStart.Instance.presentationPanel.DeleteAudioClipAndFile(ShapeID, FullFilePath);

            // update the mic icon by timeline
            UpdateRecordingAvailability();
        }
    }
}
