/*
 * Contract for an action that can be done and undone, either awaited with a completion callback
 * that gets a success flag and data, or run at once and returning both.
 */
using System;
using Cysharp.Threading.Tasks;

namespace CyneRa.Actions
{
    public interface IDesignAction
    {
        UniTask Execute(Action<bool, object> onExecuteComplete);
        UniTask UnExecute(Action<bool, object> onUnExecuteComplete);
        (bool status, object retData) InstantExecute();
        (bool status, object retData) InstantUnExecute();
        void ApplyToHistory();
        void NotifyChanges();
    }
}
