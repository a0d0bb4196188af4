/*
 * Records this object's position, rotation and jumps as timed frames, and replays a saved
 * recording as a ghost. While recording, Update adds a frame each time a countdown of recordDelta
 * seconds runs out, and Jumped adds an extra flagged frame. StopRecording adds a final frame and
 * can save the list as a GhostRun under this id. PlayRecording loads a random saved run for the
 * id; Update then moves between consecutive frames by elapsed time, drives the animator, can steer
 * rotationTransform, and calls the completion callback once. DisplayPath hands the loaded run's
 * points to a DrawPath component.
 */
using System;
using System.Collections.Generic;
using DataModel;
using CyneRa.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace CyneRa.Legacy.OldPlanet
{
    public class GhostRecorder : MonoBehaviour
    {
        public Animator animator;
        public int id;
        /// <summary>
        /// Seconds between recorded frames; each saved frame restarts the countdown.
        /// </summary>
        public float recordDelta = 0.25f;
        /// <summary>
        /// Distance the displayed path is pushed outward from the planet centre.
        /// </summary>
        public float lineOffset = 1f;
        public Transform rotationTransform;
        /// <summary>
        /// Largest turn in degrees applied to rotationTransform in one Update during playback.
        /// </summary>
        public float maxAngleChange = 10f;

        private GhostState _ghostState = GhostState.Idle;
        private bool _facesDirection;

         /// <summary>
         /// Seconds since recording or playback began; frame times are measured against it.
         /// </summary>
         private float _timer;
         /// <summary>
         /// Index of the frame being moved toward; the ghost lies between this frame and the one
         /// before it.
         /// </summary>
         private int _ghostFrame;
         private float _recordTimer;
         /// <summary>
         /// Limits the completion callback to a single call once every frame has been passed.
         /// </summary>
         private bool _playbackFinished;
         /// <summary>
         /// Makes a jump frame play the jump animation once per segment; cleared whenever the index
         /// advances.
         /// </summary>
         private bool _jumpedThisFrame;
        
         GhostRun _recordedGhostRun;
         private readonly List<DataModelGhostFrame> _recordingGhost = new List<DataModelGhostFrame>();

         private UnityAction _onPlaybackComplete;

         private void Update()
         {
             if (_ghostState == GhostState.Recording)
             {
                 _timer += Time.deltaTime;
                 // After StartRecording the countdown is zero, so the first frame is saved on the
                 // second Update, once the countdown has gone negative.
                 if (_recordTimer < 0)
                 {
                     SaveGhostFrame();
                 }
                 else
                 {
                     _recordTimer -= Time.deltaTime;
                 }
             }
             if (_ghostState == GhostState.Playback)
             {
                 _timer += Time.deltaTime;
                 // This is also true for an empty run, so such a run completes on the first
                 // Update.
                 if (_ghostFrame > _recordedGhostRun.ghostFrames.Count -1)
                 {
                     if (!_playbackFinished)
                     {
                         _playbackFinished = true;
                         _onPlaybackComplete?.Invoke();
                     }
                     
                 }
                 else
                 {
                     // The index advances at most one frame per Update, so if several frame times
                     // pass at once the ghost catches up over the following updates.
                     if (_timer > _recordedGhostRun.ghostFrames[_ghostFrame].time)
                     {
                         _jumpedThisFrame = false;
                         _ghostFrame++;
                     }
                    
                     // At index 0 nothing moves, so the ghost holds still until the timer passes
                     // the first frame's time.
                     if (_ghostFrame < _recordedGhostRun.ghostFrames.Count && _ghostFrame > 0)
                     {
                         DataModelGhostFrame lastFrame = _recordedGhostRun.ghostFrames[_ghostFrame - 1];
                         float delta = (_recordedGhostRun.ghostFrames[_ghostFrame].time - lastFrame.time);
                         float curr = _timer - (float) lastFrame.time;
                         // Alpha is clamped to 0..1. Example: frames at 0.5 s and 0.75 s with the
                         // timer at 0.6 s give alpha 0.4.
                         float alpha = Mathf.InverseLerp(0, (float) delta, (float) curr);
                         transform.position = Vector3.Lerp(lastFrame.points.ToVector(), _recordedGhostRun.ghostFrames[_ghostFrame].points.ToVector(), alpha);
                         transform.rotation = Quaternion.Lerp(Quaternion.Euler(lastFrame.directions.ToVector()), Quaternion.Euler(_recordedGhostRun.ghostFrames[_ghostFrame].directions.ToVector()), alpha);
                         
                         Vector3 delta_dir = _recordedGhostRun.ghostFrames[_ghostFrame].points.ToVector() - lastFrame.points.ToVector();
                         // Both parameters use the segment's full length, not a per-second speed.
                         animator.SetBool("move", delta_dir.magnitude > 0.02f);
                         animator.SetFloat("vely", delta_dir.magnitude);
                         
                         if (lastFrame.jump && !_jumpedThisFrame)
                         {
                             animator.Play("jump");
                             _jumpedThisFrame = true;
                         }

                         if (_facesDirection)
                         {
                             FaceDirection(lastFrame.points.ToVector(), _recordedGhostRun.ghostFrames[_ghostFrame].points.ToVector(), alpha);
                         }
                     }
                     
                 }
                
             }
         }

         public void StartRecording()
         {
             Reset();
             _recordingGhost.Clear();
             _ghostState = GhostState.Recording;
         }

         public void StopRecording(bool save)
         {
             if (_ghostState == GhostState.Recording)
             {
                 SaveGhostFrame();
                 _ghostState = GhostState.Idle;
                 if (save)
                 {
                     SaveGhost();
                 }
             }
             
         }

         public void PlayRecording(Transform rotationTransform, UnityAction onPathFinish)
         {
             this.rotationTransform = rotationTransform;
             PlayRecording(onPathFinish);
         }

         /// <summary>
         /// Reset clears the callback, so the callback is stored after Reset. Nothing changes if no
         /// run was loaded.
         /// </summary>
         public void PlayRecording(UnityAction onPathFinish)
         {
             LoadRecording();
             if(_recordedGhostRun != null)
             {
                 Reset();
                 _onPlaybackComplete = onPathFinish;
                 _facesDirection = rotationTransform != null;
                 _ghostState = GhostState.Playback;
             }
         }

         /// <summary>
         /// Works in the plane tangent to the planet at the ghost, whose normal runs from the
         /// planet centre through the ghost.
         /// </summary>
         private void FaceDirection(Vector3 from, Vector3 to, float delta)
         {
             //determine direction
             Vector3 direction = (to - from).normalized;

             //Project onto planet surface
             var surfaceNormal = (transform.position - PlanetManager.Instance.planetParent.position).normalized;
             var projDirection = Vector3.ProjectOnPlane(direction, surfaceNormal);

             //Calculate Angle between
             var angle = Vector3.SignedAngle(Vector3.ProjectOnPlane(rotationTransform.transform.forward, surfaceNormal), projDirection, transform.up);
             // Example: with maxAngleChange 10, an angle of -25 becomes -10 and 4 stays 4, so
             // large turns are spread over several updates.
             if (Mathf.Abs(angle) > maxAngleChange)
             {
                 angle = Mathf.Clamp(Mathf.Abs(angle), 0f, maxAngleChange) * Mathf.Sign(angle);
             }

             rotationTransform.Rotate(Vector3.up, angle, Space.Self);
         }

         public void Jumped()
         {
             if (_ghostState == GhostState.Recording)
             {
                 SaveGhostFrame(true);
             }
         }
         
         /// <summary>
         /// Resets the countdown, so the next regular frame comes recordDelta seconds after this
         /// one, including after a jump frame.
         /// </summary>
         void SaveGhostFrame(bool jump = false)
         {
             DataModelGhostFrame ghostFrame = new DataModelGhostFrame()
             {
                 points = transform.position.ToSerializableVector(),
                 directions = transform.rotation.eulerAngles.ToSerializableVector(),
                 time = _timer,
                 jump = jump
             };
             
             _recordingGhost.Add(ghostFrame);
             _recordTimer = recordDelta;
         }

         void SaveGhost()
         {
             GhostRun ghostRun = new GhostRun(_recordingGhost, id);
             ghostRun.Save();
             _recordingGhost.Clear();
         }

         /// <summary>
         /// Looks for .grun files in PATH_GHOSTS followed by the id and a slash. Random.Range with
         /// int bounds excludes the upper bound, so any file may be picked. If nothing is found,
         /// the previously loaded run, or null, stays in place.
         /// </summary>
         void LoadRecording()
         {
             //get random ghost
             var dir = new System.IO.DirectoryInfo(MakerAssets.PATH_GHOSTS + id.ToString() + "/");
             if (dir.Exists)
             {
                 var files = System.IO.Directory.GetFiles(MakerAssets.PATH_GHOSTS + id.ToString() + "/", "*.grun");
                 if (files.Length != 0)
                 {
                     var file = new System.IO.FileInfo(files[UnityEngine.Random.Range(0, files.Length)]);
                     if (file.Exists)
                     {
                         var loadedFile = file.OpenRead();
                         var loadedRun = new GhostRun();
                         var bytes = new byte[file.Length];
                         loadedFile.Read(bytes, 0, bytes.Length);
                         loadedFile.Close();
                         loadedRun.Deserialize(bytes);
                         
                         _recordedGhostRun = loadedRun;
                     }
                 }
             }
             
         }
         
         /// <summary>
         /// Loads its own random run, so the path shown can differ from one being played back.
         /// </summary>
         [ContextMenu("Show the path")]
         public void DisplayPath()
         {
             LoadRecording();

             if (_recordedGhostRun != null)
             {
                 DrawPath drawPathScript = gameObject.GetComponent<DrawPath>();
                 if (drawPathScript == null)
                 {
                     drawPathScript = gameObject.AddComponent<DrawPath>();
                 }
                 var points = _recordedGhostRun.GetPoints();
                 for (var i = 0; i < points.Count; i++)
                 {
                     // Subtracting the unit vector that points toward the centre moves the point
                     // outward. Example: centre at the origin, point (0,10,0) and offset 1 give
                     // (0,11,0).
                     Vector3 lineNormal = (PlanetManager.Instance.planetParent.position - points[i]).normalized;
                     points[i] -= lineNormal*lineOffset;
                 }

                 drawPathScript.SetPolyline(PlanetManager.Instance.cam, points);
             }
         }
         public void HidePath()
         {
             
             DrawPath drawPathScript = gameObject.GetComponent<DrawPath>();
             if (drawPathScript != null)
             {
                 Destroy(drawPathScript);
             }
         }

         /// <summary>
         /// Clears the timers, frame index, flags and completion callback; used before both
         /// recording and playback.
         /// </summary>
         private void Reset()
         {
             _timer = 0;
             _ghostFrame = 0;
             _recordTimer = 0;
             _playbackFinished = false;
             _jumpedThisFrame = false;
             _onPlaybackComplete = null;
         }
         private enum GhostState
         {
             Idle,
             Recording,
             Playback
         }
    }

}
