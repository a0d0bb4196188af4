/*
 * Creates, shows, hides and plays back note shapes (annotations) in a 3D design, and runs a timed
 * presentation that moves the camera from note to note. AddAnnotation and ConfigureViewShape build
 * each note: its material, world-space label, NoteShape component, optional audio and face-camera
 * behaviour. The other methods read notes from GetCurrentAnnotationDataModelShapes and
 * GetCurrentAnnotationViewShapes, which follow orderBy. A presentation starts in PresentDesign,
 * which fills the presentation fields. Update, NextPresentationStep, PlayAudio and the next,
 * previous, pause and stop handlers then share those fields, and EndPresentation clears them. The
 * state lives in the singleton Instance.
 */
using DarkTonic.MasterAudio;
using IEnumerableExtension = Custom.Tool.IEnumerableExtension;
using DataModel;
using CyneRa.Drawing;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    public class AnnotationsManager : MonoBehaviour
    {
        /// <summary>
        /// Unique ID of the mesh that AddAnnotation fetches from MeshManager for every new note.
        /// </summary>
        public string noteMeshUid = "817b69a7-cd35-47e2-8473-3e1d76335436";
        
        /// <summary>
        /// Assigned in Awake, so the last AnnotationsManager to wake is the one every static and
        /// cross-class call reaches.
        /// </summary>
        public static AnnotationsManager Instance;
        
        /// <summary>
        /// Palette that new notes cycle through in creation order. It must hold at least one
        /// colour, because AddAnnotation takes an index modulo its length.
        /// </summary>
        public Color[] annotationColours;
        public Vector3 worldCanvasRotation = new Vector3(-90, 0, 0);
        public float worldCanvasScale = 0.1f;
        /// <summary>
        /// Seconds NextPresentationStep puts on the step timer before Update may advance to the
        /// next note.
        /// </summary>
        public float delayOnCompleteText = 1;
        /// <summary>
        /// Distance the camera sits from a note, along the note's negative up axis, when
        /// MoveCameraToNote frames it.
        /// </summary>
        public float viewOffset = 50;
        /// <summary>
        /// Smallest sideways camera offset, used when the note label is at the bubble's minimum
        /// width. Wider labels move the offset toward viewMaxRightOffset.
        /// </summary>
        public float viewMinRightOffset = 4;
        public float viewMaxRightOffset = 12;
        public GameObject uiWorldNotePrefab;
        /// <summary>
        /// Tracks whether ShowNotes or HideNotes ran last. ToggleNoteVisibility reads it to decide
        /// which one to call.
        /// </summary>
        public bool notesVisible;
        /// <summary>
        /// Set while a camera move to a note is under way. OnCameraMoveToNoteComplete only syncs
        /// the orbit camera when this is set.
        /// </summary>
        public bool isMovingCameraToNote = false;
        
        [Header("Presentation stuff")]
        public bool isPresenting;
        /// <summary>
        /// Controls passed to PresentDesign. The pause, step and end methods theme these exact
        /// controls, so they must be set before any of those methods runs.
        /// </summary>
        private MEButtonUGUI _currentPresentButton, _currentPresentationStopButton;
        private GameObject _currentPresentationFillObject;
        private Image _currentPresentationFillImage;
        private MEButtonUGUI _currentPresentationNextButton, _currentPresentationPreviousButton;
        /// <summary>
        /// Counts notes added in this session. Only its value modulo the palette length is used to
        /// pick a colour.
        /// </summary>
        private int _annotationColourIndex;
        /// <summary>
        /// Shape IDs in presentation order. _presentationIndex indexes into this list.
        /// </summary>
        private List<int> _presentingShapeIds = new List<int>();
        private int _presentationIndex;
        /// <summary>
        /// Sum of every annotation's longest duration, computed when presenting starts. The
        /// progress bar uses it as the full length when it rebuilds its tween after a manual step.
        /// </summary>
        private float _totalPresentationTime;
        /// <summary>
        /// Tween that drives the progress fill from 0 to 1. It is paused, resumed, killed and
        /// rebuilt by the presentation methods.
        /// </summary>
        private Tweener _progressTweener;
        /// <summary>
        /// Optional UI rows for the presented notes. It is null unless PresentDesign receives a
        /// list, and EndPresentation sets it back to null.
        /// </summary>
        private List<UINote> _uiNotes = new List<UINote>();
        /// <summary>
        /// Camera position and euler rotation taken when presenting starts. A presentation that
        /// runs to its end moves the camera back to these.
        /// </summary>
        private Vector3 _cameraOrigin;
        private Vector3 _cameraRotation;
        /// <summary>
        /// When set, and the presentation is running and not paused, Update counts both timers down
        /// and advances once both reach zero.
        /// </summary>
        private bool _countingForNextStep;
        private bool _paused;
        /// <summary>
        /// Delay that NextPresentationStep sets after a note's text finishes.
        /// </summary>
        private float _nextStepTimer;
        /// <summary>
        /// Length of the current note's longest duration, either its typewriter text or its audio.
        /// Update will not advance until this also reaches zero.
        /// </summary>
        private float _tweenTimeRemaining;
        public bool isRecording;
        
        private void Awake()
        {
            Instance = this;
        }
        
        /// <summary>
        /// Advances the presentation by one note only after both the post-text delay and the note's
        /// own duration have elapsed. For example, with a 1 s delay and 3.5 s remaining on the
        /// note, the step happens once both have counted down, after about 3.5 s.
        /// </summary>
        private void Update()
        {
            if (isPresenting && _countingForNextStep && !_paused)
            {
                _nextStepTimer -= Time.deltaTime;
                _tweenTimeRemaining -= Time.deltaTime;
                if (_nextStepTimer <= 0 && _tweenTimeRemaining <= 0)
                {
                    _presentationIndex++;
                    PresentCurrentStep();
                }
            }
        }

        /// <summary>
        /// Plays a note's clip on the home scene camera's AudioSource, unless audio is banned or
        /// the clip is null. It then arms auto-advance using the note's duration without typewriter
        /// delays.
        /// </summary>
        public void PlayAudio(ViewShape viewShape, AudioClip audioClip)
        {
            if (!SocialManager.Instance.banAudio && audioClip != null)
            {
                ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>().clip = audioClip;
                ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>().Play();
                float tweenTime = GetLongestDuration(viewShape, false);
                _tweenTimeRemaining = tweenTime;
                _countingForNextStep = true;
            }
        }
        
        /// <summary>
        /// Returns the NoteShape of the first selected shape marked as an annotation, or null if no
        /// selected shape is a note.
        /// </summary>
        public static NoteShape GetSelectedNote()
        {
            foreach (GameObject g in ShapeManager.Instance.selectedShapes)
            {
                ViewShape viewShape = g.GetComponent<ViewShape>();
                if (viewShape.dataModelShape.modelBase.isAnnotation)
                {
                    return viewShape.noteShape;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Creates a new note at the origin, credited to the current user, and makes it the only
        /// selection. It colours and configures the note without loading audio, tells the
        /// presentation panel about it, then turns the note and camera toward each other on the
        /// next frame.
        /// </summary>
        public void AddAnnotation()
        {
            string groupID = "";
            DataModelMesh dataModelMesh = MeshManager.Instance.GetMeshData(noteMeshUid);
            // (Mended: the note's shape is added as an annotation; the call had lost the flag, so notes were plain shapes.)
            GameObject shapeGO = ShapeManager.Instance.AddShape("", dataModelMesh.uniqueID, Vector3.zero, false, "", groupID, isAnnotation: true);
            // Both selection lists are cleared so that only the new note is selected when the
            // selection-changed handlers run.
            ShapeManager.Instance.selectedShapes.Clear();
            ShapeManager.Instance.unselectedObjectsMoving.Clear();
            ShapeManager.Instance.selectedShapes.Add(shapeGO);
            ShapeManager.Instance.GetDesign();
            ViewShape shape = shapeGO.GetComponent<ViewShape>();
            shape.dataModelShape.modelBase.username = SocialManager.Instance.m_sUsername;
            shape.dataModelShape.modelBase.userID = SocialManager.Instance.m_nUserID;
            // Colours cycle through the palette. With three colours, the fourth note gets index 3
            // % 3 = 0, the first colour again.
            Color colour = annotationColours[_annotationColourIndex % annotationColours.Length];
            _annotationColourIndex++;
            ConfigureViewShape(shapeGO, false, colour, false);
            
            ReferenceManagerStart.Instance.presentationPanel.NewNoteAdded(shapeGO.GetComponent<ViewShape>().dataModelShape);        
            
            ShapeManager.Instance.OnSelectionChanged();

            // During a match replay the addition is also recorded as a replay action.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
            {
                ReplayManager.Instance.ActionMade(true, UndoRedoType.Add);
            }
            
            StartCoroutine(cNoteFaceCamera(shapeGO.GetComponent<AnnotationShapeFaceCamera>()));
            
            SocialManager.Instance.HitFunnelEvent("Notes:Add", null, true);
        }

        /// <summary>
        /// Waits one frame so that the turn runs after the frame in which the note was created and
        /// configured. It then stores the adjusted pose as an undo step and moves the camera to the
        /// note.
        /// </summary>
        private IEnumerator cNoteFaceCamera(AnnotationShapeFaceCamera asfc)
        {
            yield return null;
            
            // move the note to face the camera  
            asfc.FacesToCamera(false);
            ShapeManager.Instance.AddToUndo(asfc.gameObject, UndoRedoType.Adjust);
            
            Instance.MoveCameraToNote(asfc.ShapeId, Instance.OnCameraMoveToNoteComplete);
        }

        /// <summary>
        /// Gives a note shape its colour and note material. Outside image-maker mode it also adds
        /// the outline highlight, a world-space label that follows the shape, the NoteShape link, a
        /// 1 to 0.85 ping-pong pulse and camera facing. In image-maker mode none of those are
        /// added, so viewShape.noteShape is not set by this method.
        /// </summary>
        public void ConfigureViewShape(GameObject go, bool isInvisible, Color colour, bool getAudio = true)
        {
            ViewShape viewShape = go.GetComponent<ViewShape>();
            // set meterial and colour
            viewShape.SetColor("_Color", colour, ShapeManager.Instance.currentTime, false);
            viewShape.SetMaterial(ShapeManager.Instance.materialNote, colour);

            if (!SocialManager.Instance.isImageMaker)
            {
                // set outline shader material
                viewShape.HighlightShape(ReplayManager.Instance.outlineOnlyMat, false, 0, false);

                // create world space note 
                UIWorldNote worldNote = Instantiate(uiWorldNotePrefab, go.transform.parent).GetComponent<UIWorldNote>();
                // The label canvas renders through the editor shapes camera, the same camera
                // MoveCameraToNote positions.
                worldNote.canvas.worldCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
                worldNote.SetNoteData(go, viewShape);

                // set transform of the note, have it follow the shape
                worldNote.SetTarget(go.transform);
                
                // add NoteShape Compoonent
                NoteShape noteShape = go.AddComponent<NoteShape>();
                noteShape.uIWorldNote = worldNote;
                viewShape.noteShape = noteShape;

                // AddAnnotation passes false here because a brand-new note has no stored audio to
                // look up.
                if (getAudio)
                {
                    GetAudioClip(worldNote);                
                }
            
                // Add scale animation
                TweenScale tweenScale = go.AddComponent<TweenScale>();
                tweenScale.from = Vector3.one;
                tweenScale.to = Vector3.one * 0.85f;
                tweenScale.duration = 0.5f;
                tweenScale.style = UITweener.Style.PingPong;
                tweenScale.method = UITweener.Method.EaseInOut;

                go.AddComponent<AnnotationShapeFaceCamera>().SetNoteData(viewShape);

                // Invisible notes are still fully built, then turned off, so ShowNote can reveal
                // them later.
                if (isInvisible)
                {
                    viewShape.SetHighlightActive(false);
                    noteShape.DisableNote();
                }
            }


        }

        /// <summary>
        /// Loads a note's recorded audio, for school users only. It prefers a local .ogg, which is
        /// loaded asynchronously, and deletes any .wav kept beside it. It falls back to a local
        /// .wav, which is read synchronously. With neither file present and an audio ID set, it
        /// requests the server file audio/notes/&lt;AudioID&gt;.ogg for that path.
        /// </summary>
        private void GetAudioClip(UIWorldNote worldNote)
        {
            if (!UserSettings.Instance.IsSchoolUser)
            {
                return;
            }

            string filename = worldNote.FullFilePath;
            string filePath = Path.Combine(Application.persistentDataPath, filename);
            
            string ogFilePath = $"{filePath}.ogg";
            string wavFilePath = $"{filePath}.wav";

            if (File.Exists(ogFilePath))
            {
                // local ogg file
                StartCoroutine(GetOggFile(ogFilePath, worldNote));

                if (File.Exists(wavFilePath))
                {
                    File.Delete(wavFilePath);
                }
            }
            else if (File.Exists(wavFilePath))
            {
                // local wav file
                GetWavFile(wavFilePath, worldNote);
            }
            else
            {
                if (!String.IsNullOrEmpty(worldNote.AudioID))
                {
                    string subDirectory = "audio/notes/" + worldNote.AudioID + ".ogg";
                    SocialManager.Instance.GetFile(worldNote.DesignUID, subDirectory, filePath, false, false, false, false);
                }
            }
        }
        
        /// <summary>
        /// Decodes a local .wav into a mono clip named after the shape ID, using the left channel's
        /// samples and the file's frequency. It hands the clip to the presentation panel and
        /// refreshes the note's recording state. Any exception is logged and the note is left
        /// without a clip.
        /// </summary>
        private void GetWavFile(string filePath, UIWorldNote worldNote)
        {
            try
            {
                Wav wav = new Wav(filePath);
                worldNote.audioClip = AudioClip.Create(worldNote.ShapeID.ToString(), wav.SampleCount, 1, wav.Frequency, false);
                worldNote.audioClip.SetData(wav.LeftChannel, 0);
                ReferenceManagerStart.Instance.presentationPanel.AddAudioClipToNote(worldNote.ShapeID, worldNote.audioClip);
                worldNote.UpdateRecordingAvailability();
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.Message);
            }
        }
        
        /// <summary>
        /// Loads a local .ogg through UnityWebRequest. Streaming is turned off so the whole clip is
        /// decoded before use. Connection and protocol errors are only logged. A clip is stored on
        /// the note only when the request succeeded and returned a non-null clip.
        /// </summary>
        private IEnumerator GetOggFile(string filePath, UIWorldNote worldNote)
        {
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.OGGVORBIS))
            {
                DownloadHandlerAudioClip dAC = (DownloadHandlerAudioClip)www.downloadHandler;
                dAC.streamAudio = false;
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    DownloadHandlerAudioClip dlHandler = (DownloadHandlerAudioClip)www.downloadHandler;

                    if (dlHandler.isDone)
                    {
                        AudioClip audioClip = dlHandler.audioClip;

                        if (audioClip != null)
                        {
                            worldNote.audioClip = audioClip;
                            ReferenceManagerStart.Instance.presentationPanel.AddAudioClipToNote(worldNote.ShapeID, audioClip);
                            worldNote.UpdateRecordingAvailability();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the annotation data shapes in ascending orderBy order, or null when the design
        /// or its shape list is missing.
        /// </summary>
        public DataModelShape[] GetCurrentAnnotationDataModelShapes()
        {
            // In show or match replays the notes come from the replayer's canvas, otherwise from
            // the editor canvas.
            var shapeCanvas = DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay ? ReplayManager.Instance.ReplayerShapeCanvas : ShapeManager.Instance.shapeCanvas;

            DesignInfo design = shapeCanvas.GetDesign();

            if (design == null)
            {
                return null;
            } 

            if (design.shapeList == null)
            {
                return null;
            } 
            
            var currentPresentationDataModelShapes = design.shapeList.Where(x => x.modelBase.isAnnotation).ToArray();
            // Array.Sort is not stable, so notes with equal orderBy may come back in any relative
            // order.
            Array.Sort(currentPresentationDataModelShapes, (x, y) => x.modelBase.orderBy.CompareTo(y.modelBase.orderBy));
            return currentPresentationDataModelShapes;
        }

        /// <summary>
        /// Maps the sorted annotation data shapes to their ViewShapes on the same canvas and keeps
        /// that order. Shapes not found on the canvas are skipped, so the result can be shorter
        /// than the data-shape array. Returns null when the data shapes are null.
        /// </summary>
        public ViewShape[] GetCurrentAnnotationViewShapes()
        {
            var shapeCanvas = DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay ? ReplayManager.Instance.ReplayerShapeCanvas : ShapeManager.Instance.shapeCanvas;
            
            List<ViewShape> currentPresentationViewShapes = new List<ViewShape>();
            DataModelShape[] currentPresentationDataModelShapes = GetCurrentAnnotationDataModelShapes();
            if (currentPresentationDataModelShapes == null)
            {
                return null;
            }
            foreach (DataModelShape modelShape in currentPresentationDataModelShapes)
            {
                GameObject go = shapeCanvas.GetExistingShapeFromCanvasById(modelShape.modelBase.shapeID);
                if (go != null)
                {
                    currentPresentationViewShapes.Add(go.GetComponent<ViewShape>());
                }    
            }
            Array.Sort(currentPresentationViewShapes.ToArray(), (x, y) => x.dataModelShape.modelBase.orderBy.CompareTo(y.dataModelShape.modelBase.orderBy));
            return currentPresentationViewShapes.ToArray();
        }

        public void DisableViewDesignButtons()
        {
            ReferenceManagerStart.Instance.viewDesignPresentationButtonRoot.gameObject.SetActive(false);
            ReferenceManagerStart.Instance.viewDesignToggleNotesButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Flips note visibility. The presentation button root is shown only while notes are
        /// visible, and the toggle's theme is set from the new state.
        /// </summary>
        public void ToggleNoteVisibility()
        {
            if (notesVisible)
            {
                HideNotes(false);
                ReferenceManagerStart.Instance.viewDesignPresentationButtonRoot.gameObject.SetActive(false);
            }
            else
            {
                ShowNotes();
                ReferenceManagerStart.Instance.viewDesignPresentationButtonRoot.gameObject.SetActive(true);
            }
            ReferenceManagerStart.Instance.viewDesignToggleNotesButton.SetTheme(notesVisible ? "enabled" : "disabled");
        }

        public void ShowNotes()
        {
            foreach (ViewShape viewShape in GetCurrentAnnotationViewShapes())
            {
                ShowNote(viewShape);
            }

            notesVisible = true;
        }
        
        /// <summary>
        /// Showing a note also re-enables its collider, if it has one, so it can be picked again.
        /// </summary>
        public void ShowNote(ViewShape view)
        {
            view.Show();
            view.SetHighlightActive(true);
            if(view.GetComponent<Collider>() != null)
                view.GetComponent<Collider>().enabled = true;
        }
        
        /// <summary>
        /// Hides every annotation. A running presentation is first ended as a manual stop, so the
        /// camera stays where it is. Notes that are recording have the recording stopped and the
        /// note hidden. If a note is selected, the whole selection is cleared. With instant set,
        /// each note also hides at once.
        /// </summary>
        public void HideNotes(bool instant = false)
        {
            if (isPresenting)
            {
                EndPresentation(true);
            }
            
            var viewShapes = GetCurrentAnnotationViewShapes();

            if (viewShapes == null)
            {
                return;
            }
            
            foreach (ViewShape viewShape in viewShapes)
            {
                HideNote(viewShape);

                if (viewShape.noteShape.uIWorldNote.IsRecordingAudio)
                {
                    viewShape.noteShape.uIWorldNote.ToggleRecordingAudio(false);
                    viewShape.noteShape.HideNote();
                }
  
                if (ShapeManager.Instance.selectedShapes.Contains(viewShape.gameObject))
                {
                    ShapeManager.Instance.DeselectAllShapes();
                }

                if (instant)
                {
                    viewShape.noteShape.HideNoteInstant();
                }
            }

            notesVisible = false;
        }
        
        /// <summary>
        /// Disabling the collider keeps a hidden note from being clicked or selected.
        /// </summary>
        public void HideNote(ViewShape view)
        {
            view.Hide();
            view.SetHighlightActive(false);
            if(view.GetComponent<Collider>() != null)
                view.GetComponent<Collider>().enabled = false;
        }

        /// <summary>
        /// Deletes every note with neither an audio clip nor text, then removes that shape's
        /// entries from the editor canvas's undo history.
        /// </summary>
        public void DeleteEmptyNotes()
        {
            ViewShape[] allNotes = GetCurrentAnnotationViewShapes();
            if (allNotes == null)
            {
                return;
            }
            foreach (ViewShape viewShape in allNotes)
            {
                bool hasAudio = viewShape.noteShape.uIWorldNote.audioClip != null;
                bool hasText = !string.IsNullOrEmpty(viewShape.dataModelShape.modelBase.text);
                bool shouldDelete = !hasAudio && !hasText;

                if (shouldDelete)
                {
                    int shapeIdToDelete = viewShape.dataModelShape.modelBase.shapeID;
                    ShapeManager.Instance.DeleteGivenShape(new List<GameObject> {viewShape.gameObject});
                    
                    // purge from undo history but leave other operations
                    for (int i = ShapeManager.Instance.shapeCanvas.undoStates.Count - 1; i >= 0; i--)
                    {
                        DesignEditorState designEditorState = ShapeManager.Instance.shapeCanvas.undoStates[i];
            
                        bool purge = false;
                        for (int j = designEditorState.shapeStatesList.Count - 1; j >= 0; j--)
                        {
                            UndoRedoState test = designEditorState.shapeStatesList[j];
                            if (test.shapeID == shapeIdToDelete)
                            {
                                designEditorState.shapeStatesList.RemoveAt(j);
                                purge = true;
                            }
                        }
                        
                        // A state is dropped only if this purge emptied it. For example, a state
                        // holding shapes 5 and 9 loses only the entry for 9 and is kept. A state
                        // that was already empty is left alone.
                        if (purge && designEditorState.shapeStatesList.Count == 0)
                        {
                            ShapeManager.Instance.shapeCanvas.undoStates.RemoveAt(i);
                        }
                    }
                }
            }
        }

        private void HideWorldEditButtons()
        {
            var viewShapes = Instance.GetCurrentAnnotationViewShapes();

            if (viewShapes == null)
            {
                return;
            }
            
            foreach (ViewShape viewShape in viewShapes)
            {
                viewShape.noteShape.uIWorldNote.HideEditButtons();
            }
        }
        
        private void ShowWorldEditButtons()
        {
            var viewShapes = Instance.GetCurrentAnnotationViewShapes();
            
            if (viewShapes == null)
            {
                return;
            }
            
            foreach (ViewShape viewShape in viewShapes)
            {
                viewShape.noteShape.uIWorldNote.ShowEditButtons();
            }
        }

        /// <summary>
        /// Puts the UI into presenting state. _currentPresentationStopButton must already be
        /// assigned, which PresentDesign does before calling this.
        /// </summary>
        public void EnterPresentationMode(bool showCameraCubeController = false)
        {
            if (CameraCubeController.Instance != null)
            {
                CameraCubeController.Instance.gameObject.SetActive(showCameraCubeController);
            }
            
            HideWorldEditButtons();

            _currentPresentationStopButton.SetTheme("enabled");
            ReferenceManagerStart.Instance.presentationPanel.addNoteButton.SetTheme("disabled");
            isPresenting = true;
        }

        /// <summary>
        /// Clears the presenting flag and restores the stop, play and add-note themes. The camera
        /// cube controller is only toggled outside AR.
        /// </summary>
        public void ExitPresentationMode(bool showWorldEditButtons, bool showCameraCubeController = true)
        {
            isPresenting = false;
            if (CameraCubeController.Instance != null && !ARManager.Instance.isAREnabled)
            {
                CameraCubeController.Instance.gameObject.SetActive(showCameraCubeController);
            }

            _currentPresentationStopButton.SetTheme("disabled");
            _currentPresentButton.SetTheme("play");

            ReferenceManagerStart.Instance.presentationPanel.addNoteButton.SetTheme("enabled");

            if (showWorldEditButtons)
            {
                UpdateAllNotesEditableState();  
            }
        }
        
        /// <summary>
        /// Shows the notes toggle in its disabled theme when the design contains at least one
        /// annotation.
        /// </summary>
        public void ShowPresentationControls(DesignInfo designInfo)
        {
            if (designInfo.shapeList.Exists(x => x.modelBase.isAnnotation))
            {
                ReferenceManagerStart.Instance.viewDesignToggleNotesButton.SetTheme("disabled");
                ReferenceManagerStart.Instance.viewDesignToggleNotesButton.gameObject.SetActive(true); 
            }
        }

        /// <summary>
        /// Flies the camera to a note and selects the note. The sideways offset grows with the
        /// label width. For example, a label halfway between the bubble's minimum and maximum width
        /// gives lerp 0.5 and an offset of (12 - 4) * 0.5 + 4 = 8 with the defaults. The camera is
        /// placed viewOffset along the note's negative up axis plus that offset to the right,
        /// scaled by the AR parent's scale.
        /// </summary>
        public void MoveCameraToNote(int shapeId, TweenCallback onComplete)
        {
            // set camera position
            GameObject shapeGO = ShapeManager.Instance.GetShapeById(shapeId);
            ViewShape shape = shapeGO.GetComponent<ViewShape>();
            DesktopInputManager.Instance.ReleaseMouseDown();
 
            // InverseLerp clamps to 0..1, so labels outside the bubble's size range use the
            // minimum or maximum offset.
            float lerp = Mathf.InverseLerp(
                shape.noteShape.uIWorldNote.bubbleResizer.minSize.x, 
                shape.noteShape.uIWorldNote.bubbleResizer.maxSize.x, 
               shape.noteShape.uIWorldNote.noteLabel.rectTransform.sizeDelta.x);
            
            float xOffset = (viewMaxRightOffset - viewMinRightOffset) * lerp + viewMinRightOffset;
            float scale = ARManager.Instance.isAREnabled ? ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.localScale.x : 1f;
            Vector3 destinationCamPos = shape.transform.position + scale * (-shape.transform.up * viewOffset + shape.transform.right * xOffset);
            
            // The camera looks at a point shifted right by the same offset, so the note sits
            // off-centre. The note's negative forward axis is the camera's up direction.
            Quaternion rot = Quaternion.LookRotation((shape.transform.position + shape.transform.right * xOffset - destinationCamPos).normalized, -shape.transform.forward);
            
            isMovingCameraToNote = true;

            // The orbit distance is divided by the AR scale so it stays in unscaled units. With
            // scale 1 and an offset of 8 it is sqrt(50² + 8²), about 50.6.
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().distance = (shape.transform.position - destinationCamPos).magnitude / scale;
            // Outside AR the orbit camera tweens and calls onComplete. In AR the camera is placed
            // at once and onComplete is not invoked here.
            if (!ARManager.Instance.isAREnabled)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().MoveCamera(destinationCamPos, rot.eulerAngles, onComplete);
            }
            else
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = destinationCamPos;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = rot;
            }

            MasterAudio.PlaySoundAndForget("Woosh", variationName: "Woosh4");
            
            if (!ShapeManager.Instance.selectedShapes.Contains(shapeGO))
            {
                ShapeManager.Instance.SelectOrDeselectShape(shapeGO, false, false, false);
                ShapeManager.Instance.OnSelectionChanged();
            }
        }

        /// <summary>
        /// Runs after a camera move to a note ends. It syncs the orbit camera's stored values with
        /// its new pose, but only once per move.
        /// </summary>
        public void OnCameraMoveToNoteComplete()
        {
            if (isMovingCameraToNote)
            {
                isMovingCameraToNote = false;
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(true);
            }
        }

        /// <summary>
        /// While presenting, this button pauses or resumes. Otherwise it presents every annotation
        /// in orderBy order with the view-design controls. No UINote list is passed, so
        /// auto-advance then relies on NextPresentationStep or PlayAudio setting the counters.
        /// </summary>
        public void PresentButtonPressed()
        {
            if (isPresenting)
            {
                TogglePresentationPause();
                return;
            }
            
            List<int> currentPresentationShapeIds = IEnumerableExtension.ToList(GetCurrentAnnotationDataModelShapes().Select(x => x.modelBase.shapeID));
            PresentDesign(currentPresentationShapeIds, ReferenceManagerStart.Instance.viewDesignPresentButton, ReferenceManagerStart.Instance.viewDesignStopButton, ReferenceManagerStart.Instance.viewDesignProgressFillObject, ReferenceManagerStart.Instance.viewDesignProgressFillImage, ReferenceManagerStart.Instance.viewDesignPresentNextButton, ReferenceManagerStart.Instance.viewDesignPresentPreviousButton);
            DesignManager.Instance.HideBuyDesignControls(false);
        }
        
        /// <summary>
        /// Starts a presentation of the given shape IDs. It stores the controls and camera pose,
        /// deselects everything and locks note inputs. It then runs a linear progress tween over
        /// the total duration, enters presenting mode and shows the first note. A call made while
        /// already presenting only toggles pause.
        /// </summary>
        public void PresentDesign(List<int> shapeIds, MEButtonUGUI presentButton, MEButtonUGUI stopButton, GameObject presentationFillObject, Image presentationFillImage, MEButtonUGUI nextButton, MEButtonUGUI previousButton, List<UINote> uiNotes = null)
        {
            if (isPresenting)
            {
                TogglePresentationPause();
                return;
            }

            _presentationIndex = 0;
            _presentingShapeIds = shapeIds;

            _currentPresentButton = presentButton;
            _currentPresentationStopButton = stopButton;
            _currentPresentationFillObject = presentationFillObject;
            _currentPresentationFillImage = presentationFillImage;
            _currentPresentationNextButton = nextButton;
            _currentPresentationPreviousButton = previousButton;
            _uiNotes = uiNotes;
            

            // Saved so that EndPresentation can return the camera here when the presentation runs
            // to its end.
            _cameraOrigin = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
            _cameraRotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
            
            _currentPresentButton.SetTheme("pause");
            _paused = false;
            
            ShapeManager.Instance.DeselectAllShapes();
            
            MakeAllNotesNotInteractable();

            _totalPresentationTime = CalculateTotalPresentationTime();

            _currentPresentationFillImage.fillAmount = 0;
            _currentPresentationFillObject.SetActive(true);
            _progressTweener = DOVirtual.Float(0, 1, _totalPresentationTime, UpdateFillAmount).SetEase(Ease.Linear).OnComplete(FillComplete);
            _currentPresentButton.SetTheme("pause");
                            
            EnterPresentationMode(false);
         
            PresentCurrentStep();
        }

        private void UpdateFillAmount(float value)
        {
            _currentPresentationFillImage.fillAmount = value;
        }

        private void FillComplete()
        {
            _currentPresentationFillObject.SetActive(false);
        }

        /// <summary>
        /// Shows the note at _presentationIndex. If the presentation was paused, it resumes first.
        /// An index past the last ID ends the presentation normally. The matching UINote, if any,
        /// gets the note's full duration and turns on counting for the next step.
        /// </summary>
        public void PresentCurrentStep()
        {
            if (_paused)
            {
                _currentPresentButton.SetTheme("pause");
                _paused = false;
            }
            
            // Reached when Update or the next button moves past the last note, for example to
            // index 3 of a 3-note list.
            if (_presentationIndex > _presentingShapeIds.Count - 1)
            {
                EndPresentation(false);
                return;
            }
            
            _countingForNextStep = false;

            int presentingShapeId = _presentingShapeIds[_presentationIndex];
            Instance.MoveCameraToNote(presentingShapeId, Instance.OnCameraMoveToNoteComplete);
            
            bool canIncrement = _presentationIndex < _presentingShapeIds.Count - 1;
            _currentPresentationNextButton.SetTheme(canIncrement ? "enabled" : "disabled");
            
            bool canDecrement = _presentationIndex > 0;
            _currentPresentationPreviousButton.SetTheme(canDecrement ? "enabled" : "disabled");

            if (_uiNotes != null)
            {
                foreach (UINote note in _uiNotes)
                {
                    if (note.shapeId == presentingShapeId)
                    {
                        ViewShape viewShape = ShapeManager.Instance.GetViewShapeByID(presentingShapeId);
                        float tweenDuration = GetLongestDuration(viewShape);
                        _tweenTimeRemaining = tweenDuration;
                        note.StartProgress(tweenDuration);
                        _countingForNextStep = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gives how long a note needs: the longer of its typewriter time and its clip length plus
        /// 0.5 s. For example, a 3 s text with a 2 s clip gives max(3, 2.5) = 3. When audio is
        /// banned, only the typewriter time counts. A zero clipDuration falls back to the loaded
        /// clip's length.
        /// </summary>
        private static float GetLongestDuration(ViewShape viewShape, bool includeDelays = true)
        {
            float typewriterTime = includeDelays ? viewShape.noteShape.GetTypewriterTime() : viewShape.noteShape.GetTypewriterTimeWithoutDelays();
            if (SocialManager.Instance.banAudio)
            {
                return typewriterTime;
            }

            float audioClipLength = viewShape.noteShape.uIWorldNote.clipDuration;
            if(audioClipLength == 0 && viewShape.noteShape.uIWorldNote.audioClip != null)
            {
                audioClipLength = viewShape.noteShape.uIWorldNote.audioClip.length;
            }
            audioClipLength += 0.5f; // Grace time

            if (typewriterTime > audioClipLength)
            {
                return typewriterTime;
            }
            return audioClipLength;
        }

        /// <summary>
        /// Starts the post-text delay. Update advances once this delay and the note's remaining
        /// duration have both elapsed.
        /// </summary>
        public void NextPresentationStep()
        {
            _nextStepTimer = delayOnCompleteText;
            _countingForNextStep = true;
        }
        
        /// <summary>
        /// Stops the presentation: counting, camera tweens, audio, note progress rows and the
        /// progress tween. It then either makes notes editable or, for a non-competition design
        /// with a price (or for a teacher) that the user can afford and has not declined, shows the
        /// buy controls. Only a presentation that ended on its own returns the camera to where it
        /// started and clears the selection.
        /// </summary>
        public void EndPresentation(bool manuallyStopped = false)
        {
            bool shouldMakeAllNotesEditable = false;
            
            bool showWorldEditButtonsAfterExit = false;
            
            _countingForNextStep = false;
            
            CancelInvoke(nameof(PresentCurrentStep));
            
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().StopTweens();
            
            // On a manual stop the selected note's typewriter jumps to its end so the full text
            // stays visible.
            if (manuallyStopped && ShapeManager.Instance.selectedShapes.Count > 0)
            {
                ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().noteShape.SkipTypewriter();
            }
            
            if (ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>() != null) {
                ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>().Stop();
            }
            _currentPresentationNextButton.SetTheme("disabled");
            _currentPresentationPreviousButton.SetTheme("disabled");
            _currentPresentationStopButton.SetTheme("disabled");
            _currentPresentButton.SetTheme("play");

            
            if (_uiNotes != null)
            {
                foreach (UINote note in _uiNotes)
                {
                    note.StopProgress();
                }

                _uiNotes = null;
            }

            if (_progressTweener != null)
            {
                _progressTweener.Kill();
                _progressTweener = null;
            }
            
            _currentPresentationFillObject.SetActive(false);

            if (DesignManager.Instance.ShouldBeEditable())
            {
                shouldMakeAllNotesEditable = true;
                showWorldEditButtonsAfterExit = true;
                UpdateAllNotesEditableState();
            }
            else if (DesignManager.Instance.currentModule != EnuDesignType.Competition)
            {
                if (DesignManager.Instance.selectedDesign.cost != -1 || SocialManager.Instance.isTeacher)
                {
                    if (SocialManager.Instance.tokens >= DesignManager.Instance.selectedDesign.cost && !DesignManager.Instance.manuallyCancelledDesignPurchase)
                    {
                        DesignManager.Instance.ShowBuyDesignControls();
                    }
                }
            }

            
            if (!manuallyStopped)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().MoveCamera(_cameraOrigin, _cameraRotation, null);
                if (ShapeManager.Instance.selectedShapes.Count > 0) {
                    ShapeManager.Instance.DeselectAllShapes();
                }
            }

            ExitPresentationMode(shouldMakeAllNotesEditable, showWorldEditButtonsAfterExit);
        }

        /// <summary>
        /// Locks every note's text input so it cannot be edited while presenting.
        /// </summary>
        public void MakeAllNotesNotInteractable()
        {
            foreach (ViewShape viewShape in GetCurrentAnnotationViewShapes())
            {
                viewShape.noteShape.uIWorldNote.noteInput.interactable = false;
            }
        }
        
        public void UpdateAllNotesEditableState()
        {
            foreach (ViewShape viewShape in GetCurrentAnnotationViewShapes())
            {
                viewShape.noteShape.UpdateEditableState();
            }
        }
        
        /// <summary>
        /// After an undo or redo of a note, shows that note for one second and then hides it again.
        /// A restored deletion also pops the note in and out instantly. The second null check
        /// covers a note destroyed during the wait.
        /// </summary>
        public IEnumerator cUndoRedoAnnotation(ViewShape lastViewShape, UndoRedoType undoRedoType)
        {
            ReferenceManagerStart.Instance.presentationPanel.UpdateBadge();

            if (lastViewShape != null && lastViewShape.dataModelShape.modelBase.isAnnotation)
            {
                ShowNote(lastViewShape);
                if (undoRedoType == UndoRedoType.DeleteAnnotation)
                {
                    lastViewShape.noteShape.ShowNoteInstant();
                }

                yield return new WaitForSeconds(1);

                if (lastViewShape != null)
                {
                    HideNote(lastViewShape);
                    if (undoRedoType == UndoRedoType.DeleteAnnotation)
                    {
                        lastViewShape.noteShape.HideNoteInstant();
                    }
                }
            }
        }

        /// <summary>
        /// Flips the pause flag and pauses or resumes. Both paths index _presentingShapeIds with
        /// _presentationIndex, so the index must be in range.
        /// </summary>
        public void TogglePresentationPause()
        {
            _paused = !_paused;

            if (_paused)
            {
                PausePresentation();
            }
            else
            {
                ResumePresentation();
            }
        }

        /// <summary>
        /// Freezes the camera tween, the current note's typewriter, its progress row, the overall
        /// progress tween and the audio, and shows the play icon.
        /// </summary>
        private void PausePresentation()
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().PauseTweens();

            int index = _presentationIndex;
            int currentPresentationId = _presentingShapeIds[index];
            ViewShape current = ShapeManager.Instance.GetViewShapeByID(currentPresentationId);
            current.noteShape.PauseTypewriter();

            if (_uiNotes != null)
            {
                foreach (UINote note in _uiNotes)
                {
                    if (note.shapeId == currentPresentationId)
                    {
                        note.PauseProgress();
                    }
                }    
            }

            _progressTweener.Pause();
            _currentPresentButton.SetTheme("play");

            if (ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>() != null) {
                ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>().Pause();
            }
        }

        /// <summary>
        /// Mirrors PausePresentation. Each frozen part is resumed, and the button shows pause
        /// again.
        /// </summary>
        private void ResumePresentation()
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ResumeTweens();
            
            int index = _presentationIndex;
            int currentPresentationId = _presentingShapeIds[index];
            ViewShape current = ShapeManager.Instance.GetViewShapeByID(currentPresentationId);
            current.noteShape.ResumeTypewriter();

            if (_uiNotes != null)
            {
                foreach (UINote note in _uiNotes)
                {
                    if (note.shapeId == currentPresentationId)
                    {
                        note.ResumeProgress();
                    }
                }
            }
            _progressTweener.Play();
            _currentPresentButton.SetTheme("pause");
            
            if (ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>() != null) {
                ReferenceManagerSplash.Instance.home3DSceneCamera.GetComponent<AudioSource>().UnPause();
            }
        }

        /// <summary>
        /// Jumps to the next note. It stops the current note's progress, completes its text and
        /// rebuilds the progress tween from the new position. For example, with durations 3, 4 and
        /// 3 (total 10), moving to index 1 restarts the fill at 3 / 10 = 0.3 and runs it for 7 s.
        /// </summary>
        public void NextPresentationStepButtonPressed()
        {
            CancelInvoke(nameof(PresentCurrentStep));
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().StopTweens();
                
            int index = _presentationIndex;
            int currentPresentationId = _presentingShapeIds[index];
            
            if (_uiNotes != null)
            {
                foreach (UINote note in _uiNotes)
                {
                    if (note.shapeId == currentPresentationId)
                    {
                        note.StopProgress();
                    }
                }    
            }

            if (ShapeManager.Instance.selectedShapes.Count > 0)
            {
                ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().noteShape.SkipTypewriter();
            }
            
            _presentationIndex++;

            _countingForNextStep = false;
            _progressTweener.Kill(false);

            float from = Mathf.InverseLerp(0, _totalPresentationTime, GetTotalPresentationTimeUpToIndex(_presentationIndex));
            float duration = GetTotalPresentationTimeFromIndex(_presentationIndex);
            
            _progressTweener = DOVirtual.Float(from, 1, duration, UpdateFillAmount).SetEase(Ease.Linear).OnComplete(FillComplete);
            PresentCurrentStep();            
        }

        /// <summary>
        /// The stop button counts as a manual stop, so the camera stays where it is.
        /// </summary>
        public void StopButtonPressed()
        {
            EndPresentation(true);
        }
        
        /// <summary>
        /// Steps back one note, following the same sequence as the next button: the fill restarts
        /// at the fraction of time before the new index and runs for the time from that index to
        /// the end.
        /// </summary>
        public void PreviousPresentationStepButtonPressed()
        {
            CancelInvoke(nameof(PresentCurrentStep));
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().StopTweens();

            int index = _presentationIndex;
            int currentPresentationId = _presentingShapeIds[index];
            
            if (_uiNotes != null)
            {
                foreach (UINote note in _uiNotes)
                {
                    if (note.shapeId == currentPresentationId)
                    {
                        note.StopProgress();
                    }
                }    
            }

            if (ShapeManager.Instance.selectedShapes.Count > 0)
            {
                ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().noteShape.SkipTypewriter();
            }

            _presentationIndex--;
            
            _progressTweener.Kill(false);
            
            float from = Mathf.InverseLerp(0, _totalPresentationTime, GetTotalPresentationTimeUpToIndex(_presentationIndex));
            float duration = GetTotalPresentationTimeFromIndex(_presentationIndex);
            
            _progressTweener = DOVirtual.Float(from, 1, duration, UpdateFillAmount).SetEase(Ease.Linear).OnComplete(FillComplete);
            PresentCurrentStep();
        }

        /// <summary>
        /// The full length of the presentation, which is the sum from the first annotation onward.
        /// </summary>
        private float CalculateTotalPresentationTime()
        {
            return GetTotalPresentationTimeFromIndex(0);
        }

        /// <summary>
        /// Sums the longest durations of the current annotation views from idx to the end. The sum
        /// follows the sorted annotation list, not _presentingShapeIds.
        /// </summary>
        public float GetTotalPresentationTimeFromIndex(int idx)
        {
            float totalTime = 0;
            var viewShapes = GetCurrentAnnotationViewShapes();
            for (int i = idx; i < viewShapes.Length; i++)
            {
                float largestTime = GetLongestDuration(viewShapes[i]);
                totalTime += largestTime;
            }
            return totalTime;
        }

        /// <summary>
        /// Sums the longest durations of the annotation views before idx. For example, with
        /// durations 3, 4 and 3, idx 2 gives 7.
        /// </summary>
        private float GetTotalPresentationTimeUpToIndex(int idx)
        {
            float totalTime = 0;
            var viewShapes = GetCurrentAnnotationViewShapes();
            for (int i = 0; i < idx; i++)
            {
                // Counts each note's longest duration, the same measure the overall total uses.
                totalTime += GetLongestDuration(viewShapes[i]);
            }
            return totalTime;
        }
    }
}
