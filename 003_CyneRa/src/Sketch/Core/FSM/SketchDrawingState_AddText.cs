/*
 * Drives text placement: text candidate data is set from outside, and a 3D transform gizmo is
 * active while the state runs. Enter keeps the current selection when asked to, or when a text
 * shape is already selected, and adds selected solids as gizmo targets. BeginGhostPlacement makes
 * a preview transform the only gizmo target. SpawnAtTransform turns the candidate into an undoable
 * text shape at the transform the caller gives. Gizmo edits reach shapes through a command
 * listener that replays them as undoable rotate, scale or move steps. Exit clears the ghost, the
 * gizmo and the candidate, once per Enter.
 */
using Sketch.Components;
using Sketch.UI.Core;
using Sketch.UI.ContextWheel;
using CommandUndoRedo;
using CyneRa;
using CyneRa.Actions;
using CyneRa.Legacy;
using RuntimeGizmos;
using Sketch.Helper;
using UnityEngine;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_AddText : SketchDrawingState_3DBaseState
    {
        public override string TutorialKey => "3DTool_Text";

        private class TextCandidateData
        {
            public string MeshId { get; set; }
            public string FontName { get; set; }
            public string Text { get; set; }
            public Vector3 Position { get; set; }
            public float Scale { get; set; }
        }
        /// <summary>
        /// Null when no text is pending. SpawnAtTransform consumes it, and ClearTextCandidate or
        /// cleanup drops it.
        /// </summary>
        private TextCandidateData _currentTextCandidateData;
        /// <summary>
        /// Reset in Enter, so the cleanup in Exit runs once per Enter even if Exit is called again.
        /// base.Exit still runs on every call.
        /// </summary>
        private bool _hasExited = false;

        /// <summary>
        /// When true, the next Enter() call skips the Deselect() so the currently
        /// selected shape stays selected.
        /// </summary>
        public static bool SkipNextDeselect = false;

        /// <summary>
        /// Set by BeginGhostPlacement and cleared by EndGhostPlacement, Exit and cleanup. Update
        /// reads it to hold off the empty-space exit check during a gizmo drag of the ghost.
        /// </summary>
        public bool IsPlacingGhost { get; private set; }
        public SketchDrawingState_AddText(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.AddText;
        }

        public override void Enter()
        {
            // Keep the selection when requested or when a text shape is already selected.
            if (!SkipNextDeselect && !IsTextShapeSelected())
            {
                PolytopeShape.Deselect();
            }
            // The flag is consumed on every Enter, whether or not it was set, so it affects only
            // one entry.
            SkipNextDeselect = false;
            _hasExited = false;
            base.Enter();

            // The same static listener is passed when the gizmo is turned off in Exit, so the
            // registration is matched.
            SketchCameraManager.Instance.Toggle3DTransformGizmo(true, StateType, OnTransformGizmoCommandChangedListener);

            // Add any already-selected shapes as transform targets
            SketchInteractableElement.RefreshSelectedObjects();
            // Only selected solid interactables that have a parent shape become targets; other
            // selected kinds are ignored.
            if (SketchInteractableSelection.Instance.HasSelection)
            {
                var existingShapes =
                    SketchInteractableSelection.Instance.AllOfType<SketchSolidInteractable>();
                foreach (SketchSolidInteractable shape in existingShapes)
                {
                    if (shape.parentSolidShape != null)
                        SketchCameraManager.TransformGizmo3D.AddTarget(shape.parentSolidShape.transform, true);
                }
            }

            // Play tutorial video
            PlayFirstTimeTutorialVideo();
        }

        public override void Update()
        {
            base.Update();

            // Skip exit while a gizmo drag is in progress — user is rotating/scaling the
            // ghost. Resumes normal deselect handling once drag ends.
            if (IsPlacingGhost && IsGizmoDragging())
            {
                return;
            }

            TryExitOnEmptySpaceClick();
        }

        private static bool IsGizmoDragging()
        {
            return SketchCameraManager.TransformGizmo3D != null
                && SketchCameraManager.TransformGizmo3D.IsOrWasJustTransforming;
        }

        public override void Exit()
        {
            if (!_hasExited)
            {
                _hasExited = true;

                if (IsPlacingGhost)
                {
                    IsPlacingGhost = false;
                }

                // The ghost is cleared on every first Exit, whether or not placement was active.
                Sketch_TextGhostPreviewHelper.ClearGhost();

                // Unity's bool conversion on the instance also returns false for a destroyed
                // camera manager, which skips turning off the gizmo.
                if (SketchCameraManager.Instance)
                {
                    SketchCameraManager.Instance.Toggle3DTransformGizmo(false, StateType, OnTransformGizmoCommandChangedListener);
                }
                CleanUpState();
            }
            base.Exit();
        }

        public override void ResetStateVariables()
        {
            base.ResetStateVariables();
            CleanUpState();
        }

        /// <summary>
        /// True when the current DrawingManager.SelectedShape is an existing text shape.
        /// </summary>
        private static bool IsTextShapeSelected()
        {
            // The as-cast yields null for a selection that is not a SolidShape, and the chained
            // checks then return false before any member access.
            Sketch.Components.SolidShape selected = DrawingManager.SelectedShape as Sketch.Components.SolidShape;
            return selected != null
                && selected.LocalSketchViewShape != null
                && selected.LocalSketchViewShape.dataModelShape.modelBase.isText;
        }

        #region Clean up / resets

        private void CleanUpState()
        {
            IsPlacingGhost = false;
            _currentTextCandidateData = null;
        }
        #endregion

        #region Ghost Placement

        /// <summary>
        /// Commands that are not a CommandGroup, and group entries that are not TransformCommands
        /// on a SolidShape, are skipped. A rotation change records the whole current transform as
        /// one Rotate step, which also covers any position change, so no separate move is added.
        /// Otherwise a scale change adds a scale step, and a position change adds a move step.
        /// Rotating 90° while moving 1 unit gives one Rotate step; scaling from 1 to 2 while moving
        /// gives a scale step and a move step.
        /// </summary>
        private static void OnTransformGizmoCommandChangedListener(ICommand transformGizmoDataChange)
        {
            CommandGroup transformCmdGroup = transformGizmoDataChange as CommandGroup;
            if (transformCmdGroup == null)
                return;

            foreach(var cmd in transformCmdGroup.commands)
            {
                TransformCommand transformCmd = cmd as TransformCommand;
                if(transformCmd != null)
                {
                    Sketch.Components.SolidShape solidShape = transformCmd.TargetTransform.GetComponent<Sketch.Components.SolidShape>();
                    if(solidShape == null)
                        continue;

                    TransformCommand.TransformValues oldValue = transformCmd.OldValues;
                    TransformCommand.TransformValues newValue = transformCmd.NewValues;

                    // Changes of 0.001 or less in position, Euler angles or scale are treated as
                    // none.
                    const float epsilon = 0.001f;
                    float posDelta = Vector3.Distance(oldValue.position, newValue.position);
                    float rotDelta = Vector3.Distance(oldValue.rotation.eulerAngles, newValue.rotation.eulerAngles);
                    float scaleDelta = Vector3.Distance(oldValue.scale, newValue.scale);

                    bool fullUsed = false;
                    if (rotDelta > epsilon)
                    {
                        solidShape.UseCurrentTransformWithUndo(DataModel.UndoRedoType.Rotate);
                        fullUsed = true;
                    }
                    else if (scaleDelta > epsilon)
                    {
                        solidShape.ScaleShapeWithUndo(transformCmd.NewValues.scale);
                    }
                    if (posDelta > epsilon && !fullUsed)
                    {
                        solidShape.MoveShapeWithUndo(transformCmd.NewValues.position);
                    }
                }
            }
        }
        #endregion

        #region Text Candidate Management

        public void SetTextCandidate(string meshId, string fontName, string text, Vector3 spawnPosition, float spawnScale)
        {
            _currentTextCandidateData = new TextCandidateData()
            {
                MeshId = meshId,
                FontName = fontName,
                Text = text,
                Position = spawnPosition,
                Scale = spawnScale,
            };
        }

        /// <summary>
        /// Does nothing when no candidate is pending, so an edit cannot create a candidate.
        /// </summary>
        public void UpdateTextCandidateContent(string text, string fontName)
        {
            if (_currentTextCandidateData == null)
                return;

            _currentTextCandidateData.Text = text;
            _currentTextCandidateData.FontName = fontName;
        }

        public void ClearTextCandidate()
        {
            _currentTextCandidateData = null;
        }

        /// <summary>
        /// A null ghost is ignored and leaves IsPlacingGhost unchanged. Otherwise the ghost
        /// replaces all gizmo targets.
        /// </summary>
        public void BeginGhostPlacement(Transform ghostTransform)
        {
            if (ghostTransform == null)
                return;

            IsPlacingGhost = true;

            if (SketchCameraManager.TransformGizmo3D != null)
                SketchCameraManager.TransformGizmo3D.ClearAndAddTarget(ghostTransform);
        }

        public void EndGhostPlacement()
        {
            IsPlacingGhost = false;

            if (SketchCameraManager.TransformGizmo3D != null)
                SketchCameraManager.TransformGizmo3D.ClearTargets(false);
        }

        /// <summary>
        /// Spawn a text shape at the given world transform and return the newly
        /// created <see cref="Sketch.Components.SolidShape"/>.
        /// </summary>
        public Sketch.Components.SolidShape SpawnAtTransform(Vector3 position, Quaternion rotation, Vector3 localScale)
        {
            // Returns null when no candidate is pending, for example on a second call after a
            // spawn, because the candidate is consumed below.
            if (_currentTextCandidateData == null)
                return null;

            var action = new ShaperAction_NewType(_currentTextCandidateData.MeshId,
                position,
                _currentTextCandidateData.Scale,
                (ShapeCanvas)DrawingManager.SketchDesignDataHandler.SketchShapeCanvas,
                _currentTextCandidateData.FontName,
                _currentTextCandidateData.Text);

            action.InstantExecute();
            action.ApplyToHistory();
            action.NotifyChanges();

            GameObject spawnedObject = action.LastUserAddedGameobject;
            // The candidate is consumed even if no object came back, so a failed spawn still needs
            // a new SetTextCandidate.
            _currentTextCandidateData = null;

            Sketch.Components.SolidShape spawned = spawnedObject != null
                ? spawnedObject.GetComponent<Sketch.Components.SolidShape>()
                : null;

            if (spawned != null)
            {
                // Rotation and scale are set on the transform after the undoable creation and
                // then recorded as history steps of their own so the data model keeps them.
                bool transformChanged = spawned.transform.rotation != rotation
                    || spawned.transform.localScale != localScale;
                // Both values are written regardless. The history steps below are recorded only
                // when either differed from the freshly created transform.
                spawned.transform.rotation = rotation;
                spawned.transform.localScale = localScale;
                if (transformChanged)
                {
                    // Rotate is recorded first and Scale second, and both take the transform as
                    // set just above.
                    spawned.UseCurrentTransformWithUndo(DataModel.UndoRedoType.Rotate);
                    spawned.UseCurrentTransformWithUndo(DataModel.UndoRedoType.Scale);
                }
            }

            return spawned;
        }

        #endregion
    }
}
