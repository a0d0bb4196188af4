/*
 * Base class for sketch-graph actions that can be undone, each bound to a drawing manager and a
 * sketch records manager. A subclass overrides Execute to change the surface graph and collect the
 * undo records it produces in ActionRecords. It then implements ApplyToHistory to push those
 * records into the records manager, and NotifyChanges to raise the shared OnNotified event.
 * InstantExecute and InstantUnExecute let a composite action run a child action inline and read
 * its callback result at once.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DataModel;
using Sketch.Core;

namespace CyneRa.Actions
{
public abstract class SketchAction : IDesignAction
    {
        public DrawingManager LocalDrawingManager { get; protected set; }
        public SketchRecordsManager LocalRecordsManager { get; private set; }
        /// <summary>
        /// Starts empty for each instance and is filled only by the subclass's Execute, so
        /// ApplyToHistory only sees records once Execute has run.
        /// </summary>
        public List<SketchRecordActionGeneric> ActionRecords { get; private set;  }
        
        /// <summary>
        /// Static, so a single subscriber list serves every sketch action type; the payload's shape
        /// is chosen by each subclass's NotifyChanges.
        /// </summary>
        public static System.Action<object, object> OnNotified;

        public SketchAction(DrawingManager targetDrawingManager, SketchRecordsManager targetRecordsManager) : base()
        {
            LocalDrawingManager = targetDrawingManager;
            LocalRecordsManager = targetRecordsManager;
            ActionRecords = new List<SketchRecordActionGeneric>();
        }

        /***********************************
        * IAction, To override
       ************************************/
        public virtual async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // The exception travels through the returned UniTask rather than being thrown at the
            // call site, so a caller that does not await it never sees it.
            await UniTask.FromException(new NotImplementedException());
        }

        /***********************************
        * IAction, To override
       ************************************/
        public virtual async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            await UniTask.FromException(new NotImplementedException());
        }

        /// <summary>
        /// Captures the callback's values in a local and returns them once Execute returns. This
        /// only works when Execute invokes the callback before its first real await, as the
        /// overrides in these files do; otherwise, or when the callback is never invoked, the
        /// result is (false, null).
        /// </summary>
        public (bool status, object retData) InstantExecute()
        {
            (bool status, object retData) tempReturnValueHolder = (false, null);

            Execute(delegate (bool status, object retData)
            {
                tempReturnValueHolder = (status, retData);
            });

            return tempReturnValueHolder;
        }

        /// <summary>
        /// Same capture pattern as InstantExecute, applied to UnExecute, with the same (false,
        /// null) result when the callback has not run yet.
        /// </summary>
        public (bool status, object retData) InstantUnExecute()
        {
            (bool status, object retData) tempReturnValueHolder = (false, null);

            UnExecute(delegate (bool status, object retData)
            {
                tempReturnValueHolder = (status, retData);
            });

            return tempReturnValueHolder;
        }

        /***********************************
        * IAction, To override
       ************************************/
        public abstract void ApplyToHistory();

        /***********************************
        * IAction, To override
       ************************************/
        public abstract void NotifyChanges();
    }
}
