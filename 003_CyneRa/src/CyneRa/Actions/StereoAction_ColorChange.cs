/*
 * Recolors one or more sketch view shapes as an undoable action. Both constructors bind it to
 * DrawingManager's current shape canvas and to the stereo camera. Execute checks the targets and
 * the canvas, adds one InkColorChange record to UndoRecords, then sets each shape's _Color.
 * ApplyToHistory later moves the pending records into the canvas stacks.
 */
using Cysharp.Threading.Tasks;
using DataModel;
using DG.Tweening;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_ColorChange : StereoAction
    {
        /// <summary>
        /// Shapes to recolor; a null or empty list fails Execute's check.
        /// </summary>
        public List<SketchViewShape> TargetSketchViewShapes { get; private set; }
        public Color ChangeToColor { get; private set; }
        public Camera LocalCamera { get; protected set; }

        /// <summary>
        /// Wraps the single target in a one-item list, so Execute takes its single-record path.
        /// </summary>
        public StereoAction_ColorChange(SketchViewShape targetSketchViewShape, Color toColor) : base(null, DrawingManager.SketchDesignDataHandler.SketchShapeCanvas, false)
        {
            TargetSketchViewShapes = new List<SketchViewShape>() { targetSketchViewShape };
            ChangeToColor = toColor;
            LocalCamera = SketchCameraManager.Instance.StereoCamera;
        }

        public StereoAction_ColorChange(List<SketchViewShape> targetSketchViewShapes, Color toColor) : base(null, DrawingManager.SketchDesignDataHandler.SketchShapeCanvas, false)
        {
            TargetSketchViewShapes = targetSketchViewShapes;
            ChangeToColor = toColor;
            LocalCamera = SketchCameraManager.Instance.StereoCamera;
        }

        /// <summary>
        /// Completes synchronously. A failed check reports (true, false) and a finished recolor
        /// reports (true, true).
        /// </summary>
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            bool isQualified = true;

            //check if no target shapes objects
            if (TargetSketchViewShapes == null)
            {
                isQualified = false;
            }
            //no target objects input
            else if (TargetSketchViewShapes.Count == 0)
            {
                isQualified = false;
            }

            //no target shape canvas found
            if (LocalShapeCanvas == null)
            {
                isQualified = false;
            }
            //no edit canvas save data found
            else if (LocalShapeCanvas.editCanvasSaveInfo == null)
            {
                isQualified = false;
            }

            if (!isQualified)
            {
                onExecuteComplete?.Invoke(true, false);
                return;
            }

            //save in undo stack
            Vector3 cameraPos = LocalCamera.transform.position;
            // The camera pose is read once and stored in whichever record is built below.
            Vector3 cameraDir = LocalCamera.transform.eulerAngles;

            // One shape uses the record overload taking a single GameObject; several use the list
            // overload with no related IDs and an empty parent id. Either way the record is added
            // before SetColor runs, so anything it reads from the shapes at construction reflects
            // the old color.
            if (TargetSketchViewShapes.Count == 1)
            {
                SketchViewShape singleShape = TargetSketchViewShapes[0];
                DesignEditorState undoDesignEditorState = new DesignEditorState(LocalShapeCanvas, singleShape.gameObject, UndoRedoType.InkColorChange,
                    cameraPos, cameraDir, LocalShapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername);
                UndoRecords.Add(undoDesignEditorState);

                //record color change
                singleShape.SetColor("_Color", ChangeToColor, 0f);
            }
            else
            {
                DesignEditorState undoDesignEditorState = new DesignEditorState(LocalShapeCanvas, TargetSketchViewShapes.Select(x => x.gameObject).ToList(),
                    null, UndoRedoType.InkColorChange, cameraPos, cameraDir, false, PrecisionType.Not, LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                    SocialManager.Instance.m_sUsername, string.Empty);
                UndoRecords.Add(undoDesignEditorState);

                //record data   change
                foreach (SketchViewShape ic in TargetSketchViewShapes)
                {
                    // Every target gets the same color, so three shapes all end up with
                    // ChangeToColor under one record.
                    ic.SetColor("_Color", ChangeToColor, 0);
                }
            }

            //set on background complte
            onExecuteComplete?.Invoke(true, true);
        }

        /// <summary>
        /// For a user action, exactly one kind of record may be pending: it is appended, the
        /// opposite stack is cleared and lastChange is set to the current ticks. For a replay, both
        /// kinds are appended without clearing.
        /// </summary>
        public override void ApplyToHistory()
        {
            if (LocalShapeCanvas == null)
            {
                return;
            }

            //apply based on data state
            if (LocalDesignEditorState == null)
            {
                if (RedoRecords.Count > 0 && UndoRecords.Count > 0)
                {
                    Debug.LogError("Error: unble to apply both redo and undo action records from user at the same time...");
                    return;
                }

                if (RedoRecords.Count > 0)
                {
                    LocalShapeCanvas.redoStates.AddRange(RedoRecords);
                    LocalShapeCanvas.undoStates.Clear();
                }
                else if (UndoRecords.Count > 0)
                {
                    LocalShapeCanvas.undoStates.AddRange(UndoRecords);
                    LocalShapeCanvas.redoStates.Clear();
                }

                LocalShapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
            }
            else //apply based on action
            {
                if (RedoRecords.Count > 0)
                {
                    LocalShapeCanvas.redoStates.AddRange(RedoRecords);
                }

                if (UndoRecords.Count > 0)
                {
                    LocalShapeCanvas.undoStates.AddRange(UndoRecords);
                }
            }
        }
    }
}
