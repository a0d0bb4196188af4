/*
 * Base for design actions that carry lists of DesignEditorState snapshots for a
 * SketchShapeCanvas's undo and redo stacks. Execute and UnExecute end in NotImplementedException
 * unless a subclass overrides them. InstantExecute and InstantUnExecute call them without awaiting
 * and return whatever the callback has set by the time the call returns. ApplyToHistory moves the
 * collected records onto the canvas's stacks, and NotifyChanges broadcasts both lists through the
 * static OnNotified event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using CyneRa.Legacy;
using Sketch.Core;
using Sketch.Components;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction : IDesignAction
    {
        /// <summary>
        /// This is static, so every StereoAction and subclass instance shares one handler list.
        /// </summary>
        public static Action<object, object> OnNotified;
        public DesignEditorState LocalDesignEditorState { get; protected set; }
        public SketchShapeCanvas LocalShapeCanvas { get; protected set; }
        public bool WithTransition { get; protected set; }
        public string Error { get; protected set; }
        public List<DesignEditorState> RedoRecords { get; protected set; } = new List<DesignEditorState>();
        public List<DesignEditorState> UndoRecords { get; protected set; } = new List<DesignEditorState>();

        public StereoAction(DesignEditorState stateInfo, SketchShapeCanvas targetShapeCanvas, bool withTransition)
        {
            LocalDesignEditorState = stateInfo;
            LocalShapeCanvas = targetShapeCanvas;
            WithTransition = withTransition;
        }


        public virtual async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // FromException returns a faulted task, and awaiting it rethrows the exception into
            // this method's own returned task.
            await UniTask.FromException(new NotImplementedException());
        }

        public virtual async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            await UniTask.FromException(new NotImplementedException());
        }

        /// <summary>
        /// The result is filled only if Execute invokes the callback before returning. Otherwise it
        /// stays (false, null), as with the base Execute, whose exception ends up in the unawaited
        /// task.
        /// </summary>
        public (bool, object) InstantExecute()
        {
            (bool, object) tempReturnValueHolder = (false, null);

            Execute((status, retData) => { tempReturnValueHolder = (status, retData); });

            return tempReturnValueHolder;
        }

        public (bool, object) InstantUnExecute()
        {
            (bool, object) tempReturnValueHolder = (false, null);

            UnExecute((status, retData) => { tempReturnValueHolder = (status, retData); });

            return tempReturnValueHolder;
        }

        public virtual void ApplyToHistory()
        {
            // Without a canvas, nothing is applied.
            if (LocalShapeCanvas == null) return;

            // With no state set, the action is treated as a user undo or redo, and only one of the
            // two lists may hold records.
            if (LocalDesignEditorState == null)
            {
                if (RedoRecords.Count > 0 && UndoRecords.Count > 0)
                {
                    Debug.LogError(
                        "Error: unble to apply both redo and undo action records from user at the same time...");
                    return;
                }

                // Adding to one stack clears the other. For example, with 2 redo records and 0
                // undo records, both go onto redoStates and undoStates is emptied.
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

                // lastChange is set to the current ticks only in this branch.
                LocalShapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
                return;
            }

            // With a state set, both lists are appended, neither stack is cleared and lastChange
            // is left as it is.
            if (RedoRecords.Count > 0) LocalShapeCanvas.redoStates.AddRange(RedoRecords);
            if (UndoRecords.Count > 0) LocalShapeCanvas.undoStates.AddRange(UndoRecords);
        }

        public virtual void NotifyChanges()
        {
            // Both lists are sent together as one tuple, so handlers receive redo and undo records
            // in a single call.
            OnNotified?.Invoke(this, (RedoRecords, UndoRecords));
        }

        /// <summary>
        /// Builds a new state that keeps the template's shape ids, action type, camera, resize and
        /// precision settings, and username. It passes the canvas's current lastChange, null as the
        /// third argument and an empty string as the last.
        /// </summary>
        protected virtual DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            var shapeIds = templateState.shapeStatesList
                .Select(x => x.shapeID).ToList();

            DesignEditorState lastState = new DesignEditorState(
                (ShapeCanvas)LocalShapeCanvas,
                shapeIds,
                null,
                templateState.actionType,
                templateState.cameraPos,
                templateState.cameraDir,
                templateState.resizeMode,
                templateState.precisionType,
                LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                templateState.username,
                "");

            return lastState;
        }
    }
}
